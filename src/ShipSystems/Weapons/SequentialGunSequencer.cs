/*
 * Fires guns one at a time in list order. MarkGunsToFireNow marks only the gun at currentIndex
 * once nextFireTime has passed, and OnGunsFired advances the index, wrapping at the end, and sets
 * the next allowed time. The interval is IntervalOverride when positive, otherwise the longest
 * cooldown among the guns, fixed at Reinitialize.
 */
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.DamageRelated;
using UnityEngine;

namespace LORVEVEX.ShipSystems.Weapons {
    internal class SequentialGunSequencer : IGunSequencer {
        /// <summary>
        /// A value of -1 means no gun is selected, so the next MarkGunsToFireNow call only
        /// reinitializes and marks nothing that cycle.
        /// </summary>
        private int currentIndex = -1;
        private float interval = -1;
        private float nextFireTime = -1;

        private float intervalOverride = -1;

        public float IntervalOverride {
            set => intervalOverride = value;
            get => intervalOverride;
        }
        public string Label => "Sequential";

        public void MarkGunsToFireNow(Guns guns, List<GunData> gunsAvailable) {
            gunsAvailable.ForEach(g => { g.MarkedToFireNow = false; });
            if (currentIndex == -1) {
                Reinitialize(gunsAvailable);
                return;
            }

            float currentTime = Time.time;
            if (nextFireTime > currentTime) {
                return;
            }

            // An unready current gun makes the sequence wait on it rather than skip ahead.
            if (!gunsAvailable[currentIndex].IsReadyToFire) {
                return;
            }

            gunsAvailable[currentIndex].MarkedToFireNow = true;
        }

        public void OnGunsFired(List<GunData> gunsAvailable, List<GunData> gunsThatWereFired) {
            // The index advances only if some available gun was among those fired.
            if (gunsAvailable.Find(gunsThatWereFired.Contains) == null) {
                return;
            }

            AdvanceCurrentIndex(gunsAvailable);
            nextFireTime = Time.time + interval;
        }

        public void Reinitialize(List<GunData> gunsAvailable) {
            GunData firstReady = gunsAvailable.FirstOrDefault(g => g.IsReadyToFire);
            if (firstReady == null) {
                currentIndex = -1;
                return;
            }

            currentIndex = gunsAvailable.IndexOf(firstReady);
            interval = intervalOverride > 0
                ? intervalOverride
                : gunsAvailable.Max(g => g.Component.CooldownTime);
        }

        private void AdvanceCurrentIndex(List<GunData> gunsAvailable) {
            currentIndex++;
            if (currentIndex == gunsAvailable.Count) {
                currentIndex = 0;
            }
        }
    }
}
