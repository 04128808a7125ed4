/*
 * Spawns behaviors by type through each type's public static TrySpawn(BehaviorDrivenAI). The first
 * request for a type finds the method by reflection, checks its return type and single parameter,
 * and caches it as a delegate. Later requests invoke the cached delegate directly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace LORVEVEX.AI.Behaviors
{
    public static class BehaviorSpawner
    {
        private static readonly Dictionary<Type, BehaviorSpawnFunc> SpawnerCache = new Dictionary<Type, BehaviorSpawnFunc>();

        private delegate AIBehavior BehaviorSpawnFunc(BehaviorDrivenAI ai);

        public static AIBehavior TrySpawn(Type behaviorType, BehaviorDrivenAI ai)
        {
            if (!SpawnerCache.ContainsKey(behaviorType))
            {
                // The lookup is by name only; the checks below reject wrong signatures with
                // InvalidOperationException.
                var tryMethod = behaviorType.GetMethod("TrySpawn");
                if (tryMethod == null)
                {
                    throw new InvalidOperationException("AIBehavior " + behaviorType.FullName + " is missing an obligatory TrySpawn method");
                }

                if (!typeof(AIBehavior).IsAssignableFrom(tryMethod.ReturnType))
                {
                    throw new InvalidOperationException("AIBehavior " + behaviorType.FullName + " has wrong return type");
                }

                var parameters = tryMethod.GetParameters();
                if (parameters.Length != 1
                    || parameters[0].ParameterType != typeof(BehaviorDrivenAI))
                {
                    throw new InvalidOperationException("AIBehavior " + behaviorType.FullName + " has wrong parameters");
                }

                // A TrySpawn returning a subclass of AIBehavior still binds, because reference
                // return types may be more derived than the delegate's.
                SpawnerCache[behaviorType] = (BehaviorSpawnFunc)Delegate.CreateDelegate(typeof(BehaviorSpawnFunc), tryMethod);
            }

            // Returns null when the behavior declines to spawn.
            return SpawnerCache[behaviorType].Invoke(ai);
        }
    }
}
