/*
 * Once a second, deals damage to the Damage on its own object. The damage falls off linearly from
 * the spawner's position to the edge of the spawner's sphere collider. The damager destroys itself
 * once its spawner is gone.
 */
using System.Collections;
using LORVEVEX.UnityExtensions;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.DamageRelated
{
    public class DistanceBasedDamager : MonoBehaviour
    {
        [SerializeField] private DistanceBasedDamageSpawner spawner;

        public DistanceBasedDamageSpawner Spawner
        {
            get => spawner;
            set => spawner = value;
        }
        
        private void Start()
        {
            StartCoroutine(DamageLoop());
        }

        private IEnumerator DamageLoop()
        {
            while (true)
            {
                // The wait comes first, so the first tick lands one second after the damager is
                // attached.
                yield return new WaitForSeconds(1.0f);
                if (spawner == null)
                {
                    Destroy(this);
                    yield break;
                }

                // For example, a radius of 10 and a distance of 4 give a factor of 0.6, so a
                // BaseDamage of 1 deals 0.6 per tick.
                var factor = 1f - transform.DistanceTo(spawner) / spawner.GetComponent<SphereCollider>().radius;
                if (factor < 0.0f)
                {
                    // Beyond the radius the factor is negative. The tick is skipped but the
                    // damager stays, and the spawner's exit handler removes it.
                    continue;
                }
               
                // The hit has no material value or contact point, and its direction runs from the
                // spawner toward this object.
                GetComponent<Damage>().DealDamage(new DamageContext(
                    damage: spawner.BaseDamage * factor,
                    materialV: 0f,
                    contactPoint: Vector3.zero,
                    bulletDirection: spawner.transform.Towards(this),
                    hitObject: gameObject,
                    attacker: spawner.GetComponentInParent<Common.RadarTarget>(),
                    DamageType.SHIELDS_THEN_HULL,
                    Vector3.zero, false
                ));
            }
        }
    }
}
