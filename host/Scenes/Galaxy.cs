// "galaxy": the galaxy map (GalaxyLogic, its camera, calendar, helm, stars, tokens, the Antaran patrols with their
// scanner stations and zones, the star details and encounter dialogs). "encounter": the fight a token meeting others
// leads to (EncounterGameLogic and the player's ship).
using System.Linq;
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.GalaxyView;
using LORVEVEX.ProjectAI;
using LORVEVEX.ScenarioSpecific;
using LORVEVEX.ShipSystems;
using LORVEVEX.UI;
using LORVEVEX.UI.Components;
using LORVEVEX.Utility;
using SpaceGraphicsToolkit;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.Build;

namespace Host {
	public static partial class Scenes {
		/// <summary>The galaxy camera looks straight down from this height: one screen pixel is half a map unit, and
		/// the screen's centre (960, 540) is the map's origin.</summary>
		public const float GalaxyCameraHeight = 467.654f;

		/// <summary>
		/// The scene builds the map camera, the logic, the stars, the fleets and the UI, and hands
		/// all of them to GalaxyLogic at the end.
		/// </summary>
		[Scene("galaxy")]
		private static void Galaxy() {
			// At GalaxyCameraHeight and pitched 90 degrees about x, the camera looks straight down
			// onto the y = 0 plane. Every token, star, station and zone is placed on that plane.
			var camera = Go("Galaxy Camera", null, new Vector3(0, GalaxyCameraHeight, 0));
			camera.transform.rotation = Quaternion.Euler(90, 0, 0);
			// A far plane of 10000 reaches well past the map plane, which lies about 468 units
			// below the camera.
			camera.Add<Camera>().farClipPlane = 10000;
			var galaxyCamera = camera.Add<GalaxyCamera>();

			// The logic object comes first because Token hands it to each token it makes.
			var logic = Go("Galaxy Logic").Add<GalaxyLogic>();
			// The player's token starts 30 units along -z from Sol, which sits at the origin.
			var player = Token<ShipToken>("Player Token", logic, new Vector3(0, 0, -30));

			// Each bool after the colour is one discovery, true where it has been made. Sol has
			// two made, Earth three made, and Mars one made and one not; Wolf 359 passes none and
			// so has no discoveries.
			Star("Sol", new Vector3(0, 0, 0),
				Body("Sol", "A yellow dwarf.", Prefabs.GalaxySun, Vector3.zero, 60, Color.yellow, true, true),
				Body("Earth", "Home.", Prefabs.GalaxyPlanet, new Vector3(1500, 0, 0), 6, Color.cyan, true, true, true),
				Body("Mars", "Red and dusty.", Prefabs.GalaxyPlanet, new Vector3(0, 0, 2300), 4, Color.red, true, false));
			Star("Alpha Centauri", new Vector3(200, 0, 100),
				Body("Alpha Centauri A", "The brighter of the pair.", Prefabs.GalaxySun, Vector3.zero, 70, Color.yellow, false),
				Body("Proxima b", "A tidally locked world.", Prefabs.GalaxyPlanet, new Vector3(0, 0, 900), 5, Color.gray, true, false, false, false),
				Body("Dust cloud", "Not listed.", Prefabs.GalaxyPlanet, new Vector3(2000, 0, 0), 1, Color.gray).Set("showOnList", false));
			Star("Barnard's Star", new Vector3(-150, 0, 150),
				Body("Barnard's Star", "A red dwarf.", Prefabs.GalaxySun, Vector3.zero, 30, Color.red, false, false));
			Star("Wolf 359", new Vector3(300, 0, -100),
				Body("Wolf 359", "A flare star.", Prefabs.GalaxySun, Vector3.zero, 20, Color.red));

			var pirates = Token<ShipToken>("Pirate Raiders", logic, new Vector3(-250, 0, -50));
			// Both ships use PIRATES as their race. Ship gives each of them the pirate fighter
			// prefab whatever its name, so an encounter with this fleet places two pirate
			// fighters.
			pirates.Set("containedShips", new[] { Ship("Raider", Race.PIRATES), Ship("Raider Leader", Race.PIRATES) });

			var antaran = Go("Antaran").Add<AntaranState>();
			PatrolRouteTester(antaran, new Vector3(-1100, 0, 1500));
			// Select's index names the patrols Antaran Patrol 1 and 2. Each gets speed 20, max
			// speed 80 and one Antaran Scout, which, like every Ship, becomes a pirate fighter in
			// an encounter.
			var patrols = new[] { new Vector3(-1100, 0, 1500), new Vector3(-800, 0, 1300) }.Select((p, i) => {
				var t = Token<NPCToken>("Antaran Patrol " + (i + 1), logic, p);
				t.Set(new { speed = 20f, maxSpeed = 80f, containedShips = new[] { Ship("Antaran Scout", Race.PIRATES) } });
				return t;
			}).ToList();
			// Scanner Alpha covers 500 around the core at (-1100, 1500). Scanner Beta covers 300
			// around a point +400 in x and -300 in z from the core. The three zones are nested
			// squares around that core, with half sizes 200, 400 and 600.
			antaran.Set(new {
				myShips = patrols,
				scannerStations = new[] { Station("Scanner Alpha", new Vector3(-1100, 0, 1500), 500), Station("Scanner Beta", new Vector3(-700, 0, 1200), 300) },
				coreZone = Zone("Core Zone", 200, camera),
				interiorZone = Zone("Interior Zone", 400, camera),
				frontierZone = Zone("Frontier Zone", 600, camera),
			});

			var line = Go("Waypoint Line").Add<LineRenderer>();
			// The waypoint line starts with no points; GalaxyLogic receives it as
			// waypointRenderer.
			line.positionCount = 0;

			// The template every waypoint is copied from, parked below the map.
			var marker = Go("Waypoint Marker", null, new Vector3(0, -1000, 0));
			// The marker's delete and warp buttons sit 6 units to either side of it on x and 8
			// along -z.
			marker.Add<WaypointMarker>(new {
				galaxyLogic = logic,
				handle = Go("Handle", marker.transform),
				deleteButton = MapButton("Delete", marker.transform, new Vector3(-6, 0, -8), galaxyCamera),
				warpButton = MapButton("Warp", marker.transform, new Vector3(6, 0, -8), galaxyCamera),
			});

			var canvas = Ui("Canvas");
			canvas.Add<Canvas>();

			var calendar = Ui("Calendar", canvas.transform);
			// Speed makes one calendar button whose Selected panel starts active only for "x1", so
			// that button shows as chosen at the start. The four buttons are x1, x1000, x10000 and
			// x100000.
			RadioButton Speed(string name) {
				var button = Button(name, calendar.transform).gameObject;
				var panel = Ui("Selected", button.transform, name == "x1");
				panel.Add<Image>();
				return button.Add<RadioButton>(new { panel });
			}
			calendar.Add<GalaxyCalendar>(new {
				galaxyLogic = logic,
				dateText = Text("Date", calendar.transform), timeText = Text("Time", calendar.transform), timeScaleText = Text("Scale", calendar.transform),
				normalTimeButton = Speed("x1"), fastTimeButton = Speed("x1000"), fasterTimeButton = Speed("x10000"), fastestTimeButton = Speed("x100000"),
			});

			var helm = Ui("Helm", canvas.transform);
			// Each label's text starts as its name followed by a colon, such as "Fuel use: ".
			LorvevexTextWhoseInitialValueIsLabel Label(string name) => Text(name, helm.transform, name + ": ").gameObject.Add<LorvevexTextWhoseInitialValueIsLabel>();
			var speedSlider = Slider("Speed Slider", helm.transform, 0);
			var speedChart = Ui("Fuel Chart", helm.transform).Add<ChartAndGraph.GraphChart>();
			// The crosshair on the chart that follows the slider while it is hovered or dragged.
			var crosshair = Ui("Crosshair", speedChart.transform, false);
			// Both crosshair lines have their pivot at the lower-left corner (Vector2.zero), and
			// the crosshair they hang under starts inactive.
			RectTransform Line(string name) => Image(name, crosshair.transform).rectTransform.Set("pivot", Vector2.zero);
			var tracker = crosshair.Add<TrackerLineImproved>(new { chart = speedChart, areaHorizontal = Line("Horizontal"), areaVertical = Line("Vertical") });
			// One SliderWithOverlay joins the slider, the crosshair as its overlay, the chart, the
			// tracker and the logic.
			speedSlider.gameObject.Add<SliderWithOverlay>(new { overlay = crosshair.transform, chart = speedChart, tracker, galaxyLogic = logic });
			helm.Add<GalaxyHelm>(new {
				galaxyLogic = logic,
				speedText = Label("Speed"), fuelUseText = Label("Fuel use"), noiseText = Label("Noise"), rangeText = Label("Range"), fuelLeftText = Label("Fuel left"),
				speedSlider, speedChart,
			});

			var details = Ui("Star Details", canvas.transform);
			var rows = Ui("Bodies", details.transform);
			var row = Ui("Body", rows.transform);
			// The row is a template only: StarDetailsDialog receives it as rowTemplate.
			row.Add<StarDetailsPlanetRow>(new {
				image = Image("Icon", row.transform), nameText = Text("Name", row.transform), descriptionText = Text("Description", row.transform),
				scanStatusText = Text("Scanned", row.transform), scanButton = Button("Scan", row.transform),
			});
			details.Add<StarDetailsDialog>(new {
				rowTemplate = row, windowTitle = Text("Title", details.transform), scanAllButton = Button("Scan All", details.transform),
				closeButton = Button("Close", details.transform), scanAllStatus = Text("Scanned", details.transform),
			});

			// The encounter dialog starts hidden. Its Engage button is built with the logic and
			// the method name EnterEncounterScene.
			var encounter = Ui("Encounter", canvas.transform, false);
			var list = Ui("Fleets", encounter.transform);
			var header = Ui("Race", list.transform);
			// The race header row has only a text; the ship row below also gets an icon.
			header.Add<EncounterListRow>(new { descriptionText = Text("Text", header.transform) });
			var shipRow = Ui("Ship", list.transform);
			shipRow.Add<EncounterListRow>(new { image = Image("Icon", shipRow.transform), descriptionText = Text("Text", shipRow.transform) });
			encounter.Add<EncounterDialog>(new { listHeaderTemplate = header, listRowTemplate = shipRow, engageButton = Button("Engage", encounter.transform, logic, "EnterEncounterScene") });

			// The loading screen also starts hidden.
			var loading = Ui("Loading", canvas.transform, false);
			loading.Add<GalaxyLoadingScreen>(new { progressBarImage = Image("Progress", loading.transform) });

			// GalaxyLogic gets its start time and every piece built above in one Set, so this step
			// has to come after all of them.
			logic.Set(new {
				now = new SerializedDateTime { Year = 2250, Month = 3, Day = 1, Hour = 8 },
				galaxyCamera, playerToken = player, waypointRenderer = line, waypointMarkerTemplate = marker,
				loadingScreen = loading, starDetailsDialog = details, encounterDialog = encounter,
			});
		}

