/*
 * Runs a guided missile's behaviour-driven AI around one lock-strength value. Awake caches the
 * MissileProjectile whose data the other members read. Start adds the launch bonus and subscribes
 * to target-destroyed and decoy events, and OnDestroy releases both. While a target exists, Update
 * moves the lock up or down by the target's angle off the missile's nose. The public Roll
 * properties turn the current lock into random yes/no answers through per-missile curves.
 */
using System;
using System.Collections.Generic;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.AI.Behaviors;
using LORVEVEX.AI.Behaviors.Missile;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using UniRx;
using UnityEngine;

namespace LORVEVEX.AI {
  [RequireComponent(typeof(MissileProjectile))]
  public class MissileAI : BehaviorDrivenAI {
    [SerializeField] private float lockStrengthForInspector;
    
    private readonly CompositeDisposable disposables = new CompositeDisposable();
    private static readonly Type[] BASE_BEHAVIORS = {
      typeof(IdleBehavior),
      typeof(MissileTrackBehavior),
      typeof(MissileSwerveBehavior),
      typeof(MissileChangeTargetBehavior),
      typeof(MissileSelfDestructBehavior)
    };
    private MissileProjectile missile;

    public float LockStrength { get; set; }
    public float LockOnMaxRange => missile.MissileData.lockOnMaxRange;
    public float LockOnFoV => missile.MissileData.lockOnFoV;
    public MissileProjectile Missile => missile;
    /// <summary>
    /// Each Roll draws a fresh random number on every read, so reading the same property twice can
    /// give different answers.
    /// </summary>
    public bool RollToLoseTracking => RollAgainstLockStrength(missile.MissileData.chanceToLoseTrackingCurve);
    public bool RollToRegainTracking => RollAgainstLockStrength(missile.MissileData.chanceToRegainTrackingCurve);
    public bool RollToSwerve => RollAgainstLockStrength(missile.MissileData.chanceToSwerveCurve);
    public bool RollToChangeTarget => RollAgainstLockStrength(missile.MissileData.chanceToChangeTargetCurve);
    public bool RollToSelfDestruct => RollAgainstLockStrength(missile.MissileData.chanceToSelfDestructCurve);

    private void Awake() {
      missile = GetComponent<MissileProjectile>();
    }

    protected override void Update() {
      base.Update();

      if (missile.Target != null) {
        LockStrength = UpdateMissileLockStrength(transform, missile.MissileData, LockStrength, missile.Target);
        lockStrengthForInspector = LockStrength;
      }
    }

    /// <summary>
    /// Uses no instance state: the caller passes in the previous lock and stores the returned
    /// value, which stays between 0 and maxLockOnStrength.
    /// </summary>
    public static float UpdateMissileLockStrength(Transform launcher, MissileData missileData, float lockStrength, RadarTarget target) {
      var angleToTarget = Vector3.Angle(
        launcher.forward,
        launcher.Towards(target)
      );
      // The angle, 0 to 180 degrees, is scaled to 0..1 for the curve, so a target 90° off the nose
      // reads the curve at 0.5. Multiplying by deltaTime makes the curve value a change per
      // second.
      lockStrength += missileData.lockStrengthChangeAtTargetAoA.Evaluate(angleToTarget / 180) * Time.deltaTime;
      lockStrength = Mathf.Clamp(lockStrength, 0, missileData.maxLockOnStrength);

      return lockStrength;
    }

    protected override void Start() {
      base.Start();
      // The bonus is not clamped here; Update clamps the lock to maxLockOnStrength on the first
      // frame that has a target.
      LockStrength += missile.MissileData.lockOnStrengthBonusAtLaunch;
      EntityManagers.Instance.RaiseRadarTargetDestroyedEvent += OnRadarTargetDestroyed;

      disposables.Add(EntityManagers.Instance.DecoyLaunchSubject.Subscribe((launcher => {
        var decoyGameObject = launcher.gameObject;
        // Only a decoy launched by the missile's own current target weakens the lock.
        if (missile.Target != null && decoyGameObject == missile.Target.gameObject) {
          LockStrength -= launcher.DecoyPower;
        }
      })));
    }
    private void OnRadarTargetDestroyed(object sender, RadarTarget destroyedTarget) {
      if (destroyedTarget == Missile.Target) {
        LockStrength = 0;
      }
    }

    private void OnDestroy() {
      disposables.Dispose();
        if (EntityManagers.Instance) {
        EntityManagers.Instance.RaiseRadarTargetDestroyedEvent -= OnRadarTargetDestroyed;
      }
    }

    protected override IEnumerable<Type> AvailableBehaviors() {
      return BASE_BEHAVIORS;
    }

    private bool RollAgainstLockStrength(AnimationCurve curve) {
      // Turns the curve value at lock/max into a percent and compares it with an integer from 1 to
      // 99, since the upper bound is exclusive. A curve value of 0.3 gives 30, which succeeds for
      // draws 1 to 29.
      return UnityEngine.Random.Range(1, 100) < Mathf.RoundToInt(curve.Evaluate(LockStrength / Missile.MissileData.maxLockOnStrength) * 100);
    }
  }
}
