/*
 * Builds a HUD picture of one ship's damage and keeps it current: a vehicle image with per-side
 * armor fills, stacked shield bars, a hull tint and subsystem icons. At the end of the frame after
 * enabling, it subscribes to the player ship stream. SELF mode tracks the player ship's Damage and
 * equipment grid; TARGET mode tracks a fixed override or whatever the player's Targeting selects.
 * A change of subject unhooks the old Damage, destroys the old image and instantiates a fresh one,
 * removing parts the damage model does not use. Damage events then refresh the image in place, or
 * are queued until an image exists.
 */
using System;
using System.Collections.Generic;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.Utility;
using System.Linq;
using JetBrains.Annotations;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using RectTransform = UnityEngine.RectTransform;

namespace LORVEVEX.ShipHUD.HUDWidget {
    public class DamageOverlay : MonoBehaviour {
        /// <summary>
        /// Chooses whose damage is shown: SELF follows the player ship, TARGET follows
        /// targetOverride or the player's current target.
        /// </summary>
        [SerializeField] private DisplayObject displayObject;
        /// <summary>
        /// In TARGET mode a set override takes precedence, and the player's Targeting is then never
        /// hooked.
        /// </summary>
        [SerializeField] private Damage targetOverride;
        /// <summary>
        /// When set, the image is parented here, centred and doubled in scale instead of being
        /// added to the HUD layout.
        /// </summary>
        [SerializeField] private Transform imageDestinationOverride;
        /// <summary>
        /// When true and no override is set, TARGET mode hooks no Targeting, so nothing is shown
        /// from it and targeted-subsystem highlighting stays off.
        /// </summary>
        [SerializeField] private bool usedFromShipModDialog = false;
        
        /// <summary>
        /// Current instance of the vehicle image prefab, or null when none is built; the update
        /// helpers Find child parts under it and assume it exists.
        /// </summary>
        private GameObject vehicleImage;
        
        private IDisposable playerShipSubscription;
        /// <summary>
        /// The Damage whose RaiseDamageTakenEvent is hooked to OnDamage and whose state the image
        /// shows.
        /// </summary>
        private Damage previousDamage;
        /// <summary>
        /// Equipment grid hooked in SELF mode so that grid changes rebuild the image.
        /// </summary>
        private EquipmentGrids previousGrids;

        /// <summary>
        /// Hooked only in TARGET mode without override or ship mod dialog; UpdateSubsystemIcons
        /// also reads it to find the targeted subsystem.
        /// </summary>
        private Targeting playerShipTargeting;
        
        /// <summary>
        /// Paths below the prefab root, resolved with Transform.Find; the fill and init helpers
        /// tolerate a missing child.
        /// </summary>
        private const string ARMOR_FRONT_NAME = "Image/Armor Front";
        private const string ARMOR_RIGHT_NAME = "Image/Armor Right";
        private const string ARMOR_BACK_NAME = "Image/Armor Back";
        private const string ARMOR_LEFT_NAME = "Image/Armor Left";
        private const string ARMOR_TOP_NAME = "Image/Armor Top";
        private const string ARMOR_BOTTOM_NAME = "Image/Armor Bottom";
        
        private const string SHIELD_FRONT_NAME = "Image/Shield Bar Front";
        private const string SHIELD_BACK_NAME = "Image/Shield Bar Back";
        private const string SHIELD_RIGHT_NAME = "Image/Shield Bar Right";
        private const string SHIELD_LEFT_NAME = "Image/Shield Bar Left";
        private const string SHIELD_TOP_NAME = "Image/Shield Top";
        private const string SHIELD_BOTTOM_NAME = "Image/Shield Bottom";
        
        /// <summary>
        /// Each side's list holds the prefab's template bar followed by its clones in order of
        /// offset; UpdateOneShield enables them front to back.
        /// </summary>
        private readonly List<Transform> shieldBarsFront = new List<Transform>();
        private readonly List<Transform> shieldBarsBack = new List<Transform>();
        private readonly List<Transform> shieldBarsLeft = new List<Transform>();
        private readonly List<Transform> shieldBarsRight = new List<Transform>();
        
