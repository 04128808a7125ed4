/*
 * Keeps a grid of icons for nearby pirate and player-race radar targets, split into a foes section
 * and a friends section, and highlights the player's current target. Start hooks the
 * radar-target-destroyed event and the player ship stream. It then loops every 0.2 seconds calling
 * UpdateImages, which also runs whenever the player's Targeting changes target. The images
 * dictionary maps each shown target to its icon. It is the state that UpdateImages, RefreshSection
 * and the destroy handler add to and remove from. Destroyed targets stay on show, marked as
 * destroyed, for five seconds before their icons are removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.ShipSystems;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using JetBrains.Annotations;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;
using Observable = UniRx.Observable;

namespace LORVEVEX.ShipHUD
{
    public class SituationMonitor : MonoBehaviour
    {
        /// <summary>
        /// Every place that destroys an icon also removes its entry from this dictionary.
        /// </summary>
        private readonly Dictionary<RadarTarget, SituationMonitorImage> images =
            new Dictionary<RadarTarget, SituationMonitorImage>();

        /// <summary>
        /// Targets destroyed while on show. UpdateImages adds them back to the target list so that
        /// the filter does not drop their icons before the five-second timer removes them.
        /// </summary>
        private readonly List<RadarTarget> destroyedButStillShown = new List<RadarTarget>();
        private readonly CompositeDisposable disposables = new CompositeDisposable();
        [SerializeField] private RectTransform foesSection;
        [SerializeField] private GridLayoutGroup foesSectionContent;
        [SerializeField] private RectTransform friendsSection;
        [SerializeField] private GridLayoutGroup friendsSectionContent;
        [SerializeField] private SituationMonitorImage imageTemplate;
        /// <summary>
        /// Set when icons were removed. The layout is then rebuilt on the following UpdateImages
        /// pass, after Unity has finished the deferred Destroy calls.
        /// </summary>
        private bool rebuildLayoutOnNextFrame;
        private Image mainImage;
        private Targeting playerTargeting;

        /// <summary>
        /// Start runs as a coroutine, so this loop lasts for the component's lifetime; its
        /// scaled-time wait stalls while the time scale is zero.
        /// </summary>
        private IEnumerator Start()
        {
            mainImage = GetComponent<Image>();
            EntityManagers.Instance.RaiseRadarTargetDestroyedEvent += OnRadarTargetDestroyed;
            disposables.Add(EntityManagers.Instance.PlayerShipObservable.Subscribe(OnNextPlayerShip));

            while (true)
            {
                UpdateImages();
                yield return new WaitForSeconds(0.2f);
            }
        }

        private void OnDestroy()
        {
            disposables.Dispose();
            // EntityManagers may already be gone during teardown, so the event is detached only if
            // the instance still exists.
            if (EntityManagers.Instance != null)
            {
                EntityManagers.Instance.RaiseRadarTargetDestroyedEvent -= OnRadarTargetDestroyed;
            }
            if (playerTargeting != null)
            {
                playerTargeting.RaiseTargetChangedEvent -= OnPlayerShipTargetChanged;
            }
        }

        private void OnNextPlayerShip([CanBeNull] PlayerShip nextPlayerShip)
        {
            if (playerTargeting != null)
            {
                playerTargeting.RaiseTargetChangedEvent -= OnPlayerShipTargetChanged;
            }

            if (nextPlayerShip == null)
            {
                return;
            }
            
            playerTargeting = nextPlayerShip.GetComponent<Targeting>();
            if (playerTargeting != null)
            {
                playerTargeting.RaiseTargetChangedEvent += OnPlayerShipTargetChanged;
            }
        }

        private void OnPlayerShipTargetChanged(object sender, [CanBeNull] KnownObject e)
        {
            UpdateImages();
        }

        private void UpdateImages()
        {
            if(!EntityManagers.Instance.PlayerShipPresent)
            {
                return;
            }
            
            // Candidates are live, active radar targets other than the player ship that lie within
            // 2500 units of it.
            List<RadarTarget> targets = EntityManagers.Instance.radarTargets.All().Where(rt =>
                    !rt.IsDestroyed && rt.gameObject.activeSelf &&
                    rt.gameObject != EntityManagers.Instance.PlayerShip &&
                    rt.transform.DistanceTo(EntityManagers.Instance.PlayerShip) <= 2500)
                .ToList();
            targets.AddRange(destroyedButStillShown);

            List<KeyValuePair<RadarTarget, SituationMonitorImage>> imagesToDestroy = images
                .Where(e => !targets.Contains(e.Key) || e.Value.Race != e.Key.race).ToList();
            bool rebuildLayout = false;
            foreach (KeyValuePair<RadarTarget, SituationMonitorImage> imageToDestroy in imagesToDestroy)
            {
                Destroy(imageToDestroy.Value.gameObject);
                images.Remove(imageToDestroy.Key);
                rebuildLayout = true;
            }

            List<RadarTarget> foes = targets.Where(rt => rt.race == Race.PIRATES).ToList();
            List<RadarTarget> friends = targets.Where(rt => rt.race == Race.PLAYER).ToList();
            RefreshSection(foes, foesSection, foesSectionContent);
            RefreshSection(friends, friendsSection, friendsSectionContent);

            // Both grids take the larger column count so that their columns line up. For example,
            // 3 foes and 1 friend first give 3 and 1 columns, and then 3 in each grid.
            friendsSectionContent.constraintCount = Mathf.Max(friendsSectionContent.constraintCount, foesSectionContent.constraintCount);
            foesSectionContent.constraintCount = Mathf.Max(friendsSectionContent.constraintCount, foesSectionContent.constraintCount);

            UpdateImageTargetedStatus();

            // The background image is visible only while there is at least one target, and it is
            // toggled only when its state has to change.
            if (targets.Any() == false && mainImage.enabled)
            {
                mainImage.enabled = false;
            }
            else if (targets.Any() && mainImage.enabled == false)
            {
                mainImage.enabled = true;
            }

            // Removals flagged on the previous pass are rebuilt now, and this pass's removals are
            // flagged afterwards. This order makes their rebuild wait one pass, until the
            // destroyed objects are actually gone.
            if (rebuildLayoutOnNextFrame)
            {
                ForceRebuildLayout();
                rebuildLayoutOnNextFrame = false;
            }

            if (rebuildLayout)
            {
                rebuildLayoutOnNextFrame = true;
            }
        }

        private void UpdateImageTargetedStatus()
        {
            // All flags are cleared first; then only the icon for the player's current target, if
            // that target has one, is set.
            this.images.Values.ForEach(i => i.IsTargeted = false);
            if (playerTargeting != null && playerTargeting.Target != null && this.images.ContainsKey(playerTargeting.Target.RadarTarget))
            {
                this.images[playerTargeting.Target.RadarTarget].IsTargeted = true;
            }
        }

        private void RefreshSection(List<RadarTarget> targets, Transform section, GridLayoutGroup sectionContent)
        {
            section.gameObject.SetActive(targets.Any());
            bool rebuild = false;
            foreach (RadarTarget target in targets)
            {
                if (!images.ContainsKey(target))
                {
                    SituationMonitorImage image = Instantiate(this.imageTemplate, sectionContent.transform);
                    image.Initialize(target);
                    images.Add(target, image);
                    rebuild = true;
                }
            }

            // Column count follows the number of targets but stays between 1 and 5; for example, 7
            // targets give 5 columns and 0 targets give 1.
            sectionContent.constraintCount = Mathf.Clamp(targets.Count, 1, 5);
            if (rebuild)
            {
                // Newly added icons are laid out immediately rather than on Unity's own layout
                // pass.
                ForceRebuildLayout();
            }
        }

        private void ForceRebuildLayout()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(foesSectionContent.GetComponent<RectTransform>());
            LayoutRebuilder.ForceRebuildLayoutImmediate(friendsSection.GetComponent<RectTransform>());
            LayoutRebuilder.ForceRebuildLayoutImmediate(foesSection);
            LayoutRebuilder.ForceRebuildLayoutImmediate(friendsSection);
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        }

        private void OnRadarTargetDestroyed(object sender, RadarTarget destroyedTarget)
        {
            // Only targets that already have an icon are kept on show; other destroyed targets are
            // ignored.
            if (!images.ContainsKey(destroyedTarget))
            {
                return;
            }

            destroyedButStillShown.Add(destroyedTarget);
            images[destroyedTarget].MarkAsDestroyed();
            
            // After five seconds, the target leaves the destroyed list, its icon and dictionary
            // entry are removed, and a layout rebuild is flagged for the next pass.
            Observable.Timer(TimeSpan.FromSeconds(5)).Take(1).Subscribe(_ =>
            {
                destroyedButStillShown.Remove(destroyedTarget);
                Destroy(images[destroyedTarget].gameObject);
                images.Remove(destroyedTarget);
                rebuildLayoutOnNextFrame = true;
            });
        }
    }
}
