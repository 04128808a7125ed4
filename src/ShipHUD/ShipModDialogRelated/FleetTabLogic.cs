/*
 * Runs the fleet tab of the ship modification dialog. It shows the vendor's ships and the player's
 * fleet as icons on two panels, and lets the player drag icons between them to buy or sell ships.
 * A single click picks which ship is being edited, and a double click makes a ship the flagship.
 * Redraw rebuilds both panels each time, and savedShipPositions keeps each fleet icon where the
 * player left it, keyed by the real ship's transform. The drag handlers share draggedShip and
 * dragOrigin, so each Drag or DragEnd call needs its matching DragBegin to have run first. Icon
 * placement spirals outward from a point until the icon lies inside the panel and overlaps no
 * other icon.
 */
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipHUD.HUDWidget;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using LORVEVEX.Utility.Debugging;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityExtensions;
using Object = UnityEngine.Object;

namespace LORVEVEX.ShipHUD.ShipModDialogRelated {
    public class FleetTabLogic : ShipModDialogTab {
        /// <summary>
        /// The dialog's override wins; otherwise this is the player ship's SpaceShip, or null when
        /// there is no player ship. A null value changes which ships FindAllFleetShips returns.
        /// </summary>
        public SpaceShip EffectiveFlagShip => shipModDialog.FlagShipOverride != null
            ? shipModDialog.FlagShipOverride
            : (EntityManagers.Instance.PlayerShipPresent
                    ? EntityManagers.Instance.PlayerShip.GetComponent<SpaceShip>()
                    : null);
        /// <summary>
        /// Entries are added when an icon is first laid out or a ship is bought, updated after a
        /// fleet drop or a refused drop, and removed when a ship is sold.
        /// </summary>
        readonly Dictionary<Transform, Vector2> savedShipPositions = new Dictionary<Transform, Vector2>();

        #region Serialized fields
        [SerializeField] RectTransform vendorPanel;
        [SerializeField] RectTransform fleetPanel;
        [SerializeField] RectTransform fleetShipTemplate;
        [SerializeField] RectTransform vendorShipTemplate;
        [SerializeField] RectTransform sellShipOverlay;
        [SerializeField] Highlight vendorHighlight;
        [SerializeField] Highlight fleetHighlight;
        [SerializeField] DamageOverlay damageOverlay;

        [Header("Sounds")]
        [SerializeField] AudioClip shipGrabSound;
        [SerializeField] AudioClip shipDropSound;
        #endregion

        bool sellShipOverlayShown;
        /// <summary>
        /// For a vendor drag this is a new copy of the fleet template; for a fleet drag it is the
        /// fleet icon itself. GetDropContainer reads its position, so it must be set before any
        /// drag or drag-end handler runs.
        /// </summary>
        RectTransform draggedShip;
        RectTransform dragOrigin;

