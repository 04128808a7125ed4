/*
 * Fills a spherical field with asteroids over several frames, then keeps cycling through them so
 * that only asteroids near the player ship get physics. Start launches generation, which spawns
 * chunkSizeWhenGenerating asteroids per frame and then starts the update loop. Every asteroid is
 * kept in the shared asteroids list. Spawning checks that list to keep spacing, and the update
 * loop walks it one chunk per frame, wrapping at the end. A fake asteroid has no Rigidbody and has
 * its MeshCollider and Damage disabled; becoming real adds a Rigidbody and becoming fake destroys
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.UnityExtensions;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LORVEVEX.OuterSpace {

	[RequireComponent(typeof(SphereOfInfluence))]
	[RequireComponent(typeof(NamedObject))]
	public class AsteroidField : MonoBehaviour {

		public float fieldRadius;
		public int asteroidCount;
		public int chunkSizeWhenGenerating;
		public int chunkSizeWhenUpdating;
		public int spawnAttemptsBeforeGivingUp;
		public float minSpaceBetweenAsteroids;
		public Transform asteroidPrefab;
		public Transform playerShip;
		public float fakeAsteroidTransitionDistance;

		private readonly List<Transform> asteroids = new List<Transform>();

		private void Start() {
			StartCoroutine(generateAsteroids());
		}

		private IEnumerator generateAsteroids() {
			var asteroidsGenerated = 0;
			while (asteroidsGenerated < asteroidCount) {
				for (int i = 0; i < chunkSizeWhenGenerating; ++i) {
					spawnAsteroid();
					// The counter counts attempts, not successes, so a failed spawn still uses up
					// a slot and the field can end up with fewer than asteroidCount asteroids.
					if (++asteroidsGenerated >= asteroidCount) {
						break;
					}
				}
				yield return new WaitForEndOfFrame();
			}
			// The update loop starts only after generation ends, so the list no longer changes
			// while its enumerator is being walked.
			StartCoroutine(animateOnlyAsteroidsCloseToPlayer());
		}

		private IEnumerator animateOnlyAsteroidsCloseToPlayer() {
			// The enumerator is kept across frames, so each frame resumes where the previous chunk
			// stopped.
			var asteroidEnumerator = asteroids.GetEnumerator();
			while (true) {
				// While the ship is missing or farther than fieldRadius +
				// fakeAsteroidTransitionDistance from the centre, the loop only re-checks every 3
				// seconds and leaves every asteroid as it is.
				if (playerShip == null || playerShip.DistanceTo(transform) > fieldRadius + fakeAsteroidTransitionDistance) {
					yield return new WaitForSeconds(3);
					continue;
				}
				
				for (int i = 0; i < chunkSizeWhenUpdating; ++i) {
					// When the end of the list is reached, a fresh enumerator restarts from the
					// first asteroid, so a chunk can wrap around mid-frame.
					if (!asteroidEnumerator.MoveNext()) {
						asteroidEnumerator.Dispose();
						asteroidEnumerator = asteroids.GetEnumerator();
						asteroidEnumerator.MoveNext();
					}
					var asteroid = asteroidEnumerator.Current;
					var closeEnoughToPlayer = Vector3.Distance(playerShip.transform.position, asteroid.position) < fakeAsteroidTransitionDistance;
					setAsteroidFake(asteroid.gameObject, !closeEnoughToPlayer);

					if (closeEnoughToPlayer) {
						var fieldCenterDistanceFromAsteroid = Vector3.Distance(transform.position, asteroid.position);
						// Negating the asteroid's local position gives a unit vector pointing from
						// the asteroid back toward the field centre.
						var directionFromCenter = -transform.InverseTransformPoint(asteroid.position).normalized;
						// Real asteroids that drift outside fieldRadius are pulled back with a
						// speed of 0.001 per unit of distance, so an asteroid 2000 units out moves
						// inward at 2 units per second.
						if (fieldCenterDistanceFromAsteroid > fieldRadius) {
							asteroid.GetComponent<Rigidbody>().velocity = directionFromCenter * fieldCenterDistanceFromAsteroid * 0.001f;
						}
					}
				}

				yield return new WaitForEndOfFrame();
			}
		}

		private void spawnAsteroid() {
			var localPosition = findPositionForNewAsteroid();
			// No free spot was found within spawnAttemptsBeforeGivingUp tries, so this asteroid is
			// skipped.
			if (localPosition == null) {
				return;
			}

			var asteroid = Instantiate(
				asteroidPrefab, 
				transform.position + localPosition.Value,
				Random.rotation,
				transform
			);
			
			// The uniform scale also drives the mass given in setAsteroidFake.
			var scale = Random.Range(0.5f, 10f);
			asteroid.localScale = new Vector3(scale, scale, scale);
			setAsteroidFake(asteroid.gameObject, true);
			asteroids.Add(asteroid);
		}

		private void setAsteroidFake(GameObject asteroid, bool isFake) {
			// Having a Rigidbody is what marks an asteroid as real, so these early returns make
			// repeated calls with the same state do nothing.
			if (asteroid.GetComponent<Rigidbody>() == null && isFake) {
				return; // already fake
			}

			if (asteroid.GetComponent<Rigidbody>() != null && !isFake) {
				return; // already real
			}

			asteroid.GetComponent<MeshCollider>().enabled = !isFake;
			asteroid.GetComponent<Damage>().enabled = !isFake;
			if (isFake) {
				asteroid.GetComponent<Rigidbody>().velocity = default(Vector3);
				Destroy(asteroid.GetComponent<Rigidbody>());
			} else {
				var body = asteroid.AddComponent<Rigidbody>();
				// Mass grows linearly with scale: at scale 2 the mass is 10,000,000.
				body.mass = 5000000f * asteroid.transform.localScale.x;
				body.useGravity = false;
				body.angularVelocity = Random.insideUnitSphere * 0.3f;
				body.velocity = Random.insideUnitSphere * 0.3f;
			}
		}

		private Nullable<Vector3> findPositionForNewAsteroid() {
			for (int i = 0; i < spawnAttemptsBeforeGivingUp; ++i) {
				// The offset is taken relative to the field centre and is later added to
				// transform.position without applying rotation.
				var asteroidLocation = Random.insideUnitSphere * fieldRadius;
				var canBeHere = true;
				foreach (var a in asteroids) {
					if (Vector3.Distance(transform.position + asteroidLocation, a.position) < minSpaceBetweenAsteroids) {
						canBeHere = false;
						break;
					}
				}
				if (canBeHere) {
					return asteroidLocation;
				}
			}
			return null;
		}
		
	}
	
}
