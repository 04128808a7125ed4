/*
 * Checks in-scene effects and world helpers in scenarios launched from the welcome menu. Each test
 * starts a scenario with StartScenario, or from the menu directly. It then changes the player
 * ship's position, velocity, inputs or damage by hand and runs the session for a while. Finally it
 * reads component state such as lights, particle settings, screen overlays, camera values and
 * private fields through Get. Player is resolved through EntityManagers on every access, so it
 * follows whichever player ship the current scenario has. Most tests end by requiring
 * EngineHost.Exceptions to be empty.
 */
using System.Linq;
using LORVEVEX.AI;
using LORVEVEX.AI.Orders;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.Effects;
using LORVEVEX.GalaxyView;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Power;
using LORVEVEX.Utility;
using LORVEVEX.Utility.Debugging;
using Host;
using SpaceGraphicsToolkit;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;
using Xunit;

namespace Tests {
	public class HelpersTests : GameTest {
		private static GameObject Player => EntityManagers.Instance.PlayerShip.gameObject;
		private static Vector3 At(string name) => GameObject.Find(name).transform.position;
		/// <summary>
		/// The red channel of the coil's emission colour is treated as its glow level, with 1
		/// meaning full.
		/// </summary>
		private static float Glow(Transform ship) => ship.Find("Warp coil glow").GetComponent<MeshRenderer>().material.GetColor("_EmissionColor").r;

		/// <summary>From the welcome menu through the scenario's button and its loading scene.</summary>
		private void StartScenario(string button) {
			Start();
			// Quoting keeps a button name with spaces, such as Tech Demo 2, as one argument.
			Run("wait 1", $"click \"{button}\"", "wait 0.5", "press Submit", "wait 1");
		}

