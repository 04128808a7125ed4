/*
 * Tracks a ship's comms equipment: on Start it registers with the EntityManagers comms registry
 * when an instance exists, finds the eldest RadarTarget above it and starts a coroutine that
 * refreshes local noise, and on destroy it unregisters. Links are written into both components'
 * lists at once, so each side of a pair sees the other. Equality and hashing go by the GameObject,
 * and the link list uses that same equality when checking or removing a link.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Common;
using LORVEVEX.OuterSpace;
using LORVEVEX.ShipHUD.ComponentStats;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using JetBrains.Annotations;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.ShipSystems
{
    public class BaseCommsComponent : EquipmentGridComponent, CommsComponent
    {
        public event EventHandler<BaseCommsComponent> RaiseNetworkChangeEvent;

        [SerializeField]
        public float _transmitPower;

        private BaseCommsComponent network;

        public virtual BaseCommsComponent Network
        {
            get { return network; }
            set
            {
                // The event fires before the field is written, so a handler reading Network still
                // sees the old value and gets the new one as its argument.
                RaiseNetworkChangeEvent?.Invoke(this, value);
                network = value;
            }
        }

        private readonly List<BaseCommsComponent> links =
            new List<BaseCommsComponent>();

        private RadarTarget myRadarTarget;
        private float localNoiseFromSpecialConditions;

        public float LocalNoiseFromSpecialConditions =>
            localNoiseFromSpecialConditions;

        private Sensor mySensor;
        private DebugLogger log;

        public IEnumerable<BaseCommsComponent> Links => links;

        /// <summary>
        /// Reads the RadarTarget found in Start, so it relies on Start having run.
        /// </summary>
        public Race Race => myRadarTarget.race;

        /// <summary>
        /// Uses the name of the transform's grandparent, with OrElse supplying this object's own
        /// name when that chain yields nothing.
        /// </summary>
        public string DebugName => transform
                                  .Select(t => t.parent)
                                  .Select(t => t.parent)
                                  .Select(t => t.name)
                                  .OrElse(name);

        [CanBeNull]
        public Sensor Sensor
        {
            get
            {
                // Unity's null check also matches a destroyed Sensor, so the search runs again in
                // that case, and on every access while no Sensor is found.
                if (mySensor == null)
                {
                    mySensor = transform.GetEldestComponentInParents<Sensor>();
                }

                return mySensor;
            }
        }

        public override string ToString()
        {
            return DebugName + " (" + base.ToString() + ")";
        }

        private void OnDestroy()
        {
            if (EntityManagers.Instance != null)
            {
                EntityManagers.Instance.commsComponents.Unregister(this);
            }
        }

        private void Start()
        {
            log = new DebugLogger("CommsComponent (" + name + ")");

            if (EntityManagers.Instance != null)
            {
                EntityManagers.Instance.commsComponents.Register(this);
            }

            myRadarTarget =
                transform.GetEldestComponentInParents<RadarTarget>();

            StartCoroutine(SlowUpdate());
        }

        private IEnumerator SlowUpdate()
        {
            while (true)
            {
                // The first pass runs as soon as Start launches the coroutine, and after that the
                // value is at most five seconds old; with no special conditions at the point the
                // sum is 0.
                localNoiseFromSpecialConditions = SpecialConditions
                    .SpecialConditionsForPoint(transform.position)
                    .Sum(sc => sc.NoiseAtPoint(transform.position));

                yield return new WaitForSeconds(5);
            }
        }

        public override List<ComponentToPrint> ComponentStats =>
            new List<ComponentToPrint>
            {
                ComponentToPrint.FloatValue("Transmit power",
                                            c => c.As<BaseCommsComponent>()
                                                  ._transmitPower),
            }.Merge(base.ComponentStats);

        public float transmitPower()
        {
            return _transmitPower;
        }

        public Vector3 worldPosition()
        {
            return transform.position;
        }

        public bool HasLinkTo(BaseCommsComponent other)
        {
            return links.Contains(other);
        }

        /// <summary>
        /// Nothing checks for duplicates: linking the same pair twice stores it twice in each list,
        /// and one BreakLink then removes only one copy from each side.
        /// </summary>
        public void EstablishLink(BaseCommsComponent other)
        {
            links.Add(other);
            other.links.Add(this);
        }

        public void BreakLink(BaseCommsComponent other)
        {
            links.Remove(other);
            other.links.Remove(this);
        }

        /// <summary>
        /// Two comms components on the same GameObject count as equal, so HasLinkTo and BreakLink
        /// treat them as the same link.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is BaseCommsComponent otherComm)
            {
                return gameObject.Equals(otherComm.gameObject);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return gameObject.GetHashCode();
        }
    }
}
