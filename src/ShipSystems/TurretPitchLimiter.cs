/*
 * Keeps a turret's pitch element out of the lower half of the base's orientation. canTurnTowards
 * accepts points whose local direction from the base has y above -0.1. limitPitch sets the
 * element's local pitch to 0 when its rotation lies within 90 degrees of pointing down along the
 * base, and to 270 when it lies more than 90 degrees from level-forward.
 */
using UnityEngine;

namespace LORVEVEX.ShipSystems
{
    public class TurretPitchLimiter : MonoBehaviour
    {
        public Transform pitchElement;

        public bool canTurnTowards(Vector3 position)
        {
            // The -0.1 margin still accepts points slightly below the base plane.
            return transform.InverseTransformPoint(position).normalized.y > -0.1;
        }

        public void limitPitch()
        {
            if (Quaternion.Angle(Quaternion.LookRotation(-transform.up, transform.forward), pitchElement.rotation) < 90f)
            {
                Quaternion localRotation = pitchElement.localRotation;
                Vector3 euler = localRotation.eulerAngles;
                euler.x = 0;
                pitchElement.localRotation = Quaternion.Euler(euler);
            }

            if (Quaternion.Angle(
                    Quaternion.LookRotation(transform.forward, transform.up), pitchElement.rotation) >
                90f)
            {
                Quaternion localRotation = pitchElement.localRotation;
                Vector3 localEuler = localRotation.eulerAngles;
                localEuler.x = 270f;
                pitchElement.localRotation = Quaternion.Euler(localEuler);
            }
        }
    }
}