        #region Public methods
        public override void Redraw() {
            sellShipOverlay.gameObject.SetActive(false);
            // Both templates are switched on while copying. Vendor copies are never activated one
            // by one, so they take their active state from the template.
            vendorShipTemplate.gameObject.SetActive(true);
            fleetShipTemplate.gameObject.SetActive(true);
            fleetHighlight.HideHighlight();
            vendorHighlight.HideHighlight();

            ClearList(vendorPanel, vendorShipTemplate);
            ClearList(fleetPanel, fleetShipTemplate);

            // With no vendor the vendor panel stays empty, but the fleet is still listed.
            if (Vendor != null) {
                foreach (var soldShip in Vendor.SoldShips) {
                    var instantiatedShip = Instantiate(vendorShipTemplate, vendorPanel);

                    var shipIcon = instantiatedShip.GetComponent<Image>();
                    shipIcon.sprite = soldShip.Prefab.GetComponent<RadarTarget>().MapIcon;
                    instantiatedShip.GetComponent<VendorShipIcon>().SoldGood = soldShip;
                }
            }

            foreach (var ship in FindAllFleetShips()) {
                var instantiatedShip = Instantiate(fleetShipTemplate, fleetPanel);
                instantiatedShip.gameObject.SetActive(true);
                var icon = instantiatedShip.GetComponent<DraggableShipIcon>();
                icon.ShipPrefab = ship.Prefab;
                icon.ActualShip = ship.transform;
                if (ship == EffectiveFlagShip)
                    icon.IsFlagShip = true;
                // The icon of the ship whose grids the dialog is editing is marked selected, and
                // that ship also feeds the damage overlay.
                icon.IsSelected = ship.Grids == EquipmentGrids;

                // A ship seen for the first time goes to a free spot near the panel centre, and
                // that spot is stored. Later redraws reuse the stored spot. If no free spot is
                // found, the icon keeps the template's position, and that position is stored
                // instead.
                if (!savedShipPositions.ContainsKey(ship.transform)) {
                    PutShipIconInFreeSpace(instantiatedShip);
                    savedShipPositions.Add(ship.transform, instantiatedShip.position);
                }
                else {
                    instantiatedShip.position = savedShipPositions[ship.transform];
                }

                if (ship.Grids == EquipmentGrids)
                    damageOverlay.TargetOverride = ship.Damage;
            }

            // The templates are switched off again so they do not show as icons.
            vendorShipTemplate.gameObject.SetActive(false);
            fleetShipTemplate.gameObject.SetActive(false);
        }

        public void OnVendorShipDragBegin(VendorShipIcon vendorShip) {
            PlaySound(shipGrabSound);
            // The vendor icon stays in its list; a new fleet-style icon starts at its position and
            // is dragged instead.
            draggedShip = Instantiate(fleetShipTemplate, fleetPanel);
            draggedShip.transform.position = vendorShip.transform.position;
            draggedShip.gameObject.SetActive(true);
            draggedShip.GetComponent<DraggableShipIcon>().SoldGood = vendorShip.SoldGood;
            draggedShip.GetComponent<DraggableShipIcon>().OnDragBegin();
            dragOrigin = vendorPanel;
        }

        public void OnVendorShipDrag(BaseEventData baseEventData) {
            draggedShip.GetComponent<DraggableShipIcon>().OnDrag();
            var dropContainer = GetDropContainer();
            // While the copy is over the vendor panel nothing is highlighted. Over the fleet
            // panel, a positive "Buy" label is shown.
            if (dropContainer == dragOrigin) {
                fleetHighlight.HideHighlight();
                vendorHighlight.HideHighlight();
            }
            else if (dropContainer == fleetPanel) {
                fleetHighlight.ShowHighlight(true);
                fleetHighlight.LabelText = "Buy";
                vendorHighlight.HideHighlight();
            }
            else {
                fleetHighlight.HideHighlight();
            }
        }

        public void OnVendorShipDragEnd(VendorShipIcon vendorShip) {
            var dropContainer = GetDropContainer();

            // A drop back on the vendor, or while hostiles block trading, destroys the temporary
            // icon. Otherwise that icon becomes the bought ship's permanent fleet icon, and
            // draggedShip is cleared.
            if (dropContainer == vendorPanel || IsVendorDisabledDueToHostiles) {
                shipModDialog.FailDrop();
                Destroy(draggedShip.gameObject);
            }
            else {
                PlaySound(shipDropSound);
                if (dropContainer == fleetPanel)
                    BuyShipFromVendor(vendorShip);
                draggedShip = null;
                vendorHighlight.HideHighlight();
                fleetHighlight.HideHighlight();
            }
        }

        public void OnFleetShipDragBegin(DraggableShipIcon ship) {
            PlaySound(shipGrabSound);
            // A fleet drag moves the existing icon itself, not a copy.
            draggedShip = ship.transform as RectTransform;
            dragOrigin = fleetPanel;
        }

