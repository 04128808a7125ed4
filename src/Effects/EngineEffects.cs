using System.Collections.Generic;
using LORVEVEX.ShipSystems;
using UnityEngine;

// ReSharper disable CheckNamespace

namespace LORVEVEX.Effects
{
    /// <summary>
    /// Adjusts the effects emitted from the ship's engine.
    /// </summary>
    public class EngineEffects : MonoBehaviour
    {
        #region Inspector set

        /// <summary>
        /// Particle system's min speed value.
        /// </summary>
        public float particlesMinSpeed = 1f;

        /// <summary>
        /// Particle system max speed value.
        /// </summary>
        public float particlesMaxSpeed = 5f;

        /// <summary>
        /// Particle system's particles' min lifetime.
        /// </summary>
        public float particlesMinLifetime = .1f;

        /// <summary>
        /// Maximum lifetime of the particles.
        /// </summary>
        public float particlesMaxLifetime = .4f;

        /// <summary>
        /// Minimum range for lights.
        /// </summary>
        public float lightMinRange = 0.5f;

        /// <summary>
        /// Maximum range for lights.
        /// </summary>
        public float lightMaxRange = 1.5f;

        /// <summary>
        /// How fast to change the light and particle effects.
        /// </summary>
        public float transitionSpeed = 0.1f;

        /// <summary>
        /// Max pitch of the sound.
        /// </summary>
        public float maxSoundPitch = 1.5f;

        /// <summary>
        /// Min pitch of the sound.
        /// </summary>
        public float minSoundPitch = .5f;

        /// <summary>
        /// Illumination renderer.
        /// </summary>
        public MeshRenderer illuminationRenderer;
        
        #endregion Inspector set

        #region Unity interface

        private void Start()
        {
            // Steering is required in a parent; Update dereferences it without a null check.
            this.steering = GetComponentInParent<Steering>();
            this.audioSource = GetComponent<AudioSource>();

            // Every child transform gets an entry even with neither light nor particles; the null
            // checks in Update skip those.
            foreach (var transform in transform.GetComponentsInChildren<Transform>())
            {
                var light = transform.GetComponent<Light>();
                if (light != null)
                {
                    light.range = this.lightMinRange;
                }

                var pe = transform.GetComponent<ParticleSystem>();
                if (pe != null)
                {
                    var main = pe.main;
                    main.startSpeed = particlesMinSpeed;
                    main.startLifetime = particlesMinLifetime;
                }

                this.effects.Add(new Effect { Light = light, ParticleSystem = pe });
            }

            // Create a new material instance and turn the lights off.
            if (this.illuminationRenderer != null)
            {
                this.illuminationRenderer.material = new Material(this.illuminationRenderer.material);
                this.illuminationRenderer.material.SetColor("_EmissionColor", new Color());
            }
        }

        private void Update()
        {
            if (!this.steering.enabled)
            {
                return;
            }

            // Transition towards 1 if direction is towards thrust direction, towards 0 if opposite.          
            var delta = 0f;
            // The transition value chases the throttle at transitionSpeed per second, in both
            // directions, clamped to 0..1.
            if (steering.effectiveEngineThrottle() > this.transitionValue)
            {
                delta = this.transitionSpeed;
            }
            else if (this.transitionValue > 0)
            {
                delta = -this.transitionSpeed;
            }

            // Scaling by deltaTime makes the ramp frame-rate independent: at 0.1 a full 0 to 1
            // ramp takes 10 seconds.
            delta *= Time.deltaTime;

            // Only modify light values if change has been made.
            if (delta > 0 || delta < 0)
            {
                this.transitionValue = Mathf.Clamp(this.transitionValue + delta, 0f, 1f);

                foreach (var effect in this.effects)
                {
                    if (effect.Light != null)
                    {
                        var color = effect.Light.color;
                        // Linear interpolation: transition 0.5 gives range 0.5 + 0.5 * 1.0 = 1.0
                        // with the defaults.
                        effect.Light.range = this.lightMinRange + this.transitionValue * (this.lightMaxRange - this.lightMinRange);
                        effect.Light.color = new Color(color.r, color.g, color.b, this.transitionValue);
                    }

                    if (effect.ParticleSystem != null)
                    {
                        var main = effect.ParticleSystem.main;
                        main.startSpeed = this.particlesMinSpeed + this.transitionValue * (this.particlesMaxSpeed - this.particlesMinSpeed);
                        main.startLifetime = this.particlesMinLifetime + this.transitionValue * (this.particlesMaxLifetime - this.particlesMinLifetime);
                    }
                }

                if (this.illuminationRenderer != null)
                {
                    var emissionValue = new Color(this.transitionValue, this.transitionValue, this.transitionValue);
                    this.illuminationRenderer.material.SetColor("_EmissionColor", emissionValue);
                }
            }

            // Adjust sound pitch.
            if (this.audioSource != null)
            {
                // With the defaults, transition 0.5 gives pitch 1.0.
                this.audioSource.pitch = this.minSoundPitch + this.transitionValue * (this.maxSoundPitch - this.minSoundPitch);
            }
        }

        #endregion Unity interface

        #region Fields

        /// <summary>
        /// Minimum value for light and particle system effects.
        /// </summary>
        private const float MIN = 0f;

        /// <summary>
        /// Light and particle effects.
        /// </summary>
        private List<Effect> effects = new List<Effect>();

        /// <summary>
        /// Current value of transition.
        /// </summary>
        private float transitionValue;

        /// <summary>
        /// Associated steering component.
        /// </summary>
        private Steering steering;

        /// <summary>
        /// Audio source component.
        /// </summary>
        private AudioSource audioSource;

        #endregion Fields

        /// <summary>
        /// Collection of light and particle system cell.
        /// </summary>
        private class Effect
        {
            /// <summary>
            /// Light.
            /// </summary>
            public Light Light;

            /// <summary>
            /// Particle system.
            /// </summary>
            public ParticleSystem ParticleSystem;
        }
    }
}
