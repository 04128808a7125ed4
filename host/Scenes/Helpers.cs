// The scene helpers and effects that the scenes and prefabs carry: each ship's engine exhaust, warp flash and warp
// coil glow (and a station's strobing beacons); the camera rig's warp bloom, hit flash and debris; the ray gun's beam
// (it lives a fifth of a second); the rolling demo's stretched starfield; tech demo 2's nebula starfield, a crashed
// scout (a wreck from the start) and the editor aids left on the player's ship; the tech demo 3 intro's cutscene
// destroyer that the camera tracks; the command demo's moon in orbit around Planet IVa; the galaxy's patrol route
// tester. (The sandbox's player ship carries the floating origin, CenterOfTheUniverse.)
using LORVEVEX.DamageRelated;
using LORVEVEX.Effects;
using LORVEVEX.GalaxyView;
using LORVEVEX.OuterSpace;
using LORVEVEX.ProjectAI;
using LORVEVEX.ShipSystems;
using LORVEVEX.Controllers;
using LORVEVEX.Utility;
using LORVEVEX.Utility.Debugging;
using FORGE3D;
using SpaceGraphicsToolkit;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using static Host.Build;

namespace Host {
	public static partial class Prefabs {
		/// <summary>A ship's effects: at the stern the engine's exhaust (its light, particles, glow and hum follow the
		/// throttle), the warp flash's light, the warp coil's glow (the charge of the "Warp" storage) and, on a station,
		/// two strobing beacons.</summary>
		internal static void ShipEffects(GameObject root, Hull h) {
			var engine = Go("Engine", root.transform, new Vector3(0, 0, -h.Size.z / 2));
			engine.Add<AudioSource>();
			var exhaust = Go("Exhaust", engine.transform);
			exhaust.Add<Light>(new { range = 0.5f });
			exhaust.Add<ParticleSystem>();
			var glow = Go("Engine glow", engine.transform).Add<MeshRenderer>(new { material = Asset<Material>("Engine glow") });
			engine.Add<EngineEffects>(new { illuminationRenderer = glow, lightMinRange = h.Size.x / 4, lightMaxRange = h.Size.x, transitionSpeed = 0.5f });
			var flash = Go("Warp flash", root.transform);
			flash.Add<AudioSource>();
			Go("Flash light", flash.transform).Add<Light>(new { range = 0f });
			flash.Add<WarpFlash>(new { maxRange = h.Size.z * 4, brightenInterval = 0.05f, brightenDelta = h.Size.z / 2 });
			var coil = Go("Warp coil glow", root.transform, new Vector3(0, h.Size.y / 2, 0));
			coil.Add<MeshRenderer>(new { material = Asset<Material>("Warp coil") });
			coil.Add<EnergyLevelIllumination>();
			if (h.Class != ShipClass.STATION) return;
			foreach (var x in new[] { -1, 1 }) {
				var beacon = Go("Beacon", root.transform, new Vector3(x * h.Size.x / 2, h.Size.y / 2, 0));
				beacon.Add<Light>(new { color = Color.red });
				beacon.Add<StrobeLight>(new { minIntensity = 0f, maxIntensity = 2f, delta = 0.5f, delay = 0.1f });
			}
		}

		/// <summary>The beam a ray gun shows at each shot: two lines from the gun's emitter to what it hits, the
		/// lightning along them; it dies after a fifth of a second.</summary>
		public static GameObject RayGunBeam => Get("Ray gun beam", root => {
			root.Add<RayGunEffect>(new {
				lineRendererA = Go("Beam", root.transform).Add<LineRenderer>(), lineRendererB = Go("Glow", root.transform).Add<LineRenderer>(),
				f3DLightning = Go("Lightning", root.transform).Add<F3DLightning>(),
			});
			root.Add<DieAfterTime>(new { timeToLiveInSeconds = 0.2f });
		});

		/// <summary>Makes a ship's guns ray guns: each shot also shows the beam.</summary>
		internal static void RayGuns(GameObject ship) {
			foreach (var gun in ship.GetComponentsInChildren<BaseGunComponent>()) gun.Set("rayGunEffectPrefab", RayGunBeam);
		}
	}

