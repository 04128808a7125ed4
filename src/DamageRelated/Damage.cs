/*
 * Tracks hull hit points, per-facing shields and armour, and internal material zones for one
 * object, and passes incoming damage through them. DealDamage calls DoDealDamage, which may relay
 * the hit through a parent Damage. It then applies the hit to shields, armour, a child Damage on
 * the hit object, a material zone and finally the hull, each stage handing on what it did not
 * absorb. Shields are built from shield components on the equipment grid and are recharged by the
 * power system through the PowerConsumer methods in 1/30 s cycles; a hit pauses recharge on that
 * facing. At zero hp Explode wrecks materials, switches off ship components and explodes child
 * Damage objects, and RepairAll undoes this.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LORVEVEX.AI;
using LORVEVEX.Attributes;
using LORVEVEX.Common;
using LORVEVEX.Effects;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.ShipSystems.Power;
using LORVEVEX.ShipSystems.Weapons;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using Castle.Core.Internal;
using JetBrains.Annotations;
using UnityEngine;
using UnityExtensions;
using Random = UnityEngine.Random;

namespace LORVEVEX.DamageRelated
{
    public class Damage : MonoBehaviour, PowerConsumer
    {
        /// <summary>
        /// Passed to ctx.ModifyDamage for hits flagged IsFighterWeapon; the default of 1 is meant
        /// to leave such hits as they are.
        /// </summary>
        [SerializeField] private float damageModFromFighterWeapons = 1;
        
        /// <summary>
        /// Armour fraction below which armour stops only part of a hit in hitArmor. With 0.5 and
        /// armour at 25 %, the stop strength is 0.25 / 0.5 = 0.5, so half the hit skips the armour.
        /// A value of 0 or less makes armour always stop the whole hit.
        /// </summary>
        public float armorPenetrationTreshold01 = 0.5f;
        /// <summary>
        /// Materials with this subsysKey take no damage in hitInternal and are left out of the
        /// subsystem list.
        /// </summary>
        public const string ARMOR_KEY = "Armor";

        /// <summary>
        /// Starting armour per facing. Start and RepairAll copy it into armor, and armorValue01
        /// divides by it.
        /// </summary>
        public ShieldOrArmorIndexFloatDictionary initialArmor = SerializableDictionary<ShieldOrArmorIndex, float>.New<ShieldOrArmorIndexFloatDictionary>();
        /// <summary>
        /// Each renderer's material is saved the first time it is wrecked, so a restore only
        /// touches renderers that were wrecked before.
        /// </summary>
        private Dictionary<MeshRenderer, Material> originalMaterials =new Dictionary<MeshRenderer, Material>();
        /// <summary>
        /// Time.time of each attacker's latest hit. Update uses it to drop attackers from the
        /// attackers set after ATTACKER_REMOVAL_TIME.
        /// </summary>
        private Dictionary<RadarTarget, float> timeOfLastAttack = new Dictionary<RadarTarget, float>();

        private const float ATTACKER_REMOVAL_TIME = 5f;
        /// <summary>
        /// Length in seconds of one power cycle in the shield maths. Per-second rates are
        /// multiplied by it, and per-cycle amounts are divided by it to get rates back.
        /// </summary>
        private const float POWER_SYSTEM_CYCLE = 1f / 30f;

        [SerializeField]
        private LorvevexFxvShieldAdapter fxvShield;

        [SerializeField] private bool isDestroyed = false;
        /// <summary>
        /// Inspector flags that Update reads and clears: one deals a test hit of 1 through the
        /// normal path, the other sends float.MaxValue straight to hp.
        /// </summary>
        [SerializeField] private bool doDealDamage = false;
        [SerializeField] private bool doDestroy;
        [SerializeField] private SpaceShip components;
        /// <summary>
        /// Shield components now installed. RecalculateShieldValuesFromComponents sums them into
        /// the shield fields.
        /// </summary>
        private readonly List<ShieldComponent> shieldComponents = new List<ShieldComponent>();
        public Transform explosionPrefab;
        public float initialHp;
        public Transform[] exploders;
        /// <summary>
        /// Created in Start over the entity manager's radar targets, so DealDamage before Start has
        /// run has no set to add to.
        /// </summary>
        private ManagedHashSet<RadarTarget> attackers;

        /// <summary>
        /// Merges this object's attackers with the parent's. The parent's Attackers property also
        /// pulls in its own parent, so the union covers the whole chain upward.
        /// </summary>
        public IEnumerable<RadarTarget> Attackers =>
            ParentDamage && ParentDamage.attackers != null
                ? attackers.Union(ParentDamage.Attackers)
                : (IEnumerable<RadarTarget>) attackers;

        private LorvevexDamageFXAdapter[] damageFXAdapters;
        private RadarTarget myRadarTarget;

        public bool IsDestroyed
        {
            get { return isDestroyed; }
        }

        /// <summary>
        /// Maximum shield per facing, summed over shield components. It is set to null when no
        /// shield component remains.
        /// </summary>
        private Dictionary<ShieldOrArmorIndex, float> initialShield = new Dictionary<ShieldOrArmorIndex, float>();
        /// <summary>
        /// Shield hit points added per second to each facing during the last ConsumePower;
        /// ConsumePower rebuilds it on every call.
        /// </summary>
        private Dictionary<ShieldOrArmorIndex, float> currentShieldRechargeRate = new Dictionary<ShieldOrArmorIndex, float>();
        private float maxShieldRechargeRate;
        private float shieldPowerDrainAtMaxRechargeRate;
        private int shieldRechargePowerPriority;
        /// <summary>
        /// Time left before one facing may recharge. hitShield sets it on every hit to that facing,
        /// and Update counts it down.
        /// </summary>
        private class ShieldCooldown
        {
            public ShieldOrArmorIndex Index;
            public float CooldownLeft;
        }
        /// <summary>
        /// Largest cooldown among the installed shield components.
        /// </summary>
        private float shieldCooldown;
        /// <summary>
        /// Current armour and shield per facing. DamageHelper derives the facing model (two, four
        /// or six sides) from their keys, so shields and armour can use different models.
        /// </summary>
        private Dictionary<ShieldOrArmorIndex, float> armor;
        private Dictionary<ShieldOrArmorIndex, float> shield;
        private ShieldCooldown[] shieldCooldowns;

        public float hp { get; private set; }

        /// <summary>
        /// Hull hp as a fraction of initialHp, for example 30 of 120 gives 0.25.
        /// </summary>
        public float RelativeHpLeft
        {
            get { return hp / initialHp; }
        }

        /// <summary>
        /// Raised after each hit, after straight-to-hp damage and after RepairAll, and with a null
        /// result when ConsumePower changes shields, so handlers must allow null.
        /// </summary>
        public event EventHandler<DamageResult> RaiseDamageTakenEvent;
        /// <summary>
        /// Material subsystems followed by turret subsystems, in the order UpdateSubsystems adds
        /// them.
        /// </summary>
        private OrderedDictionary<string, Subsystem> subsystems = new OrderedDictionary<string, Subsystem>();


        public MaterialDef[] materials = new MaterialDef[0];

        /// <summary>
        /// An internal zone chosen by the hit's MaterialV. minv is the zone's lower bound, hp soaks
        /// damage before the hull, and initialHp is copied from hp in Start so RepairAll can
        /// restore it.
        /// </summary>
        [Serializable]
        public class MaterialDef
        {
            [UsedImplicitly] public string subsysKey;
            [UsedImplicitly] public float hp = 100f;
            [UsedImplicitly] public float minv;
            [UsedImplicitly] public float initialHp;
            [UsedImplicitly] public Sprite icon;
            [UsedImplicitly] public Malfunction[] malfunctions;
        }

        /// <summary>
        /// Inspector data held on each MaterialDef; this class does not read it.
        /// </summary>
        [Serializable]
        public class Malfunction
        {
            [UsedImplicitly] public string name;
            [UsedImplicitly] public UnityEngine.Object malfScript;
            [UsedImplicitly] public float weight = 1;
        }

        public Dictionary<ShieldOrArmorIndex, float> CurrentShieldRechargeRate
        {
            get { return currentShieldRechargeRate; }
        }

        public float MaxShieldRechargeRate
        {
            get { return maxShieldRechargeRate; }
        }

        /// <summary>
        /// Spreads the summed rate evenly over facings, for example 60 hp/s over four facings gives
        /// 15.
        /// </summary>
        public float MaxShieldRechargeRatePerShield
        {
            get { return maxShieldRechargeRate / shield.Count; }
        }

        /// <summary>
        /// Hit points all shields together can regain in one cycle at full power, for example 60
        /// hp/s × 1/30 s = 2.
        /// </summary>
        private float MaxShieldHpGainPerPowerCycle
        {
            get
            {
                return maxShieldRechargeRate * POWER_SYSTEM_CYCLE;
            }
        }

        public SpaceShip Components
        {
            get { return components; }
        }

        /// <summary>
        /// Looked up again on each access, not cached. It is used to relay hits upward and to merge
        /// attacker sets.
        /// </summary>
        private Damage ParentDamage
        {
            get { return transform.GetYoungestComponentInParents<Damage>(); }
        }

        /// <summary>
        /// Throws for a facing that is not present, unlike armorValue01.
        /// </summary>
        public float armorValue(ShieldOrArmorIndex index)
        {
            return armor[index];
        }

        /// <summary>
        /// Gives 0 for a missing facing or a non-positive starting value, otherwise the remaining
        /// fraction, for example 40 of 160 gives 0.25.
        /// </summary>
        public float armorValue01(ShieldOrArmorIndex index)
        {
            if (!armor.ContainsKey(index)) return 0;
            return initialArmor.dictionary[index] <= 0 ? 0 : armor[index] / initialArmor.dictionary[index];
        }

        public float shieldValue(ShieldOrArmorIndex index)
        {
            return shield[index];
        }

        /// <summary>
        /// Shield counterpart of armorValue01, measured against initialShield.
        /// </summary>
        public float shieldValue01(ShieldOrArmorIndex index)
        {
            if (!shield.ContainsKey(index)) return 0;
            return initialShield[index] <= 0 ? 0 : shield[index] / initialShield[index];
        }

        void Awake()
        {
            components = GetComponent<SpaceShip>();
        }

        /// <summary>
        /// Copies the starting values into the working dictionaries and saves each material's
        /// starting hp. It registers with the power system, then waits for the equipment grid to
        /// hold components. Each component is then fed through OnGridComponentAdded so shields and
        /// subsystems get built.
        /// </summary>
        IEnumerator Start()
        {
            attackers = new ManagedHashSet<RadarTarget>(EntityManagers.Instance.radarTargets);
            hp = initialHp;
            armor = new Dictionary<ShieldOrArmorIndex, float>(initialArmor.dictionary);
            shield = new Dictionary<ShieldOrArmorIndex, float>(initialShield);
            ResetShieldCooldowns();
            // Saving hp here is what lets RepairAll return materials to their start values.
            foreach (var mat in materials)
                mat.initialHp = mat.hp;
            
            var powerSystem = GetComponent<PowerSystem>();
            if (powerSystem != null) powerSystem.RegisterConsumer(this);

            damageFXAdapters = GetComponentsInChildren<LorvevexDamageFXAdapter>();
            myRadarTarget = GetComponent<RadarTarget>();

            var grids = GetComponent<EquipmentGrids>();
            if (grids != null)
            {
                grids.RaiseComponentAddedEvent += OnGridComponentAdded;
                grids.RaiseComponentRemovedEvent += OnGridComponentRemoved;
                // Waits one frame at a time until the grid holds at least one component; a grid
                // that never gets one keeps this coroutine waiting.
                while (!grids.Components.Any())
                {
                    yield return new WaitForEndOfFrame();
                }
                // Components may also have arrived through the added event. The Contains check in
                // OnGridComponentAdded keeps a shield from being counted twice.
                grids.Components.ForEach(g => OnGridComponentAdded(null, g));   
            }
        }

        /// <summary>
        /// Shield values are recalculated only for a new shield component. Subsystems are rebuilt
        /// for every component added.
        /// </summary>
        private void OnGridComponentAdded(object sender, EquipmentGridComponent component)
        {
            if (component is ShieldComponent shield && !shieldComponents.Contains(shield))
            {
                shieldComponents.Add(shield);
                RecalculateShieldValuesFromComponents();
            }
            UpdateSubsystems();
        }

        /// <summary>
        /// Mirrors OnGridComponentAdded: a removed shield component triggers a recalculation, and
        /// every removal rebuilds subsystems.
        /// </summary>
        private void OnGridComponentRemoved(object sender, EquipmentGridComponent component)
        {
            if (component is ShieldComponent shield && shieldComponents.Contains(shield))
            {
                shieldComponents.Remove(shield);
                RecalculateShieldValuesFromComponents();
            }
            UpdateSubsystems();
        }

        /// <summary>
        /// Makes one cooldown entry per facing in initialShield, with no time left.
        /// </summary>
        private void ResetShieldCooldowns()
        {
            shieldCooldowns = initialShield.Keys.Select(shieldKey => new ShieldCooldown
            {
                CooldownLeft = 0,
                Index = shieldKey
            }).ToArray();
        }

        void OnDestroy()
        {
            if (GetComponent<PowerSystem>() != null && shield != null && shield.Count > 0)
                GetComponent<PowerSystem>().UnregisterConsumer(this);
        }

        void Update()
        {
            UpdateShieldCooldowns();
            // An attacker with no hit for more than 5 seconds leaves the attackers set; its next
            // hit adds it back.
            timeOfLastAttack.Where(pair => pair.Value + ATTACKER_REMOVAL_TIME < Time.time)
                .ForEach(pair => attackers.Remove(pair.Key));

            if (doDealDamage)
            {
                doDealDamage = false;
                DealDamage(new DamageContext(1,
                    Random.value, Vector3.forward, -Vector3.forward,
                    this.gameObject, GetComponent<RadarTarget>(),
                    DamageType.SHIELDS_THEN_HULL,
                    Vector3.one,
                    false));
            }

            if (doDestroy)
            {
                doDestroy = false;
                dealDamageStraightToHp(float.MaxValue);
            }
        }

        private void UpdateShieldCooldowns()
        {
            // Counts each facing's cooldown down by the frame time and stops it at zero.
            shieldCooldowns.ForEach(e => e.CooldownLeft = Mathf.Max(0, e.CooldownLeft - Time.deltaTime));
        }
        
        /// <summary>
        /// Listeners are notified before the attacker is added and its hit time stamped. A null
        /// attacker is not recorded.
        /// </summary>
        public DamageResult DealDamage(DamageContext ctx)
        {
            DamageResult result = DoDealDamage(ctx);
            NotifyDamageListeners(result);
            
            if (ctx.Attacker != null)
            {
                attackers.Add(ctx.Attacker);
                if (!timeOfLastAttack.ContainsKey(ctx.Attacker))
                    timeOfLastAttack.Add(ctx.Attacker, Time.time);
                else
                    timeOfLastAttack[ctx.Attacker] = Time.time;
            }
            return result;
        }

        /// <summary>
        /// Skips shields, armour and materials. hp stops at 0, and the object explodes once it
        /// reaches 0. Listeners get the full requested damage even when hp was lower, and no kill
        /// is recorded on this path.
        /// </summary>
        public void dealDamageStraightToHp(float damage)
        {
            hp = Math.Max(hp - damage, 0);

            if (hp <= 0)
            {
                Explode();
            }
            
            NotifyDamageListeners(new DamageResult(damage));
        }

        private void NotifyDamageListeners(DamageResult result)
        {
            RaiseDamageTakenEvent?.Invoke(this, result);
        }

        /// <summary>
        /// Runs the damage chain. Each stage takes what is left and returns what passed through,
        /// and the result reports the amount taken out of ctx.Damage and the excess.
        /// </summary>
        private DamageResult DoDealDamage(DamageContext ctx)
        {
            // A target already at zero takes nothing and hands the whole hit back as excess.
            if (hp <= 0)
                return new DamageResult(0, excessDamage: ctx.Damage);

            if (ctx.IsFighterWeapon)
                ctx.ModifyDamage(damageModFromFighterWeapons);

            // Points back toward where the shot came from, in local space. A shot travelling along
            // local -z becomes +z here and so counts as hitting the FRONT.
            Vector3 contactPointDirection = -transform.InverseTransformDirection(ctx.BulletDirection);

            // Hit shields.
            float remainingKineticEnergyAfterArmor = ctx.Damage;

            // Relay damage.
            if (ctx.DamageType != DamageType.SHIELDS &&
                !ctx.AlreadyPassedThroughParentDamage && ParentDamage)
            {
                // Hits other than SHIELDS go through the parent first, and only the parent's excess
                // continues here. The parent's own DealDamage reaches back down to this object
                // with AlreadyPassedThroughParentDamage set, which stops the relay from looping.
                remainingKineticEnergyAfterArmor = ParentDamage.DealDamage(ctx).excessDamage;
            }

            // SHIELDS damage stops after shields: it never touches armour or hull, and whatever
            // passed the shield is returned as residual.
            if (ctx.DamageType == DamageType.SHIELDS || ctx.DamageType == DamageType.SHIELDS_THEN_HULL)
            {
                // The shield facing is chosen with the shield dictionary's own facing model.
                if (hasShield())
                {
                    remainingKineticEnergyAfterArmor = hitShield(ctx.ShieldPenetrationPoint,
                        ContactPointDirectionToIndex(
                            contactPointDirection,
                            DamageHelper.GetShieldOrArmorDamageModel(shield)),
                        remainingKineticEnergyAfterArmor);
                }

                // Also reached when the parent relay left nothing over. In that case the result is
                // flagged as stopped by shields as well.
                if (remainingKineticEnergyAfterArmor <= 0)
                    return new DamageResult(ctx.Damage, 0, wasStoppedByShields: true);

                // For SHIELDS, taken is what the shield soaked. Example: 50 against a 30 shield
                // gives 20 left, so taken is 30 and excess is 20.
                if (ctx.DamageType == DamageType.SHIELDS) // Note conditional flow
                    return new DamageResult(damageTaken: ctx.Damage - remainingKineticEnergyAfterArmor,
                        excessDamage: remainingKineticEnergyAfterArmor);
            }

            // Hit armor.
            foreach (var fxAdapter in damageFXAdapters)
                fxAdapter.Hit(fxAdapter.transform.InverseTransformPoint(ctx.ContactPoint), ctx.Damage);
            // The effect adapters above receive the full ctx.Damage, not what is left after
            // shields. The armour facing is chosen with the armour dictionary's own model.
            if (hasArmor())
            {
                remainingKineticEnergyAfterArmor = hitArmor(
                    ContactPointDirectionToIndex(
                        contactPointDirection,
                        DamageHelper.GetShieldOrArmorDamageModel(armor)),
                    remainingKineticEnergyAfterArmor);
            }

            // Armour absorbed everything that was left, so the whole hit counts as taken.
            if (remainingKineticEnergyAfterArmor <= 0)
                return new DamageResult(ctx.Damage, excessDamage: 0);

            // Note: _this_ target need not necessarily be the topmost object.
            // Note: DealDamage on topmost object will call DealDamage on this one in turn.
            // This is necessary for it to be registered as an attacker as well.
            if (ctx.HitObject != gameObject)
            {
                // The hit landed on a child object with its own Damage. What is left goes to it as
                // a copy flagged AlreadyPassedThroughParentDamage so it does not relay back up,
                // and its excess continues here into materials and hull. The child is skipped if
                // it is this object or already destroyed.
                Damage hitObjectDamage = ctx.HitObject.GetComponentInParent<Damage>();
                if (hitObjectDamage != this && !hitObjectDamage.isDestroyed)
                {
                    // The copy carries the remaining energy, not the original damage.
                    var copy = new DamageContext(remainingKineticEnergyAfterArmor, ctx.MaterialV, ctx.ContactPoint,
                        ctx.BulletDirection, ctx.HitObject, ctx.Attacker, ctx.DamageType, ctx.ShieldPenetrationPoint,
                        ctx.IsFighterWeapon) {AlreadyPassedThroughParentDamage = true};
                    remainingKineticEnergyAfterArmor = ctx.HitObject.GetComponentInParent<Damage>().DealDamage(copy).excessDamage;
                }
            }

            if (remainingKineticEnergyAfterArmor <= 0)
                return new DamageResult(ctx.Damage, excessDamage: 0);

            // With materials, the zone comes from MaterialV. getMaterialDef may still return null,
            // which is handled like having no materials.
            if (materials.Length > 0)
            {
                MaterialDef hitMaterial =
                    getMaterialDef(ctx.MaterialV);
                remainingKineticEnergyAfterArmor = hitInternal(hitMaterial, remainingKineticEnergyAfterArmor, ctx.Attacker);
            }
            else
            {
                remainingKineticEnergyAfterArmor = hitInternal(null, remainingKineticEnergyAfterArmor, ctx.Attacker);
            }

            // Taken is the original damage minus what came out of the hull.
            return new DamageResult(
                ctx.Damage - remainingKineticEnergyAfterArmor,
                remainingKineticEnergyAfterArmor);
        }


        /// <summary>
        /// Maps a local direction to a facing. TWO_SIDES uses the sign of z, and z = 0 counts as
        /// FRONT. FOUR_SIDES picks LEFT or RIGHT when |x| &gt; |z|, for example (0.8, 0, 0.3) gives
        /// RIGHT. SIX_SIDES compares |y| with sqrt(|x| + |z|): (0, 0.9, 0.1) gives TOP since 0.9
        /// &gt; 0.316, while (0.5, 0.6, 0.5) gives 0.6 against 1 and falls through to FOUR_SIDES.
        /// </summary>
        public static ShieldOrArmorIndex ContactPointDirectionToIndex(Vector3 contactPointDirection, ShieldOrArmorDamageModel damageModel)
        {
            switch (damageModel)
            {
                case ShieldOrArmorDamageModel.TWO_SIDES:
                    return contactPointDirection.z < 0
                        ? ShieldOrArmorIndex.BACK
                        : ShieldOrArmorIndex.FRONT;
                
                case ShieldOrArmorDamageModel.FOUR_SIDES:
                    if (Mathf.Abs(contactPointDirection.x) > Mathf.Abs(contactPointDirection.z))
                        return contactPointDirection.x < 0 ? ShieldOrArmorIndex.LEFT : ShieldOrArmorIndex.RIGHT;
                    else
                        return ContactPointDirectionToIndex(contactPointDirection, ShieldOrArmorDamageModel.TWO_SIDES);

                case ShieldOrArmorDamageModel.SIX_SIDES:
                    if (Mathf.Abs(contactPointDirection.y) >
                        Math.Sqrt(Mathf.Abs(contactPointDirection.x) + Mathf.Abs(contactPointDirection.z)))
                        return contactPointDirection.y > 0 ? ShieldOrArmorIndex.TOP : ShieldOrArmorIndex.BOTTOM;
                    else
                        return ContactPointDirectionToIndex(contactPointDirection, ShieldOrArmorDamageModel.FOUR_SIDES);
            
                default:
                    // Any other model, ABSENT included, throws here.
                    throw new NotImplementedException("damage model " + damageModel.ToString());
            }
        }

        /// <summary>
        /// Chooses which dictionary's facing model to report; any other enum value throws.
        /// </summary>
        private ShieldOrArmorDamageModel GetShieldOrArmorDamageModel(ShieldOrArmor shieldOrArmor)
        {
            switch (shieldOrArmor)
            {
                case ShieldOrArmor.SHIELD:
                    return DamageHelper.GetShieldOrArmorDamageModel(shield);
                
                case ShieldOrArmor.ARMOR:
                    return DamageHelper.GetShieldOrArmorDamageModel(armor);
                
                default:
                    throw new InvalidEnumArgumentException();
            }
        }

        /// <summary>
        /// Reports whether a facing exists under the current model of shields or armour, for
        /// example LEFT under TWO_SIDES gives false.
        /// </summary>
        public bool damageModelUsesComponent(ShieldOrArmor shieldOrArmor, ShieldOrArmorIndex index)
        {
            switch (GetShieldOrArmorDamageModel(shieldOrArmor))
            {
                case ShieldOrArmorDamageModel.TWO_SIDES:
                    return new[] {ShieldOrArmorIndex.FRONT, ShieldOrArmorIndex.BACK}.Contains(index);

                case ShieldOrArmorDamageModel.FOUR_SIDES:
                    return new[]
                    {
                        ShieldOrArmorIndex.FRONT, ShieldOrArmorIndex.BACK,
                        ShieldOrArmorIndex.LEFT, ShieldOrArmorIndex.RIGHT
                    }.Contains(index);
            
                case ShieldOrArmorDamageModel.SIX_SIDES:
                    return new[]
                    {
                        ShieldOrArmorIndex.FRONT, ShieldOrArmorIndex.BACK,
                        ShieldOrArmorIndex.LEFT, ShieldOrArmorIndex.RIGHT, 
                        ShieldOrArmorIndex.TOP, ShieldOrArmorIndex.BOTTOM
                    }.Contains(index);

                case ShieldOrArmorDamageModel.ABSENT:
                    return false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Example: shield 30 hit for 50 returns 20, and the shield is set to 0 with no effect. A
        /// hit of 10 returns 0, leaves 20 and plays the effect. Every hit, even one that breaks the
        /// shield, restarts that facing's cooldown.
        /// </summary>
        private float hitShield(Vector3 shieldPenetrationPoint, ShieldOrArmorIndex shieldIndex, float damage)
        {
            float remainingDamage = damage - shield[shieldIndex];
            shield[shieldIndex] -= damage;
            if (shield[shieldIndex] <= 0f)
                shield[shieldIndex] = 0f;
            else 
                triggerShieldEffect(shieldPenetrationPoint, damage);
            
            shieldCooldowns.Where(s => s.Index == shieldIndex).ForEach(e => e.CooldownLeft = shieldCooldown);
            
            return Math.Max(remainingDamage, 0);
        }

        private void triggerShieldEffect(Vector3 shieldPenetrationPoint, float damage)
        {
            if (fxvShield == null) return;

            // Scales the effect with damage and keeps it within 0.01 to 20, so a hit of 2 gives 8
            // and a hit of 10 gives 20.
            float effectStrength = Mathf.Clamp(damage * 4f, 0.01f, 20f);
            fxvShield.OnHit(shieldPenetrationPoint, effectStrength);
        }

        /// <summary>
        /// Example with threshold 0.5 and armour 40 of 160 (0.25), hit for 100. The stop strength
        /// is 0.5, so 50 goes at the armour and 50 passes. The armour holds only 40, so the extra
        /// 10 passes as well, the armour drops to 0 and 60 is returned. Full armour of 200 hit for
        /// 100 keeps 100 and returns 0.
        /// </summary>
        private float hitArmor(ShieldOrArmorIndex armorIndex, float damage)
        {
            float currentArmorStrength = armorValue01(armorIndex);
            float armorStopStrength = armorPenetrationTreshold01 <= 0.0
                ? 1.0f
                : (currentArmorStrength > armorPenetrationTreshold01
                    ? 1.0f
                    : (currentArmorStrength / armorPenetrationTreshold01));
            float damageToArmor = damage * armorStopStrength;

            float remainingDamage = (damage - damageToArmor);

            float modifiedDamageToArmor = damageToArmor;
            float remainingToArmor = modifiedDamageToArmor - armor[armorIndex];
            if (remainingToArmor > 0)
            {
                modifiedDamageToArmor -= remainingToArmor;
                remainingDamage += remainingToArmor;
            }

            // Armour goes to zero when the hit was more than it held, otherwise it drops by the
            // amount stopped.
            armor[armorIndex] = remainingToArmor > 0 ? 0f : (armor[armorIndex] - modifiedDamageToArmor);

            return remainingDamage;
        }

        /// <summary>
        /// A material zone soaks first unless it is the armour zone, then the hull. Example: zone
        /// 30 hit for 50 drops to 0 and passes 20, and a 100 hp hull then falls to 80 and 0 is
        /// returned. A hit of 20 on that zone leaves it at 10 and returns 0.
        /// </summary>
        private float hitInternal([CanBeNull] MaterialDef hitMaterial, float damage, RadarTarget attacker)
        {
            float damageLeft = damage;

            if (hitMaterial != null && hitMaterial.subsysKey != ARMOR_KEY)
            {
                damageLeft = damage - hitMaterial.hp;
                hitMaterial.hp = Math.Max(hitMaterial.hp - damage, 0);
            }

            if (damageLeft <= 0)
                return 0;

            float remainingDamage = damageLeft - hp;
            hp -= damageLeft;

            if (hp <= 0)
            {
                // The kill is recorded before Explode, and only when both the attacker and this
                // target's radar identity are known and differ: a self-destruct is no kill.
                var battleEventRecorder = FindObjectOfType<BattleEventRecorder>();
                if (battleEventRecorder != null && attacker != null && myRadarTarget != null && attacker != myRadarTarget)
                    battleEventRecorder.RecordEvent(attacker, myRadarTarget, transform.position);

                // hp is clamped to zero before exploding. The return value is whatever went beyond
                // the hull.
                hp = 0;
                Explode();
            }

            return Math.Max(0, remainingDamage);
        }

        /// <summary>
        /// A null or empty dictionary counts as no armour, and hasShield below follows the same
        /// rule.
        /// </summary>
        public bool hasArmor()
        {
            return armor != null && armor.Count > 0;
        }

        public bool hasShield()
        {
            return shield != null && shield.Count > 0;
        }

        /// <summary>
        /// The isDestroyed guard makes repeated calls do nothing. Each explosion instance is
        /// removed after 1.5 s. With exploders set, one explosion spawns at each of them; otherwise
        /// one spawns at this object, if a prefab is set.
        /// </summary>
        private void Explode()
        {
            if (isDestroyed) return;
            
            if (exploders == null || exploders.Length == 0)
            {
                if (explosionPrefab != null)
                    Destroy(Instantiate(explosionPrefab, transform.position, Quaternion.identity).gameObject, 1.5f);
            }
            else
            {
                foreach (Transform exploder in exploders)
                    Destroy(Instantiate(explosionPrefab, exploder.position, Quaternion.identity).gameObject, 1.5f);
            }

            WreckOrRestoreAllMaterials(true);

            damageFXAdapters.ForEach(a =>
            {
                a.FlareUp();
                a.HideDirt();
            });
            
            // Set before the radar target and child objects are handled, so any later call returns
            // at the guard.
            isDestroyed = true;

            var myRadarTarget = GetComponent<RadarTarget>();
            if (myRadarTarget != null)
            {
                myRadarTarget.IsDestroyed = true;
                EntityManagers.Instance.OnRadarTargetDestroyed(myRadarTarget);
            }

            ChangeComponentStatesOnDestruction(true);
            // GetComponentsInChildren includes this object, hence d != this. Each child explodes
            // in turn, and its own Explode carries on down its subtree.
            GetComponentsInChildren<Damage>().Where(d => !d.isDestroyed && d != this).ForEach(d => d.Explode());
            GetComponentsInChildren<Guns>().ForEach(g =>
            {
                g.CeaseFire(true);
                g.StopLaunchingMissile();
            });
        }

        /// <summary>
        /// The parameter hides the field of the same name. The shield's own renderer is never
        /// wrecked or restored.
        /// </summary>
        private void WreckOrRestoreAllMaterials(bool isDestroyed)
        {
            MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer aRenderer in renderers)
            {
                if (fxvShield == null || aRenderer.gameObject != fxvShield.gameObject)
                {
                    if (isDestroyed)
                    {
                        if (!originalMaterials.ContainsKey(aRenderer))
                            originalMaterials.Add(aRenderer, aRenderer.material);

                        aRenderer.material = GuiConfiguration.instance.WreckMaterial;
                    }
                    else if (originalMaterials.ContainsKey(aRenderer))
                    {
                        aRenderer.material = originalMaterials[aRenderer];
                    }
                }
            }
        }

        /// <summary>
        /// With true, turns off steering, AI, power system and sensor, disables guns, deactivates
        /// engine effect and nav camera objects, and hides the shield object. False turns them back
        /// on.
        /// </summary>
        private void ChangeComponentStatesOnDestruction(bool isDestroyed)
        {
            transform.FindComponent<Steering>().IfPresent(s => s.enabled = !isDestroyed);
            transform.FindComponent<BehaviorDrivenAI>().IfPresent(s => s.enabled = !isDestroyed);
            transform.FindComponent<PowerSystem>().IfPresent(s => s.enabled = !isDestroyed);
            transform.FindComponent<Sensor>().IfPresent(s => s.enabled = !isDestroyed);
            
            transform.GetComponentsInChildren<EngineEffects>().Select(e => e.gameObject).ForEach(s => s.SetActive(!isDestroyed));
            transform.GetComponentsInChildren<Guns>().ForEach(g => g.enabled = !isDestroyed);
            transform.GetComponentsInChildren<NavCamera>().ForEach(c => c.gameObject.SetActive(!isDestroyed));

            if (fxvShield != null)
            {
                fxvShield.gameObject.SetActive(!isDestroyed);
            }
        }

        /// <summary>
        /// Scans from the last entry back and returns the first whose minv is strictly below
        /// materialv. Example with minv 0, 0.5 and 0.8: a value of 0.6 gives the second entry, and
        /// a value of 0 gives null.
        /// </summary>
        [CanBeNull]
        private MaterialDef getMaterialDef(float materialv)
        {
            for (int i = (materials.Length - 1); i >= 0; --i)
                if (materialv > materials[i].minv)
                    return materials[i];

            return null;
        }

        // PowerConsumer

        public float CurrentPowerRequirement(float totalPowerSystemCapacity)
        {
            // Sums the missing hit points of facings that are not cooling down. Above one cycle's
            // gain it asks for the full drain, otherwise a share of it. Example: gain 2 per cycle,
            // drain 0.5, missing 1 gives 0.25.
            float totalMissingHp = 0;
            if (shield == null || !shield.Any()) return 0;
            foreach (ShieldOrArmorIndex index in shield.Keys)
            {
                if (shieldCooldowns.Find(sc => sc.Index == index).CooldownLeft > 0) continue;
                totalMissingHp += (initialShield[index] - shield[index]);
            }

            return totalMissingHp > MaxShieldHpGainPerPowerCycle ? shieldPowerDrainAtMaxRechargeRate : shieldPowerDrainAtMaxRechargeRate * (totalMissingHp / MaxShieldHpGainPerPowerCycle);
        }

        /// <summary>
        /// Example: 1 power offered against a requirement of 0.25 leaves 0.25 for shields, worth
        /// 0.25 / 0.5 × 2 = 1 hp. With four facings each one first gets up to 0.25, capped at what
        /// it is missing. A second pass, in key order, gives any leftover to facings still short.
        /// The return value is the power that paid for the hit points actually added.
        /// </summary>
        public float ConsumePower(float powerAmount, float totalPowerSystemCapacity)
        {
            if (shield == null) return 0;
            
            float powerReq = CurrentPowerRequirement(totalPowerSystemCapacity);
            float excessPower = powerAmount > powerReq ? powerAmount - powerReq : 0;
            float powerAvailableForShields = powerAmount - excessPower;

            float relativeShieldRepairAmount =
                shieldPowerDrainAtMaxRechargeRate == 0
                    ? 0
                    : Mathf.Min(powerAvailableForShields, shieldPowerDrainAtMaxRechargeRate) /
                      shieldPowerDrainAtMaxRechargeRate
                      * MaxShieldHpGainPerPowerCycle;

            float addToEach = shield.Count > 0 ? relativeShieldRepairAmount / shield.Count : 0;

            float remainingHpToRepair = relativeShieldRepairAmount;
            // Records whether the last cycle recharged anything before the rates are zeroed, so
            // listeners also hear about the cycle in which recharge stops.
            bool repairHappened = currentShieldRechargeRate.Values.Any(v => v > 0);
            // Keys are copied before the loop because the loop writes to the dictionary.
            foreach (var initShieldIndex in currentShieldRechargeRate.Keys.ToArray())
                currentShieldRechargeRate[initShieldIndex] = 0;

            foreach (var shieldIndex in shield.Keys.ToList())
            {
                if (shieldCooldowns.Find(sc => sc.Index == shieldIndex).CooldownLeft > 0) continue;
                var missingHp = initialShield[shieldIndex] - shield[shieldIndex];
                var healthToAdd = addToEach > missingHp ? missingHp : addToEach;
                shield[shieldIndex] += healthToAdd;
                currentShieldRechargeRate[shieldIndex] += healthToAdd / POWER_SYSTEM_CYCLE;
                remainingHpToRepair -= healthToAdd;
            }

            if (remainingHpToRepair > 0)
            {
                foreach (var shieldIndex in shield.Keys.ToList())
                {
                    if (shieldCooldowns.Find(sc => sc.Index == shieldIndex).CooldownLeft > 0) continue;
                    var missingHp = initialShield[shieldIndex] - shield[shieldIndex];
                    var healthToAdd = missingHp < remainingHpToRepair ? missingHp : remainingHpToRepair;
                    shield[shieldIndex] += healthToAdd;
                    currentShieldRechargeRate[shieldIndex] += healthToAdd / POWER_SYSTEM_CYCLE;
                    remainingHpToRepair -= healthToAdd;
                    if (remainingHpToRepair <= 0) break;
                }
            }

            var powerWastedOnShields = powerAmount == 0 ? 0 : ((relativeShieldRepairAmount - remainingHpToRepair) / MaxShieldHpGainPerPowerCycle) * shieldPowerDrainAtMaxRechargeRate;
            // A null result tells listeners that shields changed without a hit.
            if (powerWastedOnShields > 0 || repairHappened) NotifyDamageListeners(null);
            // When the power used differs from powerReq by an amount isNearZero accepts, powerReq
            // itself is returned.
            return global::UnityExtensions.FloatExtensions.isNearZero(powerWastedOnShields - powerReq) ? powerReq : powerWastedOnShields;
        }

        /// <summary>
        /// Summed current shield over summed maximum, for example 50/100 and 10/40 give 60/140 ≈
        /// 0.43.
        /// </summary>
        public float SimplifiedShieldLevel()
        {
            return CalcSimplifiedShieldOrArmorLevel(shield, initialShield);
        }

        /// <summary>
        /// The weakest facing's fraction, so the same 50/100 and 10/40 give 0.25.
        /// </summary>
        public float SimplifiedShieldLevelWorstCase()
        {
            return CalcSimplifiedShieldOrArmorLevelWorstCase(shield, initialShield);
        }

        /// <summary>
        /// Measured against the serialized starting armour.
        /// </summary>
        public float SimplifiedArmorLevel()
        {
            return CalcSimplifiedShieldOrArmorLevel(armor, initialArmor.dictionary);
        }

        /// <summary>
        /// Returns the ratio of summed current values to summed initial values. A missing or empty
        /// dictionary gives 0. Initial values that sum to zero divide by zero.
        /// </summary>
        private float CalcSimplifiedShieldOrArmorLevel(Dictionary<ShieldOrArmorIndex, float> shieldOrArmor, Dictionary<ShieldOrArmorIndex, float> initialShieldOrArmor)
        {
            if (shieldOrArmor == null || shieldOrArmor.Count == 0) return 0f;

            float initialSum = 0;
            float sum = 0;
            foreach (var key in shieldOrArmor.Keys)
            {
                initialSum += initialShieldOrArmor[key];
                sum += shieldOrArmor[key];
            }
            return sum / initialSum;
        }
        
        /// <summary>
        /// Returns the lowest per-facing fraction, starting from 1. A missing or empty dictionary gives 0.
        /// </summary>
        private float CalcSimplifiedShieldOrArmorLevelWorstCase(Dictionary<ShieldOrArmorIndex, float> shieldOrArmor, Dictionary<ShieldOrArmorIndex, float> initialShieldOrArmor)
        {
            if (shieldOrArmor == null || shieldOrArmor.Count == 0) return 0f;
            float worstCase = 1;
            foreach (var key in shieldOrArmor.Keys)
            {
                var remainingPercent = shieldOrArmor[key] / initialShieldOrArmor[key];
                if (remainingPercent < worstCase)
                    worstCase = remainingPercent;
            }
            return worstCase;
        }

        /// <summary>
        /// The highest priority among shield components, or 0 with none installed.
        /// </summary>
        public int GetPowerSystemPriority()
        {
            return shieldRechargePowerPriority;
        }

        /// <summary>
        /// Restores hull, materials, armour and shields to their starting values. Shield cooldowns
        /// are left as they are.
        /// </summary>
        public void RepairAll()
        {
            hp = initialHp;
            foreach (var mat in materials)
                mat.hp = mat.initialHp;
            
            armor = new Dictionary<ShieldOrArmorIndex, float>(initialArmor.dictionary);

            if (initialShield != null)
                shield = new Dictionary<ShieldOrArmorIndex, float>(initialShield);
            else
                shield = null;
            // Only a destroyed ship gets its components switched back on; a live one keeps their
            // states, so the AI of a ship the player flies stays off.
            if (isDestroyed)
                ChangeComponentStatesOnDestruction(false);
            // Cleared only after the component states are read, since they are switched on only
            // for a destroyed object.
            isDestroyed = false;
            WreckOrRestoreAllMaterials(false);
            transform.FindComponent<RadarTarget>().IfPresent(rt => rt.IsDestroyed = false);
            // Reactivates the object, which may have been switched off elsewhere.
            gameObject.SetActive(true);

            NotifyDamageListeners(new DamageResult(0, 0, true, true));
        }

        /// <summary>
        /// Hull plus armour and shield on the facing the direction maps to, each facing chosen by
        /// its own model. Example: hp 100, front armour 40 and front shield 30 give 170. Materials
        /// are not counted.
        /// </summary>
        public float HpLeftInDirection(Vector3 contactPointLocalDirection)
        {
            float hpLeft = hp;
            if (hasArmor())
            {
                var damageModel = DamageHelper.GetShieldOrArmorDamageModel(armor);
                var directionIndex = ContactPointDirectionToIndex(contactPointLocalDirection, damageModel);
                hpLeft += armor[directionIndex];
            }

            hpLeft += ShieldLeftInDirection(contactPointLocalDirection);
            return hpLeft;
        }
        
        public float ShieldLeftInDirection(Vector3 contactPointLocalDirection)
        {
            if (!hasShield()) return 0f;
            var damageModel = DamageHelper.GetShieldOrArmorDamageModel(shield);
            var directionIndex = ContactPointDirectionToIndex(contactPointLocalDirection, damageModel);
            return shield[directionIndex];
        }
        
        /// <summary>
        /// Despite the local name, this sums lost armour, for example 160→40 and 100→100 give 120.
        /// </summary>
        public float ArmorHitPointsLostInTotal()
        {
            float hitPointsLeft = 0;
            foreach (var key in initialArmor.dictionary.Keys)
            {
                hitPointsLeft += initialArmor.dictionary[key] - armor[key];
            }

            return hitPointsLeft;
        }

        /// <summary>
        /// Sum of hit points each material zone has lost since Start.
        /// </summary>
        public float InternalHitPointsLostInTotal()
        {
            return materials.Any() ? materials.SumOrZero(m => m.initialHp - m.hp) : 0f;
        }

        /// <summary>
        /// Counts hull, armour and material losses, not shields. Child objects count when destroyed
        /// or damaged, and each child's IsDamaged checks its own children in turn.
        /// </summary>
        public bool IsDamaged()
        {
            bool ownDamage = hp < initialHp
                             || ArmorHitPointsLostInTotal() > 0
                             || InternalHitPointsLostInTotal() > 0;
            bool subDamage = GetComponentsInChildren<Damage>().Where(d => d != this).Any(d => d.IsDestroyed || d.IsDamaged());
            return ownDamage || subDamage;
        }

        /// <summary>
        /// With no shield components, every shield value is cleared and shield becomes null, so
        /// hasShield is false. Otherwise the cooldown and priority take the maximum, rate and drain
        /// are summed, and each facing's maximum is summed over components. For example, two
        /// components with FRONT 50 and one with BACK 30 give FRONT 100 and BACK 30. Shields refill
        /// on any change.
        /// </summary>
        private void RecalculateShieldValuesFromComponents()
        {
            if (!shieldComponents.Any())
            {
                shieldCooldown = 0;
                maxShieldRechargeRate = 0;
                shieldPowerDrainAtMaxRechargeRate = 0;
                shieldRechargePowerPriority = 0;
                initialShield = null;
                shield = null;
                shieldCooldowns = new ShieldCooldown[0];
                currentShieldRechargeRate.Clear();
                return;
            }
            
            shieldCooldown = shieldComponents.MaxOrZero(s => s.ShieldCooldown);
            maxShieldRechargeRate = shieldComponents.SumOrZero(s => s.MaxShieldRechargeRate);
            // The components state their drain per second; the power loop deals in 1/30 s cycles.
            shieldPowerDrainAtMaxRechargeRate = shieldComponents.SumOrZero(s => s.PowerDrainAtMaxRechargeRate) * POWER_SYSTEM_CYCLE;
            shieldRechargePowerPriority = shieldComponents.MaxOrZero(s => s.ShieldRechargePowerPriority);
            initialShield = shieldComponents.SelectMany(c => c.MaxHitPoints.dictionary)
                .GroupBy(pair => pair.Key, pair => pair.Value)
                .ToDictionary(group => group.Key, group => group.Sum());
            shield = new Dictionary<ShieldOrArmorIndex, float>(initialShield);
            // The rates start as a copy of the maximum values until the next ConsumePower
            // overwrites them.
            currentShieldRechargeRate = new Dictionary<ShieldOrArmorIndex, float>(initialShield);
            ResetShieldCooldowns();
        }

        /// <summary>
        /// Adds one facing at the given value and refills shields from it. Adding a facing that
        /// already exists throws, and cooldowns are not rebuilt.
        /// </summary>
        [VisibleForTesting]
        public void SetShieldValueForTesting(ShieldOrArmorIndex index, float value)
        {
            if (initialShield == null)
                initialShield = new Dictionary<ShieldOrArmorIndex, float>();
            
            initialShield.Add(index, value);
            shield = new Dictionary<ShieldOrArmorIndex, float>(initialShield);
        }

        /// <summary>
        /// The shield's mesh collider, or null when no shield adapter is set.
        /// </summary>
        public Collider ShieldCollider => fxvShield != null ? fxvShield.GetComponent<MeshCollider>() : null;

        /// <summary>
        /// Rebuilds the list from scratch: every non-armour material zone, then one entry per
        /// turret component on the grid, keyed by its hardpoint's GUI name.
        /// </summary>
        private void UpdateSubsystems()
        {
            subsystems.Clear();
            materials.Where(md => md.subsysKey != ARMOR_KEY)
                .ForEach(md => subsystems.Add(md.subsysKey, new Subsystem(md.subsysKey, this, md, null)));
            var childFightingVehicles = InstantOptional<EquipmentGrids>.FromNullable(GetComponent<EquipmentGrids>())
                .SelectMany(g => g.Components.Where(c => c is BaseTurretComponent).Cast<BaseTurretComponent>());
            foreach (var childFightingVehicle in childFightingVehicles)
            {
                var key = childFightingVehicle.Hardpoint.GUIName;
                subsystems.Add(key, new Subsystem(key, this, null, childFightingVehicle));
            }
        }

        public Subsystem GetSubsystem(string key) => subsystems[key];

        public Subsystem FirstSubsystem => subsystems.First;
        public Subsystem LastSubsystem => subsystems.Last;

        public List<Subsystem> Subsystems => subsystems.ToList();

        public int SubsystemCount => subsystems.Count;

        public Subsystem NextSubsystem(string key) => subsystems.Next(key);
        public Subsystem PrevSubsystem(string key) => subsystems.Prev(key);

        /// <summary>
        /// One selectable part, either a material zone or a turret. Two subsystems are equal when
        /// their keys match, and the hash uses the key only.
        /// </summary>
        public class Subsystem
        {
            private readonly string key;
            private readonly Damage owner;

            public Subsystem(string key, Damage owner, [CanBeNull] MaterialDef materialDef, [CanBeNull] BaseTurretComponent turretComponent)
            {
                this.key = key;
                this.owner = owner;
                MaterialDef = materialDef;
                TurretComponent = turretComponent;
            }

            public string Key => key;

            [CanBeNull] public MaterialDef MaterialDef { get; set; }
            [CanBeNull] public BaseTurretComponent TurretComponent { get; set; }

            /// <summary>
            /// The material's key, or the turret's weapon name with " Turret" added.
            /// </summary>
            public string GuiName => MaterialDef == null ? TurretComponent.InstalledWeaponNameForGUI + " Turret" : MaterialDef.subsysKey;

            /// <summary>
            /// The turret's connected object for turrets, otherwise the owning object.
            /// </summary>
            public Transform Transform => TurretComponent != null
                ? TurretComponent.connectedObject().transform
                : owner.transform;

            /// <summary>
            /// True when the turret's own Damage is destroyed or the material zone has no hit
            /// points left.
            /// </summary>
            public bool IsDestroyed
            {
                get
                {
                    if (TurretComponent != null && TurretComponent.connectedObject().GetComponent<Damage>().isDestroyed) return true;
                    if (MaterialDef != null && MaterialDef.hp <= 0) return true;
                    return false;
                }
            }

            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Key == ((Subsystem) obj).Key;
            }

            public override int GetHashCode()
            {
                return Key.GetHashCode();
            }
        }
        
    }
}
