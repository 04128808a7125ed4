/*
 * Draws the targeting HUD for the player ship's current target on the shared UI canvas. It draws
 * four corner brackets around the target's projected bounds, a lead tracker at the predicted aim
 * point, a marker on the selected subsystem, a missile-lock ring, and arrows that point toward the
 * target when it is off-centre or off-screen. Start waits one frame, then subscribes to
 * player-ship changes. Each change builds a Context that caches that ship's guns and targeting and
 * hooks its target-changed event. LateUpdate then places every indicator each frame, creating them
 * lazily. Target changes, target destruction and ship swaps destroy them so they are rebuilt for
 * the new state.
 */
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Weapons;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;
using static LORVEVEX.DamageRelated.Damage;

namespace LORVEVEX.ShipHUD
{
    public class TargetTracking : MonoBehaviour
    {
        /// <summary>
        /// Lead marker at the guns' predicted aim point. UpdateTracker creates it only while the
        /// target is in range and destroys it when the target is out of range.
        /// </summary>
        private GameObject tracker;
        private Transform subsystemMarker;
        /// <summary>
        /// Created on the first LateUpdate that has a context, then only hidden and shown each
        /// frame; DestroyAllIndicators does not remove it.
        /// </summary>
        private Transform missileLockIndicator;
        /// <summary>
        /// CreateArrows always builds this many arrows; UpdateArrows enables between one and all of
        /// them.
        /// </summary>
        private const int MAX_NUM_ARROWS = 3;
        /// <summary>
        /// Arrow i gets pivot y = -i * 0.25. Arrows 0, 1 and 2 use pivots 0, -0.25 and -0.5, so
        /// each later arrow sits a quarter of its height further along its own rotated up axis.
        /// </summary>
        private const float ARROW_SPACING = 0.25f;
        private readonly List<GameObject> arrows = new List<GameObject>();
        /// <summary>
        /// Holds one bracket per Corner while brackets exist and is empty otherwise. LateUpdate
        /// uses a non-empty map as the sign that indicators need clearing when the target is lost.
        /// </summary>
        private readonly Dictionary<Corner, GameObject> rects = new Dictionary<Corner, GameObject>();
        private Canvas canvas;
        /// <summary>
        /// Reused raycast buffer for IsSubsystemObstructed, so the physics query allocates nothing
        /// per frame.
        /// </summary>
        private RaycastHit[] raycastHits = new RaycastHit[32];
        /// <summary>
        /// Looked up on every access, so a replaced camera is picked up without extra wiring.
        /// </summary>
        private Camera TargetingCamera => EntityManagers.Instance.starshipCameraControl.Camera;
        /// <summary>
        /// Null until the first player ship is received; LateUpdate does nothing while it is null.
        /// </summary>
        private Context currentContext;
        /// <summary>
        /// Identifies each bracket. RotateCorner maps a Corner to the bracket's rotation, and
        /// CornerProjectedPoints maps it to a viewport point.
        /// </summary>
        private enum Corner
        {
            LOWER_LEFT,
            LOWER_RIGHT,
            UPPER_LEFT,
            UPPER_RIGHT
        }

        /// <summary>
        /// Caches the components of one player ship that the HUD reads every frame.
        /// OnNextPlayerShip also builds a throwaway instance for the previous ship, only to reach
        /// its Targeting component.
        /// </summary>
        private class Context
        {
            private Guns guns;
            private PlayerShip playerShip;
            private Targeting targeting;

            public void Update(PlayerShip playerShip)
            {
                this.playerShip = playerShip;
                // OrDefault can leave guns null. UpdateMissileLockIndicator and UpdateTracker
                // check Guns for null before using it.
                guns = playerShip.GetComponent<Steering>().MyGuns.OrDefault;
                targeting = this.playerShip.GetComponent<Targeting>();
            }
            
            public Context(PlayerShip playerShip)
            {
                Update(playerShip);
            }
            
            public Guns Guns => guns;
            public PlayerShip PlayerShip => playerShip;
            public Targeting Targeting => targeting;
        }
        
