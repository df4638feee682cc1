/*
 * Attribute holding one Type supplied to its constructor; only the constructor in this class sets
 * it.
 */
using System;

namespace Assets._CrimeStories._Scripts.Observers.Methods
{
    class MethodObservable : Attribute
    {
        public MethodObservable(Type type)
        {
            Type = type;
        }
        public Type Type { get; private set; }
    }
}
