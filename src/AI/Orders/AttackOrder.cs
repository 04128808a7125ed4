/*
 * An order to attack one radar target. It is finished once the target reports itself destroyed, it
 * is drawn in red at the target's current position, and it does nothing on begin or complete.
 */
using LORVEVEX.AI;
using LORVEVEX.Common;
using UnityEngine;

namespace LORVEVEX.AI.Orders {
  public class AttackOrder : Order {
    public RadarTarget Target { get; private set; }

    public AttackOrder(RadarTarget target) {
      Target = target;
    }

    public string DebugName => $"Attack {Target.DebugName}";
    public void OnBegin() {
    }
    public bool IsComplete() {
      return Target.IsDestroyed;
    }
    public void OnComplete() {
    }

    public Vector3 OrderPosition() {
      return Target.transform.position;
    }

    public Color OrderColor() {
      return Color.red;
    }
  }
}
