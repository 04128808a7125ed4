/*
 * Builds patrol routes as chains of points, each chosen as the best of random candidates near the
 * previous point. CreatePatrol refills one reused list, so a later call clears what an earlier
 * call returned. Candidates within 200 of any route point score -1, and the rest are scored by
 * PatrolPointScore. RandomInitialPoint picks a start near the borders in the same best-of-many
 * way.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.ProjectAI {
    public class PatrolRouteCreator {

        private readonly AntaranState antaranState;
        private readonly List<Vector3> points = new List<Vector3>();
        
        public PatrolRouteCreator(AntaranState antaranState) {
            this.antaranState = antaranState;
        }

        public IEnumerable<Vector3> CreatePatrol(Vector3 startingPoint, int pointCount) {
            points.Clear();
            points.Add(startingPoint);
            
            while (pointCount-- > 0) {
                points.Add(GeneratePoint(points.Last()));
            }
            
            return points;
        }

        private Vector3 GeneratePoint(Vector3 previousPoint) {
            // bestScore starts at -1 and the comparison is strict, so rejected candidates never
            // win. If all 300 are rejected, previousPoint itself is appended again.
            var bestScore = -1;
            var bestPoint = previousPoint;
            const int TRIES = 300;
            for (var i = 0; i < TRIES; ++i) {
                // Candidates lie within 300 units in the XZ plane and keep the previous point's Y.
                var point = previousPoint + Random.insideUnitCircle.ToVector3XZ() * 300f;
                var score = PointScore(point);
                
                if (score > bestScore) {
                    bestScore = score;
                    bestPoint = point;
                }
            }

            return bestPoint;
        }

        private int PointScore(Vector3 point) {
            if (points.Any(p => Vector3.Distance(p, point) < 200.0f)) {
                return -1;
            }

            return PatrolPointScore(point, antaranState);
        }

        public static Vector3 RandomInitialPoint(AntaranState antaranState) {
            var bestPoint = Vector3.zero;
            // Starting at 0 with a strict comparison means only a positive score replaces the
            // default, so Vector3.zero is returned when none is found.
            var bestScore = 0;
            for (int i = 0; i < 1000; ++i) {
                var point = antaranState.Intel.RandomPointNearBorders(150);
                int score = PatrolPointScore(point, antaranState);

                if (score > bestScore) {
                    bestScore = score;
                    bestPoint = point;
                }
            }
            return bestPoint;
        }

        private static int PatrolPointScore(Vector3 point, AntaranState antaranState) {
            // Points more than 300 from the borders are rejected. Otherwise the score is the
            // rounded distance to the closest covering station, for example 412.6 becomes 413.
            if (antaranState.Intel.DistanceFromAntaranBorders(point) > 300) {
                return -1;
            }
            var result = 0;
            result += Mathf.RoundToInt(antaranState.Intel.DistanceToClosestScannerStationInRange(point));
            return result;
        }
    }
}
