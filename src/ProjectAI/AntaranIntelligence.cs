/*
 * Scores and maintains the Antaran AI's patrol routes using the shared AntaranState: its zones,
 * its scanner stations and its priority queue of patrol projects. UpdatePatrolProjects re-scores
 * every non-null project between BeginUpdate and EndUpdate. It then tops the queue up to five
 * projects with routes built by PatrolRouteCreator. A route scores higher the farther its points
 * lie beyond the nearest scanner station's coverage. The distance helpers are what
 * PatrolRouteCreator uses to place points near the borders.
 */
using System;
using System.Linq;
using LORVEVEX.GalaxyView;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility.Linq;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.ProjectAI {
    public class AntaranIntelligence {
        private AntaranState state;
        private const float ASSUMED_PATROL_SHIP_SENSOR_RANGE = 100;

        public AntaranIntelligence(AntaranState state) {
            this.state = state;
        }

        public void UpdatePatrolProjects() {
            state.Projects.BeginUpdate();
            
            state.Projects.Where(p => p != null)
                .ForEach(p => state.Projects.UpdatePriority(p, PatrolProjectScore(p)));
            
            state.Projects.EndUpdate();

            var existingPatrolProjectCount = state.Projects.Count(p => p != null);
            // For example, 3 existing projects give 2 new ones, and 7 give none.
            int numberOfNewPatrolProjectsNeeded = Math.Max(0, 5 - existingPatrolProjectCount);

            for (int i = 0; i < numberOfNewPatrolProjectsNeeded; ++i) {
                var initialPoint = PatrolRouteCreator.RandomInitialPoint(state);
                // CreatePatrol with 5 yields the start plus five generated points, six in all.
                // ToList copies the creator's internal list.
                var p = new PatrolProject(new PatrolRouteCreator(state).CreatePatrol(initialPoint, 5).ToList());
                state.Projects.Add(p, PatrolProjectScore(p));
            }
        }

        private int PatrolProjectScore(PatrolProject project) {
            var result = 0;
            foreach (var point in project.Points) {
                var scannerRangeBenefit = GetPatrolPointScannerRangeBenefit(point);
                // Dividing and then multiplying by the same constant leaves the benefit unchanged,
                // so this adds the benefit rounded to an int, for example 37.6 becomes 38.
                result += Mathf.RoundToInt(scannerRangeBenefit / ASSUMED_PATROL_SHIP_SENSOR_RANGE * ASSUMED_PATROL_SHIP_SENSOR_RANGE);
            }
            // Integer division gives the truncated average per point.
            return result / project.Points.Count;
        }

        /// <summary>
        /// Example with a station radius of 500. At distance 450, a ship reaches 550, giving 50. At
        /// 300 it reaches only 400, giving 0. At 600 the outside branch gives 100 - (500 + 100 -
        /// 600) = 100, which is the distance minus the radius.
        /// </summary>
        private float GetPatrolPointScannerRangeBenefit(Vector3 point) {
            var station = ClosestScannerStation(point);
            var stationDistance = station.transform.DistanceTo(point);
            if (stationDistance < station.ScannerRadius) {
                var newDistance = stationDistance + ASSUMED_PATROL_SHIP_SENSOR_RANGE;
                if (newDistance < station.ScannerRadius) return 0;
                return newDistance - station.ScannerRadius;
            } else {
                var distanceDelta = station.ScannerRadius + ASSUMED_PATROL_SHIP_SENSOR_RANGE - stationDistance;
                return ASSUMED_PATROL_SHIP_SENSOR_RANGE - distanceDelta;
            }
        }

        private ScannerStation ClosestScannerStation(Vector3 point) {
            // Destroyed stations compare equal to null in Unity and are pruned first. First then
            // requires at least one station to remain.
            state.ScannerStations.RemoveAll(s => s == null);
            return state.ScannerStations
                .OrderBy(s => s.transform.DistanceTo(point))
                .First();
        }

        public float DistanceToClosestScannerStationInRange(Vector3 point) {
            state.ScannerStations.RemoveAll(s => s == null);
            // Only stations whose radius covers the point are considered, and MinOrZero is applied
            // to their distances.
            return state.ScannerStations
                .Where(s => s.transform.DistanceTo(point) <= s.ScannerRadius)
                .MinOrZero(s => s.transform.DistanceTo(point));
        }
        
        public float DistanceFromAntaranBorders(Vector3 pointToTest) {
            // The point counts as inside when any zone contains it in the XZ plane, which gives 0.
            // Otherwise the result is the distance to the nearest zone vertex, not to the nearest
            // edge. With no zone points at all, the result is infinity.
            if (state.AllZones.Any(z => z.IsInside(pointToTest.WithoutY()))) {
                return 0;
            }

            var result = float.PositiveInfinity;
            foreach (var zone in state.AllZones) {
                foreach (var point in zone.Points) {
                    var distance = Vector3.Distance(point, pointToTest);
                    if (distance < result) {
                        result = distance;
                    }
                }
            }
            
            return result;
        }

        public Vector3 RandomPointNearBorders(float maxBorderDistance) {
            Rect bounds = new Rect(-2200, 670, 2290, 1630);
            for (int i = 0; i < 1000; ++i) {
                // Candidates are drawn from a disc of radius 3000 around the rect's centre. Only
                // those inside the rect and within maxBorderDistance are kept. After 1000 misses
                // the result is Vector3.zero.
                var point = bounds.center.ToVector3XZ() + (UnityEngine.Random.insideUnitSphere * 3000f).WithY(0);
                if (bounds.Contains(point.WithoutY()) && DistanceFromAntaranBorders(point) <= maxBorderDistance) {
                    return point;
                }
            }

            return Vector3.zero;
        }
    }
}
