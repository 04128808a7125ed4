/*
 * Keeps, for each comms network, a de-duplicated list of KnownObjects alongside the base manager's
 * full registry. In these lists an entry for a RadarTarget is replaced by one with a better
 * detection status rather than joined by it. Register and Unregister feed InsertAndDeDuplicate and
 * RemoveAndDeDuplicate, while the comms network handlers re-key, merge, split or drop the
 * per-network lists as the topology changes. OnDetectionStatusChange updates a list and then walks
 * the originating node's network to tell each sensor. RegisterWithCommsNetwork has to run before
 * any notification, because the walk goes through the stored commsNetwork.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using LORVEVEX.ShipSystems;
using LORVEVEX.ShipSystems.Comms;
using JetBrains.Annotations;

namespace LORVEVEX.Utility
{
	public class KnownObjectEntityManager : EntityManager<KnownObject>
	{
		/// <summary>
		/// Network whose events are subscribed and through which notifications walk; it is set by
		/// RegisterWithCommsNetwork.
		/// </summary>
		private CommsNetwork commsNetwork;

		#region API: Registration & Unregistration

		public override void Register(KnownObject ko)
		{
			// Objects without an owner are neither de-duplicated nor registered in the base
			// manager.
			if (ko.Owner == null)
				return;

			InsertAndDeDuplicate(ko);

			base.Register(ko);
		}

		public override void Unregister(KnownObject ko)
		{
			// During shutdown nothing is removed, so the lists and the base registry are left as
			// they are.
			if (isQuitting)
				return;
			if (ko.Owner == null)
				return;

			RemoveAndDeDuplicate(ko);

			base.Unregister(ko);
		}

		#endregion

		#region API: Querying

		/// <summary>
		/// Returns the stored list itself, so callers see later changes; an unknown network gets a
		/// fresh empty list that is not stored.
		/// </summary>
		public List<KnownObject> DeDuplicatedByNetwork(BaseCommsComponent network)
		{
			if (itemsByNetwork.ContainsKey(network))
				return itemsByNetwork[network];
			return new List<KnownObject>();
		}

		#endregion

		#region PIMPL: Registration
		/// <summary>
		/// Keyed by the component the owner reports as its Network; each list holds the entries
		/// that represent their targets on that network.
		/// </summary>
		private readonly Dictionary<BaseCommsComponent, List<KnownObject>> itemsByNetwork = new Dictionary<BaseCommsComponent, List<KnownObject>>();

		/// <summary>
		/// Returns null while quitting, when the object has no owner, or when the owner reports no
		/// network; otherwise it returns the list for the owner's network, creating and storing an
		/// empty one on first use.
		/// </summary>
		[CanBeNull]
		private List<KnownObject> SelectListFor(KnownObject ko, bool isRemoving = false)
		{
			if (isQuitting)
				return null;
			if (ko.Owner == null)
				return null;
			var currentNetwork = ko.Owner.Network;
			if (currentNetwork == null)
				return null;
			if (!itemsByNetwork.ContainsKey(currentNetwork))
				itemsByNetwork[currentNetwork] = new List<KnownObject>();

			var listToUse = itemsByNetwork[currentNetwork];

			return listToUse;
		}

		/// <summary>
		/// listOverride lets the merge handler insert into the surviving network's list instead of
		/// the one chosen from the object's owner.
		/// </summary>
		private void InsertAndDeDuplicate(KnownObject koToInsert, List<KnownObject> listOverride = null)
		{
			var list = listOverride ?? SelectListFor(koToInsert);
			if (list == null)
				return;
			if (list.Contains(koToInsert)) // this can be caused by bad logic with on detectionStatus change when upgrading
				return;

			// get list and all "duplicates"
			var ko = list.FirstOrDefault(ko_ => ko_.RadarTarget == koToInsert.RadarTarget);
			// Example: the list holds A for target T with status S, and B for T is inserted; A
			// stays and B is dropped if B's status equals S or IsBetterStatus(S, B's status)
			// holds; otherwise A is removed and B takes its place.
			if (ko != null)
			{
				if (ko.CurrentStatus == koToInsert.CurrentStatus ||
				    Sensor.IsBetterStatus(ko.CurrentStatus, koToInsert.CurrentStatus))
					return;
				list.Remove(ko);
			}

			// Add this entry
			list.Add(koToInsert);
		}

		/// <summary>
		/// Removes the entry from its network list and, if it was there, refills the slot for that
		/// target from the base registry.
		/// </summary>
		private void RemoveAndDeDuplicate(KnownObject koToRemove)
		{
			var list = SelectListFor(koToRemove, true);
			if (list == null)
				return;
			if (!list.Contains(koToRemove))
				return;

			list.Remove(koToRemove);

			// base.Unregister has not run yet, so items still contains koToRemove and must be
			// excluded; among the remaining same-network entries for a target that is not
			// destroyed, the highest StatusOrdinal wins.
			var otherKo = items.Where(ko => ko != koToRemove && ko.RadarTarget == koToRemove.RadarTarget
			                                                 && !ko.RadarTarget.IsDestroyed
			                                                 && ko.Network == koToRemove.Network
			                                                 )
				.OrderByDescending(ko => Sensor.StatusOrdinal(ko.CurrentStatus))
				.FirstOrDefault();
			if (otherKo != null)
				list.Add(otherKo);
		}
		#endregion

		#region PIMPL: Comms Network Events Forwarded By ComputerPanel
		/// <summary>
		/// Handlers are attached only when the network differs from the stored one, so repeated
		/// calls with the same network do not subscribe twice.
		/// </summary>
		public void RegisterWithCommsNetwork(CommsNetwork network)
		{
			if (commsNetwork != network)
			{
				commsNetwork = network;
				network.RaiseMergeEvent += OnNetworkMerge;
				network.RaiseReRootEvent += OnNetworkReRoot;
				network.RaiseNetworkWasSplitEvent += OnNetworkWasSplit;
				network.RaiseNetworkDestroyedEvent += OnNetworkDestroyed;
			}
		}

		/// <summary>
		/// The list moves to the new root key unchanged; with no list under the old root nothing
		/// happens.
		/// </summary>
		private void OnNetworkReRoot(object sender, NetworkReRootEvent e)
		{
			if (itemsByNetwork.ContainsKey(e.oldRoot))
			{
				itemsByNetwork[e.newRoot] = itemsByNetwork[e.oldRoot];
				itemsByNetwork.Remove(e.oldRoot);
			}
		}

		private void OnNetworkMerge(object sender, NetworkMergeEvent e)
		{
			// nothing to merge over
			if (!itemsByNetwork.ContainsKey(e.networkToBeMerged))
				return;
			if (!itemsByNetwork.ContainsKey(e.networkToMergeWith))
				itemsByNetwork[e.networkToMergeWith] = new List<KnownObject>();

			var objectsToBeMerged = itemsByNetwork[e.networkToBeMerged];
			var listToMergeWith = itemsByNetwork[e.networkToMergeWith];
			// Each merged entry goes through de-duplication against the surviving list, so an
			// entry for a target already present survives only if its status is better; the merged
			// network's key is then removed.
			objectsToBeMerged.ForEach(ko => InsertAndDeDuplicate(ko, listToMergeWith));
			
			itemsByNetwork.Remove(e.networkToBeMerged);
		}

		private void OnNetworkWasSplit(object sender, NetworkWasSplitEvent e)
		{
			if (itemsByNetwork.ContainsKey(e.networkThatWasSplit))
			{
				// Entries whose Network is now the new network move to a freshly created list,
				// replacing any list already stored under that key, and are removed from the old
				// one.
				var okListForNewNetwork = itemsByNetwork[e.networkThatWasSplit]
					.Where(ko => ko.Network == e.newlyCreatedNetwork)
					.ToList();
				itemsByNetwork[e.newlyCreatedNetwork] = new List<KnownObject>();
				itemsByNetwork[e.newlyCreatedNetwork].AddRange(okListForNewNetwork);
				itemsByNetwork[e.networkThatWasSplit].RemoveAll(okListForNewNetwork.Contains);
			}

			// re-evaluate the objects on the networks,
			// in case one has better information about another now (eg. killed a target twice)
			foreach (var ko in All()
				.Where(i => i.Network == e.newlyCreatedNetwork || i.Network == e.networkThatWasSplit))
				InsertAndDeDuplicate(ko);
			
		}

		private void OnNetworkDestroyed(object sender, NetworkDestroyedEvent e)
		{
			// The list for a destroyed network is discarded; a missing key is ignored by Remove.
			itemsByNetwork.Remove(e.networkToBeDestroyed);
		}

		/// <summary>
		/// Test hooks call the private handlers directly with a null sender, which the handlers
		/// never read.
		/// </summary>
		public void TriggerNetworkMergeEventForTesting(NetworkMergeEvent e) => OnNetworkMerge(null, e);
		public void TriggerNetworkReRootEventForTesting(NetworkReRootEvent e) => OnNetworkReRoot(null, e);
		public void TriggerNetworkSplitEventForTesting(NetworkWasSplitEvent e) => OnNetworkWasSplit(null, e);

		public void TriggerNetworkDestroyedEventForTesting(NetworkDestroyedEvent e) =>
			OnNetworkDestroyed(null, e);
		#endregion

		#region PIMPL: DEBUG

		[Conditional("LORVEVEX_DEBUG_LOGGER_ENABLED")]
		public void DumpObjects(string comment = null)
		{
			var b = "";
			foreach (var kvp in itemsByNetwork)
			{
				b += $"{kvp.Key.DebugName}: ";
				foreach (var ko in kvp.Value)
					b += $"{ko.RadarTarget.name} ({ko.CurrentStatus}), ";
				b += "\n";
			}

			b = "";
			foreach (var ko in items)
				if (!itemsByNetwork.Values.Any(list => list.Contains(ko)))
					b += $"{(ko.RadarTarget == null ? "RT=null" : ko.RadarTarget.name)} " + $"({ko.CurrentStatus} by {ko.Owner.DebugName}), ";
		}
		#endregion
		
	    #region Walking through the network and notifying listeners
	    
	    /// <summary>
	    /// If the object does not resolve to a network list through SelectListFor, the change is
	    /// ignored and no sensor is told.
	    /// </summary>
	    public void OnDetectionStatusChange(KnownObject knownObject, DetectionStatus oldStatus, BaseCommsComponent originNode)
	    {
            var list = SelectListFor(knownObject);
            if (list == null)
	            return;
            if (list.Contains(knownObject))
            {
                // Searches all registered items, including ones not in the list, for a
                // same-network entry of the same target that the comms network does not mark
                // destroyed and whose status beats the changed one.
                var betterKo = items.FirstOrDefault(ko => ko != knownObject
                                                 && !ko.CommsNetworkSaysItsDestroyed
                                                 && ko.RadarTarget == knownObject.RadarTarget 
                                                 && ko.Network == knownObject.Network
                                                 && Sensor.IsBetterStatus(ko.CurrentStatus, knownObject.CurrentStatus));
                
                // some other entry is better, remove me & insert it
                if (betterKo != null)
                {
                	list.Remove(knownObject);
                	list.Add(betterKo);
                	
	                // Notification goes out only when the substituted entry's status differs from
	                // oldStatus, so a swap to an equally rated entry stays silent.
	                if (oldStatus != betterKo.CurrentStatus)
	                {
		                NotifyNetworkAboutDetectionStatusChange(originNode, betterKo, oldStatus, betterKo.CurrentStatus);
	                }
                }
                else
                {
                   NotifyNetworkAboutDetectionStatusChange(originNode, knownObject, oldStatus, knownObject.CurrentStatus);
                }
            }
            else
            {
	            // Example: the list holds C for the target with status S; if the change makes this
	            // object's status better than S, C is replaced and sensors hear S to the new
	            // status; if not, nothing changes and nobody is notified.
	            var knownObjectInList = list.FirstOrDefault(ko => ko.RadarTarget == knownObject.RadarTarget);
                if (knownObjectInList == null)
                {
                	list.Add(knownObject);
                	// A target new to this network is announced as a change from NotDetected.
                	NotifyNetworkAboutDetectionStatusChange(originNode, knownObject, DetectionStatus.NotDetected, knownObject.CurrentStatus);
                }
                else if (Sensor.IsBetterStatus(knownObject.CurrentStatus, knownObjectInList.CurrentStatus))
                {
                	list.Remove(knownObjectInList);
                	list.Add(knownObject);
                	NotifyNetworkAboutDetectionStatusChange(originNode, knownObject, knownObjectInList.CurrentStatus, knownObject.CurrentStatus);
                }
            }
	    }
	    
	    /// <summary>
	    /// Each visited node that has a Sensor receives the entry and both statuses.
	    /// </summary>
	    private void NotifyNetworkAboutDetectionStatusChange(BaseCommsComponent originNode, KnownObject knownObject, DetectionStatus previousStatus, DetectionStatus newStatus)
	    {
		    NotifyNetworkAboutEvent(originNode, node =>
		    {
			    if (node.Sensor != null) 
				    node.Sensor.DetectionStatusChangedByNetwork(knownObject, previousStatus, newStatus);
		    });
	    }
	    
	    public void NotifyNetworkAboutWitnessedDestruction(BaseCommsComponent originNode, KnownObject destroyedObject)
	    {
		    NotifyNetworkAboutEvent(originNode, node =>
		    {
			    if (node.Sensor != null)
				    node.Sensor.RadarTargetDestroyed(null, destroyedObject.RadarTarget, false, true);
		    });
	    }

	    /// <summary>
	    /// The predicate accepts only nodes sharing the origin's Network.
	    /// </summary>
	    private void NotifyNetworkAboutEvent(BaseCommsComponent originNode, Action<BaseCommsComponent> visitor)
	    {
	        commsNetwork.WalkNetwork(originNode, node => node.Network == originNode.Network, visitor, true);
	    }
	    
	    #endregion
	}

}
