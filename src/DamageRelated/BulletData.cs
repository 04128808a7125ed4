/*
 * Serializable projectile settings: damage, speed and lifetime, homing, proximity fuse, explosion,
 * shield penetration and firing sound. GunComponent exposes it through its BulletData property.
 */
using LORVEVEX.ShipSystems.Weapons;
using UnityEngine;
using LORVEVEX.Utility;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.ShipSystems.Power;

namespace LORVEVEX.DamageRelated
{
    [System.Serializable]
    public struct BulletData
    {
        public float baseDamage;
        public float speed;
        /// <summary>
        /// MissileTrackBehavior ends its missile alert at the current Time.time plus this value.
        /// </summary>
        public float timeToLive;

        public float homingRatio;
        public float homingMaxDeviation;
        public float homingDistance;

        public float proximityFuseRadius;
        public float proximityUnconditionalFuseRadius;
        public float proximityFuseDelaySeconds;

        public float explosionRadius;
        public float explosionDamage;

        public bool penetratesShields;

        public AudioClip shootSound;
        public float shootSoundVolume;

        /// <summary>
        /// Prevents fighter weapons from being shot by fighters.
        /// </summary>
        public bool isFighterWeapon;
    }
}