		[Fact]
		public void TheEngineGlowsAndHumsWithTheThrottleDebrisStreamsWhileMovingAndHitsFlashTheScreen() {
			StartScenario("Sandbox");
			Run("click \"Start combat\"", "wait 0.5");
			var engine = Player.transform.Find("Engine");
			var exhaust = engine.Find("Exhaust").GetComponent<Light>();
			var debris = Object.FindObjectOfType<DebrisGenerator>().GetComponent<ParticleSystem>().main;
			// When idle, the exhaust light's range is 2 and the debris emits nothing.
			Assert.Equal(2, exhaust.range);
			Assert.Equal(0, debris.maxParticles);
			Run("axis Throttle 1", "wait 1");
			// After one second at full throttle the range is about halfway, near 5. It reaches 8
			// after 2.5 seconds.
			Assert.InRange(exhaust.range, 4.5f, 5.5f);
			Run("wait 1.5");
			Assert.Equal(8, exhaust.range, 2);
			Assert.Equal(1.5f, engine.GetComponent<AudioSource>().pitch, 2);
			Assert.Equal(200, debris.maxParticles);

			// A hit on the shields flashes the shield overlay, fading over half a second; one through to the armour, the other.
			var overlays = Object.FindObjectsOfType<ScreenOverlay>().ToDictionary(o => o.texture.name);
			// Five points of damage from behind, taken by the shields first.
			Player.GetComponent<Damage>().DealDamage(new DamageContext(5, 0, Player.transform.position, -Player.transform.forward,
				Player, null, DamageType.SHIELDS_THEN_HULL, Vector3.zero, false));
			Run("wait 0.1");
			Assert.InRange(overlays["Shield hit"].intensity, 0.7f, 0.9f);
			Assert.Equal(0, overlays["Armour hit"].intensity);
			Run("wait 0.5");
			// 0.6 seconds after the hit, the shield flash has faded to nothing.
			Assert.Equal(0, overlays["Shield hit"].intensity);
			Player.GetComponent<Damage>().DealDamage(new DamageContext(5, 0, Player.transform.position, -Player.transform.forward,
				Player, null, DamageType.HULL, Vector3.zero, false));
			Run("wait 0.1");
			Assert.InRange(overlays["Armour hit"].intensity, 0.7f, 0.9f);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void FarFromTheOriginTheUniverseIsRecentredOnThePlayersShip() {
			StartScenario("Sandbox");
			var opponent = GameObject.Find("OpponentShip").transform;
			// Stays null until the recentre event fires, since the handler records the offset it
			// is given.
			Vector3? shift = null;
			Player.GetComponent<CenterOfTheUniverse>().RaiseUniverseRecenterEvent += (sender, offset) => shift = offset;
			Player.transform.position = new Vector3(9000, 0, 0);
			Run("wait 1.1");
			// 9000 from the origin does not recentre; 12000 does.
			Assert.Null(shift);
			Player.transform.position = new Vector3(12000, 0, 0);
			// The opponent is expected to move by the same offset as the player.
			var before = opponent.position;
			Run("wait 1");
			Assert.InRange(Player.transform.position.magnitude, 0, 10);
			Assert.InRange(Vector3.Distance(opponent.position, before + shift.Value), 0, 10);
			// The offset is about -12000 on x, the negation of the player's position.
			Assert.InRange(shift.Value.x, -12010, -11990);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void ATacticalWarpFlashesBloomsTheCameraAndLightsTheCoilWhichThenFollowsItsCharge() {
			StartScenario("Tech Demo 2");
			var flash = Player.transform.Find("Warp flash/Flash light").GetComponent<Light>();
			var bloom = EntityManagers.Instance.starshipCameraControl.Camera.GetComponent<Bloom>();
			var warp = Player.GetComponent<PowerSystem>().Storages.Single(s => s.Name == "Warp");
			// By the station, the debris moves with it.
			var debris = Object.FindObjectOfType<DebrisGenerator>().GetComponent<ParticleSystem>().main;
			Assert.Equal(ParticleSystemSimulationSpace.Custom, debris.simulationSpace);
			Assert.Equal("Space station", debris.customSimulationSpace.name);
			Assert.Equal(1, Glow(Player.transform));

			Run("axis StarshipThrottle 1", "wait 4");
			// The action stays pressed until it is set back to 0.
			EngineHost.SetAction(Session.ActionId("TacticalWarp"), 1);
			Run("wait 0.1");
			Assert.IsType<LORVEVEX.WarpStates.WarpStateInWarp>(Player.GetComponent<Steering>().warpState);
			Assert.InRange(flash.range, 25, 100);
			// Entering warp drains the warp storage to below 10%.
			Assert.True(warp.RelativeCurrentPowerLevel() < 0.1f);
			Assert.Equal(1, Glow(Player.transform));
			Run("wait 1");
			Assert.Equal(0, flash.range);
			// While in warp, bloom is strong (intensity 2 to 3, threshold 0.2). After leaving warp
			// it returns to 0.5 and 0.8.
			Assert.InRange(bloom.bloomIntensity, 2, 3);
			Assert.Equal(0.2f, bloom.bloomThreshold, 2);
			// The coil's glow fades from full to its charge, then follows it.
			Run("wait 1");
			// Part way through the fade: below full, but still at least 0.1 above the charge.
			Assert.InRange(Glow(Player.transform), warp.RelativeCurrentPowerLevel() + 0.1f, 0.99f);
			Run("wait 1.5");
			Assert.Equal(warp.RelativeCurrentPowerLevel(), Glow(Player.transform), 1);
			EngineHost.SetAction(Session.ActionId("TacticalWarp"), 0);
			// Releasing the action and waiting six seconds takes the ship out of warp.
			Run("wait 6");
			Assert.IsNotType<LORVEVEX.WarpStates.WarpStateInWarp>(Player.GetComponent<Steering>().warpState);
			Assert.Equal(0.5f, bloom.bloomIntensity, 1);
			Assert.Equal(0.8f, bloom.bloomThreshold, 1);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void SpawnEnemyBringsAPirateAtOnceAndEnemiesLeftFarBehindAreDiscarded() {
			StartScenario("Tech Demo 2");
			Player.transform.position = At("Weird sphere") + new Vector3(0, 0, 2000);
			Run("press SpawnEnemy", "wait 0.1");
			var enemy = Object.FindObjectsOfType<ShipAI>().Single(a => a.name.StartsWith("enemy"));
			var offset = enemy.transform.position - Player.transform.position;
			// Each axis of the spawn offset is between 800 and 1500 in size.
			Assert.All(new[] { offset.x, offset.y, offset.z }, d => Assert.InRange(Mathf.Abs(d), 800, 1500));
			Assert.Equal(Race.PIRATES, enemy.GetComponent<RadarTarget>().race);
			Assert.Equal(Player.GetComponent<RadarTarget>(), enemy.Orders.OfType<AttackOrder>().Single().Target);
			Player.transform.position += new Vector3(0, 0, 15000);
			Run("wait 10");
			// Unity's bool conversion is false for a destroyed object, so this checks that the
			// enemy was removed.
			Assert.False(enemy);
		}

		[Fact]
		public void TheAsteroidFieldsRocksAreFakeUntilThePlayerComesNearAndStraysArePushedBack() {
			StartScenario("Tech Demo 2");
			var field = GameObject.Find("Asteroid field").transform;
			// Passing true includes rocks on inactive objects.
			var rocks = field.GetComponentsInChildren<MeshCollider>(true).Select(c => c.transform).ToList();
			Assert.Equal(40, rocks.Count);
			// Every rock starts out fake: no Rigidbody, with its collider and damage switched off.
			Assert.All(rocks, r => Assert.True(r.GetComponent<Rigidbody>() == null && !r.GetComponent<MeshCollider>().enabled && !r.GetComponent<Damage>().enabled));
			var rock = rocks.OrderBy(r => Vector3.Distance(r.position, field.position)).First();
			Player.transform.position = rock.position + new Vector3(0, 0, 300);
			Run("wait 3.5");
			// After 3.5 seconds, exactly the rocks within 1000 of the player have a Rigidbody.
			Assert.All(rocks, r => Assert.Equal(Vector3.Distance(r.position, Player.transform.position) < 1000, r.GetComponent<Rigidbody>() != null));
			Assert.True(rock.GetComponent<MeshCollider>().enabled && rock.GetComponent<Damage>().enabled);
			// A real rock drifting out of the field is sent back towards its centre.
			rock.position = field.position + new Vector3(2700, 0, 0);
			// The player follows the rock so that it stays within 1000 and remains real.
			Player.transform.position = rock.position + new Vector3(0, 0, 300);
			Run("wait 0.5");
			// A negative x velocity points back towards the field's centre, 2700 away on x.
			Assert.True(rock.GetComponent<Rigidbody>().velocity.x < -1);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void InsideTheNebulaTheCameraFogsAndItsStarfieldIsLocalThenBothClearOutside() {
			StartScenario("Tech Demo 2");
			var starfield = Object.FindObjectOfType<StarfieldInfiniteLocalizer>().GetComponent<SgtStarfieldInfinite>();
			var camera = EntityManagers.Instance.starshipCameraControl.Camera;
			var spy = Player.GetComponent<SpecialConditionsSpy>();
			// Far from the nebula, the starfield's near thickness is the camera's distance to its surface.
			Assert.InRange(starfield.NearThickness, 10000, 12000);
			// Get reads the spy's private scs array of active special conditions.
			Assert.Empty((string[])spy.Get("scs"));
			var nebula = At("Nebula");
			Player.transform.position = nebula;
			Run("wait 5.5");
			Assert.Equal(400, camera.farClipPlane);
			Assert.Equal(200, starfield.NearThickness);
			Assert.Equal(new[] { "Nebula" }, (string[])spy.Get("scs"));
			Player.transform.position = nebula + new Vector3(0, 0, -5000);
			Run("wait 0.3");
			// 0.3 seconds outside, the far clip is between 500 and 999, partway back towards 1000.
			Assert.InRange(camera.farClipPlane, 500, 999);
			// Back in while the fog fades: it comes back, and clears again outside.
			Player.transform.position = nebula;
			Run("wait 5.5");
			Assert.Equal(400, camera.farClipPlane);
			Player.transform.position = nebula + new Vector3(0, 0, -5000);
			Run("wait 1.3");
			// After 1.3 seconds outside, the fog is gone: the clip is back at 1000 and the effect
			// component removed.
			Assert.Equal(1000, camera.farClipPlane);
			Assert.Null(camera.GetComponent<NebulaCameraEffect>());
			Run("wait 3.5");
			Assert.InRange(starfield.NearThickness, 1500, 3000);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheCrashedScoutIsAWreckFromTheStartAndTheStationsBeaconsStrobe() {
			StartScenario("Tech Demo 2");
			var scout = GameObject.Find("Crashed scout");
			Assert.True(scout.GetComponent<Damage>().IsDestroyed);
			Assert.DoesNotContain(scout.GetComponent<RadarTarget>(), EntityManagers.Instance.radarTargets.All());
			Assert.False(scout.transform.Find("Engine").gameObject.activeSelf);
			var beacon = GameObject.Find("Space station").transform.Find("Beacon").GetComponent<Light>();
			// Each Select step runs a wait before reading the light. ToList forces all eight steps
			// in order, covering 0.8 seconds.
			var seen = Enumerable.Range(0, 8).Select(i => { Run("wait 0.1"); return beacon.intensity; }).ToList();
			Assert.Contains(2f, seen);
			// Some sample after the first 2 is lower, which shows the beacon dims again.
			Assert.True(seen.Skip(seen.IndexOf(2f)).Any(v => v < 2f));
		}

		/// <summary>Of the editor aids left on the player's ship, OrbitalPredictor works out the path (Debug.DrawLine draws
		/// nothing in the player), DeprecationScanner switches itself off outside the editor; DistanceTool measures only
		/// in the editor's gizmo pass, AssetVerifier holds a flag, NebulaShapeDebugger only draws.</summary>
		[Fact]
		public void TheOrbitalPredictorPlotsTheCourseUntilThePlanetsGravityAndTheDeprecationScannerIsEditorOnly() {
			StartScenario("Tech Demo 2");
			Assert.False(Player.GetComponent<DeprecationScanner>().enabled);
			var planet = At("Planet");
			// 8500 short of the planet, moving towards it at 200 per second.
			Player.transform.position = planet - new Vector3(0, 0, 8500);
			Player.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 200);
			Run("wait 0.2");
			// 0.1 s steps along the velocity (no pull out there), ending with the first point within the gravity's reach.
			var points = (Vector3[])Player.GetComponent<OrbitalPredictor>().Get("points");
			Assert.InRange(points.Length, 20, 100);
			Assert.InRange(Vector3.Distance(points[0], Player.transform.position), 0, 50);
			// Every point has x and y within 1 of the first point's, so the course is a straight
			// line along z.
			Assert.All(points, p => Assert.InRange(Vector3.Distance(new Vector3(p.x, p.y, 0), new Vector3(points[0].x, points[0].y, 0)), 0, 1));
			// Gravity reaches 8000 from the planet. At 200 per second in 0.1 second steps, each
			// step is 20, so the roughly 500 left to cover takes about 25 points.
			Assert.True(Vector3.Distance(points[points.Length - 1], planet) <= 8000 && Vector3.Distance(points[points.Length - 2], planet) > 8000);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void TheRollingDemoStretchesItsStarfieldAndFadesToBlackWhenAScenarioStarts() {
			Start();
			Run("wait 0.5");
			var starfield = SceneManager.GetSceneByName("warp rolling demo").GetRootGameObjects().Single(g => g.name == "Starfield").GetComponent<SgtStarfield>();
			Assert.True(starfield.StretchVector.magnitude > 0.1f);
			Run("click Sandbox", "wait 0.1");
			var fade = Object.FindObjectOfType<VignetteAndChromaticAberration>();
			// 0.1 seconds after the click the fade is partway; by 0.25 seconds it is nearly black.
			Assert.InRange(fade.intensity, 0.3f, 0.5f);
			Run("wait 0.15");
			Assert.InRange(fade.intensity, 0.85f, 1f);
		}

		[Fact]
		public void TheIntroCameraTracksTheDestroyerWhichFacesItAndRidesASwell() {
			Start();
			Run("wait 1", "click \"Tech Demo 3\"", "wait 0.5");
			var destroyer = GameObject.Find("Destroyer").transform;
			var camera = Object.FindObjectOfType<RotateTowardsTarget>();
			Assert.True(camera.enabled);
			// The destroyer's forward is opposite its position vector, so it faces the origin to
			// within a degree.
			Assert.Equal(0, Vector3.Angle(destroyer.forward, -destroyer.position), 1);
			float y = destroyer.position.y;
			Run("wait 3");
			// Rising after 3 seconds and falling by 7, as it rides the swell.
			Assert.True(destroyer.position.y > y + 5 && destroyer.GetComponent<Rigidbody>().velocity.y > 0);
			Run("wait 4");
			Assert.True(destroyer.GetComponent<Rigidbody>().velocity.y < 0);
			Assert.Equal(0, Vector3.Angle(camera.transform.forward, destroyer.position - camera.transform.position), 1);
		}

		[Fact]
		public void RayGunShotsShowABeamFromTheGunToWhatItHitsForAFifthOfASecond() {
			Start();
			Run("wait 1", "click \"Skip Intro\"", "click \"Tech Demo 3\"", "wait 0.5", "press Submit", "wait 0.5");
			var target = GameObject.Find("Pirate destroyer").transform;
			// Places the target 600 straight ahead of the guns.
			target.position = Player.transform.position + Player.transform.forward * 600;
			EngineHost.SetAction(Session.ActionId("FireGuns"), 1);
			RayGunEffect beam = null;
			// Polls for up to 30 × 0.05 = 1.5 seconds for a beam to appear.
			for (int i = 0; i < 30 && beam == null; i++) {
				Run("wait 0.05");
				beam = Object.FindObjectOfType<RayGunEffect>();
			}
			EngineHost.SetAction(Session.ActionId("FireGuns"), 0);
			Assert.NotNull(beam);
			Run("wait 0.05");
			Assert.Equal(beam.ProjectileEmitter.position, beam.transform.position);
			// The beam's length, 450 to 600, reaches the target 600 ahead.
			Assert.InRange(beam.GetComponentInChildren<FORGE3D.F3DLightning>().MaxBeamLength, 450, 600);
			Run("wait 0.2");
			// The beam is gone 0.25 seconds after it was seen.
			Assert.False(beam);
			Assert.Empty(EngineHost.Exceptions);
		}

		[Fact]
		public void PlanetIVbIsSetInOrbitAroundPlanetIVaAtTheStart() {
			StartScenario("Command Demo");
			var moon = GameObject.Find("Planet IVb").transform;
			var planet = At("Planet IVa");
			var start = moon.position;
			Run("wait 5");
			// After 5 seconds the moon is still 3000 (±10) from the planet, having moved 800 to
			// 1000 along its orbit.
			Assert.InRange(Vector3.Distance(moon.position, planet), 2990, 3010);
			Assert.InRange(Vector3.Distance(moon.position, start), 800, 1000);
		}

		[Fact]
		public void ThePatrolRouteTesterDrawsAFreshFiveLegRouteEverySecond() {
			StartScenario("Galaxy");
			var line = Object.FindObjectOfType<PatrolRouteTester>().GetComponent<LineRenderer>();
			Vector3[] Route() { var points = new Vector3[line.positionCount]; line.GetPositions(points); return points; }
			var first = Route();
			// Six points make five legs. The route starts at Scanner Alpha's centre, and each leg
			// is between 1 and 300 long.
			Assert.Equal(6, first.Length);
			Assert.Equal(new Vector3(-1100, 0, 1500), first[0]);
			Assert.All(first.Zip(first.Skip(1), (a, b) => Vector3.Distance(a, b)), d => Assert.InRange(d, 1, 300));
			Run("wait 1");
			// A second later a new route has been drawn.
			Assert.NotEqual(first, Route());
		}
	}
}
