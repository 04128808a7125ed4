// Stand-in for Unity's Collections and Jobs: NativeArray over a managed array, and IJobParallelFor jobs that run every
// index when they are scheduled.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections {
	public enum Allocator { TempJob = 3, Persistent = 4 }

	public enum NativeArrayOptions { ClearMemory = 1 }

	[AttributeUsage(AttributeTargets.Field)] public sealed class ReadOnlyAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class WriteOnlyAttribute : Attribute { }

	public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct {
		private T[] items;

		public NativeArray(T[] array, Allocator allocator) { items = (T[])array.Clone(); }
		public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) { items = new T[length]; }

		internal int Length => items.Length;

		public T this[int index] {
			get => items[index];
			set => items[index] = value;
		}

		public void Dispose() => items = null;

		public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}

namespace Unity.Jobs {
	public interface IJobParallelFor {
		void Execute(int index);
	}

	// A scheduled job has already run all its indices, so its handle is complete.
	public struct JobHandle {
		public bool IsCompleted => true;
		public void Complete() { }
	}

	public static class IJobParallelForExtensions {
		public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount) where T : struct, IJobParallelFor {
			for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
			return new JobHandle();
		}
	}
}
