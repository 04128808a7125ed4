// The scene "sandbox": SandboxGameLogic with its two vendors and the sandbox's fitting dialog, the flagships
// "PlayerShip" (a fighter the player flies, with 1000 credits) and "OpponentShip" (a starship), the scene's
// EntityManagers with the camera rig and starfield, and the mission HUD with its aim dots.
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.OuterSpace;
using LORVEVEX.ScenarioSpecific;
using LORVEVEX.ShipHUD;
using LORVEVEX.Utility;
using SpaceGraphicsToolkit;
using UnityEngine;
using static Host.Build;

namespace Host {
	public static partial class Scenes {
		[Scene("sandbox")]
		private static void Sandbox() {
			var rig = Mission();

			var player = Prefabs.PlaceShip(Prefabs.Fighter, "PlayerShip", Race.PLAYER, Vector3.zero);
			player.Add<PlayerShip>();
			player.Add<CreditsHolder>(new { credits = 1000 });
			player.Add<CenterOfTheUniverse>();
			var opponent = Prefabs.PlaceShip(Prefabs.Starship, "OpponentShip", Race.PLAYER, new Vector3(0, 0, -5000));

			var opponentVendor = Vendor("Opponent vendor");
			opponentVendor.gameObject.SetActive(false);
			var logic = Go("Sandbox Logic").Add<SandboxGameLogic>();
			var templates = Go("Templates");
			templates.SetActive(false);
			logic.Set(new {
				playerVendor = Vendor("Player vendor"), opponentVendor, opponentFlagShip = opponent,
				shipModDialogPrefab = Prefabs.SandboxShipModDialog(templates.transform, logic),
			});
			GunLaserPointer();
		}

		/// <summary>What a mission scene holds besides its own objects: the EntityManagers with the camera rig and the
		/// starfield, and the HUD canvas.</summary>
		internal static StarshipCameraControl Mission() {
			var managers = Go("Entity Managers").Add<EntityManagers>();
			var rig = CameraRig();
			managers.Set(new { starshipCameraControl = rig, starfield = Go("Starfield").Add<SgtStarfield>() });
			Prefabs.MissionHud();
			return rig;
		}

		/// <summary>The HUD's aim dots, on an object of its own that a mission scene places after its ships: GunLaserPointer
		/// collects the player ship's guns at the end of the first frame, after the turrets that the ships' grids spawn then
		/// (the rest of the HUD comes before the ships, so that the situation monitor hears of a kill before the player's
		/// targeting drops the target).</summary>
		internal static void GunLaserPointer() => Go("Gun Laser Pointer").Add<GunLaserPointer>();

		/// <summary>The rig StarshipCameraControl moves, with the camera the HUD projects through.</summary>
		internal static StarshipCameraControl CameraRig() {
			var rig = Go("Starship camera").Add<StarshipCameraControl>(new { defaultCameraTargetOffset = new Vector3(0, 5, -25) });
			Go("Camera", rig.transform).Add<Camera>().gameObject.Add<AudioListener>();
			CameraEffects(rig);
			return rig;
		}

		/// <summary>A station at the player's start selling both ships, their parts, a better reactor and shield for the
		/// fighter, and the missile.</summary>
		private static EquipmentVendor Vendor(string name) {
			SoldGood Good(GameObject prefab, int price, int count) => new SoldGood().Set(new { prefab, price, count });
			var hulls = new[] { Prefabs.FighterHull, Prefabs.StarshipHull };
			return Go(name).Add<EquipmentVendor>(new {
				radius = 5000f, canRepair = true,
				soldShips = new[] { Good(Prefabs.Fighter, 1000, 20), Good(Prefabs.Starship, 10000, 5) },
				soldComponents = hulls.SelectMany(h => new[] { "reactor", "thrusters", "shield", "gun" }.Select(kind => Good(Prefabs.Part(h, kind), 100, 10)))
					.Append(Good(Prefabs.FighterReactorMk2, 600, 5)).Append(Good(Prefabs.FighterShieldMk2, 2500, 5)).ToArray(),
				soldMissiles = new[] { Good(Prefabs.ViperMissile, 50, 100) },
			});
		}
	}
}
