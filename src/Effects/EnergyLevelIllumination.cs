using System.Collections;
using System.Linq;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Power;
using LORVEVEX.WarpStates;
using UnityEngine;

namespace LORVEVEX.Effects
{
    /// <summary>
    /// Makes the object's emission brighter or darker based on its ship's selected power storage's reading. 
    /// </summary>
    public class EnergyLevelIllumination : MonoBehaviour
    {
        #region Inspector set
        
        /// <summary>
        /// Name of power storage to monitor.
        /// </summary>
        public string connectedPowerStorageName = "Warp";

        /// <summary>
        /// True to fade well back to normal when entering a warp phase.
        /// </summary>
        public bool alwaysLightUpWhenInWarp = true;
        
        #endregion Inspector set

        #region Unity interface

        private void Start()
        {
            StartCoroutine(LateStart());
        }

        /// <summary>
        /// Deferred to the end of the first frame so sibling components have finished their own
        /// Start before storages and renderers are read.
        /// </summary>
        private IEnumerator LateStart()
        {
            yield return new WaitForEndOfFrame();

            // Get the children before replacing the materials.
            children = GetComponentsInChildren<MeshRenderer>();

            // Get rid of the old materials first.
            foreach (var child in children)
            {
                var oldMaterial = child.material;
                // Copies each material so emission changes stay on this object and don't alter the
                // shared asset used by other renderers.
                child.material = new Material(oldMaterial);
            }

            // Get how much charge the storage provides now.
            powerSystem = GetComponentInParent<PowerSystem>();
            // Find returns null when no storage has the configured name; the illumination then
            // stays at 0.
            powerStorage = powerSystem.Storages.Find(p => p.Name == this.connectedPowerStorageName);

            // Listen to the given storage's events.
            if (this.alwaysLightUpWhenInWarp)
            {
                // Only subscribed when the flag is set, so the override below is never applied
                // otherwise.
                GetComponentInParent<Steering>().RaiseWarpStateEvent += this.HandleWarpStateEvent;
            }
        }

        /// <summary>
        /// Write the calculated value to all children's material.
        /// </summary>
        private void Update()
        {
            if (children == null)
            {
                return;
            }

            var realValue = this.CalculateColorValue();
            var realValueAsColor = new Color(realValue, realValue, realValue);

            foreach (var meshRenderer in children.Where(c => c != null))
            {
                meshRenderer.material.SetColor(EmissionColor, realValueAsColor);
            }
        }

        #endregion Unity interface

        #region Functions

        /// <summary>
        /// Calculate current emission color, encorporating override.
        /// </summary>
        /// <returns>New emission color.</returns>
        private float CalculateColorValue()
        {
            // While an override is set it wins over the stored energy reading.
            return this.valueOverride ?? this.CalculateActualColorValue();
        }

        /// <summary>
        /// Calculate current emission color without overrides.
        /// </summary>
        /// <returns>New emission color</returns>
        private float CalculateActualColorValue()
        {
            if (this.powerSystem == null || this.powerStorage == null)
            {
                return 0;
            }

            return this.powerStorage.RelativeCurrentPowerLevel();
        }

        /// <summary>
        /// Handle the ship's warp phase change.
        /// </summary>
        /// <param name="sender">Warp phase handler.</param>
        /// <param name="event">Event with data.</param>
        private void HandleWarpStateEvent(object sender, WarpStateEvent @event)
        {
            if (@event is EnterWarpEvent)
            {
                // Set illumination to full.
                this.valueOverride = 1;
            }
            else if (@event is BeginWarpDecelerationEvent || @event is WarpAbortedEvent)
            {
                // Fade back to normal.
                StartCoroutine(FadeOutOverride());
            }
        }

        /// <summary>
        /// Gradually fade to normal brightness. This is compared to the actual brightness
        /// per frame. If the actual brightness surpasses the fading value, then override
        /// is no longer active.
        /// </summary>
        /// <returns>Coroutine</returns>
        private IEnumerator FadeOutOverride()
        {
            while (this.valueOverride.HasValue)
            {
                // Ends the override once it is within one step of the real value, e.g. override
                // 0.62 against reading 0.618.
                if (Mathf.Abs(this.valueOverride.Value - this.CalculateActualColorValue()) <= 0.005f)
                {
                    this.valueOverride = null;
                    yield break;
                }

                // Steps 0.005 per frame toward the real reading, so a drop from 1 to 0.4 takes
                // about 120 frames.
                var deltaForValueOverride = this.CalculateActualColorValue() > this.valueOverride.Value ? 1f : -1f;
                this.valueOverride += deltaForValueOverride * 0.005f;
                yield return new WaitForEndOfFrame();
            }
        }

        #endregion Functions

        #region Fields

        /// <summary>
        /// The renderer's material's ID.
        /// </summary>
        private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

        /// <summary>
        /// Mesh renderers whose _EmissionColor to write.
        /// </summary>
        private MeshRenderer[] children;

        /// <summary>
        /// Power system to look at.
        /// </summary>
        private PowerSystem powerSystem;

        /// <summary>
        /// Power storage whose pwoer level is being displayed
        /// </summary>
        private InstalledPowerStorage powerStorage;

        /// <summary>
        /// Override for the power level. Used when entering or exiting a warp.
        /// </summary>
        private float? valueOverride;

        #endregion Fields
    }
}
