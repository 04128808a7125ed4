/*
 * A ship token that also sets each newly added waypoint as its rotation target, so it turns toward
 * that waypoint before moving.
 */
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.GalaxyView
{
    public class NPCToken : ShipToken
    {
        public override Transform AddWaypoint(Vector3 position)
        {
            var result = base.AddWaypoint(position);
            RotationTarget = Optional<Vector3>.Of(position);
            return result;
        }
    }

}
