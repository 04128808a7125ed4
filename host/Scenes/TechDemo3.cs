// Tech demo 3, the starship battle: the scene "tech demo 3 intro" (TechDemo3IntroSceneLogic with its camera rig, and
// the canvas and GUI configuration its toast needs) and the scene "tech demo 3" (TechDemo3GameLogic with the player's
// light destroyer and the frigate flown on HARD, four escort fighters, the pirate destroyer 3000 u ahead with the
// scouts' hangar and its waves, the battle event recorder, the mission HUD).
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.ScenarioSpecific;
using LORVEVEX.Utility;
using SpaceGraphicsToolkit;
using UnityEngine;
using static Host.Build;

namespace Host {
	public static partial class Scenes {
		[Scene("tech demo 3 intro")]
		private static void TechDemo3Intro() {
			var rig = Go("Starship camera").Add<StarshipCameraControl>();
			rig.enabled = false;
			Go("Camera", rig.transform).Add<Camera>();
			var canvas = Ui("Canvas").Add<Canvas>();
			Go("GUI Configuration").Add<GuiConfiguration>(new { toastMessagePrefab = Prefabs.Toast });
			Go("Intro Logic").Add<TechDemo3IntroSceneLogic>(new { starshipCameraControl = rig, canvas });
			TechDemo3IntroCutscene(rig);
		}

		[Scene("tech demo 3")]
		private static void TechDemo3() {
			var rig = Mission();

			var player = Prefabs.PlaceShip(Prefabs.LightDestroyer, "Light destroyer", Race.PLAYER, Vector3.zero);
			var playerHard = Prefabs.PlaceShip(Prefabs.Frigate, "Frigate", Race.PLAYER, Vector3.zero);
			var destroyerAt = new Vector3(400, 100, 3000);
			var destroyer = Prefabs.PlaceShip(Prefabs.PirateDestroyer, "Pirate destroyer", Race.PIRATES, destroyerAt);
			destroyer.transform.rotation = Quaternion.LookRotation(-destroyerAt);
			// The scouts leave from a hangar under the destroyer's keel.
			var hangar = Go("Scout hangar", destroyer.transform, new Vector3(0, -12, 0));
			var spawner = hangar.Add<TechDemo3SpawnScouts>(new {
				spawnCenter = destroyer.transform, spawnMinRadius = 5f, spawnMaxRadius = 10f, isActive = true, attackWaves = new[] {
					Wave(5, Spawn(Prefabs.Scout, 4, 0.4f), WaitForKills()),
					Wave(20, Spawn(Prefabs.Scout, 4, 0.5f), WaitForKills()),
				},
			});
			var escorts = new Transform[4];
			for (int i = 0; i < escorts.Length; i++) {
				var escort = Prefabs.PlaceShip(Prefabs.Escort, "Escort " + (i + 1), Race.PLAYER, new Vector3((i % 2 * 2 - 1) * 60, 0, (i / 2) * 40 - 20));
				escort.GetComponent<TechDemo3PlayerShipAI>().Set(new { pirateDestroyer = destroyer.transform, pirateBaseSpawner = spawner });
				escorts[i] = escort.transform;
			}
			Go("Game Logic").Add<TechDemo3GameLogic>(new {
				playerShip = player, playerShipHard = playerHard, pirateDestroyer = destroyer, pirateFighterSpawner = spawner,
				battleEventRecorder = Go("Battle Event Recorder").Add<BattleEventRecorder>(), alliedFighters = escorts,
			});
			GunLaserPointer();
		}
	}
}
