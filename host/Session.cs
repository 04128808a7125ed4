// The host's input commands (README, "Start"): each drives the engine stand-in the way the player's devices would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host {
	public class Session {
		private static readonly Dictionary<string, int> actionIds = typeof(ATWI.Action)
			.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral)
			.ToDictionary(f => f.Name, f => (int)f.GetRawConstantValue(), StringComparer.OrdinalIgnoreCase);

		/// <summary>Starts afresh and plays the given scene as the editor would, with "root" (Rewired's player) open next to it.</summary>
		public Session(string scene = "root") {
			EngineHost.Reset();
			Scenes.RegisterAll();
			SceneManager.LoadScene(scene);
			if (scene != "root") SceneManager.LoadScene("root", LoadSceneMode.Additive);
			EngineHost.Frame();
		}

		public static int ActionId(string name) =>
			actionIds.TryGetValue(name, out var id) ? id : throw new ArgumentException("unknown action " + name);

		private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

		public void Run(string line) {
			var words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#")) return;
			var rest = line.Trim().Substring(words[0].Length).Trim();
			switch (words[0]) {
				case "wait": EngineHost.Play(Number(words[1])); break;
				case "press": Press(ActionId(words[1])); break;
				case "hold":
					EngineHost.SetAction(ActionId(words[1]), 1);
					EngineHost.Play(Number(words[2]));
					EngineHost.SetAction(ActionId(words[1]), 0);
					EngineHost.Frame();
					break;
				case "axis": EngineHost.SetAction(ActionId(words[1]), Number(words[2])); break;
				case "key":
					var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
					if (words.Length > 2) { EngineHost.SetKey(key, words[2] == "down"); EngineHost.Frame(); break; }
					EngineHost.SetKey(key, true); EngineHost.Frame();
					EngineHost.SetKey(key, false); EngineHost.Frame();
					break;
				case "mouse": Point(null); EngineHost.SetMousePosition(new Vector3(Number(words[1]), Number(words[2]))); break;
				case "button": EngineHost.SetMouseButton(int.Parse(words[1]), words[2] == "down"); EngineHost.Frame(); break;
				case "scroll": EngineHost.Scroll(new Vector2(0, Number(words[1]))); EngineHost.Frame(); break;
				case "click": Click(rest); break;
				case "drag": Drag(rest); break;
				case "console":
					if (!EngineHost.ConsoleCommands.TryGetValue(words[1], out var command)) throw new ArgumentException("unknown console command " + words[1]);
					command(words.Skip(2).ToArray());
					EngineHost.Frame();
					break;
				case "screen": Console.Write(Screen()); break;
				case "quit": EngineHost.Quit(); break;
				default: throw new ArgumentException("unknown command " + words[0]);
			}
		}

		public void Press(int actionId) {
			EngineHost.SetAction(actionId, 1); EngineHost.Frame();
			EngineHost.SetAction(actionId, 0); EngineHost.Frame();
		}

		private GameObject hovered;

		/// <summary>The pointer moves onto a UI object: the object it leaves gets its "exit" handlers, this one its "enter"
		/// handlers. A drag also moves the mouse onto the object (the centre of its rect: UI space is screen pixels), as
		/// the drop handlers read where it is; a click leaves the mouse where it was, as flying reads it.</summary>
		private void Point(GameObject go, bool moveMouse = true) {
			if (moveMouse && go != null && go.transform is RectTransform rt) EngineHost.SetMousePosition(rt.TransformPoint(rt.rect.center));
			if (go == hovered) return;
			var data = new PointerEventData(UnityEngine.Object.FindObjectOfType<EventSystem>());
			if (hovered != null) {
				foreach (var h in hovered.GetComponents<IPointerExitHandler>()) h.OnPointerExit(data);
				Wiring.Raise(hovered, "exit", data);
			}
			hovered = go;
			if (go == null) return;
			foreach (var h in go.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(data);
			Wiring.Raise(go, "enter", data);
		}

		/// <summary>The active object at that path; "NAME#N" in it stands for the Nth of several objects at the same path,
		/// in the order that `screen` lists them (e.g. "Turret list/Row(Clone)#2/Command").</summary>
		public static GameObject Find(string path) {
			path = path.Trim().Trim('"');
			var m = System.Text.RegularExpressions.Regex.Match(path, @"^(.+?)#(\d+)(?:/(.+))?$");
			if (!m.Success) return GameObject.Find(path) ?? throw new ArgumentException("no active object at " + path);
			var nth = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => ("/" + Path(t)).EndsWith("/" + m.Groups[1].Value))
				.ElementAtOrDefault(int.Parse(m.Groups[2].Value) - 1);
			var found = nth == null || !m.Groups[3].Success ? nth : nth.Find(m.Groups[3].Value);
			return found != null && found.gameObject.activeInHierarchy ? found.gameObject : throw new ArgumentException("no active object at " + path);
		}

		/// <summary>What a pointer click does on the UI object at that path: a button's onClick, a toggle's flip, the
		/// handlers that the editor wired, or a slider's or dropdown's new value when one follows the path.</summary>
		public void Click(string args) {
			var (path, value) = SplitValue(args);
			var go = Find(path);
			Point(go, false);
			var selectable = go.GetComponent<Selectable>();
			if (selectable != null && !selectable.interactable) return;
			if (go.GetComponent<Button>() is Button button) button.onClick.Invoke();
			else if (go.GetComponent<Toggle>() is Toggle toggle) toggle.isOn = !toggle.isOn;
			else if (go.GetComponent<Slider>() is Slider slider) slider.value = Number(value);
			else if (go.GetComponent<Dropdown>() is Dropdown dropdown) dropdown.value = int.Parse(value);
			Wiring.Raise(go, "click", new PointerEventData(UnityEngine.Object.FindObjectOfType<EventSystem>()));
			EngineHost.Frame();
		}

		private static (string, string) SplitValue(string args) {
			if (args.StartsWith("\"")) {
				int end = args.IndexOf('"', 1);
				return (args.Substring(1, end - 1), args.Substring(end + 1).Trim());
			}
			var parts = args.Split(new[] { ' ' }, 2);
			return (parts[0], parts.Length > 1 ? parts[1] : "");
		}

		/// <summary>A drag from one UI object and a drop on another, with the handlers a pointer reaches.</summary>
		public void Drag(string args) {
			var (from, to) = SplitValue(args);
			var source = Find(from);
			var target = Find(to.Trim('"'));
			var data = new PointerEventData(UnityEngine.Object.FindObjectOfType<EventSystem>());
			Point(source);
			foreach (var h in source.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
			Wiring.Raise(source, "beginDrag", data);
			EngineHost.Frame();
			Point(target);
			Wiring.Raise(source, "drag", data);
			Wiring.Raise(target, "drop", data);
			foreach (var h in source.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
			Wiring.Raise(source, "endDrag", data);
			EngineHost.Frame();
		}

		/// <summary>What the renderer would show: every active Text with its path, every active Image with its fill.</summary>
		public static string Screen() {
			var sb = new StringBuilder();
			foreach (var text in UnityEngine.Object.FindObjectsOfType<Text>().Where(Shown))
				sb.AppendLine($"text {Path(text.transform)}: {text.text}");
			foreach (var image in UnityEngine.Object.FindObjectsOfType<Image>().Where(Shown))
				sb.AppendLine($"image {Path(image.transform)} fill {image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture)}");
			return sb.ToString();
		}

		/// <summary>A graphic is drawn when it is active and enabled, under a canvas, with no canvas above it switched off
		/// and no animator above it in its "Hidden" state.</summary>
		private static bool Shown(Graphic g) {
			if (!g.isActiveAndEnabled) return false;
			bool underCanvas = false;
			for (var t = g.transform; t != null; t = t.parent) {
				if (t.GetComponent<Canvas>() is Canvas c) { if (!c.enabled) return false; underCanvas = true; }
				if (t.GetComponent<Animator>() is Animator a && EngineHost.AnimatorState(a) == "Hidden") return false;
			}
			return underCanvas;
		}

		public static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
	}
}
