/*
 * Keeps the registered alerts pruned, so For() only sees live alerts. Alerts that have expired, or
 * whose recipient is destroyed or inactive, are unregistered every three seconds by a coroutine
 * and again before every All() read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LORVEVEX.Utility
{
    public class AlertEntityManager : EntityManager<Alert>
    {
        public override IEnumerator Start()
        {
            while (true)
            {
                yield return new WaitForSeconds(3);
                CleanOutdated();
            }
        }

        public override List<Alert> All()
        {
            CleanOutdated();
            return base.All();
        }

        public IEnumerable<Alert> For(Transform recipient)
        {
            return All().Where(a => a.recipient == recipient);
        }

        private void CleanOutdated()
        {
            // ToList takes a snapshot of the matches first, because Unregister removes entries
            // from items while they are being iterated.
            items.Where(a => a.endTime < Time.time || a.recipient == null || !a.recipient.gameObject.activeInHierarchy).ToList().ForEach(Unregister);
        }
    }
}
