// Tech demo 2, exploration: the scene "tech demo 2". TechDemo2GameLogic with its crew messages, the station the player
// starts at, the places to find (the asteroid field and its anomalous asteroid, the nebula with its escape pod, the
// weird sphere, the planet and the roadster near it, the pirate base behind the planet with the ending's orbiting
// camera), an allied scout on the comms network, the player's explorer (a starship: the warp keys are starship keys)
// with its orbit helper, gravity, anomaly markers and the enemy waves it meets away from the station, the camera rig
// (its "Starship camera" is the camera the ending fades out) and the mission HUD with its aim dots.
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.OuterSpace;
using LORVEVEX.ScenarioSpecific;
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Comms;
using LORVEVEX.Utility;
using SpaceGraphicsToolkit;
using UnityEngine;
using static Host.Build;

namespace Host {
	public static partial class Scenes {
		[Scene("tech demo 2")]
		private static void TechDemo2() {
			var managers = Go("Entity Managers").Add<EntityManagers>();
			var rig = Go("Camera Rig").Add<StarshipCameraControl>(new { defaultCameraTargetOffset = new Vector3(0, 5, -25) });
			Go("Starship camera", rig.transform).Add<Camera>().gameObject.Add<AudioListener>();
			CameraEffects(rig);
			managers.Set(new { starshipCameraControl = rig, starfield = Go("Starfield").Add<SgtStarfield>() });
			var canvas = Prefabs.MissionHud();
			Go("Comms Network").Add<CommsNetwork>();

			var station = Object.Instantiate(Prefabs.Station, Vector3.zero, Quaternion.identity);
			station.name = "Space station";
			Prefabs.Influence(station, 2500);

			var player = Prefabs.PlaceShip(Prefabs.Explorer, "PlayerShip", Race.PLAYER, new Vector3(400, 0, -200));
			player.GetComponent<StarshipAI>().enabled = false;
			player.GetComponent<Steering>().Set("orbitHelperPrefab", Prefabs.OrbitHelper);
			player.Add<PlayerShip>();
			player.Add<CreditsHolder>(new { credits = 500 });
			player.Add<LongRangeSensor>();
			player.Add<GravityDrain>();
			player.Add<TechDemo2SpawnEnemies>(new {
				enemyPrefab = Prefabs.PirateScout, minWaveSize = 1, maxWaveSize = 3, minSpawnRadius = 800f, maxSpawnRadius = 1500f,
				minDelayBetweenWavesSeconds = 60f, maxDelayBetweenWavesSeconds = 180f,
			});

			var ally = Prefabs.PlaceShip(Prefabs.Fighter, "Allied scout", Race.PLAYER, new Vector3(2000, 0, -6000));
			ally.GetComponent<ShipAI>().SetHostileRaces(Race.PIRATES);

			var planet = Prefabs.PlacePlanet("Planet", new Vector3(0, 0, 15000), 1000, 1e5f, 8000);
			var roadster = Prefabs.Place("Roadster", planet.transform.position + new Vector3(1800, 300, 0), 50, 30, 60, false, 5);
			var pirateBase = Prefabs.Place("Pirate base", new Vector3(0, 0, 22000), 2000, 30, 80, false, 200);
			var field = Prefabs.PlaceAsteroidField("Asteroid field", new Vector3(-12000, 0, 4000), 2500, 40, player.transform);
			var anomaly = Prefabs.Place("Anomalous asteroid", field.transform.position + new Vector3(600, 200, -900), 10, 50, 90, false, 40);
			var nebula = Prefabs.PlaceNebula("Nebula", new Vector3(12000, 0, 8000), 3000);
			var pod = Prefabs.Place("Escape pod", nebula.transform.position + new Vector3(400, 0, 300), 1, 20, 27, false, 4);
			var nebulaRock = Prefabs.Place("Nebula asteroid", nebula.transform.position + new Vector3(-800, 300, 0), 100, 40, 70, false, 60);
			var sphere = Prefabs.Place("Weird sphere", new Vector3(6000, -1500, -10000), 1e4f, 30, 60);
			sphere.Add<SphereCollider>(new { radius = 100f });
			TechDemo2Helpers(player, nebula, planet, anomaly);
			GunLaserPointer();

			var logic = Go("Game Logic");
			logic.Add<TechDemo2GameLogic>(new {
				canvas, asteroidField = field, playerShip = player, spaceStation = station, anomalousAsteroid = anomaly,
				commsMessageHolder = logic.Add<TechDemo2CommsMessageHolder>(new { messages = CrewMessages() }),
				nebula, nebulaAsteroid = nebulaRock, nebulaEscapePod = pod, weirdSphere = sphere, roadster, planet, pirateBase,
				orbitingCamera = Prefabs.PlaceOrbitingCamera(pirateBase.transform, 600, 150), endingScoutsPrefab = Prefabs.EndingScouts,
			});
		}