        public void OnFleetShipDrag(DraggableShipIcon ship) {
            if (GetDropContainer() == vendorPanel) {
                vendorHighlight.ShowHighlight(true);
                vendorHighlight.LabelText = "Sell";
                fleetHighlight.HideHighlight();
            }
            else {
                vendorHighlight.HideHighlight();
            }
        }

        /// <summary>
        /// Dropped inside the fleet area the icon is moved to a free spot if it sticks out of the
        /// panel and its position is saved; anywhere else counts as a sale when trading is possible.
        /// </summary>
        public void OnFleetShipDragEnd(DraggableShipIcon shipIcon) {
            if (GetDropContainer() == fleetPanel) {
                var draggedShip = shipIcon.transform as RectTransform;
                if (!IsInsideContainer(draggedShip.rect, fleetPanel))
                    PutShipIconInFreeSpace(draggedShip, shipIcon.transform.position);
                savedShipPositions[shipIcon.ActualShip.transform] = shipIcon.transform.position;
            }
            else if (Vendor == null || IsVendorDisabledDueToHostiles) {
                shipModDialog.FailDrop();
                var _ = PutShipIconInFreeSpace(shipIcon.transform as RectTransform, shipIcon.transform.position);
                savedShipPositions[shipIcon.ActualShip.transform] = shipIcon.transform.position;
            }
            else {
                SellShipToVendor(shipIcon);
            }

            PlaySound(shipDropSound);
            vendorHighlight.HideHighlight();
            fleetHighlight.HideHighlight();
        }

        public void OnVendorShipMouseOver(VendorShipIcon vendorShip) {
            // The preview reads components straight from the vendor's prefab, so hovering creates
            // no ship.
            shipModDialog.RefreshPowerAnalysis(
                vendorShip.SoldGood.Prefab.GetComponent<EquipmentGrids>()
            );
            damageOverlay.TargetOverride = vendorShip.SoldGood.Prefab.GetComponent<Damage>();
            damageOverlay.gameObject.SetActive(true);
        }

        public void OnFleetShipMouseOver(DraggableShipIcon shipIcon) {
            // An icon with no real ship yet, such as a drag copy before purchase, is ignored.
            if (shipIcon.ActualShip == null)
                return;
            var grids = shipIcon.ActualShip.GetComponent<EquipmentGrids>();
            shipModDialog.RefreshPowerAnalysis(grids);
            damageOverlay.TargetOverride = shipIcon.ActualShip.GetComponent<Damage>();
        }

        /// <summary>
        /// For each overlapping icon, a polar vector is built from the offset between the two rect
        /// centres. Its radius is lengthened by 50 and it is converted back to a start point. The
        /// free-spot search then begins at the negated angle.
        /// </summary>
        public void MoveCollidingShipsOutOfTheWay(RectTransform shipToMakeWayFor) {
            var rect = shipToMakeWayFor.WorldRect();
            foreach (var collidingShip in FindAllCollidingShips(rect, shipToMakeWayFor, fleetPanel)) {
                var cr = collidingShip.WorldRect();
                var vector = (rect.center - cr.center).ToPolarWithCenterAt(cr.center);

                var newPos = vector.OffsetR(50).ToCartesian();
                PutShipIconInFreeSpace(collidingShip, newPos, -vector.Phi());
            }
        }

        /// <summary>
        /// Yields the container's active children whose world rects overlap the given rect,
        /// skipping source. The result is lazy, so it is evaluated again on every enumeration.
        /// </summary>
        public IEnumerable<RectTransform> FindAllCollidingShips(
              Rect worldRect
            , RectTransform source
            , RectTransform container) =>
                container.Children()
                         .OfType<RectTransform>()
                         .Where(c => c.gameObject.activeSelf && c != source)
                         .Where(c => c.WorldRect().Overlaps(worldRect));

        public bool HasCollision(Rect worldRect, RectTransform source, RectTransform container) =>
            FindAllCollidingShips(worldRect, source, container).Any();

