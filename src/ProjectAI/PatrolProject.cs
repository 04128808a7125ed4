/*
 * A patrol over a fixed list of points, driven by events from ships joining and leaving. A joining
 * ship is sent to its nearest point and that index is recorded. Each reached waypoint moves it on
 * to the next point, and after the last point the ship drops this project. The project marks
 * itself complete when a ship finishes and no agents remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.GalaxyView;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility.Collections;
using LORVEVEX.Utility.Debugging;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.ProjectAI {
    [Serializable]
    public class PatrolProject : Project {
        [SerializeField] private List<Vector3> points;
        [SerializeField] private bool isComplete;
        [SerializeField] private Dictionary<ShipToken, int> currentWpByAgent = new Dictionary<ShipToken, int>();

        public List<Vector3> Points => points;

        public PatrolProject(List<Vector3> points) {
            this.points = points;
            agents.RaiseAddEvent += (_, newAgent) => {
                // The nearest point is found by distance; IndexOf below returns its first
                // occurrence if points repeat. Dictionary.Add needs the ship to be absent, so a
                // ship must leave before it can join again.
                var nearestPoint = points
                    .Select(p => new KeyValuePair<Vector3, float>(p, newAgent.transform.DistanceTo(p)))
                    .OrderBy(p => p.Value)
                    .First()
                    .Key;
                newAgent.AddWaypoint(nearestPoint);
                currentWpByAgent.Add(newAgent, points.IndexOf(nearestPoint));
                newAgent.RaiseAfterWaypointReachedEvent += OnAgentWaypointReached;
            };
            agents.RaiseRemoveEvent += (_, removedAgent) => {
                currentWpByAgent.Remove(removedAgent);
                removedAgent.RaiseAfterWaypointReachedEvent -= OnAgentWaypointReached;
            };
        }

        private void OnAgentWaypointReached(object agentObj, EventArgs args) {
            var agent = agentObj as ShipToken;
            // With 6 points, a ship at index 2 is sent to index 3, and a ship at index 5 finishes.
            // A ship that starts mid-route never visits the earlier points.
            if (currentWpByAgent[agent] < points.Count - 1) {
                currentWpByAgent[agent]++;
                agent.AddWaypoint(points[currentWpByAgent[agent]]);
            } else {
                agent.AiProject = null;
                // isComplete is taken from the agent count at this moment.
                isComplete = agents.Count == 0;
            }
        }

        public override bool IsComplete() {
            return isComplete;
        }

        public override void Update() {
            
        }

        public override void DebugDraw() {
            var color = agents.Any() ? Color.cyan : Color.gray;
            foreach (var point in Points) {
                MoreDebug.DrawCircle(point, 6f, color);
            }
            // The arrows join consecutive points to show the route order.
            if (points.Count > 1) {
                for (int i = 1; i < points.Count; ++i) {
                    MoreDebug.DrawArrow(points[i - 1], points[i], color);
                }
            }
        }

        public override float ScoreFor(ShipToken ship, int myPriority) {
            if (!points.Any()) {
                return 0;
            }
            
            // For example, a first point 1000 away gives 4000, which becomes 4800 if the ship
            // already has this project, before the priority is added. Beyond 5000 units the score
            // is negative, and the 1.2 factor makes it more negative.
            var score = 5000 - ship.transform.DistanceTo(points.First());
            if (ship.AiProject == this) {
                score *= 1.2f;
            }

            return score + myPriority;
        }
    }
}
