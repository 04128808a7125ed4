/*
 * Holds a ship's equipment grids and the live equipment components, which are children of
 * componentBehaviorContainer. AddComponent copies a template component onto a new child object,
 * after first claiming a free matching hardpoint when the component hosts a connected object.
 * RemoveComponent destroys a live component. Both recompute the rigidbody mass from component
 * masses plus dry mass and raise the added or removed event, then the changed event. The component
 * list is filled lazily from the container's active children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.Attributes;
using JetBrains.Annotations;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.ShipSystems.Equipment
{
  public class EquipmentGrids : MonoBehaviour
  {
    [SerializeField] private EquipmentGrid[] grids;
    [SerializeField] private Transform componentBehaviorContainer;
    private Rigidbody rigidBody;
    private Steering steering;

    private void Awake()
    {
      rigidBody = GetComponent<Rigidbody>();
      steering = GetComponent<Steering>();
    }

    /// <summary>
    /// Clears the cached list and refills it with every component under the container whose own
    /// object is active.
    /// </summary>
    private void FillComponents()
    {
      components.Clear();
      var actuallyActive =
        componentBehaviorContainer.GetComponentsInChildren<EquipmentGridComponent>()
          .Where(c => c.gameObject.activeSelf && !components.Contains(c));
      foreach (var component in actuallyActive)
      {
        components.Add(component);
      }
    }

    private void OnDestroy()
    {
      StopAllCoroutines();
    }

    private List<EquipmentGridComponent> components = new List<EquipmentGridComponent>();
    public event EventHandler<EquipmentGridComponent> RaiseComponentAddedEvent;
    public event EventHandler<EquipmentGridComponent> RaiseComponentRemovedEvent;
    public event EventHandler RaiseEquipmentGridChangedEvent;

    public List<EquipmentGridComponent> Components
    {
      get
      {
        // An empty list counts as unfilled, so a ship with no equipment rescans the container on
        // every read.
        if (!components.Any())
        {
          FillComponents();
        }

        return components;
      }
    }

    public EquipmentGrid[] Grids => grids;

    public ShipClass EquipmentClass => steering.ShipClass;

    [VisibleForTesting] public Transform ComponentBehaviorContainer => componentBehaviorContainer;

    public void RemoveComponent(EquipmentGridComponent component)
    {
      // First throws if the component is not under the container. Destroy only takes effect later
      // in the frame, so the object is also deactivated at once to drop it from scans done before
      // then.
      Destroy(componentBehaviorContainer.GetComponentsInChildren<EquipmentGridComponent>()
        .First(c => c == component)
        .gameObject);
      component.gameObject.SetActive(false);
      components.Remove(component);
      rigidBody.mass = CalculateShipMass();
      RaiseComponentRemovedEvent?.Invoke(this, component);
      RaiseEquipmentGridChangedEvent?.Invoke(this, EventArgs.Empty);
    }

    public void AddComponent(EquipmentGridComponent component)
    {
      // The hardpoint is claimed before anything is created, so a throw here leaves the ship
      // unchanged.
      if (component is ConnectedObjectHost host)
      {
        AssignComponentToHardpoint(host, component.GridName);
      }

      // Builds a new object under the container, named after the component's display name, with a
      // fresh component of the same runtime type, and copies the template's values into it.
      EquipmentGridComponent instance = new GameObject(component.GuiName)
        {
          transform = {parent = componentBehaviorContainer}
        }
        .AddComponent(component.GetType()) as EquipmentGridComponent;
      component.CopyTo(instance);
      // Reading Components can refill the list from the container, which may already include the
      // new active child, so the Contains check prevents a second entry.
      if (!Components.Contains(instance))
      {
        components.Add(instance);
      }
      rigidBody.mass = CalculateShipMass();
      RaiseComponentAddedEvent?.Invoke(this, instance);
      RaiseEquipmentGridChangedEvent?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Throws if the grid has no hardpoints or if no hardpoint fits. Hardpoints are flattened with
    /// each child ahead of its parent. The first one of matching type and size that no current
    /// component occupies is chosen: for a hardpoint H with childless children C1 and C2, the order
    /// tried is C1, C2, H.
    /// </summary>
    private void AssignComponentToHardpoint(ConnectedObjectHost component, string gridName)
    {
      var grid = FindGrid(gridName);
      if (!grid.Hardpoints.Any())
      {
        throw new InvalidOperationException(
          $"Cannot place {component.GuiName}, grid {grid} has no hardpoints");
      }

      var firstFreeHardpoint = grid.Hardpoints.SelectMany(hp => hp.GetAllChildrenRecursively())
        .FirstOrDefault(hp =>
          hp.Type == component.HardpointType && hp.Size == component.HardpointSize
                                             && ComponentInHardpoint(hp) == null
        );
      if (firstFreeHardpoint == null)
      {
        throw new InvalidOperationException("Cannot place " + component.GuiName + ", no free hardpoints left");
      }

      component.Hardpoint = firstFreeHardpoint;
    }

    [CanBeNull]
    private EquipmentGridComponent ComponentInHardpoint(Hardpoint hardpoint)
    {
      return Components.FirstOrDefault(c => c.Hardpoint == hardpoint);
    }

    public EquipmentGrid FindGrid(string guiName)
    {
      // Returns null when no grid has that name, and throws if more than one does.
      return grids.SingleOrDefault(g => g.GuiName == guiName);
    }

    private float CalculateShipMass() =>
      components.SumOrZero(c => c.Mass)
      + GetComponent<Steering>().ShipDryMass;
  }
}
