/*
 * Reacts to the player ship crossing a nebula shape's trigger, as relayed by NebulaShape. On entry
 * it gives the ship an InsideNebula tracker bound to that shape, makes sure the starship camera
 * carries a NebulaCameraEffect bound to that tracker, and marks child starfield localizers as
 * inside. On exit it asks the effect to stop, removes the tracker and clears the localizers. Radar
 * targets on the nebula are hidden from the map at start.
 */
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.Controllers;
using LORVEVEX.Effects;
using UnityEngine;

namespace LORVEVEX.OuterSpace
{
    public class Nebula : MonoBehaviour
    {
        private void Start()
        {
            GetComponents<RadarTarget>().ToList().ForEach(rt => { rt.DontShowOnMap = true; });
        }

        public void TriggerEnter(Collider other, NebulaShape shape)
        {
            // Colliders on child objects of the ship count too, and anything without a PlayerShip
            // parent is ignored.
            var playerShip = other.GetComponentInParent<PlayerShip>();
            if (playerShip == null)
            {
                return;
            }

            // An existing tracker keeps its original shape, so entering a second shape while still
            // inside the first does not rebind it.
            var insideNebula = playerShip.GetComponent<InsideNebula>();
            if (insideNebula == null)
            {
                insideNebula = playerShip.gameObject.AddComponent<InsideNebula>();
                insideNebula.NebulaShape = shape;
            }
            
            var cam = Utility.EntityManagers.Instance.starshipCameraControl.Camera;
            var nebulaEffect = cam.GetComponent<NebulaCameraEffect>();
            // The camera effect is bound to the ship's InsideNebula; an effect still fading out for an
            // earlier one is removed at once, so it restores the camera before the new effect starts.
            if (nebulaEffect != null && nebulaEffect.InsideNebula != insideNebula)
            {
                DestroyImmediate(nebulaEffect);
                nebulaEffect = null;
            }
            if (nebulaEffect == null)
            {
                nebulaEffect = cam.gameObject.AddComponent<NebulaCameraEffect>();
                nebulaEffect.InsideNebula = insideNebula;
            }

            foreach (var localizer in transform.GetComponentsInChildren<StarfieldInfiniteLocalizer>())
            {
                localizer.IsInside = true;
            }
        }

        public void TriggerExit(Collider other)
        {
            var playerShip = other.GetComponentInParent<PlayerShip>();
            if (playerShip == null)
            {
                return;
            }

            var nebulaEffect = Utility.EntityManagers.Instance.starshipCameraControl.Camera.gameObject.GetComponent<NebulaCameraEffect>();
            if (nebulaEffect != null)
            {
                // Exit asks the effect to wind down instead of removing it, which is why a later
                // entry may find a leftover effect to replace.
                nebulaEffect.stopEffectThenDie();
            }
            
            if (playerShip.GetComponent<InsideNebula>() != null)
            {
                Destroy(playerShip.GetComponent<InsideNebula>());
            }

            foreach (var localizer in transform.GetComponentsInChildren<StarfieldInfiniteLocalizer>())
            {
                localizer.IsInside = false;
            }
        }
    }
}
