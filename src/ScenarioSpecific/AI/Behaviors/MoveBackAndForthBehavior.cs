/*
 * Provides a behaviour that flies a ship endlessly between two points: its spawn position and a
 * point 500 units away in a random direction. Each update it swaps the two points when the ship
 * gets within 8 units of the far one. It steers toward the current far point and thrusts only when
 * the ship faces it closely.
 */
using LORVEVEX.AI;
using LORVEVEX.AI.Behaviors;
using LORVEVEX.UnityExtensions;
using UnityEngine;

namespace LORVEVEX.ScenarioSpecific.AI.Behaviors
{
public class MoveBackAndForthBehavior : AIBehavior
{
    Vector3 pointA;
    Vector3 pointB;
    ShipAI ai;

    public static MoveBackAndForthBehavior TrySpawn(BehaviorDrivenAI ai)
    {
        var behavior = ai.gameObject.AddComponent<MoveBackAndForthBehavior>();
        behavior.ai = ai as ShipAI;
        behavior.pointA = ai.transform.position;
        // Random.onUnitSphere is a unit vector, so pointB lies exactly 500 units from pointA in a
        // random 3D direction.
        behavior.pointB = behavior.pointA + 500f * Random.onUnitSphere;
        return behavior;
    }
    
    public override void OnUpdate()
    {
        // Swapping the points reverses the leg. For example, from A toward B it turns back toward
        // A once it is within 8 units of B.
        if (ai.transform.DistanceTo(pointB) < 8f)
            (pointA, pointB) = (pointB, pointA);
        ai.Steering.autopilotCourse = ai.transform.Towards(pointB);
        // Full thrust is applied only when the autopilot heading error is at most 0.01. Otherwise
        // forward thrust stops, so the ship turns on the spot before each leg.
        if (ai.Steering.AutopilotHeadingError <= 0.01)
            ai.Steering.goForward(1f);
        else
            ai.Steering.stopGoingForward();
    }

    /// <summary>
    /// Never reports completion, so it keeps running for as long as it stays the chosen behaviour.
    /// </summary>
    public override bool IsComplete() { return false; }
    public override void OnComplete() { }

    public override int Priority()
    {
        // The maximum int priority means no other behaviour can outrank this one.
        return int.MaxValue;
    }

    public override string Name => "Move back & forth";
}
}
