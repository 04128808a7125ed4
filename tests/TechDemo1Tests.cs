/*
 * End-to-end tests of the tech demo 1 scenario, driven through a scripted host. Run commands
 * advance the engine and feed it clicks, key presses and axes, and Session.Screen() gives the
 * visible text as path/value lines for the assertions to search. Each test starts from the welcome
 * menu with StartTd1, then opens the ship dialog, starts waves, kills pirates by direct damage and
 * checks announcements, credits and station state. The static properties look up scene objects
 * again on every access, so they still work after a scene reload. Each test ends by checking
 * EngineHost.Exceptions for errors raised in scenario code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using LORVEVEX.AI;
using LORVEVEX.AI.Orders;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.ScenarioSpecific;
using LORVEVEX.ScenarioSpecific.Tutorial;
using LORVEVEX.ScenarioSpecific.WaveSpawning;
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests {
	public class TechDemo1Tests : GameTest {
		/// <summary>
		/// Path of the instantiated ship dialog under the canvas; click targets are built from it
		/// plus "Actions/&lt;button name&gt;".
		/// </summary>
		private const string Dialog = "Canvas/Ship Mod Dialog(Clone)";
		/// <summary>
		/// Looked up on each access, so it returns whichever ship the current mission spawned, such
		/// as the Herc on Easy or the Interceptor on Hard.
		/// </summary>
		private static Transform Player => EntityManagers.Instance.PlayerShip.transform;
		private static int Credits => Player.GetComponent<CreditsHolder>().Credits;
		private static Damage Station => GameObject.Find("Space station").GetComponent<Damage>();
		private static AttackWaveSpawner Spawner => Object.FindObjectOfType<AttackWaveSpawner>();
		/// <summary>
		/// A plain substring test over the whole screen dump, so "Wave 1" would also match "Wave 1
		/// cleared!"; that is why the callers include the "Big text: " prefix.
		/// </summary>
		private bool Shown(string text) => Session.Screen().Contains(text);
		/// <summary>
		/// Returns the full name of the first action button whose name starts with prefix. For
		/// example, "Actions/Start wave 2 (58)/Text" with prefix "Start wave" gives "Start wave 2
		/// (58)". [^/\n]* stops at the next path separator, and the result is an empty string when
		/// nothing matches.
		/// </summary>
		private string Label(string prefix) => Regex.Match(Session.Screen(), $@"Actions/({Regex.Escape(prefix)}[^/\n]*)/Text").Groups[1].Value;

		/// <summary>
		/// Only ships tagged as wave members of the given race that are not yet destroyed, so
		/// killed pirates drop out of later counts and allies are counted apart from pirates.
		/// </summary>
		private static List<ShipAI> WaveShips(Race race) => Object.FindObjectsOfType<IsPartOfAttackWave>().Select(s => s.GetComponent<ShipAI>())
			.Where(s => s.GetComponent<RadarTarget>().race == race && !s.GetComponent<RadarTarget>().IsDestroyed).ToList();

		/// <summary>From the welcome menu (at the difficulty given, with the tutorial if asked) through the tech demo 1
		/// button and its loading scene.</summary>
		private void StartTd1(string difficulty = null, bool tutorial = false) {
			// The menu needs a second to load before it takes clicks; Submit then passes the
			// loading scene, and ToggleMouseLook is pressed last, once the mission scene is up.
			Start();
			Run("wait 1");
			if (difficulty != null) Run($"click {difficulty}");
			if (tutorial) Run("click \"Skip Tutorial\"");
			Run("click \"Tech Demo 1\"", "wait 1", "press Submit", "wait 1", "press ToggleMouseLook");
		}

		/// <summary>
		/// Polls in 0.1 s steps, so 12 seconds is at most 120 waits. It asserts once more after the
		/// loop, so a condition first met on the final step still passes, and what becomes the
		/// failure message.
		/// </summary>
		private void Until(Func<bool> condition, float seconds, string what = null) {
			for (float t = 0; t < seconds && !condition(); t += 0.1f) Run("wait 0.1");
			Assert.True(condition(), what);
		}

		/// <summary>Clicks the station's action in the ship dialog (opened and closed with ShipDialog).</summary>
		private void StationAction(string label) => Run("press ShipDialog", "wait 0.1", $"click \"{Dialog}/Actions/{label}\"", "press ShipDialog");

		/// <summary>
		/// The wave button's name carries the wave number and, between waves, a countdown, so it is
		/// found by prefix rather than exact text. The method then waits until exactly that many
		/// pirates are alive.
		/// </summary>
		private void StartWave(int pirates) {
			Run("press ShipDialog", "wait 0.1");
			Run($"click \"{Dialog}/Actions/{Label("Start wave")}\"", "press ShipDialog");
			Until(() => WaveShips(Race.PIRATES).Count == pirates, 12);
			Run("wait 0.1");
		}

		/// <summary>
		/// Skips the normal damage path with no attacker, so a kill made this way pays a bounty
		/// only if Shoot already put the player among the attackers.
		/// </summary>
		private static void Kill(Component ship) => ship.GetComponent<Damage>().dealDamageStraightToHp(float.MaxValue);

		/// <summary>Holds a pirate still 60 u ahead of the player (between it and the station), who targets it and fires for a second.</summary>
		private void Shoot(ShipAI pirate) {
			// With the AI disabled and velocity zeroed, the pirate stays 60 units straight ahead
			// in the guns' line of fire.
			pirate.enabled = false;
			pirate.transform.position = Player.position + Player.forward * 60;
			pirate.GetComponent<Rigidbody>().velocity = Vector3.zero;
			var targeting = Player.GetComponent<Targeting>();
			// Cycles targets at most ten times; the final assertion, not this loop, catches a
			// pirate that never got targeted.
			for (int i = 0; i < 10 && targeting.Target?.RadarTarget != pirate.GetComponent<RadarTarget>(); i++) Run("press NextTarget");
			Run("hold FireGuns 1");
			Assert.Contains(Player.GetComponent<RadarTarget>(), pirate.GetComponent<Damage>().Attackers);
		}

		/// <summary>
		/// Only exceptions whose stack trace passes through the ScenarioSpecific namespace fail the
		/// test; others, and those with no stack trace, are ignored.
		/// </summary>
		private static void NoScenarioExceptions() =>
			Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace?.Contains("ScenarioSpecific") == true);

		[Fact]
		public void WavesAreAnnouncedSpawnedWithTheirOrdersAndClearedAndTheNextStartsOnStartNextWave() {
			StartTd1();
			Run("press ShipDialog", "wait 0.1");
			// Before the first wave the label has no countdown suffix.
			Assert.Equal("Start wave 1", Label("Start wave"));
			Run($"click \"{Dialog}/Actions/Start wave 1\"", "press ShipDialog");
			Assert.True(Shown("Big text: Wave 1") && Shown("Small text: Defend the space station!"));
			Until(() => WaveShips(Race.PIRATES).Count == 3, 10);
			Run("wait 0.1");
			var station = Station.GetComponent<RadarTarget>();
			foreach (var pirate in WaveShips(Race.PIRATES)) {
				var order = Assert.IsType<AttackOrder>(Assert.Single(pirate.Orders));
				Assert.Contains(order.Target, new[] { station, Player.GetComponent<RadarTarget>() });
				// Pirates appear between 450 and 1050 units from the world origin.
				Assert.InRange(Vector3.Distance(pirate.transform.position, Vector3.zero), 450, 1050);
			}

			WaveShips(Race.PIRATES).ForEach(Kill);
			Run("wait 0.5");
			Assert.True(Shown("Big text: Wave 1 cleared!") && Shown("Small text: You have 60 seconds until next wave."));
			Run("press ShipDialog", "wait 0.1");
			// Between waves the label adds the remaining pit seconds; with 60 s given, a value in
			// the fifties is expected this soon after clearing.
			Assert.Matches(@"^Start wave 2 \(5\d\)$", Label("Start wave"));
			Run($"click \"{Dialog}/Actions/{Label("Start wave")}\"", "press ShipDialog", "wait 0.5");
			Assert.True(Shown("Big text: Wave 2"));
			// Wave 2 also brings two player-race escorts for the station, led by the player and
			// closed to orders from the map screen.
			Until(() => WaveShips(Race.PLAYER).Count == 2, 8);
			foreach (var ally in WaveShips(Race.PLAYER)) {
				Assert.Equal(station, Assert.IsType<EscortOrder>(Assert.Single(ally.Orders)).EscortTarget);
				Assert.Equal(Player.GetComponent<RadarTarget>(), ally.WingLeader);
				Assert.False(ally.CanTakeOrdersFromMapScreen);
			}
			NoScenarioExceptions();
		}

		[Fact]
		public void BountiesArePaidForKillsThePlayerHelpedAndTheStationIsRepairedAtADoublingPriceAndUpgraded() {
			StartTd1();
			// Prices traced: the first repair costs 500 (3000 to 2500), the second 1000 (2500 to
			// 1500), and the upgrade 1000 (1500 to 500). Both next prices then show 2,000. Each
			// repair restores the hull to 20000 hp.
			Assert.Equal(3000, Credits);
			Station.dealDamageStraightToHp(1000);
			StationAction("Repair station");
			Assert.Equal((2500, 20000f), (Credits, Station.hp));
			Station.dealDamageStraightToHp(1000);
			StationAction("Repair station");
			Assert.Equal((1500, 20000f), (Credits, Station.hp));
			StationAction("Upgrade station");
			Assert.Equal(500, Credits);
			Assert.NotNull(GameObject.Find("Space station/Upgrade tier 1"));
			Assert.Null(GameObject.Find("Space station/Upgrade tier 2"));
			Run("press ShipDialog", "wait 0.1");
			Assert.True(Shown("Actions/Repair station/Text: Repair station (<color=maroon>2,000cr.</color>)"));
			Assert.True(Shown("Actions/Upgrade station/Text: Upgrade station (<color=maroon>2,000cr.</color>)"));
			Run("press ShipDialog");

			// A kill the player helped with pays a 200 bounty (500 to 700); the second pirate,
			// never shot, pays nothing.
			StartWave(3);
			var pirates = WaveShips(Race.PIRATES);
			Shoot(pirates[0]);
			Kill(pirates[0]);
			Assert.Equal(700, Credits);
			Kill(pirates[1]);
			Assert.Equal(700, Credits);
			NoScenarioExceptions();
		}

		[Fact]
		public void WhenTheStationDiesTheCameraFollowsItsKillerAndFadesOutAndGameOverShowsTheScores() {
			float begun = 0;
			// Records the mission scene's load time; the handler is removed straight after
			// StartTd1, so later scene loads such as game over cannot move it.
			void Loaded(Scene scene, LoadSceneMode mode) { if (scene.name == "tech demo 1") begun = Time.time; }
			SceneManager.sceneLoaded += Loaded;
			StartTd1();
			SceneManager.sceneLoaded -= Loaded;
			StartWave(3);
			var killer = WaveShips(Race.PIRATES)[0].GetComponent<RadarTarget>();
			var ended = Time.time;
			// The damage names the pirate as its source, so the game-over camera has a killer to
			// attach to.
			Station.DealDamage(new DamageContext(1e6f, 0, Vector3.zero, Vector3.forward, Station.gameObject, killer, DamageType.HULL, Vector3.zero, false));
			Run("wait 1");
			var camera = GameObject.Find("Game Over Camera(Clone)");
			Assert.Equal(killer.transform, camera.transform.parent);
			// One second in, the fade's vignette is partway, between 0.3 and 0.5, and the credits
			// readout is gone.
			Assert.InRange(camera.GetComponent<VignetteAndChromaticAberration>().intensity, 0.3f, 0.5f);
			Assert.False(Shown("Credits: 3,000cr."));
			Run("wait 2.5");
			// About 3.5 s after the station's death the game over scene has loaded with the
			// scores.
			Assert.True(SceneManager.GetSceneByName("game over").isLoaded);
			Assert.True(Shown("Score Text(Clone): Waves cleared: 0 / 3"));
			// The mission's own time, from its scene's load, not the menu's before it.
			Assert.True(Shown("Score Text(Clone): Station repairs: 0") && Shown($"Score Text(Clone): Time: 0m {Mathf.FloorToInt(ended - begun)}s{Environment.NewLine}"));
			NoScenarioExceptions();
		}

		[Fact]
		public void TheTutorialRunsStepByStepAndOnceDoneTheNextStartSkipsIt() {
			StartTd1(tutorial: true);
			var shown = new List<string>();
			var overlays = new HashSet<string>();
			// Runs on every engine update. It keeps each started toast's big text in first-seen
			// order without repeats, and every blinking overlay's path, since toasts and overlays
			// disappear between the test's checks.
			void Record() {
				foreach (var toast in Object.FindObjectsOfType<ToastMessage>().Where(t => (bool)t.Get("canStart"))) {
					var text = toast.transform.Find("Big text").GetComponent<UnityEngine.UI.Text>().text;
					if (!shown.Contains(text)) shown.Add(text);
				}
				overlays.UnionWith(Object.FindObjectsOfType<BlinkingOverlay>().Select(o => Session.Path(o.transform)));
			}
			// The dialog's hints blink on the objects that the tutorial finds by the editor's names.
			void Blinked(string target) => Assert.Contains($"{Dialog}/{target}/Blinking Overlay(Clone)", overlays);
			EngineHost.Updated += Record;
			// A simple steering loop with one engine frame per step. Yaw is the sideways offset
			// over distance ahead, times 3 and clamped, so a point at local (10, 0, 20) gives full
			// yaw; a point behind adds a full turn. The loop stops once within range and leaves a
			// slight throttle.
			void Steer(Vector3 at, float seconds, float throttle, float within = 0) {
				for (float t = 0; t < seconds && Vector3.Distance(Player.position, at) > within; t += 0.02f) {
					var local = Player.InverseTransformPoint(at);
					EngineHost.SetAction(Session.ActionId("Yaw"), Mathf.Clamp(local.x / Mathf.Max(1, local.z) * 3, -1, 1) + (local.z < 0 ? 1 : 0));
					EngineHost.SetAction(Session.ActionId("Pitch"), Mathf.Clamp(-local.y / Mathf.Max(1, Mathf.Abs(local.z)) * 3, -1, 1));
					EngineHost.SetAction(Session.ActionId("Throttle"), throttle);
					EngineHost.Frame();
				}
				Run("axis Yaw 0", "axis Pitch 0", "axis Throttle 0.01");
			}
			// Waits up to a minute; on failure the message lists every toast seen so far.
			void Await(string toast) => Until(() => shown.Contains(toast), 60, string.Join(" | ", shown));
			void Target(Component target) {
				bool Targeted() => Player.GetComponent<Targeting>().Target?.RadarTarget.transform == target.transform;
				for (int i = 0; i < 30 && !Targeted(); i++) Run("press NextTarget", "wait 0.1");
				Assert.True(Targeted());
			}

			Await("Welcome!");
			Run("axis Yaw 1", "wait 0.6", "axis Yaw 0");
			Await("Look where the arrow is pointing.");
			Assert.NotNull(GameObject.Find("Target Arrow(Clone)/Blinking Overlay(Clone)"));
			var hoops = GameObject.Find("Hoops").GetComponentsInChildren<TutorialHoop>();
			Steer(hoops[0].transform.position, 3, 0.01f);
			Await("Let's get moving!");
			foreach (var hoop in hoops) {
				Steer(hoop.transform.position, 30, 1, 5);
				Assert.True(hoop.IsCleared);
			}
			for (int i = 0; i < 4; i++) {
				// The first drone is static with no AI; the later three fly. The first is faced
				// and shot for 2 s, and any drone still alive at the end of its step is destroyed
				// directly.
				Await(new[] { "Target the hostile.", "Target the moving hostile.", "Target the other hostile.", "Target the final hostile." }[i]);
				var drone = Object.FindObjectsOfType<RadarTarget>().Single(r => r.name == "Target drone(Clone)" && !r.IsDestroyed);
				Assert.Equal(i > 0, drone.GetComponent<ShipAI>() != null);
				Target(drone);
				if (i == 0) Steer(drone.transform.position, 3, 0.01f);
				if (i == 0) Run("hold FireGuns 2");
				if (i == 3) Run("wait 5.5");
				// After 5.5 s the final drone has turned hostile, to the player's race only.
				if (i == 3) Assert.Equal(new[] { Race.PLAYER }, drone.GetComponent<ShipAI>().HostileRaces);
				if (!drone.IsDestroyed) Kill(drone);
			}
			Await("Target the space station.");
			// The station step starts 3000 to 3200 units from the origin, where the station lies;
			// Steer then closes to within 900.
			Assert.InRange(Player.position.magnitude, 3000, 3200);
			Target(Station);
			// The fuel hint blinks on "Power Meter Fuel Bar Template(Clone)", the editor's name of the fuel bar prefab.
			Await("Watch your fuel");
			Assert.NotNull(GameObject.Find("Power Meter Fuel Bar Template(Clone)/Blinking Overlay(Clone)"));
			Steer(Vector3.zero, 60, 1, 900);
			Await("Open the ship dialog");
			Run("press ShipDialog");
			Await("Repair and refuel your ship");
			Blinked("Actions/Repair All Button");
			Run("click \"Actions/Repair All Button\"");
			Await("Upgrade the reactor in your ship");
			Blinked("Components view/Scroll View/Viewport/Content/Corvette reactor");
			Run("drag \"Content/Corvette reactor\" \"Components view/Ship Image/Reactor\"");
			Blinked("Components view/Ship Image/Reactor");
			Assert.Contains(Player.GetComponent<EquipmentGrids>().Components, c => c.GuiName == "Corvette reactor");
			Await("Restock missiles");
			Blinked("Tab panel/Ammunition");
			Run("click \"Tab panel/Ammunition\"", "wait 0.1");
			Blinked("Ammunition view/vendor list/Viewport/Content/Viper VT");
			Run("drag \"vendor list/Viewport/Content/Viper VT\" \"Ammunition view/ship list/Viewport\"");
			Blinked("Ammunition view/ship list/Viewport");
			Await("Start the mission!");
			Blinked("Actions/Start wave 1");
			Run("click \"Actions/Start wave 1\"", "wait 0.5");
			Assert.True(Shown("Big text: Wave 1"));
			// The recorded toasts are filtered to the expected set, so other toasts are ignored
			// but order and presence must match exactly.
			Assert.Equal(new[] { "Welcome!", "Look where the arrow is pointing.", "Let's get moving!", "Step on it!", "Great!", "Destroy the hostile.",
				"Duel!", "Fly to the space station.", "Watch your fuel", "Open the ship dialog", "Start the mission!", "Wave 1" },
				shown.Where(new[] { "Welcome!", "Look where the arrow is pointing.", "Let's get moving!", "Step on it!", "Great!", "Destroy the hostile.",
					"Duel!", "Fly to the space station.", "Watch your fuel", "Open the ship dialog", "Start the mission!", "Wave 1" }.Contains));
			// Finishing the tutorial sets this setting, so the restart below, which does not click
			// Skip Tutorial, still never loads the tutorial scene.
			Assert.True(MelvoVexSettings.Td1SkipTutorial);
			NoScenarioExceptions();
			EngineHost.Updated -= Record;

			Start();
			Run("wait 1", "click \"Tech Demo 1\"", "wait 1", "press Submit", "wait 1");
			Assert.False(SceneManager.GetSceneByName("td1 tutorial").isLoaded);
		}

		[Fact]
		public void WaveSizesPilotSkillsBountiesTheShipAndStartingCreditsScaleWithDifficulty() {
			// Per difficulty: ship, starting credits, pirates in wave 1, pilot skill and the
			// bounty for a helped kill; each pass restarts from the menu.
			foreach (var (difficulty, ship, credits, pirates, skill, bounty) in new[] {
				("Easy", "Herc", 5000, 2, 0f, 260), ("Hard", "Interceptor", 1000, 4, 0.6f, 160) }) {
				StartTd1(difficulty);
				Assert.Equal((ship, credits), (Player.name, Credits));
				StartWave(pirates);
				var wave = WaveShips(Race.PIRATES);
				Assert.All(wave, p => Assert.Equal(skill, p.PilotSkill01, 3));
				Shoot(wave[0]);
				Kill(wave[0]);
				Assert.Equal(credits + bounty, Credits);
			}
			NoScenarioExceptions();
		}

		[Fact]
		public void AWaveIsClearedOnlyOnceAllItsPiratesAreDeadTheNextFollowsItsPitTimeAndAfterTheLastTheScenarioCompletes() {
			StartTd1();
			StartWave(3);
			var pirates = WaveShips(Race.PIRATES);
			Kill(pirates[0]);
			Kill(pirates[1]);
			Run("wait 2");
			// Two dead pirates out of three must not clear the wave.
			Assert.False(Shown("Wave 1 cleared!"));
			Kill(pirates[2]);
			Run("wait 1");
			Assert.True(Shown("Big text: Wave 1 cleared!"));
			// Read just after clearing, so the 60 s pit time has already begun to run down.
			Assert.InRange(Spawner.CurrentPitTime, 58, 59.5f);
			Run("wait 58");
			Assert.False(Shown("Big text: Wave 2"));
			// No wave at 58 s into the pit, but pirates within 4 s more; the wave starts by itself
			// without a click.
			Until(() => WaveShips(Race.PIRATES).Any(), 4);
			Assert.True(Shown("Big text: Wave 2"));
			// Each instruction in its turn: the allies first, then the pirates.
			Assert.Equal(new[] { Race.PLAYER, Race.PLAYER, Race.PIRATES }, Spawner.AllSpawnedShips.Skip(3).Take(3).Select(s => s.GetComponent<RadarTarget>().race));
			Until(() => WaveShips(Race.PIRATES).Count == 4, 10);
			Run("wait 0.1");
			WaveShips(Race.PIRATES).ForEach(Kill);
			Run("wait 1");
			Assert.True(Shown("Big text: Wave 2 cleared!"));

			StartWave(4);
			WaveShips(Race.PIRATES).ForEach(Kill);
			// Wave 3 sends a second group of two pirates after the first group of four is killed;
			// the scenario completes only once these die too.
			Until(() => WaveShips(Race.PIRATES).Count == 2, 15);
			Run("wait 0.1");
			WaveShips(Race.PIRATES).ForEach(Kill);
			Run("wait 1");
			Assert.True(Shown("Big text: Wave 3 cleared!") && Shown("Small text: You have completed the scenario. Congratulations!"));
			Run("press ShipDialog", "wait 0.1", $"click \"{Dialog}/Actions/Complete scenario\"", "wait 3.5");
			Assert.True(Shown("Score Text(Clone): Waves cleared: 3 / 3"));
			NoScenarioExceptions();
		}

		[Fact]
		public void RepairIsOfferedOnlyForADamagedStationAndTheUpgradesRiseInPriceUntilNoneIsLeft() {
			StartTd1();
			Run("console credits 6000", "press ShipDialog", "wait 0.1");
			// Repair is disabled while the station is undamaged.
			Assert.False(GameObject.Find($"{Dialog}/Actions/Repair station").GetComponent<UnityEngine.UI.Button>().interactable);
			foreach (var (tier, price) in new[] { (1, 1000), (2, 2000), (3, 4000) }) {
				// Label returns the button's name, which stays "Upgrade station" at every tier.
				Assert.Equal($"Upgrade station", Label("Upgrade station"));
				var before = Credits;
				Run($"click \"{Dialog}/Actions/Upgrade station\"");
				Assert.Equal(before - price, Credits);
				Assert.NotNull(GameObject.Find($"Space station/Upgrade tier {tier}"));
			}
			// After the third upgrade the button is replaced by a disabled "No more upgrades
			// available" one.
			Assert.True(Shown("Actions/No more upgrades available/Text: No more upgrades available"));
			Assert.False(GameObject.Find($"{Dialog}/Actions/No more upgrades available").GetComponent<UnityEngine.UI.Button>().interactable);
			NoScenarioExceptions();
		}
	}
}
