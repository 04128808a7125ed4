// The space objects of the exploration scenarios, each placed by a scene as the editor places one: the places a sensor
// finds (a RadarTarget of race CELESTIAL_BODY with a NamedObject), a planet (gravity, a sphere of influence that can be
// orbited, a sphere collider for the warp's landing point), an asteroid field with its rock prefab, a nebula (a
// NebulaShape ring mesh as its trigger, special conditions of its shape), an orbiting camera; and the prefabs the
// game instantiates: the orbit helper, the rock, the pirate scout that enemy waves spawn (no ShipAI: the spawner adds
// it) and the ending scouts.
using System;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.OuterSpace;
using LORVEVEX.Utility;
using UnityEngine;
using static Host.Build;
using Object = UnityEngine.Object;

namespace Host {
	public static partial class Prefabs {
		private static Hull explorer;
		/// <summary>The explorer: a small starship (starships warp) with a long warp coil and one turret.</summary>
		public static Hull ExplorerHull => explorer ??= Variant(StarshipHull, "Explorer", h => {
			h.Size = new Vector3(20, 8, 50); h.Mass = 200; h.MaxSpeed = 60; h.Thrust = 25; h.TurnRate = 25; h.Turrets = 1; h.WarpDistance = 2000;
		});
		public static GameObject Explorer => Get("Explorer", root => BuildShip(root, ExplorerHull));

		/// <summary>What a ship's Steering instantiates on entering orbit. Steering adds its NamedObject (the orbited body's
		/// name), so the prefab has none.</summary>
		public static GameObject OrbitHelper => Get("Orbit helper", root => {
			root.Add<Rigidbody>(new { mass = 1f, useGravity = false });
			root.Add<OrbitHelper>();
			Object.DestroyImmediate(root.GetComponent<NamedObject>());
		});

		/// <summary>A rock of the asteroid field, solid: the field scales it, makes it fake (no Rigidbody, collider and
		/// damage off) and real again near the player.</summary>
		public static GameObject Asteroid => Get("Asteroid", root => {
			root.Add<Rigidbody>(new { useGravity = false });
			root.Add<MeshCollider>(new { sharedMesh = Scaled(UnitCube, 20) });
			root.Add<MeshRenderer>();
			root.Add<Damage>(new { initialHp = 2000f, initialArmor = Dictionary(Facings(100, 2)) });
		});

		/// <summary>The pirate fighter of the enemy waves: SpawnEnemies adds its ShipAI and names it.</summary>
		public static GameObject PirateScout => Get("Pirate scout", root => {
			BuildShip(root, PirateHull);
			Object.DestroyImmediate(root.GetComponent<ShipAI>());
		});

		/// <summary>Three pirate fighters leaving the base at full throttle, for the ending cutscene.</summary>
		public static GameObject EndingScouts => Get("Ending scouts", root => {
			for (int i = 0; i < 3; i++) {
				var ship = Go("Scout " + (i + 1), root.transform, new Vector3((i - 1) * 40, 0, 150 + 30 * Math.Abs(i - 1)));
				BuildShip(ship, PirateHull);
				Object.DestroyImmediate(ship.GetComponent<ShipAI>());
				ship.Add<AIGoForward>();
			}
		});

		private static Mesh Scaled(Mesh mesh, float factor) =>
			new Mesh { name = mesh.name, vertices = mesh.vertices.Select(v => v * factor).ToArray(), triangles = mesh.triangles };

		/// <summary>A place the sensors find, in the scene being built: a NamedObject and a RadarTarget (its noise, how hard it
		/// is to detect and to acquire; well known places are always acquired), with a cube "Geometry" of the size given.</summary>
		public static GameObject Place(string name, Vector3 position, float noise, float detect, float acquire, bool wellKnown = false, float size = 0) {
			var place = Go(name, null, position);
			place.Add<NamedObject>(new { displayName = name });
			place.Add<RadarTarget>(new {
				race = Race.CELESTIAL_BODY, mapIcon = Sprite(name), noise, detectionDifficulty = detect, acquireDifficulty = acquire,
				semiDetectionDifficulty = detect / 4, isWellKnown = wellKnown,
			});
			if (size > 0) Geometry(place.transform, Vector3.one * size);
			return place;
		}

		public static SphereOfInfluence Influence(GameObject place, float radius, bool canBeOrbited = false, float landingDistance = 0) =>
			place.Add<SphereOfInfluence>(new { radius, canBeOrbited, preferredWarpLandingDistance = landingDistance });

