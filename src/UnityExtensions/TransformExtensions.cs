/*
 * Extension helpers for Unity transforms: walking up the parent chain for shared ancestors,
 * components, names and paths; direction and distance from a transform to positions, objects and
 * KnownObject effective positions; sibling and child lists; and rectangles built from
 * RectTransform offsets. The walks follow parent links until null, so full names and paths run
 * from the scene root.
 */
using System.Collections.Generic;
using System.Linq;
using LORVEVEX.ShipSystems;
using UnityEngine;
using UnityExtensions;

namespace LORVEVEX.UnityExtensions
{
	public static class TransformExtensions
	{
		// Search upwards in hierarchy
		public static bool hasCommonParentWith(this Transform me, Transform testedObject)
		{
			// The list includes me itself, so the result is true when the tested object is me, one
			// of my ancestors, or a descendant of any of them; transforms under different roots
			// return false.
			var allParents = me.allParents();
			while (testedObject != null)
			{
				if (allParents.Contains(testedObject))
					return true;
				testedObject = testedObject.parent;
			}
			return false;
		}

		public static Vector3 Towards(this Transform me, Transform targetTransform)
		{
			// Returns a world-space unit vector; Unity normalizes a zero-length difference to the
			// zero vector.
			return (targetTransform.position - me.position).normalized;
		}
	
		public static Vector3 Towards(this Transform me, Vector3 targetPositionAbs)
		{
			return (targetPositionAbs - me.position).normalized;
		}
	
		public static Vector3 Towards(this Transform me, MonoBehaviour target)
		{
			return (target.transform.position - me.position).normalized;
		}
		
		public static Vector3 LocalTowards(this Transform me, Transform targetTransform)
		{
			// InverseTransformDirection applies rotation only, so the local direction stays unit
			// length whatever the transform's scale.
			return me.InverseTransformDirection((targetTransform.position - me.position).normalized);
		}
	
		public static Vector3 LocalTowards(this Transform me, Vector3 targetPositionAbs)
		{
			return me.InverseTransformDirection((targetPositionAbs - me.position).normalized);
		}
	
		public static Vector3 LocalTowards(this Transform me, KnownObject ko)
		{
			return me.InverseTransformDirection((ko.EffectivePosition - me.position).normalized);
		}
	
		public static Vector3 LocalTowards(this Transform me, MonoBehaviour target)
		{
			return me.InverseTransformDirection((target.transform.position - me.position).normalized);
		}
		
		public static string FullName(this Transform me)
		{
			Transform current = me;
			var sb = new System.Text.StringBuilder();
			while (current != null)
			{
				// Inserts at the front so the root comes first; "Gun" under "Ship" under "Root"
				// gives "Root/Ship/Gun" after the trailing slash is cut.
				sb.Insert(0, current.name + "/");
				current = current.parent;
			}
			return sb.ToString(0, sb.Length - 1);
		}

		public static List<Transform> allParents(this Transform me)
		{
			var current = me;
			var result = new List<Transform>();
			while (current != null)
			{
				result.Add(current);
				current = current.parent;
			}
			return result;
		}

		public static T GetYoungestComponentInParents<T>(this Transform me)
			where T : Component
		{
			// Starts at the parent, so a component on me itself is never returned; gives the
			// nearest ancestor's component, or null.
			do
			{
				me = me.parent;

				if (me && me.GetComponent<T>() != null)
				{
					return me.GetComponent<T>();
				}
			} while (me != null);

			return default(T);
		}

		public static T GetEldestComponentInParents<T>(this Transform me)
			where T : Component
		{
			// Gathers matches from nearest to farthest, so the last one is the ancestor closest to
			// the root.
			var result = new List<T>();
			do
			{
				me = me.parent;

				if (me && me.GetComponent<T>() != null)
				{
					result.Add(me.GetComponent<T>());
				}
			} while (me != null);

			return result.LastOrDefault();
		}

		public static float DistanceTo(this Transform me, Transform other)
		{
			return Vector3.Distance(me.position, other.position);
		}

		public static float DistanceTo(this Transform me, GameObject other)
		{
			return Vector3.Distance(me.position, other.transform.position);
		}

		public static float DistanceTo(this Transform me, MonoBehaviour other)
		{
			return Vector3.Distance(me.position, other.transform.position);
		}

		public static float DistanceTo(this Transform me, Vector3 position)
		{
			return Vector3.Distance(me.position, position);
		}

		public static float DistanceTo(this Transform me, KnownObject ko)
		{
			return Vector3.Distance(me.position, ko.EffectivePosition);
		}

		public static float DistanceTo(this Transform me, Collider c)
		{
			return Vector3.Distance(me.position, c.transform.position);
		}

		public static Rect OffsetRect(this RectTransform me)
		{
			// Position offsetMin and size offsetMax minus offsetMin; offsets (10,5) and (50,25)
			// give a 40 by 20 rect at (10,5).
			return new Rect(me.offsetMin, me.offsetMax - me.offsetMin);
		}
		
		public static Vector3 Left(this Transform me)
		{
			// Rotates forward around world up, not the transform's own up, so on a pitched or
			// rolled transform this differs from its own left or right axis.
			return Quaternion.AngleAxis(-90f, Vector3.up) * me.forward;
		}
		
		public static Vector3 Right(this Transform me)
		{
			return Quaternion.AngleAxis(90f, Vector3.up) * me.forward;
		}

		public static IEnumerable<T> GetComponentsInSiblings<T>(this Transform me)
		{
			var myParent = me.parent;
			// Root objects have no siblings and get an empty result; me itself is skipped.
			if (myParent == null)
				return new T[]{};

			var result = new List<T>();
			for (int i = 0; i < myParent.childCount; i++)
			{
				var sibling = myParent.GetChild(i);
				if (sibling == me)
					continue;
				
				var component = sibling.GetComponent<T>();
				if (component != null)
					result.Add(component);
			}
			return result;
		}

		public static IEnumerable<Transform> Children(this Transform me)
		{
			// Copies the children into an array at call time, so later reparenting does not change
			// the result.
			var result = new Transform[me.childCount];
			for (int i = 0; i < me.childCount; i++)
			{
				result[i] = me.GetChild(i);
			}
			return result;
		}

		public static string PathToSceneRoot(this Transform t, System.Predicate<Transform> stopCondition = null)
		{
			var parts = new List<string>();
			while (t != null)
			{
				parts.Insert(0, t.name);
				t = t.parent;
				// The stop test sees the parent after the current name is added, so the matching
				// transform is left out; Gun under Ship under Root, stopped at Root, gives
				// "Ship/Gun".
				if (stopCondition != null && stopCondition(t))
					break;
			}
			return string.Join("/", parts);
		}
		
		public static string PathTo(this Transform me, Transform myParent)
		{
			// If myParent is not an ancestor, the predicate never matches and the path runs to the
			// scene root.
			return me.PathToSceneRoot(t => t == myParent);
		}

				
		public static Rect WorldRect(this RectTransform me)
		{
			// Shifts the offset rect by the parent's world position, so the transform must have a
			// parent.
			return me.OffsetRect().OffsetBy(me.parent.transform.position.WithoutZ());
		}
		
	}
}
