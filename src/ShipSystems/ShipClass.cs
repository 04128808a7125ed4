/*
 * Four serializable ship categories: fighter, destroyer, station and turret.
 */
using System;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.ShipSystems.Weapons;
using UnityEngine;

namespace LORVEVEX.ShipSystems
{
    [System.Serializable]
    public enum ShipClass
    {
        FIGHTER,
        DESTROYER,
        STATION,
        TURRET
    }
}
