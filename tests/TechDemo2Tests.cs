using System.Collections.Generic;
using System.Linq;
using Host;
using LORVEVEX.AI;
using LORVEVEX.OuterSpace;
using LORVEVEX.ScenarioSpecific;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests {
	public class TechDemo2Tests : GameTest {
		private static GameObject Player => GameObject.Find("PlayerShip");
		private static Steering Steering => Player.GetComponent<Steering>();
		private static Sensor Sensor => Player.GetComponent<Sensor>();
		private static Vector3 At(string name) => GameObject.Find(name).transform.position;
		private static bool Shown(string text) => Session.Screen().Contains(text);
		/// <summary>The comms dialog's last message, kept in its text once the dialog has hidden again.</summary>
		private static bool Said(string text) => GameObject.Find("Canvas/Comms/Scroll/Message").GetComponent<Text>().text.Contains(text);
		private static DetectionStatus Known(string name) => Sensor.KnownObjects.Single(k => k.RadarTarget.name == name).CurrentStatus;
		private static DetectionStatus Direct(string name) => Sensor.DirectlyDetectedObjects.Single(k => k.RadarTarget.name == name).CurrentStatus;
		private static int Credits => Player.GetComponent<LORVEVEX.Common.CreditsHolder>().Credits;

		/// <summary>From the welcome menu through the tech demo 2 button and its loading scene.</summary>
		private void StartTechDemo2() {
			Start();
			Run("wait 1", "click \"Tech Demo 2\"", "wait 0.5", "press Submit", "wait 1");
		}

		/// <summary>The player's ship moved there (facing the point given), as after a flight.</summary>
		private void FlyTo(Vector3 position, Vector3? facing = null, float wait = 1.5f) {
			Player.transform.position = position;
			if (facing.HasValue) Player.transform.LookAt(facing.Value);
			Run($"wait {wait}");
		}

		/// <summary>Presses NextTarget until the HUD names the target (by its label, or the place's name).</summary>
		private void TargetByKeys(string label, string place = null) {
			bool Targeted() => Shown("Target: " + label) && (place == null || Player.GetComponent<Targeting>().Target.RadarTarget.name == place);
			for (int i = 0; i < 12 && !Targeted(); i++) Run("press NextTarget");
			Assert.True(Targeted());
		}

		private string Toast => string.Join("/", Object.FindObjectsOfType<LORVEVEX.ShipHUD.ToastMessage>()
			.SelectMany(t => t.GetComponentsInChildren<UnityEngine.UI.Text>()).Select(t => t.text));

		[Fact]
		public void WarpsToTheTargetedPlanetThroughItsStatesAndShowsTheTacticalWarpChecklist() {
			StartTechDemo2();
			// At rest by the station, the tactical warp's checklist says why not while its key is held.
			EngineHost.SetAction(Session.ActionId("TacticalWarp"), 1);
			Run("wait 0.5");
			Assert.True(Shown("Obstacles Value: <color=green>none</color>"));
			Assert.True(Shown("Speed Value: <color=maroon>too slow</color>"));
			Assert.True(Shown("Power Value: <color=green>charged</color>"));
			EngineHost.SetAction(Session.ActionId("TacticalWarp"), 0);
			Run("wait 0.5");
			Assert.IsType<LORVEVEX.WarpStates.WarpStateStandby>(Steering.warpState);

			TargetByKeys("Planet");
			Run("press WarpToTarget");
			var labels = new List<string>();
			for (int i = 0; i < 100 && !(labels.Count > 0 && Steering.warpState is LORVEVEX.WarpStates.WarpStateStandby); i++) {
				Run("wait 0.2");
				var label = Steering.warpState.getLabel();
				if (label != null && !labels.Contains(label)) labels.Add(label);
			}
			Assert.Equal(new[] { "Preparing for warp", "In warp", "Leaving warp" }, labels);
			// Landed where the planet's gravity is at most 0.2 g, in 1000-unit steps out from its surface.
			Assert.InRange(Vector3.Distance(Player.transform.position, At("Planet")), 2900, 3100);
			Assert.True(Shown("Reference: Planet"));
			Assert.True(Shown("G: 0.1"));

			// Facing the planet, which is in the way of a tactical warp.
			EngineHost.SetAction(Session.ActionId("TacticalWarp"), 1);
			Run("wait 0.5");
			Assert.True(Shown("Obstacles Value: <color=maroon>present</color>"));
			Assert.IsType<LORVEVEX.WarpStates.WarpStateStandby>(Steering.warpState);
			EngineHost.SetAction(Session.ActionId("TacticalWarp"), 0);
			Run("wait 0.5");
			Assert.IsType<LORVEVEX.WarpStates.WarpStateStandby>(Steering.warpState);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void OrbitsThePlanetAndLeavesOrbitWhileItsGravityPulls() {
			StartTechDemo2();
			var planet = At("Planet");
			FlyTo(planet - new Vector3(0, 0, 3000), planet);
			Assert.True(Shown("Reference: Planet"));
			Assert.True(Shown("G: 0.11"));
			// Drifting towards the planet, faster and faster.
			var falling = Player.GetComponent<Rigidbody>().velocity.z;
			Run("wait 1");
			Assert.InRange(falling, 3, 15);
			Assert.True(Player.GetComponent<Rigidbody>().velocity.z > falling + 3);

			Run("press ToggleOrbit", "wait 5");
			Assert.True(Shown("Reference: Planet (Orbit)"));
			var start = Player.transform.position;
			Run("wait 5");
			Assert.InRange(Vector3.Distance(Player.transform.position, planet), 2850, 3100);
			Assert.True(Vector3.Distance(Player.transform.position, start) > 500);

			Run("press ToggleOrbit", "wait 0.5");
			Assert.True(Shown("Reference: Planet"));
			Assert.False(Shown("(Orbit)"));
			Assert.Null(Object.FindObjectOfType<OrbitHelper>());
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void SensorsDetectThenAcquireByRangeNoiseAndObstructionAndShareWhatTheAllySees() {
			StartTechDemo2();
			Run("wait 2");
			// The weird sphere is loud: the player hears it (detected), the allied scout nearer to it acquires it for both.
			Assert.Equal(DetectionStatus.Detected, Direct("Weird sphere"));
			Assert.Equal(DetectionStatus.Acquired, Known("Weird sphere"));
			Assert.Equal(DetectionStatus.NotDetected, Known("Pirate base"));

			// Behind the planet, the base is hidden within earshot; from the other side it shows as an anomaly, then is acquired.
			FlyTo(At("Pirate base") - new Vector3(0, 0, 9000), At("Pirate base"));
			Assert.Equal(DetectionStatus.NotDetected, Direct("Pirate base"));
			FlyTo(At("Pirate base") + new Vector3(0, 0, 9000), At("Pirate base"));
			Assert.Equal(DetectionStatus.Detected, Direct("Pirate base"));
			Assert.True(Shown("image Canvas/Anomaly(Clone)"));
			TargetByKeys("Anomaly", "Pirate base");
			FlyTo(At("Pirate base") + new Vector3(0, 0, 4000), At("Pirate base"));
			Assert.Equal(DetectionStatus.Acquired, Direct("Pirate base"));
			Assert.False(Shown("image Canvas/Anomaly(Clone)"));
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void VisitsAndFindsPayCreditsWithCrewCommsAndFindingThePirateBaseEndsTheGame() {
			StartTechDemo2();
			FlyTo(At("Asteroid field"), null, 2);
			Assert.True(Shown("Message: We're inside the asteroid field."));
			Run("wait 6");
			Assert.Contains("Asteroid field visited/+100 credits", Toast);
			Assert.Equal(600, Credits);

			FlyTo(At("Pirate base") + new Vector3(0, 0, 4000), At("Pirate base"));
			Run("wait 8");
			Assert.True(Shown("Message: There it is: the pirate base"));
			Assert.True(Object.FindObjectOfType<OrbitingCamera>().isStarted);
			Assert.Equal(3, Object.FindObjectsOfType<AIGoForward>().Length);
			Run("wait 15");
			var screen = Session.Screen();
			Assert.Contains("Found pirate base: Yes", screen);
			Assert.Contains("Places visited: 1 out of 3", screen);
			Assert.Contains("Secrets found: 1 out of 5", screen);
			Assert.Contains("Scenario completion: 59%", screen);
			Assert.True(SceneManager.GetSceneByName("root").isLoaded);
			Assert.False(SceneManager.GetSceneByName("tech demo 2").isLoaded);
		}

		private void WarpTo(string target) {
			Player.GetComponent<Targeting>().Target = Sensor.KnownObjects.Single(k => k.RadarTarget.name == target);
			Run("press WarpToTarget", "wait 0.2");
		}

		/// <summary>How many "Cannot Warp" toasts give that reason (each waits its turn in the toast queue).</summary>
		private static int Refusals(string reason) => Object.FindObjectsOfType<LORVEVEX.ShipHUD.ToastMessage>()
			.Count(t => t.GetComponentsInChildren<UnityEngine.UI.Text>().Select(x => x.text).SequenceEqual(new[] { "Cannot Warp", reason }));

		[Fact]
		public void WarpIsRefusedWithoutCoilOrTargetAndWhenTooCloseBlockedForbiddenOrInAGravityWell() {
			StartTechDemo2();
			Run("press WarpToTarget", "wait 0.2");
			Assert.Equal(1, Refusals("Select a target"));
			WarpTo("Space station");
			Assert.Equal(1, Refusals("Target too close."));

			// The station stands between the ship and the weird sphere.
			var sphere = At("Weird sphere");
			FlyTo(-(sphere.normalized * 300), sphere, 0.2f);
			WarpTo("Weird sphere");
			Assert.Equal(1, Refusals("There is something in the way."));
			Assert.Equal(ObstacleResult.RAYCAST_HIT, Steering.FindObstacleForWarp(Steering.CalculateWarpLandingPoint(Player.GetComponent<Targeting>().Target)).result);
			// Inside the nebula, whose special conditions forbid warp.
			FlyTo(At("Nebula"), null, 2);
			WarpTo("Space station");
			Assert.Equal(2, Refusals("There is something in the way."));
			// 1300 units from the planet's centre, where its pull is over 0.5 g.
			FlyTo(At("Planet") - new Vector3(0, 0, 1300), At("Planet"), 1.2f);
			WarpTo("Space station");
			Assert.Equal(3, Refusals("There is something in the way."));
			Assert.Equal(ObstacleResult.GRAVITY, Steering.FindObstacleForWarp(At("Space station")).result);
			Assert.Null(Steering.warpTarget);

			// Without its warp coil the ship does nothing, and says nothing.
			var grids = Player.GetComponent<EquipmentGrids>();
			grids.RemoveComponent(grids.Components.First(c => c is WarpcoilComponent));
			FlyTo(new Vector3(400, 0, -200), null, 0.2f);
			var toasts = Object.FindObjectsOfType<LORVEVEX.ShipHUD.ToastMessage>().Length;
			WarpTo("Planet");
			Assert.Null(Steering.warpTarget);
			Assert.Equal(toasts, Object.FindObjectsOfType<LORVEVEX.ShipHUD.ToastMessage>().Length);
		}

		[Fact]
		public void WarpLandingPointsKeepTheirDistanceFromEachKindOfTarget() {
			StartTechDemo2();
			float Landing(string name) {
				var target = Sensor.KnownObjects.Single(k => k.RadarTarget.name == name);
				return Vector3.Distance(Steering.CalculateWarpLandingPoint(target), At(name));
			}
			Assert.Equal(4500, Landing("Nebula"), 0);          // its sphere's preferred landing distance
			Assert.Equal(3000, Landing("Planet"), 0);          // out from its surface in 1000s until the pull is 0.2 g or less
			Assert.Equal(1100, Landing("Weird sphere"), 0);    // 1000 from its sphere collider
			Assert.Equal(1000, Landing("Pirate base"), 0);     // 1000 short
			FlyTo(new Vector3(0, 0, -12000), null, 0.2f);
			Assert.Equal(2250, Landing("Space station"), 0);   // 90% into its sphere of influence
		}

		[Fact]
		public void TacticalWarpNeedsFullSpeedAndLastsWhileItsKeyIsHeld() {
			StartTechDemo2();
			Run("axis StarshipThrottle 1", "wait 1", "hold TacticalWarp 0.5");
			Assert.IsType<LORVEVEX.WarpStates.WarpStateStandby>(Steering.warpState);
			Run("wait 3");
			var start = Player.transform.position;
			Run("hold TacticalWarp 4", "wait 6");
			Assert.IsType<LORVEVEX.WarpStates.WarpStateStandby>(Steering.warpState);
			Assert.InRange(Player.transform.position.z - start.z, Steering.MinimalWarpDistance + 2000, 12000);
		}

		[Fact]
		public void OrbitNeedsAnOrbitableBodyAndEndsOutsideItsSphereOfInfluence() {
			StartTechDemo2();
			Run("press ToggleOrbit", "wait 0.5");
			Assert.False(Steering.IsInOrbit);   // the station's sphere cannot be orbited
			FlyTo(At("Weird sphere") + new Vector3(0, 0, 2000));
			Run("press ToggleOrbit", "wait 0.5");
			Assert.False(Steering.IsInOrbit);   // in no sphere of influence
			FlyTo(At("Planet") - new Vector3(0, 0, 4000));
			Run("press ToggleOrbit", "wait 0.5");
			Assert.True(Steering.IsInOrbit);
			FlyTo(At("Planet") - new Vector3(0, 0, 9000));
			Assert.False(Steering.IsInOrbit);
			Assert.Null(Steering.getReferenceBody());
			Assert.Null(Object.FindObjectOfType<OrbitHelper>());
		}

		[Fact]
		public void QuietTargetsAreFoundByRangeAndTheNebulaHidesThemAndLosesOrientation() {
			StartTechDemo2();
			var asteroid = GameObject.Find("Anomalous asteroid").transform;
			FlyTo(asteroid.position + new Vector3(0, 0, 7000), asteroid.position);
			Assert.Equal(DetectionStatus.SemiDetected, Direct("Anomalous asteroid"));
			FlyTo(asteroid.position + new Vector3(0, 0, 3000), asteroid.position);
			Assert.Equal(DetectionStatus.Detected, Direct("Anomalous asteroid"));
			FlyTo(asteroid.position + new Vector3(0, 0, 900), asteroid.position);
			Assert.Equal(DetectionStatus.Acquired, Direct("Anomalous asteroid"));

			// At the same range, the rock just inside the nebula seen from outside, then the ship inside and the rock outside:
			// only its faint noise gives it away.
			var nebula = At("Nebula");
			asteroid.position = nebula + new Vector3(2800, 0, 0);
			FlyTo(nebula + new Vector3(3700, 0, 0), asteroid.position, 2);
			Assert.False(SpecialConditions.SpecialConditionsForPoint(Player.transform.position).Any());
			Assert.Equal(DetectionStatus.Detected, Direct("Anomalous asteroid"));
			asteroid.position = nebula + new Vector3(3700, 0, 0);
			FlyTo(nebula + new Vector3(2800, 0, 0), asteroid.position, 2);
			Assert.True(SpecialConditions.SpecialConditionsForPoint(Player.transform.position).Any());
			Assert.Equal(DetectionStatus.Detected, Direct("Anomalous asteroid"));
			Assert.True(Sensor.DirectlyDetectedObjects.Single(k => k.RadarTarget.name == "Space station").IsOrientationLost);
			Assert.False(Sensor.DirectlyDetectedObjects.Single(k => k.RadarTarget.name == "Nebula asteroid").IsOrientationLost);
		}

		[Fact]
		public void TheCommsNetworkSharesWhatAnAllySeesWithinRangeLessTheNoise() {
			StartTechDemo2();
			var ally = GameObject.Find("Allied scout").transform;
			var nebula = At("Nebula");
			// The ally finds the escape pod in the noisy heart of the nebula, 9500 units from the player: too far through the noise.
			ally.position = nebula;
			FlyTo(nebula + new Vector3(0, 0, -9500), null, 6);
			Assert.Equal(DetectionStatus.Acquired, ally.GetComponent<Sensor>().DirectlyDetectedObjects.Single(k => k.RadarTarget.name == "Escape pod").CurrentStatus);
			Assert.Equal(DetectionStatus.NotDetected, Known("Escape pod"));
			FlyTo(nebula + new Vector3(0, 0, -8500), null, 2);
			Assert.Equal(DetectionStatus.Acquired, Known("Escape pod"));
			Assert.Equal(DetectionStatus.NotDetected, Direct("Escape pod"));
		}

		[Fact]
		public void TheEscapePodIsRecoveredInTheNebulaAndDeliveredNearTheStation() {
			StartTechDemo2();
			FlyTo(At("Nebula"), null, 12);
			Assert.Null(GameObject.Find("Escape pod"));
			Assert.Equal(1100, Credits);   // visit 100, pod 500
			// Out of the nebula, 1500 units from the station: its message comes after 20 s, but the pod is not delivered.
			FlyTo(new Vector3(0, 0, 1500), null, 30);
			Assert.True(Said("We heard you found a survivor."));
			Assert.Equal(1100, Credits);
			FlyTo(new Vector3(0, 0, 800), null, 14);
			Assert.Contains("Survivor delivered/+1500 credits", Toast);
			Assert.Equal(2600, Credits);
		}

		[Fact]
		public void LingeringNearThePlanetAndItsRoadsterAnalysesThem() {
			StartTechDemo2();
			var near = At("Roadster") + new Vector3(0, 0, -300);
			for (int tick = 0; tick < 24; tick++) FlyTo(near, null, 1.5f);   // holding station against the planet's pull
			Run("wait 14");
			Assert.Equal(500 + 100 + 3500 + 400, Credits);
			Assert.True(Said("Planet survey done"));
		}

		[Fact]
		public void EnemyWavesComeOnlyAwayFromTheStation() {
			StartTechDemo2();
			Player.GetComponent<TechDemo2SpawnEnemies>().Set("nextWaveSpawnTime", 0f);
			Run("wait 11");
			Assert.DoesNotContain(Object.FindObjectsOfType<ShipAI>(), a => a.name.StartsWith("enemy"));
			FlyTo(At("Weird sphere") + new Vector3(0, 0, 2000), null, 11);
			var enemies = Object.FindObjectsOfType<ShipAI>().Where(a => a.name.StartsWith("enemy")).ToList();
			Assert.InRange(enemies.Count, 1, 3);
			foreach (var enemy in enemies) {
				Assert.Equal(LORVEVEX.Common.Race.PIRATES, enemy.GetComponent<LORVEVEX.Common.RadarTarget>().race);
				Assert.Contains(LORVEVEX.Common.Race.PLAYER, enemy.HostileRaces);
				Assert.Equal(Player.GetComponent<LORVEVEX.Common.RadarTarget>(), enemy.Orders.OfType<LORVEVEX.AI.Orders.AttackOrder>().Single().Target);
			}
		}
	}
}
