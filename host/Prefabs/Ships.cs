// The ships and what their guns and bays fire. A ship is built from a Hull (its figures) by BuildShip: the
// components its scripts read on the root, a "Geometry" child with a unit-cube collider, the cockpit and nav
// cameras, "Guns" with its barrels and missile emitters, and under "Components" one equipment part of each kind
// (reactor, capacitor, thrusters, warp coil, shield, sensor, comms, guns). A "Shield" child carries the FXV shield
// collider that bullets meet first; a starship also has two turrets (top and bottom) on a "Turrets" grid, each spawned
// from the Turret prefab by its BaseTurretComponent. New ships: a new Hull and a Get line.
using System;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.Effects;
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.ShipSystems.Inventory;
using LORVEVEX.ShipSystems.Power;
using LORVEVEX.ShipSystems.Weapons;
using LORVEVEX.Utility;
using FXV;
using UnityEngine;
using static Host.Build;

namespace Host {
	public static partial class Prefabs {
		/// <summary>A ship's figures; rates are per second, as the inspector shows them.</summary>
		public sealed class Hull {
			public string Name;
			public ShipClass Class;
			public Vector3 Size;
			public float Mass, Fuel, Hp;
			public Dictionary<ShieldOrArmorIndex, float> Armor, Shield;
			public float Generation, ReactorFuel, Storage, StorageRate, Capacitor;
			public float MaxSpeed, Thrust, TurnRate, EngineDrain, EngineFuel;
			public float AfterburnerSpeed, AfterburnerThrust, AfterburnerDrain, AfterburnerFuel, InertiaComp;
			public float ShieldRecharge, ShieldDrain, WarpSpeed, WarpDistance, WarpDrain;
			public float GunDamage, GunSpeed, GunCooldown, ShotEnergy, GunHoming;
			public int Decoys, Turrets;
			/// <summary>Internal sections (the Damage materials, 100 hp each): subsystems the console's dmg and lsdmg reach. Each
			/// takes an equal share of the cube's faces, by the faces' v (see CubeMesh).</summary>
			public string[] Sections = new string[0];
		}

		private static Dictionary<ShieldOrArmorIndex, float> Facings(float value, int count) =>
			Enum.GetValues(typeof(ShieldOrArmorIndex)).Cast<ShieldOrArmorIndex>().Take(count).ToDictionary(i => i, i => value);

		public static readonly Hull FighterHull = new Hull {
			Name = "Fighter", Class = ShipClass.FIGHTER, Size = new Vector3(8, 2, 10), Mass = 10, Fuel = 100, Hp = 100,
			Armor = Facings(20, 2), Shield = Facings(40, 2),
			Generation = 30, ReactorFuel = 0.2f, Storage = 100, StorageRate = 60, Capacitor = 50,
			MaxSpeed = 100, Thrust = 50, TurnRate = 90, EngineDrain = 15, EngineFuel = 1,
			AfterburnerSpeed = 200, AfterburnerThrust = 80, AfterburnerDrain = 45, AfterburnerFuel = 5, InertiaComp = 2,
			ShieldRecharge = 5, ShieldDrain = 10, WarpSpeed = 2000, WarpDistance = 2000, WarpDrain = 60,
			GunDamage = 5, GunSpeed = 400, GunCooldown = 0.2f, ShotEnergy = 1, Decoys = 10,
			Sections = new[] { "Cockpit", "Engines" },
		};

		public static readonly Hull StarshipHull = new Hull {
			Name = "Starship", Class = ShipClass.DESTROYER, Size = new Vector3(30, 10, 80), Mass = 500, Fuel = 1000, Hp = 1000,
			Armor = Facings(200, 4), Shield = Facings(300, 4),
			Generation = 200, ReactorFuel = 1, Storage = 1000, StorageRate = 400, Capacitor = 500,
			MaxSpeed = 40, Thrust = 20, TurnRate = 15, EngineDrain = 80, EngineFuel = 4,
			AfterburnerSpeed = 60, AfterburnerThrust = 10, AfterburnerDrain = 150, AfterburnerFuel = 10, InertiaComp = 1,
			ShieldRecharge = 20, ShieldDrain = 60, WarpSpeed = 3000, WarpDistance = 3000, WarpDrain = 300,
			GunDamage = 20, GunSpeed = 300, GunCooldown = 0.5f, ShotEnergy = 5, Decoys = 20, Turrets = 2,
		};

