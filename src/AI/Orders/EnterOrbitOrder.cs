/*
 * An order to orbit the body the given radar target belongs to, found once through its
 * SphereOfInfluence component. It completes when the ship's steering reports that body as its
 * reference body and is in orbit.
 */
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.OuterSpace;
using UnityEngine;

namespace LORVEVEX.AI.Orders {
  public class EnterOrbitOrder : Order {
    public RadarTarget Target { get; }
    public SphereOfInfluence TargetSoi { get; }
    private readonly ShipAI ai;

    public EnterOrbitOrder(ShipAI ai, RadarTarget target) {
      Target = target;
      TargetSoi = target.GetComponent<SphereOfInfluence>();
      this.ai = ai;
    }

    public string DebugName => TargetSoi == null ? $"Enter orbit {Target.name}" : $"Enter orbit {TargetSoi.DebugName}";
    public void OnBegin() {
    }
    public bool IsComplete() {
      // A target without a SphereOfInfluence has nothing to orbit, so the order counts as complete
      // at once.
      return TargetSoi == null || (ai.Steering.getReferenceBody() == TargetSoi && ai.Steering.IsInOrbit);
    }
    public void OnComplete() {
    }

    public Vector3 OrderPosition() {
      return TargetSoi == null ? Target.transform.position : TargetSoi.transform.position;
    }

    public Color OrderColor() {
      return Color.green;
    }
  }
}