        /// <summary>
        /// Holds both player-ship subscriptions so OnDestroy can end them together.
        /// </summary>
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        /// <summary>
        /// Runs as a coroutine so setup happens at the end of the first frame. Until then,
        /// currentContext is null and LateUpdate returns at once.
        /// </summary>
        private IEnumerator Start()
        {
            yield return new WaitForEndOfFrame();
            EntityManagers.Instance.RaiseRadarTargetDestroyedEvent += RadarTargetDestroyed;
            canvas = EntityManagers.Instance.Canvas;
            // Without a canvas nothing can be drawn, so no ship subscription is made and the HUD
            // stays inactive. The destroyed-target handler added above stays hooked.
            if (canvas == null)
            {
                yield break;
            }

            // Pairwise only emits from the second value onward, as (previous, current). It covers
            // every later ship swap.
            disposables.Add(EntityManagers.Instance.PlayerShipObservable.Pairwise().Subscribe(OnNextPlayerShip));
            // Covers the first ship, which Pairwise skips, by pairing it with a null previous
            // ship.
            disposables.Add(EntityManagers.Instance.PlayerShipObservable.First().Select(ps => new Pair<PlayerShip>(null, ps)).Subscribe(OnNextPlayerShip));
        }

        private void LateUpdate()
        {
            // The missile-lock update runs before the target check because it hides its own ring
            // when there is no target.
            if (currentContext == null || TargetingCamera == null) return;
            UpdateMissileLockIndicator();
            
            var target = currentContext.Targeting.Target;
            if (target != null)
            {
                // When the target is behind the camera, the brackets, tracker and subsystem marker
                // are not moved, so they stay where they were last drawn.
                if (!IsBehindCamera(target))
                {
                    DrawTargetRects();
                    UpdateTracker();
                    UpdateSubsystemMarker();
                }

                // The "seen" test uses the central 60% of the view. Between that box and the
                // screen edge, the target gets both brackets and arrows.
                if (IsSeenByCamera(target))
                {
                    DestroyArrows();
                }
                else
                {
                    if (arrows.Count == 0)
                    {
                        CreateArrows();
                    } 
                    // Checked again after creation, so positioning only runs once the arrows
                    // exist.
                    if (arrows.Count != 0)
                    {
                        UpdateArrows();
                    }
                }
            }
            else if (rects.Count != 0)
            {
                DestroyAllIndicators();
            }
        }

        private void OnDestroy()
        {
            // Subscriptions are disposed first, so no ship change can recreate a context or
            // indicators during teardown.
            disposables.Dispose();
            if (tracker != null) Destroy(tracker);
            if (arrows.Count != 0)
            {
                DestroyArrows();
            }
            
            if (rects.Count != 0)
            {
                foreach (var rect in rects.Values)
                {
                    Destroy(rect);
                }
            }

            // EntityManagers.Instance may already be gone during scene teardown, so it is checked
            // before unhooking.
            if (EntityManagers.Instance != null)
            {
                EntityManagers.Instance.RaiseRadarTargetDestroyedEvent -= RadarTargetDestroyed;
            }
            if (currentContext != null)
            {
                currentContext.Targeting.RaiseTargetChangedEvent -= OnTargetChanged;
            }
        }

        /// <summary>
        /// Called with (previous, current) ships. It clears indicators built for the old ship,
        /// builds a context for the new one and subscribes to it. It then unhooks the old ship's
        /// Targeting event through a temporary Context, which works because the same Targeting
        /// component is reached again.
        /// </summary>
        private void OnNextPlayerShip(Pair<PlayerShip> pair)
        {
            DestroyAllIndicators();
            if (pair.Current != null)
            {
                currentContext = new Context(pair.Current);
                currentContext.Targeting.RaiseTargetChangedEvent += OnTargetChanged;
            }

            if (pair.Previous != null)
            {
                var prevContex = new Context(pair.Previous);
                prevContex.Targeting.RaiseTargetChangedEvent -= OnTargetChanged;
            }
        }

