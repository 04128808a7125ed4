/*
 * Builds a HUD text panel of player ship stats: speed, target distance and speed, target name,
 * reference body, g-force, warp state and firing mode. Start creates the panel, inserts it into
 * its named layout through Widget, and subscribes to the player ship stream. DisplayRoutine
 * refreshes the panel every 0.05 s while a ship is set. Each Label creates or destroys its own
 * Text as its condition changes, and the labels are re-sorted into a fixed order. The nested Label
 * class keeps its prefab and parent in static fields, so Label.Initialize must run before any
 * label is made present.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using static LORVEVEX.DamageRelated.Damage;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipSystems;
using LORVEVEX.Utility;
using LORVEVEX.UnityExtensions;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;
using UnityExtensions;

namespace LORVEVEX.ShipHUD.HUDWidget
{
    public class StatsWidget : MonoBehaviour
    {
        [SerializeField] private Transform widgetPrefab;
        [SerializeField] private Text textPrefab;

        private SpaceShip ship;
        private Transform widgetLayout;

        /// <summary>
        /// The numbers are sort keys: labels appear top to bottom in ascending order, from 10 to
        /// 60, regardless of update order.
        /// </summary>
        private readonly Label speedAndDistanceLabel = new Label(10);
        private readonly Label targetNameLabel = new Label(20);
        private readonly Label refBodyLabel = new Label(30);
        private readonly Label gravLabel = new Label(40);
        private readonly Label warpLabel = new Label(50);
        private readonly Label gunsFiringModeLabel = new Label(60);

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Chains ship to Targeting to Target, so it carries a value only when each link is there.
        /// </summary>
        private Optional<KnownObject> TargetingTarget =>
            InstantOptional<SpaceShip>.Of(ship)
                .Select(s => s.Targeting)
                .Select(t => t.Target);

        private Optional<Subsystem> TargetingSubsystem =>
            InstantOptional<SpaceShip>.Of(ship)
                .Select(s => s.Targeting)
                .Select(t => t.TargetSubsystem);

        private Optional<Rigidbody> TargetRigidBody =>
            TargetingTarget
                .Select(ko => ko.RadarTarget)
                .Select(rt => rt.GetComponent<Rigidbody>());

        /// <summary>
        /// This is false with no target and also false when the ship has no Sensor.
        /// </summary>
        private bool WasTargetingTargetEverAcquired =>
            TargetingTarget
                .Select(ko => ko.RadarTarget)
                .Select(rt => ship.Sensor != null && ship.Sensor.WasTargetEverAcquired(rt))
                .OrElse(false);

        private IEnumerator Start()
        {
            // Waits until the end of the first frame before using EntityManagers.Instance and its
            // Canvas.
            yield return new WaitForEndOfFrame();

            var widgetLayoutTemp = Instantiate(widgetPrefab, EntityManagers.Instance.Canvas.transform);
            widgetLayoutTemp.GetComponent<Widget>().addSelfToLayout();
            widgetLayout = widgetLayoutTemp;

            // This must come before EnsurePresent below, which instantiates from the static prefab
            // into the static layout.
            Label.Initialize(textPrefab, widgetLayout);

            disposables.Add(EntityManagers.Instance.PlayerShipObservable.Subscribe(OnNextPlayerShip));
            // The speed label is created up front. The other labels appear only when
            // DisplayRoutine finds data for them.
            speedAndDistanceLabel.EnsurePresent();
            StartCoroutine(DisplayRoutine());
        }

        private void OnDestroy()
        {
            disposables.Dispose();
        }

        private void OnNextPlayerShip([CanBeNull] PlayerShip nextPlayerShip)
        {
            // A null ship pauses the per-label updates in DisplayRoutine until a new player ship
            // arrives.
            ship = nextPlayerShip == null ? null : nextPlayerShip.GetComponent<SpaceShip>();
        }

        private IEnumerator DisplayRoutine()
        {
            while (true)
            {
                if (ship != null)
                {
                    ShowReferenceBody();
                    ShowSpeedAndDistance();
                    ShowTargetName();
                    ShowGravity();
                    ShowWarpState();
                    ShowGunsFiringMode();

                    // Sibling indexes follow the sorted order, so labels created later still land
                    // in their ordered slot.
                    Label.AllLabels.ForEach((lab, index) => lab.Transform.IfPresent(t => t.SetSiblingIndex(index)));
                }

                LayoutRebuilder.ForceRebuildLayoutImmediate(widgetLayout.GetComponent<RectTransform>());
                // WaitForSeconds uses scaled time, so the panel stops refreshing while the time
                // scale is zero.
                yield return new WaitForSeconds(0.05f);
            }
        }

        private void ShowReferenceBody()
        {
            var refBodyOrOrbit = ship.Steering.referenceBodyOrOribtHelper();

            if (refBodyOrOrbit != null)
            {
                refBodyLabel.EnsurePresent();
                // Example: a body named Luna while in orbit gives "Reference: Luna (Orbit)".
                refBodyLabel.Text = $"Reference: {refBodyOrOrbit.GetComponent<NamedObject>().displayName}";

                if (ship.Steering.IsInOrbit)
                {
                    refBodyLabel.Text += " (Orbit)";
                }
            }
            else
            {
                refBodyLabel.Destroy();
            }
        }

        private void ShowSpeedAndDistance()
        {
            var myForwardVelocity = ship.Steering.calcForwardSpeed();

            // With no target there is one line. With a target there are three: speed, distance,
            // and target speed. N0 adds group separators, F0 does not.
            TargetRigidBody
                .IfNotPresent(() => speedAndDistanceLabel.Text = $"Speed: {myForwardVelocity,4:N0}")
                .IfPresent(rb =>
                    speedAndDistanceLabel.Text = $"Speed: {myForwardVelocity,4:F0}\n" +
                                                 $"Distance: {FormatDistanceToTarget()}\n" +
                                                 $"Target speed: {ship.Steering.CalcTargetSpeed(rb),4:N0}");
        }

        private string FormatDistanceToTarget()
        {
            var targeting = ship.Targeting;
            var distance = ship.transform.DistanceTo(targeting.Target.EffectivePosition);

            // Because && binds tighter than ||, the result is "???" when there is no Sensor at
            // all. It is also "???" when the target was never acquired and is more than 1000 away.
            if (ship.Sensor == null || !ship.Sensor.WasTargetEverAcquired(targeting.Target.RadarTarget) && distance > 1000)
            {
                return "???";
            }

            if (targeting.Target.GhostPosition.HasValue)
            {
                // A ghost position gives a rounded reading: 1260 becomes Round(12.6)*100 = 1300,
                // shown as "(?) 1,300".
                return $"(?) {Mathf.Round(distance / 100) * 100,4:N0}";
            }

            return $"{distance,4:N0}";
        }

        private void ShowGravity()
        {
            var gForce = ship.Steering.gForce();

            // Below near zero the label is destroyed. From 0.8 upward it is wrapped in red
            // rich-text tags, so 0.85 shows as red "G: 0.85".
            gravLabel
                .PresentOnCondition(gForce.isNotNearZero())
                .IfPresent(lab =>
                {
                    bool dangerLevel = gForce >= 0.8f;
                    lab.Text = (dangerLevel ? "<color=#ff0000>" : "") +
                               $"G: {ship.Steering.gForce(),2:F2}" +
                               (dangerLevel ? "</color>" : "");
                });
        }

        private void ShowWarpState()
        {
            // This is null when there is no warp state or it gives no label, and either case
            // removes the line.
            var warpStateLabel = ship.Steering.warpState?.getLabel();

            warpLabel
                .PresentOnCondition(warpStateLabel != null)
                .IfPresent(o => o.Text = warpStateLabel);
        }

        private void ShowTargetName()
        {
            var targetName = TargetingTarget
                .Select(t => t.RadarTarget)
                .Select(rt => rt.GetComponent<NamedObject>())
                .Select(no => no.displayName)
                .Where(n => n != "");

            targetNameLabel.PresentOnCondition(targetName.HasValue)
                .IfPresent(lab =>
                {
                    // A target never acquired by the sensor is shown as "Anomaly" instead of its
                    // real name.
                    var name = WasTargetingTargetEverAcquired ? targetName.Value : "Anomaly";
                    // A targeted subsystem adds a second line, e.g. "Target:
                    // Freighter\n(Engines)".
                    var subsystem = TargetingSubsystem.Select(s => "\n(" + s.GuiName + ")").OrElse("");
                    lab.Text = $"Target: {name}{subsystem}";
                });
        }
        
        private void ShowGunsFiringMode()
        {
            gunsFiringModeLabel
                .PresentOnCondition(ship.Guns != null)
                .IfPresent(lab => lab.Text = $"Firing mode: {ship.Guns.CurrentSequencerLabel}");
        }

        /// <summary>
        /// Wraps an optional Text line in the panel. Every Label adds itself to the shared static
        /// list, and Text get and set need IsPresent.
        /// </summary>
        private class Label
        {
            private static List<Label> allLabels = new List<Label>();
            private static Text textPrefab;
            private static Transform layout;
            public static List<Label> AllLabels => allLabels.OrderBy(lab => lab.order).ToList();
            

            private readonly int order;
            private Text text;

            /// <summary>
            /// This relies on Unity reporting destroyed objects as null, which only takes effect
            /// once the deferred Destroy has completed.
            /// </summary>
            public bool IsPresent => text != null;

            public string Text
            {
                set
                {
                    text.text = value;
                    // Rebuilds the label's own layout at once so its size reflects the new text
                    // before the panel is rebuilt.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(text.GetComponent<RectTransform>());
                }

                get => text.text;
            }

            public Optional<Transform> Transform =>
                InstantOptional<Text>.FromNullable(text)
                    .Select(t => t.transform);

            public static void Initialize(Text pTextPrefab, Transform pLayout)
            {
                textPrefab = pTextPrefab;
                layout = pLayout;
            }

            public Label(int order)
            {
                this.order = order;
                allLabels.Add(this);
            }

            /// <summary>
            /// Returns the label wrapped in an Optional so callers can chain IfPresent and set text
            /// only when it is shown.
            /// </summary>
            public Optional<Label> PresentOnCondition(bool condition)
            {
                if (condition)
                {
                    EnsurePresent();
                    return Optional<Label>.Of(this);
                }
                else
                {
                    Destroy();
                    return Optional<Label>.Empty;
                }
            }

            public void EnsurePresent()
            {
                if (!IsPresent)
                {
                    // Passing false keeps the prefab's local layout values under the panel instead
                    // of its world position.
                    text = Instantiate(textPrefab, layout, false);
                    text.GetComponent<Text>().lineSpacing = 1.2f;
                }
            }

            public void Destroy()
            {
                if (!IsPresent)
                {
                    return;
                }

                // Only the Text's GameObject is destroyed. The Label object itself stays in the
                // static list and can be recreated later.
                GameObject.Destroy(text.gameObject);
            }
        }
    }
}
