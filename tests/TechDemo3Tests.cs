/*
 * Drives the Tech Demo 3 scenario end to end through the test host. Each test starts the game,
 * feeds scripted commands to Run, then checks loaded scenes, screen text, scenario components and
 * the exceptions the host collected. Static helpers look up the ships and scenario components
 * afresh on every access, and StartBattle gets into the battle scene through the menu. To reach
 * states quickly, tests call into game code directly: they deal damage, force sensor detections
 * and force waves to begin.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using LORVEVEX.AI;
using LORVEVEX.AI.Orders;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.DamageRelated;
using LORVEVEX.ScenarioSpecific;
using LORVEVEX.ScenarioSpecific.AI;
using LORVEVEX.ScenarioSpecific.WaveSpawning;
using LORVEVEX.ShipSystems;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests {
	public class TechDemo3Tests : GameTest {
		private static bool Loaded(string scene) => SceneManager.GetSceneByName(scene).isLoaded;
		private static bool Shown(string text) => Session.Screen().Contains(text);
		/// <summary>
		/// Searches only the root objects of the battle scene, including inactive ones, so the ship
		/// not flown can still be found; First throws if no root has that name.
		/// </summary>
		private static GameObject Ship(string name) => SceneManager.GetSceneByName("tech demo 3").GetRootGameObjects().First(g => g.name == name);
		/// <summary>
		/// FindObjectOfType skips inactive objects, so this returns whichever ship the chosen
		/// difficulty left active.
		/// </summary>
		private static GameObject Player => Object.FindObjectOfType<PlayerShip>().gameObject;
		private static TechDemo3DestroyerAI Destroyer => Object.FindObjectOfType<TechDemo3DestroyerAI>();
		private static TechDemo3SpawnScouts Spawner => Object.FindObjectOfType<TechDemo3SpawnScouts>();
		/// <summary>
		/// Builds a new list on each access, so killing scouts while iterating it does not disturb
		/// the loop.
		/// </summary>
		private static List<Transform> LiveScouts => Spawner.AllSpawnedShips.Where(s => !s.GetComponent<Damage>().IsDestroyed).ToList();
		private static IEnumerable<TechDemo3PlayerShipAI> Escorts => Object.FindObjectsOfType<TechDemo3PlayerShipAI>();
		private static bool BattleOver => !EntityManagers.Instance.Canvas.enabled;
		/// <summary>
		/// Only exceptions whose stack trace mentions TechDemo3 count here; an exception with a
		/// null stack trace is treated as an empty one and passes.
		/// </summary>
		private static bool NoScenarioExceptions => EngineHost.Exceptions.All(e => !(e.StackTrace ?? "").Contains("TechDemo3"));

		/// <summary>From the welcome menu (at the difficulty given), with Skip Intro, through the loading scene.</summary>
		private void StartBattle(string difficulty = null) {
			Start();
			Run("wait 1");
			// With no difficulty given, the menu's current selection is used.
			if (difficulty != null) Run($"click {difficulty}");
			// Skip Intro is clicked before the scenario button so the intro is bypassed; Submit
			// then leaves the loading scene.
			Run("click \"Skip Intro\"", "click \"Tech Demo 3\"", "wait 0.5", "press Submit", "wait 0.5");
		}

		/// <summary>A hit from the player's ship, as its guns deal it.</summary>
		private static void HitByPlayer(Transform target) => target.GetComponent<Damage>().DealDamage(new DamageContext(1e6f, 0,
			target.position, Vector3.forward, target.gameObject, Player.GetComponent<RadarTarget>(), DamageType.HULL, Vector3.zero, false));

		/// <summary>
		/// Forces a detection so a KnownObject can be fed to a target filter without waiting for
		/// radar.
		/// </summary>
		private static KnownObject Known(ShipAI ai, Transform what) => ai.Sensor.ForceDetectObject(what.GetComponent<RadarTarget>());

		[Fact]
		public void TheIntroShowsItsToastThenGoesOnToLoadingAfter18SecondsOrOnCancelOnceTheOptionsClose() {
			Start();
			Run("wait 1", "click \"Tech Demo 3\"", "wait 1");
			Assert.True(Loaded("tech demo 3 intro"));
			Assert.True(Shown("Toast(Clone)/Big text: Tech Demo 3") && Shown("Toast(Clone)/Small text: Starship battle"));
			// Together with the earlier wait, the intro is still loaded 18.5 s after the click and
			// gone one second later.
			Run("wait 17.5");
			Assert.True(Loaded("tech demo 3 intro"));
			Run("wait 1");
			Assert.False(Loaded("tech demo 3 intro"));
			Assert.True(Loaded("tech demo 3 loading"));
			Assert.Equal(1, PlayerPrefs.GetInt("techDemo3SkipIntro"));
			Run("press Submit", "wait 0.5");
			Assert.Equal("tech demo 3", SceneManager.GetActiveScene().name);

			Start();
			// Cancel during the intro opens options on top of it; the intro only moves on to
			// loading after Back closes both.
			Run("wait 1", "click \"Tech Demo 3\"", "wait 2", "press Cancel", "wait 1");
			Assert.True(Loaded("options") && Loaded("tech demo 3 intro"));
			Run("click Back", "wait 1");
			Assert.False(Loaded("options") || Loaded("tech demo 3 intro"));
			Assert.True(Loaded("tech demo 3 loading"));
			// Stricter than NoScenarioExceptions: no exception of any origin is allowed.
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void OnHardTheFrigateFightsTheDestroyerWhoseScoutsTakeOffFlyStraightThenAttack() {
			StartBattle("Hard");
			var frigate = Ship("Frigate");
			Assert.Same(frigate, Player);
			// The unflown ship is deactivated and its RadarTarget reports destroyed.
			Assert.False(Ship("Light destroyer").activeSelf);
			Assert.True(Ship("Light destroyer").GetComponent<RadarTarget>().IsDestroyed);
			Assert.Equal(new Vector3(0, -0.3f, 0), Destroyer.AttackProfile);
			Assert.Same(Destroyer.GetComponent<RadarTarget>(), frigate.GetComponent<Targeting>().Target.RadarTarget);
			Assert.All(Escorts, e => {
				// On Hard the escorts' LightDestroyer field holds the frigate, since that is the
				// ship flown.
				Assert.Same(frigate.transform, e.LightDestroyer);
				Assert.Same(frigate.GetComponent<RadarTarget>(), ((EscortOrder)e.CurrentOrder).EscortTarget.GetComponent<RadarTarget>());
			});
			Assert.True(Shown("Toast(Clone)/Big text: Destroy the pirate destroyer"));

			// Each scout appears behind the hangar under the destroyer's keel, flies straight on for 5 s, then attacks.
			var hangar = Spawner.transform;
			var spawnedAt = new Dictionary<Transform, Vector3>();
			var offsets = new List<float>();
			// Runs on every engine update, recording each newly live scout's first position and
			// its distance from the hangar-local point (0, -0.3, -5).
			void Watch() {
				foreach (var s in LiveScouts.Where(s => !spawnedAt.ContainsKey(s))) {
					spawnedAt[s] = s.position;
					offsets.Add(Vector3.Distance(s.position, hangar.TransformPoint(new Vector3(0, -0.3f, -5))));
				}
			}
			EngineHost.Updated += Watch;
			Run("wait 9");
			// Unsubscribed so the handler stops after the 9 s window.
			EngineHost.Updated -= Watch;
			Assert.All(offsets, off => Assert.InRange(off, 0, 5));
			var first = spawnedAt.Keys.First();
			Assert.NotNull(first.GetComponent<TechDemo3ScoutTakeOffAI>());
			// The scout moved within 1 degree of world -Z and more than 300 units, meaning it flew
			// straight while it still had the take-off AI.
			Assert.InRange(Vector3.Angle(first.position - spawnedAt[first], -Vector3.forward), 0, 1);
			Assert.True(Vector3.Distance(first.position, spawnedAt[first]) > 300);
			Run("wait 1");
			var scout = first.GetComponent<TechDemo3ScoutAI>();
			Assert.NotNull(scout);
			// One second later the take-off AI has been replaced by the scout AI.
			Assert.Null(first.GetComponent<TechDemo3ScoutTakeOffAI>());
			Assert.Equal(new[] { Race.PLAYER }, scout.HostileRaces);
			Assert.InRange(scout.PilotSkill01, 0.3f, 0.6f);

			// The destroyer aims at the player's ship alone; an escort that strays near it flees.
			Assert.Same(frigate.GetComponent<RadarTarget>(), Destroyer.Targeting.Target.RadarTarget);
			var escort = Escorts.First();
			// Puts the escort 150 units ahead of the destroyer and 40 above it; half a second is
			// enough for it to switch behaviour.
			escort.transform.position = Destroyer.transform.position + Destroyer.transform.forward * 150 + Destroyer.transform.up * 40;
			Run("wait 0.5");
			Assert.IsType<TechDemo3PlayerShipAI.RunAwayFromDestroyerBehavior>(escort.CurrentBehavior);
			Assert.True(NoScenarioExceptions);
		}

		[Fact]
		public void OnEasyTheLightDestroyerIsFlownAndTheDestroyerAttacksWithItsEasyProfile() {
			StartBattle("Easy");
			Assert.Same(Ship("Light destroyer"), Player);
			Assert.False(Ship("Frigate").activeSelf);
			Assert.True(Ship("Frigate").GetComponent<RadarTarget>().IsDestroyed);
			Assert.Equal(new Vector3(0, 0.4f, 0), Destroyer.AttackProfile);
			Assert.Same(Player, Destroyer.PlayerShip);
		}

		[Fact]
		public void UnderAllTurretsAttackMyTargetEveryTurretBarrelShowsItsAimDotToo() {
			StartBattle("Easy");
			// Counts screen lines for aim-dot objects under the canvas.
			int Dots() => Session.Screen().Split('\n').Count(l => l.Contains("Canvas/laser dot for "));
			// Before the command only the guns in MyGuns show dots; afterwards every Guns
			// component in the ship does.
			Assert.Equal(Player.GetComponent<Steering>().MyGuns.OrDefault.GunData.Count(), Dots());
			Run("press AllTurretsAttackMyTarget", "wait 0.2");
			Assert.True(Shown("Turrets Attack my target"));
			Assert.Equal(Player.GetComponentsInChildren<LORVEVEX.ShipSystems.Weapons.Guns>().Sum(g => g.GunData.Count()), Dots());
		}

		[Fact]
		public void OnlyThePlayerPassesTheDestroyersFilterAndAlliesShunItsSurroundingsUntilTheWavesAreDone() {
			StartBattle("Easy");
			var destroyerFilter = Destroyer.TargetFilter();
			var escort = Escorts.First();
			Assert.True(destroyerFilter(Known(Destroyer, Player.transform)));
			Assert.False(destroyerFilter(Known(Destroyer, escort.transform)));

			Run("wait 5");
			var scout = LiveScouts.First();
			var allyFilter = escort.TargetFilter();
			// At 300 units above the destroyer the scout is rejected, but at 500 it is accepted,
			// so the cutoff lies between the two.
			scout.position = Destroyer.transform.position + Vector3.up * 300;
			Assert.False(allyFilter(Known(escort, scout)));
			Assert.False(allyFilter(Known(escort, Destroyer.transform)));
			scout.position = Destroyer.transform.position + Vector3.up * 500;
			Assert.True(allyFilter(Known(escort, scout)));

			// Far from the destroyer an escort does not flee it.
			Run("wait 0.5");
			Assert.IsNotType<TechDemo3PlayerShipAI.RunAwayFromDestroyerBehavior>(escort.CurrentBehavior);

			// Every wave spawned and shot down: the escorts now go for the destroyer alone.
			for (int i = 0; i < 20 && !Spawner.IsComplete; i++) {
				LiveScouts.ForEach(HitByPlayer);
				Spawner.ForceBeginCurrentWave();
				Run("wait 1");
			}
			Assert.True(Spawner.IsComplete);
			Run("wait 1");
			// The filter is fetched again after the waves are done; it now accepts the destroyer
			// and rejects the player.
			allyFilter = escort.TargetFilter();
			Assert.True(allyFilter(Known(escort, Destroyer.transform)));
			Assert.False(allyFilter(Known(escort, Player.transform)));
			Assert.True(NoScenarioExceptions);
		}

		[Fact]
		public void ThePlayersDeathEndsTheBattleWithTheScore() {
			StartBattle();
			// Three SelfDestruct presses leave the player's ship destroyed.
			Run("wait 1", "press SelfDestruct", "press SelfDestruct", "press SelfDestruct");
			Assert.True(Player.GetComponent<Damage>().IsDestroyed);
			// The canvas is already disabled after 1.6 s, but the game over scene appears only
			// about 8 s later.
			Run("wait 1.6");
			Assert.True(BattleOver);
			Assert.True(NoScenarioExceptions);
			Assert.False(Loaded("game over"));
			Run("wait 8");
			Assert.True(Loaded("game over"));
			Assert.False(Loaded("tech demo 3"));
			Assert.True(Shown("Mission: Failed"));
			Assert.True(Shown("Pirate Cruiser: Not killed"));
			// The trailing space stops a longer number such as 15000 from matching.
			Assert.True(Shown("Damage taken by player: 1500 "));
			Assert.True(Shown("Final score: -1300"));
		}

		[Fact]
		public void TheBattleGoesOnWhileAWaveShipLivesAndEndsOnceTheDestroyerAndTheScoutsAreDown() {
			StartBattle();
			Run("wait 5.5");
			var scout = LiveScouts.First();
			HitByPlayer(scout);
			// With the destroyer down and one scout dead, the battle still has to wait for the
			// remaining scouts.
			HitByPlayer(Destroyer.transform);
			Assert.True(Destroyer.GetComponent<Damage>().IsDestroyed);
			Run("wait 1");
			var alive = LiveScouts.Count;
			// Scouts are shot down in rounds, up to 20 of them, until the canvas closes.
			for (int i = 0; i < 20 && !BattleOver; i++) {
				if (alive > 0) Assert.NotEmpty(LiveScouts);
				LiveScouts.ForEach(HitByPlayer);
				Run("wait 0.5");
				alive = LiveScouts.Count;
			}
			Assert.True(BattleOver);
			Assert.True(NoScenarioExceptions);
			Run("wait 8");
			Assert.True(Loaded("game over"));
			Assert.True(Shown("Mission: Accomplished (+1000)"));
			Assert.True(Shown("Pirate Cruiser: Killed by player (+500)"));
			// Only the format of the fighter count and its bonus is checked, not their values.
			Assert.Matches(@"Fighters killed by player: \d+ \(\+\d+", Session.Screen());
		}

		[Fact]
		public void AWithdrawingScoutFarFromThePlayerIsRemovedAndANearOneIsNot() {
			StartBattle();
			Run("wait 13.5");
			var scouts = Object.FindObjectsOfType<TechDemo3ScoutAI>().Where(s => !s.Damage.IsDestroyed).Take(2).ToArray();
			Assert.Equal(2, scouts.Length);
			foreach (var s in scouts) {
				// Zero aggressiveness and losing 70% of hp make the scouts withdraw.
				s.Aggressiveness01 = 0;
				s.Damage.dealDamageStraightToHp(s.Damage.hp * 0.7f);
			}
			// The scout placed 3500 units down -Z is removed and logged as withdrawn, while the
			// one at 1500 keeps withdrawing and stays alive.
			scouts[0].transform.position = new Vector3(0, 0, -3500);
			scouts[1].transform.position = new Vector3(0, 0, -1500);
			Run("wait 2");
			Assert.True(scouts[0].Damage.IsDestroyed);
			Assert.True(Logged("Scout " + scouts[0].name + " has withdrawn"));
			Assert.IsType<LORVEVEX.AI.Behaviors.WithdrawBehavior>(scouts[1].CurrentBehavior);
			Assert.False(scouts[1].Damage.IsDestroyed);
			Assert.False(BattleOver);
		}
	}
}
