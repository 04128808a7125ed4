/*
 * An order to escort a radar target, drawn in blue at that target's position.
 */
using LORVEVEX.AI;
using LORVEVEX.Common;
using UnityEngine;

namespace LORVEVEX.AI.Orders {
  public class EscortOrder : Order {
    private readonly RadarTarget escortTarget;

    public RadarTarget EscortTarget => escortTarget;

    public EscortOrder(RadarTarget escortTarget) {
      this.escortTarget = escortTarget;
    }

    public string DebugName => $"Escort {escortTarget.DebugName}";
    public void OnBegin() {
    }
    public bool IsComplete() {
      // Completes once the target is gone: a destroyed Unity object compares equal to null, and a
      // deactivated one fails activeInHierarchy.
      return escortTarget == null || !escortTarget.gameObject.activeInHierarchy;
    }
    public void OnComplete() {
    }

    public Vector3 OrderPosition() {
      return escortTarget.transform.position;
    }

    public Color OrderColor() {
      return Color.blue;
    }
  }
}
