/*
 * Holds warp-coil settings for two modes. Encounter mode has a top warp speed, an acceleration
 * distance, the drain at full warp, and the power storages the coil offers as a
 * PowerStorageComponent. Galaxy mode has a top speed, a cruise speed and a curve of power drain by
 * speed. Method-style getters return each value. ComponentStats adds warp speed and power drain
 * rows to the base component's rows.
 */
using System;
using LORVEVEX.ShipHUD.ComponentStats;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.ShipSystems.Power;
using UnityEngine;
using LORVEVEX.Common;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;

namespace LORVEVEX.ShipSystems
{
    public class BaseWarpcoilComponent : EquipmentGridComponent, WarpcoilComponent, PowerStorageComponent
    {
        [Header("Encounter mode")]
        [SerializeField] public float _warpMaxSpeed;
        [SerializeField] public float _warpAccelerationDistance;
        [SerializeField] public float _powerDrainAtFullWarp;
        [SerializeField] public PowerStorage[] _warpPowerStorages;

        [Header("Galaxy mode")]
        [SerializeField] public float _galaxyMaxSpeed;
        [SerializeField] private AnimationCurve _powerDrainAtSpeed;
        [SerializeField] private float _galaxyCruiseSpeed;
        
        public override System.Collections.Generic.List<ComponentToPrint> ComponentStats =>
            ListExtensions.Merge(
                new System.Collections.Generic.List<ComponentToPrint>
                {
                    ComponentToPrint.FloatValue("Warp speed", c => c.As<BaseWarpcoilComponent>()._warpMaxSpeed),
                    ComponentToPrint.FloatValue("Power drain", c => c.As<BaseWarpcoilComponent>()._powerDrainAtFullWarp, null, false)
                }, base.ComponentStats);

        public float warpMaxSpeed()
        {
            return _warpMaxSpeed;
        }

        public float warpAccelerationDistance()
        {
            return _warpAccelerationDistance;
        }

        public float powerDrainAtFullWarp()
        {
            return _powerDrainAtFullWarp;
        }

        /// <summary>
        /// Speed rises linearly with the power supplied and is capped at the top warp speed. With a
        /// full-warp drain of 50 and a top speed of 200, power 25 gives 0.5 * 200 = 100. Power 80
        /// is clamped to a ratio of 1 and gives 200.
        /// </summary>
        public float speedAtGivenPower(float power)
        {
            return Math.Min(1f, power / _powerDrainAtFullWarp) * warpMaxSpeed();
        }

        /// <summary>
        /// The curve is only handed out here; this class never evaluates it.
        /// </summary>
        public AnimationCurve powerDrainAtSpeedMod()
        {
            return _powerDrainAtSpeed;
        }

        public float galaxyMaxSpeed()
        {
            return _galaxyMaxSpeed;
        }

        public float galaxyCruiseSpeed()
        {
            return _galaxyCruiseSpeed;
        }

        public PowerStorage[] PowerStorages()
        {
            return _warpPowerStorages;
        }

        /// <summary>
        /// Reports the drain at full warp as the component's drain.
        /// </summary>
        public float ComponentPowerDrain => _powerDrainAtFullWarp;
    }
}
