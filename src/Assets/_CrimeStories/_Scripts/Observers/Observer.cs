/*
 * Base for binding a list of observers to one target. AddObserver queues each non-null observer
 * once, checking duplicates with the list's default equality. A subclass's Bind coroutine then
 * wires the queued observers to Target, which is fixed at construction.
 */
using System.Collections;
using System.Collections.Generic;

namespace Assets._CrimeStories._Scripts.Observers
{
    /// <summary>
    /// Keeps the observers queued for one target until Bind wires them.
    /// </summary>
    public abstract class Observer<TObserver, TObservable> : IBindable
    {
        protected Observer(TObservable target)
        {
            Target = target;
            Observers = new List<TObserver>();
        }

        protected TObservable Target { get; private set; }

        protected List<TObserver> Observers { get; private set; }

        public void AddObserver(TObserver observer)
        {
            if (observer != null && !Observers.Contains(observer))
            {
                Observers.Add(observer);
            }
        }

        public abstract IEnumerator Bind();
    }
}
