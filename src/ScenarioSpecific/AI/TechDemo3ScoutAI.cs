using System;
using System.Collections.Generic;
using LORVEVEX.AI;
using LORVEVEX.Common;
using LORVEVEX.ShipSystems;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LORVEVEX.ScenarioSpecific.AI
{
/// <summary>
/// Tech Demo 3 scout AI. Hostile to the player; picks starships as targets.
/// </summary>
public class TechDemo3ScoutAI : ShipAI
{
    /// <summary>
    /// Creates TD3 Scout AI component.
    /// </summary>
    public TechDemo3ScoutAI()
    {
        CanTakeOrdersFromMapScreen = false;
        cheatOrientationDistance = 0.2f;
        hostileRaces = new List<Race>
        {
            Race.PLAYER,
        };
    }

    /// <summary>
    /// Returns the TD3 scout targeting filter: occasionally only ships that aren't running away from the destroyer, otherwise any starship.
    /// </summary>
    public override Func<KnownObject, bool> TargetFilter()
    {
        // About 35% of calls return the filter that skips ships fleeing the destroyer; all others
        // return a filter that allows any starship.
        if (Random.value < 0.35f)
            return IsNotRunningAwayFromDestroyer;
        return ko => ko.RadarTarget.GetComponent<Steering>().isStarship;
    }

    /// <summary>
    /// Checks whether the target isn't the ship being chased by the destroyer.
    /// </summary>
    /// <param name="target">The candidate target.</param>
    /// <returns>True if the target is allowed.</returns>
    private static bool IsNotRunningAwayFromDestroyer(KnownObject target)
    {
        // Only ships with TechDemo3PlayerShipAI can pass; any other ship is rejected.
        return target.RadarTarget.GetComponent<TechDemo3PlayerShipAI>() != null
               && !target.RadarTarget.GetComponent<TechDemo3PlayerShipAI>().IsRunningAwayFromDestroyer;
    }
}
}
