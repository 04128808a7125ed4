/*
 * Equipment that owns a separate scene object, such as a mounted model, placed at its hardpoint.
 * One frame after startup it spawns that object from its prefab if none is assigned. It then
 * activates the object, marks it with a HardpointOccupant that points back to this component, and
 * destroys it together with the component. Subclasses can override how the object is spawned.
 */
using System.Collections;
using LORVEVEX.AI;
using LORVEVEX.Attributes;
using LORVEVEX.UnityExtensions;
using UnityEngine;
using UnityEngine.Serialization;

namespace LORVEVEX.ShipSystems.Equipment
{
  public abstract class EquipmentGridComponentWithConnectedObject :
    EquipmentGridComponent, ConnectedObjectHost
  {
    [Header("Connected object")]
    [UnityEngine.Serialization.FormerlySerializedAs("_prefab")]
    [SerializeField] protected Transform _connectedObjectPrefab;

    [SerializeField] private HardpointType hardpointType;
    public HardpointType HardpointType => hardpointType;

    [SerializeField] private HardpointSize hardpointSize;
    public HardpointSize HardpointSize => hardpointSize;

    [SerializeField] protected Transform _connectedObject;

    public virtual void SpawnConnectedObject(EquipmentGrid grid, Transform parent)
    {
      // The copy is parented under parent, placed at the hardpoint's world position (converted
      // into parent's local space) and given the hardpoint's world rotation.
      Transform spawnedObject = Instantiate(_connectedObjectPrefab, parent);
      spawnedObject.localPosition = parent.InverseTransformPoint(Hardpoint.transform.position);
      spawnedObject.rotation = Hardpoint.transform.rotation;
      _connectedObject = spawnedObject;
    }

    private void OnDestroy()
    {
      // The spawned object lives outside this component's hierarchy, so it has to be removed by
      // hand.
      if (_connectedObject)
      {
        Destroy(_connectedObject.gameObject);
      }
    }

    // We have to wait for the end of the frame before we can spawn
    // other objects. Even Awake() won't work, objects are instantiated
    // deeper into the pipeline of the game engine startup
    private IEnumerator Start()
    {
      yield return new WaitForEndOfFrame();
      if (_connectedObject == null)
      {
        // The nearest EquipmentGrids above this object supplies the grid looked up by GridName and
        // the transform the object is parented to.
        var grids = gameObject.transform.GetYoungestComponentInParents<EquipmentGrids>();
        SpawnConnectedObject(grids.FindGrid(GridName), grids.transform);
      }

      if (_connectedObject != null)
      {
        if (!_connectedObject.gameObject.activeSelf)
        {
          _connectedObject.gameObject.SetActive(true);
        }

        // Adds the occupant marker only once, so an object assigned ahead of time that already
        // carries one keeps it.
        if (_connectedObject.GetComponent<HardpointOccupant>() == null)
        {
          _connectedObject.gameObject.AddComponent<HardpointOccupant>().GridComponent = this;
        }
      }
    }

    public Transform connectedObjectPrefab() => _connectedObjectPrefab;

    public Transform connectedObject() => _connectedObject;
  }
}