        /// <summary>
        /// Damage sources that reported damage while no image existed; each source is queued at
        /// most once and drained by Update.
        /// </summary>
        private readonly Queue<Damage> eventQueue = new Queue<Damage>();

        /// <summary>
        /// Assigning rebuilds the image for the new Damage at once, without waiting for the
        /// deferred subscription.
        /// </summary>
        public Damage TargetOverride {
            get {
                return targetOverride;
            }
            set {
                targetOverride = value;
                OnTargetChanged(value);
            }
        }

        public Transform ImageDestinationOverride {
            get {
                return imageDestinationOverride;
            }
            set {
                imageDestinationOverride = value;
            }
        }

        /// <summary>
        /// Replays queued damage once an image exists; OnDamage ignores its result argument, so
        /// null is passed.
        /// </summary>
        private void Update() {
            if(this.vehicleImage != null) {
                while(this.eventQueue.Count > 0) {
                    this.OnDamage(this.eventQueue.Dequeue(), null);
                }
            }
        }

        /// <summary>
        /// Unhooks every event this component may have subscribed to, so Damage, grids, Targeting
        /// and EntityManagers no longer call into the destroyed component.
        /// </summary>
        private void OnDestroy() {
            if(this.vehicleImage != null) {
                Destroy(this.vehicleImage);
                this.enabled = false;
            }

            this.playerShipSubscription?.Dispose();

            if(this.previousDamage != null) {
                this.previousDamage.RaiseDamageTakenEvent -= this.OnDamage;
            }
            if(this.previousGrids != null) {
                this.previousGrids.RaiseEquipmentGridChangedEvent -= this.OnEquipmentGridChanged;
            }
            if(this.playerShipTargeting != null) {
                this.playerShipTargeting.RaiseTargetChangedEvent -= this.OnTargetChanged;
                this.playerShipTargeting.RaiseTargetSubsystemChangedEvent -= this.OnTargetSubsystemChanged;
            }

            if(EntityManagers.Instance != null) {
                EntityManagers.Instance.RaiseRadarTargetDestroyedEvent -= this.OnRadarTargetDestroyed;
            }
        }

        private void OnEnable() {
            // Subscription is deferred to the end of the frame, presumably so EntityManagers and
            // the player ship are ready. Enabling again starts another coroutine, which replaces
            // the earlier subscription and handler.
            this.StartCoroutine(this.StartDelayed());
        }

        /// <summary>
        /// Only the image is destroyed; the event hooks stay, and OnDamage queues events until an
        /// image exists again.
        /// </summary>
        private void OnDisable() {
            this.DestroyVehicleImageIfPresent();
        }

        private System.Collections.IEnumerator StartDelayed() {
            yield return new WaitForEndOfFrame();

            // Local to this coroutine, starting from the last hooked Targeting so it is unhooked.
            Targeting previousTargeting = this.playerShipTargeting;

            this.playerShipSubscription?.Dispose();
            // Removing before adding leaves a single registration of the handler across repeated
            // enables.
            EntityManagers.Instance.RaiseRadarTargetDestroyedEvent -= this.OnRadarTargetDestroyed;
            EntityManagers.Instance.RaiseRadarTargetDestroyedEvent += this.OnRadarTargetDestroyed;

            // Runs for each player ship the observable emits; every emission first removes the
            // previous subject's hooks and image, then builds for the new ship.
            this.playerShipSubscription = EntityManagers.Instance.PlayerShipObservable.Subscribe(playerShip => {
                if(this.previousDamage != null) {
                    this.previousDamage.RaiseDamageTakenEvent -= this.OnDamage;
                }
                if(this.previousGrids != null) {
                    this.previousGrids.RaiseEquipmentGridChangedEvent -= this.OnEquipmentGridChanged;
                }

                if(previousTargeting != null) {
                    previousTargeting.RaiseTargetChangedEvent -= this.OnTargetChanged;
                    previousTargeting.RaiseTargetSubsystemChangedEvent -= this.OnTargetSubsystemChanged;
                }

                this.DestroyVehicleImageIfPresent();

                // With no ship, the Targeting and Damage are forgotten so that later emissions do
                // not unhook them again.
                if(playerShip == null) {
                    previousTargeting = null;
                    this.previousDamage = null;
                    return;
                }

                // SELF mode shows the player ship itself and rebuilds when its equipment grid
                // changes.
                if(this.displayObject == DisplayObject.SELF) {
                    var dmg = playerShip.GetComponent<Damage>();
                    var data = playerShip.GetComponent<DamageOverlayData>();
                    var grids = playerShip.GetComponent<EquipmentGrids>();

                    this.AddVehicleImageToHud(dmg, data);

                    dmg.RaiseDamageTakenEvent += this.OnDamage;
                    this.previousDamage = dmg;

                    grids.RaiseEquipmentGridChangedEvent += this.OnEquipmentGridChanged;
                    this.previousGrids = grids;
                } else if(this.displayObject == DisplayObject.TARGET) {
                    // An override is shown as is, and Targeting stays unhooked.
                    if(this.targetOverride != null) {
                        this.OnTargetChanged(this.targetOverride);
                    } else if(!this.usedFromShipModDialog) {
                        this.playerShipTargeting = playerShip.GetComponent<Targeting>();

                        this.playerShipTargeting.RaiseTargetChangedEvent += this.OnTargetChanged;
                        this.playerShipTargeting.RaiseTargetSubsystemChangedEvent += this.OnTargetSubsystemChanged;
                        // Stored in the captured local so that the next emission of this
                        // subscription unhooks it.
                        previousTargeting = this.playerShipTargeting;

                        // Shows the already selected target right away instead of waiting for the
                        // next change event.
                        this.OnTargetChanged(this, this.playerShipTargeting.Target);
                    }
                }
            });
        }