        public void OnFleetShipClicked(DraggableShipIcon shipIcon) {
            // A click that DoubleClickableItem reports as the second of a double click goes to
            // flagship handling instead of selection.
            if (shipIcon.GetComponent<DoubleClickableItem>().IsDoubleClickNow) {
                OnFleetShipDoubleClicked(shipIcon);
                return;
            }

            // A click on an icon that is already selected, or that has no ship, changes nothing.
            if (shipIcon.IsSelected || shipIcon.ActualShip == null)
                return;
            EquipmentGrids = shipIcon.ActualShip.GetComponent<EquipmentGrids>();
            MakeShipIconSelected(shipIcon);
        }

        void OnFleetShipDoubleClicked(DraggableShipIcon shipIcon) {
            // Nothing happens for the current flagship's icon or for an icon with no ship.
            if (shipIcon.IsFlagShip
                || shipIcon.ActualShip == null
                || (EffectiveFlagShip != null && EffectiveFlagShip.gameObject == shipIcon.ActualShip.gameObject))
                return;

            // Player control follows the flagship only if the current flagship carries PlayerShip.
            if (EffectiveFlagShip != null && EffectiveFlagShip.GetComponent<PlayerShip>() != null)
                MovePlayerShip(EffectiveFlagShip, shipIcon.ActualShip.GetComponent<SpaceShip>());
            var newFlagShip = shipIcon.ActualShip.GetComponent<SpaceShip>();

            MakeShipIconFlagShip(shipIcon);
            // The override is set only after this loop, so the loop still lists the old fleet,
            // including the old flagship. The new flagship is also in that list, so it is briefly
            // pointed at itself and then cleared on the next line.
            FindAllFleetShips().ForEach(s => s.FlagShip = newFlagShip);
            newFlagShip.FlagShip = null;
            shipModDialog.FlagShipOverride = newFlagShip;
        }
        #endregion

        #region Helpers
        void MakeShipIconSelected(DraggableShipIcon iconToSelect) {
            // Every child of the fleet panel is assumed to carry a DraggableShipIcon.
            fleetPanel.Children().ForEach(c => c.GetComponent<DraggableShipIcon>().IsSelected = false);
            iconToSelect.IsSelected = true;
        }

        void MakeShipIconFlagShip(DraggableShipIcon iconToSelect) {
            fleetPanel.Children().ForEach(c => c.GetComponent<DraggableShipIcon>().IsFlagShip = false);
            iconToSelect.IsFlagShip = true;
        }

        /// <summary>
        /// Tries up to 10000 random points around the player ship, scaled by distance. A point
        /// counts as free when no root object of the active scene lies within 100 units of it.
        /// After every 100 failed tries the distance grows by 1.5 times, for example 2000 becomes
        /// 3000 and then 4500. If every try fails, the ship is spawned at Vector3.zero. The method
        /// needs a player ship to be present.
        /// </summary>
        Vector3 FindFreeSpaceForRealSpawnedShip() {
            const int maxRetries = 10000;
            const int increaseChance = 100;
            var distance = 2000f;
            for (var retryN = 0; retryN < maxRetries; retryN++) {
                var tentativePosition = EntityManagers.Instance.PlayerShip.transform.position
                                        + MoreRandom.InsideUnitSphere(.3f, 1)*distance;

                var isFreeSpot = true;
                foreach (var go in SceneManager.GetActiveScene().GetRootGameObjects()) {
                    if (go.transform.DistanceTo(tentativePosition) < 100) {
                        isFreeSpot = false;
                        break;
                    }
                }

                if (isFreeSpot)
                    return tentativePosition;
                if ((retryN + 1)%increaseChance == 0)
                    distance *= 1.5f;
            }

            return Vector3.zero;
        }

