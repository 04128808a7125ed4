// Stand-in for the DamageFX asset (damage marks painted onto a mesh): keeps the hits it is given until Clear.
using System.Collections.Generic;
using UnityEngine;

public class DamageFX : MonoBehaviour {
	public struct HitMark {
		public Vector3 point;
		public float radius, wetness, soot, heat, damage;
	}

	public readonly List<HitMark> Hits = new List<HitMark>();

	public void Hit(Vector3 point, float radius, float wetness, float soot, float heat, float damage) =>
		Hits.Add(new HitMark { point = point, radius = radius, wetness = wetness, soot = soot, heat = heat, damage = damage });

	public void Clear() => Hits.Clear();
}
