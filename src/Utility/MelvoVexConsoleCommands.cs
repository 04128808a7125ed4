/*
 * Registers debug console commands in Awake that list scene objects, list or set a ship's damage
 * materials, add credits and recharge power storages. Every handler except ls first passes its
 * arguments through FixArgs, which joins them again and splits only on spaces outside double
 * quotes, so a quoted ship name with spaces arrives as one argument. Argument counts include the
 * command name in args[0], so a command taking one argument expects two entries. When the ship
 * name is omitted, the player ship is used.
 */
using System;
using System.Collections.Generic;
using LORVEVEX.Controllers;
using LORVEVEX.DamageRelated;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LORVEVEX.Utility {
public class MelvoVexConsoleCommands : MonoBehaviour {

	private void Awake() {
		DebugCommands.Instance.AddCommand("ls", lsScene, "list scene objects", "");

		DebugCommands.Instance.AddCommand("lsdmg", lsDamage, "list internal damage of a ship " +
			"or PlayerShip", "[ship-name]");

		DebugCommands.Instance.AddCommand("dmg", damage, "damage a ship",
			"ship-name material hp");

		DebugCommands.Instance.AddCommand("credits", addCredits, "add credits", "[ship-name] " +
			"creditsAmount");
		DebugCommands.Instance.AddCommand("recharge", recharge, "recharge all power storages",
			"[ship-name]");
	}

	/// <summary>
	/// A null name picks the player ship through FindObjectOfType; otherwise GameObject.Find
	/// matches an active object by name. The method logs a message and returns null when the object
	/// or its Damage component is missing.
	/// </summary>
	private static Damage findShipDamage([CanBeNull] string name) {
		var go = name == null ? Object.FindObjectOfType<PlayerShip>().gameObject :
 GameObject.Find(name);

		if (go == null) {
			Debug.Log("No such ship");
			return null;
		}

		var damage = go.GetComponent<Damage>();

		if (damage == null) {
			Debug.Log("It has no damage component");
			return null;
		}

		return damage;
	}

	private void damage(string[] args) {
		args = FixArgs(args);

		if (args.Length != 4) {
			Debug.Log("need 3 arguments");
			return;
		}

		var damage = findShipDamage(args.Length < 2 ? null : args[1]);

		if (damage == null) {
			return;
		}

		// Only the first material whose subsysKey equals args[2] has its hp set; for example, dmg
		// Fighter hull 5 sets that material to 5. DealDamage then runs with a context whose
		// numeric and vector arguments are zero.
		var materials = Array.FindAll(damage.materials, mat => mat.subsysKey.Equals(args[2]));

		if (materials.Length < 1) {
			Debug.Log("no such material");
			return;
		}

		// Convert.ToInt32 throws FormatException when hp is not an integer.
		var hp = Convert.ToInt32(args[3]);

		materials[0].hp = hp;

		damage.DealDamage(new DamageContext(0, 0, Vector3.zero, Vector3.zero, damage.gameObject,
			null, DamageType.SHIELDS_THEN_HULL, Vector3.zero, false));
	}

	private void addCredits(string[] args) {
		args = FixArgs(args);

		if (args.Length != 2 && args.Length != 3) {
			Debug.Log("need 1 or 2 arguments");
			return;
		}

		// The amount is always the last entry: credits 500 adds 500 to the player ship, while
		// credits Trader 500 adds it to the object named Trader.
		var amount = Convert.ToInt32(args[args.Length - 1]);

		var ship = args.Length == 2 ? EntityManagers.Instance.PlayerShip : GameObject.Find(args[1]);

		ship.GetComponent<LORVEVEX.Common.CreditsHolder>().Credits += amount;
	}

	private void recharge(string[] args) {
		args = FixArgs(args);

		if (args.Length != 1 && args.Length != 2) {
			Debug.Log("need 0 or 1 argument");
			return;
		}

		var ship = args.Length == 1 ? EntityManagers.Instance.PlayerShip : GameObject.Find(args[1]);

		// Each power storage on the chosen ship is reset through ResetLevel.
		ship.GetComponent<LORVEVEX.ShipSystems.Power.PowerSystem>().Storages
			.ForEach(s => s.ResetLevel());
	}

	private static void lsDamage(string[] args) {
		args = FixArgs(args);

		if (args.Length != 1 && args.Length != 2) {
			Debug.Log("Specify the ship");
			return;
		}

		var damage = findShipDamage(args.Length < 2 ? null : args[1]);

		if (damage == null) {
			return;
		}

		foreach (var mat in damage.materials) {
			Debug.LogFormat("{0}: {1} / {2}", mat.subsysKey, mat.hp, mat.initialHp);
		}
	}

	private static void lsScene(string[] args) {
		// FindObjectsOfType returns only active objects, so inactive roots and their trees are not
		// listed.
		var transforms = Object.FindObjectsOfType<Transform>();

		foreach (var t in transforms) {
			if (t.parent != null) {
				continue;
			}

			walkScene(t, 0);
		}
	}

	/// <summary>
	/// Fixes improper quoting of command line arguments due to Unity's splitting method (C# string.Split() used
	/// internally).
	/// </summary>
	/// <returns>The properly fixed args.</returns>
	/// <param name="args">Arguments.</param>
	private static string[] FixArgs(string[] args) {
		// Worked example: the entries dmg, "My, Ship", hull, 5 join into dmg "My Ship" hull 5. The
		// space inside the quotes is skipped while startQuoteIndex is set, so the result is dmg,
		// My Ship, hull, 5. Empty input gives an empty array.
		List<string> result = new List<string>();

		var data = string.Join(" ", args);

		int i = 0;
		int startIndex = 0;
		int startQuoteIndex = -1;

		while (i < data.Length) {

			if (data[i] == '"') {

				if (startQuoteIndex == -1) {

					startQuoteIndex = i;

				} else {

					startQuoteIndex = -1;
				}

			} else if (data[i] == ' ' && startQuoteIndex == -1) {

				string s = data.Substring(startIndex, i - startIndex);

				if (s.StartsWith("\"")) {

					// Strips the first and last character on the assumption that the token ends in
					// a quote.
					s = s.Substring(1, s.Length - 2);
				}

				result.Add(s);

				startIndex = i + 1;
			}

			i++;
		}

		// The last token has no trailing space, so it is added after the loop with the same quote
		// stripping.
		if (startIndex < data.Length) {

			string s = data.Substring(startIndex);

			result.Add(s.StartsWith("\"") ? s.Substring(1, s.Length - 2) : s);
		}

		return result.ToArray();
	}

	private static void walkScene(Transform transform, int depth) {
		// Depth 0 is a root, so at most four levels are printed and deeper children are cut off.
		if (depth > 3) {
			return;
		}

		var sep = "";

		// Each level adds three spaces of indent.
		for (var i = 0; i < depth; i++) {
			sep += "   ";
		}

		Debug.Log(sep + transform.name);

		for (var i = 0; i < transform.childCount; i++) {
			walkScene(transform.GetChild(i), depth + 1);
		}
	}
}
}
