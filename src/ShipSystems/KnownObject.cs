using System;
using LORVEVEX.Common;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using JetBrains.Annotations;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace LORVEVEX.ShipSystems
{
    /// <summary>
    /// An object known by a comms network. This object is registered with a KnownObjectEntityManager on construction.
    ///
    /// This is the canonical reference to a RadarTarget - there should not be another kind of class that has a reference with state to a RadarTarget.
    ///
    /// This is a mutable object.
    /// </summary>
    public class KnownObject : IDisposable
    {
        /// <summary>
        /// Static counter shared by all instances. It only labels log output and is not
        /// synchronised across threads.
        /// </summary>
        private static long nextDebugId = 1;
        private DebugLogger log;
        private long debugId;

        /// <summary>
        /// The radar target associated with the knowledge.
        /// </summary>
        [NotNull]
        public virtual RadarTarget RadarTarget { get; }

        /// <summary>
        /// How well the object is known (Acquired, Detected, SemiDetected, NotDetected).
        /// </summary>
        public virtual DetectionStatus CurrentStatus { get; private set; }

        /// <summary>
        /// How well the object was once known. Once an object is Acquired, that's the best it will ever be. This value is not automatically updated.
        /// </summary>
        public DetectionStatus BestStatus { get; private set; }

        /// <summary>
        /// If the object is known to be somewhere other than its actual position.
        /// </summary>
        public Optional<Vector3> GhostPosition { get; private set; }
        public Race Race { get; set; }
        
        /// <summary>
        /// Returns the position we think the object is in.
        /// </summary>
        public Vector3 EffectivePosition => GhostPosition.OrElse(RadarTarget.transform.position);

        /// <summary>
        /// true if this target is being orders by the player.
        /// </summary>
        public bool IsOwnedByPlayer { get; set; }
        
        public bool CommsNetworkSaysItsDestroyed { get; private set; }

        public string DebugName =>
            $"{(GhostPosition.HasValue ? "Ghost of " : "")}" +
            $"{(CommsNetworkSaysItsDestroyed ? "Destroyed acc to net " : "")}" +
            $"{(RadarTarget == null ? "RT=null" : RadarTarget.name)} {CurrentStatus} by {(Owner == null ? "null" : Owner.DebugName)} in {(Network == null ? "null" : Network.DebugName)}" +
            (GhostPosition.HasValue ? $" GP: {GhostPosition.Value}" : "");
        
        /// <summary>
        /// The network we know this object from. This may be null.
        /// </summary>
        public virtual BaseCommsComponent Network => (Owner == null ? null : Owner.Network);
        
        /// <summary>
        /// The object that is keeping track of this. If this is equal to networkOwner, then this is "direct knowledge" - i.e. directly observed. Otherwise, it is indirect knowledge - i.e. comms relayed.
        /// </summary>
        public BaseCommsComponent Owner { get; }
        
        public bool IsOrientationLost { get; private set; }

        /// <summary>
        /// radarTarget must be non-null, since its name and race are read immediately. Registration
        /// with the entity manager only happens when both the managers and an owner exist, so
        /// ownerless instances are never registered.
        /// </summary>
        public KnownObject(RadarTarget radarTarget, DetectionStatus currentStatus, DetectionStatus bestStatus, BaseCommsComponent owner, Optional<Vector3> ghostPosition)
        {
            debugId = nextDebugId;
            nextDebugId++;
            log = new DebugLogger($"KnownObject ({debugId}:{radarTarget.DebugName})");

            RadarTarget = radarTarget;
            CurrentStatus = currentStatus;
            BestStatus = bestStatus;
            GhostPosition = ghostPosition;
            Race = radarTarget.race;
            Owner = owner;
            // Player control requires the player race and a ShipAI that accepts map-screen orders.
            IsOwnedByPlayer = radarTarget.race == Race.PLAYER && radarTarget.GetComponent<LORVEVEX.AI.ShipAI>() != null && radarTarget.GetComponent<LORVEVEX.AI.ShipAI>().CanTakeOrdersFromMapScreen;

            if (EntityManagers.Instance != null && owner != null) {
                EntityManagers.Instance.KnownObjectEntityManager.Register(this);
            }
        }
        
        public KnownObject(RadarTarget radarTarget, DetectionStatus currentStatus, BaseCommsComponent owner)
            : this(radarTarget, currentStatus, currentStatus, owner, Optional<Vector3>.Empty)
        {}
        
        /// <summary>
        /// Identity is the radar target plus the owner; status and ghost position are ignored. Two
        /// ownerless entries for the same target are equal.
        /// </summary>
        public override bool Equals(object other)
        {
            if (!(other is KnownObject knownObject))
            {
                return false;
            }

            return (
                RadarTarget.Equals(knownObject.RadarTarget)
                && (Owner == null && knownObject.Owner == null || Owner != null && Owner.Equals(knownObject.Owner))
            );
        }

        /// <summary>
        /// Must stay consistent with Equals: it hashes only the target and the owner, and a null
        /// owner contributes 0.
        /// </summary>
        public override int GetHashCode() {
            return RadarTarget.GetHashCode() + 438 * (Owner == null ? 0 : Owner.GetHashCode());
        }

        /// <summary>
        /// Unregisters this from the global <see cref="KnownObjectEntityManager"/>.
        /// </summary>
        public void Dispose()
        {
            // Dispose may run after the managers are gone, so missing managers are tolerated.
            if (EntityManagers.Instance != null)
            {
                EntityManagers.Instance.KnownObjectEntityManager.Unregister(this);
            }
        }

        /// <summary>
        /// This only records what the network reports. The radar target itself is untouched.
        /// </summary>
        public void markAsDestroyed()
        {
            CommsNetworkSaysItsDestroyed = true;
        }
        
        /// <summary>
        /// Applies a ghost position to this known object. This should be done in an instance of (or descendant) of <see cref="BaseCommsComponent"/>, and this should be applied on the object in the network.
        /// </summary>
        /// <param name="ghostPosition"></param>
        public void setGhostPosition(Vector3 ghostPosition)
        {
            GhostPosition = Optional<Vector3>.Of(ghostPosition);
        }

        /// <summary>
        /// Clears the ghost position of this known object.
        /// </summary>
        public void removeGhostPosition()
        {
            GhostPosition = Optional<Vector3>.Empty;
        }

        public void setOrientationLost(bool isLost)
        {
            IsOrientationLost = isLost;
        }

        /// <summary>
        /// The best status is not updated here; callers must call setBestStatus separately.
        /// </summary>
        public void setCurrentStatus(DetectionStatus status)
        {
            CurrentStatus = status;
        }

        public void setBestStatus(DetectionStatus status)
        {
            BestStatus = status;
        }
    }
}