		/// <summary>The figures of a starship's turret: its gun (homing shells) and the thrusters that give its turn rates.</summary>
		public static readonly Hull TurretHull = new Hull {
			Name = "Turret", Class = ShipClass.DESTROYER, Size = new Vector3(3, 2, 3), Mass = 20, Hp = 150, TurnRate = 60,
			GunDamage = 8, GunSpeed = 500, GunCooldown = 0.4f, ShotEnergy = 2, GunHoming = 0.5f,
		};

		public static GameObject Fighter => Get("Fighter", root => BuildShip(root, FighterHull));
		public static GameObject Starship => Get("Starship", root => BuildShip(root, StarshipHull));
		public static GameObject Bullet => Get("Bullet", BuildBullet);
		public static GameObject MissileProjectile => Get("Missile", BuildMissileProjectile);
		/// <summary>The missile as cargo: what a bay holds and a vendor sells; it fires MissileProjectile.</summary>
		public static GameObject ViperMissile => Get("Viper VT", BuildViperMissile);
		/// <summary>A dumb-fire rocket (no lock needed, no guidance), the second load of a fighter's bay.</summary>
		public static GameObject HornetRocket => Get("Hornet DF", BuildHornetRocket);
		public static GameObject GunBarrel => Get("Gun barrel", root => BuildBarrel(root));
		/// <summary>What a BaseTurretComponent spawns at its hardpoint: a stationary Steering that turns, its own grid (gun
		/// and thrusters), Targeting, Guns, Damage and TurretAI.</summary>
		public static GameObject Turret => Get("Turret", BuildTurret);
		/// <summary>What Damage spawns where a ship explodes: Explosion with its light.</summary>
		public static GameObject Explosion => Get("Explosion", BuildExplosion);

		/// <summary>An equipment part of a hull on a prefab of its own, as a vendor sells it ("reactor", "gun", ...).</summary>
		public static GameObject Part(Hull hull, string kind) =>
			Get(hull.Name + " " + kind, root => AddPart(root, hull, kind));

		private static EquipmentGridComponent AddPart(GameObject go, Hull hull, string kind) => Parts.Single(p => p.kind == kind).add(go, hull);

		/// <summary>Places a copy of a ship prefab in the scene being built, as the editor places a prefab instance.</summary>
		public static GameObject PlaceShip(GameObject prefab, string name, Race race, Vector3 position) {
			var ship = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
			ship.name = name;
			ship.GetComponent<RadarTarget>().race = race;
			ship.GetComponent<NamedObject>().displayName = name;
			ship.GetComponent<SpaceShip>().Set("prefab", prefab.transform);
			return ship;
		}

		private static readonly Mesh cube = CubeMesh();
		/// <summary>The placeholder art: a unit cube, wound clockwise seen from outside so raycasts hit it. Face f (in the order
		/// +x, -x, +y, -y, +z, -z) has uv (0.5, (f + 0.5) / 6), the v by which a hit finds the ship's section.</summary>
		public static Mesh UnitCube => cube;

		private static Mesh CubeMesh() {
			var vertices = new List<Vector3>();
			var triangles = new List<int>();
			var uv = new List<Vector2>();
			foreach (var (n, u, v) in new[] {
				(Vector3.right, Vector3.up, Vector3.forward), (-Vector3.right, Vector3.forward, Vector3.up),
				(Vector3.up, Vector3.forward, Vector3.right), (-Vector3.up, Vector3.right, Vector3.forward),
				(Vector3.forward, Vector3.right, Vector3.up), (-Vector3.forward, Vector3.up, Vector3.right) }) {
				int a = vertices.Count;
				vertices.AddRange(new[] { n - u - v, n + u - v, n + u + v, n - u + v }.Select(p => p * 0.5f));
				triangles.AddRange(new[] { a, a + 1, a + 2, a, a + 2, a + 3 });
				uv.AddRange(Enumerable.Repeat(new Vector2(0.5f, (a / 4 + 0.5f) / 6), 4));
			}
			return new Mesh { name = "Cube", vertices = vertices.ToArray(), triangles = triangles.ToArray(), uv = uv.ToArray() };
		}

