/*
 * Carries out move, enter-orbit and long-range escort orders. Each update derives a destination
 * from the current order. For a blocked warp path it inserts a detour MoveOrder; otherwise it sets
 * the autopilot course and throttle, switches orbit mode by g-force, and starts warp when aligned
 * and far enough. Escort orders spawn this behavior only beyond 1000 units and end it within 500.
 */
using System;
using System.Linq;
using LORVEVEX.AI.Orders;
using LORVEVEX.Common;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipSystems;
using LORVEVEX.UnityExtensions;
using UnityEngine;

namespace LORVEVEX.AI.Behaviors
{
    public class MoveBehavior : AIBehavior
    {
        /// <summary>
        /// This is compared with the length of the difference between the heading to the
        /// destination and the forward vector.
        /// </summary>
        private const float HEADING_PRECISION_FOR_WARP = 0.01f;
        public static int ConstantPriority { get { return 310; } }
        private static readonly System.Type ME = typeof(MoveBehavior);
        /// <summary>
        /// Matching uses the exact runtime type, so a MoveOrder subclass such as PatrolOrder does
        /// not count as supported.
        /// </summary>
        private static readonly Type[] SupportedOrders = { typeof(MoveOrder), typeof(EnterOrbitOrder), typeof(EscortOrder) };
        private ShipAI ai;

        public static MoveBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            if (!(bdai is ShipAI ai))
            {
                return null;
            }

            ai.trace(ME, "TrySpawn");

            if (ai.CurrentOrder == null)
            {
                ai.trace(ME, "No because no order given");
                return null;
            }

            // Escort orders are decided here before the generic check. Within 1000 units, this
            // behavior is not spawned for them.
            if (ai.CurrentOrder is EscortOrder escortOrder)
            {
                var distance = ai.transform.DistanceTo(escortOrder.EscortTarget);
                ai.trace(ME, $"We have order { escortOrder.DebugName } and distance is { distance }");
                if (distance > 1000)
                {
                    ai.trace(ME, "Yes because distance is far");
                    var escortBehavior = ai.gameObject.AddComponent<MoveBehavior>();
                    escortBehavior.ai = ai;
                    return escortBehavior;
                }
                else
                {
                    ai.trace(ME, "No because distance is not far");
                    return null;
                }
            }

            if (ai.CurrentOrder != null && SupportedOrders.Contains(ai.CurrentOrder.GetType()))
            {
                ai.trace(ME, "Yes because order " + ai.CurrentOrder.DebugName + " is supported");
                var newBehavior = ai.gameObject.AddComponent<MoveBehavior>();
                newBehavior.ai = ai;

                return newBehavior;
            }

            ai.trace(ME, "No");
            return null;
        }

        /// <summary>
        /// Returns true when a detour was inserted. Candidates alternate sides, perpendicular in
        /// the yaw plane to the heading toward the obstacle, each 5000 farther out: 5000 on one
        /// side, 10000 on the other, 15000, and so on. The do-while runs 17 times, giving 34
        /// candidates up to 170000. On failure the first order is cleared and false is returned.
        /// </summary>
        private bool InsertMoveOrderToAvoidWarpObstacleIfNecessary(Vector3 destination)
        {
            var obstacle = ai.Steering.FindObstacleForWarp(destination);
            if(obstacle.result != ObstacleResult.NO_OBSTACLE)
            {
                ai.trace(this, "Inserting waypoint to avoid " + obstacle.DebugName);
                const float RADIUS_INCREMENT = 5000.0f;
                var avoidance = Quaternion.Euler(0f, -90f, 0f) * ai.transform.Towards(obstacle.position);
                float avoidanceDistance = RADIUS_INCREMENT;
                var dir2 = -avoidance;
                Debug.DrawLine(ai.transform.position, ai.transform.position + avoidance * 100.0f, Color.cyan);
                Debug.DrawLine(ai.transform.position, ai.transform.position + dir2 * 100.0f, Color.cyan);
                var candidateDestination = obstacle.position;
                int gaveUpCounter = 16;
                do
                {
                    for(int dir = 0; dir < 2; dir++)
                    {
                        candidateDestination = obstacle.position + avoidanceDistance * (dir == 0? avoidance : dir2);
                        if (ai.Steering.IsPathClearForWarp(candidateDestination)
                            && ai.Steering.IsPathClearForWarp(candidateDestination, destination))
                        {
                            // Inserted ahead of the current order, so the detour becomes
                            // CurrentOrder and the original destination resumes after it.
                            ai.InsertOrderAsFirst(new MoveOrder(this.ai, candidateDestination));
                            return true;
                        }
                        avoidanceDistance += RADIUS_INCREMENT;
                    }
                }
                while (gaveUpCounter-- > 0);
                ai.error(this, "gave up avoiding obstacle " + obstacle.DebugName);
                ai.ClearFirstOrder();
            }
            return false;
        }

