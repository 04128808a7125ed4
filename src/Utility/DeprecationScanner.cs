/*
 * At Start, gathers every MonoBehaviour type from its own assembly whose namespace starts with
 * LORVEVEX. A coroutine then walks that list repeatedly. Instances of types marked deprecated are
 * reported. For other types, each deprecated field is compared with its type's default on every
 * instance. Work is spread across frames by a five-millisecond budget measured with the shared
 * stopwatch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using LORVEVEX.Attributes;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace LORVEVEX.Utility
{
    /// <summary>
    /// Editor-only: keeps warning about scripts marked LorvevexDeprecated in the scene, and about
    /// deprecated fields that hold a non-default value.
    /// </summary>
    public class DeprecationScanner : MonoBehaviour
    {
        private const long MILLISECOND_BUDGET = 5;
        [SerializeField] private bool triggerScan;
        private readonly Stopwatch stopwatch = new Stopwatch();
        private List<Type> allLorvevexScripts;
        private float nextScanTime;

        private void Start()
        {
            // In player builds the component turns itself off and never starts the scan.
            if (!Application.isEditor)
            {
                enabled = false;
                return;
            }

            allLorvevexScripts = GetType().Assembly.GetTypes()
                .Where(t => t.Namespace != null && t.Namespace.StartsWith("LORVEVEX"))
                .Where(t => t.IsSubclassOf(typeof(MonoBehaviour)))
                .ToList();

            StartCoroutine(ScanAllTypes());
        }

        private IEnumerator ScanAllTypes()
        {
            // Converts 5 ms to stopwatch ticks: with a Frequency of 10,000,000 ticks per second,
            // the budget is 50,000 ticks.
            var tickBudget = (long) (Stopwatch.Frequency * MILLISECOND_BUDGET / 1000f);
            while (true)
            {
                stopwatch.Restart();
                foreach (var type in allLorvevexScripts)
                {
                    if (type.GetCustomAttribute<LorvevexDeprecated>() != null)
                    {
                        foreach (var behavior in FindObjectsOfType(type))
                        {
                            Debug.LogWarning("Deprecated script " + type.Name + " found in " + behavior.name);
                        }
                    }
                    else
                    {
                        // Pause after the scan budget is used up
                        foreach (var field in type.GetRuntimeFields())
                        {
                            // Once the budget is spent, the coroutine resumes at the end of the
                            // frame with a fresh budget.
                            if (stopwatch.ElapsedTicks >= tickBudget)
                            {
                                yield return new WaitForEndOfFrame();
                                stopwatch.Restart();
                            }

                            if (field.GetCustomAttribute<LorvevexDeprecated>() != null)
                            {
                                var valueType = field.FieldType;
                                // The default to compare against is a new instance for value
                                // types, such as 0 for int or false for bool, and null for
                                // reference types.
                                object defaultValue = valueType.IsValueType ? Activator.CreateInstance(valueType) : null;
                                foreach (var behavior in FindObjectsOfType(type))
                                {
                                    // Pause after the scan budget is used up
                                    if (stopwatch.ElapsedTicks >= tickBudget)
                                    {
                                        yield return new WaitForEndOfFrame();
                                        stopwatch.Restart();
                                    }

                                    // Static Equals compares boxed values by value, so a
                                    // deprecated int field holding 3 is reported as (3 != 0); any
                                    // non-null reference also differs from null.
                                    if (!Equals(field.GetValue(behavior), defaultValue))
                                    {
                                        Debug.LogWarning("Deprecated field " + field.Name + " set in " + behavior.name
                                                         + " " + $"({field.GetValue(behavior)} != {defaultValue})");
                                    }
                                }
                            }
                        }
                    }
                }

                // Between full passes the coroutine waits 5 seconds, reading the same constant as
                // seconds.
                yield return new WaitForSeconds(MILLISECOND_BUDGET);
            }

            // ReSharper disable once IteratorNeverReturns
        }
    }
}
