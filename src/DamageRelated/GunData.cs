/*
 * Per-gun firing state wrapped around a BaseGunComponent: last fire time, a fire-now flag, a
 * convergence distance and a lazily found emitter transform. Readiness depends only on the last
 * fire time plus the component's cooldown compared with Time.time. Range is derived from the
 * bullet's speed and lifetime.
 */
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using UnityEngine;

namespace LORVEVEX.DamageRelated
{
    public class GunData
    {
        private readonly BaseGunComponent component;
        private Transform emitter;
        private float lastFireTime = 0f;
        private bool markedToFireNow = false;
        private float convergence = 10000f;

        public GunData(BaseGunComponent component)
        {
            this.component = component;
        }

        public GunComponent Component => component;
        
        public Transform Emitter
        {
            get
            {
                // Only a found emitter is cached. When there is no connected object or no tagged
                // transform, null is returned and the search repeats on the next access.
                if (emitter == null)
                {
                    if (component.connectedObject() == null)
                    {
                        return null;
                    }

                    // GetComponentsInChildren includes the root, so the connected object itself
                    // can be the emitter if it carries the tag.
                    var emit = findAllProjectileEmitters(component.connectedObject().transform).FirstOrDefault();
                    if (emit == null)
                    {
                        return null;
                    }

                    emitter = emit;
                }

                if (emitter == null)
                {
                    Debug.LogError($"Guns {component} has no emitter!");
                }

                return emitter;
            }
        }

        public float LastFireTime
        {
            get => lastFireTime;
            set => lastFireTime = value;
        }

        public bool MarkedToFireNow
        {
            get => markedToFireNow;
            set => markedToFireNow = value;
        }

        public float Convergence
        {
            get => convergence;
            set => convergence = value;
        }

        /// <summary>
        /// For example, a last fire at 10 with a cooldown of 0.5 is ready only once Time.time
        /// exceeds 10.5. Since lastFireTime starts at 0, a new gun is ready once the game time
        /// passes its cooldown.
        /// </summary>
        public bool IsOffCooldown => lastFireTime + component.CooldownTime < Time.time;
        public bool IsReadyToFire => IsOffCooldown;
        /// <summary>
        /// For example, a speed of 500 and a timeToLive of 4 give a range of 2000.
        /// </summary>
        public float Range => component.BulletData.speed * component.BulletData.timeToLive;

        private List<Transform> findAllProjectileEmitters(Transform root)
        {
            List<Transform> emitters = new List<Transform>();
            foreach (Transform transformFound in root.GetComponentsInChildren<Transform>())
            {
                if (transformFound.CompareTag("Projectile Emitter"))
                {
                    emitters.Add(transformFound);
                }
            }
            return emitters;
        }
    }
}