        /// <summary>
        /// Keeps a 48x48 ring on the target that fills with lock strength. The ring is hidden at
        /// the start of every call and shown again only if a selected missile needs a lock and the
        /// target is in front of the camera.
        /// </summary>
        private void UpdateMissileLockIndicator()
        {
            if (missileLockIndicator == null)
            {
                missileLockIndicator = Instantiate(GuiConfiguration.instance.MissileLockIndicatorPrefab, canvas.transform);
            }
            missileLockIndicator.gameObject.SetActive(false);
            var guns = currentContext.Guns;
            if (guns == null || guns.MissileToFire == null || guns.MissileToFire.MissileData.IsFireAndForget)
            {
                return;
            }
            
            var target = currentContext.Targeting.Target;
            if (target == null || IsBehindCamera(target)) return;

            
            // Viewport x and y run from 0 to 1. Multiplying them componentwise by the scaler's
            // reference resolution gives a position in reference units from the lower-left corner.
            // For example, viewport (0.5, 0.25) at 1920x1080 gives (960, 270).
            var screenPos = TargetingCamera.WorldToViewportPoint(currentContext.Targeting.Target.EffectivePosition).WithoutZ()
                * canvas.GetComponent<CanvasScaler>().referenceResolution;
            var rt = missileLockIndicator.GetComponent<RectTransform>();
            // A zero anchor pins the ring to the canvas's lower-left corner. The two offsets then
            // span ±24 around screenPos; for (960, 270) that is (936, 246) to (984, 294).
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = Vector2.one * 0.5f;
            rt.offsetMin = screenPos - 24 * Vector2.one;
            rt.offsetMax = screenPos + 24 * Vector2.one;
            missileLockIndicator.GetComponent<Image>().fillAmount = currentContext.Guns.MissileLockStrength01;
            missileLockIndicator.gameObject.SetActive(true);
            // Green means the lock is complete (strength at least 1); any partial lock shows
            // yellow.
            missileLockIndicator.GetComponent<Image>().color = currentContext.Guns.MissileLockStrength01 >= 1f ? Color.green : Color.yellow;
        }

        /// <summary>
        /// Clears everything so the next LateUpdate rebuilds the indicators lazily for the new
        /// target, including re-picking the tracker sprite.
        /// </summary>
        private void OnTargetChanged(object sender, KnownObject newTarget)
        {
            DestroyAllIndicators();
        }

        /// <summary>
        /// Unity's Destroy takes effect at the end of the frame. After that, Unity's overloaded
        /// null check reports tracker and subsystemMarker as null, so the lazy creation paths build
        /// fresh objects. The missile-lock ring is left in place.
        /// </summary>
        private void DestroyAllIndicators()
        {
            ResetTargetRects();
            DestroyArrows();
            if (tracker != null) Destroy(tracker.gameObject);
            if (subsystemMarker != null) Destroy(subsystemMarker.gameObject);
        }
        
        private void DestroyArrows()
        {
            foreach (var arrow in arrows)
            {
                Destroy(arrow);
            }
            arrows.Clear();
        }

        /// <summary>
        /// Each arrow is anchored to the canvas's top-right corner and given a stacked pivot.
        /// Rotation later happens about that pivot, which fans the arrows out along the pointing
        /// direction.
        /// </summary>
        private void CreateArrows()
        {
            for (var i = 0; i < MAX_NUM_ARROWS; ++i)
            {
                var arrow = Instantiate(GuiConfiguration.instance.TargetingArrowImagePrefab);
                arrow.transform.SetParent(canvas.transform);
                // The Vector3 is implicitly converted to a Vector2 anchor, so its z is dropped.
                arrow.GetComponent<RectTransform>().anchorMin = new Vector3(1, 1, 0);
                arrow.GetComponent<RectTransform>().anchorMax = new Vector3(1, 1, 0);
                arrow.GetComponent<RectTransform>().pivot = new Vector2(0.5f, -i * ARROW_SPACING);
            
                arrows.Add(arrow);
            }
        }
        
        /// <summary>
        /// Rotates the arrows toward the target and shows more arrows the further the target is
        /// from straight ahead.
        /// </summary>
        private void UpdateArrows()
        {
            var v = TargetingCamera.WorldToViewportPoint(currentContext.Targeting.Target.EffectivePosition);
            // Subtracting 0.5 makes x and y offsets from the screen centre, so Atan2 gives the
            // direction from the centre. For example, a target at viewport x 1.2, y 0.5 gives
            // (0.7, 0) and an angle of 0.
            v.x -= .5f;
            v.y -= .5f;
            var angle = Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
            // A point behind the camera projects mirrored through the centre. Adding 90 instead of
            // subtracting it turns the arrow a further 180 degrees to undo that flip. The in-front
            // example above ends at -90.
            if (v.z > 0)
            {
                angle -= 90;
            }
            else
            {
                angle += 90;
            }

            // z is world depth, not a viewport value, so near targets give large normalised x and
            // y. For v = (0.7, 0, 10), normalised is about (0.07, 0, 0.998): one arrow. For (0.7,
            // 0, -1), it is (0.57, 0, -0.82): two arrows. For (0.3, 0.1, -5), z is about -0.998:
            // three arrows.
            var normalized = v.normalized;
            var numArrows = 1;
            if (normalized.z < -0.85)
            {
                numArrows = 3;
            }
            else if (Mathf.Abs(normalized.x) > 0.5f || Mathf.Abs(normalized.y) > 0.5f)
            {
                numArrows = 2;
            }

            var i = 1;
            foreach (var arrow in arrows)
            {
                // The first numArrows arrows are rotated and shown. The rest are hidden, keeping
                // their old rotation until they are needed again.
                if (i <= numArrows)
                {
                    arrow.GetComponent<RectTransform>().localRotation =
                        Quaternion.Euler(new Vector3(0, 0, angle));
                    arrow.GetComponent<Image>().enabled = true;
                }
                else
                {
                    arrow.GetComponent<Image>().enabled = false;
                }

                ++i;
            }
        }

