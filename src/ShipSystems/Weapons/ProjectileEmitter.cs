/*
 * Plays the effects for one shot: an optional animation and an optional sound using the bullet's
 * own clip.
 */
using LORVEVEX.DamageRelated;
using UnityEngine;

namespace LORVEVEX.ShipSystems.Weapons {
    public class ProjectileEmitter : MonoBehaviour {
        [SerializeField]
        private Animator shootAnimator;

        [SerializeField]
        private AudioSource shootSound;

        public void OnFire(BulletData bulletData) {
            if (shootAnimator != null) {
                shootAnimator.Play("Shot Animation");
            }

            if (shootSound != null && bulletData.shootSound != null) {
                shootSound.clip = bulletData.shootSound;
                // A bullet volume of exactly 0 is treated as unset and replaced by 0.5.
                shootSound.volume = bulletData.shootSoundVolume == 0 ? 0.5f : bulletData.shootSoundVolume;
                shootSound.Play();
            }
        }
    }
}