		/// <summary>The crew's lines for each event of the story, each a short voice clip.</summary>
		private static List<Td2CommsMessage> CrewMessages() {
			Sprite Portrait(string who) => Sprite(who);
			CommsMessage Line(string who, string text) =>
				new CommsMessage(text, who, Portrait(who), Asset<AudioClip>(who + ": " + text).Set("clipLength", 4f));
			Td2CommsMessage Say(TD2MessageId id, params CommsMessage[] lines) => new Td2CommsMessage { id = id, messages = lines.ToList() };
			const string science = "Science officer", pilot = "Pilot", station = "Station control";
			return new List<Td2CommsMessage> {
				Say(TD2MessageId.ENTER_ASTEROID_FIELD, Line(science, "We're inside the asteroid field. Keep your distance from the big rocks.")),
				Say(TD2MessageId.ASTEROID_FIELD_ANALYSIS, Line(science, "Analysis complete: mostly iron and nickel, nothing the pirates would want.")),
				Say(TD2MessageId.ANOMALOUS_ASTEROID_SPOTTED, Line(science, "One of these rocks gives an odd reading. Get closer so we can take a look.")),
				Say(TD2MessageId.ANOMALOUS_ASTEROID_INVESTIGATED, Line(science, "That's no asteroid: it's a crashed scout, years old."), Line(pilot, "Logging it for the salvage crews.")),
				Say(TD2MessageId.NEBULA_VISITED, Line(pilot, "Entering the nebula. Sensors are half blind in here, and the warp drive won't engage.")),
				Say(TD2MessageId.NEBULA_ANALYSIS, Line(science, "Nebula analysed: ionised gas, and a lot of it.")),
				Say(TD2MessageId.NEBULA_POD_DETECTED, Line(science, "There's a faint signal nearby, maybe an escape pod.")),
				Say(TD2MessageId.NEBULA_POD_RECOVERED, Line(pilot, "Pod recovered. There's someone alive in there!")),
				Say(TD2MessageId.NEBULA_MESSAGE_FROM_STATION, Line(station, "We heard you found a survivor. Bring the pod to the station.")),
				Say(TD2MessageId.NEBULA_POD_DELIVERED, Line(station, "Pod received, the survivor is in good hands. Thank you, pilot.")),
				Say(TD2MessageId.WEIRD_SPHERE_ANALYZED, Line(science, "This sphere is perfectly smooth, and it's humming. Nobody built this.")),
				Say(TD2MessageId.PLANET_VISITED, Line(pilot, "Approaching the planet. Mind its gravity.")),
				Say(TD2MessageId.PLANET_ANALYZED, Line(science, "Planet survey done: thin atmosphere, no life signs.")),
				Say(TD2MessageId.ROADSTER_ANALYZED, Line(pilot, "Is that... a car? With a dummy in a space suit at the wheel?")),
				Say(TD2MessageId.PIRATE_BASE_FOUND, Line(pilot, "There it is: the pirate base, hidden behind the planet. Station, we found them!")),
			};
		}
	}
}
