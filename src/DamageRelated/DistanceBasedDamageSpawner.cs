/*
 * A trigger sphere that attaches a DistanceBasedDamager to the eldest Damage of any object that
 * enters it. It destroys those damagers when the object leaves. Each damager's Spawner field
 * records which spawner owns it, so several spawners can act on one object without removing each
 * other's damagers.
 */
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.UnityExtensions;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.DamageRelated
{
    [RequireComponent(typeof(SphereCollider))]
    public class DistanceBasedDamageSpawner : MonoBehaviour
    {
        [SerializeField] private float baseDamage = 1f;
        public float BaseDamage => baseDamage;

        private void OnTriggerEnter(Collider other)
        {
            var damage = EldestDamage(other.transform);
            // An object with several colliders raises one enter event per collider. This check
            // keeps it at a single damager from this spawner.
            if (damage == null || FindMyDamagersOnObject(other.gameObject).Any())
            {
                return;
            }

            damage.gameObject.AddComponent<DistanceBasedDamager>().Spawner = this;
        }

        private void OnTriggerExit(Collider other)
        {
            // Only damagers whose Spawner is this instance are destroyed.
            FindMyDamagersOnObject(other.gameObject).ToList().ForEach(Destroy);
        }

        private List<DistanceBasedDamager> FindMyDamagersOnObject(GameObject other)
        {
            return EldestDamage(other.transform)
                .SelectMany(d => d.GetComponents<DistanceBasedDamager>())
                .Where(dmgr => dmgr.Spawner == this).ToList();
        }

        /// <summary>
        /// The eldest Damage above the object, or the object's own Damage when none is above it.
        /// </summary>
        private static Damage EldestDamage(Transform other)
        {
            return other.GetEldestComponentInParents<Damage>() ?? other.GetComponent<Damage>();
        }
    }
}
