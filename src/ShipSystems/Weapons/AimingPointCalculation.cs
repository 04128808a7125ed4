/*
 * Holds the result of an aiming prediction: whether the target is in range, the predicted target
 * and bullet positions, and a local-space error whose x and y form the deflection.
 */
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.ShipSystems.Weapons {
    public struct AimingPointCalculation {
        public bool isInRange;
        public Vector3 targetPredictedPosition;
        public Vector3 bulletPredictedPosition;
        public Vector3 errorInLocalCoordinates;

        public Vector2 deflection => errorInLocalCoordinates.WithoutZ();
        public string debugInfo => $"isInRange: {isInRange}, deflection: ${deflection}";
    }
}