		/// <summary>The fight, loaded dormant next to the galaxy: only EncounterGameLogic (its Start hides the camera rig
		/// and the HUD) and the scene's EntityManagers are active; the rest waits for GalaxyLogic to enable the scene.
		/// The player's ship is a fighter whose warp coil also carries the galaxy figures the helm reads.</summary>
		[Scene("encounter")]
		private static void Encounter() {
			// The logic and the entity managers are made first. They are the two roots the closing
			// loop leaves active.
			var logic = Go("Encounter Logic").Add<EncounterGameLogic>();
			var managers = Go("Entity Managers").Add<EntityManagers>();
			var rig = CameraRig();
			// The entity managers get the camera rig and a new starfield; the logic gets the same
			// rig plus the mission HUD as its canvas.
			managers.Set(new { starshipCameraControl = rig, starfield = Go("Starfield").Add<SgtStarfield>() });
			var hud = Prefabs.MissionHud();
			logic.Set(new { starshipCameraControl = rig, canvas = hud });
			var player = Prefabs.PlaceShip(Prefabs.Fighter, "PlayerShip", Race.PLAYER, Vector3.zero);
			player.Add<PlayerShip>();
			// The player's fighter keeps its ShipAI off.
			player.GetComponent<ShipAI>().enabled = false;
			// The warp coil's galaxy figures, 80 and 20, match the Antaran patrols' maxSpeed and
			// speed on the map.
			player.GetComponentInChildren<BaseWarpcoilComponent>().Set(new { _galaxyMaxSpeed = 80f, _galaxyCruiseSpeed = 20f });
			GunLaserPointer();
			// Every other root of the "encounter" scene is switched off, so the rig, the HUD, the
			// starfield and the player wait inactive.
			foreach (var root in SceneManager.GetSceneByName("encounter").GetRootGameObjects().Where(r => r != logic.gameObject && r != managers.gameObject))
				root.SetActive(false);
		}

