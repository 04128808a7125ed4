/*
 * Carries the data for one hit into Damage.DealDamage: the amount, material value, contact point,
 * bullet direction, attacker, damage type and shield penetration point. Damage can change only
 * through ModifyDamage. Every other constructor value is read-only.
 * AlreadyPassedThroughParentDamage is the one property any caller can set.
 */
using LORVEVEX.Common;
using UnityEngine;

namespace LORVEVEX.DamageRelated
{
    public class DamageContext
    {
        public DamageContext(float damage,
            float materialV,
            Vector3 contactPoint,
            Vector3 bulletDirection,
            GameObject hitObject,
            RadarTarget attacker,
            DamageType damageType,
            Vector3 shieldPenetrationPoint, bool isFighterWeapon)
        {
            Damage = damage;
            MaterialV = materialV;
            ContactPoint = contactPoint;
            HitObject = hitObject;
            Attacker = attacker;
            BulletDirection = bulletDirection;
            DamageType = damageType;
            ShieldPenetrationPoint = shieldPenetrationPoint;
            IsFighterWeapon = isFighterWeapon;
        }

        public float Damage { get; private set; }
        public float MaterialV { get; }

        public Vector3 ContactPoint { get; }
        public GameObject HitObject { get; }
        public RadarTarget Attacker { get; }

        public bool AlreadyPassedThroughParentDamage { get; set; }

        public Vector3 BulletDirection { get; }
        public DamageType DamageType { get; }

        public Vector3 ShieldPenetrationPoint { get; }
        public bool IsFighterWeapon { get; }

        public void ModifyDamage(float modifier)
        {
            // This multiplies rather than replaces, so modifiers compound. For example, 0.5 and
            // then 2 leave the damage unchanged, and a modifier of 0 keeps it at zero from then
            // on.
            Damage *= modifier;
        }
    }
}
