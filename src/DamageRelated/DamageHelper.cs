/*
 * Finds a target's collider and measures its combined collider bounds. It also maps a per-side
 * value dictionary to a shield or armor damage model. The model drives two things: a short name
 * ("2", "4" or "6") and the list of HUD rows printed for a shield component. The entry count alone
 * picks the model, and DamageModelName and DescribeDamageModelSegments both throw for any model
 * that is not two, four or six sides.
 */
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.ShipHUD.ComponentStats;
using LORVEVEX.ShipSystems;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.DamageRelated
{
    public static class DamageHelper
    {
        /// <summary>
        /// The search order is the target's own collider, then the first collider under its
        /// "Geometry" child, then the first collider anywhere below the target. It returns null
        /// when none of these exist.
        /// </summary>
        public static Collider FindTargetCollider(Transform target)
        {
            var collider = target.GetComponent<Collider>();
            
            if (collider == null)
            {
                // what we really want is to grab the mass of physics entities and the bounds of static ones (ie. planets)
                var child = target.transform.Find("Geometry");
                if (child != null)
                {
                    collider = child.GetComponentInChildren<Collider>();
                }
            }

            if (collider == null)
            {
                // needed to find the right material on static objects (ie planets).
                collider = target.GetComponentInChildren<Collider>();
            }
            
            return collider;
        }

        public static Vector2 TargetDimensionsFromGeometry(this Transform target)
        {
            var bounds = TargetBoundsFromGeometry(target.transform);
            
            return (bounds.max - bounds.min).WithoutY();
        }
        
        public static Bounds TargetBoundsFromGeometry(Transform target)
        {
            var originalRotation = target.rotation;
            try
            {
                // The target is measured unrotated, so the axis-aligned box follows the target's
                // own shape rather than its current heading. The finally block restores the
                // rotation even if measuring throws.
                target.rotation = Quaternion.identity;
                var child = target.Find("Geometry");
                if (child == null)
                {
                    // needed for spawned meteors
                    child = target;
                }
                // The first collider's bounds seed the result and the rest are encapsulated into
                // it, so at least one collider is expected under the chosen root.
                var bounds = child.GetComponentsInChildren<Collider>().Select(c => c.bounds).GetEnumerator();
                bounds.MoveNext();
                var returnedBounds = new Bounds(bounds.Current.center, bounds.Current.size);
                while (bounds.MoveNext())
                {
                    returnedBounds.Encapsulate(bounds.Current);
                }
                bounds.Dispose();
                return returnedBounds;
            }
            finally
            {
                target.rotation = originalRotation;
            }
        }

        public static ShieldOrArmorDamageModel GetShieldOrArmorDamageModel(
            Dictionary<ShieldOrArmorIndex, float> model)
        {
            // A null or empty dictionary means the object has no shield or armor, not an error.
            if (model == null || model.Count == 0)
            {
                return ShieldOrArmorDamageModel.ABSENT;
            }
            var sidesCount = model.Count;

            // Only the number of entries counts, not which sides they are. A dictionary holding
            // FRONT and LEFT still reads as TWO_SIDES, and three entries throw.
            switch (sidesCount)
            {
                case 2:
                    return ShieldOrArmorDamageModel.TWO_SIDES;
                case 4:
                    return ShieldOrArmorDamageModel.FOUR_SIDES;
                case 6:
                    return ShieldOrArmorDamageModel.SIX_SIDES;
                default:
                    throw new System.InvalidOperationException($"damage model with {model.Count} sides is not supported");
            }
        }

        public static string DamageModelName(this ShieldOrArmorIndexFloatDictionary model)
        {
            // ABSENT falls to the default branch, so an empty model throws here rather than
            // returning a name.
            switch (GetShieldOrArmorDamageModel(model.dictionary))
            {
                case ShieldOrArmorDamageModel.TWO_SIDES:
                    return "2";
                case ShieldOrArmorDamageModel.FOUR_SIDES:
                    return "4";
                case ShieldOrArmorDamageModel.SIX_SIDES:
                    return "6";
                default:
                    throw new System.InvalidOperationException($"damage model with {model.dictionary.Count} sides is not supported");
            }
        }

        /// <summary>
        /// The model passed in only decides which rows exist. Each row's lambda reads the printed
        /// component's own MaxHitPoints.
        /// </summary>
        public static IEnumerable<ComponentToPrint> DescribeDamageModel(ShieldOrArmorIndexFloatDictionary model)
        {
            var items = new List<ComponentToPrint>
            {
                new ComponentToPrint(
                    "Segments", 
                    c => DamageModelName(c.As<BaseShieldComponent>().MaxHitPoints)
                )
            };
            items.AddRange(DescribeDamageModelSegments(model));
            return items;
        }

        /// <summary>
        /// Each larger model lists the smaller model's sides first, in the order front, back, left,
        /// right, top, bottom.
        /// </summary>
        private static List<ComponentToPrint> DescribeDamageModelSegments(ShieldOrArmorIndexFloatDictionary model)
        {
            switch (GetShieldOrArmorDamageModel(model.dictionary))
            {
                case ShieldOrArmorDamageModel.TWO_SIDES: 
                    return new List<ComponentToPrint>
                    {
                        DescribeOneDamageModelSegment("front", ShieldOrArmorIndex.FRONT),
                        DescribeOneDamageModelSegment("back", ShieldOrArmorIndex.BACK)
                    };
                case ShieldOrArmorDamageModel.FOUR_SIDES:
                    return new List<ComponentToPrint>
                    {
                        DescribeOneDamageModelSegment("front", ShieldOrArmorIndex.FRONT),
                        DescribeOneDamageModelSegment("back", ShieldOrArmorIndex.BACK),
                        DescribeOneDamageModelSegment("left", ShieldOrArmorIndex.LEFT),
                        DescribeOneDamageModelSegment("right", ShieldOrArmorIndex.RIGHT)
                    };
                case ShieldOrArmorDamageModel.SIX_SIDES:
                    return new List<ComponentToPrint>
                    {
                        DescribeOneDamageModelSegment("front", ShieldOrArmorIndex.FRONT),
                        DescribeOneDamageModelSegment("back", ShieldOrArmorIndex.BACK),
                        DescribeOneDamageModelSegment("left", ShieldOrArmorIndex.LEFT),
                        DescribeOneDamageModelSegment("right", ShieldOrArmorIndex.RIGHT),
                        DescribeOneDamageModelSegment("top", ShieldOrArmorIndex.TOP),
                        DescribeOneDamageModelSegment("bottom", ShieldOrArmorIndex.BOTTOM)
                    };
                default:
                    throw new System.InvalidOperationException($"damage model with {model.dictionary.Count} sides is not supported");
            }
    }

        private static ComponentToPrint DescribeOneDamageModelSegment(
            string label,
            ShieldOrArmorIndex index)
        {
            return ComponentToPrint.FloatValue(
                $"Power {label}",
                c => c.As<BaseShieldComponent>().MaxHitPoints.dictionary[index]
            );
        }
    }
}
