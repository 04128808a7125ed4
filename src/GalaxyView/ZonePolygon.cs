/*
 * Treats the points of a LineRenderer as a closed polygon in the XZ plane. IsInside casts a
 * segment from the test point outward and counts how many polygon sides it crosses; an odd count
 * means inside. The sides and the geometric center are built once on first use and cached, so
 * later changes to the line's points are not picked up.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityExtensions;

namespace LORVEVEX.GalaxyView {
    public class ZonePolygon : MonoBehaviour {
        [SerializeField] private LineRenderer pointSource;
        private List<Side> sides = new List<Side>();
        private Vector2? geometricCenter;

        public Vector3[] Points {
            get {
                var result = new Vector3[pointSource.positionCount];
                pointSource.GetPositions(result);
                return result;
            }
        }

        /// <summary>
        /// The plain average of the points, not the area centroid. For example, points (0,0),
        /// (4,0), (4,4), (0,4) and (2,0) average to (2, 1.6). With no points, Average throws
        /// InvalidOperationException.
        /// </summary>
        public Vector2 GeometricCenter {
            get {
                if (!geometricCenter.HasValue) {
                    geometricCenter = CalculateGeometricCenter();
                }
                return geometricCenter.Value;
            }
        }

        private Vector2 CalculateGeometricCenter() {
            return new Vector2(Points.Average(p => p.x), Points.Average(p => p.z));
        }

        void Awake() {
            if (pointSource == null) {
                pointSource = GetComponent<LineRenderer>();
            }
        }

        /// <summary>
        /// pointToTest.x is world x and pointToTest.y is world z, matching the sides built from XZ.
        /// </summary>
        public bool IsInside(Vector2 pointToTest) {
            if (!sides.Any()) {
                BuildSides();
            }

            // The segment runs from the test point diagonally by the bounds' size, padded by
            // OffsetBy(100f, 100f), so it ends outside the polygon for any test point inside the
            // bounds.
            var boundsSize = pointSource.bounds.size.WithoutY();
            var ray = new Side {
                PointA = pointToTest,
                PointB = pointToTest + boundsSize.OffsetBy(100f, 100f)
            };

            var intersections = sides.Count(side => AreIntersecting(side, ray));
            // For example, a point inside a square crosses one side, while a point to its left
            // crosses two sides or none.
            return (intersections & 1) == 1;
        }

        /// <summary>
        /// Evaluates each segment's line equation at both ends of the other segment. The segments
        /// are rejected when both ends lie strictly on the same side of either line, and an end
        /// exactly on a line (value 0) does not reject.
        /// </summary>
        private bool AreIntersecting(Side sideA, Side sideB) {
            var a = sideA.PointA.x;
            var b = sideA.PointA.y;
            var c = sideA.PointB.x;
            var d = sideA.PointB.y;
            var e = sideB.PointA.x;
            var f = sideB.PointA.y;
            var g = sideB.PointB.x;
            var h = sideB.PointB.y;

            float i, k;
            var m = d - b;
            float n;
            var o = a - c;
            float p;
            var q = (c * b) - (a * d);

            i = m * e + o * f + q;
            k = m * g + o * h + q;
            if (i > 0f && k > 0f) return false;
            if (i < 0f && k < 0f) return false;

            n = h - f;
            p = e - g;
            var r = (g * f) - (e * h);

            i = n * a + p * b + r;
            k = n * c + p * d + r;
            if (i > 0f && k > 0f) return false;
            if (i < 0f && k < 0f) return false;

            // m*p - n*o is the cross product of the two direction vectors, so parallel or
            // collinear segments count as not crossing.
            if ((m * p - n * o) == 0f) return false;

            return true;
        }

        /// <summary>
        /// Side i joins point i to point i+1, and the last point wraps to point 0, so the polygon
        /// closes even if the line does not loop. Heights are dropped. With no points there are no
        /// sides, so IsInside returns false and rebuilds on every call.
        /// </summary>
        private void BuildSides() {
            sides.Clear();
            Vector3[] newPointCache = new Vector3[pointSource.positionCount];
            pointSource.GetPositions(newPointCache);

            for (var i = 0; i < newPointCache.Length; i++) {
                var pointA = newPointCache[i];
                var pointB = i == newPointCache.Length - 1 ? newPointCache[0] : newPointCache[i + 1];

                sides.Add(new Side {
                    PointA = pointA.WithoutY(),
                    PointB = pointB.WithoutY()
                });
            }
        }

        private struct Side {
            public Vector2 PointA;
            public Vector2 PointB;
        }
    }
}
