/*
 * Drives whole combat scenes through the game's own input and UI commands and checks the results
 * on the live objects. Each test goes through StartCombat (or Start for the tech demo), moves
 * ships with Place, deals damage directly with Hit, and advances play with Run commands. Until
 * polls a condition between short waits, while Shots and the tests' local watchers hook
 * EngineHost.Updated to sample state as play runs. The first group checks what the player sees
 * (targeting, gun modes, missiles, turrets, wrecks, AI fights), the second the damage, lock and AI
 * numbers those rest on. Several tests end by asserting that EngineHost collected no exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using LORVEVEX.AI;
using LORVEVEX.AI.Behaviors;
using LORVEVEX.AI.Behaviors.Missile;
using LORVEVEX.AI.Behaviors.Starship;
using LORVEVEX.AI.Orders;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Weapons;
using LORVEVEX.Utility;
using UnityEngine;
using Xunit;
using static Host.Build;
using Object = UnityEngine.Object;

namespace Tests {
	public class CombatTests : GameTest {
		/// <summary>
		/// Resolves the ship by name on every use, so a test that goes on working with a ship after
		/// destroying it keeps it in a local first, as the explosion test does.
		/// </summary>
		private static SpaceShip Ship(string name) => GameObject.Find(name).GetComponent<SpaceShip>();
		private static SpaceShip Player => Ship("PlayerShip");
		private static SpaceShip Opponent => Ship("OpponentShip");
		/// <summary>
		/// Every ship the entity manager knows whose radar target has the race; with one fighter
		/// bought for a side, Single with s != Opponent or s != Player picks it out from that
		/// side's starting ship.
		/// </summary>
		private static IEnumerable<SpaceShip> Ships(Race race) => EntityManagers.Instance.spaceShips.All().Where(s => s.RadarTarget.race == race);
		/// <summary>
		/// The guns are taken from the Steering component of whatever component is given, so the
		/// same call serves a ship and a turret (GunsOf(top) below).
		/// </summary>
		private static Guns GunsOf(Component c) => c.GetComponent<Steering>().MyGuns.OrDefault;
		private static BaseMissile Viper => Prefabs.ViperMissile.GetComponent<BaseMissile>();
		private static BaseMissile Hornet => Prefabs.HornetRocket.GetComponent<BaseMissile>();
		/// <summary>
		/// True when the text appears anywhere in the current screen dump, so a short string also
		/// matches a longer label that contains it.
		/// </summary>
		private static bool Shown(string text) => Session.Screen().Contains(text);
		private static float Shield(Damage d, ShieldOrArmorIndex i) => d.shieldValue(i);
		private static float Armor(Damage d, ShieldOrArmorIndex i) => d.armorValue(i);

		/// <summary>From the welcome menu into the sandbox and combat, with ships bought for each fleet first, as
		/// SandboxTests does; random numbers repeat from run to run.</summary>
		private void StartCombat(string[] mine = null, string[] theirs = null) {
			// The fixed seed and the waits between steps let the menu, the vendor switch and the
			// combat scene come up before the next click; with theirs null the vendor is never
			// switched, so only mine is bought.
			Start(seed: 3);
			Run("wait 1");
			EnterSandbox();
			foreach (var name in mine ?? new string[0]) Buy(name);
			if (theirs != null) {
				Run("click \"Next vendor\"", "wait 0.2");
				foreach (var name in theirs) Buy(name);
			}
			Run("click \"Start combat\"", "wait 0.5");
		}

		/// <summary>
		/// Each purchase is followed by a short wait so the bought ship exists before the next
		/// click.
		/// </summary>
		private void Buy(string prefabName) {
			BuyShip(prefabName);
			Run("wait 0.1");
		}

		/// <summary>Puts a ship at a distance ahead of another, its AI and turrets idle unless asked, facing as given.</summary>
		private static void Place(SpaceShip ship, SpaceShip from, float distance, bool keepAI = false) {
			// A negative distance puts the ship behind; tests use -3000 and -5000 to park a ship
			// far from the fight. Copying the rotation makes both face the same way, so at a
			// positive distance the placed ship shows its back to the other.
			ship.transform.position = from.transform.position + from.transform.forward * distance;
			ship.transform.rotation = from.transform.rotation;
			if (keepAI) return;
			foreach (var ai in ship.GetComponentsInChildren<BehaviorDrivenAI>()) ai.enabled = false;
		}

		/// <summary>
		/// Checks before each 0.1 s wait, so a condition already true costs no time; the check
		/// after the loop makes the result reflect the last state even when the time ran out. Six
		/// seconds allows about 60 waits.
		/// </summary>
		private bool Until(Func<bool> condition, float seconds) {
			for (float t = 0; t < seconds && !condition(); t += 0.1f) Run("wait 0.1");
			return condition();
		}

		/// <summary>
		/// towardsSide is in the ship's own frame: TransformDirection turns it into world space and
		/// the minus sign makes the hit travel inwards, so Vector3.forward lands on the FRONT
		/// section, as the damage test checks. The hit is at the ship's centre, with no attacker;
		/// part defaults to the ship, and a turret's Geometry or the shield collider sends the hit
		/// there instead.
		/// </summary>
		private static DamageResult Hit(SpaceShip ship, float amount, Vector3 towardsSide, DamageType type = DamageType.SHIELDS_THEN_HULL, GameObject part = null) =>
			ship.Damage.DealDamage(new DamageContext(amount, 0, ship.transform.position, -ship.transform.TransformDirection(towardsSide),
				part ?? ship.gameObject, null, type, Vector3.zero, false));

		/// <summary>Counts the projectiles of an owner that appear, frame by frame, while the commands run.</summary>
		private List<(float time, int count)> Shots(RadarTarget owner, Func<Bullet, bool> which, params string[] commands) {
			// Bullets already present go into seen first so only new ones count. seen.Add is the
			// last test in the filter, so a bullet is recorded only when it matches owner and
			// filter, and once across all updates; each entry is the game time and how many new
			// bullets appeared then. The finally removes the hook even when Run throws.
			var seen = new HashSet<Bullet>(Object.FindObjectsOfType<Bullet>());
			var spawns = new List<(float, int)>();
			Action spy = () => {
				int n = Object.FindObjectsOfType<Bullet>().Count(b => b.Owner == owner && which(b) && seen.Add(b));
				if (n > 0) spawns.Add((Time.time, n));
			};
			EngineHost.Updated += spy;
			try { Run(commands); } finally { EngineHost.Updated -= spy; }
			return spawns;
		}

		/// <summary>
		/// Turret bullets are told apart by a speed equal to the turret hull's gun speed, so the
		/// turret tests count only shots at that speed among the owner's bullets.
		/// </summary>
		private static bool FromTurret(Bullet b) => ((BulletData)b.Get("BulletData")).speed == Prefabs.TurretHull.GunSpeed;

		// ---------- one test a job ----------

		[Fact]
		public void TargetsCycleThroughTheListAttackersCrosshairsAndSubsystemsAndADestroyedTargetIsDropped() {
			// With one pirate fighter bought there are two hostile targets; two NextTarget presses
			// must give both, and sorting by name makes the check independent of which comes
			// first.
			StartCombat(theirs: new[] { "Fighter" });
			var fighter = Ships(Race.PIRATES).Single(s => s != Opponent);
			var targeting = Player.Targeting;
			Run("press NextTarget");
			var first = targeting.Target.RadarTarget;
			Run("press NextTarget");
			Assert.NotEqual(first, targeting.Target.RadarTarget);
			Assert.Equal(new[] { Opponent.RadarTarget, fighter.RadarTarget }.OrderBy(t => t.name), new[] { first, targeting.Target.RadarTarget }.OrderBy(t => t.name));

			// LookAt puts each ship on the nose in turn, so NextTargetInCrosshairs must pick the
			// one straight ahead.
			Player.transform.LookAt(Opponent.transform);
			Run("press NextTargetInCrosshairs");
			Assert.Equal(Opponent.RadarTarget, targeting.Target.RadarTarget);
			Player.transform.LookAt(fighter.transform);
			Run("press NextTargetInCrosshairs");
			Assert.Equal(fighter.RadarTarget, targeting.Target.RadarTarget);

			// A 1-point hit that names Opponent as its source makes it an attacker of the player,
			// which NextAttacker must then select.
			Player.Damage.DealDamage(new DamageContext(1, 0, Player.transform.position, Player.transform.forward, Player.gameObject,
				Opponent.RadarTarget, DamageType.SHIELDS_THEN_HULL, Vector3.zero, false));
			Run("press NextAttacker");
			Assert.Equal(Opponent.RadarTarget, targeting.Target.RadarTarget);

			// The starship's turrets are its subsystems; one destroyed is skipped, and dropped if it was the one selected.
			Run("press NextSubsystem");
			Assert.Equal("Top turret", targeting.TargetSubsystem.Key);
			Run("press NextSubsystem");
			Assert.Equal("Bottom turret", targeting.TargetSubsystem.Key);
			var bottom = targeting.TargetSubsystem.TurretComponent.connectedObject();
			// 700 on the bottom turret's Geometry, coming from below, must destroy that turret;
			// one wait later the selection is cleared, and two more presses end on the top turret.
			Hit(Opponent, 700, -Vector3.up, part: bottom.Find("Geometry").gameObject);
			Assert.True(bottom.GetComponent<Damage>().IsDestroyed);
			Run("wait 0.1");
			Assert.Null(targeting.TargetSubsystem);
			Run("press NextSubsystem", "press NextSubsystem");
			Assert.Equal("Top turret", targeting.TargetSubsystem.Key);

			// 5000 straight to the hull destroys the starship; the player's target is cleared and
			// NextTarget falls on the fighter, the only hostile left.
			Opponent.Damage.dealDamageStraightToHp(5000);
			Run("wait 0.1");
			Assert.Null(targeting.Target);
			Run("press NextTarget");
			Assert.Equal(fighter.RadarTarget, targeting.Target.RadarTarget);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void GunsFireInEachModeAndTheHitShipLosesShieldsThenArmourThenHull() {
			// The starship is parked 3000 behind and the fighter 5000 ahead while the modes are
			// counted. Modes go Auto, Burst, Volley and back to Auto, each press shown as a
			// message.
			StartCombat(theirs: new[] { "Fighter" });
			Place(Opponent, Player, -3000);
			var enemy = Ships(Race.PIRATES).Single(s => s != Opponent);
			Place(enemy, Player, 5000);
			var auto = Shots(Player.RadarTarget, b => true, "hold FireGuns 1", "wait 0.3");
			Run("press GunFiringMode");
			var burst = Shots(Player.RadarTarget, b => true, "hold FireGuns 1", "wait 0.3");
			Run("press GunFiringMode");
			var volley = Shots(Player.RadarTarget, b => true, "hold FireGuns 1", "wait 0.3");
			Run("press GunFiringMode");
			Assert.True(Shown("Burst firing mode") && Shown("Volley firing mode") && Shown("Auto firing mode"));
			// Auto and volley spawn two bullets in each update they fire, burst one; over the same
			// commands burst gives 8 to 10 spawn moments against 4 to 5 for auto.
			Assert.All(auto, s => Assert.Equal(2, s.count));
			Assert.All(burst, s => Assert.Equal(1, s.count));
			Assert.All(volley, s => Assert.Equal(2, s.count));
			Assert.InRange(auto.Count, 4, 5);
			Assert.InRange(burst.Count, 8, 10);

			// Up close the enemy fighter's shields go first, then its armour, then (past the section behind its back) its hull, and it explodes.
			Place(enemy, Player, 150);
			var d = enemy.Damage;
			var shields = new List<float>();
			var armour = new List<float>();
			var hull = new List<float>();
			EngineHost.Updated += Sample;
			void Sample() { shields.Add(Shield(d, ShieldOrArmorIndex.BACK)); armour.Add(Armor(d, ShieldOrArmorIndex.BACK)); hull.Add(d.hp); }
			Run("axis FireGuns 1");
			Until(() => d.IsDestroyed, 14);
			Run("axis FireGuns 0");
			EngineHost.Updated -= Sample;
			Assert.True(d.IsDestroyed);
			// Sample recorded the back shield, back armour and hull each update while the guns
			// fired for up to 14 s; FindIndex gives the first update at which each gave way
			// (shield 0, armour under 20, hull under 100), and the order must be shield, then
			// armour, then hull.
			int shieldsGone = shields.FindIndex(v => v == 0), armourHit = armour.FindIndex(v => v < 20), hullHit = hull.FindIndex(v => v < 100);
			Assert.True(shieldsGone > 0 && armourHit >= shieldsGone && hullHit > armourHit, $"{shieldsGone} {armourHit} {hullHit}");

			// A bullet that meets something with no Damage is spent there.
			Run("wait 3");
			// After a wait, a 50 by 50 by 2 wall 100 ahead with only a mesh collider takes the
			// next shots: bullets are fired, and none is left in the scene or in the entity
			// manager's bullet list.
			var wall = new GameObject("Wall");
			wall.transform.position = Player.transform.position + Player.transform.forward * 100;
			wall.transform.localScale = new Vector3(50, 50, 2);
			wall.Add<MeshCollider>(new { sharedMesh = Prefabs.UnitCube });
			var fired = Shots(Player.RadarTarget, b => true, "hold FireGuns 0.3", "wait 0.5");
			Assert.NotEmpty(fired);
			Assert.Empty(Object.FindObjectsOfType<Bullet>());
			Assert.Empty(EntityManagers.Instance.bullets.All());
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void ALockedMissileFliesToItsTargetWithAnAlertAndDecoysPullAnEnemyMissileOff() {
			StartCombat();
			var guns = GunsOf(Player);
			Place(Opponent, Player, 700);
			Opponent.transform.LookAt(Player.transform);
			// Viper is selected first; NextMissile goes to Hornet and back, and launching right
			// after, with no target, puts no missile in the scene.
			Assert.Equal(Viper, guns.MissileToFire);
			Run("press NextMissile");
			Assert.Equal(Hornet, guns.MissileToFire);
			Run("press NextMissile", "press LaunchMissile", "wait 0.2");
			Assert.Equal(Viper, guns.MissileToFire);
			Assert.Empty(Object.FindObjectsOfType<MissileProjectile>());

			// Lock builds while the target sits on the nose; the missile goes once it is strong enough and reloaded.
			Run("press NextTarget", "wait 1");
			// One second with the starship 700 ahead on the nose gives a lock between 0.3 and 0.7;
			// the next 1.5 s lets it grow before the launch.
			var lockAfterOneSecond = guns.MissileLockStrength01;
			Assert.InRange(lockAfterOneSecond, 0.3f, 0.7f);
			Run("wait 1.5", "hold LaunchMissile 0.2");
			var missile = Object.FindObjectsOfType<MissileProjectile>().Single();
			// The bay then holds 5 Vipers and the missile carries the starship as its target;
			// within half a second the starship gets a MISSILE alert, which must be gone once the
			// missile has hit.
			Assert.Equal(5, guns.MissileBay.Count(Viper));
			Assert.Equal(Opponent.RadarTarget, missile.Target);
			Run("wait 0.5");
			Assert.Contains(EntityManagers.Instance.Alerts.All(), a => a.recipient == Opponent.transform && a.id == AlertID.MISSILE);
			var before = Opponent.Damage.SimplifiedShieldLevel();
			// !missile is Unity's destroyed-object test, checked for up to 6 s; a lower simplified
			// shield level afterwards is taken as the hit.
			Assert.True(Until(() => !missile, 6));
			Assert.True(Opponent.Damage.SimplifiedShieldLevel() < before, "the missile hit");
			Assert.DoesNotContain(EntityManagers.Instance.Alerts.All(), a => a.recipient == Opponent.transform);

			// The starship locks on to the player and launches; the player turns away and drops decoys.
			var theirGuns = GunsOf(Opponent);
			// The target is set straight from the starship's sensor list; 2.5 s lets its lock
			// build before LaunchMissile and StopLaunchingMissile release one missile.
			Opponent.Targeting.Target = Opponent.Sensor.KnownObjects.First(k => k.RadarTarget == Player.RadarTarget);
			Run("wait 2.5");
			theirGuns.LaunchMissile();
			Run("wait 0.2");
			theirGuns.StopLaunchingMissile();
			var incoming = Object.FindObjectsOfType<MissileProjectile>().Single();
			var ai = incoming.GetComponent<MissileAI>();
			// Full throttle and yaw for 1 s leave the missile tracking and the player alerted;
			// half a second of decoys brings its lock under 0.5 and clears the alert, and 3 s
			// later hull 100 and both shields at 40 show the missile never struck.
			Run("axis Throttle 1", "axis Yaw 1", "wait 1");
			Assert.IsType<MissileTrackBehavior>(ai.CurrentBehavior);
			Assert.Contains(EntityManagers.Instance.Alerts.All(), a => a.recipient == Player.transform);
			Run("axis Decoys 1", "wait 0.5");
			Assert.True(ai.LockStrength < 0.5f);
			Assert.DoesNotContain(EntityManagers.Instance.Alerts.All(), a => a.recipient == Player.transform);
			Run("wait 3", "axis Decoys 0");
			Assert.Equal(100, Player.Damage.hp);
			Assert.Equal(40, Shield(Player.Damage, ShieldOrArmorIndex.FRONT));
			Assert.Equal(40, Shield(Player.Damage, ShieldOrArmorIndex.BACK));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void ADecoyLaunchedWhileADumbFireRocketFliesGoesOut() {
			StartCombat();
			Place(Opponent, Player, 700);
			// NextMissile selects the Hornet, which flies with no target; the starship's decoy
			// launch must still go ahead and use up one decoy.
			Run("press NextMissile", "wait 1", "hold LaunchMissile 0.1");
			Assert.Null(Object.FindObjectsOfType<MissileProjectile>().Single().Target);
			Opponent.Steering.LaunchDecoyIfPossible();
			Run("wait 0.1");
			Assert.Equal(Prefabs.StarshipHull.Decoys - 1, Opponent.Steering.Get("decoysLeft"));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TurretsDefendTheShipAttackTheSelectedTargetOrFireOnlyOnTheTrigger() {
			StartCombat(mine: new[] { "Starship" });
			var starship = Ships(Race.PLAYER).Single(s => s != Player);
			var rig = Object.FindObjectOfType<LORVEVEX.Controllers.StarshipCameraControl>();
			// ChangeShip is pressed up to four times until the camera rig follows the bought
			// starship, which must then be the player ship.
			for (int i = 0; i < 4 && rig.Target != starship.gameObject; i++) Run("press ChangeShip");
			Assert.Equal(starship.gameObject, EntityManagers.Instance.PlayerShip);
			var turrets = starship.GetComponentsInChildren<TurretAI>();
			var top = turrets.Single(t => t.transform.localPosition.y > 0);
			Assert.Equal(2, GunsOf(starship).AllTurrets.Count());

			// The enemy starship level with the top turret's deck; the turrets engage it by themselves.
			Place(Opponent, starship, 700);
			Opponent.transform.position += top.transform.position - starship.transform.position;
			Assert.All(turrets, t => Assert.Equal(TurretMode.DefendShip, t.EffectiveTurretMode));
			// In DefendShip mode turret bullets appear within 3 s and the top turret's own target
			// is the enemy starship.
			Assert.NotEmpty(Shots(starship.RadarTarget, FromTurret, "wait 3"));
			Assert.Equal(Opponent.RadarTarget, top.Targeting.Target.RadarTarget);

			// Above the top turret's horizon, where its barrels can pitch onto it.
			Opponent.transform.position += starship.transform.up * 300;
			// After the order, NextTarget is pressed up to three times until the starship's target
			// is the enemy, since the turrets take that target in AttackMyTarget.
			Run("press AllTurretsAttackMyTarget");
			for (int i = 0; i < 3 && starship.Targeting.Target?.RadarTarget != Opponent.RadarTarget; i++) Run("press NextTarget");
			Assert.True(Shown("Turrets"));
			Assert.All(turrets, t => Assert.Equal(TurretMode.AttackMyTarget, t.EffectiveTurretMode));
			Assert.NotEmpty(Shots(starship.RadarTarget, FromTurret, "wait 2"));
			Assert.All(turrets, t => Assert.Equal(Opponent.RadarTarget, t.Targeting.Target.RadarTarget));

			// Manual fire, under way: the turrets track the target but hold fire until the trigger (the mouse button on a starship).
			Run("axis StarshipThrottle 0.5", "press AllTurretsManualFire", "wait 0.2");
			// Manual fire gives no turret bullets for 2 s; Until then waits up to 3 s for the top
			// turret to be on target and in range, so shots after FireGuns 1 come from the trigger
			// and not from late aiming, and they stop after FireGuns 0.
			Assert.All(turrets, t => Assert.True(t.IsManualTrigger));
			Assert.Empty(Shots(starship.RadarTarget, FromTurret, "wait 2"));
			var topGuns = GunsOf(top);
			Assert.True(Until(() => topGuns.IsOnTargetAndInRange, 3));
			Run("axis FireGuns 1");
			Assert.NotEmpty(Shots(starship.RadarTarget, FromTurret, "wait 1"));
			Run("axis FireGuns 0", "wait 0.1");
			Assert.Empty(Shots(starship.RadarTarget, FromTurret, "wait 1"));

			// A second press of AllTurretsManualFire cancels the orders and puts every turret back
			// to DefendShip.
			Run("press AllTurretsManualFire");
			Assert.True(Shown("Cancel turret orders"));
			Assert.All(turrets, t => Assert.Equal(TurretMode.DefendShip, t.EffectiveTurretMode));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void AShipAtZeroHullExplodesAndLeavesRadarAndTargetsAndSelfDestructEndsTechDemo1() {
			StartCombat();
			Run("press NextTarget");
			var opponent = Opponent;
			// 10000 on the front destroys the starship at once; one wait later it is off the radar
			// list, not the player's target, every Damage under it is destroyed, Steering, ShipAI
			// and PowerSystem are off and its geometry wears the Wreck material.
			Hit(opponent, 10000, Vector3.forward);
			Run("wait 0.1");
			Assert.True(opponent.Damage.IsDestroyed && opponent.RadarTarget.IsDestroyed);
			Assert.DoesNotContain(opponent.RadarTarget, EntityManagers.Instance.radarTargets.All());
			Assert.Null(Player.Targeting.Target);
			Assert.All(opponent.GetComponentsInChildren<Damage>(), d => Assert.True(d.IsDestroyed));
			Assert.False(opponent.Steering.enabled || opponent.GetComponent<ShipAI>().enabled || opponent.PowerSystem.enabled);
			Assert.Equal("Wreck", opponent.transform.Find("Geometry").GetComponent<MeshRenderer>().material.name);
			// Three explosions exist; the one nearest the wreck still has its light at 0.5 s and
			// is gone 1.1 s later.
			var explosions = Object.FindObjectsOfType<LORVEVEX.Effects.Explosion>();
			Assert.Equal(3, explosions.Length);
			var explosion = explosions.OrderBy(e => Vector3.Distance(e.transform.position, opponent.transform.position)).First();
			Run("wait 0.5");
			Assert.True(explosion && explosion.GetComponentInChildren<Light>() != null);
			Run("wait 1.1");
			Assert.False(explosion);

			// Tech demo 1: the player's self-destruct kills the ship, is recorded, and the scenario ends in game over.
			Start();
			// Started again without a seed. Self-destruct destroys the ship within one wait and
			// records no kill for it; after 4 s the game over scene is loaded and shows no waves
			// cleared.
			Run("wait 1", "click \"Tech Demo 1\"", "wait 0.5", "press Submit", "wait 2");
			var ship = EntityManagers.Instance.PlayerShip;
			Run("press SelfDestruct", "wait 0.1");
			Assert.True(ship.GetComponent<Damage>().IsDestroyed);
			Assert.DoesNotContain(ship.GetComponent<RadarTarget>(), EntityManagers.Instance.radarTargets.All());
			Assert.Equal(0, Object.FindObjectOfType<BattleEventRecorder>().GetNumberOfKills(ship.GetComponent<RadarTarget>()));
			Run("wait 4");
			Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName("game over").isLoaded);
			Assert.True(Shown("Waves cleared: 0 / 3"));
		}

		[Fact]
		public void FightersAttackEvadeAndLaunchWhileTheStarshipKeepsItsDistanceAndItsTurretsDefendIt() {
			StartCombat(mine: new[] { "Fighter" }, theirs: new[] { "Fighter", "Fighter" });
			// One player fighter against the pirate starship and two pirate fighters, all AI
			// running. Watch gathers the behaviour type names of each enabled ShipAI but the
			// player's and of each missile's AI, every missile, and the owners of live gun
			// bullets; after 16 s these must include attack runs, the starship's defensive attack,
			// evasion, tracking, a pirate missile, a pirate fighter's gunfire and a turret attack.
			var names = new HashSet<string>();
			var launched = new HashSet<MissileProjectile>();
			var firing = new HashSet<SpaceShip>();
			void Watch() {
				foreach (var ai in Object.FindObjectsOfType<ShipAI>().Where(a => a.enabled && a.CurrentBehavior != null && a.gameObject != Player.gameObject))
					names.Add(ai.CurrentBehavior.GetType().Name);
				foreach (var m in Object.FindObjectsOfType<MissileProjectile>()) {
					launched.Add(m);
					if (m.GetComponent<MissileAI>().CurrentBehavior is AIBehavior b) names.Add(b.GetType().Name);
				}
				// b.Owner as a condition skips bullets whose owner is null or destroyed before
				// GetComponent is called on it.
				foreach (var b in Object.FindObjectsOfType<Bullet>().Where(b => !(b is MissileProjectile) && b.Owner))
					firing.Add(b.Owner.GetComponent<SpaceShip>());
			}
			EngineHost.Updated += Watch;
			Run("wait 16");
			EngineHost.Updated -= Watch;
			Assert.Contains(nameof(AttackRunBehavior), names);
			Assert.Contains(nameof(StarshipDefensiveAttackBehavior), names);
			Assert.Contains(nameof(EvadeBehavior), names);
			Assert.Contains(nameof(MissileTrackBehavior), names);
			Assert.Contains(launched, m => m.Owner.race == Race.PIRATES);
			Assert.Contains(firing, s => s.RadarTarget.race == Race.PIRATES && !s.Steering.isStarship);
			Assert.Contains(nameof(LORVEVEX.AI.Behaviors.Turret.TurretAttackBehavior), names);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void HitsOnTheBackAndOnTheSideOfAShipReachDifferentSections() {
			StartCombat(theirs: new[] { "Fighter" });
			Place(Opponent, Player, -3000);
			var enemy = Ships(Race.PIRATES).Single(s => s != Opponent);
			// Lost is a section's loss as 100 minus its hp. Five seconds of fire on the back must
			// cost the Engines more than the Cockpit; after a 90° turn, three seconds must cost
			// the Cockpit more, each measured from the earlier values.
			float Lost(string section) => 100 - enemy.Damage.materials.Single(m => m.subsysKey == section).hp;
			// Its back (a face of the Engines) to the player's guns, then its right side (a face of the Cockpit).
			Place(enemy, Player, 150);
			Run("axis FireGuns 1", "wait 5", "axis FireGuns 0");
			var (engines, cockpit) = (Lost("Engines"), Lost("Cockpit"));
			Assert.True(engines > cockpit, $"{engines} {cockpit}");
			enemy.transform.Rotate(0, 90, 0);
			Run("axis FireGuns 1", "wait 3", "axis FireGuns 0");
			Assert.True(Lost("Cockpit") - cockpit > Lost("Engines") - engines, $"{Lost("Cockpit")} {Lost("Engines")}");
		}

		// ---------- the rules the jobs rest on ----------

		[Fact]
		public void DamageMeetsTheShieldThenTheArmourOfTheSideHitThenTheHullAndATurretHitGoesThroughTheShipFirst() {
			StartCombat();
			var ship = Opponent;
			var d = ship.Damage;
			// The starship's sides start with 300 shield and 200 armour: 100 on each side is
			// stopped by the shield alone and leaves 200.
			foreach (var (side, index) in new[] { (Vector3.forward, ShieldOrArmorIndex.FRONT), (-Vector3.forward, ShieldOrArmorIndex.BACK),
					(-Vector3.right, ShieldOrArmorIndex.LEFT), (Vector3.right, ShieldOrArmorIndex.RIGHT) }) {
				var result = Hit(ship, 100, side);
				Assert.True(result.wasStoppedByShields);
				Assert.Equal(200, Shield(d, index));
			}
			Assert.Equal(new[] { 200f, 200, 200, 200 }, new[] { ShieldOrArmorIndex.FRONT, ShieldOrArmorIndex.BACK, ShieldOrArmorIndex.LEFT, ShieldOrArmorIndex.RIGHT }.Select(i => Armor(d, i)));

			// A shield collider's hit (SHIELDS) stops at the shield and hands back what got through.
			var shieldOnly = Hit(ship, 250, Vector3.forward, DamageType.SHIELDS, d.ShieldCollider.gameObject);
			// 250 on the front shield's 200 empties it and hands back 50, leaving armour and hull
			// as they were.
			Assert.Equal(0, Shield(d, ShieldOrArmorIndex.FRONT));
			Assert.Equal(50, shieldOnly.excessDamage);
			Assert.Equal(200, Armor(d, ShieldOrArmorIndex.FRONT));
			Assert.Equal(1000, d.hp);

			// SHIELDS_THEN_HULL goes on to the armour (which stops all while it holds) and then the hull.
			Hit(ship, 90, Vector3.forward);
			// With the front shield gone, 90 comes off the front armour (200 to 110). 300 on the
			// left takes its 200 shield and 100 armour and still leaves the hull whole.
			Assert.Equal(110, Armor(d, ShieldOrArmorIndex.FRONT));
			Assert.Equal(1000, d.hp);
			Hit(ship, 300, -Vector3.right);
			Assert.Equal(0, Shield(d, ShieldOrArmorIndex.LEFT));
			Assert.Equal(100, Armor(d, ShieldOrArmorIndex.LEFT));
			Assert.Equal(1000, d.hp);

			// A hit on a turret meets the ship's shield and armour first; what passes them hurts the turret.
			var turret = ship.GetComponentsInChildren<TurretAI>().First().GetComponent<Damage>();
			// 250 from behind on the turret empties the back shield (200) and takes 50 armour with
			// the turret untouched; the next 400 meets 150 armour, after which the turret is
			// destroyed, the hull is below 1000 and the ship survives.
			Hit(ship, 250, -Vector3.forward, part: turret.transform.Find("Geometry").gameObject);
			Assert.Equal(0, Shield(d, ShieldOrArmorIndex.BACK));
			Assert.Equal(150, Armor(d, ShieldOrArmorIndex.BACK));
			Assert.Equal(Prefabs.TurretHull.Hp, turret.hp);
			Hit(ship, 400, -Vector3.forward, part: turret.transform.Find("Geometry").gameObject);
			Assert.True(turret.IsDestroyed);
			Assert.True(d.hp < 1000);
			Assert.False(d.IsDestroyed);
			Assert.Contains(d.Subsystems, s => s.IsDestroyed);
		}

		[Fact]
		public void ArmourBelowItsPenetrationThresholdLetsAShareOfEachHitThroughToTheHull() {
			StartCombat();
			var d = Player.Damage;
			// The expected values fit 40 front shield and 20 armour (the back armour still reads
			// 20 at the end): 40 empties the shield, 10 leaves 10 armour, half the side.
			Hit(Player, 40, Vector3.forward);
			Hit(Player, 10, Vector3.forward);
			Assert.Equal(10, Armor(d, ShieldOrArmorIndex.FRONT));
			Assert.Equal(100, d.hp);
			// Down to the 0.5 threshold the side still stops all; at a quarter (half the threshold) it stops half.
			Hit(Player, 5, Vector3.forward);
			Assert.Equal(5, Armor(d, ShieldOrArmorIndex.FRONT));
			Assert.Equal(100, d.hp);
			// At 5 of 20 the ratio 0.25 is half the 0.5 threshold, so half of the 4 is stopped:
			// armour 5 to 3, hull 100 to 98.
			Hit(Player, 4, Vector3.forward);
			Assert.Equal(3, Armor(d, ShieldOrArmorIndex.FRONT), 3);
			Assert.Equal(98, d.hp, 3);
			// More than the armour left: the rest goes through (3/20 stops 30%, and only 3 of those 6).
			Hit(Player, 20, Vector3.forward);
			// At 3 of 20 (0.15) the stopped share is 0.15 / 0.5 = 30%, 6 of the 20, but only 3
			// armour is left, so 17 reach the hull: 98 minus 17 is 81.
			Assert.Equal(0, Armor(d, ShieldOrArmorIndex.FRONT));
			Assert.Equal(81, d.hp, 3);
			Assert.Equal(20, Armor(d, ShieldOrArmorIndex.BACK));
		}

		[Fact]
		public void ShieldsRechargeOnPowerAtTheirRateOnlyAfterTheirCooldownWithoutStarvingTheEngines() {
			StartCombat();
			var ship = Opponent;
			// Parked 3000 ahead, the starship takes 100 on its front shield (300 to 200). After
			// 1.9 s the shield has not moved; at 3.9 s it recharges at the hull's rate and has
			// gained 10 to 40.
			Place(ship, Player, 3000);
			Hit(ship, 100, Vector3.forward);
			Run("wait 1.9");
			Assert.Equal(200, Shield(ship.Damage, ShieldOrArmorIndex.FRONT));
			Run("wait 2");
			var rate = ship.Damage.CurrentShieldRechargeRate.Values.Sum();
			Assert.Equal(Prefabs.StarshipHull.ShieldRecharge, rate, 1);
			var gained = Shield(ship.Damage, ShieldOrArmorIndex.FRONT) - 200;
			Assert.InRange(gained, 10, 40);
			// goForward then checks that recharging leaves the engine throttle at 1 and the main
			// storage above 90%; 8 s later the shield is back at 300 and the recharge rate is 0.
			ship.Steering.goForward();
			Run("wait 0.5");
			Assert.Equal(1, ship.Steering.effectiveEngineThrottle(), 2);
			Assert.True(ship.PowerSystem.Storages.Single(s => s.Name == "Main").RelativeCurrentPowerLevel() > 0.9f);
			Run("wait 8");
			Assert.Equal(300, Shield(ship.Damage, ShieldOrArmorIndex.FRONT), 1);
			Assert.Equal(0, ship.Damage.CurrentShieldRechargeRate.Values.Sum());
		}

		[Fact]
		public void MissileLockGrowsOnTheNoseFadesOffItStaysInItsBoundsAndOnlyTheTargetsDecoysCutIt() {
			StartCombat();
			var data = Viper.MissileData;
			var launcher = Player.transform;
			Place(Opponent, Player, 500);
			// Calls MissileAI.UpdateMissileLockStrength directly before each 0.02 s wait, stepping
			// its own clock by Time.deltaTime, and returns the last strength.
			float After(float seconds, float start) {
				float strength = start;
				for (float t = 0; t < seconds; t += Time.deltaTime) { strength = MissileAI.UpdateMissileLockStrength(launcher, data, strength, Opponent.RadarTarget); Run("wait 0.02"); }
				return strength;
			}
			// On the nose at 500 the lock grows about 0.5 a second and stops at 1; 500 to the side
			// it falls from 1 but stays between 0.1 and 0.9; behind it falls to 0 and no lower.
			Assert.Equal(0.5f, After(1, 0), 1);
			Assert.Equal(1, After(3, 0.5f));
			Opponent.transform.position = launcher.position + launcher.right * 500;
			Assert.InRange(After(1, 1), 0.1f, 0.9f);
			Opponent.transform.position = launcher.position - launcher.forward * 500;
			Assert.Equal(0, After(1, 0.5f));

			// Launched with the launcher's lock plus the bonus; a decoy from its target cuts it, one from elsewhere does not.
			Place(Opponent, Player, 900);
			// 2.5 s on the nose gives the launched missile a full lock; the player's own decoy
			// leaves it near 1, the starship's cuts it to 0.3 or less and uses up one decoy.
			Run("press NextTarget", "wait 2.5", "hold LaunchMissile 0.1");
			var ai = Object.FindObjectsOfType<MissileAI>().Single();
			Assert.Equal(1, ai.LockStrength, 2);
			Player.Steering.LaunchDecoyIfPossible();
			Run("wait 0.02");
			Assert.Equal(1, ai.LockStrength, 1);
			Opponent.Steering.LaunchDecoyIfPossible();
			Run("wait 0.02");
			Assert.InRange(ai.LockStrength, 0, 0.3f);
			Assert.Equal(Prefabs.StarshipHull.Decoys - 1, Opponent.Steering.Get("decoysLeft"));
		}

		[Fact]
		public void CourageComesFromHullArmourThenShieldsAndSetsWhenAFighterWithdrawsAttacksEvadesOrEscorts() {
			StartCombat(mine: new[] { "Fighter" }, theirs: new[] { "Fighter" });
			var enemy = Ships(Race.PIRATES).Single(s => s != Opponent);
			var ai = enemy.GetComponent<ShipAI>();
			// Aggressiveness 0.2 and the pirate fighter 1500 ahead with its AI on; undamaged it
			// has full courage.
			ai.Aggressiveness01 = 0.2f;
			Place(Opponent, Player, -5000);
			Place(enemy, Player, 1500, keepAI: true);
			Assert.Equal(1, ai.Courage01);
			// Shields down, armour whole: still half the courage, and the attack goes on.
			Hit(enemy, 80, Vector3.forward, DamageType.SHIELDS, enemy.Damage.ShieldCollider.gameObject);
			Hit(enemy, 80, -Vector3.forward, DamageType.SHIELDS, enemy.Damage.ShieldCollider.gameObject);
			Assert.Equal(0.5f, ai.Courage01, 2);
			// AttackPriority is pinned at 200 + 50 + 60 here, and a second later the fighter must
			// not be withdrawing.
			Assert.Equal(200 + 50 + 60, ai.AttackPriority());
			Run("wait 1");
			Assert.IsNotType<WithdrawBehavior>(ai.CurrentBehavior);
			// Armour hit too: 0.2 plus half the armour left.
			Hit(enemy, 10, Vector3.forward);
			// 10 on the front armour; the expectation reads 0.2 + 0.75 / 2 = 0.575.
			Assert.Equal(0.2f + 0.75f / 2, ai.Courage01, 2);
			// Below half hull: no courage, so it withdraws from the nearest hostile.
			enemy.Damage.dealDamageStraightToHp(60);
			// 60 straight to the hull takes it below half; Until allows 11 s for WithdrawBehavior
			// (priority 400), and 4 s later the fighter must be over 100 further from the player.
			Assert.Equal(0, ai.Courage01);
			Assert.True(Until(() => ai.CurrentBehavior is WithdrawBehavior, 11));
			Assert.Equal(400, ai.CurrentBehavior.Priority());
			var distance = Vector3.Distance(enemy.transform.position, Player.transform.position);
			Run("wait 4");
			Assert.True(Vector3.Distance(enemy.transform.position, Player.transform.position) > distance + 100);

			// With no hostile near, an escort closes up on the ship it escorts; anything within 50 units is cleared.
			var escort = Ships(Race.PLAYER).Single(s => s != Player);
			var escortAI = escort.GetComponent<ShipAI>();
			enemy.Damage.dealDamageStraightToHp(1000);
			Opponent.Damage.dealDamageStraightToHp(5000);
			Place(escort, Player, 800, keepAI: true);
			escortAI.AddOrder(new EscortOrder(Player.RadarTarget));
			Assert.True(Until(() => escortAI.CurrentBehavior is FollowEscortedShipBehavior, 1));
			Assert.Equal(-990, escortAI.CurrentBehavior.Priority());
			Assert.True(Until(() => Vector3.Distance(escort.transform.position, Player.transform.position) <= 300, 12));
			Place(escort, Player, 30, keepAI: true);
			Assert.True(Until(() => escortAI.CurrentBehavior is KeepDistanceBehavior, 1));
			Assert.Equal(280, escortAI.CurrentBehavior.Priority());
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void AStarshipTurnsItsHealthiestNeighbouringSideToItsEnemy() {
			StartCombat();
			var ship = Opponent;
			// Turret AI is off so only the ship's own turning is measured; Exposed maps the
			// player's direction in the ship's frame to the one of four sides facing it.
			Place(ship, Player, 800, keepAI: true);
			ship.transform.LookAt(Player.transform);
			foreach (var t in ship.GetComponentsInChildren<TurretAI>()) t.enabled = false;
			ShieldOrArmorIndex Exposed() => Damage.ContactPointDirectionToIndex(ship.transform.InverseTransformPoint(Player.transform.position).normalized, ShieldOrArmorDamageModel.FOUR_SIDES);

			// Front beaten: it turns a side to the enemy.
			Hit(ship, 500, Vector3.forward);
			// After 500 on the front and 4 s, the starship must be in
			// StarshipDefensiveAttackBehavior with its left or right side to the player.
			Run("wait 4");
			Assert.IsType<StarshipDefensiveAttackBehavior>(ship.GetComponent<StarshipAI>().CurrentBehavior);
			Assert.Contains(Exposed(), new[] { ShieldOrArmorIndex.LEFT, ShieldOrArmorIndex.RIGHT });

			// Right side beaten and facing the enemy: it turns the front (or back) round instead.
			ship.Damage.RepairAll();
			// Repaired, turned 60° so the right side faces the player, then hit there; after 4 s
			// the player must be within 47° of the nose.
			ship.transform.LookAt(Player.transform);
			ship.transform.Rotate(0, -60, 0);
			float OffTheNose() => Vector3.Angle(ship.transform.forward, Player.transform.position - ship.transform.position);
			Assert.Equal(ShieldOrArmorIndex.RIGHT, Exposed());
			Hit(ship, 500, Vector3.right);
			Run("wait 4");
			Assert.True(OffTheNose() < 47, $"{OffTheNose()}");
		}

		[Fact]
		public void AHomingBulletBendsItsPathTowardsItsTargetOnce() {
			StartCombat();
			// Place with 0 turns the starship's AI off; it is then put 25 aside at z = 250 facing
			// +z, so a bullet fired from the origin along +z meets its back.
			Place(Opponent, Player, 0);
			Opponent.transform.position = new Vector3(25, 0, 250);
			Opponent.transform.rotation = Quaternion.identity;
			Player.transform.position = new Vector3(0, 0, -500);
			// Each bullet starts at the origin with 10 damage, speed 400, 2 s life and the
			// starship as target; only the homing ratio differs.
			Bullet Fire(float homing) {
				var bullet = Object.Instantiate(Prefabs.Bullet, Vector3.zero, Quaternion.identity).GetComponent<Bullet>();
				bullet.tag = "Bullet";
				bullet.BulletData = new BulletData { baseDamage = 10, speed = 400, timeToLive = 2, homingRatio = homing, homingDistance = 300, homingMaxDeviation = 15 };
				bullet.Target = Opponent.RadarTarget;
				return bullet;
			}
			// Without homing the bullet stays on x = 0 and misses, so the back shield keeps 300;
			// with homing 1 it is 10 to 15 aside after 0.3 s, and by 0.8 s it has hit and taken 10
			// off the back shield.
			var straight = Fire(0);
			Run("wait 0.5");
			Assert.Equal(0, straight.transform.position.x, 3);
			Assert.Equal(300, Shield(Opponent.Damage, ShieldOrArmorIndex.BACK));
			var homing = Fire(1);
			Run("wait 0.3");
			Assert.InRange(homing.transform.position.x, 10, 15);
			Run("wait 0.5");
			Assert.False(homing);
			Assert.Equal(290, Shield(Opponent.Damage, ShieldOrArmorIndex.BACK));
		}

		[Fact]
		public void ABulletGoesOffWhenATargetCatchesUpWithinItsFusesUnconditionalRadiusOrSceneryRunsIntoIt() {
			StartCombat();
			// The bullet at height 500 flies +z at 5 with a trigger sphere; the chaser starts 20
			// behind at 30, closing at 25 a second, so it draws level after about 0.8 s, 2.5
			// aside, inside the 3-unit unconditional radius.
			var bullet = Object.Instantiate(Prefabs.Bullet, new Vector3(0, 500, 0), Quaternion.identity).GetComponent<Bullet>();
			bullet.gameObject.Add<SphereCollider>(new { isTrigger = true });
			bullet.BulletData = new BulletData { speed = 5, timeToLive = 5, proximityFuseRadius = 10, proximityUnconditionalFuseRadius = 3 };
			// A small body overtakes it 2.5 units to the side: inside the fuse's unconditional radius, never in its path.
			var chaser = Go("Chaser", null, new Vector3(2.5f, 500, -20));
			chaser.Add<Rigidbody>(new { useGravity = false, velocity = new Vector3(0, 0, 30) });
			chaser.Add<SphereCollider>(new { radius = 0.5f });
			chaser.Add<Damage>(new { initialHp = 100f });
			// Scenery without Damage that runs into a bullet's solid collider from the side ends it too.
			var shot = Object.Instantiate(Prefabs.Bullet, new Vector3(0, 800, 0), Quaternion.identity).GetComponent<Bullet>();
			shot.tag = "Bullet";
			shot.gameObject.Add<SphereCollider>();
			shot.BulletData = new BulletData { speed = 5, timeToLive = 5 };
			// The rock starts 20 aside moving at 40 across the second bullet's line, 2.5 ahead of
			// it; with its 3-unit radius it reaches the line in about half a second, while the
			// bullet has moved about 2.5. Both bullets must be gone by 1.5 s.
			var rock = Go("Rock", null, new Vector3(20, 800, 2.5f));
			rock.Add<Rigidbody>(new { useGravity = false, velocity = new Vector3(-40, 0, 0) });
			rock.Add<SphereCollider>(new { radius = 3f });
			Run("wait 1.5");
			Assert.False(bullet);
			Assert.False(shot);
		}
	}
}
