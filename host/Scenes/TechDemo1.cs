// Tech demo 1, station defence: the scene "tech demo 1" (TechDemo1GameLogic with its AttackWaveSpawner, the station
// with its vendor's custom actions wired to the logic, the inactive Herc and Interceptor, the waves, the bounties, the
// mission HUD) and the scene "td1 tutorial" that it loads additively (TechDemo1Tutorial with the hoop course, the
// target drone, its own canvas and controls overlay).
using LORVEVEX.Common;
using LORVEVEX.OuterSpace;
using LORVEVEX.ScenarioSpecific;
using LORVEVEX.ScenarioSpecific.Tutorial;
using LORVEVEX.ScenarioSpecific.WaveSpawning;
using LORVEVEX.Utility;
using SpaceGraphicsToolkit;
using UnityEngine;
using UnityEngine.Events;
using static Host.Build;

namespace Host {
	public static partial class Scenes {
		[Scene("tech demo 1")]
		private static void TechDemo1() {
			var rig = Mission();

			var station = Object.Instantiate(Prefabs.Station, Vector3.zero, Quaternion.identity);
			station.name = "Space station";
			GameObject PlayerShip(GameObject prefab) {
				var ship = Prefabs.PlaceShip(prefab, prefab.name, Race.PLAYER, Vector3.zero);
				ship.SetActive(false);
				return ship;
			}
			var logic = Go("Game Logic").Add<TechDemo1GameLogic>();
			logic.GetComponent<AttackWaveSpawner>().Set(new {
				spawnCenter = station.transform, spawnMinRadius = 50f, spawnMaxRadius = 100f, cleanUpWithdrawingShips = true, attackWaves = new[] {
					Wave(30, Spawn(Prefabs.PirateFighter, 3, 0.3f), WaitForKills()),
					Wave(60, Spawn(Prefabs.AlliedFighter, 2, 0.5f), Spawn(Prefabs.PirateFighter, 4, 0.4f), WaitForKills()),
					Wave(60, Spawn(Prefabs.PirateFighter, 4, 0.5f), Spawn(Prefabs.PirateRaider, 2, 0.6f, 10), WaitForKills()),
				},
			});
			TD1StationUpgradeTier Tier(int n, int cost) =>
				new TD1StationUpgradeTier().Set(new { container = station.transform.Find("Upgrade tier " + n), cost });
			TD1Bounty Bounty(GameObject prefab, int money) => new TD1Bounty().Set(new { target = prefab, moneyForDestroying = money });
			logic.Set(new {
				hercPlayerShip = PlayerShip(Prefabs.Herc), interceptorPlayerShip = PlayerShip(Prefabs.Interceptor), station,
				stationUpgradeTiers = new[] { Tier(1, 1000), Tier(2, 2000), Tier(3, 4000) }, gameOverCameraPrefab = Prefabs.GameOverCamera,
				starshipCameraControl = rig, battleEventRecorder = Go("Battle Event Recorder").Add<BattleEventRecorder>(),
				bounties = new[] { Bounty(Prefabs.PirateFighter, 200), Bounty(Prefabs.PirateRaider, 500) },
			});
			station.GetComponent<EquipmentVendor>().Set("customActions", new[] {
				VendorAction("Repair station", 500, logic, "RepairStation", "InitStationRepairAction"),
				VendorAction("Upgrade station", 0, logic, "UpgradeStation", "InitStationUpgradeAction", false),
				VendorAction("Start wave 1", 0, logic, "StartNextWave", "InitStartNextWaveAction"),
			});
			GunLaserPointer();
		}

		/// <summary>A vendor's action as the inspector wires it; most also re-run their init every frame the dialog
		/// is open (the repair's availability, the wave's countdown).</summary>
		private static CustomAction VendorAction(string label, int price, Object logic, string method, string init, bool update = true) {
			UnityEvent<CustomAction> Event(string name) {
				var e = new UnityEvent<CustomAction>();
				if (name != null) EngineHost.Wire(e, logic, name);
				return e;
			}
			return new CustomAction().Set(new { label, price, callback = Event(method), initCallback = Event(init), updateCallback = Event(update ? init : null) });
		}

		private static AttackWave Wave(float pitTime, params AttackWaveInstruction[] instructions) => new AttackWave().Set(new { pitTime, instructions });

		private static AttackWaveInstruction Spawn(GameObject prefab, int spawnCount, float pilotSkill01, float spawnDelay = 0) =>
			new AttackWaveInstruction().Set(new { type = AttackWaveInstructionType.SPAWN_OBJECT, prefab, spawnCount, pilotSkill01, spawnDelay });

		private static AttackWaveInstruction WaitForKills() =>
			new AttackWaveInstruction().Set(new { type = AttackWaveInstructionType.WAIT_FOR_ENEMIES_TO_DIE });

		[Scene("td1 tutorial")]
		private static void Td1Tutorial() {
			var canvas = Ui("Tutorial Canvas").Add<Canvas>();
			var overlay = Prefabs.BindingsOverlay(canvas.transform);

			// The course, 1500 u from the station: four hoops close together, then two far apart for the afterburner.
			var hoops = Go("Hoops", null, new Vector3(1500, 0, 0));
			var course = new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 150), new Vector3(40, 20, 300), new Vector3(0, 0, 450),
				new Vector3(0, 0, 900), new Vector3(0, 0, 1400) };
			var placed = new TutorialHoop[course.Length];
			for (int i = 0; i < course.Length; i++) {
				var hoop = Object.Instantiate(Prefabs.Hoop, hoops.transform);
				hoop.name = "Hoop " + (i + 1);
				hoop.transform.localPosition = course[i];
				placed[i] = hoop.GetComponent<TutorialHoop>().Set("isActive", i == 0);
			}
			Go("Tutorial Logic").Add<TechDemo1Tutorial>(new {
				canvas, controlsOverlay = overlay, hoopsContainer = hoops, stepOnItHoop = placed[3], finishHoop = placed[course.Length - 1],
				targetLeadSprite = Sprite("Target lead"), targetDronePrefab = Prefabs.TargetDrone, missileToLoad = Prefabs.ViperMissile,
			});
		}
	}
}
