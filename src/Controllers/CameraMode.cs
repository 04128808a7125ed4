/*
 * Three camera modes: free, chase and padlock.
 */
namespace LORVEVEX.Controllers
{
    public enum CameraMode
    {
        FREE,
        CHASE,
        PADLOCK
    }
}
