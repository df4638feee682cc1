using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets._CrimeStories._Scripts.Observers;
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Observers.Methods;
using UniRx;
using UnityEngine;

namespace Assets._CrimeStories._Scripts
{
    /// <summary>
    /// Base of the managers. Every manager registers itself in Awake; InitAll wires every manager
    /// and every scene object given on OnPreInit to each manager's events and methods, then starts
    /// all Inits side by side.
    /// </summary>
    public abstract class ManagerBase : MonoBehaviour, IManager, IObservable<IEventObserver>, IObservable<IMethodObserver>, IEventObservable, IMethodObservable, IBindable
    {
        /// <summary>
        /// Shared by every manager. Awake adds, OnDestroy removes, and InitAll sees only managers
        /// that have woken before its second frame.
        /// </summary>
        private static readonly List<ManagerBase> Managers = new List<ManagerBase>();
        private static readonly List<IEventObserver> EventObservers = new List<IEventObserver>();
        private static readonly List<IMethodObserver> MethodObservers = new List<IMethodObserver>();

        /// <summary>
        /// Raised once by InitAll: the first action adds an event observer, the second a method
        /// observer, to every manager.
        /// </summary>
        public static event Action<Action<IEventObserver>, Action<IMethodObserver>> OnPreInit;

        public ReactiveProperty<EManagerInitState> InitializationState { get; } = new ReactiveProperty<EManagerInitState>(EManagerInitState.NotInitialized);

        private EventObserver EventObserver { get; set; }

        private MethodObserver MethodObserver { get; set; }

        protected virtual void Awake()
        {
            Managers.Add(this);
            // A subclass overriding Awake must call base.Awake. Otherwise the manager is not
            // listed and AddObserver hits a null observer.
            EventObserver = new EventObserver(this);
            MethodObserver = new MethodObserver(this);
        }

        protected virtual void OnDestroy()
        {
            Managers.Remove(this);
        }

        public abstract IEnumerator Init();

        public void AddObserver(IEventObserver target)
        {
            EventObserver.AddObserver(target);
        }

        public void AddObserver(IMethodObserver target)
        {
            MethodObserver.AddObserver(target);
        }

        public IEnumerator Bind()
        {
            // Events are wired before methods.
            yield return EventObserver.Bind();
            yield return MethodObserver.Bind();
        }

        protected virtual IEnumerator AddObservers()
        {
            // Each manager is offered every manager that is an observer, itself included, then the
            // scene objects. Observer.AddObserver drops repeats.
            foreach (var observer in Observers<IEventObserver>(EventObservers))
            {
                AddObserver(observer);
            }
            foreach (var observer in Observers<IMethodObserver>(MethodObservers))
            {
                AddObserver(observer);
            }
            yield return null;
        }

        /// <summary>
        /// The scene lists are filled only by InitAll, so before it runs only managers are offered
        /// here.
        /// </summary>
        protected static void AddObservers(BaseLogic logic)
        {
            foreach (var observer in Observers<IEventObserver>(EventObservers))
            {
                logic.AddObserver(observer);
            }
            foreach (var observer in Observers<IMethodObserver>(MethodObservers))
            {
                logic.AddObserver(observer);
            }
        }

        protected virtual IEnumerator BindObservers()
        {
            yield return Bind();
        }

        protected IEnumerator WaitForManager<T>() where T : ManagerBase
        {
            // Matches T or any subclass of it. The loop never ends if no such manager exists or it
            // ends in Error.
            while (!Managers.Any(m => m is T && m.InitializationState.Value == EManagerInitState.Initialized))
            {
                yield return null;
            }
        }

        /// <summary>
        /// The first frame lets the managers' Start run. Binding ends before any Init starts.
        /// </summary>
        public static IEnumerator InitAll(Action onStarted)
        {
            yield return null;

            // Cleared so that a second InitAll does not add the scene observers twice.
            EventObservers.Clear();
            MethodObservers.Clear();
            OnPreInit?.Invoke(EventObservers.Add, MethodObservers.Add);
            // Subscribers are dropped after this one call, so they must subscribe again before a
            // later InitAll.
            OnPreInit = null;

            // A copy, because a manager woken or destroyed during the yields below would change
            // Managers mid-enumeration.
            var managers = Managers.ToList();
            foreach (var manager in managers)
            {
                yield return manager.AddObservers();
            }
            foreach (var manager in managers)
            {
                yield return manager.BindObservers();
            }
            foreach (var manager in managers)
            {
                // onStarted runs once every Init has started, not finished.
                manager.StartCoroutine(manager.Init());
            }
            onStarted();
        }

        private static IEnumerable<T> Observers<T>(List<T> sceneObservers)
        {
            return Managers.OfType<T>().Concat(sceneObservers);
        }
    }
}
