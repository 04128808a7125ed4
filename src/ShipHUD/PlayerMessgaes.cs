/*
 * An empty component; Unity adds a PlayerShip to any object it is put on.
 */
using LORVEVEX.Controllers;
using LORVEVEX.DamageRelated;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.ShipHUD
{
    [RequireComponent(typeof(PlayerShip))]
    public class PlayerMessgaes : MonoBehaviour
    {
    }
}
