/*
 * Drives the galaxy map through a scripted Session and checks the results. Each test starts either
 * from the welcome menu (StartGalaxy) or straight in the galaxy scene, then sends text lines for
 * clicks, mouse moves, axes and waits. Afterwards it reads GalaxyLogic, the ShipTokens,
 * AntaranState, the loaded scenes and the Session's screen dump. ClickMap turns world map
 * coordinates into screen pixels, which the waypoint, travel and encounter tests all depend on.
 * Every accessor looks its object up again on each use, so a check sees the state left by the
 * latest Run.
 */
using System;
using System.Globalization;
using System.Linq;
using Host;
using LORVEVEX.GalaxyView;
using LORVEVEX.ProjectAI;
using LORVEVEX.ShipSystems;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests {
	public class GalaxyTests : GameTest {
		private static GalaxyLogic Logic => Object.FindObjectOfType<GalaxyLogic>();
		/// <summary>
		/// GameObject.Find returns null for a missing or inactive object, so GetComponent then
		/// throws a NullReferenceException rather than returning null.
		/// </summary>
		private static ShipToken Token(string name) => GameObject.Find(name).GetComponent<ShipToken>();
		private static ShipToken Player => Token("Player Token");
		private static AntaranState Antaran => Object.FindObjectOfType<AntaranState>();
		/// <summary>
		/// Re-read on every access, so Contains and DoesNotContain checks compare against the
		/// screen as it is after the last Run.
		/// </summary>
		private static string Screen => Session.Screen();

		/// <summary>From the start: the welcome menu's galaxy button, then any key on the loading screen.</summary>
		private void StartGalaxy() {
			Start();
			Run("wait 1", "click /Canvas/Galaxy", "wait 1.5", "press Submit", "wait 0.1");
		}

		/// <summary>A click on the map at world (x, z): the camera shows the origin at the screen's centre, 2 pixels a unit.</summary>
		private void ClickMap(float x, float z, bool append = false) {
			// Holding Modifier1 while clicking appends a new waypoint instead of moving the last
			// one, as WaypointsAreAddedMovedDraggedAndDeletedByClicks relies on.
			if (append) Run("axis Modifier1 1");
			// Worked example: ClickMap(196, 104) sends "mouse 1352 748". The invariant format
			// writes decimals with a point in any culture, so x = 0.5 becomes "961".
			Run(FormattableString.Invariant($"mouse {960 + 2 * x} {540 + 2 * z}"), "press Submit");
			// Releasing the modifier afterwards makes the next click a plain one again.
			if (append) Run("axis Modifier1 0");
		}

		/// <summary>
		/// Drops y, so positions compare on the map's x/z plane.
		/// </summary>
		private static Vector2 At(Component c) => new Vector2(c.transform.position.x, c.transform.position.z);

		private static void AssertAt(float x, float z, Component c) =>
			Assert.True(Vector2.Distance(new Vector2(x, z), At(c)) < 0.01f, $"{c.name} at {At(c)}, not ({x}, {z})");

		[Fact]
		public void ClickingAStarTravelsThereAndOpensItsDetails() {
			StartGalaxy();
			// Captured before the trip so the in-game time spent travelling can be checked.
			var start = Logic.Now.ToDateTime;
			ClickMap(196, 104); // snaps to Alpha Centauri
			Run("click /Canvas/Calendar/x10000", "wait 2");
			// The token ends on the star at (200, 100), not on the clicked (196, 104).
			AssertAt(200, 100, Player);
			Assert.Equal(1, Logic.TimeScale);
			// At x10000, two real seconds could cover up to 20000 game seconds. The check only
			// requires more than two hours, because arrival puts the scale back to 1.
			Assert.True(Logic.Now.ToDateTime > start.AddHours(2));
			Assert.Contains("Star Details/Title: Alpha Centauri", Screen);
			Assert.Contains("Body(Clone)/Name: Proxima b", Screen);
			Assert.Contains("Body(Clone)/Scanned: 25%", Screen);
			Assert.Contains("Star Details/Scanned: 41%", Screen);
			Assert.DoesNotContain("Dust cloud", Screen);
			// Exceptions from elsewhere are tolerated; only those whose stack passes through
			// GalaxyView fail the test.
			Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("GalaxyView"));
		}

		[Fact]
		public void TheHelmSetsTheSpeedBetweenCruiseAndMaximumWithItsFuelUse() {
			StartGalaxy();
			var coil = Logic.PlayerShipWarpCoil;
			Assert.Equal(coil.galaxyCruiseSpeed(), Logic.PlayerSpeed);
			Assert.Equal(coil.galaxyMaxSpeed(), Logic.PlayerMaxSpeed);
			// The slider value is a fraction of the maximum: 0.5 gives maxSpeed / 2.
			Run("click \"/Canvas/Helm/Speed Slider\" 0.5");
			Assert.Equal(coil.galaxyMaxSpeed() / 2, Logic.PlayerSpeed);
			Assert.Contains("Helm/Speed: Speed: " + (coil.galaxyMaxSpeed() / 2).ToString("F1", CultureInfo.CurrentCulture), Screen);
			// The drain curve is sampled at the slider fraction (0.5), not at the speed itself.
			Assert.Contains("Helm/Fuel use: Fuel use: " + coil.powerDrainAtSpeedMod().Evaluate(0.5f).ToString("F1", CultureInfo.CurrentCulture), Screen);
			var plot = GameObject.Find("Fuel Chart").GetComponent<ChartAndGraph.GraphChart>().DataSource;
			// The chart's horizontal span equals the maximum speed, and its top value is the drain
			// at full speed, both to three decimals.
			Assert.Equal(coil.galaxyMaxSpeed(), plot.HorizontalViewSize, 3);
			Assert.Equal(coil.powerDrainAtSpeedMod().Evaluate(1), plot.GetMaxValue(1, true), 3);
		}

		[Fact]
		public void NearAStarItsSystemIsBuiltAndDroppedWhenTheTokenLeaves() {
			// Starting in the galaxy scene skips the menu. The player begins by Sol, so its system
			// scene is already loaded.
			Start("galaxy");
			var sol = SceneManager.GetSceneByName("Sol");
			// The roots come in order: the star first, then its bodies, which makes index 1 Earth.
			Assert.Equal(new[] { "Sol", "Earth", "Mars" }, sol.GetRootGameObjects().Select(g => g.name));
			var earth = sol.GetRootGameObjects()[1];
			Assert.False(earth.activeSelf);
			Assert.Equal(new Vector3(1500, 0, 0), earth.transform.position);
			Assert.Equal(Vector3.one * 6, earth.transform.localScale);
			Assert.Equal("Earth", earth.GetComponent<LORVEVEX.Common.NamedObject>().displayName);

			// (200, 100) lands exactly on Alpha Centauri, sending "mouse 1360 740".
			ClickMap(200, 100);
			Run("click /Canvas/Calendar/x10000", "wait 2", "click \"/Canvas/Star Details/Close\"");
			// Log collects every output line of the host, including the scene loader's messages.
			Assert.Contains("[scene] unloaded \"Sol\"", Log);
			Assert.True(SceneManager.GetSceneByName("Alpha Centauri").isLoaded);
			// Sol sits at the origin, the screen's centre (960, 540). Travelling back reloads it
			// and drops Alpha Centauri.
			ClickMap(0, 0);
			Run("click /Canvas/Calendar/x10000", "wait 2");
			Assert.True(SceneManager.GetSceneByName("Sol").isLoaded);
			Assert.False(SceneManager.GetSceneByName("Alpha Centauri").isLoaded);
		}

		[Fact]
		public void AntaranPatrolsFollowTheirProjectsRoutes() {
			StartGalaxy();
			var patrol = Token("Antaran Patrol 1");
			// The cast throws InvalidCastException if the patrol was given some other kind of
			// project.
			var project = (PatrolProject)patrol.AiProject;
			Assert.Contains(patrol, project.Agents);
			Assert.Contains(patrol.Waypoints.Single().position, project.Points);
			var start = At(patrol);
			// One real second at x100000 is enough to move the patrol more than 100 units.
			Run("click /Canvas/Calendar/x100000", "wait 1");
			Assert.True(Vector2.Distance(start, At(patrol)) > 100);
			Assert.Contains(Log, l => l == "Assign project LORVEVEX.ProjectAI.PatrolProject to ship Antaran Patrol 2");
		}

		[Fact]
		public void HoveringTheHelmsSliderShowsACrosshairOnTheFuelChart() {
			StartGalaxy();
			Run("click \"/Canvas/Helm/Speed Slider\" 0.25");
			// The lines cross where the chart (100 square, fuel use 0 to 1) plots the fuel use at a quarter of the maximum speed.
			var chart = GameObject.Find("Fuel Chart").transform;
			// Takes the line's rect centre to world space and back into the chart's space, so
			// offsets of the parents in between cancel out.
			Vector3 Centre(string line) { var r = (RectTransform)chart.Find("Crosshair/" + line); return chart.InverseTransformPoint(r.TransformPoint(r.rect.center)); }
			Assert.Equal(-25, Centre("Vertical").x, 2);
			Assert.Equal(-50 + 100 * Logic.PlayerShipWarpCoil.powerDrainAtSpeedMod().Evaluate(0.25f), Centre("Horizontal").y, 2);
			Assert.Contains("image Canvas/Helm/Fuel Chart/Crosshair/Horizontal", Screen);
			// Screen (0, 0) is the bottom-left corner, off the slider, so the crosshair is hidden
			// again.
			Run("mouse 0 0");
			Assert.DoesNotContain("Crosshair", Screen);
		}

		[Fact]
		public void AnEncounterIsAFightInTheEncounterSceneAndTheGalaxyComesBack() {
			StartGalaxy();
			// Fetched before engaging: the token goes inactive during the fight, and
			// GameObject.Find no longer finds inactive objects.
			var pirates = Token("Pirate Raiders");
			// (-250, -50) is the screen point (460, 440), where the pirate fleet sits.
			ClickMap(-250, -50);
			Run("click /Canvas/Calendar/x10000", "wait 2");
			Assert.Contains("Encounter/Fleets/Race(Clone)/Text: <b>PIRATES:</b>", Screen);
			Assert.Contains("Encounter/Fleets/Ship(Clone)/Text: Raider Leader", Screen);
			Run("click /Canvas/Encounter/Engage", "wait 0.5");
			Assert.Equal("encounter", SceneManager.GetActiveScene().name);
			Assert.False(pirates.gameObject.activeInHierarchy);
			var foes = Object.FindObjectsOfType<SpaceShip>().Where(s => s.name == "Pirate fighter(Clone)").ToList();
			Assert.Equal(2, foes.Count);
			// Both fighters are spawned about 3000 from the encounter's origin.
			Assert.All(foes, f => Assert.InRange(f.transform.position.magnitude, 2990, 3010));
			Assert.Contains("HUD Bottom Left/Vehicle Image(Clone)/Image/Shield Bar Front fill 1", Screen);
			Assert.Contains("HUD Bottom Left/Vehicle Image(Clone)/Image/Armor Back fill 1", Screen);
			Run("wait 1"); // the pirates go for the player
			Assert.All(foes, f => Assert.Equal("PlayerShip", f.GetComponent<Targeting>().Target.RadarTarget.name));

			foes.ForEach(f => f.Damage.dealDamageStraightToHp(1000)); // shot down
			Run("wait 3");
			Assert.Equal("galaxy", SceneManager.GetActiveScene().name);
			Assert.True(pirates.IsDestroyed);
			Assert.False(pirates.gameObject.activeSelf);
			Assert.All(pirates.ContainedShips, s => Assert.True(s.IsDestroyed));
			Assert.DoesNotContain("Encounter/Engage", Screen);
			Assert.DoesNotContain("image Canvas/HUD", Screen);
			// Assert.All passes on an empty list, so the test fails only on an exception whose
			// stack does not pass through NavCamera.OnPostRender.
			Assert.All(EngineHost.Exceptions, e => Assert.Contains("NavCamera.OnPostRender", e.StackTrace));
		}

		[Fact]
		public void FleetsThatGetAwaySurviveUpdatedAndCanBeMetAgain() {
			Start("galaxy");
			var pirates = Token("Pirate Raiders");
			ClickMap(-250, -50);
			Run("click /Canvas/Calendar/x10000", "wait 2", "click /Canvas/Encounter/Engage", "wait 0.5");
			// Moving the player 9000 out along z leaves both fighters behind, ending the encounter
			// as an escape instead of a kill.
			GameObject.Find("PlayerShip").transform.position = new Vector3(0, 0, 9000); // far from both
			Run("wait 3");
			Assert.Equal("galaxy", SceneManager.GetActiveScene().name);
			Assert.False(pirates.IsDestroyed);
			Assert.Equal(new[] { "Pirate fighter", "Pirate fighter" }, pirates.ContainedShips.Select(s => s.Name)); // the fighters' snapshots
			// The encounter scene stays loaded, with its player ship switched off rather than
			// destroyed.
			Assert.False(SceneManager.GetSceneByName("encounter").GetRootGameObjects().Single(r => r.name == "PlayerShip").activeSelf);
			// Still on the fleet, the player meets it again: the dialog shows the new snapshots, and the map takes clicks.
			Assert.Contains("Encounter/Fleets/Ship(Clone)/Text: Pirate fighter", Screen);
			Assert.DoesNotContain("Text: Raider", Screen);
			ClickMap(200, 100);
			// With the dialog open, a map click still sets exactly one waypoint.
			Assert.Single(Player.Waypoints);
			Run("click /Canvas/Encounter/Engage", "wait 0.5");
			// Engaging again spawns the two fighters from their stored snapshots.
			Assert.Equal(2, Object.FindObjectsOfType<SpaceShip>().Count(s => s.name == "Pirate fighter(Clone)"));
			Assert.All(EngineHost.Exceptions, e => Assert.Contains("NavCamera.OnPostRender", e.StackTrace));
		}

		[Fact]
		public void WaypointsAreAddedMovedDraggedAndDeletedByClicks() {
			Start("galaxy");
			// Get reads the private waypointRenderer field through reflection.
			var line = (LineRenderer)Logic.Get("waypointRenderer");
			ClickMap(204, 96); // within 8 of Alpha Centauri: snaps to it
			AssertAt(200, 100, Player.Waypoints.Single());
			ClickMap(50, 50); // a plain click moves the last waypoint
			AssertAt(50, 50, Player.Waypoints.Single());
			ClickMap(-150, 150, append: true);
			ClickMap(-60, 60, append: true);
			Assert.Equal(3, Player.Waypoints.Count);
			// The line holds one point for the player's position plus one per waypoint: 3
			// waypoints give 4 points, and 2 give 3.
			Assert.Equal(4, line.positionCount);
			// (20, -200) maps to screen y 540 - 400 = 140, which falls within the lowest 200
			// pixels.
			ClickMap(20, -200); // over the bottom bar (the lowest 200 pixels): ignored
			AssertAt(-60, 60, Player.Waypoints.Last());

			// The drag presses at screen (660, 840), world (-150, 150), and releases at (700,
			// 900), world (-130, 180). Submit is held on its axis between the two mouse moves.
			Run("mouse 660 840", "axis Submit 1", "wait 0.1", "mouse 700 900", "wait 0.1", "axis Submit 0", "wait 0.1");
			AssertAt(-130, 180, Player.Waypoints[1]);
			// The delete button sits at an offset of (-6, -8) from its waypoint at (-130, 180).
			ClickMap(-136, 172); // that waypoint's delete button
			Assert.Equal(2, Player.Waypoints.Count);
			AssertAt(50, 50, Player.Waypoints[0]);
			AssertAt(-60, 60, Player.Waypoints[1]);
			Assert.Equal(3, line.positionCount);

			// The warp button sits at an offset of (+6, -8) from the waypoint at (50, 50).
			ClickMap(56, 42); // the first waypoint's warp button
			Assert.Equal(10000, Logic.TimeScale);
			// Delete buttons are hidden while warping.
			Assert.False(Player.Waypoints[0].Find("Delete").gameObject.activeSelf);
			Run("wait 1.5");
			AssertAt(-60, 60, Player); // warp stops at the last waypoint
			Assert.Equal(1, Logic.TimeScale);
			Assert.Empty(Player.Waypoints);
			Assert.False(line.gameObject.activeSelf);
		}

		[Fact]
		public void TheCalendarAdvancesByTheTimeScaleItsButtonsSet() {
			Start("galaxy");
			Assert.Contains("Calendar/Date: 01 Mar 2250", Screen);
			Assert.Contains("Calendar/Scale: x1", Screen);
			Assert.Contains("image Canvas/Calendar/x1/Selected", Screen);
			// One second at x100000 is about 27.8 game hours, enough to move the date on to the
			// next day.
			Run("click /Canvas/Calendar/x100000", "wait 1");
			Assert.Equal(100000, Logic.TimeScale);
			Assert.Contains("Calendar/Date: 02 Mar 2250", Screen);
			Assert.Contains("Calendar/Scale: x100000", Screen);
			Assert.Contains("image Canvas/Calendar/x100000/Selected", Screen);
			Assert.DoesNotContain("image Canvas/Calendar/x1/Selected", Screen);
			var now = Logic.Now.ToDateTime;
			Run("click /Canvas/Calendar/x1000", "wait 1");
			Assert.Equal(now.AddSeconds(1020), Logic.Now.ToDateTime, TimeSpan.FromSeconds(1)); // the click's frame and 50 more, each 20 s
			ClickMap(100, 100); // any click on the map ends warp
			Assert.Equal(1, Logic.TimeScale);
			Assert.Contains("image Canvas/Calendar/x1/Selected", Screen);
			Assert.Throws<ArgumentOutOfRangeException>(() => new SerializedDateTime().ToDateTime);
		}

		[Fact]
		public void ZonesHoldThePointsInsideTheirOutline() {
			Start("galaxy");
			var core = GameObject.Find("Core Zone").GetComponent<ZonePolygon>();
			var interior = GameObject.Find("Interior Zone").GetComponent<ZonePolygon>();
			Assert.True(core.IsInside(new Vector2(-1050, 1450)));
			Assert.False(core.IsInside(new Vector2(-850, 1500)));
			Assert.True(interior.IsInside(new Vector2(-850, 1500)));
			Assert.False(interior.IsInside(new Vector2(0, 0)));
			// The core zone's centre is also the centre of Scanner Alpha's range, used by the
			// checks below.
			Assert.Equal(new Vector2(-1100, 1500), core.GeometricCenter);
			var intel = Antaran.Intel;
			Assert.Equal(0, intel.DistanceFromAntaranBorders(new Vector3(-600, 0, 1000)));
			// 100·√2 ≈ 141.42, checked to two decimals.
			Assert.Equal(Mathf.Sqrt(2) * 100, intel.DistanceFromAntaranBorders(new Vector3(-400, 0, 2200)), 2);
			// Scanner Alpha's range is drawn only where Scanner Beta's does not cover it.
			var arcs = GameObject.Find("Scanner Alpha").transform.Find("Range").GetComponentsInChildren<LineRenderer>();
			// Collects the vertices of every arc into one list.
			var points = arcs.SelectMany(a => { var p = new Vector3[a.positionCount]; a.GetPositions(p); return p; }).ToList();
			// At least two points, and fewer than a full circle, because part of the circle is cut
			// away.
			Assert.InRange(points.Count, 2, 359);
			// Every point lies on the 500 radius around Scanner Alpha's centre, to one decimal.
			Assert.All(points, p => Assert.Equal(500, Vector3.Distance(p, new Vector3(-1100, 0, 1500)), 1));
			// No drawn point lies within 300 of (-700, 0, 1200).
			Assert.All(points, p => Assert.True(Vector3.Distance(p, new Vector3(-700, 0, 1200)) >= 300));
		}

		[Fact]
		public void PatrolsAreScoredByTheScannerCoverTheyAddAndShipsByTheirDistance() {
			Start("galaxy");
			var state = Antaran;
			// At Scanner Alpha's centre a patrol adds nothing; 450 out it sees 50 past the 500 range; 600 out, 100.
			var project = new PatrolProject(new[] { new Vector3(-1100, 0, 1500), new Vector3(-1100, 0, 1950), new Vector3(-1100, 0, 2100) }.ToList());
			// Added with priority 0; UpdatePatrolProjects then scores it from the scanner cover it
			// adds.
			state.Projects.Add(project, 0);
			state.Intel.UpdatePatrolProjects();
			Assert.Equal(50, state.Projects.PriorityOf(project));
			// The count of six includes this new project.
			Assert.Equal(6, state.Projects.Count);

			var ship = Token("Pirate Raiders"); // at (-250, -50), 1850 from the first point
			// The score is 5000 minus the distance from the ship to the first route point, plus
			// the bonus given. A ship 1000 away with bonus 7 scores 5000 - 1000 + 7 = 4007.
			Assert.Equal(5000 - Vector3.Distance(ship.transform.position, project.Points[0]) + 7, project.ScoreFor(ship, 7), 2);
			ship.AiProject = project;
			// Once the ship holds this project, the distance term is multiplied by 1.2: (5000 -
			// 1000) × 1.2 + 7 = 4807 in the same example.
			Assert.Equal((5000 - Vector3.Distance(ship.transform.position, project.Points[0])) * 1.2f + 7, project.ScoreFor(ship, 7), 2);
			// Setting AiProject also gives the ship a single waypoint.
			Assert.Equal(project.Points[0], ship.Waypoints.Single().position); // its nearest route point
			// A route with no points scores 0, whatever bonus is passed.
			Assert.Equal(0, new PatrolProject(new System.Collections.Generic.List<Vector3>()).ScoreFor(ship, 7));
		}
	}
}
