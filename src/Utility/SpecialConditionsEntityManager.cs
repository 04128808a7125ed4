/*
 * Answers which special-condition areas cover a world point by snapping the point to a 500-unit
 * grid cell and caching one background job per cell. The first query for a cell schedules a
 * parallel job that tests each condition's sphere against the cell centre. Queries return an empty
 * array until that job completes; after that, the hits, filtered by any custom shape, are stored
 * and returned. Registering or unregistering a condition clears the cache, so cells are
 * recomputed, and recentring shifts the grid through universeOffset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Attributes;
using LORVEVEX.OuterSpace;
using UniRx;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace LORVEVEX.Utility {

    public class SpecialConditionsEntityManager : EntityManager<SpecialConditions> {
        
        private readonly Dictionary<Vector3Int, ScForPointResult> scForPointCache = new Dictionary<Vector3Int, ScForPointResult>();
        private readonly Queue<SpecialConditions> scsToPaint = new Queue<SpecialConditions>();
        private readonly Queue<SpecialConditions> scsToRemove = new Queue<SpecialConditions>();
        
        private static readonly SpecialConditions[] EmptyArray = new SpecialConditions[0];

        private static readonly int CELL_SIZE = 500;

        private static readonly int MAP_SIZE_X = 400;
        private static readonly int MAP_SIZE_Y = 50;
        private static readonly int MAP_SIZE_Z = 400;
        
        private Vector3 universeOffset = Vector3.zero;

        private Coroutine paintRoutine;
        
        [VisibleForTesting] 
        public bool HasPendingTasks => scForPointCache.Values.Any(sc => sc.IsPending);
        
        public override IEnumerator Start() {
            // Runs the base Start coroutine to its end first, forwarding each value it yields.
            IEnumerator baseEnum = base.Start();
            while (baseEnum.MoveNext()) {
                yield return baseEnum.Current;
            }
            while (EntityManagers.Instance == null) {
                yield return new WaitForEndOfFrame();
            }
            // When special conditions are disabled, the recentre handler and the quit cleanup are
            // never set up.
            if (EntityManagers.Instance.SpecialConditionsDisabled) {
                yield break;
            }
            EntityManagers.Instance.CenterOfTheUniverseObservable.Subscribe(coi => {
                // Each recentre adds its offset, so tile conversion keeps following the shifted
                // world.
                coi.RaiseUniverseRecenterEvent += (sender, offset) => universeOffset += offset;
            });
            Application.quitting += () => {
                foreach (ScForPointResult sc in scForPointCache.Values) {
                    sc.DisposeJobIfPending();
                }
            };
        }
        
        private static int Half(int x) {
            return x / 2;
        }

        public override void Register(SpecialConditions sc) {
            base.Register(sc);
            foreach (ScForPointResult entry in scForPointCache.Values) {
                entry.DisposeJobIfPending();
            }
            // Cached results index into items by position, so any change to the list makes every
            // cell stale.
            scForPointCache.Clear();
        }

        public override void Unregister(SpecialConditions sc) {
            base.Unregister(sc);
            foreach (ScForPointResult entry in scForPointCache.Values) {
                entry.DisposeJobIfPending();
            }
            scForPointCache.Clear();
        }
        
        private Vector3Int WorldToTile(Vector3 worldPosition) {
            // Centres the grid on tile 200, 25, 200: with a zero offset, x 1240 becomes 1240/500 =
            // 2.48, which rounds to 2, plus 200 gives 202.
            return new Vector3Int(
                Mathf.RoundToInt((worldPosition.x - universeOffset.x) / CELL_SIZE) + Half(MAP_SIZE_X),
                Mathf.RoundToInt((worldPosition.y - universeOffset.y) / CELL_SIZE) + Half(MAP_SIZE_Y),
                Mathf.RoundToInt((worldPosition.z - universeOffset.z) / CELL_SIZE) + Half(MAP_SIZE_Z));
        }

        private Vector3 TileToWorld(Vector3Int tilePosition) {
            // Returns the cell centre, not the queried point: tile x 202 maps back to (202 - 200)
            // * 500 = 1000, so all points in a cell share one result.
            return new Vector3(
                (tilePosition.x - Half(MAP_SIZE_X)) * CELL_SIZE,
                (tilePosition.y - Half(MAP_SIZE_Y)) * CELL_SIZE,
                (tilePosition.z - Half(MAP_SIZE_Z)) * CELL_SIZE) + universeOffset;
        }

        public IEnumerable<SpecialConditions> SpecialConditionsForPoint(Vector3 point) {
            if (EntityManagers.Instance.SpecialConditionsDisabled) {
                return EmptyArray;
            }
            Vector3Int tpos = WorldToTile(point);
            if (IsTileOutsideBounds(tpos)) {
                return EmptyArray;
            }
            if (!scForPointCache.ContainsKey(tpos)) {
                // Takes a snapshot of the current items' positions and radii; results start at
                // zero, which means no hit.
                var job = new SpecialConditionsForPointJob {
                    scPositions = new NativeArray<Vector3>(items.Select(i => i.transform.position).ToArray(), Allocator.TempJob),
                    scRadius = new NativeArray<float>(items.Select(i => i.radius).ToArray(), Allocator.TempJob),
                    targetPosition = TileToWorld(tpos),
                    results = new NativeArray<int>(items.Count, Allocator.TempJob, NativeArrayOptions.ClearMemory),
                };
                scForPointCache[tpos] = new ScForPointResult(job, items.Count);
            }
            // On the first call for a cell this is empty unless the job has already finished.
            return scForPointCache[tpos].ProcessAndGetCurrentResult(items);
        }

        private static bool IsTileOutsideBounds(Vector3Int tile) {
            // Tiles 0 to 399 in x and z cover cell centres from -100000 to 99500 world units
            // around the offset.
            return tile.x < 0 || tile.x >= MAP_SIZE_X || tile.y < 0 || tile.y >= MAP_SIZE_Y || tile.z < 0 || tile.z >= MAP_SIZE_Z;
        }

        /// <summary>
        /// Owns one scheduled job and its native arrays until the result is read or disposed; after
        /// that, only the stored array remains.
        /// </summary>
        private class ScForPointResult {

            private static readonly SpecialConditions[] EmptyArray = new SpecialConditions[0];
            
            private readonly SpecialConditionsForPointJob job;
            private readonly JobHandle jobHandle;

            public bool IsPending => !jobHandle.IsCompleted;

            private SpecialConditions[] scsAtPoint;
            bool resultHandled;

            public ScForPointResult(SpecialConditionsForPointJob job, int itemsCount) {
                this.job = job;
                scsAtPoint = EmptyArray;
                jobHandle = job.Schedule(itemsCount, 5);
            }

            public SpecialConditions[] ProcessAndGetCurrentResult(List<SpecialConditions> items) {
                // Does not block: an unfinished job yields an empty array for now.
                if (!jobHandle.IsCompleted) {
                    return EmptyArray;
                }
                if (!resultHandled) {
                    // Complete is needed before the main thread reads results; here it returns at
                    // once because the job is done.
                    jobHandle.Complete();
                    // Nonzero slots hold index + 1: results 0, 2, 0, 4 give items[1] and items[3].
                    // The indices match because any change to items clears the cache first.
                    scsAtPoint = job.results
                        .Where(index => index > 0)
                        .Select(index => items[index - 1])
                        .Where(sc => sc.CustomShape == null || sc.CustomShape.IsPointInside(job.targetPosition))
                        .ToArray();
                    resultHandled = true;
                    job.Dispose();
                }
                return scsAtPoint;
            }

            public void DisposeJobIfPending() {
                // Also handles a job that finished but was never read; Complete waits for a
                // running job so its arrays are not freed while in use.
                if (!resultHandled) {
                    jobHandle.Complete();
                    job.Dispose();
                    resultHandled = true;
                }
            }
        }
        
        struct SpecialConditionsForPointJob : IJobParallelFor {
            
            [ReadOnly] public NativeArray<Vector3> scPositions;
            [ReadOnly] public NativeArray<float> scRadius;
            
            [ReadOnly] public Vector3 targetPosition;
            
            [WriteOnly] public NativeArray<int> results;

            public void Execute(int i) {
                if (Vector3.Distance(scPositions[i], targetPosition) <= scRadius[i]) {
                    results[i] = i + 1; // 0 is empty
                }
            }

            public void Dispose() {
                scRadius.Dispose();
                scPositions.Dispose();
                results.Dispose();
            }
        }
    }
}
