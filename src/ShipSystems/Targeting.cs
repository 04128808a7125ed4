/*
 * Keeps this ship's current target and lets the player cycle through known objects in three ranked
 * lists: all candidates, attackers, and objects under the gun crosshair. Each cycle refreshes the
 * chosen TargetList from the sensor's known objects, sorts it best-first with a TargetComparer
 * score, and steps a cursor to the next entry that differs from the current target. Assigning
 * Target moves the damage-taken handler to the new target and raises RaiseTargetChangedEvent.
 * Subsystem cycling walks the target's Damage subsystems and skips destroyed ones. The lists are
 * created in Start, so the Next* methods need Start to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipSystems.Weapons;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using JetBrains.Annotations;
using UnityEngine;

namespace LORVEVEX.ShipSystems
{
    /// <summary>
    /// Pairs a known object with one of its subsystems; Subsystem may be null when the whole object
    /// is meant.
    /// </summary>
    public struct TargetChangedEvent
    {
        [CanBeNull] public Damage.Subsystem Subsystem { get; set; }
        public KnownObject Target { get; set; }
    }

    [RequireComponent(typeof(Steering))]
    public class Targeting : MonoBehaviour
    {
        /// <summary>
        /// When set, LateUpdate cycles the full list once and clears the flag.
        /// </summary>
        private bool newTargetRequested;
        [SerializeField] private Guns guns;
        private Sensor sensor;
        private Damage damage;
        /// <summary>
        /// This ship's own radar identity; its race keeps same-race ships out of the attacker list.
        /// </summary>
        private RadarTarget myself;
        private KnownObject target;
        public Guns Guns => guns;

        /// <summary>
        /// Used by CrosshairsTargetComparer to tell whether a candidate lies behind the camera.
        /// </summary>
        Camera TargetingCamera => EntityManagers.Instance.starshipCameraControl.Camera;

        /// <summary>
        /// Cleared whenever ChangeTarget picks a different object, and when the selected subsystem
        /// is found destroyed after the target takes damage.
        /// </summary>
        private Damage.Subsystem targetSubsystem;
        TargetComparer standardTargetComparer;
        CrosshairsTargetComparer crosshairsTargetComparer;

        /// <summary>
        /// Each list keeps its own cursor, so cycling one list does not move the position in the
        /// others.
        /// </summary>
        private TargetList allTargets;
        private TargetList attackerTargets;
        private TargetList crosshairsTargets;
        /// <summary>
        /// Found in Awake with GetYoungestComponentInParents; this class only exposes it through
        /// ParentTargeting.
        /// </summary>
        private Targeting parentTargeting;

        public event EventHandler<KnownObject> RaiseTargetChangedEvent;
        public event EventHandler<Damage.Subsystem> RaiseTargetSubsystemChangedEvent;
        public Damage.Subsystem TargetSubsystem => targetSubsystem;
        public Targeting ParentTargeting => parentTargeting;

        public KnownObject Target
        {
            get { return target; }
            set
            {
                // Detaches OnTargetDamaged from the Damage of the outgoing target, reached through
                // its RadarTarget components.
                InstantOptional<KnownObject>.FromNullable(target).Select(ko => ko.RadarTarget).Select(t => t.Components).Select(c => c.Damage).IfPresent(d => d.RaiseDamageTakenEvent -= OnTargetDamaged);
                var oldTarget = target;
                target = value;
                // Listeners are notified, and the handler is attached to the new target, only when
                // the reference actually changes.
                if (target != oldTarget)
                {
                    OnTargetChanged();
                    InstantOptional<KnownObject>.FromNullable(target).Select(ko => ko.RadarTarget).Select(t => t.Components).Select(c => c.Damage)
                        .IfPresent(d => d.RaiseDamageTakenEvent += OnTargetDamaged);
                }
            }
        }

        /// <summary>
        /// Components are gathered here so that Start, which builds comparers from guns and uses
        /// myself and damage in the attacker filter, finds them set.
        /// </summary>
        private void Awake()
        {
            sensor = GetComponent<Sensor>();
            myself = GetComponent<RadarTarget>();
            damage = GetComponent<Damage>();
            parentTargeting = transform.GetYoungestComponentInParents<Targeting>();
        }

        private void Start()
        {
            standardTargetComparer = new TargetComparer(gameObject, guns);
            crosshairsTargetComparer = new CrosshairsTargetComparer(this);
            allTargets = new TargetList(standardTargetComparer);
            // Keeps only objects of another race whose radar target appears in this ship's list of
            // attackers.
            attackerTargets = new TargetList(standardTargetComparer,
                t => t.Race != myself.race && damage.Attackers.Contains(t.RadarTarget));
            // With no guns assigned IsInCrosshair rejects every object, so this list stays empty.
            crosshairsTargets = new TargetList(crosshairsTargetComparer, IsInCrosshair);
            // Subscribed for the component's lifetime and removed again in OnDestroy.
            EntityManagers.Instance.RaiseRadarTargetDestroyedEvent += RadarTargetDestroyed;
        }

        bool IsInCrosshair(KnownObject t)
        {
            return guns != null && guns.IsInCrosshair(t);
        }

        void LateUpdate()
        {
            // Per-frame targeting runs only on the object that is the current player ship.
            if (EntityManagers.Instance == null || !EntityManagers.Instance.PlayerShipPresent ||
                EntityManagers.Instance.PlayerShip != gameObject)
            {
                return;
            }
            
            // A target whose radar target hides while inside its sphere of influence is dropped
            // once this ship enters that sphere.
            if (Target != null && Target.RadarTarget.hideWhenInsideSOI && Target.RadarTarget.GetComponent<SphereOfInfluence>().isPointInside(transform.position))
            {
                // Assigns the field directly, bypassing the setter, and raises the change event in
                // the next line.
                target = null;
                OnTargetChanged();
            }

            if (newTargetRequested)
            {
                ChangeTarget(allTargets);
                newTargetRequested = false;
            }
        }

        private void OnTargetChanged()
        {
            RaiseTargetChangedEvent?.Invoke(this, target);
        }

        /// <summary>
        /// Runs after any damage to the target; a selected subsystem that has become destroyed is
        /// deselected.
        /// </summary>
        private void OnTargetDamaged(object sender, DamageResult dmgResult)
        {
            if (targetSubsystem == null)
            {
                return;
            }

            if (targetSubsystem.IsDestroyed)
            {
                targetSubsystem = null;
            }
        }

        public void NextTarget()
        {
            ChangeTarget(allTargets);
        }

        public void NextAttackerTarget()
        {
            ChangeTarget(attackerTargets);
        }

        public void NextCrosshairsTarget()
        {
            ChangeTarget(crosshairsTargets);
        }

        public void NextSubsystem()
        {
            // Subsystems can be cycled only on a target that is currently detected or acquired and
            // still alive.
            if (target == null || target.CurrentStatus != DetectionStatus.Detected && target.CurrentStatus != DetectionStatus.Acquired ||
                target.RadarTarget.IsDestroyed)
            {
                return;
            }

            Damage.Subsystem foundSubsystem = DoTargetNextSubsystem();
            if (foundSubsystem != null)
            {
                Debug.Log($"Targeted subsystem: {foundSubsystem}");
            }

            // A null result also counts as a change, so a selected subsystem that can't be
            // replaced is cleared and listeners are told.
            if (foundSubsystem != targetSubsystem)
            {
                targetSubsystem = foundSubsystem;
                RaiseTargetSubsystemChangedEvent?.Invoke(this, targetSubsystem);
            }
        }

        /// <summary>
        /// Starts after the selected subsystem, or at the first one when none is selected, and
        /// steps by key through the target's subsystems until it finds one not destroyed. With A, B
        /// and C, A selected and B destroyed, the first try is B, which is skipped, and C is
        /// returned. The retry count is capped at the number of subsystems, so the loop ends and
        /// returns null when every one tried is destroyed.
        /// </summary>
        private Damage.Subsystem DoTargetNextSubsystem()
        {
            Damage damage = target.RadarTarget.Components.Damage;
            Damage.Subsystem firstTry = targetSubsystem == null
                ? damage.FirstSubsystem
                : damage.NextSubsystem(targetSubsystem.Key);
            if (firstTry == null)
            {
                return null;
            }

            Damage.Subsystem nextTry = firstTry;
            int maxPossibleRetries = damage.Subsystems.Count;
            for (int retry = maxPossibleRetries; retry > 0; retry--)
            {
                if (!nextTry.IsDestroyed)
                {
                    return nextTry;
                }

                nextTry = damage.NextSubsystem(nextTry.Key);
            }

            return null;
        }

        private void ChangeTarget([NotNull] TargetList targetList)
        {
            // Candidates are objects that are alive, are not this ship, and are either currently
            // detected or acquired, or still have a ghost position.
            targetList.RefreshTargets(sensor.KnownObjects.Where(ko => !ko.RadarTarget.IsDestroyed && ko.RadarTarget.gameObject != gameObject).Where(ko => ko.GhostPosition.HasValue || ko.CurrentStatus == DetectionStatus.Detected || ko.CurrentStatus == DetectionStatus.Acquired));
            var currentTarget = target;
            var nextTarget = targetList.NextTarget(currentTarget);
            // The subsystem is kept only when the list hands back the same object, for example
            // when it is the only candidate.
            if (nextTarget != currentTarget)
            {
                targetSubsystem = null;
            }
            // Through the setter, so the damage handler moves to the new target and listeners hear
            // of the change.
            Target = nextTarget;
        }

        private void OnDestroy()
        {
            if (EntityManagers.Instance != null)
            {
                EntityManagers.Instance.RaiseRadarTargetDestroyedEvent -= RadarTargetDestroyed;
            }
        }

        /// <summary>
        /// Clears the target through the setter when the globally destroyed radar target is the one
        /// being tracked.
        /// </summary>
        private void RadarTargetDestroyed(object sender, RadarTarget destroyedTarget)
        {
            if (Target == null || destroyedTarget != Target.RadarTarget)
            {
                return;
            }

            Target = null;
        }

        /// <summary>
        /// Removes the sphere's own radar target when it is set to hide from ships inside it;
        /// otherwise the same array is returned unchanged.
        /// </summary>
        public static RadarTarget[] filterTargetsToRespectSoiSettings(SphereOfInfluence mySoi, RadarTarget[] targetsToFilter)
        {
            if (mySoi != null && mySoi.GetComponent<RadarTarget>() != null && mySoi.GetComponent<RadarTarget>().hideWhenInsideSOI)
            {
                return targetsToFilter.Where(t => t != mySoi.GetComponent<RadarTarget>()).ToArray();
            }

            return targetsToFilter;
        }

        /// <summary>
        /// If any condition blinds the ship to the outside, only targets whose effective position
        /// lies inside at least one of the given conditions survive. An empty list leaves the
        /// targets unchanged.
        /// </summary>
        public static IEnumerable<KnownObject> filterTargetsToRespectSpecialConditions(List<SpecialConditions> mySpecialConditions, IEnumerable<KnownObject> targetsToFilter)
        {
            if (mySpecialConditions.Any(sc => sc.cannotSeeOutside))
            {
                return targetsToFilter.Where(t => mySpecialConditions.Any(sc => sc.IsPointInside(t.EffectivePosition)));
            }

            return targetsToFilter;
        }

        /// <summary>
        /// Orders objects by an integer score in which higher means more preferable; TargetList
        /// sorts by it in descending order.
        /// </summary>
        public class TargetComparer : IComparer<KnownObject>
        {
            private readonly GameObject myObject;
            private readonly Guns guns;

            public TargetComparer(GameObject myObject, Guns guns)
            {
                this.myObject = myObject;
                this.guns = guns;
            }

            public int Compare(KnownObject x, KnownObject y)
            {
                return score(x).CompareTo(score(y));
            }

            /// <summary>
            /// Penalties for unknown race (-200000) and own race (-100000) dominate, distance costs
            /// one point per whole unit, and bonuses are added for starships (+3000 when the guns
            /// prefer them), attackers (+5000) and shooters (+5000). A same-race attacker 1200
            /// units away that is not a starship scores -100000 - 1200 + 5000 = -96200.
            /// </summary>
            protected virtual int score(KnownObject knownObject)
            {
                int scoreForTarget = 0;
                RadarTarget target = knownObject.RadarTarget;
                if (target.race == Race.UNKNOWN)
                {
                    scoreForTarget -= 200000;
                }

                if (target.race == myObject.GetComponentInParent<RadarTarget>().race)
                {
                    scoreForTarget -= 100000;
                }

                scoreForTarget -= Mathf.FloorToInt(Vector3.Distance(myObject.transform.position, target.transform.position));
                // When the guns prefer starships, every candidate needs a Steering component for
                // this check.
                if (guns != null && guns.PreferStarships && target.GetComponent<Steering>().isStarship)
                {
                    scoreForTarget += 3000;
                }

                if (myObject.GetComponentInParent<Damage>().Attackers.Contains(target))
                {
                    scoreForTarget += 5000;
                }

                //bullets related
                HashSet<Bullet> bulletsForTarget =
                    EntityManagers.Instance.bullets.BulletsForTarget(myObject
                        .GetComponentInParent<RadarTarget>());
                // Bullets aimed at this ship earn their owners the shooter bonus, which stacks
                // with the attacker bonus.
                if (bulletsForTarget != null)
                {
                    if (bulletsForTarget.Select(b => b.Owner).Contains(knownObject.RadarTarget))
                    {
                        scoreForTarget += 5000;
                    }
                }

                //--end of bullets related
                return scoreForTarget;
            }
        }

        /// <summary>
        /// Ranks by the base score minus a crosshair penalty: -10000 for objects behind the camera,
        /// otherwise up to -1000 scaled by the distance from the crosshair.
        /// </summary>
        public class CrosshairsTargetComparer : TargetComparer
        {
            private readonly Targeting targeting;

            public CrosshairsTargetComparer(Targeting targeting) : base(targeting.gameObject, targeting.guns)
            {
                this.targeting = targeting;
            }

            protected override int score(KnownObject knownObject)
            {
                var target = knownObject.RadarTarget;
                int baseScore = base.score(knownObject);
                // A negative z from WorldToScreenPoint means the point is behind the camera.
                if (targeting.TargetingCamera.WorldToScreenPoint(target.transform.position).z < 0)
                {
                    return baseScore - 10000;
                }

                // A distance of 0.25 costs round(250) = 250 points.
                return baseScore - Mathf.RoundToInt(targeting.guns.DistanceFromCrosshair01(knownObject) * 1000f); // 1000 ... 0
            }
        }

        /// <summary>
        /// Holds a best-first snapshot of the candidates and a cursor into it; the cursor resets
        /// only when the snapshot's contents or order change, so repeated calls walk down the
        /// ranking.
        /// </summary>
        private class TargetList
        {
            private KnownObject[] targets;
            private int currentIndex;
            private readonly Predicate<KnownObject> filterFunction;
            private readonly TargetComparer targetComparer;

            public TargetList([NotNull] TargetComparer targetComparer, Predicate<KnownObject> filterFunction = null)
            {
                this.filterFunction = filterFunction ?? (ko => true);
                this.targetComparer = targetComparer;
                Initialize(new KnownObject[0]);
            }

            private void Initialize(KnownObject[] newTargets)
            {
                targets = newTargets;
                currentIndex = -1;
            }

            [CanBeNull]
            public KnownObject NextTarget(KnownObject currentTarget)
            {
                // An empty list yields null, and a single entry is returned even when it is
                // already the current target.
                if (!targets.Any())
                {
                    return null;
                }

                if (targets.Length == 1)
                {
                    return targets[0];
                }

                // Advances with wrap-around and skips the current target: with [A, B, C], cursor
                // -1 and current A, index 0 holds A and is skipped, so B at index 1 is returned.
                do
                {
                    currentIndex = (currentIndex + 1) % targets.Length;
                } while (targets[currentIndex] == currentTarget);

                return targets[currentIndex];
            }

            public void RefreshTargets([NotNull] IEnumerable<KnownObject> newTargetsRaw)
            {
                // Filters, then sorts best-first. SequenceEqual compares order as well as
                // membership, so a change in ranking, such as distances shifting, also resets the
                // cursor to -1.
                var newTargetsArray = newTargetsRaw.Where(filterFunction.Invoke).OrderByDescending(t => t, targetComparer).ToArray();
                if (newTargetsArray.SequenceEqual(targets))
                {
                    return;
                }

                Initialize(newTargetsArray);
            }
        }
    }
}