        private bool IsSeenByCamera(KnownObject target)
        {
            var pos = TargetingCamera.WorldToViewportPoint(target.EffectivePosition);

            // The target must lie strictly inside the central box from 0.2 to 0.8 on both axes and
            // in front of the camera.
            return pos.x > 0.2f && pos.x < 0.8f && pos.y > 0.2f && pos.y < 0.8f && pos.z > 0;
        }

        private bool IsBehindCamera(KnownObject tgt)
        {
            var pos = TargetingCamera.WorldToScreenPoint(tgt.EffectivePosition);
            // Screen z is depth along the view direction in world units. It is negative behind the
            // camera, while exactly 0 counts as in front.
            return pos.z < 0;
        }
        
        private void UpdateTracker()
        {
            // Without guns there is no aim point, and an existing tracker is left where it was.
            if (currentContext.Guns == null) return;

            var targetTransform = currentContext.Targeting.Target.RadarTarget.transform;
            // A selected subsystem replaces the ship's root as the point to lead.
            if (currentContext.Targeting.TargetSubsystem != null)
            {
                targetTransform = currentContext.Targeting.TargetSubsystem.Transform;
            }
            var targetInfo = currentContext.Guns.CalculateAimingPoint(targetTransform, Vector3.zero);
            if (targetInfo.isInRange)
            {
                if (tracker == null)
                {
                    tracker = Instantiate(GuiConfiguration.instance.TargetingTrackerImagePrefab, canvas.transform);
                    // The sprite is chosen once, at creation: the "don't shoot" sprite when the
                    // target's race matches the player ship's, otherwise the normal one. A target
                    // change destroys the tracker, so the choice is made again for the next
                    // target.
                    tracker.GetComponent<Image>().sprite =
                        currentContext.PlayerShip != null && currentContext.Targeting.Target.Race == currentContext.PlayerShip.GetComponent<RadarTarget>().race
                            ? GuiConfiguration.instance.TargetingTrackerDontShootSprite
                            : GuiConfiguration.instance.TargetingTrackerNormalSprite;
                }
                
                var screenPos = TargetingCamera.WorldToViewportPoint(targetInfo.targetPredictedPosition).WithoutZ()
                    * canvas.GetComponent<CanvasScaler>().referenceResolution;
                var rt = tracker.GetComponent<RectTransform>();
                rt.anchorMin = rt.anchorMax = Vector2.zero;
                rt.pivot = Vector2.one * 0.5f;
                // 32x32 box centred on the predicted position, placed the same way as the
                // missile-lock ring.
                rt.offsetMin = screenPos - 16 * Vector2.one;
                rt.offsetMax = screenPos + 16 * Vector2.one;
            }
            else if (tracker != null)
            {
                Destroy(tracker.gameObject);
            }
        }
        
