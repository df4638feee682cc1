using Assets._CrimeStories._Scripts.Observers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Assets._CrimeStories._Scripts.Observers.Events
{
    /// <summary>
    /// Обозреватель атрибутированных событий
    /// </summary>
    public class EventObserver : Observer<IEventObserver, IEventObservable>
    {
        /// <summary>
        /// Инициализация обозревателя
        /// </summary>
        /// <param name="target"></param>
        public EventObserver(IEventObservable target) : base(target)
        {

        }

        /// <summary>
        /// Перегруженный метод обязывающий привязать обозреватей к целевому объекту
        /// </summary>
        /// <returns></returns>
        public override IEnumerator Bind()
        {
            var type = Target.GetType();//получение типа целевого события
            // Walks from the concrete type up the base chain and stops before ManagerBase, so its
            // events and those above it are never bound. If ManagerBase is not an ancestor, the
            // walk runs up to object.
            while (type != null && type != typeof(ManagerBase))//пока тип не является типом базового менеджера
            {
                yield return Bind(type);
                type = type.BaseType;
            }

            // Binding is one-shot. Observers registered later need another Bind call.
            this.Observers.Clear();
        }

        /// <summary>
        /// Метод привязки обозревателей к типу
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        IEnumerator Bind(Type type)
        {
            // Only non-public instance events declared on this type are considered, so public events
            // are never wired and an inherited one is wired once, at its declaring type.
            var events = type.GetEvents(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | BindingFlags.DeclaredOnly);//получение всех событий типа целевого события
            foreach (var @event in events)//для каждого события в типе целевого объекта
            {
                if (@event.IsDefined(typeof(EventObservable), true))
                {
                    // Only the first EventObservable attribute on the event is used.
                    var observable = @event.GetCustomAttributes(typeof(EventObservable), true)[0] as EventObservable;//конвертация атрибута события в EventObservable
                    foreach (var observer in Observers)//для каждого обозревателя
                    {
                        // Exact interface match: only the first method of observable.Type is
                        // bound, by name. CreateDelegate throws if its signature does not fit the
                        // event handler.
                        if (observer.GetType().GetInterfaces().Contains(observable.Type.IsGenericTypeDefinition ? observable.Type.MakeGenericType(type.GetGenericArguments()) : observable.Type))//если тип обозревателя содержит тип обозреваемого объекта
                        {
                            var add = @event.GetAddMethod(true);//получение метода добавления обозревателя
                            var methods = observable.Type.GetMethods();//получение методов типа обозреваемого объекта
                            foreach (var method in methods)//для каждого метода обозреваемого объекта
                            {
                                //добавляем обозревателя в целевую цепочку делегатов под названием sender
                                add.Invoke(Target, new Delegate[] { Delegate.CreateDelegate(@event.EventHandlerType, observer, method.Name) });
                                break;
                            }
                        }
                        else if (observer.GetType().GetInterface(observable.Type.FullName) != null)//если реализует интерфейс
                        {
                            var adds = @event.GetAddMethod(true);//получение метода добавления обозревателя
                            var parameters = @event.EventHandlerType.GetMethod("Invoke").GetParameters().Select(x => x.ParameterType).ToArray();//получение параметров Invoke из типа делегата
                            var methods = observable.Type.GetMethods();//получение методов обозреваемого объекта
                            foreach (var method in methods)//для каждого метода обозреваемого объекта
                            {
                                // GetMethod with a type array finds public methods only, and the
                                // parameter types must equal those of the event's Invoke. The
                                // first match is bound.
                                if (observer.GetType().GetMethod(method.Name, parameters) != null)//если тип обозревателя содержит тип обозреваемого объекта
                                {
                                    //добавляем обозревателя в целевую цепочку делегатов под названием sender
                                    adds.Invoke(Target, new Delegate[] { Delegate.CreateDelegate(@event.EventHandlerType, observer, method.Name) });
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            yield return null;
        }
    }
}
