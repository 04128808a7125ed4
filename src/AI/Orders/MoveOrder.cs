/*
 * An order to fly to a world position. It is done within 60 units for starships and 10 units for
 * other ships. Because the world origin can shift, the constructor subscribes to the
 * CenterOfTheUniverse stream and adds each recenter offset to the stored coordinates, so the goal
 * stays on the same spot. OnComplete removes that handler, and the members are virtual for derived
 * orders.
 */
using System;
using LORVEVEX.AI;
using LORVEVEX.UnityExtensions;
using LORVEVEX.Utility;
using UniRx;
using UnityEngine;

namespace LORVEVEX.AI.Orders {
  public class MoveOrder : Order {
    public Vector3 WorldCoordinates { get; private set; }
    private CenterOfTheUniverse centerOfTheUniverse;
    protected ShipAI ai;

    public MoveOrder(ShipAI ai, Vector3 worldCoordinates) {
      WorldCoordinates = worldCoordinates;
      this.ai = ai;
      EntityManagers.Instance.CenterOfTheUniverseObservable.Subscribe(coi => {
        centerOfTheUniverse = coi;
        coi.RaiseUniverseRecenterEvent += OnUniverseRecenterEvent;
      });
    }

    protected virtual void OnUniverseRecenterEvent(object sender, Vector3 offset) {
      WorldCoordinates += offset;
    }

    public string DebugName => $"Move to {WorldCoordinates}";
    public virtual void OnBegin() {
    }
    public virtual bool IsComplete() {
      var distance = ai.transform.DistanceTo(WorldCoordinates);
      return ai.Steering.isStarship ? distance < 60 : distance < 10;
    }
    public virtual void OnComplete() {
      if (centerOfTheUniverse != null) {
        centerOfTheUniverse.RaiseUniverseRecenterEvent -= OnUniverseRecenterEvent;
      }
    }

    public Vector3 OrderPosition() {
      return WorldCoordinates;
    }

    public Color OrderColor() {
      return Color.green;
    }
  }
}