        private void UpdateSubsystemMarker()
        {
            // This flag means the marker already exists. That decides both whether to destroy it
            // and whether to create one.
            var shouldDestroySubsystemMarker = subsystemMarker != null;
            var subsystem = currentContext.Targeting.TargetSubsystem;
            if (subsystem == null)
            {
                if (shouldDestroySubsystemMarker) Destroy(subsystemMarker.gameObject);
                return;
            }

            if (IsBehindCamera(currentContext.Targeting.Target))
            {
                if (shouldDestroySubsystemMarker) Destroy(subsystemMarker.gameObject);
                return;
            }
            
            // The sprite is re-chosen every frame, so the marker switches between obstructed and
            // visible as the ships move.
            var marker = IsSubsystemObstructed(currentContext.Targeting.TargetSubsystem)
                ? GuiConfiguration.instance.TargetingSubsystemObstructedSprite
                : GuiConfiguration.instance.TargetingSubsystemVisibleSprite;
            if (!shouldDestroySubsystemMarker)
            {
                subsystemMarker = Instantiate(GuiConfiguration.instance.TargetingSubsystemMarkerPrefab,
                    canvas.transform);
            }
            subsystemMarker.GetComponent<Image>().sprite = marker;
            
            // Uses the subsystem's transform position, not the target's EffectivePosition used by
            // the other indicators.
            var screenPos = TargetingCamera.WorldToViewportPoint(subsystem.Transform.position).WithoutZ()
                * canvas.GetComponent<CanvasScaler>().referenceResolution;
            var rt = subsystemMarker.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = Vector2.one * 0.5f;
            rt.offsetMin = screenPos - 16 * Vector2.one;
            rt.offsetMax = screenPos + 16 * Vector2.one;
        }

        private bool IsSubsystemObstructed(Subsystem subsystem)
        {
            // The subsystem's own position in its local space is the origin. Adding 1 to local y
            // and transforming back starts the ray one local unit above the subsystem along its up
            // axis.
            var raycastPos = subsystem.Transform.InverseTransformPoint(subsystem.Transform.position);
            raycastPos = new Vector3(raycastPos.x, raycastPos.y + 1, raycastPos.z);
            raycastPos = subsystem.Transform.TransformPoint(raycastPos);
            // The results go into the shared 32-entry buffer, so any hits beyond 32 are dropped.
            // RaycastNonAlloc does not sort them by distance, so they are sorted nearest first.
            var numHits = Physics.RaycastNonAlloc(raycastPos, subsystem.Transform.Towards(TargetingCamera.transform), raycastHits);
            LorvevexPhyscics.SortByDistance(raycastHits, numHits);
            // Called without a max distance, the ray is unlimited, so hits past the camera are
            // included as well.
            if (numHits == 0)
            {
                return false;
            }
            
            // Shield colliders and anything under the player ship are skipped. The first remaining
            // hit decides the result: true only if it belongs to the target ship. So hits [shield,
            // target hull] give true, while [player ship, another object] give false.
            for (var i = 0; i < numHits; ++i)
            {
                if (raycastHits[i].collider.GetComponent<LorvevexFxvShieldAdapter>() != null)
                {
                    continue;
                }
                if (raycastHits[i].collider.transform.allParents().Contains(currentContext.PlayerShip.transform))
                {
                    continue;
                }
                if (raycastHits[i].collider.transform.allParents().Contains(currentContext.Targeting.Target.RadarTarget.transform))
                {
                    return true;
                }

                return false;
            }

            return false;
        }
        
        private void RadarTargetDestroyed(object sender, RadarTarget destroyedTarget)
        {
            // Only the destruction of the current target's own RadarTarget clears the HUD; other
            // destroyed targets are ignored.
            if (currentContext == null || currentContext.Targeting.Target == null || destroyedTarget != currentContext.Targeting.Target.RadarTarget) return;
            DestroyAllIndicators();
        }
        
        private void DrawTargetRects()
        {
            // The four brackets are built once per target, each rotated to its corner and scaled
            // to a tenth. Later frames only move them.
            if (rects.Count == 0)
            {
                foreach (var corner in Enum.GetValues(typeof(Corner)))
                {
                    var rect = Instantiate(GuiConfiguration.instance.TargetingRectImagePrefab);
                    rect.transform.SetParent(canvas.transform);
                    rect.GetComponent<RectTransform>().Rotate(new Vector3(0, 0, RotateCorner((Corner)corner)));
                    rect.GetComponent<RectTransform>().localScale = new Vector3(0.1f, 0.1f, 0.1f);
                
                    rects.Add((Corner)corner, rect);
                }
            }

            // 0.04 is the fallback half-height in viewport units, used when no collider bounds are
            // available.
            var projectedPoints = CornerProjectedPoints(currentContext.Targeting.Target, 0.04f);
            foreach (var entry in projectedPoints)
            {
                var corner = entry.Key;
                var viewport = entry.Value;
                // CornerProjectedPoints already returns full viewport coordinates, so they are
                // used directly as the corner anchors.
                rects[corner].GetComponent<RectTransform>().anchorMin = viewport;
                rects[corner].GetComponent<RectTransform>().anchorMax = viewport;
            }
        }
        
