// Stand-in for the Rewired input asset: ReInput.players, a Player whose actions read the state that the host sets by
// action id (EngineHost.SetAction), its controllers and maps, the Dev attributes of src/ATWI, ControlMapper and
// RewiredEventSystem. An action's name is its constant's name in ATWI.Action; its map category is the ATWI.Category
// constant named by its ActionIdFieldInfo category (Default when there is none). Input counts as the keyboard's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Rewired {
	public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

	public enum ModifierKey { None, Alt }

	public class Controller {
		public string name { get; }
		public ControllerType type { get; }
		internal Controller(string name, ControllerType type) { this.name = name; this.type = type; }
	}

	public class Joystick : Controller {
		private Joystick(string name) : base(name, ControllerType.Joystick) { }
	}

	public class ControllerMap {
		public Controller controller { get; }
		internal ControllerMap(Controller controller) { this.controller = controller; }
	}

	/// <summary>A binding of an action to an element of a controller; the stand-in binds each action to one keyboard
	/// element named after the action, with no modifier keys.</summary>
	public class ActionElementMap {
		public ControllerMap controllerMap { get; }
		public string actionDescriptiveName { get; }
		public string elementIdentifierName { get; }
		public ModifierKey modifierKey1 { get; }
		public ModifierKey modifierKey2 { get; }
		public ModifierKey modifierKey3 { get; }
		internal ActionElementMap(ControllerMap map, string actionDescriptiveName, string elementIdentifierName) {
			controllerMap = map;
			this.actionDescriptiveName = actionDescriptiveName;
			this.elementIdentifierName = elementIdentifierName;
		}
	}

	/// <summary>The game's actions (ATWI.Action), found by reflection over the loaded assemblies.</summary>
	internal static class Actions {
		internal class Info {
			internal int id, category;
			internal string name, friendlyName;
		}

		private static List<Info> all;

		private static Type FindType(string name) =>
			AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null);

		private static List<Info> All {
			get {
				if (all != null) return all;
				var actionType = FindType("ATWI.Action");
				if (actionType == null) return new List<Info>();
				var categoryType = FindType("ATWI.Category");
				return all = actionType.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral).Select(f => {
					var attribute = f.GetCustomAttribute<Dev.ActionIdFieldInfoAttribute>();
					var category = attribute?.categoryName == null ? null : categoryType?.GetField(attribute.categoryName.Replace(" ", ""));
					return new Info {
						id = (int)f.GetRawConstantValue(), name = f.Name, friendlyName = attribute?.friendlyName ?? f.Name,
						category = category != null && category.IsLiteral ? (int)category.GetRawConstantValue() : 0
					};
				}).ToList();
			}
		}

		internal static Info Find(int id) => All.FirstOrDefault(a => a.id == id);
		internal static Info Find(string name) => All.FirstOrDefault(a => a.name == name);
	}

	public static class ReInput {
		public static PlayerHelper players { get; } = new PlayerHelper();

		/// <summary>The joysticks plugged in: none, as the host has only a keyboard and a mouse.</summary>
		internal static readonly List<Joystick> ConnectedJoysticks = new List<Joystick>();

		public sealed class PlayerHelper {
			private readonly Dictionary<int, Player> byId = new Dictionary<int, Player>();

			public Player GetPlayer(int playerId) {
				if (!byId.TryGetValue(playerId, out var player)) byId[playerId] = player = new Player();
				return player;
			}
		}
	}

	public class Player {
		public ControllerHelper controllers { get; } = new ControllerHelper();

		private float Value(int actionId) => controllers.maps.IsDisabled(actionId) ? 0f : EngineHost.GetAction(actionId);
		private float Previous(int actionId) => controllers.maps.IsDisabled(actionId) ? 0f : EngineHost.GetPreviousAction(actionId);

		public bool GetButton(int actionId) => Value(actionId) != 0;
		public bool GetButtonDown(int actionId) => Value(actionId) != 0 && Previous(actionId) == 0;
		public bool GetButtonUp(int actionId) => Value(actionId) == 0 && Previous(actionId) != 0;
		public bool GetAnyButton() => EngineHost.AnyAction;
		public float GetAxis(int actionId) => Value(actionId);

		/// <summary>Whether input of that controller type drives the action: the last active controller's.</summary>
		public bool IsCurrentInputSource(int actionId, ControllerType controllerType) =>
			controllers.GetLastActiveController().type == controllerType;

		public sealed class ControllerHelper {
			private readonly Controller keyboard = new Controller("Keyboard", ControllerType.Keyboard);

			public MapHelper maps { get; }
			public IList<Joystick> Joysticks => ReInput.ConnectedJoysticks.AsReadOnly();

			internal ControllerHelper() { maps = new MapHelper(keyboard); }

			public Controller GetLastActiveController() => keyboard;

			public sealed class MapHelper {
				private readonly Controller keyboard;
				private readonly HashSet<(ControllerType, int)> disabled = new HashSet<(ControllerType, int)>();

				internal MapHelper(Controller keyboard) { this.keyboard = keyboard; }

				/// <summary>Actions that the mouse also drives (its left button fires the guns), so a switched-off
				/// keyboard map leaves them working.</summary>
				private static readonly string[] mouseBound = { "FireGuns" };

				/// <summary>Whether every map that binds the action (the keyboard's, and the mouse's for a mouse-bound
				/// one) is switched off for the action's category.</summary>
				internal bool IsDisabled(int actionId) =>
					Actions.Find(actionId) is Actions.Info a && disabled.Contains((ControllerType.Keyboard, a.category))
					&& (!mouseBound.Contains(a.name) || disabled.Contains((ControllerType.Mouse, a.category)));

				public void SetMapsEnabled(bool state, ControllerType controllerType, int categoryId) {
					if (state) disabled.Remove((controllerType, categoryId));
					else disabled.Add((controllerType, categoryId));
				}

				public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId, bool skipDisabledMaps) {
					var action = Actions.Find(actionId);
					if (action == null || skipDisabledMaps && IsDisabled(actionId)) yield break;
					yield return new ActionElementMap(new ControllerMap(keyboard), action.friendlyName, action.name);
				}

				public IEnumerable<ActionElementMap> ElementMapsWithAction(string actionName, bool skipDisabledMaps) =>
					Actions.Find(actionName) is Actions.Info a ? ElementMapsWithAction(a.id, skipDisabledMaps) : Enumerable.Empty<ActionElementMap>();
			}
		}
	}
}

namespace Rewired.Dev {
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ActionIdFieldInfoAttribute : Attribute {
		public string categoryName { get; set; }
		public string friendlyName { get; set; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class PlayerIdFieldInfoAttribute : Attribute {
		public string friendlyName { get; set; }
	}
}

namespace Rewired.UI.ControlMapper {
	/// <summary>Rewired's control remapping screen: the stand-in keeps only whether it is open.</summary>
	public class ControlMapper : MonoBehaviour {
		public bool isOpen { get; private set; }
		public void Toggle() => isOpen = !isOpen;
	}
}

namespace Rewired.Integration.UnityUI {
	/// <summary>Rewired's event system for Unity UI; UI navigation by Rewired actions is not simulated.</summary>
	public class RewiredEventSystem : UnityEngine.EventSystems.EventSystem { }
}