        /// <summary>
        /// Rebuilding runs part removal, bar cloning and icon spawning again against the current
        /// damage model; only SELF mode hooks this handler.
        /// </summary>
        private void OnEquipmentGridChanged(object sender, EventArgs e) {
            // Reset the overlay when the equipment grid changes
            if(this.previousDamage != null) {
                DestroyVehicleImageIfPresent();
                AddVehicleImageToHud(previousDamage, this.previousDamage.GetComponent<DamageOverlayData>());
            }
        }

        /// <summary>
        /// Raised for any destroyed radar target; acts only when it belongs to the shown Damage,
        /// removing the image and unhooking that Damage.
        /// </summary>
        private void OnRadarTargetDestroyed(object sender, RadarTarget target) {
            if(this.vehicleImage != null && this.previousDamage != null &&
               target == this.previousDamage.GetComponent<RadarTarget>()) {
                this.DestroyVehicleImageIfPresent();

                this.previousDamage.RaiseDamageTakenEvent -= this.OnDamage;
                this.previousDamage = null;
            }
        }

        /// <summary>
        /// A subsystem selection affects only the icons, so the rest of the image is left as it is.
        /// </summary>
        private void OnTargetSubsystemChanged(object sender, Damage.Subsystem subsystem) {
            if(this.previousDamage != null && this.vehicleImage != null) {
                this.UpdateSubsystemIcons(this.previousDamage);
            }
        }

        /// <summary>
        /// Targeting handler: unhooks the old Damage, then resolves the new target's Damage through
        /// its RadarTarget; a null target or one without Damage leaves the overlay empty.
        /// </summary>
        private void OnTargetChanged(object sender, KnownObject newTarget) {
            DestroyVehicleImageIfPresent();

            if(this.previousDamage != null) {
                this.previousDamage.RaiseDamageTakenEvent -= this.OnDamage;
                this.previousDamage = null;
            }

            if(newTarget == null) {
                return;
            }

            var damage = newTarget.RadarTarget.GetComponent<Damage>();

            if(damage == null) {
                return;
            }

            this.OnTargetChanged(damage);
        }

        /// <summary>
        /// Shared by the Targeting path, StartDelayed's override case and the TargetOverride
        /// setter: builds the image for damage, hooks its damage event and stores it as
        /// previousDamage.
        /// </summary>
        private void OnTargetChanged(Damage damage) {
            this.DestroyVehicleImageIfPresent();

            if(this.previousDamage != null) {
                this.previousDamage.RaiseDamageTakenEvent -= this.OnDamage;
            }

            if(damage == null) {
                return;
            }

            var data = damage.GetComponent<DamageOverlayData>();

            this.AddVehicleImageToHud(damage, data);

            if(damage != null) {
                damage.RaiseDamageTakenEvent += this.OnDamage;
            }

            this.previousDamage = damage;
        }