		/// <summary>
		/// Tokens start with no rotation target. The constraint lets the same helper make both
		/// ShipToken and NPCToken.
		/// </summary>
		private static T Token<T>(string name, GalaxyLogic logic, Vector3 position) where T : ShipToken =>
			Go(name, null, position).Add<T>(new { galaxyLogic = logic, rotationTarget = Optional<Vector3>.Empty });

		/// <summary>A ship of a fleet on the map; an encounter places it as a pirate fighter, hostile to the player.</summary>
		private static ShipData Ship(string name, Race race) =>
			new ShipData().Set(new { name, race, mapIcon = Sprite(name), prefab = Prefabs.PirateFighter });

		/// <summary>
		/// The star's name serves as both its object's name and its starName.
		/// </summary>
		private static void Star(string name, Vector3 position, params GalaxyStarBody[] bodies) =>
			Go(name, null, position).Add<GalaxyStar>(new { starName = name, bodies });

		/// <summary>A body of a star system; each flag is one discovery on it, true where it has been made.</summary>
		private static GalaxyStarBody Body(string name, string description, GameObject prefab, Vector3 position, float scale, Color color, params bool[] discoveries) =>
			new GalaxyStarBody().Set(new {
				name, description, prefab, position, scale = Vector3.one * scale, imageColor = color,
				discoveries = discoveries.Select((made, i) => new Discovery().Set(new { title = $"{name} survey {i + 1}", achieved = made, durationInDays = 3f })).ToArray(),
			});