		/// <summary>A planet: a sphere collider of its radius, gravity of its mass within its sphere of influence, which can be
		/// orbited; it hides what is behind it from the sensors.</summary>
		public static GameObject PlacePlanet(string name, Vector3 position, float radius, float mass, float influence) {
			var planet = Place(name, position, 1e7f, 1, 1, true);
			planet.GetComponent<RadarTarget>().Set(new { obstructionSize = radius, useComplexObstructionLogic = true, isOpaqueForObstruction = true });
			planet.Add<Rigidbody>(new { mass, useGravity = false });
			planet.Add<SphereCollider>(new { radius });
			planet.Add<MeshRenderer>();
			planet.Add<GravitySource>(new { radius = influence });
			Influence(planet, influence, true);
			planet.Add<Planet>();
			return planet;
		}

		/// <summary>An asteroid field of count rocks within radius, made solid near the player's ship.</summary>
		public static AsteroidField PlaceAsteroidField(string name, Vector3 position, float radius, int count, Transform playerShip) {
			var field = Place(name, position, 1e6f, 1, 1, true);
			Influence(field, radius * 1.2f, false, radius * 1.1f);
			return field.Add<AsteroidField>(new {
				fieldRadius = radius, asteroidCount = count, chunkSizeWhenGenerating = 20, chunkSizeWhenUpdating = 10, spawnAttemptsBeforeGivingUp = 10,
				minSpaceBetweenAsteroids = 60f, asteroidPrefab = Asteroid, playerShip, fakeAsteroidTransitionDistance = 1000f,
			});
		}

		/// <summary>A nebula of about the radius given: the ring mesh of its NebulaShape (a trigger on the Ignore Raycast layer,
		/// so warp courses look through it), and special conditions of that shape which blind the sensors to the outside,
		/// shorten their range, make noise, lose orientation and forbid warp.</summary>
		public static Nebula PlaceNebula(string name, Vector3 position, float radius) {
			var nebula = Place(name, position, 1e6f, 1, 1, true);
			Influence(nebula, radius, false, radius * 1.5f);
			var shape = Go("Shape", nebula.transform);
			shape.layer = LayerMask.NameToLayer("Ignore Raycast");
			shape.transform.localScale = Vector3.one * (radius / 4);
			var mesh = RingMesh(4, 16);
			mesh.Set("quads", true);
			shape.Add<MeshCollider>(new { sharedMesh = mesh, isTrigger = true });
			var nebulaShape = shape.Add<NebulaShape>();
			nebula.Add<SpecialConditions>(new {
				radius = radius * 1.3f, customShape = nebulaShape, sensorRangeMod = 0.3f, cannotSeeOutside = true, forbidWarp = true,
				causesOrientationLoss = true, backgroundNoise = 1000f, backgroundNoiseDistribution = Curve(0, 1, 1, 0.2f, 2, 0),
			});
			return nebula.Add<Nebula>();
		}

		/// <summary>A lumpy ball of rings at the integer z levels -levels..levels, each a loop of quads to the next ring, with
		/// flat caps: NebulaShape's layout, wound clockwise seen from outside.</summary>
		private static Mesh RingMesh(int levels, int sides) {
			var vertices = new List<Vector3>();
			for (int z = -levels; z <= levels; z++) {
				float ring = Mathf.Sqrt(1 - Mathf.Pow(z / (levels + 0.6f), 2)) * (levels + 0.5f);
				for (int j = 0; j < sides; j++) {
					float a = 2 * Mathf.PI * j / sides, r = ring * (1 + 0.12f * Mathf.Sin(3 * a + z));
					vertices.Add(new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z));
				}
			}
			int V(int level, int j) => level * sides + (j % sides);
			var quads = new List<int>();
			for (int k = 0; k < 2 * levels; k++)
				for (int j = 0; j < sides; j++) quads.AddRange(new[] { V(k, j), V(k, j + 1), V(k + 1, j + 1), V(k + 1, j) });
			for (int j = 1; j + 1 < sides; j += 2) {
				quads.AddRange(new[] { V(0, 0), V(0, j + 2), V(0, j + 1), V(0, j) });
				quads.AddRange(new[] { V(2 * levels, 0), V(2 * levels, j), V(2 * levels, j + 1), V(2 * levels, j + 2) });
			}
			return new Mesh { name = "Nebula rings", vertices = vertices.ToArray(), triangles = quads.ToArray() };
		}

		/// <summary>A camera (switched off, as its listener) circling its parent at the radius given.</summary>
		public static OrbitingCamera PlaceOrbitingCamera(Transform parent, float radius, float height) {
			var camera = Go("Orbiting camera", parent, new Vector3(radius, height, 0));
			camera.Add<Camera>().enabled = false;
			camera.Add<AudioListener>().enabled = false;
			return camera.Add<OrbitingCamera>(new { radius });
		}
	}
}
