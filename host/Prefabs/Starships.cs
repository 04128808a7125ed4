// The ships of tech demo 3: the player's light destroyer (and the frigate flown on HARD), the pirate destroyer that
// targets only the player (TechDemo3DestroyerAI), its scouts (the spawner's wave ship; TechDemo3ScoutTakeOffAI
// swaps their ShipAI for the scout AI), and the player's escort fighters (TechDemo3PlayerShipAI).
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.ScenarioSpecific;
using UnityEngine;
using static Host.Build;

namespace Host {
	public static partial class Prefabs {
		private static Hull lightDestroyer, frigate, pirateDestroyer, scout, escort;
		public static Hull LightDestroyerHull => lightDestroyer ??= Variant(StarshipHull, "Light destroyer");
		public static Hull FrigateHull => frigate ??= Variant(StarshipHull, "Frigate", h => { h.Hp = 600; h.Armor = Facings(120, 4); h.Shield = Facings(200, 4); });
		public static Hull PirateDestroyerHull => pirateDestroyer ??= Variant(StarshipHull, "Pirate destroyer", h => { h.Hp = 3000; h.Size = new Vector3(40, 14, 120); });
		public static Hull ScoutHull => scout ??= Variant(FighterHull, "Pirate scout", h => { h.Hp = 60; h.MaxSpeed = 120; });
		public static Hull EscortHull => escort ??= Variant(FighterHull, "Escort fighter");

		public static GameObject LightDestroyer => Get("Light destroyer", root => { BuildStarshipPlayerShip(root, LightDestroyerHull); RayGuns(root); });
		public static GameObject Frigate => Get("Frigate", root => BuildStarshipPlayerShip(root, FrigateHull));
		/// <summary>Its ShipAI is off: it only carries the wave's pilot skill to TechDemo3ScoutTakeOffAI, which replaces it.</summary>
		public static GameObject Scout => Get("Pirate scout", root => {
			BuildWaveShip(root, ScoutHull, Race.PIRATES);
			root.GetComponent<ShipAI>().enabled = false;
		});

		public static GameObject PirateDestroyer => Get("Pirate destroyer", root => {
			BuildShip(root, PirateDestroyerHull);
			Object.DestroyImmediate(root.GetComponent<StarshipAI>());
			root.Add<TechDemo3DestroyerAI>().SetHostileRaces(Race.PLAYER);
		});

		public static GameObject Escort => Get("Escort fighter", root => {
			BuildShip(root, EscortHull);
			root.GetComponent<RadarTarget>().race = Race.PLAYER;
			Object.DestroyImmediate(root.GetComponent<ShipAI>());
			root.Add<TechDemo3PlayerShipAI>(new { aggressiveness01 = 0.5f, pilotSkill01 = 0.6f }).SetHostileRaces(Race.PIRATES);
		});

		/// <summary>The player flies it: its StarshipAI stays off.</summary>
		private static void BuildStarshipPlayerShip(GameObject root, Hull hull) {
			BuildShip(root, hull);
			root.GetComponent<StarshipAI>().enabled = false;
		}
	}
}
