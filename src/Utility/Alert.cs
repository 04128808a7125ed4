/*
 * Plain mutable data holder grouping an AlertID, two float times and two Transform references.
 */
using UnityEngine;

namespace LORVEVEX.Utility
{
    public class Alert
    {
        public AlertID id;
        public float endTime;
        public Transform recipient;
        public Transform owner;
        public float timeToReact;
    }
}