        /// <summary>
        /// Instantiates a fresh image, removes the parts the damage model does not use and fills in
        /// the current values; with a null damage every shield and armor part is removed and no
        /// values are applied.
        /// </summary>
        private void AddVehicleImageToHud([CanBeNull] Damage damage, [CanBeNull] DamageOverlayData data) {
            vehicleImage = Instantiate(GuiConfiguration.instance.VehicleImagePrefab);
            
            if(displayObject == DisplayObject.TARGET) {
                // Target displays use the mirrored layout, with the picture moved before the icons
                // and the icon grid filling from the upper left.
                vehicleImage.GetComponent<MirrorableWidget>().isMirrored = true;
                
                vehicleImage.transform.Find("Image").SetAsFirstSibling();
                vehicleImage.transform.Find("Icons").GetComponent<GridLayoutGroup>().startCorner = GridLayoutGroup.Corner.UpperLeft;
            }

            // Side shields become stacks of bars; top and bottom keep a single image driven by its
            // fill amount.
            InstantiateShieldBars(damage, data, SHIELD_FRONT_NAME, shieldBarsFront, ShieldOrArmorIndex.FRONT);
            InstantiateShieldBars(damage, data, SHIELD_BACK_NAME, shieldBarsBack, ShieldOrArmorIndex.BACK);
            InstantiateShieldBars(damage, data, SHIELD_LEFT_NAME, shieldBarsLeft, ShieldOrArmorIndex.LEFT);
            InstantiateShieldBars(damage, data, SHIELD_RIGHT_NAME, shieldBarsRight, ShieldOrArmorIndex.RIGHT);
            
            InitializeShield(damage, SHIELD_TOP_NAME, ShieldOrArmorIndex.TOP);
            InitializeShield(damage, SHIELD_BOTTOM_NAME, ShieldOrArmorIndex.BOTTOM);
            
            InitializeArmor(damage, ARMOR_FRONT_NAME, ShieldOrArmorIndex.FRONT);
            InitializeArmor(damage, ARMOR_BACK_NAME, ShieldOrArmorIndex.BACK);
            InitializeArmor(damage, ARMOR_LEFT_NAME, ShieldOrArmorIndex.LEFT);
            InitializeArmor(damage, ARMOR_RIGHT_NAME, ShieldOrArmorIndex.RIGHT);
            InitializeArmor(damage, ARMOR_TOP_NAME, ShieldOrArmorIndex.TOP);
            InitializeArmor(damage, ARMOR_BOTTOM_NAME, ShieldOrArmorIndex.BOTTOM);

            // The hull icon gets the ship-specific sprite, or the default one.
            vehicleImage.transform.Find("Image/Icon").GetComponent<Image>().sprite = this.FindVehicleImageSprite(data);

            // Centred anchors with zero anchored position place the image in the middle of the
            // destination, at double scale.
            if(this.imageDestinationOverride != null) {
                this.vehicleImage.transform.parent = this.imageDestinationOverride;

                var transform = this.vehicleImage.transform as RectTransform;

                transform.anchorMin = Vector2.one / 2f;
                transform.anchorMax = Vector2.one / 2f;
                transform.anchoredPosition = Vector2.zero;
                transform.localScale = Vector3.one * 2f;
            } else {
                // The widget places itself; a MirrorableWidget with isMirrored set uses its
                // alternative layout.
                this.vehicleImage.GetComponent<Widget>().addSelfToLayout();
            }

            // Applies the current values at once, so the image does not keep the prefab's look
            // until the next hit.
            if(damage != null) {
                this.UpdateEverything(damage);
            }
        }

        /// <summary>
        /// Falls back to the shared default sprite when there is no overlay data or it has no
        /// sprite.
        /// </summary>
        private Sprite FindVehicleImageSprite([CanBeNull] DamageOverlayData data) {
            if(data != null && data.VehicleImageSprite != null) {
                return data.VehicleImageSprite;
            }

            return GuiConfiguration.instance.DefaultVehicleImageSprite;
        }