		/// <summary>A child "Geometry" holding the ship's or object's collider and renderer, scaled to size.</summary>
		public static GameObject Geometry(Transform parent, Vector3 size) {
			var geometry = Go("Geometry", parent);
			geometry.transform.localScale = size;
			geometry.Add<MeshCollider>(new { sharedMesh = cube });
			geometry.Add<MeshRenderer>();
			return geometry;
		}

		public static AnimationCurve Curve(params float[] timeValuePairs) {
			var curve = new AnimationCurve();
			for (int i = 0; i + 1 < timeValuePairs.Length; i += 2) curve.AddKey(timeValuePairs[i], timeValuePairs[i + 1]);
			return curve;
		}

		private static void BuildShip(GameObject root, Hull h) {
			root.Add<Rigidbody>(new { mass = h.Mass, useGravity = false });
			root.Add<NamedObject>(new { displayName = h.Name });
			root.Add<RadarTarget>(new {
				race = Race.PIRATES, mapIcon = Sprite(h.Name), noise = h.Mass * 10, detectionDifficulty = 10,
				acquireDifficulty = 20, semiDetectionDifficulty = 2,
			});
			root.Add<Damage>(new { initialHp = h.Hp, initialArmor = Dictionary(h.Armor), explosionPrefab = Explosion,
				materials = h.Sections.Select((key, i) => new Damage.MaterialDef { subsysKey = key, minv = (float)i / h.Sections.Length }).ToArray() });
			root.Add<DamageOverlayData>();
			root.Add<PowerSystem>();
			root.Add<PIDController>(new { pTerm = 2f, dTerm = 1f, iTerm = 0.01f });

			Geometry(root.transform, h.Size);
			root.GetComponent<Damage>().Set("fxvShield", Shield(root.transform, h.Size * 1.25f + Vector3.one * 4));
			var cockpit = Go("Cockpit", root.transform, new Vector3(0, h.Size.y, h.Size.z / 4));
			var nav = Go("Nav Camera", root.transform).Add<NavCamera>();
			nav.GetComponent<Camera>().enabled = false; // NavCamera's Start switches it on; a ship spawned mid-frame renders before its Start
			var decoys = Go("Decoy Launcher", root.transform, new Vector3(0, 0, -h.Size.z / 2)).Add<ParticleSystem>();
			decoys.gameObject.Add<AudioSource>();
			root.Add<Steering>(new {
				mainCamera = cockpit, fuelCapacity = h.Fuel, shipClass = h.Class, navCamera = nav, steeringPowerPriority = 1,
				externalCameraOffset = new Vector3(0, h.Size.y * 2, -h.Size.z * 2), decoyEmitter = decoys,
				decoyPower = 0.8f, decoyCooldown = 1f, initialDecoyCount = h.Decoys,
			});
			root.Add<Sensor>();

			// Before "Guns", so the turret parts spawn their turrets before Guns looks for its child turrets.
			var container = Go("Components", root.transform);
			var guns = Go("Guns", root.transform, new Vector3(0, 0, h.Size.z / 2));
			var bay = guns.Add<SimpleCargoBay>(new {
				maxVolume = 20f, initialItems = new List<SimpleCargoBay.InitiallyStoredItem> {
					new SimpleCargoBay.InitiallyStoredItem { item = ViperMissile.GetComponent<BaseMissile>(), count = 6 },
					new SimpleCargoBay.InitiallyStoredItem { item = HornetRocket.GetComponent<BaseMissile>(), count = 10 } },
			});
			// On rails a unit under the hull, outside its collider, so a missile's first steps meet nothing of its own ship.
			foreach (var x in new[] { -1f, 1f })
				Go("Missile Emitter", guns.transform, new Vector3(x * h.Size.x / 4, -h.Size.y / 2 - 1, 0)).tag = "Missile Emitter";
			root.Add<Targeting>();
			guns.Add<Guns>(new { targeting = root, gunsPowerPriority = 2, missileBay = bay });
			root.GetComponent<Targeting>().Set("guns", guns);

			var hardpoints = new[] { -1f, 1f }.Select(x => Go("Hardpoint", root.transform, new Vector3(x * h.Size.x / 2, 0, h.Size.z / 2))
				.Add<Hardpoint>(new { type = HardpointType.Gun, size = HardpointSize.S, children = new Hardpoint[0], guiName = x < 0 ? "Left gun" : "Right gun" }))
				.ToArray();
			foreach (var (kind, _) in Parts.Where(p => p.kind != "gun" && p.kind != "turret")) AddPart(Go(h.Name + " " + kind, container.transform), h, kind);
			for (int i = 0; i < hardpoints.Length; i++) {
				var gun = (BaseGunComponent)AddPart(Go(h.Name + " gun", container.transform), h, "gun");
				var barrel = BuildBarrel(Go("Gun barrel", root.transform, hardpoints[i].transform.localPosition));
				gun.Set(new { gridPosition = new Vector2Int(i, 0), hardpoint = hardpoints[i], _connectedObject = barrel.transform });
			}
			// Each turret stands on a tower over the shield, so its line-of-fire rays (a few degrees down) clear the hull and the shield.
			var turretHardpoints = Enumerable.Range(0, h.Turrets).Select(i => {
				var hardpoint = Go("Turret hardpoint", root.transform, new Vector3(0, (i == 0 ? 1 : -1) * (h.Size.y / 2 + 13), 0));
				hardpoint.transform.localRotation = Quaternion.Euler(0, 0, i * 180);
				return hardpoint.Add<Hardpoint>(new { type = HardpointType.Turret, size = HardpointSize.M, children = new Hardpoint[0], guiName = i == 0 ? "Top turret" : "Bottom turret" });
			}).ToArray();
			for (int i = 0; i < turretHardpoints.Length; i++)
				AddPart(Go(h.Name + " turret", container.transform), h, "turret").Set(new { gridPosition = new Vector2Int(i, 0), hardpoint = turretHardpoints[i] });
			var grids = new List<EquipmentGrid> {
				Grid("Core", 6, 2, new[] { GridComponentType.REACTOR, GridComponentType.ELECTRICAL, GridComponentType.ENGINE, GridComponentType.WARP_DRIVE, GridComponentType.MECHANICAL }),
				Grid("Weapons", 2, 1, new[] { GridComponentType.GUN }, hardpoints),
			};
			if (h.Turrets > 0) grids.Add(Grid("Turrets", h.Turrets, 1, new[] { GridComponentType.TURRET }, turretHardpoints));
			root.Add<EquipmentGrids>(new { componentBehaviorContainer = container, grids = Stacked(grids) });
			ShipEffects(root, h);
			root.Add<SpaceShip>();
			if (h.Class == ShipClass.FIGHTER) root.Add<ShipAI>(); else root.Add<StarshipAI>();
		}

