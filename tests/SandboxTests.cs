/*
 * Plays the sandbox scenario through script commands and checks how it behaves. The tests cover
 * assembling both fleets, placing the opponents when combat starts, flight controls and speed
 * limits, time scale and music, camera modes and ship switching, and power and fuel. StartSandbox
 * and StartCombat bring each test to the fleet dialog or to running combat, and the tests then
 * read and set ship state directly, including private fields through Set and Get. Ships are found
 * by their GameObject names, "PlayerShip" and "OpponentShip".
 */
using System.Linq;
using Host;
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.ScenarioSpecific;
using LORVEVEX.ShipHUD.ShipModDialogRelated;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.ShipSystems.Power;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests {
	public class SandboxTests : GameTest {
		private static SpaceShip Ship(string name) => GameObject.Find(name).GetComponent<SpaceShip>();
		private static SpaceShip Player => Ship("PlayerShip");
		private static float ForwardSpeed(SpaceShip s) => s.Steering.calcForwardSpeed();
		private static bool Shown(string text) => Session.Screen().Contains(text);
		/// <summary>
		/// Single throws unless exactly one storage has this name.
		/// </summary>
		private static InstalledPowerStorage Storage(SpaceShip s, string name) => s.PowerSystem.Storages.Single(x => x.Name == name);

		/// <summary>From the welcome menu (at the difficulty given) through the sandbox button and its loading scene.</summary>
		private void StartSandbox(string difficulty = null) {
			Start();
			Run("wait 1");
			// The difficulty toggle is clicked on the welcome menu before entering the sandbox, so
			// the choice applies to the fleets built there.
			if (difficulty != null) Run($"click {difficulty}");
			EnterSandbox();
		}

		private void StartCombat() {
			StartSandbox();
			Run("click \"Start combat\"", "wait 0.5");
		}

		private void Buy(string prefabName) {
			BuyShip(prefabName);
			// A short wait lets the bought ship appear before the test looks it up.
			Run("wait 0.1");
		}

		[Fact]
		public void TheSandboxNamedAtTheStartPlaysWithRootBesideItAndNoMenu() {
			// Starting directly in the sandbox leaves root loaded but never shows the welcome
			// menu.
			Start("sandbox");
			Run("wait 2");
			Assert.True(SceneManager.GetSceneByName("root").isLoaded);
			Assert.False(SceneManager.GetSceneByName("welcome").isLoaded);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void BothFleetsAreAssembledAndCombatStartsWithTheOpponents2000UnitsAhead() {
			StartSandbox("Easy");
			Assert.True(Shown("Title: Assemble your fleet"));
			var screen = Session.Screen();
			// The screen text lists two vendor ship entries and exactly one flagship entry in the
			// player's fleet.
			Assert.Equal(2, screen.Split('\n').Count(l => l.Contains("Vendor ships/Vendor ship template(Clone) ")));
			Assert.Single(screen.Split('\n'), l => l.Contains("Fleet ship template(Clone)/Flagship "));
			Buy("Fighter");
			// The bought fighter is the only ship whose flagship is the player, and that makes it
			// the escort.
			var escort = EntityManagers.Instance.spaceShips.All().Single(s => s.FlagShip == Player.GetComponent<SpaceShip>());

			Run("click \"Next vendor\"", "wait 0.2");
			Assert.True(Shown("Title: Assemble your opponent's fleet"));
			Buy("Starship");
			// The opponent's bought starship plus the opponent itself give the two ships expected
			// below.
			var opponents = EntityManagers.Instance.spaceShips.All().Where(s => s.FlagShip == Ship("OpponentShip")).Append(Ship("OpponentShip")).ToList();
			Assert.Equal(2, opponents.Count);
			Run("click \"Previous vendor\"");
			Assert.True(Shown("Title: Assemble your fleet"));
			// The test returns to the opponent's page before starting combat.
			Run("click \"Next vendor\"", "click \"Start combat\"");

			Assert.Null(Object.FindObjectOfType<ShipModDialog>());
			Assert.False(Player.GetComponent<ShipAI>().enabled);
			var ahead = Player.transform.position + Player.transform.forward * 2000;
			foreach (var o in opponents) {
				Assert.Equal(Race.PIRATES, o.RadarTarget.race);
				// Each opponent must lie between 195 and 1005 units from the point 2000 units
				// straight ahead of the player.
				Assert.InRange(Vector3.Distance(o.transform.position, ahead), 195, 1005);
				// Each opponent must face the player to within 8 degrees.
				Assert.InRange(Vector3.Angle(o.transform.forward, Player.transform.position - o.transform.position), 0, 8);
				var ai = o.GetComponent<StarshipAI>();
				Assert.True(ai.enabled);
				Assert.Equal(new[] { Race.PLAYER }, ai.HostileRaces);
				// At Easy the opponents' pilot skill is at most 0.1, while the escort below has at
				// least 0.5.
				Assert.InRange(ai.PilotSkill01, 0, 0.1f);
			}
			Assert.Equal(Race.PLAYER, escort.RadarTarget.race);
			Assert.Equal(new[] { Race.PIRATES }, escort.GetComponent<ShipAI>().HostileRaces);
			Assert.InRange(escort.GetComponent<ShipAI>().PilotSkill01, 0.5f, 1);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void AFighterFliesOnThrottleAfterburnerMouseAndAxesAndAStarshipOnItsOwnAxes() {
			StartCombat();
			var fighter = Player;
			Run("axis Throttle 1", "wait 2");
			// Full throttle for two seconds reaches about 100 units per second, and the flight
			// burns fuel. Holding the afterburner raises the speed to between 150 and 201.
			Assert.InRange(ForwardSpeed(fighter), 95, 101);
			Assert.True(fighter.Steering.FuelLeft < 100);
			Run("hold Afterburner 2");
			Assert.InRange(ForwardSpeed(fighter), 150, 201);

			// Moving the mouse right from 960,540 and back turns the nose to the right while
			// keeping it level.
			Run("mouse 960 540", "wait 0.1", "mouse 1500 540", "wait 0.5", "mouse 960 540");
			Assert.True(fighter.transform.forward.x > 0.2f && Mathf.Abs(fighter.transform.forward.y) < 0.01f);
			// With mouse steering turned off, the Pitch axis steers, and a pitch of 1 for half a
			// second points the nose well down.
			Run("press ToggleMouseLook", "axis Pitch 1", "wait 0.5", "axis Pitch 0");
			Assert.True(Shown("Mouse steering off"));
			Assert.True(fighter.transform.forward.y < -0.5f);
			Run("axis Roll 1", "wait 0.5", "axis Roll 0");
			// Half a second of roll tilts the ship's up vector 30 to 60 degrees away from world
			// up.
			Assert.InRange(Vector3.Angle(fighter.transform.up, Vector3.up), 30, 60);

			// ChangeShip hands control to the opponent starship, which has its own throttle and
			// yaw axes and is much slower.
			Run("press ChangeShip", "axis StarshipThrottle 1", "wait 2");
			var starship = Ship("OpponentShip");
			Assert.True(starship.GetComponent<PlayerShip>().enabled);
			Assert.InRange(ForwardSpeed(starship), 30, 41);
			var heading = starship.transform.forward;
			Run("axis StarshipYaw 1", "wait 1", "axis StarshipYaw 0");
			Assert.InRange(Vector3.Angle(heading, starship.transform.forward), 12, 16);
			// The old heading lies on the negative x side of the new frame, so the ship turned
			// toward positive x.
			Assert.True(starship.transform.InverseTransformDirection(heading).x < 0);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TimeCanBePausedSlowedAndRestoredMusicToggledAndTheShipSelfDestructed() {
			StartCombat();
			Run("axis Throttle 1", "wait 0.5", "press TimeScale0");
			var position = Player.transform.position;
			Run("wait 0.5");
			Assert.Equal(0, Time.timeScale);
			// While time is paused, the ship does not move even under throttle.
			Assert.Equal(position, Player.transform.position);
			Run("press TimeScaleSlow");
			Assert.Equal(0.05f, Time.timeScale);
			Run("press TimeScale1");
			Assert.Equal(1, Time.timeScale);

			Run("press ToggleMusic");
			Assert.True(Shown("Music off"));
			Assert.False(Object.FindObjectOfType<MusicPlayer>().isEnabled);
			Run("press ToggleMusic");
			Assert.True(Shown("Music on"));

			Run("press SelfDestruct", "wait 0.1");
			Assert.True(Player.Damage.IsDestroyed);
			Assert.True(Player.RadarTarget.IsDestroyed);
		}

		[Fact]
		public void TheCameraCyclesModesAndViewsAndTakesOverTheNextShipWithOrWithoutItsAI() {
			StartCombat();
			var rig = Object.FindObjectOfType<StarshipCameraControl>();
			// The camera rig starts at the player ship's main camera position.
			Assert.Equal(Player.Steering.MainCamera.position, rig.transform.position);
			// Three ChangeCamera presses cycle through the free, chase and padlock modes, and
			// TogglePadlock switches to the external view.
			Run("press ChangeCamera", "press ChangeCamera", "press ChangeCamera", "press TogglePadlock", "wait 0.5");
			Assert.True(Shown("Free camera") && Shown("Chase camera") && Shown("Padlock camera") && Shown("External view"));
			// A local z between -25 and -15 places the external camera behind the ship.
			Assert.InRange(Player.transform.InverseTransformPoint(rig.transform.position).z, -25, -15);

			var opponent = Ship("OpponentShip");
			Run("press ChangeShip");
			Assert.True(Shown("Switch to OpponentShip"));
			Assert.Equal(opponent.gameObject, rig.Target);
			// The ship that is left over is given back to its AI, loses its targeting and stops
			// taking player input. The new ship is steered by the player with its AI off.
			Assert.True(Player.GetComponent<ShipAI>().enabled && !Player.GetComponent<PlayerShip>().enabled);
			Assert.True(opponent.GetComponent<PlayerShip>().enabled && !opponent.GetComponent<StarshipAI>().enabled);
			Assert.False(Player.Targeting.enabled);
			Assert.True((bool)opponent.Steering.Get("isSteeredByPlayer"));

			// This switch moves the camera back but leaves both ships' AI and player components as
			// they were.
			Run("press ChangeShipDontTouchAI");
			Assert.True(Shown("Switch to PlayerShip (no touch AI)"));
			Assert.Equal(Player.gameObject, rig.Target);
			Assert.True(opponent.GetComponent<PlayerShip>().enabled && !opponent.GetComponent<StarshipAI>().enabled);
			Assert.True(Player.GetComponent<ShipAI>().enabled);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheReactorRefillsWhatFlyingDrawsAndFuelLowAndLowPowerAreShown() {
			StartCombat();
			var main = Storage(Player, "Main");
			Run("axis Throttle 1", "axis Afterburner 1", "wait 1");
			var drawn = main.CurrentLevel;
			// One second of throttle and afterburner draws more than 10 from the main storage, and
			// one idle second refills more than 5 of it.
			Assert.True(drawn < main.Capacity - 10);
			Run("axis Afterburner 0", "axis Throttle 0", "wait 1");
			Assert.True(main.CurrentLevel > drawn + 5);
			Assert.False(Shown("Fuel low!"));

			// Fuel is set to 20.5, and a second at full throttle then brings up the fuel warning
			// without the power warning.
			Player.Steering.Set("fuelLeft", 20.5f);
			Run("axis Throttle 1", "wait 1");
			Assert.True(Shown("Fuel low!"));
			Assert.False(Shown("Low power"));

			Player.Steering.Set("fuelLeft", 0f);
			// With no fuel and every storage at 5% of its capacity, the power warning appears.
			Player.PowerSystem.Storages.ForEach(s => s.Set("currentLevel", s.Capacity * 0.05f));
			Run("wait 0.2");
			Assert.True(Shown("Low power"));
		}

		[Fact]
		public void PowerKeepsFlowingWhenTheWarpCoilIsRemovedWhileStockpiling() {
			StartCombat();
			Player.PowerSystem.BeginStockpilingForWarp();
			// The warp coil is removed while stockpiling for warp is active. The main storage, set
			// to 60%, must still fill up afterward, and no exceptions may occur.
			Player.Grids.RemoveComponent(Player.Grids.Components.First(c => c is WarpcoilComponent));
			var main = Storage(Player, "Main");
			main.Set("currentLevel", main.Capacity * 0.6f);
			Run("wait 1");
			Assert.True(main.CurrentLevel > main.Capacity * 0.6f);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheInertiaCompensatorStopsASmallSidewaysDrift() {
			StartCombat();
			// Mouse steering is turned off so that the mouse cannot add motion to the test.
			Run("press ToggleMouseLook");
			var body = Player.GetComponent<Rigidbody>();
			// A drift of 0.7 to the side must fall below 0.1 within half a second.
			body.velocity = Player.transform.right * 0.7f;
			Run("wait 0.5");
			Assert.True(body.velocity.magnitude < 0.1f);
		}

		[Fact]
		public void BelowHalfAMainStorageEveryConsumerGetsItsPriorityShareServedLowestFirst() {
			StartCombat();
			Run("axis Throttle 1", "wait 0.5");
			// The third argument compares to 3 decimal places.
			Assert.Equal(1, Player.Steering.effectiveEngineThrottle(), 3);
			var priorities = Player.PowerSystem.Consumers.Select(c => c.GetPowerSystemPriority()).ToList();
			// Consumers are listed in priority order 1, 2, 3.
			Assert.Equal(new[] { 1, 2, 3 }, priorities);

			Storage(Player, "Main").Set("currentLevel", 40f);
			Run("wait 0.05");
			// With the main storage at 40, the throttle falls to 1/6, which is one part out of the
			// priority total 1+2+3=6. At 100 the full throttle returns.
			Assert.Equal(1f / 6, Player.Steering.effectiveEngineThrottle(), 3);
			Storage(Player, "Main").Set("currentLevel", 100f);
			Run("wait 0.05");
			Assert.Equal(1, Player.Steering.effectiveEngineThrottle(), 3);
		}

		[Fact]
		public void FuelBurnsWithThrottleAndAfterburnerOnlyAndFuelLowIsShownOnce() {
			StartCombat();
			var steering = Player.Steering;
			Run("wait 1");
			// An idle second burns no fuel.
			Assert.Equal(100, steering.FuelLeft);
			Run("axis Throttle 0.5", "wait 2");
			var half = 100 - steering.FuelLeft;
			Run("axis Throttle 1", "wait 2");
			var full = 100 - half - steering.FuelLeft;
			// Two seconds at full throttle burn about twice what two seconds at half throttle
			// burn, within the range 1.8 to 2.2.
			Assert.InRange(full / half, 1.8f, 2.2f);
			var before = steering.FuelLeft;
			Run("hold Afterburner 1");
			Assert.InRange(before - steering.FuelLeft, 4.5f, 6.5f);

			steering.Set("fuelLeft", 20.5f);
			Run("wait 3");
			// The warning is counted by exact Text matches, so a second copy would fail even after
			// three seconds.
			var warnings = Object.FindObjectsOfType<UnityEngine.UI.Text>().Count(t => t.text == "Fuel low!");
			Assert.Equal(1, warnings);
		}

		[Fact]
		public void SpeedsAndTurnRatesStayWithinTheThrustersLimits() {
			StartCombat();
			var fighter = Player;
			Run("press ToggleMouseLook", "axis Throttle -1", "wait 1.5");
			// Reverse throttle settles between -25.5 and -24, while full throttle settles near
			// 100.
			Assert.InRange(ForwardSpeed(fighter), -25.5f, -24);
			Run("axis Throttle 1", "wait 4");
			Assert.InRange(ForwardSpeed(fighter), 98, 100.5f);
			Run("axis Afterburner 1", "wait 3");
			// The upper bound leaves room for one fixed physics step beyond 200 at a rate of 80
			// per second.
			Assert.InRange(ForwardSpeed(fighter), 195, 200 + 80 * Time.fixedDeltaTime);
			Run("axis Afterburner 0");

			var heading = fighter.transform.forward;
			Run("axis Yaw 3", "wait 0.5", "axis Yaw 0");
			// A yaw input of 3 turns no faster than the limit allows, about 45 degrees in half a
			// second. An input of 0.5 gives about half of that, 21 to 23.5 degrees.
			Assert.InRange(Vector3.Angle(heading, fighter.transform.forward), 44, 46.5f);
			heading = fighter.transform.forward;
			Run("axis Yaw 0.5", "wait 0.5", "axis Yaw 0");
			Assert.InRange(Vector3.Angle(heading, fighter.transform.forward), 21, 23.5f);
		}
	}
}
