using System.Collections.Generic;
using System.Linq;
using LORVEVEX.ShipSystems.Equipment;
using JetBrains.Annotations;

namespace LORVEVEX.ShipHUD.ShipModDialogRelated
{
	public partial class ShipModDialog
	{
		private partial class PowerAnalysisStats
		{
			/// <summary>
			/// The fitted components of kind T as they would be with altComponent swapped in for
			/// componentToReplace (or added, when componentToReplace is null).
			/// </summary>
			private static List<T> FindComponentsWithReplacement<T>(List<EquipmentGridComponent> components, [CanBeNull] EquipmentGridComponent altComponent, [CanBeNull] EquipmentGridComponent componentToReplace)
			{
				var result = components.Where(c => c != componentToReplace).ToList();
				if (altComponent != null)
				{
					result.Add(altComponent);
				}
				return result.OfType<T>().ToList();
			}
		}
	}
}
