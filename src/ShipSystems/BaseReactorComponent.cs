/*
 * Exposes a reactor's power generator and its power storages and describes them for display.
 * Generation rate and fuel use come first, then the shared capacitor rows, then the base rows. It
 * can be compared only with other ReactorComponents.
 */
using System.Collections.Generic;
using LORVEVEX.Common;
using LORVEVEX.ShipHUD.ComponentStats;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.ShipSystems.Power;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.Serialization;

namespace LORVEVEX.ShipSystems
{
    public class BaseReactorComponent : EquipmentGridComponent,
                                        ReactorComponent
    {
        /// <summary>
        /// FormerlySerializedAs lets Unity load values saved under the old field name.
        /// </summary>
        [FormerlySerializedAs("_powerStorages")]
        [SerializeField]
        protected PowerStorage[] powerStorages;

        [FormerlySerializedAs("_powerGenerator")]
        [SerializeField]
        private PowerGenerator powerGenerator;

        public override List<ComponentToPrint> ComponentStats =>
            new List<ComponentToPrint>
            {
                ComponentToPrint.FloatValue(
                    "Generation rate",
                    c => c.As<BaseReactorComponent>().powerGenerator
                          .GenerationRate, formatter: TextFormatter.KiloWatts),
                ComponentToPrint.FloatValue(
                    "Fuel use",
                    c => c.As<BaseReactorComponent>().powerGenerator
                          .FuelUse, moreIsBetter: false, formatter: TextFormatter.LitersPerHour),
            }.Merge(BaseCapacitorComponent.CapacitorStats)
             .Merge(base.ComponentStats);

        public PowerGenerator PowerGenerator()
        {
            return powerGenerator;
        }

        /// <summary>
        /// Returns the array itself, so changes made through it alter this component's storages.
        /// </summary>
        public PowerStorage[] PowerStorages()
        {
            return powerStorages;
        }

        public override bool CanBeComparedTo(
            EquipmentGridComponent other) =>
            base.CanBeComparedTo(other) && other is ReactorComponent;
    }
}
