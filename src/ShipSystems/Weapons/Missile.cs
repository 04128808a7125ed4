/*
 * Contract for a missile exposing its data and a projectile prefab.
 */
using UnityEngine;
using LORVEVEX.DamageRelated;
namespace LORVEVEX.ShipSystems.Weapons {
	public interface Missile {
		MissileData MissileData { get; }
		Transform ProjectilePrefab{ get; }
	}
}
