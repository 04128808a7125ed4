/*
 * Interfaces and enums describing ship equipment on grids. The hardpoint, power and gun interfaces
 * extend the empty marker EquipmentGridFunctionalComponent and require a GUI name through
 * IHasGuiName, while a reactor combines power generation and power storage. Gun components build
 * on power consumption, adding spread, cooldown, per-shot power drain, barrel and bullet data.
 */
using LORVEVEX.ShipSystems.Weapons;
using UnityEngine;
using LORVEVEX.Utility;
using System;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipSystems.Power;
using LORVEVEX.UnityExtensions;

namespace LORVEVEX.ShipSystems.Equipment
{
    public interface ConnectedObjectHost: EquipmentGridFunctionalComponent, IHasGuiName
    {
        HardpointType HardpointType { get;}

        HardpointSize HardpointSize { get; }

        Transform connectedObjectPrefab();

        Transform connectedObject();

        /// <summary>
        /// Takes the grid the object is spawned for and the transform passed as its parent.
        /// </summary>
        void SpawnConnectedObject(EquipmentGrid grid, Transform parent);

        Hardpoint Hardpoint { get; set; }
    }

    /// <summary>
    /// Extends neither the grid marker nor IHasGuiName, so a comms component is not an
    /// EquipmentGridFunctionalComponent.
    /// </summary>
    public interface CommsComponent
    {
        float transmitPower();

        Vector3 worldPosition();
    }

    /// <summary>
    /// Marks the functions a grid component can have; every equipment interface extends it.
    /// </summary>
    public interface EquipmentGridFunctionalComponent
    {
    }

    public interface PowerGeneratorComponent : EquipmentGridFunctionalComponent, IHasGuiName
    {
        LORVEVEX.ShipSystems.Power.PowerGenerator PowerGenerator();
    }

    /// <summary>
    /// A reactor both generates and stores power.
    /// </summary>
    public interface ReactorComponent : PowerGeneratorComponent, PowerStorageComponent
    {
    }

    public interface IHasGuiName
    {
        string GuiName { get; }
    }

    public interface IComponentConsumesPower : EquipmentGridFunctionalComponent, IHasGuiName
    {
        float ComponentPowerDrain { get; }
    }

    public interface GunComponent : IComponentConsumesPower, EquipmentGridFunctionalComponent, IHasGuiName
    {
        float MinSpread { get; }
        float MaxSpread { get; }
        Transform BulletPrefab { get; }
        float CooldownTime { get; }
        float PowerDrainedPerShot { get; }
        BulletData BulletData { get; }
        Transform Barrel { get; }
        /// <summary>
        /// Separate from the inherited GuiName, so a gun component carries two names.
        /// </summary>
        string GunGuiName { get; }
        Transform RayGunEffectPrefab { get; }
    }

    [Serializable]
    public enum GridComponentType
    {
        REACTOR,
        ENGINE,
        WARP_DRIVE,
        TURRET,
        GUN,
        ELECTRICAL,
        MECHANICAL
    }

    /// <summary>
    /// These two enums are the values a ConnectedObjectHost reports for its hardpoint.
    /// </summary>
    public enum HardpointSize { S, M, L }
    public enum HardpointType { Turret, Gun }


    /// <summary>
    /// Lists grid kinds, a separate enum from GridComponentType even where names overlap, so the
    /// two cannot be compared or cast without mapping.
    /// </summary>
    [Serializable]
    public enum EquipmentGridType
    {
        REACTOR,
        THRUSTER,
        WARP,
        TURRET,
        SHIELD,
        SENSOR,
        COMMS,
        GUN,
    }
}
