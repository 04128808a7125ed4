using UnityEngine;

// ReSharper disable CheckNamespace

namespace LORVEVEX.DamageRelated
{
    /// <summary>
    /// Adapter implementation for the DamageFx object: DamageFx's methods and parameters are
    /// adapted to match the expectations made in the VehicleDamage class.
    /// </summary>
    [RequireComponent(typeof(DamageFX))]
    public class LorvevexDamageFXAdapter : MonoBehaviour
    {
        #region Unity interface

        private void Awake()
        {
            this.damageFX = GetComponent<DamageFX>();
        }

        private void Update()
        {
            // Set from the inspector to clear damage at runtime; it's cleared again after one
            // reset.
            if (this.doReset)
            {
                this.Reset();
                this.doReset = false;
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Calculates damage intensity and expected wetness level and wraps DamageFX's function call.
        /// </summary>
        /// <param name="point">Hit point.</param>
        /// <param name="damage">Amount of damage.</param>
        public void Hit(Vector3 point, float damage)
        {
            var intensity = this.sizeOverDamage.Evaluate(damage);
            // The same heat value is passed for both soot arguments of DamageFX.Hit.
            var soot = this.heatOverDamage.Evaluate(damage);
            var wetness = this.dirtOverDamage.Evaluate(damage);

            this.damageFX.Hit(point, intensity, wetness, soot, soot, 1f);
        }

        /// <summary>
        /// Resets the damage FX component.
        /// </summary>
        public void Reset()
        {
            this.damageFX.Clear();
        }

        public void HideDirt()
        {  
        }

        public void FlareUp()
        {
            // The hit radius comes from the mesh's bounds diagonal, so the flare covers the whole
            // object; a MeshRenderer is required.
            this.damageFX.Hit(Vector3.zero, this.GetComponent<MeshRenderer>().bounds.size.magnitude, 0f, .2f, .2f, 0f);
        }

        #endregion Functions

        #region Fields

        #region Inspector set

        /// <summary>
        /// Morphs damage amount to intensity range (0..1).
        /// </summary>
        [SerializeField]
        private AnimationCurve sizeOverDamage;

        /// <summary>
        /// Morphs damage into heat level.
        /// </summary>
        [SerializeField]
        private AnimationCurve heatOverDamage;

        /// <summary>
        /// Morphs damage into wetness factor.
        /// </summary>
        [SerializeField]
        private AnimationCurve dirtOverDamage;

        /// <summary>
        /// Should be reset on update.
        /// </summary>
        [SerializeField]
        private bool doReset;

        #endregion Inspector set

        /// <summary>
        /// Cached ID of the DamageFX's dirt property.
        /// </summary>
        private static readonly int DirtStrProperty = Shader.PropertyToID("_DirtStr");

        /// <summary>
        /// Damage FX to control.
        /// </summary>
        private DamageFX damageFX;

        #endregion Fields
    }
}
