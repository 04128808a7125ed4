// The command demo: the scene "command demo". Three explorers (Copernicus, Faraday, Newton: CommandDemoExplorerShipAI
// with their visits and their message holders; the lines' sources are the explorers' names, matched against their
// objects' names) survey the places of a star system: planets they orbit, stars, asteroid fields and a relay they stop
// short of. The player's starship and two fighters take orders from the map; pirates lie in ambush at Relay 2.
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.DamageRelated;
using LORVEVEX.OuterSpace;
using LORVEVEX.ScenarioSpecific;
using LORVEVEX.ScenarioSpecific.CommandDemo;
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Comms;
using LORVEVEX.Utility;
using SpaceGraphicsToolkit;
using UnityEngine;
using static Host.Build;
using Id = LORVEVEX.ScenarioSpecific.CommandDemo.CommandDemoExplorerCommsMessageId;
using Type = LORVEVEX.ScenarioSpecific.CommandDemo.ConverationType;

namespace Host {
	public static partial class Prefabs {
		/// <summary>The explorer of the command demo: the explorer hull with CommandDemoExplorerShipAI for its StarshipAI.</summary>
		public static GameObject CommandDemoExplorer => Get("Command demo explorer", root => {
			// BuildShip fits the explorer hull with the standard ship components, among them a
			// StarshipAI. DestroyImmediate removes that component at once, not at the end of the
			// frame as Destroy would, so it is already gone when CommandDemoExplorerShipAI is
			// added in its place.
			BuildShip(root, ExplorerHull);
			Object.DestroyImmediate(root.GetComponent<StarshipAI>());
			root.Add<CommandDemoExplorerShipAI>();
			// The prefab sets nothing on the holder. Explorer assigns its messages separately for
			// each ship it places.
			root.Add<CommandDemoExplorerCommsMessageHolder>();
		});

		/// <summary>A star: a place stopped short of (not orbited), burning what comes within its trigger sphere.</summary>
		public static GameObject PlaceStar(string name, Vector3 position, float burnRadius, float damage) {
			// Every size handed to the star comes from burnRadius. Star A (3000) passes 600 here
			// and 6000 and 4500 to Influence; Star B (2000) passes 400, 4000 and 3000.
			var star = Place(name, position, 1e7f, 1, 1, true, burnRadius / 5);
			Influence(star, burnRadius * 2, false, burnRadius * 1.5f);
			// The burning sphere's radius is burnRadius itself, in the star's local space. Being a
			// trigger, it raises trigger events as ships enter instead of stopping them
			// physically.
			star.Add<SphereCollider>(new { radius = burnRadius, isTrigger = true });
			// Only the base damage is given. Both stars in this scene pass 40, so they differ in
			// the reach of their trigger, not in this figure.
			star.Add<DistanceBasedDamageSpawner>(new { baseDamage = damage });
			return star;
		}
	}

