/*
 * Behaviour-driven AI for a ship. Awake caches the Steering, Targeting, Damage and other
 * components the behaviours work through, and AvailableBehaviors offers a fixed list of base
 * behaviour types that StarshipAI and TurretAI replace. Tuning values such as hostile races,
 * aggressiveness, pilot skill and wing leader are serialized and can be changed at runtime.
 * Courage01 is recomputed from Damage on every read, and ResetAgent returns the controls and guns
 * to a neutral state.
 */
using System;
using System.Collections.Generic;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.AI.Behaviors;
using LORVEVEX.AI.Behaviors.Common;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Weapons;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using JetBrains.Annotations;
using UnityEngine;

namespace LORVEVEX.AI {
  [RequireComponent(typeof(Steering))]
  [RequireComponent(typeof(Targeting))]
  public class ShipAI : BehaviorDrivenAI {
    [SerializeField] protected List<Race> hostileRaces = new List<Race>();
    [SerializeField] protected float cheatOrientationDistance = 0.1f;
    [SerializeField] private bool canTakeOrdersFromMapScreen = true;
    [SerializeField] private bool avoidsSpecialConditions;
    [SerializeField] private bool ignoreWeakPoints;
    [SerializeField, CanBeNull] private RadarTarget wingLeader;
    [SerializeField] private float aggressiveness01;
    [SerializeField] private float pilotSkill01;

    private static readonly Type[] BASE_BEHAVIORS = {
      typeof(IdleBehavior),
      typeof(AttackRunBehavior),
      typeof(AttackWingLeadersAttackerBehavior),
      typeof(AvoidObstacleBehavior),
      typeof(EvadeBehavior),
      typeof(KeepDistanceBehavior),
      typeof(WithdrawBehavior),
      typeof(FollowEscortedShipBehavior),
      typeof(MoveBehavior),
      typeof(EnterOrbitBehavior),
    };

    private Type[] additionalBehaviorTypes;
    private Steering steering;
    private Targeting targeting;
    private Damage damage;
    private Rigidbody rigidbody;
    private Sensor sensor;
    private PIDController pidController;
    private Targeting parentTargeting;

    public bool CanTakeOrdersFromMapScreen {
      get { return canTakeOrdersFromMapScreen; }
      set { canTakeOrdersFromMapScreen = value; }
    }
    public bool IgnoreWeakPoints => ignoreWeakPoints;
    public Steering Steering => steering;
    public NavCamera NavCamera => steering.NavCamera;

    public Rigidbody Rigidbody => rigidbody;

    public Targeting Targeting => targeting;
    
    public Targeting ParentTargeting => parentTargeting;

    public Damage Damage => damage;

    public Sensor Sensor => sensor;
    public Guns Guns => steering.MyGuns.OrDefault;
    public InstantOptional<Guns> GunsOptional => steering.MyGuns;
    
    public float Courage01 => CalcCourage();
    
    public float Aggressiveness01{
      get { return aggressiveness01; }
      set { aggressiveness01 = value; }
    }
    [CanBeNull]
    public RadarTarget WingLeader{
      get { return wingLeader; }
      set { wingLeader = value; }
    }
    public float CheatOrientationDistance => cheatOrientationDistance;
    public List<Race> HostileRaces => hostileRaces;
    public bool AvoidsSpecialConditions => avoidsSpecialConditions;
    public PIDController PidController => pidController;
    public float PilotSkill01{
      get { return pilotSkill01; }
      set { pilotSkill01 = value; }
    }

    private void Awake() {
      steering = GetComponent<Steering>();
      targeting = GetComponent<Targeting>();
      sensor = GetComponent<Sensor>();
      damage = GetComponent<Damage>();
      rigidbody = GetComponent<Rigidbody>();
      pidController = GetComponent<PIDController>();
      parentTargeting = transform.GetYoungestComponentInParents<Targeting>();
      // When the ship itself has no Sensor, one found in its parents is used instead.
      if (sensor == null) {
        sensor = transform.GetEldestComponentInParents<Sensor>();
      }
    }

    protected override IEnumerable<Type> AvailableBehaviors() {
      return BASE_BEHAVIORS;
    }

    /// <summary>
    /// Clears steering input and stops missile launching. Fire is also ceased, except on a turret
    /// in manual-trigger mode, where the trigger is left to the player.
    /// </summary>
    protected override void ResetAgent() {
      steering.resetAllInput();
      GunsOptional.IfPresent(g => {
        g.StopLaunchingMissile();
        var turretAi = this as TurretAI;
        if (turretAi == null || !turretAi.IsManualTrigger)
          g.CeaseFire();
      });
    }

    /// <summary>
    /// The default filter accepts every known object; subclasses can override it to narrow the
    /// choice of targets.
    /// </summary>
    public virtual Func<KnownObject, bool> TargetFilter() {
      return ko => true;
    }

    /// <summary>
    /// Courage falls with health first, then armour, then shield. Health at 40% gives 0. Full
    /// health with armour at 0.6 gives 0.2 + 0.3 = 0.5. Intact armour with shield at 0.4 gives 0.7,
    /// and everything intact gives 1.
    /// </summary>
    private float CalcCourage() {
      if (Damage.hp / Damage.initialHp < 0.5f) {
        return 0f;
      }

      if (Damage.hasArmor()) {
        var armor = Damage.SimplifiedArmorLevel();
        if (armor < 1f) {
          return 0.2f + armor / 2;
        }
      }

      if (Damage.hasShield()) {
        var shield = Damage.SimplifiedShieldLevel();
        if (shield < 1f) {
          return 0.5f + shield / 2;
        }
      }

      return 1f;
    }

    public void Fire() {
      steering.MyGuns.IfPresent(g => g.Fire());
    }

    public void CeaseFire() {
      steering.MyGuns.IfPresent(g => g.CeaseFire());
    }

    /// <summary>
    /// Replaces the current list rather than adding to it.
    /// </summary>
    public void SetHostileRaces(params Race[] races) {
      hostileRaces.Clear();
      hostileRaces.AddRange(races);
    }
  }
}
