/*
 * Player ship AI for a tech demo scenario that works around a pirate destroyer. While the pirate
 * base still has attack-wave fighters, targets near the destroyer are filtered out. During that
 * phase an evade behaviour is spawned whenever the destroyer comes within 400 units. Once the base
 * spawner is complete and no known object belongs to an attack wave, the ship switches for good to
 * targeting only the destroyer and stops evading it.
 */
using System.Linq;
using LORVEVEX.AI;
using LORVEVEX.ScenarioSpecific.WaveSpawning;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.ScenarioSpecific
{
    [RequireComponent(typeof(DamageRelated.Damage))]
    [RequireComponent(typeof(ShipSystems.Targeting))]
    public class TechDemo3PlayerShipAI : ShipAI
    {
        [SerializeField] private Transform pirateDestroyer, lightDestroyer;
        [SerializeField] private TechDemo3SpawnScouts pirateBaseSpawner;
        
        private const float DESTROYER_AVOID_DISTANCE = 400f;
        private const float LIGHT_DESTROYER_MAX_DISTANCE = 15000f;

        /// <summary>
        /// Set once in Update and never cleared in this class. It switches targeting to the
        /// destroyer and blocks the evade behaviour from spawning.
        /// </summary>
        private bool isRanOutOfTargets;
        
        public bool IsRunningAwayFromDestroyer { get; private set; }
        
        public Transform LightDestroyer
        {
            get => lightDestroyer;
            set => lightDestroyer = value;
        }
        
        public class RunAwayFromDestroyerBehavior : LORVEVEX.AI.Behaviors.EvadeBehavior
        {
            /// <summary>
            /// Adds the behaviour as a component and returns it when the conditions hold, otherwise null.
            /// </summary>
            public static RunAwayFromDestroyerBehavior TrySpawn(BehaviorDrivenAI bdai)
            {
                if (!(bdai is TechDemo3PlayerShipAI ai))
                    return null;

                // Spawns only when no instance already exists on the ship, so repeated calls do
                // not stack components.
                if (ai.GetComponent<RunAwayFromDestroyerBehavior>() == null &&
                    !ai.isRanOutOfTargets &&
                    ai.pirateDestroyer != null &&
                    ai.pirateDestroyer.DistanceTo(ai) < DESTROYER_AVOID_DISTANCE)
                {
                    ai.trace(typeof(RunAwayFromDestroyerBehavior), "spawning");
                    var rafdb = ai.gameObject.AddComponent<RunAwayFromDestroyerBehavior>();
                    rafdb.target = ai.pirateDestroyer;
                    rafdb.ai = ai;
                    return rafdb;
                }

                return null;
            }

            public override bool IsComplete()
            {
                // A missing, inactive or distant destroyer ends the evasion. The 400-unit
                // threshold matches the spawn condition.
                if (target == null
                    || !target.gameObject.activeInHierarchy
                    || target.DistanceTo(ai) > DESTROYER_AVOID_DISTANCE)
                {
                    ai.trace(this, "complete");
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Uses int.MaxValue so that no integer priority can exceed it.
            /// </summary>
            public override int Priority() => int.MaxValue;
            public override string Name => "Running away from pirate destroyer";
        }

        protected override void Start()
        {
            base.Start();
            // Lists the evade behaviour by full type name in additionalBehaviorNames, replacing
            // any earlier value.
            additionalBehaviorNames = new string[] {typeof(RunAwayFromDestroyerBehavior).FullName};
        }

        public override System.Func<ShipSystems.KnownObject, bool> TargetFilter()
        {
            if (isRanOutOfTargets)
                return ko => ko.RadarTarget.transform == pirateDestroyer;
            
            if (pirateDestroyer != null)
                return ko => Vector3.Distance(ko.RadarTarget.transform.position, pirateDestroyer.position) > DESTROYER_AVOID_DISTANCE;
            
            return base.TargetFilter();
        }

        private static bool IsFighterFromPirateBase(ShipSystems.KnownObject target)
        {
            return target.RadarTarget.GetComponent<IsPartOfAttackWave>() != null;
        }

        private void Update()
        {
            IsRunningAwayFromDestroyer = false;
            
            if (!isRanOutOfTargets
                && pirateBaseSpawner.IsComplete
                && !Sensor.KnownObjects.Any(IsFighterFromPirateBase))
            {
                isRanOutOfTargets = true;
            }

            base.Update();
        }
    }
}