        private void DestroyVehicleImageIfPresent() {
            if(this.vehicleImage != null) {
                Destroy(this.vehicleImage);
            }
        }

        /// <summary>
        /// Clears entries from the previous image, skipping ones already destroyed, then adds the
        /// prefab's bar as template plus NumShieldBars - 1 clones, each shifted by ShieldBarSpacing
        /// times its index along the bar's own y axis; e.g. 3 bars with spacing 10 give offsets 0,
        /// 10 and 20. A removed side leaves the list empty.
        /// </summary>
        private void InstantiateShieldBars(Damage dmg, DamageOverlayData dmgData, string shieldName, ICollection<Transform> shieldBarList, ShieldOrArmorIndex index) {
            foreach(var transform in shieldBarList) {
                if(transform != null) {
                    Destroy(transform.gameObject);
                }
            }
            shieldBarList.Clear();
            
            var bar = InitializeShield(dmg, shieldName, index);
            if(bar != null) {
                shieldBarList.Add(bar);
                for(var i = 1; i < dmgData.NumShieldBars; i++) {
                    var tranInstance = Instantiate(bar, bar.position, bar.rotation);
                    // Parenting without keeping the world position and then copying localPosition
                    // puts the clone exactly on the template before the offset is applied.
                    tranInstance.SetParent(vehicleImage.transform.Find("Image"), false);
                    tranInstance.localPosition = bar.localPosition;
                    tranInstance.Translate(0, dmgData.ShieldBarSpacing * i, 0);
                    shieldBarList.Add(tranInstance);
                }
            }
        }
        
        private Transform InitializeShield(Damage dmg, string shieldName, ShieldOrArmorIndex index) {
            return InitializeShieldOrArmor(dmg, shieldName, index, ShieldOrArmor.SHIELD);
        }
        
        private void InitializeArmor(Damage dmg, string shieldName, ShieldOrArmorIndex index) {
            InitializeShieldOrArmor(dmg, shieldName, index, ShieldOrArmor.ARMOR);
        }
        
        /// <summary>
        /// Returns the named part if the damage model uses it; otherwise destroys it and returns
        /// null. A missing part also yields null.
        /// </summary>
        private Transform InitializeShieldOrArmor(Damage dmg, string componentName, ShieldOrArmorIndex index, ShieldOrArmor shieldOrArmor) {
            var part = vehicleImage.transform.Find(componentName);
            
            if(part != null) {
                if(dmg == null || !dmg.damageModelUsesComponent(shieldOrArmor, index)) {
                    Destroy(part.gameObject);
                    return null;
                }
            }

            return part;
        }

        /// <summary>
        /// Events that arrive while no image exists are queued by source and replayed in Update;
        /// otherwise the image is refreshed from the sender's current state, so the result payload
        /// is not needed.
        /// </summary>
        private void OnDamage(object sender, DamageResult result) {
            var dmg = sender as Damage;

            if(this.vehicleImage == null) {
                if(!this.eventQueue.Contains(dmg)) {
                    this.eventQueue.Enqueue(dmg);
                }
            } else {
                this.UpdateEverything(dmg);
            }
        }
        
        /// <summary>
        /// Redraws armor, shields, hull tint and icons from dmg's current values; vehicleImage must
        /// exist.
        /// </summary>
        private void UpdateEverything(Damage dmg) {
            var data = dmg.GetComponent<DamageOverlayData>();

            this.UpdateArmor(dmg);
            this.UpdateShield(dmg, data);
            this.SetVehicleImageColor(dmg);
            this.UpdateSubsystemIcons(dmg);
        }

