/*
 * Keeps every comms component sorted into networks, each named after a root component that all its
 * members point to through Network, with a member count per root in networkSizes. Once the entity
 * managers exist, Start runs a per-frame coroutine that links or unlinks every pair of same-race
 * components by distance. Each link change then creates, grows, merges or splits networks through
 * WalkNetwork, a depth-first walk over Links. A second coroutine spreads destruction flags between
 * known objects on the same network, and the unregister event re-roots or splits networks when a
 * component goes away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.ShipSystems.Equipment;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.ShipSystems.Comms
{
  public class CommsNetwork : MonoBehaviour
  {
    /// <summary>
    /// When set, Update draws every link each frame in a colour per network.
    /// </summary>
    [SerializeField] private bool isDebugEnabled;
    /// <summary>
    /// One-shot switch: Update clears it on the frame it builds the network dump.
    /// </summary>
    [SerializeField] private bool doDumpNetworks;
    /// <summary>
    /// Turns on the per-frame check in Update that the deduplicated known-object list holds the
    /// best-status entry for each target.
    /// </summary>
    [SerializeField] private bool knownObjectEntityManagerDebugging;
    private Coroutine networkUpdateRoutine;
    /// <summary>
    /// Maps each root component to the number of components whose Network points to it; a key
    /// exists only while its network does.
    /// </summary>
    private readonly Dictionary<BaseCommsComponent, int> networkSizes = new Dictionary<BaseCommsComponent, int>();

    public Dictionary<BaseCommsComponent, int> NetworkSizes => networkSizes;
    public bool KnownObjectEntityManagerDebugging => knownObjectEntityManagerDebugging;
    public event EventHandler<NetworkReRootEvent> RaiseReRootEvent;
    public event EventHandler<NetworkMergeEvent> RaiseMergeEvent;
    public event EventHandler<NetworkWasSplitEvent> RaiseNetworkWasSplitEvent;
    public event EventHandler<NetworkDestroyedEvent> RaiseNetworkDestroyedEvent;
    private DebugLogger log;

    private System.Collections.IEnumerator Start()
    {
      // The logger is created before the wait, so it exists even if the entity managers never
      // appear.
      log = new DebugLogger("CommsNetwork (" + name + ")");
      // Waits a frame at a time until the entity managers singleton is up, since every step below
      // goes through it.
      while (EntityManagers.Instance == null)
      {
        yield return new WaitForEndOfFrame();
      }

      // Guarded so that only one connection loop ever runs for this object.
      if (networkUpdateRoutine == null)
      {
        networkUpdateRoutine = StartCoroutine(UpdateConnections());
      }

      EntityManagers.Instance.CommsNetwork = this;
      // Destroyed components come back through OnNodeDestroyed so their networks can be re-rooted
      // or split.
      EntityManagers.Instance.commsComponents.RaiseUnregisteredEvent += OnNodeDestroyed;
      EntityManagers.Instance.KnownObjectEntityManager.RegisterWithCommsNetwork(this);
      StartCoroutine(PropagateObjectDestructionKnowledge());
    }

    private void Update()
    {
      if (isDebugEnabled)
      {
        DrawDebugLines();
      }

      if (doDumpNetworks)
      {
        doDumpNetworks = false;
        String networks = "";
        foreach (var pair in NetworkSizes)
        {
          networks += $"{pair.Key.DebugName} ({pair.Value}): ";
          WalkNetwork(pair.Key, node => node.Network == pair.Key, node => networks += node.DebugName + ", ");
          networks += "\n";
        }
      }

      if (KnownObjectEntityManagerDebugging)
      {
        // For each network and each object on its deduplicated list, it searches all known objects
        // for another live entry on the same network, with the same radar target and a better
        // status, and logs an error if one exists.
        foreach (var network in networkSizes.Keys)
        {
          foreach (var knownObjectOnList in EntityManagers.Instance.KnownObjectEntityManager
            .DeDuplicatedByNetwork(network))
          {
            var betterObject = (
                                 from ko in EntityManagers.Instance.KnownObjectEntityManager.All()
                                 where ko != knownObjectOnList && !ko.CommsNetworkSaysItsDestroyed &&
                                       ko.Network == network
                                       && ko.RadarTarget == knownObjectOnList.RadarTarget
                                       && Sensor.IsBetterStatus(ko.CurrentStatus, knownObjectOnList.CurrentStatus)
                                 select ko)
              .FirstOrDefault();
            if (betterObject != null)
            {
              Debug.LogError(knownObjectOnList.DebugName + " is on list for network " +
                             network.DebugName + " but " + betterObject.DebugName + " has better status");
            }
          }
        }
      }
    }

    /// <summary>
    /// Every frame, for each known object flagged destroyed by the comms network, it flags every
    /// other live known object on the same network with the same radar target. It yields once per
    /// 100 marks, so a large wave of destruction is spread over several frames.
    /// </summary>
    private System.Collections.IEnumerator PropagateObjectDestructionKnowledge()
    {
      KnownObjectEntityManager knownObjectEntityManager = EntityManagers.Instance.KnownObjectEntityManager;
      int operationCount = 0;
      // The one-second delay gives the rest of the scene time to register known objects before the
      // first pass.
      yield return new WaitForSeconds(1.0f);
      while (true)
      {
        // Snapshotted with ToList because markAsDestroyed changes the flag the query filters on.
        var destroyedObjects = knownObjectEntityManager.All().Where(ko => ko.CommsNetworkSaysItsDestroyed).ToList();
        foreach (var destroyedObject in destroyedObjects)
        {
          // Skips destroyed objects whose owner sits on no network.
          if (destroyedObject.Owner.Network == null) continue;
          foreach (var knownObject in knownObjectEntityManager.All().Where(
            ko => !ko.CommsNetworkSaysItsDestroyed &&
                  ko.Network == destroyedObject.Network
                  && ko.RadarTarget == destroyedObject.RadarTarget))
          {
            knownObject.markAsDestroyed();
            if (++operationCount < 100) continue;
            operationCount = 0;
            yield return new WaitForEndOfFrame();
          }
        }

        yield return new WaitForEndOfFrame();
      }
    }

    private List<Color> debugColors = new List<Color>();

    private void DrawDebugLines()
    {
      // Regenerates the palette only when the number of networks changes, so the colours stay
      // stable between frames.
      if (networkSizes.Count != debugColors.Count)
      {
        debugColors = ColorGenerator.GetColors(networkSizes.Count);
      }

      List<Color>.Enumerator it = debugColors.GetEnumerator();
      // Colours pair with roots in dictionary order, one per root; each node in the root's network
      // gets a line to every linked node.
      foreach (BaseCommsComponent root in NetworkSizes.Keys)
      {
        it.MoveNext();
        WalkNetwork(root, node => node.Network == root, node =>
        {
          foreach (var linked in node.Links)
          {
            Debug.DrawLine(node.transform.position, linked.transform.position, it.Current);
          }
        });
      }

      it.Dispose();
    }

    private void OnDestroy()
    {
      // Only the connection loop is stopped explicitly here.
      if (networkUpdateRoutine != null)
      {
        StopCoroutine(networkUpdateRoutine);
      }

      // The entity managers may already be gone during shutdown, in which case there is nothing to
      // deregister from.
      if (EntityManagers.Instance == null) return;
      EntityManagers.Instance.CommsNetwork = null;
      EntityManagers.Instance.commsComponents.RaiseUnregisteredEvent -= OnNodeDestroyed;
    }

    /// <summary>
    /// Each pass takes a fresh snapshot of all comms components and checks every ordered pair of
    /// the same race. Pairs farther apart than their effective range lose their link, and pairs
    /// within range gain one. Every change is passed on so the network bookkeeping follows. After
    /// 1000 checks it yields to the end of the frame, so a large fleet is handled over several
    /// frames; the counter is reset at the end of each pass.
    /// </summary>
    private IEnumerator<WaitForEndOfFrame> UpdateConnections()
    {
      yield return new WaitForEndOfFrame();
      var iterations = 0;
      // needed because after each change of network sizes, we need to check all nodes anew
      while (true)
      {
        List<BaseCommsComponent> commsComponents =
          EntityManagers.Instance.commsComponents.All().ToList();
        foreach (var commsComponentA in commsComponents)
        {
          // A destroyed Unity object compares equal to null, so components destroyed after the
          // snapshot are skipped.
          if (commsComponentA == null) continue;
          var otherCommsComponents = commsComponents.Where(c => c != commsComponentA && c.Race == commsComponentA.Race);
          foreach (var commsComponentB in otherCommsComponents)
          {
            // this will happen when they are destroyed while iterating checks
            if (commsComponentB == null)
            {
              continue;
            }

            var effectiveRange = EffectiveCommsRange(commsComponentA, commsComponentB);
            if (Vector3.Distance(commsComponentA.worldPosition(), commsComponentB.worldPosition()) >
                effectiveRange)
            {
              // not in range, check if link can be broken
              if (commsComponentA.HasLinkTo(commsComponentB))
              {
                commsComponentA.BreakLink(commsComponentB);
                OnLinkBroken(commsComponentA, commsComponentB);
              }
            }
            else
            {
              // in range, check if link needs to be established
              if (!commsComponentA.HasLinkTo(commsComponentB))
              {
                commsComponentA.EstablishLink(commsComponentB);
                OnLinkEstablished(commsComponentA, commsComponentB);
              }
            }

            if (++iterations <= 1000) continue;
            iterations = 0;
            yield return new WaitForEndOfFrame();
          }
        }

        iterations = 0;
        yield return new WaitForEndOfFrame();
      }
    }

    /// <summary>
    /// Both sides unassigned: A becomes a new root and its network spreads over all unassigned
    /// nodes reachable from it. One side unassigned: the assigned side's network spreads into it.
    /// Both on different networks: they merge. Both on the same network: nothing changes.
    /// </summary>
    private void OnLinkEstablished(BaseCommsComponent componentA, BaseCommsComponent componentB)
    {
      if (componentA.Network == null && componentB.Network == null)
      {
        CreateNetwork(componentA);
        ExpandNetwork(componentA);
      }
      else if (componentA.Network == null)
      {
        ExpandNetwork(componentB);
      }
      else if (componentB.Network == null)
      {
        ExpandNetwork(componentA);
      }
      else if (componentA.Network != componentB.Network)
      {
        MergeNetworks(componentA, componentB);
      }
    }

    /// <summary>
    /// Any side without a network gets its own fresh network grown from it. When both sides have
    /// one, the code checks whether the lost link cut the network in two.
    /// </summary>
    private void OnLinkBroken(BaseCommsComponent componentA, BaseCommsComponent componentB)
    {
      if (componentA.Network == null && componentB.Network == null)
      {
        CreateNetwork(componentA);
        ExpandNetwork(componentA);
        CreateNetwork(componentB);
        ExpandNetwork(componentB);
      }
      else if (componentA.Network == null)
      {
        CreateNetwork(componentA);
        ExpandNetwork(componentA);
      }
      else if (componentB.Network == null)
      {
        CreateNetwork(componentB);
        ExpandNetwork(componentB);
      }
      else
      {
        MaybeSplitNetwork(componentA, componentB);
      }
    }

    /// <summary>
    /// Makes root the root of a new network with count 1. The old network's count drops by one, but
    /// its entry is kept, because the following expansion still walks nodes labelled with the old
    /// root.
    /// </summary>
    private void CreateNetwork(BaseCommsComponent root)
    {
      // Let's say it like this: deassing from old network, in case of one
      // because it means that anything laying in the hierarchy beneath
      // towards root will be confused by itself
      if (root.Network != null)
      {
        networkSizes[root.Network]--;
        // Do not delete it here, because we will try to look up the link anew during
        // the whole network, needing the old network
      }

      root.Network = root;
      networkSizes[root] = 1;
    }

    /// <summary>
    /// Walks from networkNode only into nodes whose Network equals walkingOverNetwork and moves
    /// each to networkNode's network. The default null means it spreads only over unassigned nodes.
    /// Passing an old root moves a severed part of that network instead.
    /// </summary>
    private void ExpandNetwork(BaseCommsComponent networkNode, BaseCommsComponent walkingOverNetwork = null)
    {
      WalkNetwork(networkNode, node => node.Network == walkingOverNetwork,
        node => AssignNodeToNetwork(node, networkNode.Network));
    }

    private void AssignNodeToNetwork(BaseCommsComponent node, BaseCommsComponent network)
    {
      BaseCommsComponent oldNetwork = node.Network;
      // Returns early when the node is already on the target network, so a root revisited by its
      // own expansion is not counted twice.
      if (oldNetwork == network) return;
      node.Network = network;
      if (!networkSizes.ContainsKey(network))
      {
        networkSizes[network] = 1;
      }
      else
      {
        networkSizes[network]++;
      }

      // The old network's count is moved over, and the entry is dropped once it reaches zero, so
      // empty networks leave networkSizes.
      if (oldNetwork == null) return;
      networkSizes[oldNetwork]--;
      if (networkSizes[oldNetwork] == 0)
      {
        networkSizes.Remove(oldNetwork);
      }
    }

    // takes bigger network and merges smaller one into it
    private void MergeNetworks(BaseCommsComponent componentA, BaseCommsComponent componentB)
    {
      // Strict comparison means a tie makes B's network the master: with sizes 3 and 3, A's nodes
      // move into B's network.
      var componentANetworkSize = networkSizes[componentA.Network];
      var componentBNetworkSize = networkSizes[componentB.Network];
      var componentOfMasterNetwork = componentANetworkSize > componentBNetworkSize ? componentA : componentB;
      var componentOfSlaveNetwork = componentOfMasterNetwork == componentA ? componentB : componentA;
      var slaveNetwork = componentOfSlaveNetwork.Network;
      var masterNetwork = componentOfMasterNetwork.Network;
      if (isDebugEnabled)
      {
        Debug.Log("Merging network " + slaveNetwork.DebugName + " into " + masterNetwork.DebugName);
      }

      // Listeners hear about the merge before any node is relabelled.
      RaiseMergeEvent?.Invoke(this, new NetworkMergeEvent(slaveNetwork, masterNetwork));
      // Go through the slave network and assign every node to the master network
      // We can't use ExpandNetwork here because that would include all nodes in the master network,
      // beacuse they are all connected with each other
      WalkNetwork(componentOfSlaveNetwork, node => node.Network == slaveNetwork,
        node => AssignNodeToNetwork(node, masterNetwork)
      );
    }

    private void MaybeSplitNetwork(BaseCommsComponent componentA, BaseCommsComponent componentB)
    {
      // A walk from A over its own network that finds B means the remaining links still join both
      // sides.
      if (CanReachNodeOverSameNetwork(componentA, componentB))
      {
        // Network is possibly not split
        return;
      }

      // we can't reach them from each other, so we split, but which one to split from which one?
      // We pick any one, so A or B, and create a new network which is then populated with
      // all the nodes that can be reached from the chosen node with newly rooted network
      var networkToSplit = componentA.Network;
      // Asks whether A can still reach its own root. If it can, B's part is the one cut off and
      // gets the new network. Otherwise A's part does, and the old root stays with B's side.
      var componentOfNetworkToSplit = CanReachNodeOverSameNetwork(componentA, componentA.Network) ? componentB : componentA;
      // The new root is created first and then spreads only over nodes still labelled with the old
      // network, which are exactly those on its side of the cut.
      CreateNetwork(componentOfNetworkToSplit);
      ExpandNetwork(componentOfNetworkToSplit, networkToSplit);
      RaiseNetworkWasSplitEvent?.Invoke(this, new NetworkWasSplitEvent(networkToSplit, componentOfNetworkToSplit));
    }

    private bool CanReachNodeOverSameNetwork(BaseCommsComponent componentA, BaseCommsComponent componentB)
    {
      var reachedBfromA = false;
      // The walk stays on A's network and stops going deeper once B has been found. A node already
      // queued at that point is still visited, but this does not change the result.
      WalkNetwork(componentA, node => !reachedBfromA && node.Network == componentA.Network,
        node =>
        {
          if (node == componentB)
          {
            reachedBfromA = true;
          }
        });
      return reachedBfromA;
    }

    /// <summary>
    /// Depth-first walk from root. The visitor runs on root (unless skipInitialNode) and on every
    /// node reached through links whose neighbour passes walkCondition. The condition is never
    /// tested on root itself, and each node is visited at most once.
    /// </summary>
    public void WalkNetwork(
      BaseCommsComponent root,
      Predicate<BaseCommsComponent> walkCondition,
      Action<BaseCommsComponent> visitor,
      bool skipInitialNode = false
    )
    {
      var visited = new List<BaseCommsComponent>();
      DoWalkNetwork(root, visited, walkCondition, visitor, skipInitialNode);
    }

    private void DoWalkNetwork(
      BaseCommsComponent currentNode,
      List<BaseCommsComponent> visited,
      Predicate<BaseCommsComponent> walkCondition,
      Action<BaseCommsComponent> visitor,
      bool skipInitialNode
    )
    {
      if (!skipInitialNode)
      {
        visitor(currentNode);
      }

      // The node is marked visited before its links are followed, so cycles in the link graph end
      // the walk.
      visited.Add(currentNode);
      foreach (var link in currentNode.Links)
      {
        if (!visited.Contains(link) && walkCondition(link))
        {
          DoWalkNetwork(link, visited, walkCondition, visitor, false);
        }
      }
    }

    /**
     * <summary>
     * Handles definite destruction of component, hence the suffix *Destroyed*
     * </summary>
     */
    private void OnNodeDestroyed(object sender, BaseCommsComponent node)
    {
      // Only roots are keys in networkSizes, so only a destroyed root hands its network to a
      // neighbour first.
      if (networkSizes.ContainsKey(node))
      {
        ReRootNetwork(node);
      }

      // A copy, because breaking links below changes node.Links while it is being used.
      var availableLinks = node.Links.Where(x => true).ToList();
      // We need to first break all links to make the situation of reeestablishing the
      // network easier: the removal of the destroyed node is taken into account.
      // Otherwise we loop back to the destroyed node in the walking loop and reestablish
      // a link with it
      foreach (var linked in availableLinks)
      {
        linked.BreakLink(node);
      }

      if (node.Network != null && networkSizes.ContainsKey(node.Network))
      {
        // The destroyed node is taken out of its network's count. If it is still its own root (a
        // root with no links, where re-rooting found no successor), the network is announced as
        // destroyed and its entry is removed.
        networkSizes[node.Network]--;
        // In case this WAS a root (read: we destroyed a root) we need to tell the original network that it doesn't exist anymore
        if (node.Network == node)
        {
          RaiseNetworkDestroyedEvent?.Invoke(this, new NetworkDestroyedEvent(node));
          // In case there was only one node left, we need to destroy the network
          networkSizes.Remove(node);
        }
      }

      // A former neighbour that can no longer reach its network's root starts a new network. That
      // network takes over every node still labelled with the network the destroyed node belonged
      // to. Neighbours that can still reach their root are left alone.
      foreach (var link in availableLinks)
      {
        if (CanReachNodeOverSameNetwork(link, link.Network)) continue;
        CreateNetwork(link);
        ExpandNetwork(link, node.Network);
      }
    }

    private void ReRootNetwork(BaseCommsComponent oldRoot)
    {
      // Nodes that were never assigned to a network have nothing to hand over.
      if (oldRoot.Network == null) return;

      // The first linked node becomes the new root. The walk from it relabels every node of the
      // old network, including the old root while its links still stand.
      var newRoot = oldRoot.Links.FirstOrDefault();
      if (newRoot != null)
      {
        RaiseReRootEvent?.Invoke(this, new NetworkReRootEvent(oldRoot, newRoot));
        WalkNetwork(newRoot, node => node.Network == oldRoot,
          node => AssignNodeToNetwork(node, newRoot));
        NetworkSizes.Remove(oldRoot);
      }
      else
      {
        // A root without links leaves no successor, so listeners are told its network is gone.
        RaiseNetworkDestroyedEvent?.Invoke(this, new NetworkDestroyedEvent(oldRoot.Network));
      }

      networkSizes.Remove(oldRoot);
    }

    /// <summary>
    /// The geometric mean of both transmit powers, minus the local noise at each end. For example,
    /// powers 100 and 400 give 200, and noise of 10 and 5 leaves a range of 185. The result can be
    /// zero or negative, which keeps even touching components unlinked.
    /// </summary>
    private static float EffectiveCommsRange(ShipSystems.Equipment.CommsComponent componentA, ShipSystems.Equipment.CommsComponent componentB)
    {
      return Mathf.Sqrt(componentA.transmitPower() * componentB.transmitPower()) -
             NoiseAtComponentLocation(componentA) - NoiseAtComponentLocation(componentB);
    }

    private static float NoiseAtComponentLocation(ShipSystems.Equipment.CommsComponent component)
    {
      return ((BaseCommsComponent) component).LocalNoiseFromSpecialConditions;
    }
  }

  #region NetworkEvents

  /// <summary>
  /// Carries the root a network had and the linked node that took over its members.
  /// </summary>
  public class NetworkReRootEvent
  {
    public BaseCommsComponent oldRoot { get; }
    public BaseCommsComponent newRoot { get; }

    public NetworkReRootEvent(BaseCommsComponent oldRoot, BaseCommsComponent newRoot)
    {
      this.oldRoot = oldRoot;
      this.newRoot = newRoot;
    }

    public string DebugName => "Network re-root event: Old root: " + oldRoot.DebugName +
                               " New root: " + newRoot.DebugName;
  }

  /// <summary>
  /// Names the network whose nodes are being relabelled and the larger network that absorbs them.
  /// </summary>
  public class NetworkMergeEvent
  {
    public NetworkMergeEvent(BaseCommsComponent networkToBeMerged, BaseCommsComponent networkToMergeWith)
    {
      this.networkToBeMerged = networkToBeMerged;
      this.networkToMergeWith = networkToMergeWith;
    }

    public BaseCommsComponent networkToBeMerged { get; }
    public BaseCommsComponent networkToMergeWith { get; }

    public string DebugName => "Network merge event: networkToMergeWith: " + networkToMergeWith.DebugName +
                               ", networkToBeMerged: " + networkToBeMerged.DebugName;
  }

  /// <summary>
  /// Names the network that lost part of its nodes and the root of the network those nodes now
  /// form.
  /// </summary>
  public class NetworkWasSplitEvent
  {
    public NetworkWasSplitEvent(BaseCommsComponent networkThatWasSplit, BaseCommsComponent newlyCreatedNetwork)
    {
      this.networkThatWasSplit = networkThatWasSplit;
      this.newlyCreatedNetwork = newlyCreatedNetwork;
    }

    public BaseCommsComponent networkThatWasSplit { get; }
    public BaseCommsComponent newlyCreatedNetwork { get; }

    public string DebugName => "Network split event: networkThatWasSplit: " + networkThatWasSplit.DebugName +
                               " newlyCreatedNetwork: " + newlyCreatedNetwork.DebugName;
  }

  /// <summary>
  /// Carries the root of a network that no longer exists.
  /// </summary>
  public class NetworkDestroyedEvent
  {
    public BaseCommsComponent networkToBeDestroyed { get; }

    public NetworkDestroyedEvent(BaseCommsComponent networkToBeDestroyed)
    {
      this.networkToBeDestroyed = networkToBeDestroyed;
    }
  }

  #endregion
}
