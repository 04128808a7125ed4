using LORVEVEX.Controllers;
using LORVEVEX.ShipSystems;
using UnityEngine;

// ReSharper disable CheckNamespace

namespace LORVEVEX.Effects
{
    /// <summary>
    /// Checks the object's steering component and generates debris when approaching a reference body/orbit helper.
    /// Excess debris must be destroyed with the steering component.
    /// </summary>
    public class DebrisGenerator : MonoBehaviour
    {
        /// <summary>
        /// Steering component to look at.
        /// </summary>
        private Steering steering;

        /// <summary>
        /// Particle ssytem's original count of max particles.
        /// </summary>
        private int originalMaxParticles;

        /// <summary>
        /// Save original count of max particles.
        /// </summary>
        private void Start()
        {
            // Cached once so Update can restore the full count after zeroing it.
            this.originalMaxParticles = this.GetComponent<ParticleSystem>().main.maxParticles;
        }

        /// <summary>
        /// Register the ship's steering component if not already.
        /// </summary>
        private void Update()
        {
            // Waits until the parent camera control has a target; no debris settings change until
            // a steering component is found.
            if (steering == null)
            {
                if (GetComponentInParent<StarshipCameraControl>() != null && GetComponentInParent<StarshipCameraControl>().Target != null)
                {
                    steering = GetComponentInParent<StarshipCameraControl>().Target.GetComponent<Steering>();
                }

                return;
            }

            var main = GetComponent<ParticleSystem>().main;
            // Particles simulate relative to the reference body so debris moves with it, and fall
            // back to world space when there is none.
            if (this.steering.referenceBodyOrOribtHelper() != null)
            {
                main.simulationSpace = ParticleSystemSimulationSpace.Custom;
                main.customSimulationSpace = this.steering.referenceBodyOrOribtHelper().transform;
            }
            else
            {
                main.simulationSpace = ParticleSystemSimulationSpace.World;
                main.customSimulationSpace = null;
            }

            // Zero out instant.
            main.maxParticles = steering.getVelocityRelativeToVelocityLimit() < 0.01f ? 0 : this.originalMaxParticles;
        }
    }
}
