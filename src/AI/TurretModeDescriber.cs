/*
 * Maps each TurretMode to a description and a display name shown to the player. Modes without a
 * case fall back to a placeholder description and to the enum value's own name.
 */
using UnityEngine;

namespace LORVEVEX.AI {
  public static class TurretModeDescriber {
    public static string Describe(TurretMode turretMode) {
      switch (turretMode) {
        case TurretMode.DefendShip:
          return "Turret will attack enemies and missiles it can track based on which target is the most dangerous.";
        case TurretMode.ManualTrigger:
          return "Turret will track the currently selected target, but only fire when you press the trigger.";
        case TurretMode.AttackMyTarget:
          return "Turret will attack only the currently selected target.";
        default:
          return "This command has no description yet.";
      }
    }

    public static string Name(TurretMode turretMode) {
      switch (turretMode) {
        case TurretMode.DefendShip:
          return "Defend ship";
        case TurretMode.ManualTrigger:
          return "Manual trigger";
        case TurretMode.AttackMyTarget:
          return "Attack my target";
        default:
          // Unknown modes show the enum value's identifier, so newly added modes still get a
          // readable label.
          return $"{turretMode}";
      }
    }
  }
}