	public static partial class Scenes {
		/// <summary>On the rig's camera: the bloom that warp turns up, the flash of a hit on the player's armour or
		/// shields; under the rig the debris that streams past while the ship moves.</summary>
		internal static void CameraEffects(StarshipCameraControl rig) {
			var camera = rig.Camera.gameObject;
			camera.Add<Bloom>(new { bloomIntensity = 0.5f, bloomThreshold = 0.8f });
			camera.Add<WarpCameraEffect>(new { maxIntensity = 3f, deltaIntensity = 0.05f, deltaTreshold = 0.02f });
			camera.Add<HitEffectController>(new {
				armorDamageTexture = Asset<Texture2D>("Armour hit"), shieldDamageTexture = Asset<Texture2D>("Shield hit"),
				overlayShader = Asset<Shader>("Overlay"), maxIntensity = 1f, duration = 0.5f,
			});
			var debris = Go("Debris", rig.transform);
			var particles = debris.Add<ParticleSystem>().main;
			particles.maxParticles = 200;
			debris.Add<DebrisGenerator>();
		}

		/// <summary>The rolling demo's starfield, stretched along the orbiting camera's movement.</summary>
		internal static void RollingDemoStarfield(GameObject camera) =>
			camera.Add<StretchSgtStarfield>(new { stretchMod = 500f, starfieldToAffect = Go("Starfield").Add<SgtStarfield>() });

		/// <summary>Tech demo 2's helpers: the nebula's own starfield, the crashed scout at the anomalous asteroid (a
		/// wreck from the start), and the editor aids left on the player's ship: the orbit predicted around the planet,
		/// the special conditions where it is, the line to the nebula's surface, the distance tool, the asset verifier
		/// and the deprecation scanner.</summary>
		internal static void TechDemo2Helpers(GameObject player, Nebula nebula, GameObject planet, GameObject anomaly) {
			var shape = nebula.GetComponentInChildren<NebulaShape>();
			var starfield = Go("Nebula starfield", nebula.transform);
			starfield.Add<SgtStarfieldInfinite>(new { FarRadius = 1000f, NearThickness = 200f });
			starfield.Add<StarfieldInfiniteLocalizer>(new { nebulaShape = shape });
			var scout = Object.Instantiate(Prefabs.PirateScout, anomaly.transform.position + new Vector3(30, -20, 10), Random.rotation);
			scout.name = "Crashed scout";
			scout.Add<SelfDestruct>();
			player.Add<OrbitalPredictor>(new { majorBody = planet });
			player.Add<SpecialConditionsSpy>();
			player.Add<NebulaShapeDebugger>(new { nebulaShape = shape });
			player.Add<DistanceTool>(new { distances = new[] { new DistanceTool.DistanceTo(planet.transform, 0), new DistanceTool.DistanceTo(nebula.transform, 0) } });
			player.Add<AssetVerifier>();
			player.Add<DeprecationScanner>();
		}

		/// <summary>The tech demo 3 intro's cutscene: a destroyer that turns to face the camera at the origin and rides
		/// a slow swell; the camera tracks it (switched on at start).</summary>
		internal static void TechDemo3IntroCutscene(StarshipCameraControl rig) {
			var destroyer = Go("Destroyer", null, new Vector3(150, -30, 400));
			destroyer.Add<Rigidbody>(new { mass = 500f, useGravity = false });
			Prefabs.Geometry(destroyer.transform, new Vector3(30, 10, 80));
			destroyer.Add<RotateTowardsOrigin>();
			destroyer.Add<OscillatingForce>(new { direction = Vector3.up, timeMod = 1f, force = 2000f });
			var track = rig.Camera.gameObject.Add<RotateTowardsTarget>(new { target = destroyer.transform });
			track.enabled = false;
			rig.gameObject.Add<EnableOnStart>(new { componentToEnable = track });
		}

		/// <summary>Planet IVa's moon, set in orbit around it at the start; its gravity keeps it there.</summary>
		internal static GameObject Moon(string name, GameObject planet, float distance, float radius) {
			var moon = Go(name, null, planet.transform.position + new Vector3(distance, 0, 0));
			moon.Add<Rigidbody>(new { mass = 1000f, useGravity = false });
			moon.Add<SphereCollider>(new { radius });
			moon.Add<MeshRenderer>();
			moon.Add<GravityDrain>();
			moon.Add<StartOrbit>(new { refBody = planet });
			return moon;
		}

		/// <summary>Draws a five-leg patrol route from where it stands, as the Antaran planner would make it.</summary>
		internal static PatrolRouteTester PatrolRouteTester(AntaranState antaran, Vector3 position) {
			var tester = Go("Patrol Route Tester", null, position);
			tester.Add<LineRenderer>();
			return tester.Add<PatrolRouteTester>(new { antaranCommand = antaran });
		}
	}
}
