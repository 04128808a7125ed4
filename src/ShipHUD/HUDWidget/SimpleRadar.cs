/*
 * Draws a HUD radar that keeps one small image per player-ship sensor contact, sensor noise blip
 * and incoming missile, all parented under a shared radar image, and moves them every frame.
 * Events set up the state. The player-ship observable picks which Sensor and Steering to listen
 * to. Sensor events add noise blips and drop lost contacts, and missile alerts add or remove
 * missile blips. Update then removes images whose subjects are gone and redraws the rest by
 * turning each world position into a direction in the camera's local space. Blip images live in
 * three places: a dictionary keyed by name, a list keyed by RadarTarget reference, and a list of
 * missile entries.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.OuterSpace;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Weapons;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UniRx;

namespace LORVEVEX.ShipHUD.HUDWidget
{
    /// <summary>
    /// The required StarshipCameraControl is fetched in Awake, and its transform is the frame every
    /// blip direction is measured in.
    /// </summary>
    [RequireComponent(typeof(StarshipCameraControl))]
    public class SimpleRadar : MonoBehaviour
    {
        /// <summary>
        /// True when any target blip belongs to a PIRATES-race target or any missile blip exists;
        /// the sound coroutine polls it every 0.1 seconds.
        /// </summary>
        public bool HasEnemies
        {
            get { return targetImages.Any(img => img.Target.race == Race.PIRATES) || missileImages.Any(); }
        }

        [UnityEngine.SerializeField]
        Image imagePrefab;
        [UnityEngine.SerializeField]
        Image blipPrefab;

        const string OBJECT_NAME_PREFIX = "image for ";
        Image image;
        /// <summary>
        /// Name-keyed images, used for noise blips (keyed by their Name) and for names built by
        /// BlipNameFromObject; Update rebuilds this dictionary to drop entries whose image compares
        /// null.
        /// </summary>
        Dictionary<string, Image> blipImages = new Dictionary<string, Image>();
        readonly List<NoiseBlip> noiseBlips = new List<NoiseBlip>();
        readonly List<MissileBlip> missileImages = new List<MissileBlip>();
        /// <summary>
        /// Contact blips drawn by DrawBlip(KnownObject), matched by RadarTarget reference rather
        /// than by name.
        /// </summary>
        readonly List<RadarTargetBlip> targetImages = new List<RadarTargetBlip>();
        StarshipCameraControl starshipCamera;
        Sensor sensor;
        CompositeDisposable disposables = new CompositeDisposable();
        Steering steering;
        /// <summary>
        /// RadarTarget of the sphere of influence the ship is in, or null;
        /// KnownObjectShouldHaveBlip reads it to hide that body.
        /// </summary>
        RadarTarget currentSoiRadarTarget;

        class RadarTargetBlip
        {
            public RadarTarget Target;
            public Image Blip;
        }

        void Awake()
        {
            starshipCamera = GetComponent<StarshipCameraControl>();
        }

        void Start()
        {
            EntityManagers.Instance.RaiseRadarTargetDestroyedEvent += RadarTargetDestroyed;
            EntityManagers.Instance.Alerts.RaiseRegisterEvent += OnAlertCreated;
            EntityManagers.Instance.Alerts.RaiseUnregisteredEvent += OnAlertRemoved;
            // Every blip is instantiated as a child of this image's transform.
            image = Instantiate(imagePrefab);
            image.GetComponent<Widget>().addSelfToLayout();

            // This subscription is what attaches the Sensor and Steering listeners; until a ship
            // arrives, sensor stays null and Update draws nothing.
            disposables.Add(EntityManagers.Instance.PlayerShipObservable.Subscribe(OnNextPlayerShip));

            StartCoroutine(PlayEnemiesNearbySound());
        }

        void OnAlertRemoved(object sender, Alert alert)
        {
            // Any alert removal sweeps every missile entry whose Transform now compares null, not
            // just the one tied to the removed alert; images are destroyed before the entries are
            // dropped.
            missileImages
                .Where(mb => mb.Missile == null)
                .ToList()
                .Select(mb => mb.Blip.gameObject)
                .ToList()
                .ForEach(Destroy);

            missileImages.RemoveAll(mb => mb.Missile == null);
        }

        void OnAlertCreated(object sender, Alert alert)
        {
            if (alert.id != AlertID.MISSILE)
            {
                return;
            }
            // Only missile alerts aimed at the current ship's Steering transform get a blip; with
            // no ship yet, steering is null and the alert is ignored.
            if (steering == null || alert.recipient != steering.transform)
            {
                return;
            }

            var element = new MissileBlip { Blip = Instantiate(blipPrefab, image.transform, false), Missile = alert.owner };
            missileImages.Add(element);
        }

        /// <summary>
        /// Detaches from the previous ship's components before attaching to the new one, so an old
        /// ship's events no longer reach this radar; a null ship leaves the radar detached with its
        /// named blips cleared.
        /// </summary>
        void OnNextPlayerShip(PlayerShip nextPlayerShip)
        {
            if (steering != null)
            {
                steering.RaiseReferenceBodyChange -= ReferenceBodyChanged;
            }
            if (sensor != null)
            {
                sensor.RaiseNoiseBlipAppearEvent -= NoiseBlipAppear;
                sensor.RaiseNoiseBlipFadeEvent -= NoiseBlipFade;
                sensor.RaiseDetectionEvent -= DetectionEvent;
            }

            ClearAllBlips();

            if (nextPlayerShip == null)
            {
                return;
            }

            steering = nextPlayerShip.GetComponent<Steering>();
            steering.RaiseReferenceBodyChange += ReferenceBodyChanged;

            sensor = nextPlayerShip.GetComponent<Sensor>();
            if (sensor != null)
            {
                sensor.RaiseNoiseBlipAppearEvent += NoiseBlipAppear;
                sensor.RaiseNoiseBlipFadeEvent += NoiseBlipFade;
                sensor.RaiseDetectionEvent += DetectionEvent;
            }
        }

        /// <summary>
        /// Destroys only the name-keyed images and forgets all noise blips; targetImages and
        /// missileImages are not touched here.
        /// </summary>
        public void ClearAllBlips()
        {
            foreach (var b in blipImages.Values.Where(b => b != null))
            {
                Destroy(b.gameObject);
            }
            blipImages.Clear();
            noiseBlips.Clear();
        }

        /// <summary>
        /// When a detection change makes an object fail KnownObjectShouldHaveBlip, both its
        /// name-keyed image and its reference-keyed blip are removed here, since Update's dead-blip
        /// filter does not look at detection status.
        /// </summary>
        void DetectionEvent(object sender, DetectionEvent e)
        {
            if (!KnownObjectShouldHaveBlip(e.KnownObject))
            {
                DestroyBlipForObject(e.KnownObject.RadarTarget.gameObject);
                var lostBlip = targetImages.Find(t => t.Target == e.KnownObject.RadarTarget);
                if (lostBlip != null)
                {
                    Destroy(lostBlip.Blip.gameObject);
                    targetImages.Remove(lostBlip);
                }
            }
        }

        void ReferenceBodyChanged(object sender, SphereOfInfluence newRefBody)
        {
            // A null body clears the hidden target, and so does a body without a RadarTarget
            // component.
            currentSoiRadarTarget = (null == newRefBody) ? null : newRefBody.GetComponent<RadarTarget>();
        }

        void OnDestroy()
        {
            // Disposing stops further OnNextPlayerShip calls; the rest undoes every event hookup
            // made in Start and OnNextPlayerShip.
            disposables.Dispose();
            if (image != null)
            {
                Destroy(image.gameObject);
            }
            if (sensor != null)
            {
                sensor.RaiseNoiseBlipAppearEvent -= NoiseBlipAppear;
                sensor.RaiseNoiseBlipFadeEvent -= NoiseBlipFade;
                sensor.RaiseDetectionEvent -= DetectionEvent;
            }
            if (steering != null)
            {
                steering.RaiseReferenceBodyChange -= ReferenceBodyChanged;
            }
            // The manager singleton is checked because it may already be null when this component
            // is torn down.
            if (EntityManagers.Instance != null)
            {
                EntityManagers.Instance.RaiseRadarTargetDestroyedEvent -= RadarTargetDestroyed;
                EntityManagers.Instance.Alerts.RaiseRegisterEvent -= OnAlertCreated;
                EntityManagers.Instance.Alerts.RaiseUnregisteredEvent -= OnAlertRemoved;
            }
        }

        /// <summary>
        /// Only the name-keyed image is removed here, and an unknown name or already null image is
        /// a no-op; the matching targetImages entry is dropped by Update once its target reports
        /// IsDestroyed.
        /// </summary>
        void RadarTargetDestroyed(object sender, RadarTarget target)
        {
            var name = BlipNameFromObject(target.gameObject);
            if (!blipImages.ContainsKey(name))
            {
                return;
            }
            var existing = blipImages[name];
            if (null == existing)
            {
                return;
            }
            blipImages.Remove(name);
            Destroy(existing.gameObject);
        }

        /// <summary>
        /// Removes the fading blip's named image if one exists, and removes the blip from
        /// noiseBlips in every case so it is no longer drawn.
        /// </summary>
        void NoiseBlipFade(object sender, NoiseBlip e)
        {
            if (blipImages.ContainsKey(e.Name))
            {
                if (blipImages[e.Name] != null)
                {
                    Destroy(blipImages[e.Name].gameObject);
                }
                blipImages.Remove(e.Name);
            }
            noiseBlips.Remove(e);
        }

        void NoiseBlipAppear(object sender, NoiseBlip e)
        {
            noiseBlips.Add(e);
        }

        bool KnownObjectShouldHaveBlip(KnownObject ko)
        {
            // The current sphere-of-influence body is hidden when it is flagged hideWhenInsideSOI;
            // every other contact needs a known orientation plus either a ghost position or
            // Detected/Acquired status.
            if (currentSoiRadarTarget != null && currentSoiRadarTarget.hideWhenInsideSOI && ko.RadarTarget == currentSoiRadarTarget)
            {
                return false;
            }
            // ghost positions mean that detection has ended
            return !ko.IsOrientationLost
                && (ko.GhostPosition.HasValue ||
                    ko.CurrentStatus == DetectionStatus.Detected ||
                    ko.CurrentStatus == DetectionStatus.Acquired);
        }

        // Update is called once per frame
        void Update()
        {
            // With no camera target or no sensor, nothing is removed or drawn, and existing images
            // stay where they were last placed.
            if (starshipCamera.Target == null || sensor == null)
            {
                return;
            }

            // Known objects, minus destroyed ones and the player's own ship; their derived names
            // decide which name-keyed images survive this frame.
            var radarTargets = sensor.KnownObjects
                // filter out destroyed objects
                .Where(ko => !ko.RadarTarget.IsDestroyed && ko.RadarTarget.gameObject != EntityManagers.Instance.PlayerShip)
                .ToList();
            var targetNames = radarTargets.Select(t => BlipNameFromObject(t.RadarTarget.gameObject)).ToList();

            // Name-keyed images whose key is not a current contact name are destroyed, including
            // noise-blip images, whose names are not built from contacts.
            foreach (var hp in blipImages.Where(e => null != e.Value && !targetNames.Contains(e.Key))
                .Select(e => e.Value).ToList())
            {
                Destroy(hp.gameObject);
            }
            blipImages = blipImages.Where(e => null != e.Value).ToDictionary(e => e.Key, e => e.Value);

            var missilesToRemove = missileImages
                .Where(mb => mb.Missile == null)
                .ToList();
            missilesToRemove.ForEach(mb => Destroy(mb.Blip.gameObject));
            // Missile entries are also swept every frame, apart from alert removal, so a destroyed
            // missile loses its blip even without an alert being unregistered.
            missileImages.RemoveAll(missilesToRemove.Contains);

            // A contact blip dies when its target is null or destroyed, inactive in the hierarchy,
            // or has become the player ship; the null test comes first, so the later checks never
            // run on a missing target.
            var deadBlips = targetImages.Where(b => null == b.Target || b.Target.IsDestroyed
                || !b.Target.gameObject.activeInHierarchy || b.Target.gameObject == EntityManagers.Instance.PlayerShip)
                .ToList();
            deadBlips.ForEach(mb => Destroy(mb.Blip.gameObject));
            targetImages.RemoveAll(deadBlips.Contains);

            // Contacts that fail this filter are not redrawn, so any blip they still have stays at
            // its last position and colour.
            foreach (var ko in radarTargets.Where(KnownObjectShouldHaveBlip))
            {
                RadarTarget target = ko.RadarTarget;
                // let the target drawing handle the player target
                if (target.gameObject != starshipCamera.Target)
                {
                    DrawBlip(ko);
                }
            }
            foreach (NoiseBlip blip in noiseBlips)
            {
                // Noise blips get a fresh offset, size between 0.5 and 1.5, and colour every
                // frame, so they flicker instead of holding still.
                DrawNoiseBlip(blip.Position + NoiseBlipPositionOffset(blip), blip.Name, UnityEngine.Random.Range(0.5f, 1.5f), NoiseColor(Color.magenta));
            }
            foreach (MissileBlip mb in missileImages)
            {
                // Missile blips are yellow at size 1; entries with a destroyed Transform were
                // removed just above.
                DrawBlip(mb.Missile.transform.position, mb.Blip, Color.yellow, 1f);
            }
        }

        static Color BlipColor(KnownObject ko)
        {
            var baseColor = RaceColor.ForKnownObject(ko);
            // Order matters: a NotDetected status keeps the race colour even with a ghost position,
            // and Detected overrides it with magenta before the ghost fade is checked.
            if (ko.CurrentStatus == DetectionStatus.NotDetected)
            {
                return baseColor;
            }
            if (ko.CurrentStatus == DetectionStatus.Detected)
            {
                return Color.magenta;
            }
            // other status and ghost position means it's the last known, faded color
            if (ko.GhostPosition.HasValue)
            {
                return new Color(baseColor.r, baseColor.g, baseColor.b, 0.5f);
            }
            return baseColor;
        }

        Vector3 NoiseBlipPositionOffset(NoiseBlip blip)
        {
            // The offset grows with range: 3% of the distance from the ship (or from this radar's
            // own transform with no steering) times a random point in the unit sphere, so a blip
            // 1000 units away moves by up to 30 units.
            var distance = (null == steering ? transform : steering.transform).DistanceTo(blip.Position);
            return distance * 0.03f * Random.insideUnitSphere;
        }

        Color NoiseColor(Color input)
        {
            float h, s, v;
            Color.RGBToHSV(input, out h, out s, out v);
            // Keeps the input's hue and saturation but picks brightness and alpha each between 0.3
            // and 1.0.
            v = Random.Range(0.3f, 1.0f);
            var result = Color.HSVToRGB(h, s, v);
            result.a = Random.Range(0.3f, 1.0f);
            return result;
        }

        void DrawNoiseBlip(Vector3 absolutePos, string blipName, float size, Color color)
        {
            var localImagePos = starshipCamera.transform.InverseTransformPoint(absolutePos).normalized;
            if (localImagePos.z < 0)
            {
                var flippedImagePos = new Vector2(localImagePos.x, localImagePos.y).normalized;
                localImagePos.x = flippedImagePos.x;
                localImagePos.y = flippedImagePos.y;
            }
            // Uses the same projection as DrawBlip, but looks up or creates the image by name in
            // blipImages.
            SetBlipPositionSizeAndColor(GetOrCreateBlipImage(blipName), localImagePos, size, color);
        }

        static void SetBlipPositionSizeAndColor(Image blip, Vector3 localPos, float size, Color color)
        {
            blip.GetComponent<Image>().color = color;
            blip.rectTransform.localScale = size * Vector3.one;
            // Maps a unit direction to anchors around the centre: straight ahead (0,0,1) lands at
            // (0.5, 0.5) and straight right (1,0,0) at about (0.935, 0.5); dividing by 2.3 keeps
            // every blip between about 0.065 and 0.935 of the radar image.
            var anchorPos = new Vector2(localPos.x / 2.3f + 0.5f, localPos.y / 2.3f + 0.5f);
            blip.rectTransform.anchorMax = blip.rectTransform.anchorMin = anchorPos;
        }

        void DrawBlip(Vector3 position, Image blipImage, Color blipColor, float size)
        {
            // Normalizing drops the distance; for a point behind the camera (z < 0), x and y are
            // renormalized to length 1, pinning it to the rim, so (0, 0.1, -0.99) becomes (0, 1)
            // at the top edge.
            var localImagePos = starshipCamera.transform.InverseTransformPoint(position).normalized;
            if (localImagePos.z < 0)
            {
                var flippedImagePos = new Vector2(localImagePos.x, localImagePos.y).normalized;
                localImagePos.x = flippedImagePos.x;
                localImagePos.y = flippedImagePos.y;
            }
            SetBlipPositionSizeAndColor(blipImage, localImagePos, size, blipColor);
        }

        void DrawBlip(KnownObject ko)
        {
            var blipColor = BlipColor(ko);
            var targeting = starshipCamera.Target.GetComponent<Targeting>();
            // A blip grows to 1.66 when it is the current target of the Targeting component on the
            // camera's target; it sits at the ghost position if one exists, otherwise at the live
            // position.
            var size = (targeting != null && targeting.Target != null && targeting.Target.RadarTarget == ko.RadarTarget) ? 1.66f : 1f;
            DrawBlip(ko.GhostPosition.OrElse(ko.RadarTarget.transform.position), GetOrCreateBlipImage(ko.RadarTarget), blipColor, size);
        }

        Image GetOrCreateBlipImage(string blipName)
        {
            if (!blipImages.ContainsKey(blipName))
            {
                // Created on first use, with the GameObject named after the key.
                var element = Instantiate(blipPrefab, image.transform, false);
                element.name = blipName;
                blipImages.Add(element.name, element);
            }
            return blipImages[blipName];
        }

        Image GetOrCreateBlipImage(RadarTarget target)
        {
            // A linear search by reference; since targetImages only gains entries here, each
            // target has at most one blip.
            var obj = targetImages.Find(t => t.Target == target);
            if (null == obj)
            {
                obj = new RadarTargetBlip { Blip = Instantiate(blipPrefab, image.transform, false), Target = target };
                targetImages.Add(obj);
            }
            return obj.Blip;
        }

        string BlipNameFromObject(GameObject obj)
        {
            // The key depends only on the GameObject's name, so two objects with the same name
            // share one key.
            return OBJECT_NAME_PREFIX + obj.name;
        }

        void DestroyBlipForObject(GameObject obj)
        {
            DestroyBlipForName(BlipNameFromObject(obj));
        }

        void DestroyBlipForName(string objName)
        {
            // A missing name or an image that already compares null is a no-op; otherwise the
            // entry is removed and then the image destroyed.
            if (!blipImages.ContainsKey(objName))
            {
                // no need, no in use
                return;
            }
            var existing = blipImages[objName];
            if (null == existing)
            {
                return;
            }
            blipImages.Remove(objName);
            Destroy(existing.gameObject);
        }

        /// <summary>
        /// Runs for the component's lifetime, sampling HasEnemies every 0.1 seconds and playing the
        /// sound only on a change from no enemies to enemies, so a lasting threat plays it once.
        /// </summary>
        IEnumerator PlayEnemiesNearbySound()
        {
            bool hasEnemies = false;
            while (true)
            {
                bool hasEnemiesNow = HasEnemies;
                if (!hasEnemies && hasEnemiesNow)
                {
                    RootLogic.PlayEnemiesNearbySound();
                }
                hasEnemies = hasEnemiesNow;
                yield return new WaitForSeconds(.1f);
            }
        }

        /// <summary>
        /// Pairs a missile alert's owner Transform with its blip image; as a struct, it is matched
        /// by field values when Update calls missilesToRemove.Contains.
        /// </summary>
        private struct MissileBlip
        {
            public Transform Missile;
            public Image Blip;
        }
    }
}
