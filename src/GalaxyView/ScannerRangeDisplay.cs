/*
 * Draws the part of this scanner's circular range that no other scanner covers. Each frame it
 * walks the circle point by point and splits it into runs of points lying outside every other
 * scanner's radius. Each run gets its own line renderer, taken from a pool, and any pooled
 * renderers left unused that frame are destroyed afterwards. The list of other scanners is
 * refreshed at most every five seconds, and ExecuteInEditMode makes this run in the editor too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityExtensions;
using LORVEVEX.UnityExtensions;

namespace LORVEVEX.GalaxyView {
    [ExecuteInEditMode]
    [RequireComponent(typeof(ScannerStation))]
    public class ScannerRangeDisplay : MonoBehaviour {
        [SerializeField] private Transform rendererContainer;
        [SerializeField] private LineRenderer lineRendererPrefab;
        private ScannerStation[] allScanners;
        private float nextSearchTime;
        private List<LineRenderer> myRenderers;
        private ScannerStation myScanner;
        private int nextUnusedRendererIndex;

        void Awake() {
            myRenderers = new List<LineRenderer>();
            myScanner = GetComponent<ScannerStation>();
        }

        // Update is called once per frame
        void Update() {
            // nextSearchTime starts at 0, so the first frame always searches. A scanner added
            // between searches is not seen until the next one.
            if (nextSearchTime <= Time.time) {
                allScanners = FindObjectsOfType<ScannerStation>().Where(s => s != myScanner).ToArray();
                nextSearchTime = Time.time + 5f;
            }

            LineRenderer currentRenderer = null;
            var currentPoints = new List<Vector3>();

            foreach (var point in MakePointsFor(myScanner)) {
                // A point covered by another scanner closes the current run: its points go to its
                // renderer, and the next uncovered point starts a new renderer. Only runs closed
                // here are simplified.
                if (IsInside(point)) {
                    if (currentRenderer != null) {
                        currentRenderer.positionCount = currentPoints.Count;
                        currentRenderer.SetPositions(currentPoints.ToArray());
                        currentRenderer.Simplify(1);
                        currentRenderer = null;
                        currentPoints.Clear();
                    }
                    continue;
                }

                if (currentRenderer == null) {
                    currentRenderer = NextRenderer();
                }

                currentPoints.Add(point);
            }

            // The final run is written without Simplify. An uncovered arc that crosses angle 0
            // ends up as two lines, one at each end of the walk.
            if (currentRenderer != null) {
                currentRenderer.positionCount = currentPoints.Count;
                currentRenderer.SetPositions(currentPoints.ToArray());
            }

            RemoveUnusedRenderers();
        }

        /// <summary>
        /// A point counts as covered when it is strictly closer than its radius to any other
        /// scanner's centre. With no other scanners, no point is covered.
        /// </summary>
        private bool IsInside(Vector3 point) {
            return allScanners.Any(s => s.transform.DistanceTo(point) < s.ScannerRadius);
        }

        /// <summary>
        /// Steps the angle one degree at a time from 0 up to just below 2π, about 360 points. Each
        /// point is converted from polar form to the XZ plane and offset by the scanner's position.
        /// </summary>
        private IEnumerable<Vector3> MakePointsFor(ScannerStation scanner) {
            var radius = scanner.ScannerRadius;
            for (var angle = 0f; angle < 2 * Mathf.PI; angle += 1f * Mathf.Deg2Rad) {
                yield return new Vector2(angle, radius).ToCartesian().ToVector3XZ() + scanner.transform.position;
            }
        }

        /// <summary>
        /// Hands out pooled renderers in order, with nextUnusedRendererIndex counting how many were
        /// handed out this frame. A new renderer is instantiated under rendererContainer only when
        /// the pool runs out.
        /// </summary>
        private LineRenderer NextRenderer() {
            if (nextUnusedRendererIndex < myRenderers.Count) {
                nextUnusedRendererIndex++;
                return myRenderers[nextUnusedRendererIndex - 1];
            }

            var result = Instantiate(lineRendererPrefab, rendererContainer);
            myRenderers.Add(result);
            nextUnusedRendererIndex++;
            return result;
        }

        /// <summary>
        /// Destroys every pooled renderer past those handed out this frame and shrinks the pool to
        /// match. It then resets the counter, so the next frame reuses the pool from the start.
        /// DestroyImmediate is needed because Destroy does not work in edit mode.
        /// </summary>
        private void RemoveUnusedRenderers() {
            var toDelete = new List<LineRenderer>();

            for (var i = nextUnusedRendererIndex; i < myRenderers.Count; i++) {
                toDelete.Add(myRenderers[i]);
            }
            myRenderers.RemoveAll(toDelete.Contains);
            toDelete.ForEach(r => DestroyImmediate(r.gameObject));

            nextUnusedRendererIndex = 0;
        }
    }
}
