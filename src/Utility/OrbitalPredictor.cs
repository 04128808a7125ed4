/*
 * Draws a predicted path for this object's Rigidbody as debug lines. While the component is
 * enabled, a coroutine runs every 0.1 seconds: it steps the current position and velocity forward
 * under majorBody's gravity and stores the points. Update joins each pair of consecutive points
 * with Debug.DrawLine.
 */
using System.Collections;
using System.Collections.Generic;
using LORVEVEX.OuterSpace;
using UnityEngine;
using UnityEngine.Serialization;

namespace LORVEVEX.Utility
{
    public class OrbitalPredictor : MonoBehaviour
    {
        [FormerlySerializedAs("num_steps")]
        public int numSteps = 100;
        public float interval = 0.1f;
        public GravitySource majorBody;
        public float magic = 50;

        private Vector3[] points = new Vector3[0];

        private void Start()
        {
            StartCoroutine(predict());
        }

        private void Update()
        {
            if (points.Length > 1)
            {
                for (int i = 1; i < points.Length; i++)
                {
                    Debug.DrawLine(points[i - 1], points[i]);
                }
            }
        }

        private IEnumerator predict()
        {
            while (enabled)
            {
                if (majorBody != null)
                {
                    var positions = new List<Vector3>();
                    Rigidbody rigidbody = GetComponent<Rigidbody>();
                    var pos = transform.position;
                    Vector3 velocity = rigidbody.velocity;
                    positions.Add(pos);

                    // Velocity is updated before position on each step. With numSteps 100 and
                    // interval 0.1, this predicts 10 seconds and gives up to 101 points.
                    for (int i = 0; i < numSteps; ++i)
                    {
                        velocity += majorBody.GravForceAt(pos, 1f) * interval * magic;
                        pos += velocity * interval;
                        positions.Add(pos);

                        // Stops once a point falls inside the body, and that point is kept as the
                        // last one.
                        if (majorBody.IsPointInside(pos))
                        {
                            break;
                        }
                    }

                    points = positions.ToArray();
                }

                yield return new WaitForSeconds(0.1f);
            }
        }
    }
}
