// Stand-in for UniRx's ReactiveCollection (UniRx), written for this project on System.Reactive; not UniRx's code.
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace UniRx
{
    /// <summary>
    /// Clear sends no count here, unlike UniRx, which sends the new count when clearing removes
    /// items.
    /// </summary>
    public class ReactiveCollection<T> : Collection<T>, IDisposable
    {
        readonly Subject<int> countChanged = new Subject<int>();

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            countChanged.OnNext(Count);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            countChanged.OnNext(Count);
        }

        public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false) =>
            notifyCurrentCount ? System.Reactive.Linq.Observable.Defer(() => countChanged.StartWith(Count)) : countChanged;

        public void Dispose() => countChanged.OnCompleted();
    }
}
