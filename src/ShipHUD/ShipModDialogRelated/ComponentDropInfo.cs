/*
 * Holds the result of testing whether an equipment component can be placed at a grid position: the
 * covered rectangle, the target grid, whether the drop is allowed and any component it would
 * replace.
 */
using LORVEVEX.ShipSystems.Equipment;
using JetBrains.Annotations;
using UnityEngine;

namespace LORVEVEX.ShipHUD.ShipModDialogRelated
{
    public class ComponentDropInfo
    {
        private RectInt dropExtent;
        /// <summary>
        /// This is nullable so that the refusal instance can carry no grid.
        /// </summary>
        private EquipmentGrid? grid;
        private bool canDrop;
        [CanBeNull] private EquipmentGridComponent replacesComponent;

        /// <summary>
        /// Shared refusal result; its extent is the default RectInt, and its grid and replaced
        /// component are null.
        /// </summary>
        public static readonly ComponentDropInfo CannotDropInfo = new ComponentDropInfo(false);

        private ComponentDropInfo(bool canDrop)
        {
            this.canDrop = canDrop;
        }

        public ComponentDropInfo(
            RectInt dropExtent,
            EquipmentGrid grid,
            bool canDrop,
            [CanBeNull] EquipmentGridComponent replacesComponent)
        {
            this.dropExtent = dropExtent;
            this.grid = grid;
            this.canDrop = canDrop;
            this.replacesComponent = replacesComponent;
        }

        public EquipmentGrid? Grid => grid;

        public bool CanDrop
        {
            get => canDrop;
            set => canDrop = value;
        }

        public RectInt DropExtent => dropExtent;

        [CanBeNull]
        public EquipmentGridComponent ReplacesComponent => replacesComponent;
    }
}
