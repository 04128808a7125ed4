/*
 * A ShipAI for starships. It swaps the base behaviour list for a smaller one led by a defensive
 * attack behaviour, and it keeps an attack profile vector that is serialized and can be changed at
 * runtime.
 */
using System;
using System.Collections.Generic;
using LORVEVEX.AI.Behaviors;
using LORVEVEX.AI.Behaviors.Common;
using LORVEVEX.AI.Behaviors.Starship;
using UnityEngine;

namespace LORVEVEX.AI {
  public class StarshipAI : ShipAI {
    private static readonly Type[] STARSHIP_BEHAVIORS = {
      typeof(StarshipDefensiveAttackBehavior),
      typeof(FollowEscortedShipBehavior),
      typeof(MoveBehavior),
      typeof(IdleBehavior),
      typeof(EnterOrbitBehavior),
    };

    [SerializeField] private Vector3 attackProfile = Vector3.zero;

    public Vector3 AttackProfile {
      get { return attackProfile; }
      set { attackProfile = value; }
    }

    protected override IEnumerable<Type> AvailableBehaviors() {
      return STARSHIP_BEHAVIORS;
    }
  }
}
