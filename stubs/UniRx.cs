// Stand-in for UniRx (not served): subjects, reactive properties and timers, handing the work to
// System.Reactive. Timer callbacks run on the frame loop's thread, as UniRx's main-thread scheduler does.
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace UniRx
{
	[Serializable]
	public struct Unit
	{
		public static readonly Unit Default = new Unit();
	}

	public class Subject<T> : IObservable<T>, IObserver<T>
	{
		private readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();
		public void OnNext(T value) => inner.OnNext(value);
		public void OnError(Exception error) => inner.OnError(error);
		public void OnCompleted() => inner.OnCompleted();
		public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
	}

	/// <summary>A subscriber gets the current value at once, then each change.</summary>
	[Serializable]
	public class ReactiveProperty<T> : IObservable<T>
	{
		private T value;
		[NonSerialized]
		private BehaviorSubject<T> subject;

		public T Value
		{
			get => value;
			set
			{
				if (Equals(this.value, value))
					return;
				this.value = value;
				subject?.OnNext(value);
			}
		}

		public IDisposable Subscribe(IObserver<T> observer) => (subject ??= new BehaviorSubject<T>(value)).Subscribe(observer);
	}

	public static class Observable
	{
		public static IObservable<long> Timer(TimeSpan dueTime) =>
			System.Reactive.Linq.Observable.Timer(dueTime).ObserveOn(UnityEngine.Engine.Context);

		public static IObservable<long> Interval(TimeSpan period) =>
			System.Reactive.Linq.Observable.Interval(period).ObserveOn(UnityEngine.Engine.Context);
	}
}
