/*
 * Keeps this object near the world origin. A coroutine checks once a second whether the object has
 * drifted far enough. If so, it shifts every root transform so the object sits at the origin, then
 * raises RaiseUniverseRecenterEvent with the offset it applied.
 */
using System;
using System.Collections;
using System.Linq;
using LORVEVEX.Attributes;
using LORVEVEX.ShipSystems;
using LORVEVEX.WarpStates;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.Utility
{
    public class CenterOfTheUniverse : MonoBehaviour
    {
        [SerializeField] private float distanceToOriginAtWhichRecenterOccurs = 10000;
        [SerializeField] private bool isAutomaticRecenterEnabled = true;
        [SerializeField] private bool triggerManualRecenterFromInspector;
        private Steering steering;
        private static CenterOfTheUniverse Instance { get; set; }

        public event EventHandler<Vector3> RaiseUniverseRecenterEvent;

        private void Start()
        {
            Instance = this;
            EntityManagers.Instance.OnCenterOfTheUniverseStarted(this);
            steering = GetComponent<Steering>();
            StartCoroutine(recenterUniverse());
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        private IEnumerator recenterUniverse()
        {
            yield return new WaitForSeconds(1);
            while (true)
            {
                if (shouldRecenterUniverse())
                {
                    doRecenterUniverse();
                }

                yield return new WaitForSeconds(1);
            }

            // ReSharper disable once IteratorNeverReturns
        }

        private bool shouldRecenterUniverse()
        {
            // A manual request from the inspector wins over every other condition and is consumed
            // by this one check.
            if (triggerManualRecenterFromInspector)
            {
                triggerManualRecenterFromInspector = false;
                return true;
            }

            if (!isAutomaticRecenterEnabled)
            {
                return false;
            }

            if (EntityManagers.Instance.SpecialConditions.HasPendingTasks)
            {
                return false;
            }

            // No automatic recenter happens mid-warp, except while exiting warp.
            if (steering != null
                && steering.isWarping
                && !(steering.warpState is WarpStateExitingWarp))
            {
                return false;
            }

            // With the default threshold of 10000, a position of (8000, 6000, 0) has magnitude
            // 10000 and triggers a recenter.
            return transform.position.magnitude >= distanceToOriginAtWhichRecenterOccurs;
        }

        [VisibleForTesting]
        public void doRecenterUniverse()
        {
            var root = transform;
            Vector3 offset = -root.position;
            // Moving only parentless transforms shifts the whole hierarchy, as children follow
            // their parents. An object at (12000, 0, 0) gives an offset of (-12000, 0, 0) and
            // lands on the origin.
            FindObjectsOfType<Transform>().Where(t => t.parent == null).ToList().ForEach(r => r.Translate(offset, Space.World));
            RaiseUniverseRecenterEvent?.Invoke(this, offset);
        }
    }
}
