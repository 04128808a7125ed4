/*
 * Exposes a capacitor's serialized PowerStorage array through the PowerStorageComponent interface
 * and reports the summed capacity, charge rate and discharge rate of those storages as component
 * stats. Comparison is allowed only with other BaseCapacitorComponent instances that are not
 * PowerGeneratorComponent, and the capacitor stats are merged with whatever the base equipment
 * class reports.
 */
using System.Collections.Generic;
using LORVEVEX.Common;
using LORVEVEX.ShipHUD.ComponentStats;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.ShipSystems.Power;
using LORVEVEX.Utility;
using UnityEngine;
using UnityEngine.Events;
using UnityExtensions;

namespace LORVEVEX.ShipSystems
{
	public class BaseCapacitorComponent : EquipmentGridComponent, PowerStorageComponent, IHasComponentStats
	{
		[SerializeField] protected PowerStorage[] powerStorages;
		public PowerStorage[] PowerStorages()
		{
			return powerStorages;
		}

		/// <summary>
		/// A component that passes the base check and the capacitor type test is still rejected if
		/// it is a PowerGeneratorComponent.
		/// </summary>
		public override bool CanBeComparedTo(EquipmentGridComponent other)
		{
			return base.CanBeComparedTo(other)
			       && other is BaseCapacitorComponent
			       && !(other is PowerGeneratorComponent);
		}

		/// <summary>
		/// Shared static list in which each entry casts the printed component to
		/// PowerStorageComponent and sums one property over all of its storages; two storages with
		/// capacities 100 and 50 show 150 as "Combined storage".
		/// </summary>
		public static readonly List<ComponentToPrint> CapacitorStats = new List<ComponentToPrint>()
		{
			ComponentToPrint.FloatValue("Combined storage", c => c.As<PowerStorageComponent>().PowerStorages().SumOrZero(s => s.Capacity), null, true, false, TextFormatter.KiloJoules),
			ComponentToPrint.FloatValue("Max charge rate", c => c.As<PowerStorageComponent>().PowerStorages().SumOrZero(s => s.MaxSource), null, true, false, TextFormatter.KiloWatts),
			ComponentToPrint.FloatValue("Max discharge rate", c => c.As<PowerStorageComponent>().PowerStorages().SumOrZero(s => s.MaxDrain), null, true, false, TextFormatter.KiloWatts),
		};
		
		public override List<ComponentToPrint> ComponentStats
		{
			get
			{
				return CapacitorStats.Merge(base.ComponentStats);
			}
		}
	}
}
