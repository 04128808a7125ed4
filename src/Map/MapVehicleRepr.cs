/*
 * Map-side record for one vehicle: its UI image, selection and bounding-box flags, world size, and
 * an optional known object that may be null. Only Image is fixed after construction.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace LORVEVEX.Map {
    public class MapVehicleRepr {
        public Image Image { get; }
        public bool IsSelected { get; set; }
        public bool IsInBoundingBox { get; set; }
        public Vector2 WorldSize { get; set; }
        [CanBeNull]
        public ShipSystems.KnownObject KnownObject { get; set; }

        public MapVehicleRepr(
            Image image,
            [CanBeNull] ShipSystems.KnownObject knownObject
        ) {
            Image = image;
            KnownObject = knownObject;
        }
    }
}
