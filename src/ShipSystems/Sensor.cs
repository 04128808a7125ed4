/*
 * Tracks what one ship can sense. Once a second it re-rates every registered radar target as
 * NotDetected, SemiDetected, Detected or Acquired, taking the better of an active beam check and a
 * passive noise check. Start subscribes to registry, destruction and recenter events and starts
 * two coroutines; OnDestroy unsubscribes and disposes the tracked objects. Each target has one
 * KnownObject in a list backed by a cache. When a comms network is present, queries read the
 * network's de-duplicated objects and status changes are passed on to it. A faster loop raises and
 * fades noise blips from ambient noise and semi-detected targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UniRx;
using UnityEngine;
using UnityExtensions;
using LORVEVEX.Common;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using Random = UnityEngine.Random;

namespace LORVEVEX.ShipSystems
{
	public class Sensor : MonoBehaviour
	{
		/// <summary>
		/// When the passive check runs for this target, its distance, received noise and the three
		/// passive thresholds are logged.
		/// </summary>
		[SerializeField] private RadarTarget debugTarget;

		/// <summary>
		/// Blips currently shown. SlowLoop drops those past their fade time, and new semi-detection
		/// blips skip any target that already has one here.
		/// </summary>
		private readonly List<NoiseBlip>         noiseBlips      = new List<NoiseBlip>();
		private          SensorComponent         sensorComponent;
		private          CenterOfTheUniverse     centerOfTheUniverse;
		private          DebugLogger             log;
		/// <summary>
		/// Refreshed at the start of each sensor pass and read by UpdateDetectionStatus to work out
		/// orientation loss.
		/// </summary>
		private          List<SpecialConditions> mySpecialConditions = new List<SpecialConditions>();
		[CanBeNull] private Steering steering;
		[CanBeNull] private BaseCommsComponent commsComponent;

		/// <summary>
		/// Reads KnownObjects, so network-shared objects count too, and only the Detected status
		/// counts, not Acquired.
		/// </summary>
		public bool HasAnomalies => KnownObjects.Any(o => o.CurrentStatus == DetectionStatus.Detected);

		public bool IsOrientationLost => directlyDetectedObjects.Any(ko => ko.IsOrientationLost);

		/// <summary>
		/// Ordered from worst to best. IsBetterStatus, BetterStatus and StatusOrdinal compare
		/// indices in this list, so the order must stay as it is.
		/// </summary>
		private static List<DetectionStatus> detectionStatusOrder = new List<DetectionStatus>
		{
			DetectionStatus.NotDetected, DetectionStatus.SemiDetected, DetectionStatus.Detected, DetectionStatus.Acquired
		};

		/// <summary>
		/// DebugColorTarget indexes this directly, so it needs an entry for every status.
		/// </summary>
		private static Dictionary<DetectionStatus, Color> detectionColors = new Dictionary<DetectionStatus, Color>
		{
			{DetectionStatus.Acquired, Color.green},
			{DetectionStatus.Detected, Color.magenta},
			{DetectionStatus.SemiDetected, Color.gray},
			{DetectionStatus.NotDetected, Color.black}
		};

		/// <summary>
		/// This sensor's own observations. KnownObjectForTarget adds an entry the first time a
		/// target is evaluated, and RadarTargetUnregistered removes it.
		/// </summary>
		private readonly List<KnownObject> directlyDetectedObjects = new List<KnownObject>();

		/// <summary>
		/// Lookup cache over directlyDetectedObjects; RadarTargetUnregistered removes a target's
		/// entry together with its list entry.
		/// </summary>
		private readonly Dictionary<RadarTarget, KnownObject> kosForRadarTarget = new Dictionary<RadarTarget, KnownObject>();

		public List<KnownObject> DirectlyDetectedObjects => directlyDetectedObjects;
		/// <summary>
		/// With a networked comms component this is the network's merged view; otherwise it is the
		/// local list itself, not a copy.
		/// </summary>
		public List<KnownObject> KnownObjects =>
			commsComponent != null && commsComponent.Network != null ?
				EntityManagers.Instance.KnownObjectEntityManager.DeDuplicatedByNetwork(commsComponent.Network) :
				directlyDetectedObjects;

		public event EventHandler<DetectionEvent>        RaiseDetectionEvent;
		public event EventHandler<NoiseBlip>             RaiseNoiseBlipAppearEvent;
		public event EventHandler<NoiseBlip>             RaiseNoiseBlipFadeEvent;
		public event EventHandler<KnownObject> RaiseWitnessedDestructionEvent;

		private void Start()
		{
			log      = new DebugLogger("Sensor (" + transform.name + ")");
			steering = GetComponent<Steering>();
			var equipmentGrids = GetComponent<EquipmentGrids>();
			if (equipmentGrids != null)
			{
				// A comms component added later replaces the current one, so the network in use
				// follows the latest addition.
				equipmentGrids.RaiseComponentAddedEvent += (sender, component) =>
				{
					if (component is BaseCommsComponent commsComponent1) commsComponent = commsComponent1;
				};
				commsComponent = equipmentGrids.Components.FirstOrDefault(c => c is BaseCommsComponent) as BaseCommsComponent;
			}

			EntityManagers.Instance.radarTargets.RaiseUnregisteredEvent +=  RadarTargetUnregistered;
			EntityManagers.Instance.RaiseRadarTargetDestroyedEvent += RadarTargetDestroyed;
			// Each new center keeps this handler attached so ghost positions can be shifted on
			// recenter; OnDestroy detaches only from the last one seen.
			EntityManagers.Instance.CenterOfTheUniverseObservable.Subscribe(coi =>
			{
				centerOfTheUniverse = coi;
				coi.RaiseUniverseRecenterEvent += UniverseRecentered;
			});
			
			// Both loops idle until a SensorComponent exists, and only SensorLoop looks it up.
			StartCoroutine(SlowLoop());
			StartCoroutine(SensorLoop());
		}

		private IEnumerator SensorLoop()
		{
			while (true)
			{
				if (!enabled)
				{
					yield return new WaitForSeconds(1);
					continue;
				}
				
				if (sensorComponent == null)
				{
					// Retries every half second until the equipment grid holds a SensorComponent.
					sensorComponent = GetComponent<EquipmentGrids>().Components.FirstOrDefault(c => c is SensorComponent) as SensorComponent;
					yield return new WaitForSeconds(0.5f);
					continue;
				}

				mySpecialConditions = SpecialConditions.SpecialConditionsForPoint(transform.position).ToList();
				var list = EntityManagers.Instance.radarTargets.All().ToList();
				// Nearest first, so DetectTargetWithObstruction only needs to walk the targets
				// before the current one to find possible blockers.
				list.Sort((a, b) => distTo(a).CompareTo(distTo(b)));
				foreach (var target in list)
					UpdateDetectionStatus(target, list);

				yield return new WaitForSeconds(1);
			}
		}

		private void OnDestroy()
		{
			if (EntityManagers.Instance != null)
			{
				EntityManagers.Instance.radarTargets.RaiseUnregisteredEvent -= RadarTargetUnregistered;
				EntityManagers.Instance.RaiseRadarTargetDestroyedEvent -= RadarTargetDestroyed;
			}
			if (centerOfTheUniverse != null)
				centerOfTheUniverse.RaiseUniverseRecenterEvent -= UniverseRecentered;
			
			foreach (var o in directlyDetectedObjects) o.Dispose();
		}

		/// <summary>
		/// Ghost positions are absolute coordinates, so each is moved by the recenter offset to
		/// keep pointing at the same spot.
		/// </summary>
		private void UniverseRecentered(object sender, Vector3 offset) =>
			directlyDetectedObjects.
				Where(ko => ko.GhostPosition.HasValue).
				ToList().
				ForEach(g => g.setGhostPosition(g.GhostPosition.Value + offset));
		
		private void RadarTargetDestroyed(object sender, RadarTarget target) =>
			RadarTargetDestroyed(sender, target, true, false);
		
		/// <summary>
		/// Unless the report came from the network, a destruction counts as witnessed only while
		/// the object is currently Detected or Acquired.
		/// </summary>
		public void RadarTargetDestroyed(object sender, RadarTarget target, bool notifyNetwork, bool informationCameFromNetwork)
		{
			var knownObject = directlyDetectedObjects.FirstOrDefault(ko => ko.RadarTarget == target);
			if (knownObject == null) return;
			if (!informationCameFromNetwork && knownObject.CurrentStatus != DetectionStatus.Acquired && knownObject.CurrentStatus != DetectionStatus.Detected)
				return;
			
			knownObject.markAsDestroyed();
			RaiseWitnessedDestructionEvent?.Invoke(this, knownObject);
				
			// The destruction is forwarded to the network only when notifyNetwork is set and a
			// network is present.
			if (notifyNetwork && commsComponent != null && commsComponent.Network != null)
				EntityManagers.Instance.KnownObjectEntityManager.NotifyNetworkAboutWitnessedDestruction(commsComponent, knownObject);
		}

		/// <summary>
		/// Reports destruction for each matching object, with the usual status check, then removes
		/// it from the list and the cache before disposing it.
		/// </summary>
		private void RadarTargetUnregistered(object sender, RadarTarget target)
		{
			var knownObjects = directlyDetectedObjects.Where(ko => ko.RadarTarget == target).ToList();
			knownObjects.ForEach(ko => RadarTargetDestroyed(sender, target, true, false));
			directlyDetectedObjects.RemoveAll(knownObjects.Contains);
			kosForRadarTarget.Remove(target);
			knownObjects.ForEach(ko => ko.Dispose());
		}

		private float distTo(RadarTarget target) => Vector3.Distance(transform.position, target.transform.position);

		private void UpdateDetectionStatus(RadarTarget target, List<RadarTarget> sortedTargets)
		{
			// A target seen for the first time gets a NotDetected entry here, so its first change
			// is measured from NotDetected.
			var knownObject = KnownObjectForTarget(target);
			var oldStatus = KnownObjectForTarget(target).CurrentStatus;
			var newStatus = DetectTargetWithObstruction(target, sortedTargets);
			UpdateDetectionStatus(knownObject, oldStatus, newStatus);
		}

		private void UpdateDetectionStatus(KnownObject knownObject, DetectionStatus oldStatus, DetectionStatus newStatus)
		{
			// Objects the network has marked destroyed stay frozen and keep their last status.
			if (knownObject.CommsNetworkSaysItsDestroyed) return;
			
			if (newStatus == DetectionStatus.Acquired) knownObject.Race = knownObject.RadarTarget.race;
			// Orientation is lost when a condition at the sensor causes orientation loss and the
			// object's effective position lies outside that condition.
			var orientationLost = mySpecialConditions.Any(sc => sc.CausesOrientationLoss && !sc.IsPointInside(knownObject.EffectivePosition));

			if (newStatus != oldStatus || orientationLost != knownObject.IsOrientationLost)
			{
				// Falling from Detected or Acquired to SemiDetected or NotDetected records a ghost
				// at the target's present position, and the reverse jump clears it. For example,
				// Detected to Acquired does neither.
				if (ShouldCreateGhost(oldStatus, newStatus)) knownObject.setGhostPosition(knownObject.RadarTarget.transform.position);
				else if (ShouldRemoveGhost(oldStatus, newStatus)) knownObject.removeGhostPosition();
				knownObject.setOrientationLost(orientationLost);
				knownObject.setCurrentStatus(newStatus);
				// BestStatus only ever rises.
				knownObject.setBestStatus(BetterStatus(knownObject.BestStatus, newStatus));
				
				if (RaiseDetectionEvent != null)
				{
					if (IsConnectedToNetwork())
					{
						// On a network the event is held back when another copy of the same target
						// already has a strictly better current status, so listeners are not told
						// about a worse view.
						var existing = EntityManagers.Instance.KnownObjectEntityManager.DeDuplicatedByNetwork(commsComponent.Network)
							.FirstOrDefault(ko => ko != knownObject && ko.RadarTarget == knownObject.RadarTarget);
						if (existing == null || !IsBetterStatus(existing.CurrentStatus, knownObject.CurrentStatus))
							RaiseDetectionEvent(this, new DetectionEvent(knownObject, oldStatus, newStatus));
					}
					else
					{
						RaiseDetectionEvent(this, new DetectionEvent(knownObject, oldStatus, newStatus));
					}
						
				}

				if (IsConnectedToNetwork())
				{
					EntityManagers.Instance.KnownObjectEntityManager.OnDetectionStatusChange(knownObject, oldStatus, commsComponent);
				}
			}

			DebugColorTarget(knownObject.RadarTarget);
		}

		private bool IsConnectedToNetwork() => commsComponent != null && commsComponent.Network != null;

		public void DetectionStatusChangedByNetwork(KnownObject knownObject, DetectionStatus oldStatus, DetectionStatus newStatus)
		{
			RaiseDetectionEvent?.Invoke(this, new DetectionEvent(knownObject, oldStatus, newStatus));
		}

		/// <summary>
		/// True only for a drop from the top two statuses into the bottom two.
		/// </summary>
		private static bool ShouldCreateGhost(DetectionStatus oldStatus, DetectionStatus newStatus) =>
			(oldStatus == DetectionStatus.Acquired || oldStatus == DetectionStatus.Detected) &&
			(newStatus == DetectionStatus.SemiDetected || newStatus == DetectionStatus.NotDetected);

		private static bool ShouldRemoveGhost(DetectionStatus oldStatus, DetectionStatus newStatus) =>
			ShouldCreateGhost(newStatus, oldStatus);

		/// <summary>
		/// Each nearer target in the line of sight either blocks the target fully (sensor inactive
		/// or opaque blocker) or lowers active power. Example: power 10, blocker noise 4,
		/// penetration 0.25 gives 10 − 4 × 0.75 = 7.
		/// </summary>
		private DetectionStatus DetectTargetWithObstruction(RadarTarget target, List<RadarTarget> sortedTargets)
		{
			var distance = Vector3.Distance(target.transform.position, transform.position);
			var power    = sensorComponent.activePower();
			foreach (var t in sortedTargets)
			{
				if (t == target) break;
				if (IsTargetObstructedBy(target, t))
				{
					if (!sensorComponent.isActive() || t.IsOpaqueForObstruction)
					{
						return DetectionStatus.NotDetected;
					}

					power -= t.Noise * (1 - sensorComponent.noisePenetrationMod01());
				}
			}

			// A full block returns before this line, so it hides the target from the passive check
			// as well.
			return BetterStatus(CalcDetectionStatusWithActive(target, power, distance), CalcDetectionStatusWithPassive(target, distance));
		}

		private void DebugColorTarget(RadarTarget target)
		{
			if (target.GetComponent<ColoredMaterial>() != null)
				target.GetComponent<ColoredMaterial>().Color = detectionColors[KnownObjectForTarget(target).CurrentStatus];
		}

		private bool IsTargetObstructedBy(RadarTarget target, RadarTarget potentiallyObstructing)
		{
			// Without complex logic ObstructionSize is used directly as an angle in degrees. With
			// it, the angle is taken from the offset of ObstructionSize along the sensor's right
			// axis.
			var angle = potentiallyObstructing.ObstructionSize;
			if (potentiallyObstructing.UseComplexObstructionLogic)
			{
				var rightSide = potentiallyObstructing.transform.position + potentiallyObstructing.ObstructionSize * transform.right;
				angle = Vector3.Angle(transform.LocalTowards(potentiallyObstructing.transform), transform.LocalTowards(rightSide));
			}

			// A zero-size blocker never obstructs.
			if (Math.Abs(angle) < 0.001f) return false;

			return Vector3.Angle(transform.LocalTowards(target.transform), transform.LocalTowards(potentiallyObstructing.transform)) <= angle;
		}

		private DetectionStatus CalcDetectionStatusWithActive(RadarTarget target, float detectionPower, float distance)
		{
			if (!sensorComponent.isActive()) return DetectionStatus.NotDetected;

			// The beam shape curve is sampled at the forward component of the direction to the
			// target.
			var angleRate               = sensorComponent.beamShape().Evaluate(transform.LocalTowards(target.transform).z);
			var basedOnCurrentDetection = CurrentDetectionStatusPowerModifier(target);
			var specialConditionsMod    = SpecialConditionsMod(target);
			var soiMod                  = SoiMod(target);
			// Example: distance 500, max range 1000, angleRate 0.8 and modifier 1 give (1 − 0.5) ×
			// 0.8 = 0.4. Well-known targets skip the range and beam terms.
			var signalPower             = target.IsWellKnown ? specialConditionsMod : (1 - Mathf.Clamp01(distance / sensorComponent.maxRange())) * angleRate * specialConditionsMod;
			var resultPower             = detectionPower * signalPower * basedOnCurrentDetection * soiMod;
			// Thresholds are checked from hardest to easiest. A target that is already Acquired
			// stays Acquired at detection-level power, and the drop-off range applies only to new
			// results.
			if (resultPower > 0)
			{
				if (resultPower >= target.AcquireDifficulty)
					return factorInDropOffRange(target, distance, DetectionStatus.Acquired);
				if (resultPower >= target.DetectionDifficulty)
					return (KnownObjectForTarget(target).CurrentStatus != DetectionStatus.Acquired ?
						factorInDropOffRange(target, distance, DetectionStatus.Detected) :
						DetectionStatus.Acquired);
				if (resultPower >= target.SemiDetectionDifficulty)
					return DetectionStatus.SemiDetected;
			}

			return DetectionStatus.NotDetected;
		}

		private float SoiMod(RadarTarget target)
		{
			// Returns 0 only for the body this ship's steering references, when that body is
			// flagged to hide while inside its sphere of influence.
			var refBody = steering == null ? null : steering.getReferenceBody();
			if (refBody == null) return 1;
			var targetOfBody      = refBody.GetComponent<RadarTarget>();
			return targetOfBody != null && target == targetOfBody && target.hideWhenInsideSOI ? 0 : 1;
		}

		/// <summary>
		/// Returns 0 if the sensor sits in a condition that cannot see outside and the target lies
		/// outside it. Otherwise it multiplies the range modifiers of conditions at either point,
		/// so 0.5 and 0.8 give 0.4.
		/// </summary>
		private float SpecialConditionsMod(RadarTarget target)
		{
			var soisOfMe = SpecialConditions.SpecialConditionsForPoint(transform.position).ToList();
			var soisOfTarget = SpecialConditions.SpecialConditionsForPoint(target.transform.position);
			var uSum = soisOfMe.Union(soisOfTarget).Distinct();
			var uni =  uSum.ToList(); 
			if (soisOfMe.Any(sc => sc.cannotSeeOutside && !sc.IsPointInside(target.transform.position))) return 0;
			if (uni.Any()) return uni.Select(sc => sc.sensorRangeMod).Aggregate((a, b) => a * b);
			return 1;
		}

		private DetectionStatus CalcDetectionStatusWithPassive(RadarTarget target, float distance)
		{
			// Received noise falls with the square of the distance: noise 100 at distance 10 gives
			// 1.
			var inv   = target.Noise / (distance * distance);
			var debug = debugTarget == target;
			if (debug)
				Debug.Log($"dist: {distance:F}, noise: {inv:F6}, " +
				               $"toSemi: {sensorComponent.passiveSemiDetectionLevel():F6}, " +
				               $"toDetect: {sensorComponent.passiveDetectionLevel():F6}, " +
				               $"toAcqu: {sensorComponent.passiveAcquireLevel():F6}");
			if (inv >= sensorComponent.passiveAcquireLevel()) return DetectionStatus.Acquired;
			if (inv >= sensorComponent.passiveDetectionLevel()) return DetectionStatus.Detected;
			if (inv >= sensorComponent.passiveSemiDetectionLevel()) return DetectionStatus.SemiDetected;
			return DetectionStatus.NotDetected;
		}

		private float CurrentDetectionStatusPowerModifier(RadarTarget target) =>
			KnownObjectForTarget(target).CurrentStatus == DetectionStatus.Acquired
				? sensorComponent.powerModifierForAcquiredTarget()
				: 1;

		private DetectionStatus factorInDropOffRange(RadarTarget target, float distance, DetectionStatus inputStatus)
		{
			// Beyond the drop-off range a result is capped at SemiDetected unless the target is
			// well known.
			return target.IsWellKnown || distance < sensorComponent.dropOffRange() ? inputStatus : DetectionStatus.SemiDetected;
		}

		/// <summary>
		/// Like WasTargetEverAcquired, this goes through KnownObjectForTarget and so adds a
		/// NotDetected entry for a target that has none yet.
		/// </summary>
		public bool IsTargetAcquired(RadarTarget target) => KnownObjectForTarget(target).CurrentStatus == DetectionStatus.Acquired;
		
		public bool WasTargetEverAcquired(RadarTarget target) => KnownObjectForTarget(target).BestStatus == DetectionStatus.Acquired;

		/// <summary>
		/// Does not create an entry; an unknown target simply counts as not detected.
		/// </summary>
		public bool IsTargetDetected(RadarTarget target)
		{
			var knownObject = directlyDetectedObjects.FirstOrDefault(ko => ko.RadarTarget == target);
			if (knownObject == null) return false;
			return knownObject.CurrentStatus == DetectionStatus.Acquired || knownObject.CurrentStatus == DetectionStatus.Detected;
		}
		
		public KnownObject ForceDetectObject(RadarTarget target)
		{
			// Searches KnownObjects, so an object already held by the network is upgraded in place
			// instead of being duplicated.
			var existing = KnownObjects.FirstOrDefault(ko => ko.RadarTarget == target);
			
			if (existing != null)
			{
				existing.setCurrentStatus(DetectionStatus.Acquired);
				existing.setBestStatus(DetectionStatus.Acquired);
				return existing;
			}

			// The new object goes into the local list only; KnownObjectForTarget finds it there
			// later and caches it.
			var newKnownObject = new KnownObject(target, DetectionStatus.Acquired, DetectionStatus.Acquired, GetComponentInChildren<BaseCommsComponent>(), Optional<Vector3>.Empty);
			directlyDetectedObjects.Add(newKnownObject);
			return newKnownObject;
		}
				
		private IEnumerator SlowLoop()
		{
			while (true)
			{
				if (sensorComponent == null || !enabled)
				{
					yield return new WaitForSeconds(1);
					continue;
				}

				{
					// Fade events are raised before the blips are removed, so listeners still see
					// them in the list.
					var fadedBlips = noiseBlips.Where(b => Time.time > b.FadeTime).ToList();
					fadedBlips.ForEach(blip => RaiseNoiseBlipFadeEvent?.Invoke(this, blip));
					noiseBlips.RemoveAll(fadedBlips.Contains);
				}
				{
					var newBlips = generateSemiDetectionAndNoiseBlips().ToList();
					newBlips.ForEach(blip => RaiseNoiseBlipAppearEvent?.Invoke(this, blip));
					noiseBlips.AddRange(newBlips);
				}
				yield return new WaitForSeconds(0.1f);
			}
		}

		private IEnumerable<NoiseBlip> generateSemiDetectionAndNoiseBlips()
		{
			var ret = new List<NoiseBlip>();
			// Ambient noise is the sum of the reference body's noise, the special-condition noise
			// at the sensor and the ship's own radar noise, with each missing part counted as 0.
			var vicinityNoise = steering.ToOptional()
				                    .Select(st => st.getReferenceBody())
				                    .Select(b => b.GetComponent<RadarTarget>())
				                    .Select(t => t.Noise)
				                    .OrElse(0) +
			                    SpecialConditions.SpecialConditionsForPoint(transform.position).SumOrZero(sc => sc.NoiseAtPoint(transform.position)) +
			                    GetComponent<RadarTarget>().ToOptional().Select(rt => rt.Noise).OrElse(0);
			
			var noiseChance = sensorComponent.noiseBlipChance().Evaluate(vicinityNoise); 
			if (Random.value < noiseChance)
			{
				// A pure noise blip is placed at a random point within 100000 units and lasts 1 to
				// 8 seconds.
				var exactPosition = Random.insideUnitSphere * 100000 + transform.position;
				ret.Add(new NoiseBlip(exactPosition, Time.time + Random.Range(1f, 8f), null));
			}

			if (Random.value < sensorComponent.semiDetectionBlipChance())
			{
				// Candidates are semi-detected targets that were never acquired and have no blip
				// showing. One is picked at random and gets a blip lasting 5 to 10 seconds.
				var targets = directlyDetectedObjects
					.Where(ko =>
						ko.CurrentStatus == DetectionStatus.SemiDetected &&
						ko.BestStatus != DetectionStatus.Acquired &&
						noiseBlips.All(b => b.Target != ko.RadarTarget.gameObject))
					.Select(ko => ko.RadarTarget).ToList();
				if (targets.Count > 0)
				{
					var target = targets[Random.Range(0, targets.Count)];
					ret.Add(new NoiseBlip(target.transform.position, Time.time + Random.Range(5f, 10f), target.gameObject));
				}
			}

			return ret;
		}

		/// <summary>
		/// On a tie b is returned, since IsBetterStatus is strict.
		/// </summary>
		public static DetectionStatus BetterStatus(DetectionStatus a, DetectionStatus b)
		{
			return IsBetterStatus(a, b) ? a : b;
		}

		public static bool IsBetterStatus(DetectionStatus a, DetectionStatus b)
		{
			// Example: IsBetterStatus(Acquired, Detected) compares index 2 < 3, so it is true.
			return detectionStatusOrder.IndexOf(b) < detectionStatusOrder.IndexOf(a);
		}

		public static int StatusOrdinal(DetectionStatus status) => detectionStatusOrder.IndexOf(status);

		private KnownObject KnownObjectForTarget(RadarTarget target)
		{
			// The cache is checked first; on a miss the list is scanned and, if needed, a
			// NotDetected entry is created. Either result is then cached.
			if (kosForRadarTarget.ContainsKey(target)) return kosForRadarTarget[target];
			var ret = directlyDetectedObjects.FirstOrDefault(ko => ko.RadarTarget == target).ToOptional()
			                                 .OrElseTake(() =>
			                                 {
				                                 var created = new KnownObject(target, DetectionStatus.NotDetected,
				                                                               DetectionStatus.NotDetected,
				                                                               GetComponentInChildren<BaseCommsComponent>(),
				                                                               Optional<Vector3>.Empty);
				                                 directlyDetectedObjects.Add(created);
				                                 return created;
			                                 });
			if (ret != null) kosForRadarTarget.Add(target, ret);
			return ret;
		}
	}
}
