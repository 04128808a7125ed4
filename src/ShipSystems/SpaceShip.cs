/*
 * Gathers a ship's sibling components into one object that other code reads through properties,
 * and keeps the ship listed in the shared space-ship registry while it exists. Awake caches each
 * component once, Start registers the ship and OnDestroy removes it, so the cached references are
 * set before registration. NoiseBlip is a separate immutable value pairing a position and fade
 * time with an optional target and a random eight-character name.
 */
using LORVEVEX.Common;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipHUD;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.ShipSystems.Power;
using LORVEVEX.ShipSystems.Weapons;
using LORVEVEX.Utility;
using JetBrains.Annotations;
using UnityEngine;

namespace LORVEVEX.ShipSystems
{
    public struct NoiseBlip
    {
        public NoiseBlip(Vector3 position, float fadeTime, [CanBeNull] GameObject target)
        {
            Position = position;
            FadeTime = fadeTime;
            Target = target;
            // A new name is drawn on each construction, so two blips built from identical
            // arguments still carry different names.
            Name = RandomString.Create(8);
        }

        public Vector3 Position { get; }
        public float FadeTime { get; }
        public string Name { get; }

        [CanBeNull]
        public GameObject Target { get; }
    }

    /// <summary>
    /// These attributes make Unity add the listed components when the script is attached, so their
    /// lookups in Awake find them; Sensor and EquipmentGrids are not listed, so those lookups can
    /// return null.
    /// </summary>
    [RequireComponent(typeof(Damage))]
    [RequireComponent(typeof(DamageOverlayData))]
    [RequireComponent(typeof(PowerSystem))]
    [RequireComponent(typeof(RadarTarget))]
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(Steering))]
    [RequireComponent(typeof(Targeting))]
    public class SpaceShip : MonoBehaviour
    {
        [SerializeField] Transform prefab;
        [SerializeField] SpaceShip flagShip;
        Damage damage;
        DamageOverlayData damageOverlayData;
        PowerSystem powerSystem;
        RadarTarget radarTarget;
        Rigidbody myRigidbody;

        // Null when the ship has no sensor component.
        [CanBeNull] Sensor sensor;
        Steering steering;
        Targeting targeting;
        EquipmentGrids grids;

        public Damage Damage => damage;
        public DamageOverlayData DamageOverlayData => damageOverlayData;
        [CanBeNull] public Guns Guns => steering.MyGuns.OrDefault;
        public PowerSystem PowerSystem => powerSystem;
        public RadarTarget RadarTarget => radarTarget;
        public Rigidbody Rigidbody => myRigidbody;
        [CanBeNull] public Sensor Sensor => sensor;
        public Steering Steering => steering;
        public Targeting Targeting => targeting;
        public EquipmentGrids Grids => grids;
        public Transform Prefab => prefab;
        public SpaceShip FlagShip { get => flagShip; set => flagShip = value; }

        void Awake()
        {
            damage = GetComponent<Damage>();
            damageOverlayData = GetComponent<DamageOverlayData>();
            powerSystem = GetComponent<PowerSystem>();
            radarTarget = GetComponent<RadarTarget>();
            myRigidbody = GetComponent<Rigidbody>();
            sensor = GetComponent<Sensor>();
            steering = GetComponent<Steering>();
            targeting = GetComponent<Targeting>();
            grids = GetComponent<EquipmentGrids>();
        }

        void Start()
        {
            // With no EntityManagers instance the ship is not registered, and OnDestroy skips
            // unregistering under the same check.
            if (EntityManagers.Instance != null)
                EntityManagers.Instance.spaceShips.Register(this);
        }

        void OnDestroy()
        {
            if (EntityManagers.Instance != null)
                EntityManagers.Instance.spaceShips.Unregister(this);
        }
    }
}
