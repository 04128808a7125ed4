/*
 * Defines the strategy that decides which guns fire each cycle. Only MarkGunsToFireNow must be
 * implemented; the default OnBeforeFire always allows firing and the other hooks do nothing.
 */
using System.Collections.Generic;
using LORVEVEX.DamageRelated;

namespace LORVEVEX.ShipSystems.Weapons {
    internal interface IGunSequencer {
        string Label { get; }
        void MarkGunsToFireNow(Guns guns, List<GunData> gunsAvailable);
        void OnGunsFired(List<GunData> gunsAvailable, List<GunData> gunsThatWereFired) { }

        void Reinitialize(List<GunData> gunsAvailable) { }
        bool OnBeforeFire(Guns guns, float powerGiven, float totalPowerSystemCapacity) => true;
    }
}
