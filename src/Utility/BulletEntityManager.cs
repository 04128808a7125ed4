/*
 * Tracks bullets like the base manager and also indexes each targeted bullet under its
 * RadarTarget, so BulletsForTarget can list the bullets aimed at one target. Register and
 * Unregister keep the index current, and a target's entry is dropped when the global
 * destroyed-target event names it.
 */
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using JetBrains.Annotations;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.Utility
{
    public class BulletEntityManager : EntityManager<Bullet>
    {
        private readonly Dictionary<RadarTarget, HashSet<Bullet>> bulletsForTarget =
            new Dictionary<RadarTarget, HashSet<Bullet>>();

        private bool registeredForRadarTargetDestruction;

        public override void Register(Bullet bullet)
        {
            base.Register(bullet);
            // Untargeted bullets live only in the base list.
            if (bullet.Target == null)
            {
                return;
            }

            if (!bulletsForTarget.ContainsKey(bullet.Target))
            {
                bulletsForTarget.Add(bullet.Target, new HashSet<Bullet>());
            }

            bulletsForTarget[bullet.Target].Add(bullet);

            // The destroyed-target handler is subscribed once, on the first registration of a
            // bullet that has a target.
            if (!registeredForRadarTargetDestruction)
            {
                EntityManagers.Instance.RaiseRadarTargetDestroyedEvent += RadarTargetDestroyed;
                registeredForRadarTargetDestruction = true;
            }
        }

        public override void Unregister(Bullet bullet)
        {
            base.Unregister(bullet);
            if (bullet.Target == null)
            {
                return;
            }

            // Remove the bullet from all target maps
            bulletsForTarget.Values.Where(set => set.Contains(bullet)).ForEach(set => set.Remove(bullet));

            // Remove all targets whose sets are empty
            bulletsForTarget.Where(pair => !pair.Value.Any()).ToList().ForEach(pair => bulletsForTarget.Remove(pair.Key));
        }

        /// <summary>
        /// Returns the live set, or null when the target has no bullets left, since empty sets are
        /// removed on Unregister.
        /// </summary>
        [CanBeNull]
        public HashSet<Bullet> BulletsForTarget(RadarTarget target)
        {
            if (!bulletsForTarget.ContainsKey(target))
            {
                return null;
            }

            return bulletsForTarget[target];
        }

        private void RadarTargetDestroyed(object sender, RadarTarget destroyedTarget)
        {
            // Only the index entry goes; the bullets themselves stay in the base list.
            bulletsForTarget.Remove(destroyedTarget);
        }
    }
}