		private static EquipmentGrid Grid(string name, int width, int height, GridComponentType[] types, params Hardpoint[] hardpoints) {
			object grid = new EquipmentGrid();
			grid.Set(new { guiName = name, dimensions = new Vector2Int(width, height), compatibleComponents = types, hardpoints });
			return (EquipmentGrid)grid;
		}

		private static ShieldOrArmorIndexFloatDictionary Dictionary(Dictionary<ShieldOrArmorIndex, float> values) {
			var result = new ShieldOrArmorIndexFloatDictionary();
			foreach (var pair in values) result.dictionary[pair.Key] = pair.Value;
			result.OnBeforeSerialize();
			return result;
		}

		private static PowerStorage Storage(string name, float capacity, float rate, bool isWarp = false) =>
			new PowerStorage(capacity, rate, rate, isWarp).Set("name", name);

		/// <summary>Each kind of equipment part: adds the part's component to go with its figures from the hull.</summary>
		private static readonly (string kind, Func<GameObject, Hull, EquipmentGridComponent> add)[] Parts = {
			("reactor", (go, h) => Equip<BaseReactorComponent>(go, h, "Core", GridComponentType.REACTOR, 0, new {
				powerGenerator = new PowerGenerator().Set(new { generationRate = h.Generation, fuelUse = h.ReactorFuel }),
				powerStorages = new[] { Storage("Main", h.Storage, h.StorageRate) } })),
			("capacitor", (go, h) => Equip<BaseCapacitorComponent>(go, h, "Core", GridComponentType.ELECTRICAL, 1, new {
				powerStorages = new[] { Storage("Capacitor", h.Capacitor, h.StorageRate) } })),
			("thrusters", (go, h) => Equip<BaseThrusterComponent>(go, h, "Core", GridComponentType.ENGINE, 2, new {
				maxSpeed = h.MaxSpeed, maxSpeedReverse = h.MaxSpeed / 4, acceleration = new Vector3(h.Thrust / 2, h.Thrust / 2, h.Thrust) * h.Mass,
				turnRates = Vector3.one * h.TurnRate, powerDrainAtFullThrottle = h.EngineDrain, afterburnerAcceleration = h.AfterburnerThrust * h.Mass,
				afterburnerMaxSpeed = h.AfterburnerSpeed, afterburnerPowerDrain = h.AfterburnerDrain, intertiaCompensatorPower = h.InertiaComp,
				afterburnerIntertiaCompPower = h.InertiaComp / 2, fuelConsumptionAtFullPower = h.EngineFuel, afterburnerFuelConsumption = h.AfterburnerFuel })),
			("warp coil", (go, h) => Equip<BaseWarpcoilComponent>(go, h, "Core", GridComponentType.WARP_DRIVE, 3, new {
				_warpMaxSpeed = h.WarpSpeed, _warpAccelerationDistance = h.WarpDistance, _powerDrainAtFullWarp = h.WarpDrain,
				_warpPowerStorages = new[] { Storage("Warp", h.WarpDrain * 2, h.WarpDrain, true) }, _powerDrainAtSpeed = Curve(0, 0, 1, 1) })),
			("shield", (go, h) => Equip<BaseShieldComponent>(go, h, "Core", GridComponentType.ELECTRICAL, 4, new {
				shieldCooldown = 2f, maxShieldRechargeRate = h.ShieldRecharge, powerDrainAtMaxRechargeRate = h.ShieldDrain,
				shieldRechargePowerPriority = 3, maxHitPoints = Dictionary(h.Shield) })),
			("sensor", (go, h) => Equip<BaseSensorComponent>(go, h, "Core", GridComponentType.ELECTRICAL, 5, new {
				_activePower = 100f, _maxRange = 10000f, _dropOffRange = 8000f, _powerModifierForAcquiredTarget = 1.2f,
				_noisePenetrationMod01 = 0.5f, _passiveSemiDetectionLevel = 1e-6f, _passiveDetectionLevel = 1e-5f,
				_passiveAcquireLevel = 1e-4f, _beamShape = Curve(-1, 1, 1, 1), _noiseBlipChance = Curve(0, 0, 1, 0) })),
			("comms", (go, h) => Equip<BaseCommsComponent>(go, h, "Core", GridComponentType.MECHANICAL, 6, new { _transmitPower = 10000f })),
			("gun", (go, h) => Equip<BaseGunComponent>(go, h, "Weapons", GridComponentType.GUN, 0, new {
				bulletPrefab = Bullet, cooldownTime = h.GunCooldown, powerDrainedPerShot = h.ShotEnergy, _connectedObjectPrefab = GunBarrel,
				hardpointType = HardpointType.Gun, hardpointSize = HardpointSize.S,
				bulletData = new BulletData { baseDamage = h.GunDamage, speed = h.GunSpeed, timeToLive = 3, isFighterWeapon = h.Class == ShipClass.FIGHTER,
					homingRatio = h.GunHoming, homingDistance = 300, homingMaxDeviation = 15 } })),
			("turret", (go, h) => Equip<BaseTurretComponent>(go, h, "Turrets", GridComponentType.TURRET, 0, new {
				_connectedObjectPrefab = Turret, hardpointType = HardpointType.Turret, hardpointSize = HardpointSize.M, turretMode = TurretMode.DefendShip, guid = "" })),
		};

