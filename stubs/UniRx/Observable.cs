// Stand-in for UniRx's operators and AddTo (UniRx), written for this project on System.Reactive; not UniRx's code.
using System;
using System.Reactive.Disposables;
using UnityEngine;

namespace UniRx
{
    public static class Observable
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) =>
            System.ObservableExtensions.Subscribe(source, onNext);

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) =>
            System.Reactive.Linq.Observable.Where(source, predicate);

        // Subscribes at once on the frame loop's thread, else during the next frame.
        public static IObservable<T> SubscribeOnMainThread<T>(this IObservable<T> source)
        {
            MainThreadDispatcher.Initialize();
            return System.Reactive.Linq.Observable.Create<T>(o =>
            {
                var d = new SingleAssignmentDisposable();
                Action subscribe = () => d.Disposable = source.Subscribe(o);
                if (MainThreadDispatcher.IsMainThread) subscribe();
                else MainThreadDispatcher.Post(subscribe);
                return d;
            });
        }
    }

    public static class DisposableExtensions
    {
        // Disposes when the GameObject is destroyed.
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            gameObject.AddComponent<ObservableDestroyTrigger>().disposable = disposable;
            return disposable;
        }
    }

    class ObservableDestroyTrigger : MonoBehaviour
    {
        public IDisposable disposable;

        void OnDestroy() => disposable.Dispose();
    }
}
