/*
 * Attribute that records one Type, given at construction, in a publicly read-only property.
 */
using System;
namespace Assets._CrimeStories._Scripts.Observers.Events
{
    class EventObservable : Attribute
    {
        public EventObservable(Type type)
        {
            Type = type;
        }
        public Type Type { get; private set; }
    }
}
