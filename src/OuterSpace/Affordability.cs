/*
 * Three results of an affordability check: cannot afford, can afford only with a trade-in, or can
 * afford outright.
 */
using LORVEVEX.AI;
using LORVEVEX.AI.Orders;
using UnityEngine;
using UnityEngine.EventSystems;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.ShipSystems.Power;
using JetBrains.Annotations;
using UniRx;
using LORVEVEX.UnityExtensions;

namespace LORVEVEX.OuterSpace
{
    public enum Affordability
    {
        CannotAfford,
        CanAffordOnlyWithTradeIn,
        CanAfford
    }
}
