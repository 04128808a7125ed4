/*
 * Draws an aim dot on the HUD canvas for each gun of the player ship. The dot is placed where the
 * gun's emitter ray hits a collider or reaches its convergence distance, and coloured by
 * readiness. Start waits until the end of the frame, then subscribes to the player ship stream.
 * Each new ship clears the dots and gathers its Guns components, noting whether each one targets
 * from the ship itself and which TurretAI it has. Every LateUpdate parks all dots off-screen
 * first. It then creates, positions and colours a dot for each gun that should show one, finding
 * dots by name under the canvas.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.AI;
using LORVEVEX.Controllers;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipSystems.Weapons;
using LORVEVEX.Utility;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.ShipHUD
{
    public class GunLaserPointer : MonoBehaviour
    {
        /// <summary>
        /// GetDotColor picks one of these in priority order: CannotFire, then OnTarget, then
        /// OffTarget.
        /// </summary>
        private enum DotColor
        {
            OnTarget,
            OffTarget,
            CannotFire,
        }

        private static readonly Dictionary<DotColor, Color> dotColors = new Dictionary<DotColor, Color>
        {
            { DotColor.OnTarget, new Color(0.0f, 1.0f, 0.0f) },
            { DotColor.OffTarget, new Color(1.0f, 1.0f, 0.0f) },
            { DotColor.CannotFire, new Color(1.0f, 0.0f, 0.0f) },
        };

        /// <summary>
        /// Rebuilt from scratch whenever the player ship changes.
        /// </summary>
        private readonly List<GunsContext> myGuns = new List<GunsContext>();

        /// <summary>
        /// Tracks spawned dots so they can be parked each frame and destroyed. Dots are still found
        /// by name under the canvas.
        /// </summary>
        private readonly List<Transform> allDots = new List<Transform>();

        private UniRx.CompositeDisposable disposables = new UniRx.CompositeDisposable();

        private Canvas canvas;

        struct GunsContext
        {
            public Guns Guns { get; set; }

            public bool IsConnectedDirectlyToPlayerShip { get; set; }

            public bool HasTurretAI { get; set; }

            public TurretAI TurretAI { get; set; }
        }

        IEnumerator Start()
        {
            yield return new WaitForEndOfFrame();

            canvas = EntityManagers.Instance.Canvas;

            if (canvas == null)
            {
                // Without a canvas there is no subscription, so myGuns stays empty and DoUpdate
                // always returns early. The same holds before Start finishes.
                yield break;
            }

            disposables.Add(EntityManagers.Instance.PlayerShipObservable.Subscribe(OnNextPlayerShip));
        }

        // Use LateUpdate so that other systems have an opportunity to process their state and update the guns before
        // the laser pointer is drawn.
        void LateUpdate()
        {
            DoUpdate();
        }

        private void OnDestroy()
        {
            DestroyDots();
            disposables.Dispose();
        }

        private void OnNextPlayerShip(PlayerShip playerShip)
        {
            DestroyDots();
            myGuns.Clear();

            if (playerShip == null)
            {
                return;
            }

            var guns = playerShip.transform.GetComponentsInChildren<Guns>();
            foreach (var gun in guns)
            {
                myGuns.Add(new GunsContext
                {
                    Guns = gun,
                    IsConnectedDirectlyToPlayerShip = gun.Targeting.gameObject == playerShip.gameObject,
                    TurretAI = gun.Targeting.GetComponent<TurretAI>(),
                    HasTurretAI = gun.Targeting.GetComponent<TurretAI>() != null,
                });
            }
        }

        private void DestroyDots()
        {
            foreach (var dot in allDots)
            {
                if (dot != null)
                {
                    Destroy(dot.gameObject);
                }
            }

            allDots.Clear();
        }

        private void DoUpdate()
        {
            // Parking every dot far off the canvas means a gun skipped this frame leaves no dot at
            // a stale position.
            allDots.ForEach(dot => dot.localPosition = new Vector3(-10000, 0, 0));

            // While a modal is open or there is no camera, all dots stay parked.
            if (!myGuns.Any() || LORVEVEX.Common.RootLogic.IsAnyModalOpen || EntityManagers.Instance.starshipCameraControl.Camera == null)
            {
                return;
            }

            foreach (var gunsContext in myGuns)
            {
                foreach (var gun in gunsContext.Guns.GunData)
                {
                    var dotName = GetDotName(gunsContext, gun);

                    // Guns on the ship itself always get a dot. Other guns get one only when their
                    // TurretAI asks for it, and otherwise any existing dot is destroyed.
                    if (!gunsContext.IsConnectedDirectlyToPlayerShip &&
                        (!gunsContext.HasTurretAI || !gunsContext.TurretAI.ShouldShowAimPointOnHUD))
                    {
                        // Transform.Find looks only at direct children of the canvas, which is
                        // where dots are spawned.
                        var t = canvas.transform.Find(dotName);
                        if (t != null)
                        {
                            allDots.Remove(t);
                            Destroy(t.gameObject);
                        }

                        continue;
                    }

                    var transform = gun.Emitter;
                    if (transform == null)
                    {
                        continue;
                    }

                    if (canvas.transform.Find(dotName) == null)
                    {
                        var t = Instantiate(GuiConfiguration.instance.GunsLaserPointerDotPrefab, canvas.transform);
                        t.name = dotName;
                        t.transform.localScale = new Vector3(.5f, .5f, .5f);
                        allDots.Add(t);
                    }

                    var convergence = gun.Convergence;

                    // Only the nearest hit is tested. If it is a trigger, the full convergence
                    // distance is used even when a solid collider lies behind it.
                    if (Physics.Raycast(transform.position, transform.forward, out var hit, convergence) &&
                        !hit.collider.isTrigger)
                    {
                        convergence = hit.distance;
                    }

                    var screenPos = transform.position + convergence * transform.forward;
                    var viewportPoint = EntityManagers.Instance.starshipCameraControl.Camera.WorldToViewportPoint(screenPos);
                    // Positive z means the point is in front of the camera, and points behind it
                    // are parked instead of being projected.
                    if (viewportPoint.z > 0)
                    {
                        var referenceResolution = canvas.GetComponent<CanvasScaler>().referenceResolution;
                        // Viewport 0..1 is shifted to be centred and scaled to the reference
                        // resolution. For example, at 1920×1080, a viewport point of (0.75, 0.5)
                        // becomes (480, 0).
                        viewportPoint.x -= 0.5f;
                        viewportPoint.y -= 0.5f;
                        viewportPoint.x *= referenceResolution.x;
                        viewportPoint.y *= referenceResolution.y;
                        viewportPoint.z = 0;
                        var t = canvas.transform.Find(dotName);
                        t.transform.localPosition = viewportPoint;

                        var color = GetDotColor(gunsContext.Guns, gun);

                        t.GetComponent<Image>().color = color;
                    }
                    else
                    {
                        canvas.transform.Find(dotName).transform.localPosition =
                            new Vector3(-10000, 0, 0);
                    }
                }
            }
        }

        private Color GetDotColor(Guns gunsComponent, GunData gun)
        {
            // Cooldown outranks aiming. IsOnTargetAndInRange belongs to the whole Guns component,
            // so all its guns that are off cooldown share the same on-target or off-target colour.
            if (!gun.IsOffCooldown)
            {
                return dotColors[DotColor.CannotFire];
            }
            else if (gunsComponent.IsOnTargetAndInRange)
            {
                return dotColors[DotColor.OnTarget];
            }
            else
            {
                return dotColors[DotColor.OffTarget];
            }
        }

        private string GetDotName(GunsContext gunsContext, GunData gunData)
        {
            // The name comes from the hash of the gun's Component, so the same gun finds the same
            // dot on every frame.
            return $"laser dot for {gunData.Component.GetHashCode()}";
        }
    }
}
