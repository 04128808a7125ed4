// The prefabs of tech demo 1: the player's two ships (the Herc, and the Interceptor flown on HARD), the space station
// with its vendor and its upgrade tiers, the wave ships (pirate fighters and raiders hostile to the player, allied
// fighters hostile to the pirates), the reactor of the Corvette that the station sells, and for the tutorial the
// hoops and the target drone (which flies back and forth and fights no one until the tutorial makes it).
using System;
using System.Linq;
using System.Reflection;
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.OuterSpace;
using LORVEVEX.ScenarioSpecific.AI.Behaviors;
using LORVEVEX.ScenarioSpecific.Tutorial;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using UnityEngine;
using static Host.Build;

namespace Host {
	public static partial class Prefabs {
		private static Hull Variant(Hull hull, string name, Action<Hull> change = null) {
			var copy = (Hull)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(hull, null);
			copy.Name = name;
			change?.Invoke(copy);
			return copy;
		}

		private static Hull herc, interceptor, corvette, drone, pirate, raider, ally, station;
		public static Hull HercHull => herc ??= Variant(FighterHull, "Herc", h => { h.Hp = 150; h.Armor = Facings(30, 2); h.MaxSpeed = 90; });
		public static Hull InterceptorHull => interceptor ??= Variant(FighterHull, "Interceptor", h => { h.Hp = 70; h.MaxSpeed = 130; h.TurnRate = 120; });
		/// <summary>Only its reactor is sold: twice the Herc's generation and storage.</summary>
		public static Hull CorvetteHull => corvette ??= Variant(FighterHull, "Corvette", h => { h.Generation = 60; h.Storage = 200; });
		public static Hull DroneHull => drone ??= Variant(FighterHull, "Target drone", h => { h.Hp = 20; h.Armor = Facings(0, 2); h.Shield = Facings(0, 2); h.MaxSpeed = 40; });
		public static Hull PirateHull => pirate ??= Variant(FighterHull, "Pirate fighter");
		public static Hull RaiderHull => raider ??= Variant(HercHull, "Pirate raider");
		public static Hull AllyHull => ally ??= Variant(FighterHull, "Allied fighter");
		public static Hull StationHull => station ??= Variant(StarshipHull, "Space station", h => {
			h.Class = ShipClass.STATION; h.Size = new Vector3(60, 40, 60); h.Mass = 1e6f; h.Hp = 20000; h.Armor = Facings(500, 4); h.Shield = Facings(200, 4);
			h.MaxSpeed = h.Thrust = h.TurnRate = h.AfterburnerSpeed = h.AfterburnerThrust = 0; h.Turrets = 0;
		});

		public static GameObject Herc => Get("Herc", root => BuildPlayerShip(root, HercHull));
		public static GameObject Interceptor => Get("Interceptor", root => BuildPlayerShip(root, InterceptorHull));
		public static GameObject PirateFighter => Get("Pirate fighter", root => BuildWaveShip(root, PirateHull, Race.PIRATES));
		public static GameObject PirateRaider => Get("Pirate raider", root => BuildWaveShip(root, RaiderHull, Race.PIRATES));
		public static GameObject AlliedFighter => Get("Allied fighter", root => BuildWaveShip(root, AllyHull, Race.PLAYER));
		public static GameObject Station => Get("Space station", BuildStation);
		public static GameObject Hoop => Get("Hoop", BuildHoop);

		public static GameObject TargetDrone => Get("Target drone", root => {
			BuildShip(root, DroneHull);
			root.GetComponent<ShipAI>().Set("additionalBehaviorNames", new[] { typeof(MoveBackAndForthBehavior).FullName });
		});

		public static GameObject GameOverCamera => Get("Game Over Camera", root => root.Add<Camera>());

		/// <summary>The player's ships carry credits; their AI stays off until the player hands the ship over. Their reactor
		/// has a grid of its own, "Reactor": the fitting dialog draws it as "Ship Image/Reactor", where the tutorial points.</summary>
		private static void BuildPlayerShip(GameObject root, Hull hull) {
			BuildShip(root, hull);
			var grids = root.GetComponent<EquipmentGrids>();
			grids.Set("grids", Stacked(grids.Grids.Prepend(Grid("Reactor", 1, 1, new[] { GridComponentType.REACTOR }))));
			root.GetComponentInChildren<BaseReactorComponent>().Set("gridName", "Reactor");
			root.Add<CreditsHolder>();
			root.GetComponent<ShipAI>().enabled = false;
		}

		private static void BuildWaveShip(GameObject root, Hull hull, Race race) {
			BuildShip(root, hull);
			root.GetComponent<RadarTarget>().race = race;
			root.GetComponent<ShipAI>().SetHostileRaces(race == Race.PLAYER ? Race.PIRATES : Race.PLAYER);
		}

		/// <summary>The station: a ship that neither moves nor thinks, a vendor of parts and missiles that repairs, and
		/// three upgrade tiers (inactive "Upgrade tier N" children, each adding armoured defence platforms). The scene
		/// adds the vendor's custom actions.</summary>
		private static void BuildStation(GameObject root) {
			BuildShip(root, StationHull);
			UnityEngine.Object.DestroyImmediate(root.GetComponent<StarshipAI>());
			root.GetComponent<RadarTarget>().race = Race.PLAYER;
			for (int tier = 1; tier <= 3; tier++) {
				var container = Go("Upgrade tier " + tier, root.transform);
				container.SetActive(false);
				foreach (var side in new[] { -1, 1 }) {
					var platform = Go("Defence platform", container.transform, new Vector3(side * (30 + 15 * tier), 0, 0));
					platform.Add<Damage>(new { initialHp = 500f * tier, initialArmor = Dictionary(Facings(50 * tier, 4)) });
					Geometry(platform.transform, new Vector3(10, 10, 10));
				}
			}
			SoldGood Good(GameObject prefab, int price, int count) => new SoldGood().Set(new { prefab, price, count });
			root.Add<EquipmentVendor>(new {
				radius = 1000f, canRepair = true,
				soldComponents = new[] { Good(Part(CorvetteHull, "reactor"), 1500, 5) }
					.Concat(new[] { "thrusters", "shield", "gun" }.Select(kind => Good(Part(HercHull, kind), 400, 10))).ToArray(),
				soldMissiles = new[] { Good(ViperMissile, 50, 100) },
				soldShips = new SoldGood[0],
			});
		}

		/// <summary>A hoop of the flight school: a trigger the player flies through and its flashing "Geometry".</summary>
		private static void BuildHoop(GameObject root) {
			root.Add<NamedObject>(new { displayName = "Hoop" });
			root.Add<RadarTarget>(new { race = Race.CELESTIAL_BODY, mapIcon = Sprite("Hoop"), noise = 1000f });
			root.Add<SphereCollider>(new { isTrigger = true, radius = 20f });
			var geometry = Go("Geometry", root.transform);
			geometry.transform.localScale = new Vector3(40, 40, 2);
			geometry.Add<MeshRenderer>();
			geometry.Add<SphereCollider>(new { isTrigger = true });
			root.Add<AudioSource>();
			root.Add<TutorialHoop>();
		}
	}
}
