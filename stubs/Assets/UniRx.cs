// Stand-in for the UniRx asset: subjects, CompositeDisposable, Pair and the operators that the game uses, handing on
// to System.Reactive. Timer, Interval and NextFrame run on the engine's frames (after Update, as EngineHost.Updated)
// and its scaled Time.time, as UniRx's default main-thread scheduler does: no wall clock, no threads.
using System;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx {
	public sealed class Subject<T> : IObserver<T>, IObservable<T> {
		private readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();
		public void OnNext(T value) => inner.OnNext(value);
		public void OnError(Exception error) => inner.OnError(error);
		public void OnCompleted() => inner.OnCompleted();
		public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
	}

	public sealed class BehaviorSubject<T> : IObserver<T>, IObservable<T> {
		private readonly System.Reactive.Subjects.BehaviorSubject<T> inner;
		public BehaviorSubject(T defaultValue) { inner = new System.Reactive.Subjects.BehaviorSubject<T>(defaultValue); }
		public void OnNext(T value) => inner.OnNext(value);
		public void OnError(Exception error) => inner.OnError(error);
		public void OnCompleted() => inner.OnCompleted();
		public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
	}

	public sealed class ReplaySubject<T> : IObserver<T>, IObservable<T> {
		private readonly System.Reactive.Subjects.ReplaySubject<T> inner;
		public ReplaySubject(int bufferSize) { inner = new System.Reactive.Subjects.ReplaySubject<T>(bufferSize); }
		public void OnNext(T value) => inner.OnNext(value);
		public void OnError(Exception error) => inner.OnError(error);
		public void OnCompleted() => inner.OnCompleted();
		public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
	}

	public sealed class CompositeDisposable : IDisposable {
		private readonly System.Reactive.Disposables.CompositeDisposable inner = new System.Reactive.Disposables.CompositeDisposable();
		public void Add(IDisposable item) => inner.Add(item);
		public void Dispose() => inner.Dispose();
	}

	public struct Pair<T> {
		public T Previous { get; }
		public T Current { get; }
		public Pair(T previous, T current) { Previous = previous; Current = current; }
	}

	public static class Observable {
		public static IObservable<T> AsObservable<T>(this IObservable<T> source) => Rx.AsObservable(source);
		public static IObservable<T> First<T>(this IObservable<T> source) => Rx.FirstAsync(source);
		public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector) => Rx.Select(source, selector);
		public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);

		/// <summary>Each value with the one before it, from the second value on.</summary>
		public static IObservable<Pair<T>> Pairwise<T>(this IObservable<T> source) =>
			Rx.Select(Rx.Where(Rx.Buffer(source, 2, 1), b => b.Count == 2), b => new Pair<T>(b[0], b[1]));

		/// <summary>One value (0) once dueTime of game time has passed.</summary>
		public static IObservable<long> Timer(TimeSpan dueTime) => EachFrame<long>(observer => {
			float due = Time.time + (float)dueTime.TotalSeconds;
			return () => {
				if (Time.time < due) return true;
				observer.OnNext(0);
				observer.OnCompleted();
				return false;
			};
		});

		/// <summary>0, 1, 2, ... each time another period of game time has passed.</summary>
		public static IObservable<long> Interval(TimeSpan period) => EachFrame<long>(observer => {
			float seconds = (float)period.TotalSeconds, next = Time.time + seconds;
			long count = 0;
			return () => {
				if (Time.time >= next) {
					next += seconds;
					observer.OnNext(count++);
				}
				return true;
			};
		});

		/// <summary>One value on the next frame.</summary>
		public static IObservable<System.Reactive.Unit> NextFrame() => EachFrame<System.Reactive.Unit>(observer => {
			int frame = Time.frameCount;
			return () => {
				if (Time.frameCount == frame) return true;
				observer.OnNext(System.Reactive.Unit.Default);
				observer.OnCompleted();
				return false;
			};
		});

		/// <summary>For each subscription, runs the step that start makes once a frame after Update, until it returns
		/// false or the subscription is disposed.</summary>
		private static IObservable<T> EachFrame<T>(Func<IObserver<T>, Func<bool>> start) => Rx.Create<T>(observer => {
			var step = start(observer);
			Action tick = null;
			tick = () => { if (!step()) EngineHost.Updated -= tick; };
			EngineHost.Updated += tick;
			return () => EngineHost.Updated -= tick;
		});
	}

	public static class ObservableExtensions {
		// UniRx's Subscribe(onNext) and Subscribe(onNext, onError) in one. System.Reactive's own System.ObservableExtensions
		// has the same Subscribe(onNext); a file that imports both System and UniRx binds to that one, as it has no
		// optional parameter, instead of finding the call ambiguous. Both do the same.
		public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError = null) =>
			onError == null ? System.ObservableExtensions.Subscribe(source, onNext) : System.ObservableExtensions.Subscribe(source, onNext, onError);
	}
}
