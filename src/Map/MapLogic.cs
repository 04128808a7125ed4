/*
 * Drives a strategic map overlay on a Unity canvas: it waits for the current mission's entity
 * managers, mirrors radar targets, bullets and nebula outlines as UI icons and lines, and lets the
 * player box-select their own ships and give them orders with the mouse. World X/Z map to canvas
 * X/Y through a pan offset and a zoom factor shared by WorldToCanvas and CanvasToWorld, and every
 * per-frame layout reads them. Which vehicles appear depends on the display mode: either every
 * registered radar target, or only what the player ship's sensor has reported through its events.
 * While the canvas is enabled, Update repositions icons and redraws lines each frame, and
 * LateUpdate handles the map toggle, selection, orders, panning and zoom. When the mission scene
 * unloads, the icons are destroyed and Start runs again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.AI;
using LORVEVEX.AI.Orders;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.DamageRelated;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipHUD.Utility;
using LORVEVEX.ShipSystems;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using JetBrains.Annotations;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityExtensions;
using Vector3 = UnityEngine.Vector3;

namespace LORVEVEX.Map
{
    public class MapLogic : MonoBehaviour
    {
        /// <summary>
        /// Uniform local scale used only for bullet icons; vehicle icons are sized through their
        /// offsets instead.
        /// </summary>
        private const float ICON_SCALE = 1.2f;

        /// <summary>
        /// Baseline icon size in canvas units. EffectiveIconSize returns it when no size is given
        /// and uses its magnitude (about 33.9) as the threshold for larger vehicle icons.
        /// </summary>
        private static Vector2 defaultIconSize = new Vector2(24f, 24f);
        /// <summary>
        /// Used only to place the cursor hotspot at half this size, so the cursor texture is
        /// centred on the mouse.
        /// </summary>
        private static Vector2 cursorIconSize = new Vector2(32f, 32f);

        [SerializeField]
        private Canvas canvas;

        [SerializeField]
        private MapLineRenderer mapLineRenderer;

        [SerializeField]
        private TemporaryObjectHolder temporaryObjectHolder;

        /// <summary>
        /// One-shot inspector flags: Update performs the mode switch while the map is shown and
        /// then resets the flag, so each acts like a button.
        /// </summary>
        [SerializeField]
        private bool doSwitchToShowEverythingMode;

        [SerializeField]
        private bool doSwitchToShowOnlySensorContactsMode;

        [SerializeField]
        private Image mapIconPrefab;

        [SerializeField]
        private RectTransform selectionBox;

        [SerializeField]
        private Sprite bulletSprite;

        [SerializeField]
        private Sprite attackOrderSprite;

        [SerializeField]
        private Sprite moveOrderSprite;

        [SerializeField]
        private Sprite escortOrderSprite;

        [SerializeField]
        private Sprite enterOrbitOrderSprite;

        [SerializeField]
        private Sprite selectSprite;

        [SerializeField]
        private Sprite anomalyIconSprite;

        [SerializeField]
        private Image mapBackgroundImage;

        [SerializeField]
        private bool sensorDebugEnabled;

        [SerializeField]
        private RectTransform freeLabelPrefab;

        /// <summary>
        /// Canvas children that survive a mission unload; every other child of the canvas,
        /// including icons and labels, is destroyed.
        /// </summary>
        [SerializeField]
        private Transform[] dontDeleteThese;

        /// <summary>
        /// One icon per radar target. Keys must be unique because CreateVehicleImage uses
        /// Dictionary.Add, so callers check ContainsKey or clear the dictionary first.
        /// </summary>
        private readonly Dictionary<RadarTarget, MapVehicleRepr> vehicles = new Dictionary<RadarTarget, MapVehicleRepr>();
        private readonly Dictionary<Bullet, Image> bullets = new Dictionary<Bullet, Image>();
        private readonly Dictionary<NebulaShape, RectTransform> nebulaShapes = new Dictionary<NebulaShape, RectTransform>();

        private UnityEngine.UI.CanvasScaler canvasScaler;
        /// <summary>
        /// Offset in world units, not pixels: canvas = (world X/Z + pan) * actualZoom.
        /// </summary>
        private Vector2 pan = Vector2.zero;
        /// <summary>
        /// Scroll input changes targetZoom; actualZoom eases toward it in LateUpdate, and every
        /// coordinate conversion uses actualZoom.
        /// </summary>
        private float targetZoom = 2f;
        private float actualZoom = 2f;
        /// <summary>
        /// Canvas point where the left button went down; null while no drag is in progress.
        /// </summary>
        private Vector2? dragBeginPoint;
        /// <summary>
        /// Read by OnPlayerShipChange to decide whether a new player ship's sensor should
        /// repopulate the icons.
        /// </summary>
        private DisplayMode currentDisplayMode = DisplayMode.ShowOnlySensorContacts;
        private Vector2 mapBackgroundImageSize;
        /// <summary>
        /// World-space drift added to the player ship's drawn position while its sensor reports
        /// lost orientation. The drift loop grows it and zeroes it once orientation returns.
        /// </summary>
        private Vector3 playerShipDisorientationVector = Vector3.zero;
        /// <summary>
        /// Canvas point that stays fixed under the zoom; set by the last scroll input.
        /// </summary>
        private Vector2 zoomOriginOnCanvas = Vector2.zero;

        /// <summary>
        /// Sensor of the current player ship, null when there is none. In sensor-contacts mode its
        /// events and KnownObjects decide which vehicles are drawn.
        /// </summary>
        [CanBeNull]
        private Sensor sourceSensor;

        /// <summary>
        /// Unity runs this as a coroutine. It first waits until a mission name exists, then until
        /// that scene's entity managers exist, and only then wires up events, so no handler fires
        /// before the map is ready.
        /// </summary>
        private IEnumerator Start()
        {
            this.canvasScaler = this.canvas.GetComponent<CanvasScaler>();
            // Required because OnSceneUnloaded runs Start again after destroying the icon objects;
            // entries left here would point at destroyed images.
            this.vehicles.Clear();
            this.bullets.Clear();

            while (string.IsNullOrEmpty(RootLogic.Instance.CurrentMissionName))
            {
                yield return new WaitForEndOfFrame();
            }

            EntityManagers em;
            do
            {
                // Retried once per frame until non-null. The yield comes after the lookup, so one
                // frame passes even when the first lookup succeeds.
                em = EntityManagers.InstanceForScene(RootLogic.Instance.CurrentMissionName);
                yield return new WaitForEndOfFrame();
            } while (em == null);

            SceneManager.sceneUnloaded += this.OnSceneUnloaded;

            em.bullets.RaiseRegisterEvent += this.OnBulletCreated;
            em.bullets.RaiseUnregisteredEvent += this.OnBulletDestroyed;
            // Bullets that already exist are replayed through the creation handler so none is
            // missed; the null sender is not used.
            em.bullets.All().ForEach(t => this.OnBulletCreated(null, t));

            // If sourceSensor is still null, this only clears icons. The player-ship subscription
            // below repeats the switch once a sensor is known.
            this.SwitchToShowOnlySensorContactsMode();

            if (em.SceneLogic != null)
            {
                this.mapBackgroundImage.sprite = em.SceneLogic.MapBackgroundSprite;
                this.mapBackgroundImageSize = em.SceneLogic.MapBackgroundSize;
            }

            // Centring uses actualZoom, so it depends on the zoom at this moment.
            this.CenterViewOnPlayer();
            this.selectionBox.gameObject.SetActive(false);

            yield return new WaitForEndOfFrame();

            // For each emitted centre-of-universe object, the recenter handler is attached so pan
            // can follow shifts of the world origin.
            EntityManagers.Instance.CenterOfTheUniverseObservable.Subscribe(coi =>
            {
                coi.RaiseUniverseRecenterEvent += this.OnUniverseRecenter;
            });

            // Every emission, including null when the ship is gone, goes through
            // OnPlayerShipChange, which swaps sourceSensor.
            em.PlayerShipObservable.Subscribe(this.OnPlayerShipChange);

            this.StartCoroutine(this.PlayerShipDisorientationLoop());
        }

        /// <summary>
        /// Only the current mission's scene counts. The map closes, every canvas child except
        /// dontDeleteThese is destroyed and Start runs again, so it waits for the next mission and
        /// rebuilds its subscriptions and icons.
        /// </summary>
        private void OnSceneUnloaded(Scene sceneUnloaded)
        {
            if (sceneUnloaded.name != RootLogic.Instance.CurrentMissionName)
            {
                return;
            }

            this.canvas.enabled = false;
            // Stops the drift loop and any earlier Start that is still waiting, so the restart
            // below does not leave two copies running.
            this.StopAllCoroutines();
            this.canvas.transform.Children().Where(c => !this.dontDeleteThese.Contains(c)).ForEach(c => Destroy(c.gameObject));
            // Started explicitly, because Unity calls Start by itself only once per component.
            this.StartCoroutine(this.Start());
        }

        /// <summary>
        /// Checks every five seconds. While orientation is lost, it adds drift every 1/30 s along
        /// one random unit direction, scaled by 0.2 times the ship's speed fraction. At half the
        /// velocity limit that is 0.1 world units per tick, about 3 per second. After 300 s the
        /// inner loop breaks, and a new direction is picked at the next check while the accumulated
        /// vector is kept.
        /// </summary>
        private IEnumerator PlayerShipDisorientationLoop()
        {
            while (true)
            {
                if (EntityManagers.Instance && EntityManagers.Instance.PlayerShipPresent)
                {
                    var driftDirectionChangeAt = Time.time + 300;
                    var positionDriftDirection = UnityEngine.Random.onUnitSphere;
                    var playerShip = EntityManagers.Instance.PlayerShip;

                    while (playerShip.GetComponent<Sensor>().IsOrientationLost)
                    {
                        if (Time.time >= driftDirectionChangeAt)
                        {
                            break;
                        }

                        this.playerShipDisorientationVector += positionDriftDirection
                                                         * (0.2f
                                                         * playerShip.GetComponent<Steering>().getVelocityRelativeToVelocityLimit());

                        yield return new WaitForSeconds(1f / 30);
                    }

                    // The vector is zeroed only when orientation is back, not when the 300 s
                    // direction change breaks the loop.
                    if (!playerShip.GetComponent<Sensor>().IsOrientationLost)
                    {
                        this.playerShipDisorientationVector = Vector3.zero;
                    }
                }

                yield return new WaitForSeconds(5);
            }

            // ReSharper disable once FunctionNeverReturns
        }

        /// <summary>
        /// Order matters: icons are cleared before all registered targets are replayed, so
        /// Dictionary.Add meets no leftover keys. Icons built here carry no KnownObject, so they
        /// follow the true transforms.
        /// </summary>
        private void SwitchToShowEverythingMode()
        {
            var em = EntityManagers.Instance;

            em.radarTargets.RaiseRegisterEvent += this.OnRadarTargetCreated;
            em.RaiseRadarTargetDestroyedEvent += this.OnRadarTargetDestroyed;

            if (this.sourceSensor != null)
            {
                // Detaches detection updates so sensor events no longer add or relabel icons in
                // this mode.
                this.sourceSensor.RaiseDetectionEvent -= this.OnSensorDetectionEvent;
            }

            this.DestroyAllVehicleImages();
            em.radarTargets.All().ForEach(t => this.OnRadarTargetCreated(null, t));
        }

        private void SwitchToShowOnlySensorContactsMode()
        {
            var em = EntityManagers.Instance;

            // Removing a delegate that was never added does nothing on a C# event, so this is
            // harmless when switching from this mode to itself.
            em.radarTargets.RaiseRegisterEvent -= this.OnRadarTargetCreated;
            em.RaiseRadarTargetDestroyedEvent -= this.OnRadarTargetDestroyed;

            this.DestroyAllVehicleImages();

            if (this.sourceSensor != null)
            {
                this.sourceSensor.RaiseDetectionEvent += this.OnSensorDetectionEvent;
                this.sourceSensor.RaiseWitnessedDestructionEvent += this.OnWitnessedDestructionEvent;
                // Each icon built here keeps its KnownObject, so
                // UpdateVehicleIconPositionAndRotation draws the sensor's position, not the true
                // transform.
                this.sourceSensor.KnownObjects.ForEach(ko => this.CreateVehicleImage(ko.RadarTarget, ko));
            }
        }

        private void OnWitnessedDestructionEvent(object sender, KnownObject destroyedObject)
        {
            // Targets without an icon, for example ones hidden with DontShowOnMap, are ignored.
            if (this.vehicles.ContainsKey(destroyedObject.RadarTarget))
            {
                Destroy(this.vehicles[destroyedObject.RadarTarget].Image.gameObject);
                this.vehicles.Remove(destroyedObject.RadarTarget);
            }
        }

        private void DestroyAllVehicleImages()
        {
            // Unity's Destroy takes effect at the end of the frame, but the dictionary is emptied
            // at once, so the stale images are never touched again.
            foreach (var repr in this.vehicles.Values)
            {
                Destroy(repr.Image.gameObject);
            }

            this.vehicles.Clear();
        }

        private void OnSensorDetectionEvent(object sender, DetectionEvent detectionEvent)
        {
            var target = detectionEvent.KnownObject.RadarTarget;

            // These targets never get an icon in sensor mode, even after being detected.
            if (target.DontShowOnMap)
            {
                return;
            }

            if (!this.vehicles.ContainsKey(target))
            {
                this.CreateVehicleImage(target, detectionEvent.KnownObject);
            }
            else if (!ReferenceEquals(this.vehicles[target].KnownObject, detectionEvent.KnownObject))
            {
                this.vehicles[target].KnownObject = detectionEvent.KnownObject;
            }

            var repr = this.vehicles[target];

            // Acquired shows the real icon and name. Lower statuses switch to the anomaly icon
            // only if this object has never been identified, so an identified contact is not
            // downgraded.
            switch (detectionEvent.CurrentStatus)
            {
                case DetectionStatus.Acquired:
                    repr.Image.sprite = target.MapIcon;
                    this.SetIconLabel(repr, target.GetComponent<NamedObject>().displayName);
                    break;
                case DetectionStatus.Detected:
                case DetectionStatus.SemiDetected:
                case DetectionStatus.NotDetected:
                    if (repr.KnownObject.BestStatus != DetectionStatus.Acquired)
                    {
                        repr.Image.sprite = this.anomalyIconSprite;
                        this.SetIconLabel(repr, string.Empty);
                    }

                    break;
                default:
                    // Any status outside the four listed cases stops processing with an exception.
                    throw new InvalidOperationException("detection status " + repr.KnownObject.CurrentStatus + " not supported");
            }

            var originalColor = repr.Image.color;

            // A contact that only has a ghost position is drawn at half alpha, otherwise fully
            // opaque. UpdateVehicleRepr later keeps this alpha through PreserveAlpha when it
            // recolours.
            repr.Image.color = SetAlpha(originalColor, detectionEvent.KnownObject.GhostPosition.HasValue ? 0.5f : 1f);
        }

        private void SetIconLabel(MapVehicleRepr vehicleRepr, string text)
        {
            var label = GetIconLabel(vehicleRepr);

            // In show-everything mode icons have no KnownObject, so they always take the given
            // text even with sensor debug on.
            if (!this.sensorDebugEnabled || vehicleRepr.KnownObject == null)
            {
                label.text = text;
                return;
            }

            label.text = vehicleRepr.KnownObject.DebugName;
        }

        private void OnUniverseRecenter(object sender, Vector3 worldOffset)
        {
            // World Y is ignored. Subtracting the X/Z offset cancels a shift of +worldOffset in
            // every world position: offset (100, 0, -50) turns pan (10, 20) into (-90, 70).
            this.pan -= new Vector2(worldOffset.x, worldOffset.z);
        }

        private void CenterViewOn(Vector3 worldPosition)
        {
            // Solves (x + pan.x) * zoom = half the reference width. Example: width 1920, zoom 2,
            // world x 100 gives pan.x = -100 + 480 = 380, and (100 + 380) * 2 = 960, the centre.
            this.pan.x = -worldPosition.x
                         + (this.canvasScaler.referenceResolution.x / 2f) / this.actualZoom;

            this.pan.y = -worldPosition.z
                         + (this.canvasScaler.referenceResolution.y / 2f) / this.actualZoom;
        }

        private void OnPlayerShipChange(PlayerShip newPlayerShip)
        {
            if (newPlayerShip == null)
            {
                // Existing icons are kept; only their source of sensor data is dropped.
                this.sourceSensor = null;
                return;
            }

            this.sourceSensor = newPlayerShip.GetComponent<Sensor>();

            if (this.currentDisplayMode == DisplayMode.ShowOnlySensorContacts)
            {
                // Rebuilds the icons from the new ship's sensor, so contacts from the previous
                // ship disappear.
                this.SwitchToShowOnlySensorContactsMode();
            }
        }

        private void CenterViewOnPlayer()
        {
            // Without a player ship the view stays where it is.
            if (EntityManagers.Instance.PlayerShipPresent)
            {
                this.CenterViewOn(EntityManagers.Instance.PlayerShip.transform.position);
            }
        }

        private void Update()
        {
            // While the map is hidden nothing is updated; one-shot mode flags wait until it is
            // shown.
            if (!this.IsMapEnabledLocal())
            {
                return;
            }

            if (this.doSwitchToShowEverythingMode)
            {
                this.SwitchToShowEverythingMode();
                this.doSwitchToShowEverythingMode = false;
            }

            if (this.doSwitchToShowOnlySensorContactsMode)
            {
                this.SwitchToShowOnlySensorContactsMode();
                this.doSwitchToShowOnlySensorContactsMode = false;
            }

            // Lines and temporary nebula labels are rebuilt every frame, so the previous frame's
            // ones are removed first to keep them from piling up.
            this.mapLineRenderer.ClearAll();
            this.temporaryObjectHolder.DestroyObjectsAndClear();

            if (EntityManagers.Instance.PlayerShipPresent)
            {
                var playerShipPosition = EntityManagers.Instance.PlayerShip.transform.position;

                if (this.IsPositionVisibleOnScreen(this.WorldToCanvas(playerShipPosition)))
                {
                    // While the ship is on screen, pan moves by -velocity * dt as the ship moves
                    // by +velocity * dt, so the ship's canvas position stays put. Once it leaves
                    // the screen, the view stops following.
                    this.pan -= EntityManagers.Instance.PlayerShip.GetComponent<Rigidbody>().velocity.WithoutY() * Time.deltaTime;
                }
            }

            // The background is centred on the canvas position of the world origin, (0 + pan) *
            // zoom, and its extent scales with zoom. For size (1000, 1000), zoom 2 and pan (50, 0)
            // the centre is (100, 0) and it spans ±1000.
            var mapBackgroundPos = this.pan * this.actualZoom;
            var delta = (this.mapBackgroundImageSize * this.actualZoom) / 2f;

            this.mapBackgroundImage.rectTransform.offsetMin = mapBackgroundPos - delta;
            this.mapBackgroundImage.rectTransform.offsetMax = mapBackgroundPos + delta;

            foreach (var s in EntityManagers.Instance.nebulaShapes.All())
            {
                this.RenderImageForNebulaShape(s);
            }

            foreach (var knvKeyValuePair in this.vehicles)
            {
                this.UpdateVehicleRepr(knvKeyValuePair.Value, knvKeyValuePair.Key);
            }

            foreach (var kiKeyValuePair in this.bullets)
            {
                this.UpdateBullet(kiKeyValuePair.Value, kiKeyValuePair.Key);
            }

            // Keeps the background as the second child of the canvas, drawn above the first child
            // and below the icons that follow.
            this.mapBackgroundImage.rectTransform.SetSiblingIndex(1);
            this.SetMouseCursorAccordingToSelection();

            if (this.sensorDebugEnabled)
            {
                // With sensor debug on, every icon tied to a sensor object must show the sensor's
                // debug name; a mismatch is logged as an error each frame.
                var labelsForVehiclesWithSensorStatus = this.vehicles.Values.Where(r => r.KnownObject != null);

                foreach (var vehicleRepr in labelsForVehiclesWithSensorStatus)
                {
                    var labelText = GetIconLabel(vehicleRepr).text;
                    var expectedText = vehicleRepr.KnownObject.DebugName;

                    if (labelText != expectedText)
                    {
                        Debug.LogError(
                            "Label not updated for " + vehicleRepr.KnownObject.RadarTarget.name +
                                ". expected \"" + expectedText + "\", got \"" + labelText + "\". Sensor event did not fire?"
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Only the nebula's Z level nearest the player ship is drawn bright, with its levels above
        /// and below darker. Each level is a closed ring of nodes walked until it returns to its
        /// start. The name label is centred on the mean of the bright level's vertices. Without a
        /// player ship nothing is drawn.
        /// </summary>
        private void RenderImageForNebulaShape(NebulaShape nebulaShape)
        {
            if (!EntityManagers.Instance.PlayerShipPresent)
            {
                return;
            }

            // The nearest level is drawn in baseColor (green darkened 20 percent), and its
            // neighbours are drawn 50 percent darker again.
            var baseColor = UnityEngine.Color.green.DarkenPercent(20);
            var lineColor = baseColor.DarkenPercent(50);
            var closestNode = nebulaShape.FindClosestNodeByZLevel(EntityManagers.Instance.PlayerShip.transform.position);
            var closestNodeVerticesInWorld = new LinkedList<Vector3>();

            // Up or Down may be null at the top or bottom level and are skipped.
            foreach (var node in new[] {closestNode, closestNode.Up, closestNode.Down})
            {
                if (node == null)
                {
                    continue;
                }

                var n = node;

                // The Next chain must lead back to the starting node, because the loop ends only
                // there.
                do
                {
                    var worldLocation = nebulaShape.transform.TransformPoint(n.Vertex);

                    this.mapLineRenderer.DrawLine(
                        this.WorldToCanvas(worldLocation),
                        this.WorldToCanvas(nebulaShape.transform.TransformPoint(n.Next.Vertex)),
                        node == closestNode ? baseColor : lineColor
                    );

                    if (node == closestNode)
                    {
                        closestNodeVerticesInWorld.AddLast(worldLocation);
                    }

                    n = n.Next;
                } while (n != node);
            }

            // The do-while runs at least once for closestNode, so the list has a vertex and
            // Aggregate has input. Vertices (0,0,0), (10,0,0), (10,0,10) and (0,0,10) give the
            // mean (5,0,5).
            var averagePosOnCanvas = this.WorldToCanvas(closestNodeVerticesInWorld.Aggregate((a, b) => a + b) / closestNodeVerticesInWorld.Count());
            // ReSharper disable once PossibleNullReferenceException
            var text = Instantiate(this.freeLabelPrefab, this.canvas.transform);

            text.GetComponent<Text>().text = nebulaShape.Nebula.GetComponent<RadarTarget>().name;
            text.GetComponent<Text>().color = baseColor;
            // A 64 by 64 box centred on the mean point. Anchors at the bottom-left corner make the
            // offsets act as canvas coordinates.
            text.offsetMin = averagePosOnCanvas - 32 * Vector2.one;
            text.offsetMax = averagePosOnCanvas + 32 * Vector2.one;
            text.anchorMin = text.anchorMax = Vector2.zero;

            this.temporaryObjectHolder.RegisterObject(text);
        }

        private void LateUpdate()
        {
            // Checked even while the map is hidden, so the toggle can open it.
            if (RootLogic.Player.GetButtonDown(ATWI.Action.ToggleMap))
            {
                this.SetMapActive(!this.canvas.enabled);
                // The ship camera is switched off while the map is shown, and back on when it
                // closes.
                EntityManagers.Instance.starshipCameraControl.Camera.enabled = !this.canvas.enabled;
            }

            if (!this.IsMapEnabledLocal())
            {
                return;
            }

            var posOnCanvas = this.MousePositionOnCanvas();

            if (Input.GetMouseButton(0))
            {
                if (!this.dragBeginPoint.HasValue)
                {
                    this.dragBeginPoint = posOnCanvas;
                    this.selectionBox.gameObject.SetActive(true);
                }

                // Normalized keeps the size positive when dragging left or down.
                var rect = new Rect(this.dragBeginPoint.Value, posOnCanvas - this.dragBeginPoint.Value)
                           .Normalized();

                this.selectionBox.offsetMin = rect.position;
                this.selectionBox.offsetMax = rect.position + rect.size;

                var selectables = this.vehicles.Where(e => this.IsTargetSelectable(e.Key));

                foreach (var kv in selectables)
                {
                    // Only selectable vehicles are marked, and the test uses the icon's lower-left
                    // offset corner, not its centre.
                    kv.Value.IsInBoundingBox = rect.Contains(kv.Value.Image.rectTransform.offsetMin);
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                this.dragBeginPoint = null;
                this.selectionBox.gameObject.SetActive(false);

                var expandSelection = Input.GetKey(KeyCode.LeftShift);
                foreach (var repr in this.vehicles.Values)
                {
                    // With left Shift held, boxed ships are added to the selection; otherwise the
                    // box replaces it.
                    repr.IsSelected = expandSelection ? repr.IsInBoundingBox || repr.IsSelected : repr.IsInBoundingBox;
                    repr.IsInBoundingBox = false;
                }

                // A box under 5 square canvas units counts as a click and selects the first
                // selectable icon under the cursor.
                if (this.selectionBox.rect.Area() < 5)
                {
                    var targetUnderCursor = this.FindVehicleUnderCursor(posOnCanvas);
                    if (targetUnderCursor != null && this.IsTargetSelectable(targetUnderCursor.Target))
                    {
                        targetUnderCursor.Repr.IsSelected = true;
                    }
                }
            }

            if (Input.GetMouseButtonDown(1))
            {
                var selectedVehicles = this.vehicles.Where(e => e.Value.IsSelected).ToList();
                var vehicleUnderCursor = this.FindVehicleUnderCursor(posOnCanvas);

                if (vehicleUnderCursor != null)
                {
                    // The blink gives feedback on the clicked target, or on the selected ships
                    // when empty space was clicked.
                    vehicleUnderCursor.Repr.Image.gameObject.AddComponent<BlinkImage>();
                }
                else
                {
                    selectedVehicles.ForEach(sv => sv.Value.Image.gameObject.AddComponent<BlinkImage>());
                }

                var canvasPositionOfOrder = posOnCanvas;
                var enqueue = Input.GetKey(KeyCode.LeftShift);

                foreach (var vehicleKvp in selectedVehicles)
                {
                    var vehicle = vehicleKvp.Key;
                    var shipAi = vehicle.GetComponent<ShipAI>();
                    // Each selected ship gets its own order. All selected ships are passed so a
                    // move order's height is their mean Y.
                    var order = this.CreateOrderFromContext(
                        shipAi,
                        selectedVehicles.Select(e => e.Key),
                        canvasPositionOfOrder,
                        vehicleUnderCursor
                    );

                    if (!enqueue)
                    {
                        // Without left Shift, the new order replaces the ship's queue instead of
                        // being appended.
                        shipAi.ClearOrders();
                    }

                    shipAi.AddOrder(order);
                }
            }

            if (Input.GetMouseButton(2))
            {
                // 400 units per second at axis value 1, divided by zoom so the screen speed stays
                // constant: at zoom 2 that is 200 world units per second.
                this.pan.x += RootLogic.Player.GetAxis(ATWI.Action.Horizontal) * Time.unscaledDeltaTime * 400 / this.actualZoom;
                this.pan.y += RootLogic.Player.GetAxis(ATWI.Action.Vertical) * Time.unscaledDeltaTime * 400 / this.actualZoom;
            }

            var mouseScrollDelta = Input.mouseScrollDelta;

            if (Mathf.Abs(mouseScrollDelta.y) > 0.01f)
            {
                // Each scroll step multiplies the target by 1.25 or 0.75, so 2 becomes 2.5 or 1.5.
                // The steps are not inverse: 2 → 2.5 → 1.875.
                var newZoom = this.targetZoom * (mouseScrollDelta.y > 0 ? 1.25f : 0.75f);

                this.zoomOriginOnCanvas = posOnCanvas;
                this.targetZoom = newZoom;
            }

            // Closes 15 * dt of the remaining gap per frame. At 60 fps that is a quarter: target
            // 2.5 and actual 2 give delta 0.125. Unscaled time keeps zooming working when game
            // time is paused.
            var delta = (this.targetZoom - this.actualZoom) * Time.unscaledDeltaTime * 15f;
            var cursorPositionInWorldBeforeZoom = this.CanvasToWorld(this.zoomOriginOnCanvas);
            var cursorPositionInWorldAfterZoom = this.CanvasToWorld(this.zoomOriginOnCanvas, this.actualZoom + delta);

            // Shifting pan by the difference between the world points under the zoom origin at the
            // old and new zoom keeps that point at the same canvas position after actualZoom
            // changes.
            this.pan.x += cursorPositionInWorldAfterZoom.x - cursorPositionInWorldBeforeZoom.x;
            this.pan.y += cursorPositionInWorldAfterZoom.z - cursorPositionInWorldBeforeZoom.z;

            this.actualZoom += delta;

            //
            // hotkeys
            //

            if (RootLogic.Player.GetButton(ATWI.Action.CenterViewOnShip))
            {
                this.CenterViewOnPlayer();
            }
        }

        private bool IsPositionVisibleOnScreen(Vector2 canvasPosition)
        {
            // Strict bounds in reference-resolution units, so a point exactly on an edge counts as
            // off screen.
            return canvasPosition.x > 0 && canvasPosition.y > 0
                                        && canvasPosition.x < this.canvasScaler.referenceResolution.x
                                        && canvasPosition.y < this.canvasScaler.referenceResolution.y;
        }

        private void SetMapActive(bool shouldMapBeEnabled)
        {
            if (!shouldMapBeEnabled)
            {
                // Closing clears selection and box marks, so the map reopens with nothing
                // selected.
                foreach (var repr in this.vehicles.Values)
                {
                    repr.IsSelected = false;
                    repr.IsInBoundingBox = false;
                }

                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                // The cursor stays hidden after closing when mouse steering is enabled.
                Cursor.visible = !EntityManagers.Instance.SceneLogic.MouseSteeringEnabled;
            }
            else
            {
                Cursor.visible = true;
            }

            this.canvas.enabled = shouldMapBeEnabled;
        }

        /// <summary>
        /// ai is null when only the cursor preview needs the order type. vehicles must not be
        /// empty, since Average needs input. Clicking empty space moves to the clicked X/Z at the
        /// vehicles' mean height: ships at y 10 and 30 give y 20.
        /// </summary>
        private Order CreateOrderFromContext(ShipAI ai, IEnumerable<RadarTarget> vehicles, Vector2 mouseOnCanvas, [CanBeNull] TargetWithVehicleRepr vehicleUnderCursor)
        {
            if (vehicleUnderCursor == null)
            {
                var newPos = this.CanvasToWorld(mouseOnCanvas);

                newPos.y = vehicles.Average(v => v.transform.position.y);

                return new MoveOrder(ai, newPos);
            }

            var target = vehicleUnderCursor.Target;

            // Player ships are escorted. Orbitable celestial bodies are orbited, other celestial
            // bodies are moved to, and every other race is attacked.
            if (target.race == Race.PLAYER)
            {
                return new EscortOrder(target);
            }

            if (target.race == Race.CELESTIAL_BODY)
            {
                var sof = target.GetComponent<SphereOfInfluence>();

                if (sof != null && sof.canBeOrbited)
                {
                    return new EnterOrbitOrder(ai, target);
                }

                return new MoveOrder(ai, target.transform.position);
            }

            return new AttackOrder(target);
        }

        private void SetMouseCursorAccordingToSelection()
        {
            var vehicleUnderCursor = this.FindVehicleUnderCursor();

            // With a selection, the cursor previews the order a right click would give. Here all
            // vehicle keys feed the height average, which only matters for the throwaway order.
            if (this.vehicles.Values.Any(v => v.IsSelected))
            {
                var order = this.CreateOrderFromContext(null, this.vehicles.Keys, this.MousePositionOnCanvas(), vehicleUnderCursor);

                Cursor.SetCursor(this.SpriteForOrder(order).texture, cursorIconSize / 2, CursorMode.Auto);
                return;
            }

            if (vehicleUnderCursor != null && this.IsTargetSelectable(vehicleUnderCursor.Target))
            {
                Cursor.SetCursor(this.selectSprite.texture, cursorIconSize / 2, CursorMode.Auto);
                return;
            }

            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }

        private Sprite SpriteForOrder(Order order)
        {
            if (order is MoveOrder)
            {
                return this.moveOrderSprite;
            }

            if (order is AttackOrder)
            {
                return this.attackOrderSprite;
            }

            if (order is EscortOrder)
            {
                return this.escortOrderSprite;
            }

            if (order is EnterOrbitOrder)
            {
                return this.enterOrbitOrderSprite;
            }

            // An order type with no sprite falls back to the move sprite after logging an error.
            Debug.LogError("No sprite for order type: " + order.GetType());
            return this.moveOrderSprite;
        }

        [CanBeNull]
        private TargetWithVehicleRepr FindVehicleUnderCursor(Vector2? mouseOnCanvas = null)
        {
            // Returns the first icon whose offset rectangle contains the point. Dictionary order
            // is unspecified, so overlapping icons have no defined winner. With no argument, the
            // live mouse position is used.
            return this.vehicles.Where(e => e.Value.Image.rectTransform.OffsetRect().Contains(mouseOnCanvas ?? this.MousePositionOnCanvas()))
                .Select(e => new TargetWithVehicleRepr(e.Key, e.Value)).FirstOrDefault();
        }

        private Vector2 MousePositionOnCanvas()
        {
            // Scales screen pixels to reference-resolution units on each axis: on a 1280x720
            // screen with reference 1920x1080, (640, 360) becomes (960, 540).
            return (Vector2) RootLogic.MousePosition / new Vector2(Screen.width, Screen.height) * this.canvasScaler.referenceResolution;
        }

        private void UpdateVehicleRepr(MapVehicleRepr repr, RadarTarget target)
        {
            this.UpdateVehicleIconPositionAndRotation(repr, target);

            // The label is counter-rotated against the icon so its text stays upright.
            GetIconLabel(repr).rectTransform.localRotation =
                Quaternion.Euler(0, 0, -repr.Image.rectTransform.localRotation.eulerAngles.z) ;

            // While a BlinkImage component is present it owns the colour, so recolouring is
            // skipped.
            if (repr.Image.GetComponent<BlinkImage>() == null)
            {
                repr.Image.color = PreserveAlpha(repr.Image.color,
                    repr.IsInBoundingBox || repr.IsSelected ? UnityEngine.Color.white : RaceColor.ForRadarTarget(target));

                GetIconLabel(repr).color = repr.Image.color;
            }

            if (this.sensorDebugEnabled)
            {
                // With a KnownObject, SetIconLabel writes the debug name instead; icons without
                // one literally show this text.
                this.SetIconLabel(repr, "ignored");
            }

            if (repr.IsSelected)
            {
                var orders = target.GetComponent<ShipAI>().Orders.ToList();
                if (orders.Count > 0)
                {
                    for (var i = 0; i < orders.Count; i++)
                    {
                        // Draws the order queue as a chain: from the icon's centre to the first
                        // order, then from each order's position to the next.
                        var from = i == 0
                            ? repr.Image.rectTransform.OffsetRect().center
                            : this.WorldToCanvas(orders[i - 1].OrderPosition());

                        var to = this.WorldToCanvas(orders[i].OrderPosition());

                        this.mapLineRenderer.DrawLine(from, to, orders[i].OrderColor());
                    }
                }
            }
        }

        private static Text GetIconLabel(MapVehicleRepr repr)
        {
            // Relies on a child named Label in the icon prefab. Bullet icons have it destroyed, so
            // this is only for vehicles.
            return repr.Image.transform.Find("Label").GetComponent<Text>();
        }

        private void UpdateBulletIconPositionAndRotation(RectTransform imageTransform, Transform targetTransform)
        {
            var posOnCanvas = this.WorldToCanvas(targetTransform.position);
            // Bullets always get the default size.
            var halfIconSize = (this.EffectiveIconSize(targetTransform) / 2);

            this.UpdateIconSizeRotationAndName(targetTransform, imageTransform, posOnCanvas, halfIconSize);
        }

        private void UpdateVehicleIconPositionAndRotation(MapVehicleRepr repr, RadarTarget radarTarget)
        {
            Vector2 posOnCanvas;
            // Drift is applied only to the player ship's own icon, and only while its sensor has
            // lost orientation.
            var positionDisorientationVector = EntityManagers.Instance.PlayerShipPresent
                                               && radarTarget.gameObject == EntityManagers.Instance.PlayerShip
                                               && EntityManagers.Instance.PlayerShip.GetComponent<Sensor>().IsOrientationLost
                ? this.playerShipDisorientationVector
                : Vector3.zero;

            if (repr.KnownObject != null)
            {
                // Refreshes the KnownObject from the sensor's current list by target and keeps the
                // old one when none matches. A KnownObject here requires sourceSensor to be set.
                repr.KnownObject = this.sourceSensor.KnownObjects.FirstOrDefault(ko => ko.RadarTarget == repr.KnownObject.RadarTarget) ?? repr.KnownObject;
                posOnCanvas = this.WorldToCanvas(repr.KnownObject.EffectivePosition + positionDisorientationVector);
            }
            else
            {
                posOnCanvas = this.WorldToCanvas(radarTarget.transform.position + positionDisorientationVector);
            }

            // The target's world dimensions scaled by zoom, raised through EffectiveIconSize so
            // small ships do not vanish.
            var halfIconSize = (this.EffectiveIconSize(radarTarget.transform, repr.WorldSize * this.actualZoom) / 2);
            var imageTransform = repr.Image.rectTransform;

            this.UpdateIconSizeRotationAndName(radarTarget.transform, imageTransform, posOnCanvas, halfIconSize);
        }

        private void UpdateIconSizeRotationAndName(Transform targetTransform, RectTransform imageTransform, Vector2 positionOnCanvas, Vector2 iconSizeHalf)
        {
            // Centres the icon on the position, using offsets as canvas coordinates because the
            // anchors sit at the bottom-left corner.
            imageTransform.offsetMin = positionOnCanvas - iconSizeHalf;
            imageTransform.offsetMax = positionOnCanvas + iconSizeHalf;

            imageTransform.localRotation = this.ConvertRotation(targetTransform.rotation);
            // The icon object is renamed after its target every frame.
            imageTransform.name = targetTransform.name;
        }

        private Vector2 EffectiveIconSize(Transform targetTransform, Vector2? customSize = null)
        {
            if (!customSize.HasValue)
            {
                return defaultIconSize;
            }

            // Sizes above the default magnitude are used as they are. Smaller ones keep their
            // direction at the default scale: (10, 10) normalises to (0.707, 0.707) and becomes
            // about (16.97, 16.97).
            if (customSize.Value.magnitude > defaultIconSize.magnitude)
            {
                return customSize.Value;
            }
            
            return defaultIconSize * customSize.Value.normalized;
        }

        private void UpdateBullet(Image bulletImage, Bullet bullet)
        {
            this.UpdateBulletIconPositionAndRotation(bulletImage.rectTransform, bullet.transform);
            // The colour follows the owner's race and is set every frame.
            bulletImage.color = RaceColor.ForRace(bullet.Owner.race);
        }

        private Quaternion ConvertRotation(Quaternion rotation)
        {
            // World yaw about Y becomes a rotation about the canvas Z axis. It is negated because
            // Unity's positive Y rotation looks clockwise from above, while positive UI Z rotation
            // is counter-clockwise.
            return Quaternion.Euler(0.0f, 0.0f, -rotation.eulerAngles.y);
        }

        private Vector2 WorldToCanvas(Vector3 worldPosition)
        {
            // World Y is dropped. World (10, 5, -20) with pan (30, 40) and zoom 2 maps to (80,
            // 40).
            return new Vector2((worldPosition.x + this.pan.x) * this.actualZoom,
                (worldPosition.z + this.pan.y) * this.actualZoom);
        }

        private Vector3 CanvasToWorld(Vector2 canvasPosition, float? customZoom = null)
        {
            // Inverse of WorldToCanvas for X/Z, with Y set to 0: (80, 40) at zoom 2 and pan (30,
            // 40) gives (10, 0, -20). customZoom lets LateUpdate evaluate a zoom it has not yet
            // applied.
            return new Vector3(
                canvasPosition.x / (customZoom ?? this.actualZoom) - this.pan.x,
                0,
                canvasPosition.y / (customZoom ?? this.actualZoom) - this.pan.y
            );
        }

        /// <summary>
        /// Used in show-everything mode, so the icon has no KnownObject and follows the true
        /// transform.
        /// </summary>
        private void OnRadarTargetCreated(object ignored, RadarTarget target)
        {
            this.CreateVehicleImage(target);
        }

        private void CreateVehicleImage([NotNull] RadarTarget target, [CanBeNull] KnownObject knownObject = null)
        {
            var result = Instantiate(this.mapIconPrefab, this.canvas.transform);

            result.sprite = target.MapIcon;

            var repr = new MapVehicleRepr(result, knownObject);

            this.SetupVehicleIconImage(repr, target);
            this.vehicles.Add(target, repr);
        }

        private void OnBulletCreated(object ignored, Bullet bullet)
        {
            var result = Instantiate(this.mapIconPrefab, this.canvas.transform);

            result.sprite = this.bulletSprite;
            SetupBulletIconImage(result);
            this.bullets.Add(bullet, result);
        }

        private static void SetupBulletIconImage(Image image)
        {
            var imageTransform = image.rectTransform;

            // Anchors at the bottom-left corner make the offsets act as canvas coordinates. The
            // label is removed because bullets show no name.
            imageTransform.anchorMin = imageTransform.anchorMax = Vector2.zero;
            imageTransform.localScale = new Vector3(ICON_SCALE, ICON_SCALE, ICON_SCALE);

            Destroy(imageTransform.Find("Label").gameObject);
        }

        private void SetupVehicleIconImage(MapVehicleRepr vehicle, RadarTarget target)
        {
            var imageTransform = vehicle.Image.rectTransform;

            imageTransform.anchorMin = imageTransform.anchorMax = Vector2.zero;
            // Stores the target's world dimensions for later icon sizing.
            vehicle.WorldSize = target.transform.TargetDimensionsFromGeometry();
            GetIconLabel(vehicle).text = target.GetComponent<NamedObject>().displayName;
        }

        private void OnRadarTargetDestroyed(object ignored, RadarTarget target)
        {
            var repr = this.vehicles[target];

            // A destroyed Unity object compares equal to null, so an image already destroyed is
            // skipped here.
            if (repr == null || repr.Image == null)
            {
                return;
            }

            this.vehicles.Remove(target);
            Destroy(repr.Image.gameObject);
        }

        private void OnBulletDestroyed(object ignored, Bullet bullet)
        {
            var repr = this.bullets[bullet];
            if (repr == null)
            {
                return;
            }

            this.bullets.Remove(bullet);
            Destroy(repr.gameObject);
        }

        private bool IsTargetSelectable(RadarTarget target)
        {
            // Only player-race targets whose ShipAI accepts map orders can be selected.
            var ai = target.GetComponent<ShipAI>();
            return target.race == Race.PLAYER && ai != null && ai.CanTakeOrdersFromMapScreen;
        }

        private static UnityEngine.Color PreserveAlpha(UnityEngine.Color sourceColor, UnityEngine.Color colorToSet)
        {
            // Takes the new RGB but keeps the old alpha, which preserves the half alpha set for
            // ghost contacts.
            return new UnityEngine.Color(colorToSet.r, colorToSet.g, colorToSet.b, sourceColor.a);
        }

        private static UnityEngine.Color SetAlpha(UnityEngine.Color sourceColor, float alpha)
        {
            return new UnityEngine.Color(sourceColor.r, sourceColor.g, sourceColor.b, alpha);
        }

        public static bool IsMapEnabled()
        {
            try
            {
                // Reads the canvas on the second root object of the scene named map. Any
                // exception, such as the scene not being loaded or having too few roots, reports
                // the map as closed.
                var mapScene = SceneManager.GetSceneByName("map");

                return mapScene.GetRootGameObjects()[1].GetComponent<Canvas>().enabled;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void SetMapEnabled(bool shouldMapBeEnabled)
        {
            try
            {
                var mapScene = SceneManager.GetSceneByName("map");
                // Expects MapLogic on the first root object. Failures are ignored, and unlike the
                // toggle in LateUpdate the ship camera is left unchanged.
                var map = mapScene.GetRootGameObjects()[0].GetComponent<MapLogic>();

                map.SetMapActive(shouldMapBeEnabled);
            }
            catch (Exception)
            {
            }
        }

        private bool IsMapEnabledLocal()
        {
            return this.canvas.enabled;
        }

        /// <summary>
        /// Pairs a radar target with its icon so callers get both from one lookup.
        /// </summary>
        private class TargetWithVehicleRepr
        {
            public TargetWithVehicleRepr(RadarTarget target, MapVehicleRepr repr)
            {
                this.Target = target;
                this.Repr = repr;
            }

            public RadarTarget Target { get; private set; }
            public MapVehicleRepr Repr { get; private set; }
        }

        /// <summary>
        /// Show-everything draws every registered radar target; show-only-sensor-contacts draws
        /// only what the player ship's sensor reports.
        /// </summary>
        private enum DisplayMode
        {
            ShowEverything,
            ShowOnlySensorContacts
        }
    }
}