        bool PutShipIconInFreeSpace(RectTransform ship, Vector3? initialPosition = null, float initialTheta = 0) {
            // With no start point given, the search starts at the fleet panel's centre in world
            // space.
            var basePos = (initialPosition ?? fleetPanel.transform.TransformPoint(fleetPanel.rect.center));
            MoreDebug.DrawCircle(basePos, 80, Color.cyan);

            var currentRect = ship.rect.WithCenterAt(basePos);
            var theta = initialTheta;
            // Example: an icon 80 units tall gives rings 20 units apart. Each ring takes about 63
            // steps of 0.1 radian. The search gives up once the radius reaches 1000, after about
            // 50 rings.
            var dRho = currentRect.height/4;
            float rho = dRho;

            // The start point itself is tested first, so an icon already in a valid spot is not
            // moved.
            while (!IsInsideContainer(currentRect, fleetPanel)
                   || HasCollision(currentRect, ship, fleetPanel))
            {
                // y is subtracted, so a rising theta turns clockwise in Unity's y-up space.
                var next = new Vector2(basePos.x + rho*Mathf.Cos(theta), basePos.y - rho*Mathf.Sin(theta));
                Debug.DrawLine(basePos, next, Color.red, 5f);
                currentRect = currentRect.WithCenterAt(next);

                theta += 0.1f;
                if (Mathf.Abs(theta - initialTheta) >= 2*Mathf.PI) {
                    theta = initialTheta;
                    rho += dRho;
                }

                // When the search fails, the method returns false and leaves the icon where it
                // was.
                if (rho >= 1000)
                    return false;
            }

            ship.transform.position = currentRect.center;
            return true;
        }

        void BuyShipFromVendor(VendorShipIcon boughtShip) {
            // The icon is settled first, so the position stored below is the final one.
            var _ = PutShipIconInFreeSpace(draggedShip, draggedShip.transform.position);

            var realShip = Instantiate(boughtShip.SoldGood.Prefab);
            savedShipPositions.Add(realShip, draggedShip.transform.position);
            draggedShip.GetComponent<DraggableShipIcon>().ActualShip = realShip;
            realShip.transform.position = FindFreeSpaceForRealSpawnedShip();

            var spaceShip = realShip.GetComponent<SpaceShip>();
            // The new ship joins the player's side, follows the current flagship, and its ship AI
            // and all its turret AIs treat pirates as hostile.
            spaceShip.RadarTarget.race = Race.PLAYER;
            spaceShip.FlagShip = EffectiveFlagShip;
            GetAIFromShip(spaceShip).SetHostileRaces(Race.PIRATES);
            spaceShip.GetComponentsInChildren<TurretAI>().ForEach(tai => tai.SetHostileRaces(Race.PIRATES));

            // The dialog switches to editing the new ship, and its icon is shown as selected.
            shipModDialog.EquipmentGrids = spaceShip.Grids;
            MakeShipIconSelected(draggedShip.GetComponent<DraggableShipIcon>());
        }

        void SellShipToVendor(DraggableShipIcon shipIcon) {
            var flagShips = FindAllFleetShips().ToList();
            // This list also contains the ship being sold. A fleet of one is refused, and the icon
            // goes back near where it was dropped.
            if (flagShips.Count == 1) {
                shipModDialog.FailDrop("You can't sell your only ship.");
                var _ = PutShipIconInFreeSpace(shipIcon.transform as RectTransform, shipIcon.transform.position);
                savedShipPositions[shipIcon.ActualShip.transform] = shipIcon.transform.position;
                vendorHighlight.HideHighlight();
                return;
            }

            savedShipPositions.Remove(shipIcon.ActualShip);

            if (shipIcon.IsSelected) {
                // The fleet has at least two ships here, so another ship always exists for First
                // to return.
                var newSelection = FindAllFleetShips().First(s => s.transform != shipIcon.ActualShip);
                EquipmentGrids = newSelection.Grids;
                FindIconForActualShip(newSelection.transform).IsSelected = true;
            }

            if (shipIcon.IsFlagShip) {
                // The first listed ship other than the current effective flagship takes over. The
                // rest of the fleet is pointed at it, and its own FlagShip is cleared.
                var newFlagShip = flagShips.First(s => s != EffectiveFlagShip);
                flagShips.Where(s => s != newFlagShip).ForEach(s => s.FlagShip = newFlagShip);
                newFlagShip.FlagShip = null;
                // The override is updated only if one exists. Otherwise EffectiveFlagShip keeps
                // following the player ship, which MovePlayerShip moves to the new flagship below.
                if (shipModDialog.FlagShipOverride != null)
                    shipModDialog.FlagShipOverride = newFlagShip;
                FindIconForActualShip(newFlagShip.transform).IsFlagShip = true;
                var playerShip = shipIcon.ActualShip.gameObject.GetComponent<PlayerShip>();
                if (playerShip != null) {
                    MovePlayerShip(playerShip.GetComponent<SpaceShip>(), newFlagShip);
                    shipModDialog.ShouldRestoreMouseSteering = !newFlagShip.Steering.isStarship;
                }

                shipModDialog.EquipmentGrids = newFlagShip.Grids;
                PlaySound(shipDropSound);
            }

            Destroy(shipIcon.gameObject);
            Destroy(shipIcon.ActualShip.gameObject);
        }

