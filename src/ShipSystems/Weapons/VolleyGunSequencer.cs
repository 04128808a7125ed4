/*
 * Fires all guns together. On the first cycle after the trigger is pressed every gun is marked
 * whatever its readiness; after that, guns are marked only when all are ready. OnBeforeFire then
 * trims the volley to the power given.
 */
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.DamageRelated;
using UnityExtensions;

namespace LORVEVEX.ShipSystems.Weapons {
    internal class VolleyGunSequencer : IGunSequencer {
        public string Label => "Volley";

        public void MarkGunsToFireNow(Guns guns, List<GunData> gunsAvailable) {
            if (!guns.FiredSinceTriggerPressed) {
                gunsAvailable.ForEach(g => { g.MarkedToFireNow = true; });
                return;
            }

            gunsAvailable.ForEach(g => { g.MarkedToFireNow = false; });
            if (gunsAvailable.Any(g => !g.IsReadyToFire)) {
                return;
            }

            gunsAvailable.ForEach(g => { g.MarkedToFireNow = true; });
        }

        public bool OnBeforeFire(Guns guns, float powerGiven, float totalPowerSystemCapacity) {
            // Each pass unmarks the gun in GunsBeingFiredNow with the lowest base damage per unit
            // of power drained per shot, while that set is non-empty and its total drain exceeds
            // powerGiven.
            while (guns.GunsBeingFiredNow.Any() &&
                   powerGiven < guns.GunsBeingFiredNow.SumOrZero(g => g.Component.PowerDrainedPerShot)) {
                guns.GunsBeingFiredNow.OrderBy(g => g.Component.BulletData.baseDamage / g.Component.PowerDrainedPerShot)
                    .First().MarkedToFireNow = false;
            }

            return true;
        }
    }
}