        /// <summary>
        /// Each entry is already a GameObject, so .gameObject returns itself. Clearing the map lets
        /// DrawTargetRects rebuild the brackets.
        /// </summary>
        private void ResetTargetRects()
        {
            foreach (var rect in rects.Values)
            {
                Destroy(rect.gameObject);
            }
            rects.Clear();
        }

        /// <summary>
        /// Returns the viewport points for the four brackets. It uses a fixed box when the target
        /// only has a ghost position or has no collider, and otherwise the projected collider
        /// bounds.
        /// </summary>
        private Dictionary<Corner, Vector3> CornerProjectedPoints(KnownObject target, float defaultRadius)
        {
            var radiusPointCenter = TargetingCamera.WorldToViewportPoint(target.EffectivePosition);
            // Dividing by aspect keeps the fallback box square on screen. At 1920x1080, radiusX is
            // 0.0225 of the width and radius is 0.04 of the height, both 43.2 pixels.
            var radiusX = defaultRadius / TargetingCamera.aspect;
            if (target.GhostPosition.HasValue)
            {
                return DefaultProjectedPoints(radiusPointCenter, radiusX, defaultRadius);
            }

            var collider = DamageHelper.FindTargetCollider(target.RadarTarget.transform);
            if (collider == null)
            {
                return DefaultProjectedPoints(radiusPointCenter, radiusX, defaultRadius);
            }
            
            var viewportBounds = ViewportBoundsFromCollider(collider);
            return new Dictionary<Corner, Vector3>()
            {
                {Corner.LOWER_LEFT, new Vector3(viewportBounds.xMin, viewportBounds.yMin, 0)},
                {Corner.LOWER_RIGHT, new Vector3(viewportBounds.xMax, viewportBounds.yMin, 0)},
                {Corner.UPPER_LEFT, new Vector3(viewportBounds.xMin, viewportBounds.yMax, 0)},
                {Corner.UPPER_RIGHT, new Vector3(viewportBounds.xMax, viewportBounds.yMax, 0)}
            };
        }

        /// <summary>
        /// Builds a box with half-width radiusX and half-height radius around the centre, with z
        /// set to 0 so the points can be used as anchors.
        /// </summary>
        private Dictionary<Corner, Vector3> DefaultProjectedPoints(Vector3 center, float radiusX, float radius)
        {
            return new Dictionary<Corner, Vector3>()
            {
                {Corner.LOWER_LEFT, new Vector3(center.x - radiusX, center.y - radius, 0)},
                {Corner.LOWER_RIGHT, new Vector3(center.x + radiusX, center.y - radius, 0)},
                {Corner.UPPER_LEFT, new Vector3(center.x - radiusX, center.y + radius, 0)},
                {Corner.UPPER_RIGHT, new Vector3(center.x + radiusX, center.y + radius, 0)}
            };
        }

