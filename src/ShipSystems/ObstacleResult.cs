/*
 * Outcomes of an obstacle check: no obstacle, raycast hit, warp forbidden, or gravity.
 */
namespace LORVEVEX.ShipSystems
{
    public enum ObstacleResult
    {
        NO_OBSTACLE,
        RAYCAST_HIT,
        SC_FORBIDS_WARP,
        GRAVITY
    }
}
