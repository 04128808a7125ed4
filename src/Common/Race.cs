/*
 * Factions an entity can belong to; the missile target search skips targets whose race equals the
 * owner's race.
 */
using Rewired;
using LORVEVEX.ShipSystems;
using System;
using LORVEVEX.DamageRelated;
using LORVEVEX.Utility;
using LORVEVEX.ShipSystems.Weapons;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace LORVEVEX.Common
{
    public enum Race
    {
        CELESTIAL_BODY,
        PLAYER,
        PIRATES,
        UNKNOWN,
    }
}
