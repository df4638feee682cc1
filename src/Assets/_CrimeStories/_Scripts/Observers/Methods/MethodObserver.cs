using Assets._CrimeStories._Scripts.Observers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Assets._CrimeStories._Scripts.Observers.Methods
{
    /// <summary>
    /// Обозреватель атрибутированных методов
    /// </summary>
    public class MethodObserver : Observer<IMethodObserver, IMethodObservable>
    {
        /// <summary>
        /// Инициализация обозревателя
        /// </summary>
        /// <param name="target"></param>
        public MethodObserver(IMethodObservable target) : base(target)
        {
        }

        /// <summary>
        /// Перегруженный метод обязывающий привязать обозреватей к целевому объекту
        /// </summary>
        /// <returns></returns>
        public override IEnumerator Bind()
        {
            // Only non-public instance methods are scanned. Private methods declared on base
            // classes are not returned.
            var methods = Target.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance);//получение методов целевого метода
            foreach (var method in methods)//для каждого метода
            {
                if (method.IsDefined(typeof(MethodObservable), true))//если метод атрибутирован методом обозревателя
                {
                    MethodObservable observable = method.GetCustomAttributes(typeof(MethodObservable), true)[0] as MethodObservable;//конвертация аттрибута в MethodObservable
                    foreach (var observer in Observers)//для каждого обозревателя
                    {
                        if (observer.GetType().GetInterfaces().Contains(observable.Type))//если тип обозревателя содержит интерфейс обозреваемого объекта
                        {
                            // Only the first property returned is set, and each bind overwrites
                            // it, so the last matching target method wins.
                            var property = observable.Type.GetProperties()[0];//получение свойства
                            //у обозревателя создается делегат обозреваемого объекта и устанавливается свойство обозревателя
                            property.SetValue(observer, Delegate.CreateDelegate(property.PropertyType, Target, method.Name), null);
                        }
                    }
                }
            }

            yield return null;

            // Cleared after binding, so observers added later need another Bind call.
            this.Observers.Clear();
        }
    }
}