        /// <summary>
        /// Returns the viewport-space rectangle that encloses all eight corners of the collider's
        /// world-space bounding box. Only x and y are kept, so depth is ignored. The eight corners
        /// follow the ±extents pattern.
        /// </summary>
        private Rect ViewportBoundsFromCollider(Collider collider)
        {
            // collider.bounds is the world-space axis-aligned box, so a rotated ship gets a box
            // larger than its hull.
            var center = collider.bounds.center;
            var extents = collider.bounds.extents;
            var min = ((Vector2) TargetingCamera.WorldToViewportPoint(new Vector3(
                center.x - extents.x, center.y - extents.y, center.z - extents.z)));
            // min, max and first all start at the first corner, so these first comparisons leave
            // them unchanged. Each later corner widens min and max as needed.
            var max = min;
            var first = min;
            min = new Vector2(
                min.x >= max.x ? max.x : min.x, 
                min.y >= max.y ? max.y : min.y);
            max = new Vector2(
                max.x <= first.x ? first.x : max.x,
                max.y <= first.y ? first.y : max.y);
            var bottomRightBack = ((Vector2) TargetingCamera.WorldToViewportPoint(new Vector3(
                center.x + extents.x, center.y - extents.y, center.z - extents.z)));
            min = new Vector2(
                min.x >= bottomRightBack.x ? bottomRightBack.x : min.x,
                min.y >= bottomRightBack.y ? bottomRightBack.y : min.y);
            max = new Vector2(
                max.x <= bottomRightBack.x ? bottomRightBack.x : max.x,
                max.y <= bottomRightBack.y ? bottomRightBack.y : max.y);
            var bottomLeftFront = ((Vector2) TargetingCamera.WorldToViewportPoint(new Vector3(
                center.x - extents.x, center.y - extents.y, center.z + extents.z)));
            min = new Vector2(
                min.x >= bottomLeftFront.x ? bottomLeftFront.x : min.x,
                min.y >= bottomLeftFront.y ? bottomLeftFront.y : min.y);
            max = new Vector2(
                max.x <= bottomLeftFront.x ? bottomLeftFront.x : max.x,
                max.y <= bottomLeftFront.y ? bottomLeftFront.y : max.y);
            var bottomRightFront = ((Vector2) TargetingCamera.WorldToViewportPoint(new Vector3(
                center.x + extents.x, center.y - extents.y, center.z + extents.z)));
            min = new Vector2(
                min.x >= bottomRightFront.x ? bottomRightFront.x : min.x,
                min.y >= bottomRightFront.y ? bottomRightFront.y : min.y);
            max = new Vector2(
                max.x <= bottomRightFront.x ? bottomRightFront.x : max.x,
                max.y <= bottomRightFront.y ? bottomRightFront.y : max.y);
            var topLeftBack = ((Vector2) TargetingCamera.WorldToViewportPoint(new Vector3(
                center.x - extents.x, center.y + extents.y, center.z - extents.z)));
            min = new Vector2(
                min.x >= topLeftBack.x ? topLeftBack.x : min.x,
                min.y >= topLeftBack.y ? topLeftBack.y : min.y);
            max = new Vector2(
                max.x <= topLeftBack.x ? topLeftBack.x : max.x,
                max.y <= topLeftBack.y ? topLeftBack.y : max.y);
            var topRightBack = ((Vector2) TargetingCamera.WorldToViewportPoint(new Vector3(
                center.x + extents.x, center.y + extents.y, center.z - extents.z)));
            min = new Vector2(
                min.x >= topRightBack.x ? topRightBack.x : min.x,
                min.y >= topRightBack.y ? topRightBack.y : min.y);
            max = new Vector2(
                max.x <= topRightBack.x ? topRightBack.x : max.x,
                max.y <= topRightBack.y ? topRightBack.y : max.y);
            var topLeftFront = ((Vector2) TargetingCamera.WorldToViewportPoint(new Vector3(
                center.x - extents.x, center.y + extents.y, center.z + extents.z)));
            min = new Vector2(
                min.x >= topLeftFront.x ? topLeftFront.x : min.x,
                min.y >= topLeftFront.y ? topLeftFront.y : min.y);
            max = new Vector2(
                max.x <= topLeftFront.x ? topLeftFront.x : max.x,
                max.y <= topLeftFront.y ? topLeftFront.y : max.y);
            var topRightFront = ((Vector2) TargetingCamera.WorldToViewportPoint(new Vector3(
                center.x + extents.x, center.y + extents.y, center.z + extents.z)));
            min = new Vector2(
                min.x >= topRightFront.x ? topRightFront.x : min.x,
                min.y >= topRightFront.y ? topRightFront.y : min.y);
            max = new Vector2(
                max.x <= topRightFront.x ? topRightFront.x : max.x,
                max.y <= topRightFront.y ? topRightFront.y : max.y);
            // Rect takes origin plus size, so the width and height come from max minus min.
            return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }
        /// <summary>
        /// Returns degrees about z for Rotate. UPPER_LEFT keeps the prefab's own orientation, and
        /// the other corners turn it by 90, 180 or 270. Any value outside the four named corners
        /// throws.
        /// </summary>
        private float RotateCorner(Corner corner)
        {
            switch (corner)
            {
                case Corner.LOWER_LEFT:
                    return 90;
                case Corner.UPPER_RIGHT:
                    return 270;
                case Corner.LOWER_RIGHT:
                    return 180;
                case Corner.UPPER_LEFT:
                    return 0;
                default:
                    throw new System.InvalidOperationException("Unknown Corner value " + corner);
            }
        }
    }
}