		private static T Equip<T>(GameObject go, Hull h, string grid, GridComponentType type, int slot, object stats) where T : EquipmentGridComponent {
			var part = go.Add<T>(stats);
			part.Set(new {
				guiName = go.name, gridName = grid, componentType = type, mass = h.Mass / 10, icon = Sprite(go.name),
				gridPosition = new Vector2Int(slot % 6, slot / 6), gridSpan = Vector2Int.one, compatibleShipClasses = new[] { h.Class },
			});
			return part;
		}

		/// <summary>A gun's barrel: the connected object a gun part fires from, with its "Projectile Emitter".</summary>
		private static GameObject BuildBarrel(GameObject barrel) {
			Go("Emitter", barrel.transform, new Vector3(0, 0, 1)).tag = "Projectile Emitter";
			return barrel;
		}

		/// <summary>The FXV shield around a ship: a cube mesh collider (so bullets from inside pass it) whose hits flash.</summary>
		private static LorvevexFxvShieldAdapter Shield(Transform parent, Vector3 size) {
			var shield = Go("Shield", parent);
			shield.transform.localScale = size;
			shield.Add<MeshCollider>(new { sharedMesh = cube });
			var material = Asset<Material>("Shield");
			material.SetColor("_Color", new Color(0.3f, 0.6f, 1f, 0.5f));
			material.SetColor("_TextureColor", new Color(0.5f, 0.8f, 1f, 0.8f));
			material.SetFloat("_PatternPower", 2f);
			shield.Add<MeshRenderer>(new { material });
			shield.Add<FXVShield>();
			return shield.Add<LorvevexFxvShieldAdapter>(new { dissipationCurve = Curve(0, 1, 0.5f, 0) });
		}

