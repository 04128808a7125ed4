/*
 * Runs a ship's guns and missile launcher as a power consumer. Fire and LaunchMissile only set
 * request flags. The power system then calls CurrentPowerRequirement, where the gun sequencer
 * marks which guns fire, and ConsumePower, which spawns bullets and missiles within the power it
 * is given. The gun list is rebuilt from the equipment grid whenever components are added or
 * removed, and child turret guns receive forwarded manual-trigger fire. Each frame, Update angles
 * off-centre barrels toward the predicted target and refreshes the missile lock strength.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using LORVEVEX.ShipSystems.Inventory;
using LORVEVEX.UnityExtensions;
using LORVEVEX.AI;
using LORVEVEX.Effects;
using LORVEVEX.Common;
using LORVEVEX.ShipHUD.SystemMessages;
using UnityExtensions;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.DamageRelated;
using LORVEVEX.Utility;


namespace LORVEVEX.ShipSystems.Weapons
{
	public class Guns : MonoBehaviour, LORVEVEX.ShipSystems.Power.PowerConsumer
	{
		[SerializeField] private Targeting targeting;
		[SerializeField] private int gunsPowerPriority;
		[SerializeField] private bool preferStarships;
		[SerializeField] private SimpleCargoBay missileBay;
		[SerializeField] private BaseMissile missileToFire;
		
		/// <summary>
		/// Rebuilt by FindGunData from the equipment grid, with one entry per BaseGunComponent; the
		/// sequencer is reinitialised from this list.
		/// </summary>
		private List<GunData> gunData = new List<GunData>();
		/// <summary>
		/// Set by Fire only when no gun's line of fire is blocked by the own ship, and read by
		/// canAndWantToFire during the power cycle.
		/// </summary>
		private bool shotRequested;
		private bool missileLaunchRequested;
		/// <summary>
		/// An absolute Time.time value; a missile cannot launch until the clock reaches it.
		/// </summary>
		private float missileReloadedTime;
		/// <summary>
		/// Round-robin index into missileEmitters, advanced on each launch.
		/// </summary>
		private int nextMissileEmitterToUseIndex;
		private List<Transform> missileEmitters;
		private bool isOnTargetAndInRange;
		/// <summary>
		/// Written by CalculateAimingPoint; IsOnTargetAndInRange treats any result older than 0.1 s
		/// as false.
		/// </summary>
		private float lastRangeCalculationTime;
		/// <summary>
		/// Raw lock value, reset to zero on target change, on launch, on missile switch, and when
		/// the missile is out of lock range or fire-and-forget.
		/// </summary>
		private float missileLockStrength;
		private bool firedSinceTriggerPressed;
		/// <summary>
		/// Other Guns under the Targeting transform that have a TurretAI ancestor, refreshed
		/// together with gunData.
		/// </summary>
		private ChildGuns[] childGuns = new ChildGuns[0];
		

		public event EventHandler<BaseMissile> RaiseMissileSelectedEvent;
		
		
		public BaseMissile MissileToFire
		{
			get
			{
				return missileToFire;
			}
		}
		
		
		public float Range
		{
			get
			{
				if (!gunData.Any())
				{
					return 0;
				}
				else
				{
					// Longest range of any gun, or 0 with no guns.
					return gunData.Max(g => g.Range);
				}
			}
		}
		
		
		public float BulletSpeed
		{
			get
			{
				return gunData.AverageOrZero(g => g.Component.BulletData.speed);
			}
		}
		
		
		public float BulletTimeToLive
		{
			get
			{
				return gunData.MaxOrZero(g => g.Component.BulletData.timeToLive);
			}
		}
		

		public Vector3 FiringDirection
		{
			get
			{
				// Sums each emitter's forward vector, using this transform's forward where an
				// emitter is missing, and normalises the total. With no guns, the zero vector
				// normalises to zero.
				return 
					gunData
					.Select(g => g.Emitter == null ? transform.forward : g.Emitter.forward)
					.Aggregate(Vector3.zero, (a, b) => a + b)
					.normalized;
			}
		}
		
		
		public bool PreferStarships
		{
			get
			{
				return preferStarships;
			}
		}


		public Targeting Targeting
		{
			get
			{
				return targeting;
			}
		}


		public SimpleCargoBay MissileBay
		{
			get
			{
				return missileBay;
			}
		}
		
		public bool IsOnTargetAndInRange
		{
			get
			{
				// A stale aiming result counts as off target, so callers must keep calling
				// CalculateAimingPoint for this to stay true.
				if (Time.time - lastRangeCalculationTime > 0.1f)
				{
					return false;
				}
				return isOnTargetAndInRange;
			}
		}
		

		public string DebugName
		{
			get
			{
				return "Guns (" + transform.GetYoungestComponentInParents<Steering>().name + ")";
			}
		}
		
		
		public bool IsFiringProhibited
		{
			get;
			set;
		}
		
		
		public bool FiredSinceTriggerPressed
		{
			get
			{
				return firedSinceTriggerPressed;
			}
		}


		public IEnumerable<TurretAI> AllTurrets
		{
			get
			{
				return childGuns.Select(cg => cg.TurretAI);
			}
		}

		/// <summary>
		/// Runs as a coroutine. The first wait pushes gun discovery, power registration and event
		/// wiring to the end of the frame, and the second wait delays the initial missile selection
		/// by one more frame.
		/// </summary>
		private System.Collections.IEnumerator Start()
		{
			yield return new WaitForEndOfFrame();
			
			// FindGunData clears the list first, so this call and the later one after subscribing
			// give the same gun list rather than duplicates.
			OnComponentGridChange(null, null);
			
			if (GetComponentInParent<LORVEVEX.ShipSystems.Power.PowerSystem>() != null)
			{
				GetComponentInParent<LORVEVEX.ShipSystems.Power.PowerSystem>().RegisterConsumer(this);
			}
			
			missileEmitters = transform
				.GetComponentsInChildren<Transform>()
				.Where(t => t.CompareTag("Missile Emitter"))
				.ToList();
			
			EquipmentGrids grid = transform.GetYoungestComponentInParents<EquipmentGrids>();
			if (grid != null)
			{
				grid.RaiseComponentAddedEvent += OnComponentGridChange;
				grid.RaiseComponentRemovedEvent += OnComponentGridChange;
				
				OnComponentGridChange(null, null);
			}

			// A partial lock on the old target must not carry over to a new one.
			targeting.RaiseTargetChangedEvent += (sender, e) => { missileLockStrength = 0f; };
			
			yield return new WaitForEndOfFrame();

			if (missileBay != null)
			{
				missileToFire = missileBay.FindAnyMissile();
				
				// Reselects when nothing is selected, or when the changed item shares the selected
				// missile's name and the selected missile has left the manifest. System messages
				// are posted only for the player's ship.
				missileBay.RaiseCargoChangeEvent += (sender, pair) =>
				{
					bool isPlayerShip = LORVEVEX.Utility.EntityManagers.Instance.PlayerShip == targeting.gameObject;
				
					CargoBayItem itemChanged = pair.Key;
					
					if (missileToFire == null)
					{
						SelectNextMissile(isPlayerShip);
					}
					else if (itemChanged.GuiName == missileToFire.GuiName &&
						!missileBay.ItemManifest.ContainsKey(missileToFire))
					{	
						SelectNextMissile(isPlayerShip);
					}
				};
			}
		}
		
		
		/// <summary>
		/// The sequencer is reinitialised right after FindGunData so that it works with the fresh
		/// list rather than stale GunData objects.
		/// </summary>
		private void OnComponentGridChange(object sender, object ignoredArg)
		{
			FindGunData();
			gunSequencer.Reinitialize(gunData);
			childGuns = 
				Targeting.transform
					.GetComponentsInChildren<Guns>()
					.Where(g => g != this)
					.Select(g => new ChildGuns { Guns = g, TurretAI = g.transform.GetYoungestComponentInParents<TurretAI>() })
					.Where(cg => cg.TurretAI != null)
					.ToArray();
		}
		
		
		/// <summary>
		/// Unregisters from power and unsubscribes from grid events; OnDestroy repeats this for
		/// objects destroyed while enabled.
		/// </summary>
		private void OnDisable()
		{
			LORVEVEX.ShipSystems.Power.PowerSystem powerSystem = GetComponentInParent<LORVEVEX.ShipSystems.Power.PowerSystem>();
			if (powerSystem != null)
			{
				powerSystem.UnregisterConsumer(this);
			}
			
			EquipmentGrids grid = transform.GetYoungestComponentInParents<EquipmentGrids>();
			if (grid != null)
			{
				grid.RaiseComponentAddedEvent -= OnComponentGridChange;
				grid.RaiseComponentRemovedEvent -= OnComponentGridChange;
			}
		}
		
		
		private void OnDestroy()
		{
			OnDisable();
		}
		
		
		private struct ChildGuns
		{
			public Guns Guns
			{
				get;
				set;
			}
			
			public TurretAI TurretAI
			{
				get;
				set;
			}
		}
		
		
		/// <summary>
		/// The request is recomputed on every call, so a blocked line of fire cancels an earlier
		/// request. Child turrets fire only if they are manual-trigger turrets and their own aiming
		/// result is fresh and on target. Passing false stops forwarding past one level.
		/// </summary>
		public void Fire(bool recursive = true)
		{
			shotRequested = !thereIsSomethingBlockingLineOfFire();
			
			if (recursive)
			{
				childGuns
					.Where(cg => cg.TurretAI.IsManualTrigger && cg.Guns.IsOnTargetAndInRange)
					.ForEach(cg => cg.Guns.Fire(false));
			}
		}
		
		
		/// <summary>
		/// Clearing firedSinceTriggerPressed makes FiredSinceTriggerPressed mean "at least one shot
		/// since the last CeaseFire". Manual-trigger children stop whatever their aim.
		/// </summary>
		public void CeaseFire(bool recursive = true)
		{
			shotRequested = false;
			firedSinceTriggerPressed = false;
			
			if (recursive)
			{
				childGuns
					.Where(cg => cg.TurretAI.IsManualTrigger)
					.ForEach(cg => cg.Guns.CeaseFire(false));
			}
		}
		
		
		public void LaunchMissile()
		{
			missileLaunchRequested = true;
		}
		
		
		public void StopLaunchingMissile()
		{
			missileLaunchRequested = false;
		}
		
		
		/// <summary>
		/// Flat power demand for one launch, added in CurrentPowerRequirement.
		/// </summary>
		private static float POWER_TO_LAUNCH_MISSILE = 1;
		
		
		/// <summary>
		/// Casts a fat ray forward from each ready gun's emitter, using the parameters as they
		/// stand. Fire counts as blocked only when a hit shares a parent with this transform,
		/// meaning part of the own ship; other hits do not block.
		/// </summary>
		public bool thereIsSomethingBlockingLineOfFire()
		{
			foreach (Transform emitter in gunsReadyToFire())
			{
				List<RaycastHit> hits = LorvevexPhyscics.fatRaycastAll(emitter, emitter.forward, 0.8f, 500, 10, 0.1f, 0.08f);
				if (hits.Count > 0 && hits.Any(h => transform.hasCommonParentWith(h.collider.transform)))
				{
					return true;
				}
			}
			return false;
		}
		
		
		/// <summary>
		/// Walks the marked, ready guns in order and fires each whose shot still fits the budget.
		/// The check is greedy, so a skipped costly gun can leave room for a cheaper later one:
		/// with a budget of 5 and costs of 3, 3 and 2, the first and third guns fire and 5 is
		/// consumed. Spread adds to each Euler axis a random amount in [MinSpread, MaxSpread]
		/// degrees with a random sign.
		/// </summary>
		private float doFire(float powerGiven)
		{
			float consumedPower = 0;
			List<GunData> groupedToFire = new List<GunData>();
			foreach (GunData gun in GunsBeingFiredNow)
			{
				if (consumedPower + gun.Component.PowerDrainedPerShot <= powerGiven)
				{
					Vector3 firingDirection = gun.Component.Barrel.rotation.eulerAngles;
					float min = gun.Component.MinSpread;
					float max = gun.Component.MaxSpread;
					firingDirection.x += UnityEngine.Random.Range(min, max) * randomSign();
					firingDirection.y += UnityEngine.Random.Range(min, max) * randomSign();
					firingDirection.z += UnityEngine.Random.Range(min, max) * randomSign();
					SpawnBulletProjectile(gun, Quaternion.Euler(firingDirection));
					
					if (gun.Component.RayGunEffectPrefab != null)
					{
						Transform rayGunEffectTransform = 
							UnityEngine.Object.Instantiate(gun.Component.RayGunEffectPrefab);
						RayGunEffect rayGunEffect = rayGunEffectTransform.GetComponent<LORVEVEX.Effects.RayGunEffect>();
						rayGunEffect.ProjectileEmitter = gun.Emitter;
					}
			
					// Marking the gun as fired clears its request. Only guns that actually fired
					// are reported to the sequencer below.
					gun.LastFireTime = Time.time;
					gun.MarkedToFireNow = false;
					consumedPower += gun.Component.PowerDrainedPerShot;
					
					ProjectileEmitter projectileEmitter = gun.Emitter.GetComponent<ProjectileEmitter>();
					if (projectileEmitter != null)
					{
						projectileEmitter.OnFire(gun.Component.BulletData);
					}

					groupedToFire.Add(gun);
				}
			}
			
			if (groupedToFire.Any())
			{
				gunSequencer.OnGunsFired(gunData, groupedToFire);
				firedSinceTriggerPressed = true;
			}
			
			return consumedPower;
		}
		
		
		private float DoLaunchMissile(float powerGiven)
		{
			// Emitters cycle in order; with three emitters the indices go 0, 1, 2, 0. The spawn
			// rotation comes from the emitter's parent.
			Transform emitter = missileEmitters[nextMissileEmitterToUseIndex];
			nextMissileEmitterToUseIndex = (nextMissileEmitterToUseIndex + 1) % missileEmitters.Count;

			AudioSource emitterAudioMaybe = emitter.GetComponent<AudioSource>();
			if (emitterAudioMaybe != null)
			{
				emitterAudioMaybe.Play();
			}
			
			SpawnMissileProjectile(emitter.position, emitter.parent.rotation);
			missileLockStrength = 0f;
			// When stock of this type runs out, another missile is picked and the event is raised
			// only if one is found. The reload time then follows whichever missile is now
			// selected.
			missileBay.Take(missileToFire, 1);
			if (missileBay.Count(missileToFire) == 0)
			{
				missileToFire = missileBay.FindAnyMissile();
				if (missileToFire != null)
				{
					if (RaiseMissileSelectedEvent != null)
					{
						RaiseMissileSelectedEvent(this, missileToFire);
					}
				}
			}
			if (missileToFire != null)
			{
				missileReloadedTime = missileToFire.MissileData.loadingTime + Time.time;
			}
			// Reports all of the power it was given as consumed, whatever POWER_TO_LAUNCH_MISSILE
			// is.
			return powerGiven;
		}
		

		/// <summary>
		/// Used for both bullets and missiles, so both prefabs need a Bullet component, and a
		/// Rigidbody must exist in the parents. Adding the ship's velocity makes projectiles
		/// inherit the shooter's motion.
		/// </summary>
		private Transform SpawnProjectile(Transform prefab, Vector3 position, Quaternion fireDirection)
		{
			Transform spawnedObject = 
				GameObject.Instantiate(
					prefab.gameObject,
					position,
					fireDirection).transform;
			spawnedObject.tag = "Bullet";
			
			// Adding the ships velocity
			spawnedObject.GetComponent<LORVEVEX.DamageRelated.Bullet>()
				.AddVelocity(
					gameObject
						.GetComponentInParent<Rigidbody>()
						.velocity);
						
			return spawnedObject;
		}
		

		private void SpawnBulletProjectile(GunData gun, Quaternion fireDirection)
		{
			LORVEVEX.DamageRelated.Bullet bullet =
				SpawnProjectile(gun.Component.BulletPrefab, 
								gun.Emitter.position, 
								fireDirection)
				.GetComponent<LORVEVEX.DamageRelated.Bullet>();
			bullet.BulletData = gun.Component.BulletData;
			
			// Adding the owner
			bullet.Owner = transform.GetEldestComponentInParents<RadarTarget>();
			
			// Adding the prefered target
			if (targeting != null && targeting.Target != null)
			{
				bullet.Target = targeting.Target.RadarTarget;
			}
		}
		

		private void SpawnMissileProjectile(Vector3 position, Quaternion fireDirection)
		{
			LORVEVEX.DamageRelated.MissileProjectile missileProjectile = 
				SpawnProjectile(missileToFire.ProjectilePrefab,
								position,
								fireDirection)
				.GetComponent<LORVEVEX.DamageRelated.MissileProjectile>();
			missileProjectile.MissileData = missileToFire.MissileData;
			missileProjectile.BulletData = missileToFire.MissileData.bullet;
			
			// Adding the owner
			missileProjectile.Owner = transform.GetEldestComponentInParents<RadarTarget>();

			// Adding the prefered target
			if (targeting != null && targeting.Target != null)
			{
				missileProjectile.Target = targeting.Target.RadarTarget;
			
				// Only guided missiles receive the lock built up before launch.
				if (!missileProjectile.MissileData.IsFireAndForget)
				{
					missileProjectile.GetComponent<MissileAI>().LockStrength = missileLockStrength;
				}
			}
		}

		
		private void Update()
		{
			AdjustGunConvergence();
			UpdateMissileLockStrength();
		}
		
		
		private void UpdateMissileLockStrength()
		{
			// The normalised value is cleared every frame, while the raw value is kept when there
			// is no target; the target-change event resets it instead.
			MissileLockStrength01 = 0.0f;
			
			if (targeting == null || targeting.Target == null)
			{
				return;
			}

			if (missileToFire == null || missileToFire.MissileData.IsFireAndForget)
			{
				missileLockStrength = 0.0f;
				return;
			}
				
			if (transform.DistanceTo(targeting.Target) > missileToFire.MissileData.lockOnMaxRange)
			{
				missileLockStrength = 0.0f;
				return;
			}
			
			// MissileAI builds on the previous value, and the result is scaled by the maximum, so
			// 30 out of a maximum of 60 gives 0.5.
			missileLockStrength = 
				MissileAI.UpdateMissileLockStrength(
					transform, 
					missileToFire.MissileData, 
					missileLockStrength, 
					targeting.Target.RadarTarget);
			
			MissileLockStrength01 = missileLockStrength / missileToFire.MissileData.maxLockOnStrength;
		}


		/// <summary>
		/// Only barrels whose emitter sits more than 0.01 units off the local centreline are
		/// adjusted. Flight time t is range divided by bullet speed, b is the distance from the
		/// emitter to the target's position advanced by its velocity times t, and the yaw is
		/// atan2(-offset, b). For example, an emitter at x = 2 with b = 100 yaws about -1.15°,
		/// turning inward. Without a live target, convergence is 10000 and the barrel points
		/// straight.
		/// </summary>
		private void AdjustGunConvergence()
		{
			foreach (GunData gun in gunData)
			{
				Transform emitter = gun.Emitter;
				Transform barrel = gun.Component.Barrel;
				
				if (barrel == null)
				{
					continue;
				}
				
				float offSet = transform.InverseTransformPoint(emitter.position).x;
				if (Mathf.Abs(offSet) <= 0.01f)
				{
					continue;
				}
					
				if (targeting != null &&
					targeting.Target != null && 
					!targeting.Target.RadarTarget.IsDestroyed)
				{
					float x = -offSet;
					float z = Vector3.Distance(transform.position, targeting.Target.EffectivePosition);
					Transform targetT = targeting.Target.RadarTarget.transform;
					LORVEVEX.Utility.Optional<Rigidbody> targetRb = LORVEVEX.Utility.Optional<Rigidbody>.FromNullable(targetT.GetComponentInParent<Rigidbody>());
					float t = z / gun.Component.BulletData.speed;
					float b = Vector3.Distance(targetT.position + targetRb.Select(rb => rb.velocity).OrElse(Vector3.zero) * t, emitter.position);
					float r = Mathf.Atan2(x, b) * Mathf.Rad2Deg;
					barrel.localRotation = Quaternion.Euler(0, r, 0);
					gun.Convergence = z;
				}
				else
				{
					gun.Convergence = 10000;
					barrel.localRotation = Quaternion.Euler(0, 0, 0);
				}				
			}
		}
		
		
		public List<Transform> gunsReadyToFire()
		{
			return
				gunData
				.Where(g => g.IsReadyToFire)
				.Select(g => g.Emitter)
				.ToList();
		}


		public IEnumerable<GunData> GunsBeingFiredNow
		{
			get
			{
				// Non-empty only after the sequencer has marked guns in CurrentPowerRequirement.
				return gunData.Where(g => g.MarkedToFireNow && g.IsReadyToFire);
			}
		}


		public IEnumerable<GunData> GunData
		{
			get
			{
				return gunData;
			}
		}


		public float DPS
		{
			get
			{
				// Sum of base damage divided by cooldown for each gun; a gun doing 10 damage every
				// 0.5 s adds 20.
				return gunData.SumOrZero(g => g.Component.BulletData.baseDamage / g.Component.CooldownTime);
			}
		}
		
		public float MissileLockStrength01
		{
			get; private set;
		}
		

		/// <summary>
		/// Must run before ConsumePower in each power cycle, because it is the only place the
		/// sequencer marks guns to fire. Demand is the per-shot drain of marked, ready guns when a
		/// shot is requested, plus the missile constant. Prohibited firing returns 0 without
		/// marking any guns.
		/// </summary>
		public float CurrentPowerRequirement(float totalPowerSystemCapacity)
		{
			if (IsFiringProhibited)
			{
				return 0;
			}
			gunSequencer.MarkGunsToFireNow(this, gunData);
			return (canAndWantToFire() ? GunsBeingFiredNow.SumOrZero(g => g.Component.PowerDrainedPerShot) : 0) +
					(CanAndWantToLaunchMissile() ? POWER_TO_LAUNCH_MISSILE : 0);
		}
		
		
		private static float randomSign()
		{
			return UnityEngine.Random.value < 0.5 ? 1 : -1;
		}
		
		private bool canAndWantToFire()
		{
			return shotRequested && gunsReadyToFire().Count > 0;
		}
		
		private bool CanAndWantToLaunchMissile()
		{
			if (missileLaunchRequested && missileToFire != null && missileReloadedTime <= Time.time)
			{
				// Fire-and-forget missiles skip the lock threshold; guided ones need
				// lockOnStrengthNeededToLaunch.
				return missileToFire.MissileData.IsFireAndForget || missileLockStrength >= missileToFire.MissileData.lockOnStrengthNeededToLaunch;
			}
			return false;
		}
		
		
		public float ConsumePower(float powerAmount, float totalPowerSystemCapacity)
		{
			if (IsFiringProhibited)
			{
				return 0;
			}
			
			float consumedAmount = 0;
			// The sequencer can veto a shot through OnBeforeFire. Guns draw power first, and the
			// missile gets only what remains.
			if (canAndWantToFire() && gunSequencer.OnBeforeFire(this, powerAmount, totalPowerSystemCapacity))
			{
				consumedAmount += doFire(powerAmount);
			}
			if (CanAndWantToLaunchMissile())
			{
				float remaining = powerAmount - consumedAmount;
				return consumedAmount + DoLaunchMissile(remaining);
			}
			return consumedAmount;
		}
		

		private void FindGunData()
		{
			// Clearing first makes repeated calls idempotent; with no grid found, the list stays
			// empty.
			gunData.Clear();
			
			EquipmentGrids equipmentGrids = transform.GetYoungestComponentInParents<EquipmentGrids>();
			if (equipmentGrids == null)
			{
				return;
			}
			
			gunData.AddRange(
				equipmentGrids.Components
					.Where(c => c is BaseGunComponent)
					.Select(c => new GunData((BaseGunComponent)c)));
		}
		

		/// <summary>
		/// Decides which guns are marked each cycle and is told which ones fired; Simple is the
		/// default.
		/// </summary>
		private IGunSequencer gunSequencer = new SimpleGunSequencer();
		
		
		public int GetPowerSystemPriority()
		{
			return gunsPowerPriority;
		}
		
		
		/// <summary>
		/// Cycles Burst, then Volley, then Simple, then Burst; any other type goes to Burst.
		/// Reinitialize hands the current guns to the new sequencer.
		/// </summary>
		public void ToggleSequencer()
		{
			if (gunSequencer is BurstGunSequencer)
			{
				SystemMessageContainer.NewMessage("Volley firing mode");
				gunSequencer = new VolleyGunSequencer();
			}
			else if (gunSequencer is VolleyGunSequencer)
			{
				SystemMessageContainer.NewMessage("Auto firing mode");
				gunSequencer = new SimpleGunSequencer();
			}
			else
			{
				SystemMessageContainer.NewMessage("Burst firing mode");
				gunSequencer = new BurstGunSequencer();
			}
			gunSequencer.Reinitialize(gunData);
		}
		
		
		public string CurrentSequencerLabel
		{
			get
			{
				return gunSequencer.Label;
			}
		}
		
		
		/// <summary>
		/// Estimates the lead point. Time is the distance divided by the speed of the bullet
		/// relative to the target, so at a distance of 1000 with bullets at 500 and no relative
		/// motion it is 2 s, which counts as in range if the bullet lifetime is 3 s. The aim is on
		/// target when the local error is under 1 unit. This method also refreshes the cached
		/// on-target flag, and IsTargetInRange calls it too.
		/// </summary>
		public AimingPointCalculation CalculateAimingPoint(Transform target, Vector3 aimError = default(Vector3))
		{
			Vector3 myVelocity = gameObject.GetComponentInParent<Rigidbody>().velocity;
			Vector3 theirVelocity = 
				target
				.GetComponentInParent<Rigidbody>()
				.ToOptional().Select(b => b.velocity)
				.OrElse(Vector3.zero);

			Vector3 relativeVelocity = FiringDirection * BulletSpeed + myVelocity - theirVelocity;
			
			float time = transform.DistanceTo(target) / relativeVelocity.magnitude;
			// Target motion is taken relative to the shooter, and aimError is added to the
			// predicted target position.
			Vector3 targetPredictedPosition = target.position + (theirVelocity - myVelocity) * time + aimError;
			Vector3 bulletPredictedPosition = transform.position + FiringDirection * BulletSpeed * time;
			Vector3 positionError =
				transform.InverseTransformPoint(targetPredictedPosition) - 
				transform.InverseTransformPoint(bulletPredictedPosition);
			
			bool isInRange = time < BulletTimeToLive;

			isOnTargetAndInRange = isInRange && positionError.magnitude < 1;
			lastRangeCalculationTime = Time.time;
			
			return new AimingPointCalculation() 
			{
				isInRange = isInRange,
				targetPredictedPosition = targetPredictedPosition,
				bulletPredictedPosition = bulletPredictedPosition,
				errorInLocalCoordinates = positionError
			};
		}
		
		
		public bool IsInCrosshair(KnownObject target)
		{
			return DistanceFromCrosshair01(target) < 0.25f;
		}
		
		
		/// <summary>
		/// Returns 1 for targets behind. Otherwise it returns the XY length of the unit direction
		/// in local space, which is the sine of the off-axis angle; IsInCrosshair's limit of 0.25
		/// is about 14.5°.
		/// </summary>
		public float DistanceFromCrosshair01(KnownObject target)
		{
			Vector3 targetPos = transform.InverseTransformPoint(target.EffectivePosition);
			if (targetPos.z < 0)
			{
				return 1;
			}
			return targetPos.normalized.WithoutZ().magnitude;
		}
		
		
		public bool IsTargetInRange(Transform target)
		{
			return CalculateAimingPoint(target).isInRange;
		}
		
		
		/// <summary>
		/// Picks any missile when none is selected, otherwise the next one in the bay. When the
		/// choice does not change, only messages are posted and the lock is kept. On a change, the
		/// lock resets, the reload timer starts, and the event fires even when the result is null.
		/// </summary>
		public void SelectNextMissile(bool postSystemMessages = false)
		{
			if (missileBay == null)
			{
				if (postSystemMessages)
				{
					SystemMessageContainer.NewMessage("No missile bay");
				}
				return;
			}
			
			BaseMissile previousMissile = missileToFire;
			if (missileToFire == null)
			{
				missileToFire = missileBay.FindAnyMissile();
			}
			else
			{
				missileToFire = missileBay.FindNextItem(missileToFire) as BaseMissile;
			}
			if (previousMissile == missileToFire)
			{
				if (postSystemMessages)
				{
					SystemMessageContainer.NewMessage(missileToFire == null ? "No missiles" : "No other missile");
				}
				return;
			}
			missileLockStrength = 0f;
			if (missileToFire != null)
			{	
				missileReloadedTime = missileToFire.MissileData.loadingTime + Time.time;
				if (postSystemMessages)
				{
					SystemMessageContainer.NewMessage(missileToFire.GuiName + " selected");
				}
			}
			else if (postSystemMessages)
			{
				SystemMessageContainer.NewMessage("No missiles");
			}
			
			if (RaiseMissileSelectedEvent != null)
			{
				RaiseMissileSelectedEvent(this, missileToFire);
			}
		}
	}
}
