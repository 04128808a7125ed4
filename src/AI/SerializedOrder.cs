/*
 * An order description that can be edited in the Inspector: its type, plus a position and a radar
 * target that can serve as its arguments, all exposed read-only.
 */
using System;
using LORVEVEX.Common;
using LORVEVEX.Utility;
using UnityEngine;

namespace LORVEVEX.AI {
  [Serializable]
  public class SerializedOrder {
    [SerializeField] private SerializedOrderType orderType;
    [SerializeField] private Vector3 positionArgument;
    [SerializeField] private RadarTarget radarTargetArgument;

    public SerializedOrderType OrderType => orderType;
    public Vector3 PositionArgument => positionArgument;
    public RadarTarget RadarTargetArgument => radarTargetArgument;
  }
}