        public override void OnUpdate()
        {
            // During a warp to a warp target, steering is left to the warp.
            if (this.ai.Steering.isWarping
                && this.ai.Steering.warpTarget != null)
            {
                return;
            }

            var moveOrder = ai.CurrentOrder as MoveOrder;
            var enterOrbitOrder = ai.CurrentOrder as EnterOrbitOrder;
            var escortOrder = ai.CurrentOrder as EscortOrder;

            if (moveOrder == null
                && enterOrbitOrder == null
                && escortOrder == null)
            {
                return;
            }

            var destination = ExtractDestinationFromOrder(moveOrder, enterOrbitOrder, escortOrder);
            // The warp obstacle check runs only for warp-capable ships that are not already
            // warping.
            if (ai.Steering.IsWarpCapable
                && !ai.Steering.isWarping
                && InsertMoveOrderToAvoidWarpObstacleIfNecessary(destination))
            {
                return;
            }

            // While warping, the course is refreshed only when the new heading differs from the
            // current course by less than 0.1; larger changes are ignored until warp ends.
            if (!ai.Steering.isWarping
                || (ai.Steering.autopilotCourse.HasValue && (ai.transform.Towards(destination) - ai.Steering.autopilotCourse.Value).magnitude < 0.1f))
            {
                ai.Steering.autopilotCourse = ai.transform.Towards(destination);
            }

            ai.Steering.goForward();
            if (!ai.Steering.isWarping)
            {
                // Outside warp, g-force above 0.2 switches to orbit mode and anything lower leaves
                // it.
                if (ai.Steering.gForce() > 0.2f)
                {
                    ai.Steering.enterOrbit();
                }
                else
                {
                    ai.Steering.leaveOrbit();
                }
            }

            // For enter-orbit orders, warp starts only with no warp target set, the heading within
            // HEADING_PRECISION_FOR_WARP, and the distance beyond the minimal warp distance. The
            // orbit target is force-detected so it can be the targeting target before warp is
            // toggled. Other orders leave this to WarpToTargetIfPossibleAndNecessary.
            if (enterOrbitOrder != null)
            {
                if (ai.Steering.IsWarpCapable
                    && ai.Steering.warpTarget == null)
                {
                    var distanceToType = ai.transform.DistanceTo(destination);
                    if ((ai.transform.Towards(destination) - ai.transform.forward).magnitude < HEADING_PRECISION_FOR_WARP
                        && distanceToType > ai.Steering.MinimalWarpDistance)
                    {
                        ai.Targeting.Target = ai.Sensor.ForceDetectObject(enterOrbitOrder.Target);
                        ai.Steering.toggleWarpToTarget();
                        return;
                    }
                }
            }
            else
            {
                ai.WarpToTargetIfPossibleAndNecessary(destination);
            }
        }

