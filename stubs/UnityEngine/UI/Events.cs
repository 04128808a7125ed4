// Stand-in for the Unity engine: UnityEngine.Events. A UnityEvent calls the persistent calls that the editor wires
// (a target, a method name, an optional fixed argument), then the listeners added at run time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase : IInstantiateCopy {
		private class PersistentCall {
			internal Object target;
			internal string methodName;
			internal object argument;
		}

		private List<PersistentCall> persistentCalls = new List<PersistentCall>();
		[NonSerialized] private protected List<Delegate> listeners = new List<Delegate>();

		/// <summary>Wires a call as the editor does: methodName on target, with a fixed argument or, if none, the
		/// event's own arguments (or none when the method takes none).</summary>
		internal void AddPersistent(Object target, string methodName, object argument = null) =>
			persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });

		private protected void InvokePersistent(Type[] argTypes, object[] args) {
			// Every wired call runs here; Unity also skips calls whose state is set to Off or
			// editor-only.
			foreach (var call in persistentCalls.ToArray()) {
				if (!Object.IsAlive(call.target)) continue;
				var methods = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
					.Where(m => m.Name == call.methodName).ToList();
				MethodInfo method;
				object[] callArgs;
				if (call.argument != null) {
					method = methods.FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(call.argument));
					callArgs = new[] { call.argument };
				} else {
					method = methods.FirstOrDefault(m => m.GetParameters().Select(p => p.ParameterType).SequenceEqual(argTypes));
					callArgs = args;
					if (method == null) { method = methods.FirstOrDefault(m => m.GetParameters().Length == 0); callArgs = null; }
				}
				if (method == null) {
					Debug.LogError($"Invalid method '{call.methodName}' for the event's persistent call on {call.target.name}");
					continue;
				}
				try {
					method.Invoke(call.target, callArgs);
				} catch (TargetInvocationException e) {
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
			}
		}

		object IInstantiateCopy.CopyFor(Func<Object, Object> remap) {
			var copy = (UnityEventBase)MemberwiseClone();
			copy.persistentCalls = persistentCalls.Select(c => new PersistentCall {
				target = remap(c.target), methodName = c.methodName, argument = c.argument is Object o ? remap(o) : c.argument
			}).ToList();
			copy.listeners = new List<Delegate>();
			return copy;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) => listeners.Add(call);

		public void Invoke() {
			InvokePersistent(Type.EmptyTypes, null);
			foreach (UnityAction call in listeners.ToArray()) call();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) => listeners.Add(call);

		public void Invoke(T0 arg0) {
			InvokePersistent(new[] { typeof(T0) }, new object[] { arg0 });
			foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
		}
	}
}