		/// <summary>
		/// The button is a text mesh scaled 8 by 4 on the map plane, with a y scale of 1, and it is
		/// given the galaxy camera passed in.
		/// </summary>
		private static GalaxyViewButton MapButton(string name, Transform parent, Vector3 position, GalaxyCamera camera) {
			var go = Go(name, parent, position);
			go.transform.localScale = new Vector3(8, 1, 4);
			go.Add<TextMesh>();
			go.Add<MeshRenderer>();
			return go.Add<GalaxyViewButton>(new { galaxyCamera = camera });
		}

		private static ScannerStation Station(string name, Vector3 position, float radius) {
			var go = Go(name, null, position);
			var station = go.Add<ScannerStation>(new { scannerRadius = radius });
			// The range display gets a child named Range as its renderer container, along with the
			// scanner range line prefab.
			go.Add<ScannerRangeDisplay>(new { rendererContainer = Go("Range", go.transform), lineRendererPrefab = Prefabs.ScannerRangeLine });
			return station;
		}

		/// <summary>A square zone of the given half size around the Antaran core at (-1100, 1500).</summary>
		private static ZonePolygon Zone(string name, float half, GameObject camera) {
			var go = Go(name);
			var line = go.Add<LineRenderer>();
			// The unit square's corners are multiplied by half and offset to the core. Half 200
			// gives (-1300, 1300), (-900, 1300), (-900, 1700) and (-1300, 1700).
			var points = new[] { new Vector3(-1, 0, -1), new Vector3(1, 0, -1), new Vector3(1, 0, 1), new Vector3(-1, 0, 1) };
			line.positionCount = points.Length;
			line.SetPositions(points.Select(p => new Vector3(-1100, 0, 1500) + p * half).ToArray());
			// ZonePolygon takes this same LineRenderer as its point source, so the drawn outline
			// and the zone share one set of positions.
			var zone = go.Add<ZonePolygon>(new { pointSource = line });
			go.Add<ZonePolygonHighlighter>(new { zonePolygon = zone, lineRenderer = line, galaxyCamera = camera });
			return zone;
		}
	}
}
