// Stand-in for the DamageFX asset (damage marks painted onto a mesh): paints nothing.
using UnityEngine;

public class DamageFX : MonoBehaviour {
	public void Hit(Vector3 point, float radius, float wetness, float soot, float heat, float damage) { }

	public void Clear() { }
}
