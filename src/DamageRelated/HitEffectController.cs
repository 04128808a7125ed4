/*
 * Adds two ScreenOverlay effects to its camera, one per texture. It flashes one of them whenever
 * the current player ship's Damage raises its damage-taken event. It follows the player ship
 * through an observable and moves its handler to each new ship's Damage. Update fades the active
 * overlay linearly from maxIntensity to zero over duration and keeps the other overlay at zero.
 * With no ship, both overlays are zeroed. OnDestroy removes the handler, the overlays and the
 * subscription.
 */
using System;
using LORVEVEX.Controllers;
using UniRx;
using UnityStandardAssets.ImageEffects;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.DamageRelated
{
    [RequireComponent(typeof(Camera))]
    public class HitEffectController : MonoBehaviour
    {            
        public Texture2D armorDamageTexture;
        public Texture2D shieldDamageTexture;

        private Damage damage;

        public Shader overlayShader;
        public float maxIntensity;
        public float duration;

        private enum EffectType
        {
            ARMOR, SHIELD
        }

        private class Effect
        {
            public float startedTime;
            public EffectType type;
        }

        private ScreenOverlay armorOverlay;
        private ScreenOverlay shieldOverlay;

        private Effect currentEffect;

        private readonly CompositeDisposable disposables = new CompositeDisposable();

        private void Start()
        {
            // A null texture yields a null overlay, and Update then drops effects of that type.
            armorOverlay = AddOverlay(armorDamageTexture);
            shieldOverlay = AddOverlay(shieldDamageTexture);

            disposables.Add(EntityManagers.Instance.PlayerShipObservable.Subscribe(OnNextPlayerShip));

        }

        private void OnNextPlayerShip(PlayerShip nextPlayerShip)
        {
            // The handler leaves the previous ship first, so only the current ship can trigger
            // flashes.
            if (damage != null)
            {
                damage.RaiseDamageTakenEvent -= OnDamage;
            }

            if (nextPlayerShip == null)
            {
                damage = null;
                return;
            }

            damage = nextPlayerShip.GetComponent<Damage>();
            damage.RaiseDamageTakenEvent += OnDamage;
        }

        private void Update()
        {
            if (damage == null)
            {
                if (shieldOverlay != null)
                {
                    shieldOverlay.intensity = 0f;
                }
                if (armorOverlay != null)
                {
                    armorOverlay.intensity = 0f;
                }
                return;
            }

            if (currentEffect != null)
            {
                // A missing overlay clears the effect, so a later hit starts fresh.
                ScreenOverlay overlay = GetOverlay(currentEffect.type);
                if (overlay == null)
                {
                    currentEffect = null;
                    return;
                }
                float elapsed = Time.time - currentEffect.startedTime;

                if (elapsed > duration)
                {
                    currentEffect = null;
                    overlay.intensity = 0f;
                    return;
                }

                // For example, maxIntensity 0.8, duration 0.5 and elapsed 0.25 give 0.4.
                float intensity = maxIntensity - maxIntensity * (elapsed / duration);
                overlay.intensity = intensity;

                // Without this, a hit of the other type during a fade would leave the earlier
                // overlay frozen at its last intensity.
                if (overlay == armorOverlay && shieldOverlay != null)
                {
                    shieldOverlay.intensity = 0f;
                }
                else if (overlay == shieldOverlay && armorOverlay != null)
                {
                    armorOverlay.intensity = 0f;
                }
            }
        }

        private ScreenOverlay GetOverlay(EffectType type)
        {
            switch (type)
            {
                case EffectType.ARMOR:
                    return armorOverlay;
                default:
                    return shieldOverlay;
            }
        }

        private void OnDestroy()
        {
            if (damage != null)
            {
                damage.RaiseDamageTakenEvent -= OnDamage;
            }

            if(armorOverlay != null)
            {
                Destroy(armorOverlay);
            }

            if (shieldOverlay != null)
            {
                Destroy(shieldOverlay);
            }

            disposables.Dispose();
        }

        private ScreenOverlay AddOverlay(Texture2D texture)
        {
            if (texture != null)
            {
                ScreenOverlay overlay = gameObject.AddComponent<ScreenOverlay>();
                overlay.intensity = 0f;
                overlay.blendMode = ScreenOverlay.OverlayBlendMode.AlphaBlend;
                overlay.texture = texture;
                overlay.overlayShader = overlayShader;
                return overlay;
            } else
            {
                return null;
            }
        }

        private void StartEffect(EffectType effectType)
        {
            // A single Effect is reused, so a new hit restarts the fade from full and can switch
            // which overlay is shown.
            if (currentEffect == null)
            {
                currentEffect = new Effect();
            }

            currentEffect.startedTime = Time.time;
            currentEffect.type = effectType;
        }

        private void OnDamage(object sender, DamageResult result)
        {
            if (result == null || result.SkipVisualEffect) return;
            // Damage that shields stopped shows the shield texture, and all other damage shows the
            // armor texture.
            StartEffect(result.wasStoppedByShields ? EffectType.SHIELD : EffectType.ARMOR);
        }
    }

}
