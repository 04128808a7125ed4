/*
 * Describes one equipment grid as Unity-serialized data: its GUI name, cell dimensions, GUI
 * offset, the component types it accepts and its hardpoints, all exposed read-only.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace LORVEVEX.ShipSystems.Equipment
{
    [Serializable]
    public struct EquipmentGrid
    {
        /// <summary>
        /// FormerlySerializedAs lets assets saved under the older underscore-prefixed field names
        /// still load into these fields.
        /// </summary>
        [FormerlySerializedAs("_guiName")] [SerializeField] private string guiName;
        [FormerlySerializedAs("_dimensions")] [SerializeField] private Vector2Int dimensions;
        [FormerlySerializedAs("_guiGridOffset")] [SerializeField] private Vector2 guiGridOffset;

        [SerializeField] private GridComponentType[] compatibleComponents;
        [SerializeField] private Hardpoint[] hardpoints;

        public string GuiName => guiName;
        public Vector2Int Dimensions => dimensions;
        public Vector2 GuiGridOffset => guiGridOffset;

        public GridComponentType[] CompatibleComponents => compatibleComponents;
        public Hardpoint[] Hardpoints => hardpoints;
    }
}