        /// <summary>
        /// A subsystem is highlighted only when this overlay shows the player's current target,
        /// matched by RadarTarget.
        /// </summary>
        private void UpdateSubsystemIcons(Damage dmg) {
            // Get the currently targeted subsystem, if any
            var targetedSubsystem = Optional<Targeting>.FromNullable(this.playerShipTargeting)
                .Where(d => (this.displayObject == DisplayObject.TARGET) && !this.usedFromShipModDialog)
                .Where(t => t.Target != null)
                .Where(t => t.Target.RadarTarget == dmg.Components.RadarTarget)
                .Select(tgt => tgt.TargetSubsystem)
                .OrElse(null);
            // Reduced to the key so the loop compares by key; null means nothing is targeted.
            var targetedSubsystemKey = Optional<Damage.Subsystem>.FromNullable(targetedSubsystem).Select(s => s.Key).OrElse(null);

            // Icons are looked up by name, so each subsystem key maps to one icon that later
            // updates reuse.
            dmg.Subsystems.ForEach(subsystem => {
                var isCurrentlyTargeted = targetedSubsystemKey == subsystem.Key;
                
                if(subsystem.MaterialDef != null) {
                    var icon = this.SpawnIconIfNotPresent(subsystem.MaterialDef.subsysKey, subsystem.MaterialDef.icon);

                    // A null inner color leaves the material icon's inner image untouched; turrets
                    // force white instead.
                    var innerColor = (Color?) null;
                    this.SetIconState(icon, subsystem.MaterialDef.hp / subsystem.MaterialDef.initialHp, innerColor, isCurrentlyTargeted);
               } else if(subsystem.TurretComponent != null) {
                    var turretComponent = subsystem.TurretComponent;
                    var turretDef = turretComponent.TurretDef;
                    
                    var icon = SpawnIconIfNotPresent(turretDef.Guid, turretDef.Icon);
                    // Turret health is taken from the Damage on its connected object; a turret
                    // with no connected object counts as 0, fully destroyed.
                    float relativeHpLeft = Optional<BaseTurretComponent>.Of(turretComponent)
                        .Select(t => t.connectedObject())
                        .Where(co => co != null)
                        .Select(co => co.GetComponent<Damage>())
                        .Select(d => d.hp / d.initialHp)
                        .OrElse(0f);

                    var innerColor = (Color?)Color.white;
                    
                    this.SetIconState(icon, relativeHpLeft, innerColor, isCurrentlyTargeted);

                    // Only turret icons toggle their crosshairs.
                    if(isCurrentlyTargeted) {
                        icon.Find("Crosshairs").gameObject.SetActive(true);
                    } else {
                        icon.Find("Crosshairs").gameObject.SetActive(false);
                    }
                }
            });
        }

        /// <summary>
        /// Naming each icon after its key makes a repeated call return the existing icon; new icons
        /// start with crosshairs hidden.
        /// </summary>
        private Transform SpawnIconIfNotPresent(string iconName, Sprite sprite) {
            var iconContainer = vehicleImage.transform.Find("Icons");
            var icon = iconContainer.Find(iconName);
                    
            if(icon != null) {
                return icon;
            }

            icon = Instantiate(GuiConfiguration.instance.SubsystemIconPrefab, iconContainer).transform;

            icon.name = iconName;
            icon.Find("Icon").GetComponent<Image>().sprite = sprite;
            icon.Find("Crosshairs").gameObject.SetActive(false);

            return icon;
        }

        /// <summary>
        /// Hides icons above 99% health unless alwaysShow forces them: 0.995 hides, 0.5 shows with
        /// a damage-scaled tint on the frame. innerColor tints the child Icon only when given.
        /// </summary>
        private void SetIconState(Transform icon, float relativeHpLeft, Color? innerColor = null, bool alwaysShow = false) {
            if(!alwaysShow && relativeHpLeft > 0.99f) {
                icon.gameObject.SetActive(false);
                return;
            }

            icon.gameObject.SetActive(true);
            
            icon.GetComponent<Image>().color = ColorHelper.RelativeDamageToColor(relativeHpLeft);

            Optional<Color>.FromNullable(innerColor).IfPresent(c => {
                icon.Find("Icon").GetComponent<Image>().color = c;    
            });
        }

        /// <summary>
        /// Tints the hull icon by the ship's remaining hp fraction.
        /// </summary>
        private void SetVehicleImageColor(Damage dmg) {
            vehicleImage.transform.Find("Image/Icon").GetComponent<Image>().color =
                ColorHelper.RelativeDamageToColor(dmg.hp / dmg.initialHp);
        }

