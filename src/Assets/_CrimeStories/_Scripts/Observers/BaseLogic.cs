using Assets._CrimeStories._Scripts.Observers.Events;
using System.Collections;

namespace Assets._CrimeStories._Scripts.Observers
{
    /// <summary>
    /// Базовый класс-логика менеджера
    /// </summary>
    public abstract class BaseLogic : IObservable<IEventObserver>, IObservable<Methods.IMethodObserver>, IEventObservable, IBindable, Methods.IMethodObservable
    {
        /// <summary>
        /// Инициализация обозревателей 
        /// </summary>
        public BaseLogic()
        {
            // Both observers target this instance, so Bind inspects the concrete subclass by
            // reflection.
            this.EventObserver = new EventObserver(this);
            this.MethodObserver = new Methods.MethodObserver(this);
        }

        EventObserver EventObserver { get; set; }

        Methods.MethodObserver MethodObserver { get; set; }

        /// <summary>
        /// Переопределенный метод, обязывающий всех наследников иметь метод для добавления обозревателей (подписчика)
        /// </summary>
        /// <param name="target"></param>
        public virtual void AddObserver(IEventObserver target)
        {
            EventObserver.AddObserver(target);
        }

        /// <summary>
        /// Переопределенный метод, обязывающий всех наследников иметь метод для добавления обозревателей (подписчика)
        /// </summary>
        /// <param name="target"></param>
        public virtual void AddObserver(Methods.IMethodObserver target)
        {
            MethodObserver.AddObserver(target);
        }

        /// <summary>
        /// Переопределенный метод, обязывающий всех наследников иметь метод для включения обозревателей (подписчика)
        /// </summary>
        public virtual IEnumerator Bind()
        {
            // Events are wired before methods. Each Bind clears its observer list afterwards, so
            // observers added after Bind stay unwired until Bind runs again.
            yield return EventObserver.Bind();
            yield return MethodObserver.Bind();
        }
    }
}
