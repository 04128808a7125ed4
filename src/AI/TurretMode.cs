/*
 * Three turret modes: defend the ship, attack my target, manual trigger.
 */
namespace LORVEVEX.AI
{
    public enum TurretMode
    {
        DefendShip,
        AttackMyTarget,
        ManualTrigger
    }
}
