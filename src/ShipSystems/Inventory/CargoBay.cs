/*
 * Contract for a cargo hold that counts items per item type, reports used and free volume, and
 * puts or takes counts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORVEVEX.ShipSystems.Inventory{
	public interface CargoBay {
		Dictionary<CargoBayItem, int> ItemManifest{get;}
		float VolumeTaken{get;}
		float VolumeFree{get;}
		// fits how many.
		int HowManyCanStillFit(CargoBayItem item);
		void Put(CargoBayItem item, int count);
		void Take(CargoBayItem item, int count);
	}
}
