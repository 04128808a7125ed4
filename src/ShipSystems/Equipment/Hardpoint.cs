/*
 * A mounting slot with a type, a size, a display name and nested child hardpoints that form a
 * tree.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LORVEVEX.ShipSystems.Equipment
{
  public class Hardpoint : MonoBehaviour
  {
    [SerializeField] private HardpointType type;
    public HardpointType Type => type;

    [SerializeField] private HardpointSize size;
    public HardpointSize Size => size;

    [SerializeField] private Hardpoint[] children;
    public Hardpoint[] Children => children;

    [SerializeField] private string guiName;
    public string GUIName => guiName;

    /// <summary>
    /// Returns this hardpoint and all its descendants, with every child's subtree ahead of its
    /// parent and this hardpoint last.
    /// </summary>
    public List<Hardpoint> GetAllChildrenRecursively()
    {
      List<Hardpoint> allChildren = new List<Hardpoint>();
      foreach (var child in children)
      {
        allChildren.AddRange(child.GetAllChildrenRecursively());
      }

      allChildren.Add(this);
      return allChildren;
    }
  }
}
