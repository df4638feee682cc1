// Stand-in for UniRx's ReactiveProperty (UniRx), written for this project on System.Reactive; not UniRx's code.
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace UniRx
{
    // Subscribing sends the current value first; setting Value notifies only when it changes.
    public class ReactiveProperty<T> : IObservable<T>, IDisposable
    {
        T value;
        readonly BehaviorSubject<T> subject;

        public ReactiveProperty() : this(default(T)) { }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
            subject = new BehaviorSubject<T>(initialValue);
        }

        public T Value
        {
            get { return value; }
            set { if (!EqualityComparer<T>.Default.Equals(this.value, value)) SetValueAndForceNotify(value); }
        }

        public void SetValueAndForceNotify(T value)
        {
            this.value = value;
            subject.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer) => subject.Subscribe(observer);

        public void Dispose() => subject.OnCompleted();
    }
}
