/*
 * Editor measuring aid: ticking performMeasurement makes the next gizmo draw fill in the distance
 * from this object to each listed target, then clears the flag.
 */
#pragma warning disable 0649
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace LORVEVEX.Utility
{
    [ExecuteInEditMode]
    public class DistanceTool : MonoBehaviour
    {
        public List<DistanceTo> distances = new List<DistanceTo>();
        public bool performMeasurement;

        [Serializable]
        public struct DistanceTo
        {
            [UsedImplicitly] public Transform target;

            [UsedImplicitly] public float distance;

            public DistanceTo(Transform target, float distance)
            {
                this.target = target;
                this.distance = distance;
            }
        }

        private void OnDrawGizmos()
        {
            if (!performMeasurement)
            {
                return;
            }

            // DistanceTo is a struct, so the ForEach lambda gets copies; the list is rebuilt with
            // new entries rather than edited in place.
            var newDistances = new List<DistanceTo>();
            distances.ForEach(dist =>
                newDistances.Add(
                    new DistanceTo(dist.target, Vector3.Distance(transform.position, dist.target.transform.position))
                )
            );

            distances = newDistances;
            performMeasurement = false;
        }
    }
}