        bool IsInsideContainer(Rect rect, RectTransform container) {
            // The container rect comes from OffsetRect, shifted with OffsetBy(0, 30). Only full
            // containment passes, and touching an edge counts as inside.
            var crRect = container.OffsetRect().OffsetBy(0, 30);
            return rect.min.x >= crRect.min.x && rect.min.y >= crRect.min.y
                   && rect.max.x <= crRect.max.x && rect.max.y <= crRect.max.y;
        }

        /// <summary>
        /// The drop target depends only on the dragged icon's height: below y 900 it is the fleet
        /// panel, otherwise the vendor panel.
        /// </summary>
        RectTransform GetDropContainer() => draggedShip.position.y < 900
                                            ? fleetPanel
                                            : vendorPanel;

        IEnumerable<SpaceShip> FindAllFleetShips() => FindAllFleetShips(EffectiveFlagShip);

        /// <summary>
        /// Returns every live ship whose FlagShip is the given ship, with the flagship itself added
        /// last. With a null flagship it returns the ships whose FlagShip is null and adds nothing.
        /// The result is lazy.
        /// </summary>
        public static IEnumerable<SpaceShip> FindAllFleetShips(SpaceShip flagShip) {
            var ships = EntityManagers.Instance.spaceShips.All()
                .Where(s => !s.Damage.IsDestroyed && s.FlagShip == flagShip);
            return flagShip == null
                ? ships
                : ships.Concat(new[] { flagShip });
        }

        DraggableShipIcon FindIconForActualShip(Transform actualShip) {
            // Returns null when no icon shows that ship.
            return fleetPanel.GetComponentsInChildren<DraggableShipIcon>()
                .FirstOrDefault(i => i.ActualShip == actualShip);
        }

        void MovePlayerShip(SpaceShip fromShip, SpaceShip toShip) {
            var playerAI = fromShip.GetComponent<PlayerShip>();
            // Nothing happens unless fromShip carries PlayerShip. The PlayerShip component moves
            // to toShip, whose AI is switched off, while fromShip's AI is switched back on.
            if (playerAI != null) {
                Destroy(playerAI);
                toShip.gameObject.AddComponent<PlayerShip>();
                GetAIFromShip(toShip).enabled = false;
                GetAIFromShip(fromShip).enabled = true;
                shipModDialog.ShouldRestoreMouseSteering = !toShip.Steering.isStarship;
            }
        }

        /// <summary>
        /// A starship is driven by its StarshipAI component, and any other ship by its ShipAI
        /// component.
        /// </summary>
        ShipAI GetAIFromShip(SpaceShip ship) => ship.Steering.isStarship
                                                    ? ship.GetComponent<StarshipAI>()
                                                    : ship.GetComponent<ShipAI>();
        #endregion
    }
}
