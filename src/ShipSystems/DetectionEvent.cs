// ReSharper disable once CheckNamespace
namespace LORVEVEX.ShipSystems
{
    /// <summary>
    /// Event fired by Sensor.
    /// </summary>
    public struct DetectionEvent
    {
        /// <summary>
        /// Carries the known object whose detection changed, plus its status before and after the
        /// change. All three values are set once in the constructor and are read-only after that.
        /// </summary>
        public KnownObject KnownObject { get; }
        public DetectionStatus PreviousStatus { get; }
        public DetectionStatus CurrentStatus { get; }
        
        public DetectionEvent(KnownObject knownObject, DetectionStatus previousStatus, DetectionStatus currentStatus)
        {
            KnownObject = knownObject;
            PreviousStatus = previousStatus;
            CurrentStatus = currentStatus;
        }
    }
}
