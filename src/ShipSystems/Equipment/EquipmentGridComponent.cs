/*
 * Base class for an equipment item placed on a ship's equipment grid, holding serialized display
 * data, mass, ship-class compatibility and its placement (grid name plus cell position), which
 * DropInGrid and UpdateFrom overwrite. HUD stats come from ComponentStats and Description, and
 * Description only compares against another component when CanBeComparedTo allows it. Two notions
 * of sameness coexist: Equals and GetHashCode tie base equality to GUI name and grid name, while
 * IsSameAs matches models by type, component type, name and icon. CopyTo clones serialized fields
 * onto another instance by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LORVEVEX.Common;
using LORVEVEX.ShipHUD.ComponentStats;
using LORVEVEX.Utility;
using UnityEngine;
using LORVEVEX.UnityExtensions;

namespace LORVEVEX.ShipSystems.Equipment
{
    [Serializable]
    public abstract class EquipmentGridComponent : MonoBehaviour, IHasComponentStats, EquipmentGridFunctionalComponent, IHasGuiName
    {
        [SerializeField] private string guiName;
        [SerializeField] private Vector2Int gridPosition;
        [SerializeField] private Vector2Int gridSpan;
        [SerializeField] private Sprite icon;
        [SerializeField] private string gridName;
        [SerializeField] private GridComponentType componentType;
        [SerializeField] private Hardpoint hardpoint;
        [SerializeField] private float mass;
        [SerializeField] private ShipClass[] compatibleShipClasses;

        public string StatComponentName => guiName;

        /// <summary>
        /// Builds a new list on every read, and subclasses override it to add stats. Mass is
        /// flagged lower-is-better and shown in tons.
        /// </summary>
        public virtual List<ComponentToPrint> ComponentStats => new List<ComponentToPrint>()
        {
            new ComponentToPrint("Mass", c => c.As<EquipmentGridComponent>().mass,
                    moreIsBetter: false, formatter: TextFormatter.Tons, comparer: ComponentToPrint.FloatComparer)
        };

        public string GuiName => guiName;
        public Vector2Int GridSpan => gridSpan;
        public Sprite Icon => icon;
        public string GridName => gridName;
        /// <summary>
        /// Appends the name of the nearest EquipmentGrids found up the transform hierarchy.
        /// </summary>
        public string DebugName => guiName + " (" + transform.GetYoungestComponentInParents<EquipmentGrids>().name + ")";
        public GridComponentType ComponentType => componentType;
        public float Mass => mass;
        public Hardpoint Hardpoint
        {
            get => hardpoint;
            set => hardpoint = value;
        }
        public Vector2Int GridPosition
        {
            get => gridPosition;
            set => gridPosition = value;
        }
        public bool CanFit(ShipClass shipClass)
        {
            return compatibleShipClasses.Contains(shipClass);
        }

        public T As<T>() where T : class, IHasComponentStats => this as T;
        
        /// <summary>
        /// Combines base equality with the GUI and grid names, and GetHashCode uses the same three
        /// parts so that equal objects hash alike.
        /// </summary>
        protected bool Equals(EquipmentGridComponent other)
        {
            return base.Equals(other) && guiName == other.guiName && gridName == other.gridName;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((EquipmentGridComponent) obj);
        }

        /// <summary>
        /// Looser than Equals: placement is ignored, so two copies of the same model on different
        /// grids or cells match.
        /// </summary>
        public bool IsSameAs(EquipmentGridComponent other)
        {
            return componentType == other.componentType &&
                   GuiName == other.GuiName &&
                   Icon == other.Icon &&
                   this.GetType() == other.GetType();
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((base.GetHashCode() * 397) ^ (guiName != null ? guiName.GetHashCode() : 0)) * 397 ^
                       (gridName != null ? gridName.GetHashCode() : 0);
            }
        }

        public virtual string Description(EquipmentGridComponent other = null,
            IEnumerable<ComponentToPrint> additionalStats = null)
        {
            return StatPrinter.PrintStatsFor(this, other != null && CanBeComparedTo(other) ? other : null, additionalStats);
        }

        public void DropInGrid(string gridName, Vector2Int positionInGrid)
        {
            this.gridName = gridName;
            gridPosition = positionInGrid;
        }

        /// <summary>
        /// Walks from the runtime type up to, but excluding, MonoBehaviour, because GetFields with
        /// these flags does not return private fields declared on base types. Only [SerializeField]
        /// fields are gathered, and each is copied onto other, which must be an instance of a type
        /// declaring them or SetValue throws.
        /// </summary>
        public void CopyTo(Component other)
        {
            var serializedFields =
                new List<FieldInfo>();
            for (var type = GetType();
                type != null && type != typeof(EquipmentGridComponent).BaseType;
                type = type.BaseType)
            {
                serializedFields.AddRange(
                    type.GetFields(BindingFlags.Public | BindingFlags.NonPublic |
                                   BindingFlags.Instance)
                        .Where(field => Attribute.IsDefined(field, typeof(SerializeField))));
            }

            foreach (var otherField in serializedFields)
            {
                otherField.SetValue(other, otherField.GetValue(this));
            }
        }

        /// <summary>
        /// True only for a different model of the same component type, so an identical model is
        /// never compared against itself.
        /// </summary>
        public virtual bool CanBeComparedTo(EquipmentGridComponent other)
        {
            return !IsSameAs(other) && componentType == other.componentType;
        }

        public void UpdateFrom(GalaxyView.SerializedEquipmentGridComponent s)
        {
            name = s.ComponentName;
            gridName = s.GridName;
            gridPosition = s.GridPosition;
        }
    }
}
