using System.Collections;
using LORVEVEX.OuterSpace;
using UnityEngine;
// ReSharper disable CheckNamespace

namespace LORVEVEX.Effects
{
    /// <summary>
    /// Component for altering the camera when inside a nebula.
    /// Adds fog which is denser further away.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class NebulaCameraEffect : MonoBehaviour
    {
        #region Unity interface

        private IEnumerator Start()
        {
            // Waits until InsideNebula is assigned from outside, since the curves and Update need
            // it.
            while (this.insideNebula == null)
            {
                yield return new WaitForEndOfFrame();
            }

            // Curves are a function of distance to surface.
            this.effectCamera = GetComponent<Camera>();
            this.originalFarClipPlane = this.effectCamera.farClipPlane;
            this.originalExposure = RenderSettings.skybox.GetFloat(Exposure);

            // Long-ranger layers: go towards full greymysteriness.
            this.farClipPlaneCurve.AddKey(0, this.originalFarClipPlane);
            // Between depth 0 and 200 the far plane blends from the original to 400, then holds at
            // 400 past 200.
            this.farClipPlaneCurve.AddKey(FULL_EFFECT_DEPTH, TARGET_FAR_CLIP_PLANE);
            this.farClipPlaneCurve.postWrapMode = WrapMode.Clamp;

            // Low-emission environment: go towards night.
            this.exposureCurve.AddKey(0, this.originalExposure);
            // Exposure falls linearly to 0 at full depth and stays clamped there.
            this.exposureCurve.AddKey(FULL_EFFECT_DEPTH, 0);
            this.exposureCurve.postWrapMode = WrapMode.Clamp;
        }

        /// <summary>
        /// Restores the camera and the shared skybox material, which would otherwise keep the
        /// dimmed exposure after this component goes.
        /// </summary>
        private void OnDestroy()
        {
            // Close to the surface, apply no effects on camera.
            this.effectCamera.farClipPlane = originalFarClipPlane;
            // Close to the surface, apply no effects on camera.
            RenderSettings.skybox.SetFloat(Exposure, originalExposure);
        }

        /// <summary>
        /// Visibilitate forever!
        /// </summary>
        private void Update()
        {
            // Update stops driving the values during removal so the coroutine's fade isn't
            // overwritten each frame.
            if (this.isEffectBeingRemoved || this.effectCamera == null)
            {
                return;
            }

            this.effectCamera.farClipPlane = this.farClipPlaneCurve.Evaluate(this.insideNebula.DistanceToSurface);
            RenderSettings.skybox.SetFloat(Exposure, this.exposureCurve.Evaluate(insideNebula.DistanceToSurface));
        }

        #endregion Unity interface

        #region Functions

        /// <summary>
        /// Stop the effect. It will not immediately stop, but will fade out
        /// gradually over time.
        /// </summary>
        public void stopEffectThenDie()
        {
            if (!this.isEffectBeingRemoved)
            {
                // Guarded so repeated calls start only one fade coroutine.
                StartCoroutine(this.extendCameraRangeThenDie());
                this.isEffectBeingRemoved = true;
            }
        }

        /// <summary>
        /// Wait for a while. This is needed because the component should remove
        /// itself as soon as the warp ends - and the extension will still continue
        /// despite destruction.
        /// </summary>
        /// <returns>Coroutine enumerator.</returns>
        private IEnumerator extendCameraRangeThenDie()
        {
            // Grows the far plane by 20% every 0.1 seconds: from 400 to 2000 takes 9 steps, since
            // 400 * 1.2^9 is about 2064.
            while (this.effectCamera.farClipPlane < this.originalFarClipPlane)
            {
                // First extend the camera's farClipPlane. Then reduce the effects in
                // the skybox shader.
                this.effectCamera.farClipPlane *= 1.2f;
                var prevExposure = RenderSettings.skybox.GetFloat(Exposure);
                if (prevExposure < 1)
                {
                    // Exposure rises 0.1 per step, capped at 1.
                    RenderSettings.skybox.SetFloat(Exposure, Mathf.Min(1, prevExposure + .1f));
                }

                yield return new WaitForSeconds(.1f);
            }

            Destroy(this);
        }

        #endregion Functions

        #region Properties

        /// <summary>
        /// Inside nebula detector component to look at.
        /// </summary>
        public InsideNebula InsideNebula
        {
            get { return insideNebula; }
            set { insideNebula = value; }
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// The shader's property ID used for dimming the skybox.
        /// </summary>
        private static readonly int Exposure = Shader.PropertyToID("_Exposure");

        /// <summary>
        /// Target far clip plane.
        /// </summary>
        private const float TARGET_FAR_CLIP_PLANE = 400;

        /// <summary>
        /// How close to the surface (altitude) the camera should stop altering.
        /// </summary>
        private const float FULL_EFFECT_DEPTH = 200f;

        /// <summary>
        /// Original far clip plane.
        /// </summary>
        private float originalFarClipPlane;

        /// <summary>
        /// Original sky exposure.
        /// </summary>
        private float originalExposure;

        /// <summary>
        /// The effect is being removed slowly.
        /// </summary>
        private bool isEffectBeingRemoved;

        /// <summary>
        /// Far clip plane curve.
        /// </summary>
        private readonly AnimationCurve farClipPlaneCurve = new AnimationCurve();

        /// <summary>
        /// Exposure curve.
        /// </summary>
        private readonly AnimationCurve exposureCurve = new AnimationCurve();

        /// <summary>
        /// Camera to alter.
        /// </summary>
        private Camera effectCamera;

        /// <summary>
        /// Inside nebula detector to consult.
        /// </summary>
        private InsideNebula insideNebula;

        #endregion Fields
    }
}
