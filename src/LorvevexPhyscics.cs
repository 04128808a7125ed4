/*
 * Casts a bundle of parallel or fanned rays as a thick ray, and sorts hit arrays by distance.
 * fatRaycastAll spaces origins evenly on a circle of rayRadius around the transform's position and
 * adds a center ray. pitchFactor tilts the whole bundle and raySpread bends each ring ray outward.
 * It merges every ray's RaycastAll hits, keeping one hit per collider. The nested classes carry
 * each ray's origin and direction and compare hits by collider.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class LorvevexPhyscics
{
    /// <summary>
    /// Orders hits by ascending distance for SortByDistance.
    /// </summary>
    private static readonly Comparer<RaycastHit> ByDistance =
        Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance));

    /// <summary>
    /// Puts the first count hits of a non-alloc raycast nearest first, since RaycastNonAlloc
    /// leaves them in no particular order.
    /// </summary>
    public static void SortByDistance(RaycastHit[] hits, int count)
    {
        System.Array.Sort(hits, 0, count, ByDistance);
    }

    public static List<RaycastHit> fatRaycastAll(Transform originTransform, Vector3 direction, float rayRadius,
        float range = Mathf.Infinity, int numberOfRays = 10, float raySpread = 0f, float pitchFactor = 0f)
    {
        Vector3 center = originTransform.position;
        // Rotating direction 90 degrees about the transform's up and right axes gives the two axes
        // of the origin circle; with direction equal to local forward, these are local right and
        // local down.
        Vector3 orthogonal1 = Quaternion.AngleAxis(90, originTransform.TransformDirection(new Vector3(0, 1, 0))) * direction;
        Vector3 orthogonal2 = Quaternion.AngleAxis(90, originTransform.TransformDirection(new Vector3(1, 0, 0))) * direction;
        
        // Only directions are pitched; the origin circle still uses the unpitched axes.
        // pitchFactor 0 leaves direction unchanged and 1 turns it onto orthogonal2.
        direction = Vector3.Lerp(direction, orthogonal2, pitchFactor);
        List<PointWithDirection> rayOrigins = new List<PointWithDirection>();

        float angle = 0f;
        float angleStep = 360f / numberOfRays;
        while (angle < 360f)
        {
            // Offsets are taken before angle advances, so the first ray sits at 0 degrees; with 4
            // rays and radius 1, offsets are +o1, +o2, -o1, -o2.
            float distance1 = rayRadius * Mathf.Cos(angle * Mathf.Deg2Rad);
            float distance2 = rayRadius * Mathf.Sin(angle * Mathf.Deg2Rad);
            angle += angleStep;
            Vector3 point = center + distance1 * orthogonal1 + distance2 * orthogonal2;
            // raySpread 0 keeps ring rays parallel to direction, and 1 points each straight out
            // along its offset.
            Vector3 actualDirection = Vector3.Lerp(direction, (distance1 * orthogonal1 + distance2 * orthogonal2).normalized, raySpread);

            rayOrigins.Add(new PointWithDirection(point, actualDirection));
        }
        rayOrigins.Add(new PointWithDirection(center, direction));

        foreach (var rayOrigin in rayOrigins)
        {
            // Drawn at length 100 whatever range is.
            Debug.DrawRay(rayOrigin.point, 100 * rayOrigin.direction, new Color(0.5f, 0.5f, 0.5f));
        }

        // Distinct keeps the first hit per collider in ray order, so the list is not sorted by
        // distance.
        return rayOrigins.SelectMany(p => Physics.RaycastAll(p.point, p.direction, range)).Distinct(new RaycastHitEqualityComparer()).ToList();
    }

    private class PointWithDirection
    {
        private readonly Vector3 _point;

        private readonly Vector3 _direction;

        public PointWithDirection(Vector3 point, Vector3 direction)
        {
            _point = point;
            _direction = direction;
        }

        public Vector3 point
        {
            get { return _point; }
        }

        public Vector3 direction
        {
            get { return _direction; }
        }
    }
    
    private class RaycastHitEqualityComparer : IEqualityComparer<RaycastHit>
    {
        public bool Equals(RaycastHit x, RaycastHit y)
        {
            // Hits on the same collider count as equal, whatever their point or distance.
            return x.collider == y.collider;
        }

        public int GetHashCode(RaycastHit obj)
        {
            return obj.collider.GetHashCode();
        }
    }
}
