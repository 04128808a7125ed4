/*
 * Drives a ship's autopilot through repeated heading changes and measures how long each turn
 * takes. TrySpawn adds it with the current forward direction as the first course. Each OnUpdate,
 * once the autopilot heading error drops below 0.0001, it picks a new reachable course and records
 * the elapsed time. The last ten times are averaged into inspector-visible fields. The serialized
 * doReset and doPause flags restart the statistics or hold the current course. It never completes
 * and reports Int32.MaxValue as its priority.
 */
using System;
using System.Linq;
using UnityEngine;
using LORVEVEX.DamageRelated;
using LORVEVEX.Utility;

namespace LORVEVEX.AI.Behaviors
{
    public class PidTrainingBehavior : AIBehavior
    {
        [SerializeField]
        private float lastCourseChangeTime;
        [SerializeField]
        private float average10ChangesTime;
        [SerializeField]
        private float courseError;
        [SerializeField]
        private Vector2 maxOutputOver3Sec;
        /// <summary>
        /// When set, each new course reverses the previous one, so turns alternate through 180
        /// degrees instead of heading in random directions.
        /// </summary>
        [SerializeField]
        private bool equidistant;
        [SerializeField]
        private bool doReset;
        [SerializeField]
        private bool doPause;
        [SerializeField]
        private Transform simulatedTargetPrefab;

        /// <summary>
        /// Ring buffer of the last ten turn durations. last10Index starts at -1 so the first write
        /// lands in slot 0.
        /// </summary>
        float[] last10Changes = new float[10];
        int last10Index = -1;

        private ShipAI ai;
        private Vector3 course;
        private float timeWhenCourseChanged;

        private Transform simulatedTarget;

        public static PidTrainingBehavior TrySpawn(BehaviorDrivenAI bdai)
        {
            var ai = bdai as ShipAI;

            if (ai == null)
            {
                return null;
            }

            var bhv = ai.gameObject.AddComponent<PidTrainingBehavior>();
            bhv.course = ai.transform.forward;
            bhv.ai = ai;

            return bhv;
        }
        
        private bool CourseReached { get { return ai.Steering.AutopilotHeadingError < 0.0001f; } }

        /// <summary>
        /// A point 10000 units along the course, used to ask steering whether the heading can be
        /// reached.
        /// </summary>
        private Vector3 CoursePos { get { return transform.position + course * 10000f; } }

        public override void OnUpdate()
        {
            // Restarts timing from the current heading, zeroes the buffer and statistics, clears
            // the flag, and applies a full left turn.
            if (doReset)
            {
                course = ai.transform.forward;
                timeWhenCourseChanged = Time.time;

                for (int i = 0; i < 10; ++i)
                {
                    last10Changes.SetValue(0, i);
                }

                last10Index = -1;
                average10ChangesTime = 0;
                lastCourseChangeTime = 0;
                doReset = false;
                ai.Steering.turnLeft(1);
            }

            if (!doPause && CourseReached)
            {
                course = equidistant ? -course : UnityEngine.Random.onUnitSphere;
                
                // Redraws random directions until steering reports it can turn toward CoursePos.
                // An equidistant reversal is replaced only if it fails this check.
                while (!ai.Steering.canTurnTowards(CoursePos))
                {
                    course = UnityEngine.Random.onUnitSphere;
                }

                ai.Steering.autopilotCourse = course;
                // The average covers all ten slots, unfilled zeros included. After two turns of 4
                // and 6 seconds it reads (4 + 6) / 10 = 1.
                lastCourseChangeTime = Time.time - timeWhenCourseChanged;

                last10Index = (last10Index + 1) % 10;
                last10Changes[last10Index] = lastCourseChangeTime;
                average10ChangesTime = last10Changes.Average();

                timeWhenCourseChanged = Time.time;
            }

            courseError = ai.Steering.AutopilotHeadingError;
            
            Debug.DrawRay(ai.transform.position, ai.transform.forward * 100, Color.yellow);
            Debug.DrawRay(ai.transform.position, course * 100, Color.green);
        }

        public override bool IsComplete()
        {
            return false;
        }

        public override void OnComplete()
        {
        }

        public override int Priority()
        {
            return Int32.MaxValue;
        }

        public override string Name {
            get {
                return "PID training";
            }
        }
    }
}
