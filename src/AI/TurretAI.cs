/*
 * Specialises ShipAI for turrets, offering only the turret attack and idle behaviours and working
 * out which TurretMode applies. The mode is the override when one is set; otherwise it is the mode
 * of the turret hardpoint this object occupies, which is found when the object is enabled.
 * Enabling and disabling also keep the turret's entry in the shared list of player-controlled
 * turrets in step with the serialized flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Attributes;
using LORVEVEX.AI.Behaviors;
using LORVEVEX.AI.Behaviors.Turret;
using LORVEVEX.ShipSystems;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.AI {
  public class TurretAI : ShipAI {
    [LorvevexDeprecated, SerializeField] private bool isUnderPlayerControl;
    [SerializeField] private Optional<TurretMode> turretModeOverride;
    private static readonly Type[] TURRET_BEHAVIORS = {
      typeof(TurretAttackBehavior),
      typeof(TurretIdleBehavior),
    };
    private BaseTurretComponent hardpoint;
    
    /// <summary>
    /// DefendShip is used until DoOnEnable has found the hardpoint, and also when the occupied
    /// component is not a BaseTurretComponent.
    /// </summary>
    public TurretMode EffectiveTurretMode =>  turretModeOverride.OrElse(hardpoint != null ? hardpoint.TurretMode : TurretMode.DefendShip);
    public Optional<TurretMode> TurretModeOverride {
      get => turretModeOverride;
      // A new mode starts with the trigger released, so a manual-trigger turret does not go on
      // firing from the mode before.
      set { turretModeOverride = value; GunsOptional.IfPresent(g => g.CeaseFire()); }
    }
    public bool IsManualTrigger => EffectiveTurretMode == TurretMode.ManualTrigger;
    public TurretMode TurretMode => EffectiveTurretMode;

    /// <summary>
    /// The aim point is shown only in a mode that follows the parent ship's target, while that
    /// target exists and the turret is not destroyed.
    /// </summary>
    public bool ShouldShowAimPointOnHUD =>
      (EffectiveTurretMode == TurretMode.ManualTrigger || EffectiveTurretMode == TurretMode.AttackMyTarget) &&
      Targeting.ParentTargeting.Target != null && !Damage.IsDestroyed;

    public bool ShouldTrackPlayersTarget =>
      EffectiveTurretMode == TurretMode.ManualTrigger || EffectiveTurretMode == TurretMode.AttackMyTarget;

    protected override IEnumerable<Type> AvailableBehaviors() {
      return TURRET_BEHAVIORS;
    }

    private void OnDisable() {
      if (EntityManagers.Instance == null) {
        return;
      }

      if (EntityManagers.Instance.turretsUnderPlayerControl.All().Contains(this)) {
        EntityManagers.Instance.turretsUnderPlayerControl.Unregister(this);
      }
    }

    private void OnEnable() {
      StartCoroutine(DoOnEnable());
    }

    /// <summary>
    /// HardpointOccupant may be added after this object is enabled, so the coroutine polls once per
    /// frame until it appears.
    /// </summary>
    private IEnumerator DoOnEnable() {
      var hardpointOccupant = GetComponent<HardpointOccupant>();
      while (hardpointOccupant == null) {
        yield return new WaitForEndOfFrame();
        hardpointOccupant = GetComponent<HardpointOccupant>();
      }

      hardpoint = hardpointOccupant.GridComponent as BaseTurretComponent;

      // The Contains check keeps repeated enables from registering the same turret twice.
      if (isUnderPlayerControl && !EntityManagers.Instance.turretsUnderPlayerControl.All().Contains(this)) {
        EntityManagers.Instance.turretsUnderPlayerControl.Register(this);
      }
    }
  }
}