        /// <summary>
        /// Armor parts show a fill from 0 to 1 per side; parts removed when the image was built are
        /// skipped by SetImageFill.
        /// </summary>
        private void UpdateArmor(Damage dmg) {
            if(dmg.hasArmor()) {
                SetImageFill(ARMOR_FRONT_NAME, dmg.armorValue01(ShieldOrArmorIndex.FRONT));
                SetImageFill(ARMOR_RIGHT_NAME, dmg.armorValue01(ShieldOrArmorIndex.RIGHT));
                SetImageFill(ARMOR_BACK_NAME, dmg.armorValue01(ShieldOrArmorIndex.BACK));
                SetImageFill(ARMOR_LEFT_NAME, dmg.armorValue01(ShieldOrArmorIndex.LEFT));
                SetImageFill(ARMOR_TOP_NAME, dmg.armorValue01(ShieldOrArmorIndex.TOP));
                SetImageFill(ARMOR_BOTTOM_NAME, dmg.armorValue01(ShieldOrArmorIndex.BOTTOM));
            }
        }

        /// <summary>
        /// Missing or removed parts are skipped without error.
        /// </summary>
        private void SetImageFill(string imageName, float fillAmount) {
            var component = vehicleImage.transform.Find(imageName);
            
            if(component != null) {
                component.GetComponent<Image>().fillAmount = fillAmount;
            }
        }

        /// <summary>
        /// Sides use discrete bars, top and bottom a continuous fill.
        /// </summary>
        private void UpdateShield(Damage dmg, DamageOverlayData dmgData) {
            if(dmg.hasShield()) {
                UpdateOneShield(dmg, dmgData, ShieldOrArmorIndex.FRONT, shieldBarsFront);
                UpdateOneShield(dmg, dmgData, ShieldOrArmorIndex.BACK, shieldBarsBack);
                UpdateOneShield(dmg, dmgData, ShieldOrArmorIndex.LEFT, shieldBarsLeft);
                UpdateOneShield(dmg, dmgData, ShieldOrArmorIndex.RIGHT, shieldBarsRight);
                SetImageFill(SHIELD_TOP_NAME, dmg.shieldValue01(ShieldOrArmorIndex.TOP));
                SetImageFill(SHIELD_BOTTOM_NAME, dmg.shieldValue01(ShieldOrArmorIndex.BOTTOM));
            }
        }

        /// <summary>
        /// Shows whole bars only: shieldValue01 0.74 with 4 bars gives floor(2.96) = 2, so the
        /// first two bars are enabled and the other two hidden; every bar gets the recharge tint.
        /// </summary>
        private void UpdateOneShield(Damage dmg, DamageOverlayData dmgData, ShieldOrArmorIndex index, List<Transform> shieldBarList) {
            var numShownBars = Mathf.FloorToInt(dmg.shieldValue01(index) * dmgData.NumShieldBars);
            var curBarIndex = 0;
            var shieldColor = GetShieldTintColor(dmg, index);
            
            foreach(var o in shieldBarList) {
                Image component = o.GetComponent<Image>();
                component.enabled = curBarIndex < numShownBars;
                component.color = shieldColor;
                curBarIndex++;
            }
        }

        /// <summary>
        /// Blends from 0.7 grey to white by the side's recharge rate over the per-shield maximum:
        /// rate 5 of max 10 gives 0.5 and a 0.85 grey. Rates above the maximum clamp to white, and
        /// sides without a rate entry get the grey minimum.
        /// </summary>
        private Color GetShieldTintColor(Damage dmg, ShieldOrArmorIndex index) {
            Color minColor = new Color(0.7f, 0.7f, 0.7f);
            Color maxColor = Color.white;
            
            if(!dmg.CurrentShieldRechargeRate.ContainsKey(index)) {
                return minColor;
            }

            var rechargeRateDelta = Mathf.Clamp01(dmg.CurrentShieldRechargeRate[index] / dmg.MaxShieldRechargeRatePerShield);
            
            return Color.Lerp(minColor, maxColor, rechargeRateDelta);
        }

        /// <summary>
        /// Serialized in the inspector and read in StartDelayed, AddVehicleImageToHud and
        /// UpdateSubsystemIcons to tell the two modes apart.
        /// </summary>
        [Serializable]
        public enum DisplayObject {
            SELF,
            TARGET
        }
    }
}
