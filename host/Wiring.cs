// The editor's EventTrigger entries, as the host wires them: pointer events on a UI object reach the handlers that
// the scene file names. Kept on the object, so Instantiate copies them with the rest of a template.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Host {
	public class Wiring : MonoBehaviour {
		[Serializable] public class Entry {
			public string kind;
			public UnityEvent<BaseEventData> callback = new UnityEvent<BaseEventData>();
		}

		public List<Entry> entries = new List<Entry>();

		/// <summary>Wires a pointer event ("click", "enter", "exit", "beginDrag", "drag", "drop", "endDrag") to target.method.</summary>
		public static void On(GameObject go, string kind, UnityEngine.Object target, string method, object argument = null) {
			var w = go.GetComponent<Wiring>() ?? go.AddComponent<Wiring>();
			var entry = new Entry { kind = kind };
			EngineHost.Wire(entry.callback, target, method, argument);
			w.entries.Add(entry);
		}

		public static void Raise(GameObject go, string kind, BaseEventData data) {
			var w = go.GetComponent<Wiring>();
			if (w == null) return;
			foreach (var e in w.entries.Where(e => e.kind == kind).ToList()) e.callback.Invoke(data);
		}
	}
}