		private static void BuildTurret(GameObject root) {
			var h = TurretHull;
			root.Add<PIDController>(new { pTerm = 20f, dTerm = 10f, iTerm = 0f });
			Geometry(root.transform, h.Size).transform.localPosition = new Vector3(0, h.Size.y / 2, 0);
			var barrels = Go("Barrels", root.transform, new Vector3(0, h.Size.y, 0));
			root.Add<Steering>(new { isStationary = true, shipClass = h.Class, pitchElement = barrels });
			root.Add<TurretPitchLimiter>(new { pitchElement = barrels });
			var guns = Go("Guns", barrels.transform);
			root.Add<Targeting>();
			guns.Add<Guns>(new { targeting = root, gunsPowerPriority = 2 });
			root.GetComponent<Targeting>().Set("guns", guns);
			root.Add<Damage>(new { initialHp = h.Hp, explosionPrefab = Explosion });

			var container = Go("Components", root.transform);
			AddPart(Go("Turret thrusters", container.transform), h, "thrusters").Set("gridPosition", new Vector2Int(2, 0));
			for (int i = 0; i < 2; i++) {
				var gun = (BaseGunComponent)AddPart(Go("Turret gun", container.transform), h, "gun");
				gun.Set(new { gridPosition = new Vector2Int(i, 0), _connectedObject = BuildBarrel(Go("Gun barrel", barrels.transform, new Vector3(i - 0.5f, 0, 1))).transform });
			}
			root.Add<EquipmentGrids>(new {
				componentBehaviorContainer = container,
				grids = new[] { Grid("Turret", 3, 1, new[] { GridComponentType.GUN, GridComponentType.ENGINE }) },
			});
			root.Add<TurretAI>(new { turretModeOverride = Optional<TurretMode>.Empty });
		}