	public static partial class Scenes {
		/// <summary>
		/// The name in the attribute is the one the command line selects this scene by.
		/// </summary>
		[Scene("command demo")]
		private static void CommandDemo() {
			var rig = Mission();
			Go("Comms Network").Add<CommsNetwork>();
			Go("Scene Logic").Add<NullGameLogic>();

			// The player flies the light destroyer, whose StarshipAI the prefab already switches
			// off. It is kept off the map screen's orders; the wings and explorers are left as
			// their prefabs made them.
			var player = Prefabs.PlaceShip(Prefabs.LightDestroyer, "PlayerShip", Race.PLAYER, Vector3.zero);
			player.GetComponent<ShipAI>().CanTakeOrdersFromMapScreen = false;
			// The player, both wings and each explorer in Explorer get this same orbit helper
			// prefab on their Steering; the raiders at Relay 2 get none.
			player.GetComponent<Steering>().Set("orbitHelperPrefab", Prefabs.OrbitHelper);
			player.Add<PlayerShip>();
			for (int i = 0; i < 2; i++) {
				// i = 0 and 1 give x = -30 and 30, so Wing 1 and Wing 2 sit 60 apart, 80 units
				// along -z from the player's start at the origin.
				var wing = Prefabs.PlaceShip(Prefabs.Fighter, "Wing " + (i + 1), Race.PLAYER, new Vector3(i * 60 - 30, 0, -80));
				// Set returns the component, which is what lets SetHostileRaces chain onto it.
				wing.GetComponent<ShipAI>().Set(new { aggressiveness01 = 0.7f, pilotSkill01 = 0.6f }).SetHostileRaces(Race.PIRATES);
				wing.GetComponent<Steering>().Set("orbitHelperPrefab", Prefabs.OrbitHelper);
			}

			// Every planet shares the same size figures and differs only by its position on the y
			// = 0 plane. Both helpers hand back the SphereOfInfluence because that is what a Visit
			// targets, and each asteroid field is also given the player's transform.
			SphereOfInfluence Planet(string name, float x, float z) =>
				Prefabs.PlacePlanet(name, new Vector3(x, 0, z), 800, 2e5f, 6000).GetComponent<SphereOfInfluence>();
			SphereOfInfluence Field(string name, float x, float z) =>
				Prefabs.PlaceAsteroidField(name, new Vector3(x, 0, z), 1500, 12, player.transform).GetComponent<SphereOfInfluence>();
			var planet1 = Planet("Planet I", 20000, 35000);
			var planet2 = Planet("Planet II", 0, 25000);
			var planet3 = Planet("Planet III", -5000, -40000);
			var planet4a = Planet("Planet IVa", 40000, -10000);
			// Planet IVb is placed as a moon of IVa's object and is never a visit target, so no
			// explorer stops at it.
			Moon("Planet IVb", planet4a.gameObject, 3000, 200);
			var planet5 = Planet("Planet V", -25000, -20000);
			var asteroid1 = Field("Asteroid 1", 20000, -25000);
			var asteroid2 = Field("Asteroid 2", 35000, 15000);
			var asteroid3 = Field("Asteroid 3", 15000, -55000);
			// Star A burns out to 3000 and Star B to 2000. Faraday's two visits go to these stars.
			var starA = Prefabs.PlaceStar("Star A", new Vector3(-30000, 0, 30000), 3000, 40).GetComponent<SphereOfInfluence>();
			var starB = Prefabs.PlaceStar("Star B", new Vector3(-45000, 0, 0), 2000, 40).GetComponent<SphereOfInfluence>();
			// The relay is set up like a star, through Place and Influence with the same false
			// flag, but it gets no burning trigger or damage spawner.
			var relay2 = Prefabs.Place("Relay 2", new Vector3(-30000, 0, -45000), 1e5f, 1, 1, true, 30);
			Prefabs.Influence(relay2, 2000, false, 1000);
			for (int i = 0; i < 3; i++) {
				// i * 80 - 80 gives x offsets of -80, 0 and 80. All three raiders wait 7500 units
				// along -z from the relay, at z = -52500.
				var pirate = Prefabs.PlaceShip(Prefabs.Fighter, "Raider " + (i + 1), Race.PIRATES, relay2.transform.position + new Vector3(i * 80 - 80, 0, -7500));
				// They are hostile to Race.PLAYER, the race that the player's ship, both wings and
				// every explorer are placed with.
				pirate.GetComponent<ShipAI>().Set(new { aggressiveness01 = 0.8f, pilotSkill01 = 0.5f }).SetHostileRaces(Race.PLAYER);
			}

			// Visit packs one stop: the line sent before it, the stay in seconds, the line after
			// it (Id.NO_MESSAGE for none), and lines at given times in the stay, such as 0 and 15
			// for Copernicus's 30-second stay at Planet II. Each visit message passes through
			// object before Set and is cast back afterwards, so whatever Set fills in returns as
			// the typed value.
			CommandDemoExplorerVisit Visit(SphereOfInfluence target, Id before, int seconds, Id after, params (int time, Id id)[] during) =>
				new CommandDemoExplorerVisit().Set(new {
					target, messageBeforeVisit = before, visitDurationSeconds = seconds, messageAfterVisit = after,
					messagesDuringVisit = during.Select(m => (CommandDemoExplorerVisitMessage)((object)new CommandDemoExplorerVisitMessage()).Set(new { m.time, messageId = m.id })).ToArray(),
				});
			// The arguments are, in order: the start position, the arrive delay, the visits in the
			// order they are flown, the ids for arrival, attack, heavy damage, retreat and
			// departure, and then the lines. Every id used in a visit or an event has its own Say
			// below. Speakers are explorer names, matched against the ships' names, so renaming a
			// ship means renaming the speakers of its lines, including the lines where it answers
			// another explorer.
			Explorer("Copernicus", new Vector3(250, 20, 150), 5, new[] {
				Visit(planet2, Id.COPERNICUS_MOVING_TO_PLANET_II, 30, Id.NO_MESSAGE, (0, Id.COPERNICUS_SCANNING_PLANET_II), (15, Id.COPERNICUS_FOUND_ETHANOL_OCEAN)),
				Visit(planet1, Id.COPERNICUS_MOVING_TO_PLANET_I, 20, Id.NO_MESSAGE, (0, Id.COPERNICUS_SCANNING_PLANET_I)),
				Visit(asteroid2, Id.COPERNICUS_MOVING_TO_ASTEROID_2, 15, Id.COPERNICUS_ASTEROID_EMPTY),
				Visit(planet4a, Id.COPERNICUS_MOVING_TO_PLANET_IVA, 30, Id.NO_MESSAGE, (0, Id.COPERNICUS_SCANNING_PLANET_IVA), (15, Id.COPERNICUS_PLANETIVA_IS_FALLING_APART)),
				Visit(asteroid1, Id.COPERNICUS_MOVING_TO_ASTEROID_1, 15, Id.NO_MESSAGE),
			}, Id.COPERNICUS_ARRIVED, Id.COPERNICUS_UNDER_ATTACK, Id.COPERNICUS_HEAVY_DAMAGE, Id.COPERNICUS_RETREATING, Id.COPERNICUS_DEPARTING, new[] {
				Say(Id.COPERNICUS_ARRIVED, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Copernicus", "Copernicus here, out of warp. Starting our survey of the system.")),
				Say(Id.COPERNICUS_MOVING_TO_PLANET_II, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Copernicus", "Setting course for Planet II.")),
				Say(Id.COPERNICUS_SCANNING_PLANET_II, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Copernicus", "In orbit around Planet II. Scanning.")),
				Say(Id.COPERNICUS_FOUND_ETHANOL_OCEAN, Type.STOP_AT_FIRST_UNAVAILABLE_PARTICIPANT, ("Copernicus", "Planet II has an ocean. Of ethanol!"), ("Newton", "Save us a bottle, Copernicus.")),
				Say(Id.COPERNICUS_MOVING_TO_PLANET_I, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Copernicus", "On to Planet I.")),
				Say(Id.COPERNICUS_SCANNING_PLANET_I, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Copernicus", "Scanning Planet I: bare rock, nothing of note.")),
				Say(Id.COPERNICUS_MOVING_TO_ASTEROID_2, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Copernicus", "Heading for asteroid field 2.")),
				Say(Id.COPERNICUS_ASTEROID_EMPTY, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Copernicus", "Nothing in field 2 but rock.")),
				Say(Id.COPERNICUS_MOVING_TO_PLANET_IVA, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Copernicus", "Heading for Planet IVa.")),
				Say(Id.COPERNICUS_SCANNING_PLANET_IVA, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Copernicus", "Scanning Planet IVa.")),
				Say(Id.COPERNICUS_PLANETIVA_IS_FALLING_APART, Type.ALL_PARTICIPANTS_MUST_BE_AVAILABLE, ("Copernicus", "Planet IVa is breaking up!"), ("Faraday", "Tidal stress. Its moon will follow.")),
				Say(Id.COPERNICUS_MOVING_TO_ASTEROID_1, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Copernicus", "Last stop: asteroid field 1.")),
				Say(Id.COPERNICUS_DEPARTING, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Copernicus", "Survey complete. Copernicus heading home.")),
				Say(Id.COPERNICUS_UNDER_ATTACK, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Copernicus", "Copernicus under attack! Requesting assistance!")),
				Say(Id.COPERNICUS_HEAVY_DAMAGE, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Copernicus", "We're taking heavy damage!")),
				Say(Id.COPERNICUS_RETREATING, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Copernicus", "Hull breached. Copernicus is pulling out!")),
			});
			// Faraday starts at y = -20, opposite Copernicus on x, with an arrive delay of 12
			// against Copernicus's 5. Its analysis line comes 5 seconds into its 40-second stay at
			// Star A.
			Explorer("Faraday", new Vector3(-250, -20, 150), 12, new[] {
				Visit(starA, Id.FARADAY_MOVING_TO_STAR_A, 40, Id.NO_MESSAGE, (5, Id.FARADAY_BEGIN_STELLAR_ANALYSIS)),
				Visit(starB, Id.FARADAY_MOVING_TO_STAR_B, 30, Id.NO_MESSAGE),
			}, Id.FARADAY_ARRIVED, Id.FARADAY_UNDER_ATTACK, Id.FARADAY_HEAVY_DAMAGE, Id.FARADAY_RETREATING, Id.FARADAY_DEPARTING, new[] {
				Say(Id.FARADAY_ARRIVED, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Faraday", "Faraday on station."), ("Newton", "Welcome, Faraday. Newton is on its way too.")),
				Say(Id.FARADAY_MOVING_TO_STAR_A, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Faraday", "Setting course for Star A.")),
				Say(Id.FARADAY_BEGIN_STELLAR_ANALYSIS, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Faraday", "Beginning stellar analysis. Keep clear of the corona.")),
				Say(Id.FARADAY_MOVING_TO_STAR_B, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Faraday", "Star A logged. Moving to Star B.")),
				Say(Id.FARADAY_DEPARTING, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Faraday", "Stellar survey done. Faraday heading home.")),
				Say(Id.FARADAY_UNDER_ATTACK, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Faraday", "Faraday under attack!")),
				Say(Id.FARADAY_HEAVY_DAMAGE, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Faraday", "Heavy damage on Faraday!")),
				Say(Id.FARADAY_RETREATING, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Faraday", "Faraday retreating!")),
			});
			// Newton has the longest delay, 20. Relay 2 is the only target fetched here with
			// GetComponent, because Place returns the object rather than its SphereOfInfluence.
			// The 60-second stay there opens with the ambush line, next to the raiders placed
			// above.
			Explorer("Newton", new Vector3(0, 0, -300), 20, new[] {
				Visit(planet5, Id.NEWTON_MOVING_TO_PLANET_V, 30, Id.NO_MESSAGE, (0, Id.NEWTON_SCANNING_PLANET_V), (15, Id.NEWTON_DISCOVERED_CRYO_VOLCANOES)),
				Visit(planet3, Id.NEWTON_MOVING_TO_PLANET_III, 40, Id.NO_MESSAGE, (0, Id.NEWTON_SCANNING_PLANET_III), (15, Id.NEWTON_FOUND_ABANDONED_MINE), (30, Id.NEWTON_ABANDONED_MINE_FOLLOWUP)),
				Visit(relay2.GetComponent<SphereOfInfluence>(), Id.NEWTON_MOVING_TO_RELAY_2, 60, Id.NO_MESSAGE, (0, Id.NEWTON_AMBUSHED_AT_RELAY_2)),
				Visit(asteroid3, Id.NEWTON_MOVING_TO_ASTEROID_3, 15, Id.NEWTON_ASTEROID_EMPTY),
			}, Id.NEWTON_ARRIVED, Id.NEWTON_UNDER_ATTACK, Id.NEWTON_HEAVY_DAMAGE, Id.NEWTON_RETREATING, Id.NEWTON_DEPARTING, new[] {
				Say(Id.NEWTON_ARRIVED, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Newton", "Newton reporting in."), ("Copernicus", "Good to have you, Newton.")),
				Say(Id.NEWTON_MOVING_TO_PLANET_V, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Newton", "Setting course for Planet V.")),
				Say(Id.NEWTON_SCANNING_PLANET_V, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Newton", "In orbit around Planet V. Scanning.")),
				Say(Id.NEWTON_DISCOVERED_CRYO_VOLCANOES, Type.STOP_AT_FIRST_UNAVAILABLE_PARTICIPANT, ("Newton", "Cryovolcanoes on Planet V!"), ("Faraday", "Ice from the inside out. Lovely.")),
				Say(Id.NEWTON_MOVING_TO_PLANET_III, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Newton", "On to Planet III.")),
				Say(Id.NEWTON_SCANNING_PLANET_III, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Newton", "Scanning Planet III.")),
				Say(Id.NEWTON_FOUND_ABANDONED_MINE, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Newton", "There's an abandoned mine down there.")),
				Say(Id.NEWTON_ABANDONED_MINE_FOLLOWUP, Type.ALL_PARTICIPANTS_MUST_BE_AVAILABLE, ("Copernicus", "Whose mine?"), ("Newton", "No markings. Someone left in a hurry.")),
				Say(Id.NEWTON_MOVING_TO_RELAY_2, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Newton", "Relay 2 stopped answering. Going to take a look.")),
				Say(Id.NEWTON_AMBUSHED_AT_RELAY_2, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Newton", "The relay is dead, and there are ships closing in. It's an ambush!")),
				Say(Id.NEWTON_MOVING_TO_ASTEROID_3, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Newton", "Heading for asteroid field 3.")),
				Say(Id.NEWTON_ASTEROID_EMPTY, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Newton", "Field 3 is empty. Just ice and iron.")),
				Say(Id.NEWTON_DEPARTING, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Newton", "All done here. Newton heading home.")),
				Say(Id.NEWTON_UNDER_ATTACK, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Newton", "Newton under attack! Requesting assistance!")),
				Say(Id.NEWTON_HEAVY_DAMAGE, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Newton", "We're taking heavy damage!")),
				Say(Id.NEWTON_RETREATING, Type.FILTER_OUT_UNAVAILABLE_PARTICIPANTS, ("Newton", "Too much damage. Newton is retreating!")),
			});
			// GunLaserPointer is called after every ship is placed; the encounter scene likewise
			// calls it after its player ship.
			GunLaserPointer();
		}

		/// <summary>An explorer with its visits, the ids of its lines for each event, and its message holder.</summary>
		private static void Explorer(string name, Vector3 position, int arriveDelay, CommandDemoExplorerVisit[] visits, Id arrived, Id underAttack,
				Id heavyDamage, Id retreated, Id departing, CommandDemoExplorerCommsMessage[] messages) {
			// Each explorer is a fresh instance of the command-demo prefab carrying the explorer's
			// name, which is the name its lines' speakers must match.
			var ship = Prefabs.PlaceShip(Prefabs.CommandDemoExplorer, name, Race.PLAYER, position);
			ship.GetComponent<Steering>().Set("orbitHelperPrefab", Prefabs.OrbitHelper);
			// The AI gets the visits array in the order given, the five event ids and the arrive
			// delay. C# names the anonymous member arriveDelay after the parameter.
			ship.GetComponent<CommandDemoExplorerShipAI>().Set(new {
				visitsToPerform = visits, arrivedMessage = arrived, underAttackMessage = underAttack, takenHeavyDamageMessage = heavyDamage,
				retreatedMessage = retreated, departingMessage = departing, arriveDelay,
			});
			// The Say array becomes the holder's list, replacing whatever list the holder had
			// before.
			ship.GetComponent<CommandDemoExplorerCommsMessageHolder>().messages = messages.ToList();
		}

		/// <summary>A conversation: its lines by speaker (an explorer's name), each with a portrait and a short voice clip.</summary>
		private static CommandDemoExplorerCommsMessage Say(Id id, Type type, params (string who, string text)[] lines) =>
			new CommandDemoExplorerCommsMessage {
				id = id, converationType = type,
				messages = lines.Select(l => new CommsMessage(l.text, l.who, Sprite(l.who), Asset<AudioClip>(l.who + ": " + l.text).Set("clipLength", 4f))).ToList(),
			};
	}
}