        private Vector3 ExtractDestinationFromOrder(MoveOrder moveOrder, EnterOrbitOrder enterOrbitOrder, EscortOrder escortOrder)
        {
            if (escortOrder != null)
            {
                return ExtractDestinationFromEscortOrder(escortOrder);
            }

            // Escort takes precedence, then move coordinates, then the orbit landing point.
            // OnUpdate calls this only when at least one order is non-null.
            return moveOrder?.WorldCoordinates ?? CalculateEnterOrbitDestination(enterOrbitOrder.TargetSoi);
        }

        /// <summary>
        /// A leader that is not warping gives its own position. A warping leader with a warp target
        /// gives that target's orbit landing point when the target is orbitable and is well known
        /// or detected, and otherwise the target's effective position. Without a warp target, the
        /// leader AI's move coordinates or known orbit destination are used. As a last resort our
        /// own position is returned, which holds us in place.
        /// </summary>
        private Vector3 ExtractDestinationFromEscortOrder(EscortOrder order)
        {
            var targetSteering = order.EscortTarget.GetComponent<Steering>();
            if (targetSteering.isWarping)
            {
                if (targetSteering.warpTarget != null)
                {
                    var targetTypeSoi = targetSteering.warpTarget.RadarTarget.GetComponent<SphereOfInfluence>();
                    if (targetTypeSoi != null && targetTypeSoi.canBeOrbited
                        && (targetTypeSoi.GetComponent<RadarTarget>().IsWellKnown
                            || ai.Sensor.KnownObjects.Any(ko => ko.RadarTarget == targetTypeSoi.GetComponent<RadarTarget>())))
                    {
                        return CalculateEnterOrbitDestination(targetTypeSoi);
                    }

                    return targetSteering.warpTarget.EffectivePosition;
                }

                var leaderAi = order.EscortTarget.GetComponent<ShipAI>();
                if (leaderAi != null)
                {
                    if (leaderAi.CurrentOrder is MoveOrder moveOrder)
                    {
                        return moveOrder.WorldCoordinates;
                    }
                    else if (leaderAi.CurrentOrder is EnterOrbitOrder orbitOrder
                        && (orbitOrder.Target.IsWellKnown || ai.Sensor.KnownObjects.Any(ko => ko.RadarTarget == orbitOrder.Target)))
                    {
                        return CalculateEnterOrbitDestination(orbitOrder.TargetSoi);
                    }
                }

                return ai.transform.position;
            }

            return order.EscortTarget.transform.position;
        }

        /// <summary>
        /// An undetected but well-known target is force-detected. An undetected unknown target
        /// throws InvalidOperationException.
        /// </summary>
        private Vector3 CalculateEnterOrbitDestination(SphereOfInfluence targetSoi)
        {
            var targetSoiRadarTarget = targetSoi.GetComponent<RadarTarget>();
            var known = ai.Sensor.KnownObjects.FirstOrDefault(ko => ko.RadarTarget == targetSoiRadarTarget);
            if (known == null)
            {
                if (targetSoiRadarTarget.IsWellKnown)
                {
                    known = ai.Sensor.ForceDetectObject(targetSoiRadarTarget);
                }
                else
                {
                    throw new System.InvalidOperationException(ai.name + " wants to move to " + targetSoi.name + ", but has not detected it");
                }
            }

            return ai.Steering.CalculateWarpLandingPoint(known);
        }

        public override bool IsComplete()
        {
            if (ai.CurrentOrder == null || !SupportedOrders.Contains(ai.CurrentOrder.GetType()))
            {
                ai.trace(this, "completing because order changed");
                return true;
            }

            // The 500 completion distance sits below the 1000 spawn distance. Between 500 and 1000
            // a running move continues, but a new one is not spawned.
            if (ai.CurrentOrder is EscortOrder current
                && ai.transform.DistanceTo(current.EscortTarget) < 500.0f)
            {
                ai.trace(this, $"completing because we are near { current.EscortTarget.DebugName } now.");
                return true;
            }

            return false;
        }

        public override void OnComplete()
        {
            ai.trace(this, "complete");
            ai.Steering.resetAllInput();
        }

        public override int Priority()
        {
            return ConstantPriority;
        }

        public override string Name => "Moving to coordinates";
    }
}