		private static void BuildExplosion(GameObject root) {
			root.Add<Explosion>(new { timeToLive = 1.5f });
			Go("Light", root.transform).Add<Light>(new { range = 1f });
		}

		private static void BuildBullet(GameObject root) {
			root.Add<Rigidbody>(new { useGravity = false });
			root.Add<LORVEVEX.DamageRelated.Bullet>();
		}

		private static void BuildMissileProjectile(GameObject root) {
			root.Add<Rigidbody>(new { useGravity = false });
			root.Add<SphereCollider>(new { isTrigger = true });
			// A body of its own (kinematic: it never moves by itself), so what the blast radius touches is reported to the
			// collector only, not as the missile's own trigger hits.
			var blast = Go("Blast Radius", root.transform);
			blast.Add<Rigidbody>(new { useGravity = false });
			blast.Add<SphereCollider>(new { isTrigger = true, radius = 60f });
			root.Add<LORVEVEX.DamageRelated.MissileProjectile>(new { colliderCollector = blast.Add<ColliderCollector>() });
			root.Add<MissileAI>();
		}

		// Turn rates and bleed are per frame, as MissileProjectile.TurnTowards applies them; the chance curves are read
		// at the lock strength (0..1) by MissileAI's rolls.
		private static void BuildViperMissile(GameObject root) {
			root.Add<BaseMissile>(new {
				label = "Viper VT", description = "Homing missile", icon = Sprite("Viper VT"), volume = 1f, projectilePrefab = MissileProjectile,
				missileData = new MissileData {
					bullet = new BulletData { speed = 60, timeToLive = 10, explosionRadius = 50, explosionDamage = 100,
						proximityFuseRadius = 10, proximityUnconditionalFuseRadius = 3, proximityFuseDelaySeconds = 0.5f },
					loadingTime = 2, acceleration = 120, accelerationTime = 3, slidingFactor = 0.5f,
					turnRateAtVelocity = Curve(0, 4, 400, 1.5f), velocityBleedAtTurnAngle = Curve(0, 0, 4, 0.005f),
					maxLockOnStrength = 1, lockOnStrengthBonusAtLaunch = 0.2f, lockOnMaxRange = 1500, lockOnFoV = 30,
					lockOnStrengthNeededToLaunch = 0.5f, lockStrengthChangeAtTargetAoA = Curve(0, 0.5f, 0.1f, 0, 1, -1),
					chanceToLoseTrackingCurve = Curve(0, 0.5f, 0.5f, 0), chanceToRegainTrackingCurve = Curve(0, 0, 0.5f, 0.2f, 1, 1),
					chanceToSwerveCurve = Curve(0, 0.3f, 0.5f, 0), chanceToChangeTargetCurve = Curve(0, 0.2f, 0.5f, 0),
					chanceToSelfDestructCurve = Curve(0, 0.1f, 0.3f, 0),
				},
			});
		}

		private static void BuildHornetRocket(GameObject root) {
			root.Add<BaseMissile>(new {
				label = "Hornet DF", description = "Dumb-fire rocket", icon = Sprite("Hornet DF"), volume = 0.5f, projectilePrefab = MissileProjectile,
				missileData = new MissileData {
					bullet = new BulletData { speed = 150, timeToLive = 5, explosionRadius = 20, explosionDamage = 30,
						proximityFuseRadius = 5, proximityUnconditionalFuseRadius = 2, proximityFuseDelaySeconds = 0.3f },
					loadingTime = 0.5f, acceleration = 200, accelerationTime = 2, turnRateAtVelocity = Curve(0, 0), velocityBleedAtTurnAngle = Curve(0, 0),
					lockStrengthChangeAtTargetAoA = Curve(0, 0), chanceToLoseTrackingCurve = Curve(0, 0), chanceToRegainTrackingCurve = Curve(0, 0),
					chanceToSwerveCurve = Curve(0, 0), chanceToChangeTargetCurve = Curve(0, 0), chanceToSelfDestructCurve = Curve(0, 0),
				},
			});
		}
	}
}
