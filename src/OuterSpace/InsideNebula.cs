/*
 * Tracks how far this object is from the surface of its assigned nebula shape. A coroutine asks
 * the shape for the closest surface point once a second, and Update refreshes the distance to that
 * cached point every frame in between.
 */
using System.Collections;
using UnityEngine;

namespace LORVEVEX.OuterSpace
{
    public class InsideNebula : MonoBehaviour
    {
        [SerializeField] private NebulaShape nebulaShape;

        [SerializeField] private Vector3 closestSurfacePoint = Vector3.zero;
        [SerializeField] private float distanceToSurface;
        
        public NebulaShape NebulaShape
        {
            get => nebulaShape;
            set => nebulaShape = value;
        }

        public float DistanceToSurface => distanceToSurface;

        private IEnumerator Start()
        {
            while (true)
            {
                while (nebulaShape == null)
                {
                    yield return new WaitForEndOfFrame();
                }
                var point = nebulaShape.FindClosestSurfacePoint(transform.position);
                closestSurfacePoint = point.Point;
                distanceToSurface = point.Distance;
                yield return new WaitForSeconds(1f);
            }
        }

        private void Update()
        {
            // Vector3.zero means no surface point has been found yet, so the distance keeps its
            // serialized value until the first query returns.
            if (closestSurfacePoint == Vector3.zero)
            {
                return;
            }
            distanceToSurface = Vector3.Distance(closestSurfacePoint, transform.position);
        }
    }
}
