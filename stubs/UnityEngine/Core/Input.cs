// Stand-in for the Unity engine: Input (keys and mouse, set by the host) and PlayerPrefs (kept in a file).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine {
	/// <summary>
	/// This stub gives only these key codes, with the same values as Unity's far longer KeyCode
	/// enum.
	/// </summary>
	public enum KeyCode {
		None = 0,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		LeftShift = 304,
	}

	public static class Input {
		internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), previousKeys = new HashSet<KeyCode>();
		internal static readonly bool[] buttons = new bool[3], previousButtons = new bool[3];
		internal static readonly Dictionary<int, float> actions = new Dictionary<int, float>(), previousActions = new Dictionary<int, float>();

		public static Vector3 mousePosition { get; internal set; }
		public static Vector2 mouseScrollDelta { get; internal set; }

		public static bool GetKey(KeyCode key) => keys.Contains(key);
		public static bool GetKeyDown(KeyCode key) => keys.Contains(key) && !previousKeys.Contains(key);
		public static bool GetMouseButton(int button) => buttons[button];
		public static bool GetMouseButtonDown(int button) => buttons[button] && !previousButtons[button];
		public static bool GetMouseButtonUp(int button) => !buttons[button] && previousButtons[button];

		internal static void EndFrame() {
			previousKeys.Clear();
			previousKeys.UnionWith(keys);
			Array.Copy(buttons, previousButtons, buttons.Length);
			previousActions.Clear();
			foreach (var a in actions) previousActions[a.Key] = a.Value;
			mouseScrollDelta = Vector2.zero;
		}

		internal static void Reset() {
			keys.Clear(); previousKeys.Clear(); actions.Clear(); previousActions.Clear();
			Array.Clear(buttons, 0, 3); Array.Clear(previousButtons, 0, 3);
			mousePosition = Vector3.zero; mouseScrollDelta = Vector2.zero;
		}
	}

	public static class PlayerPrefs {
		private static Dictionary<string, object> values;
		private static string loadedFrom;

		internal static string FilePath => EngineHost.PlayerPrefsPath ?? Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "LORVEVEX", "PlayerPrefs.txt");

		private static Dictionary<string, object> Values {
			get {
				if (values != null && loadedFrom == FilePath) return values;
				loadedFrom = FilePath;
				values = new Dictionary<string, object>();
				if (File.Exists(loadedFrom))
					foreach (var line in File.ReadAllLines(loadedFrom)) {
						var parts = line.Split('\t');
						if (parts.Length != 3) continue;
						var key = Unescape(parts[1]);
						var text = Unescape(parts[2]);
						values[key] = parts[0] == "i" ? int.Parse(text) : parts[0] == "f" ? float.Parse(text, System.Globalization.CultureInfo.InvariantCulture) : (object)text;
					}
				return values;
			}
		}

		private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
		private static string Unescape(string s) {
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				if (s[i] == '\\' && i + 1 < s.Length) { i++; sb.Append(s[i] == 't' ? '\t' : s[i] == 'n' ? '\n' : s[i]); }
				else sb.Append(s[i]);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Every set rewrites the whole file at once, while Unity keeps changes in memory until
		/// Save or quit.
		/// </summary>
		private static void Set(string key, object value) {
			Values[key] = value;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(loadedFrom)));
			File.WriteAllLines(loadedFrom, values.Select(kv =>
				(kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Escape(kv.Key) + "\t" +
				Escape(Convert.ToString(kv.Value, System.Globalization.CultureInfo.InvariantCulture))));
		}

		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value);
		public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
	}

	public static class JsonUtility {
		public static string ToJson(object obj) {
			if (obj == null) return "";
			var sb = new StringBuilder("{");
			bool first = true;
			foreach (var f in obj.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)) {
				if (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
				if (!first) sb.Append(','); first = false;
				sb.Append('"').Append(f.Name).Append("\":").Append(Value(f.GetValue(obj)));
			}
			return sb.Append('}').ToString();
		}
		private static string Value(object v) {
			switch (v) {
				case null: return "null";
				case string s: return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
				case bool b: return b ? "true" : "false";
				case Enum e: return Convert.ToInt32(e).ToString();
				case float f: return f.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
				case double d: return d.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
				case IFormattable n when v.GetType().IsPrimitive: return n.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
				case Object o: return "{\"instanceID\":" + o.GetHashCode() + "}";
				// Writes any IEnumerable, dictionaries included, as a JSON array, while Unity
				// writes only arrays and List<T> and skips other collections.
				case System.Collections.IEnumerable list: return "[" + string.Join(",", list.Cast<object>().Select(Value)) + "]";
				default: return ToJson(v);
			}
		}
	}
}
