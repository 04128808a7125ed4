/*
 * Fires every ready gun each cycle and keeps no order or timing state.
 */
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.DamageRelated;

namespace LORVEVEX.ShipSystems.Weapons {
    internal class SimpleGunSequencer : IGunSequencer {
        public string Label => "Auto";

        public void MarkGunsToFireNow(Guns guns, List<GunData> gunsAvailable) {
            gunsAvailable.ForEach(g => { g.MarkedToFireNow = false; });
            // Marks are cleared first, so guns that are not ready stay unmarked.
            foreach (GunData gun in gunsAvailable.Where(g => g.IsReadyToFire)) {
                gun.MarkedToFireNow = true;
            }
        }

        public void OnGunsFired(List<GunData> gunsAvailable, List<GunData> gunsThatWereFired) { }

        public void Reinitialize(List<GunData> gunsAvailable) { }
    }
}
