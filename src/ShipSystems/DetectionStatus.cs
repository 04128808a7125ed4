/*
 * Four detection states: acquired, detected, semi-detected and not detected.
 */
namespace LORVEVEX.ShipSystems
{
    public enum DetectionStatus { Acquired, Detected, SemiDetected, NotDetected }
}
