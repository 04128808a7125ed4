/*
 * Contract for power-consuming shield equipment: cooldown, maximum recharge rate with its power
 * drain at that rate and a power priority, plus maximum hit points keyed by shield or armor index.
 */
using UnityEngine;
using UnityEngine.Assertions;
using LORVEVEX.DamageRelated;
using LORVEVEX.ShipSystems.Power;

namespace LORVEVEX.ShipSystems.Equipment {
	public interface ShieldComponent : IComponentConsumesPower, EquipmentGridFunctionalComponent, IHasGuiName
	{
		float ShieldCooldown {
			get;
		}

		float MaxShieldRechargeRate {
			get;
		}

		float PowerDrainAtMaxRechargeRate {
			get;
		}

		int ShieldRechargePowerPriority {
			get;
		}

		ShieldOrArmorIndexFloatDictionary MaxHitPoints {
			get;
		}
	}
}
