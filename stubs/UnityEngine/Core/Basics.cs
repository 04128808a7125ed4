// Stand-in for the Unity engine: Time, Debug, Application, Screen, Cursor, LayerMask, attributes and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public static class Time {
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float deltaTime => inFixed ? fixedDeltaTime : frameDelta;
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// Only the engine sets this in the stub; Unity lets scripts set it too.
		/// </summary>
		public static float fixedDeltaTime { get; private set; } = 0.02f;
		public static float fixedTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		private static float frameDelta;
		private static bool inFixed;
		private static float timeBeforeFixed;

		internal static void BeginFrame(float dt) {
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			frameDelta = dt * timeScale;
			time += frameDelta;
		}
		internal static void BeginFixed() {
			inFixed = true;
			timeBeforeFixed = time;
			fixedTime += fixedDeltaTime;
			time = fixedTime;
		}
		internal static void EndFixed() { inFixed = false; time = timeBeforeFixed; }
		internal static void Reset() {
			time = unscaledTime = fixedTime = unscaledDeltaTime = frameDelta = 0;
			frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f; inFixed = false;
		}
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug {
		private static void Write(LogType type, string text, string stackTrace = "") {
			EngineHost.Print(type == LogType.Log ? text : $"[{type}] {text}");
			Application.RaiseLog(text, stackTrace, type);
		}
		public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
		public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
		public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
		public static void LogException(Exception exception) {
			EngineHost.exceptions.Add(exception);
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
		}
		/// <summary>
		/// These three draw nothing here; Unity draws them in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
	}

	public enum RuntimePlatform { LinuxPlayer = 13 }

	public static class Application {
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static event Action quitting;
		/// <summary>
		/// Always false and LinuxPlayer here, whatever runs the code; Unity reports the real editor
		/// state and platform.
		/// </summary>
		public static bool isEditor => false;
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static void Quit() => EngineHost.Quit();
		internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
		internal static void RaiseQuitting() => quitting?.Invoke();
	}

	public static class Screen {
		/// <summary>
		/// The screen is 1920 by 1080 unless the engine sets it, and the safe area is always the
		/// whole screen; Unity reports the real window and, on notched devices, a smaller safe
		/// area.
		/// </summary>
		public static int width { get; internal set; } = 1920;
		public static int height { get; internal set; } = 1080;
		public static Rect safeArea => new Rect(0, 0, width, height);
	}

	public enum CursorMode { Auto }

	public static class Cursor {
		public static bool visible { get; set; } = true;
		internal static Texture2D texture;
		internal static Vector2 hotspot;
		/// <summary>
		/// Only stores texture and hotspot and ignores cursorMode; unlike Unity, no cursor changes.
		/// </summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) {
			Cursor.texture = texture;
			Cursor.hotspot = hotspot;
		}
	}

	public struct LayerMask {
		private static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
		/// <summary>
		/// Knows only the built-in names: a layer a project adds gives -1 here, where Unity returns
		/// its index.
		/// </summary>
		public static int NameToLayer(string layerName) => Array.IndexOf(builtIn, layerName);
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute {
		public HeaderAttribute(string header) { }
	}
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute {
		public RangeAttribute(float min, float max) { }
	}
	[AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute {
		public TextAreaAttribute() { }
	}
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute {
		internal readonly Type[] Types;
		public RequireComponent(Type requiredComponent) { Types = new[] { requiredComponent }; }
	}

	public interface ISerializationCallbackReceiver {
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForSecondsRealtime : YieldInstruction {
		internal readonly float seconds;
		public WaitForSecondsRealtime(float time) { seconds = time; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public class AsyncOperation : YieldInstruction {
		public bool allowSceneActivation { get; set; } = true;
		public bool isDone { get; private set; }
		public float progress { get; internal set; }
		private Action<AsyncOperation> onCompleted;
		public event Action<AsyncOperation> completed {
			add { if (isDone) value(this); else onCompleted += value; }
			remove => onCompleted -= value;
		}
		internal void Finish() {
			isDone = true;
			progress = 1f;
			onCompleted?.Invoke(this);
		}
	}
}

namespace UnityEngine.Serialization {
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute {
		public FormerlySerializedAsAttribute(string oldName) { }
	}
}

namespace UnityEngine.Assertions {
	// The game imports this namespace and uses nothing of it; a type makes the namespace exist.
	internal static class Namespace { }
}

namespace UnityEngine.Analytics {
	public static class Analytics {
		public static bool enabled { get; set; } = true;
		public static bool deviceStatsEnabled { get; set; } = true;
		public static bool limitUserTracking { get; set; }
	}
}
