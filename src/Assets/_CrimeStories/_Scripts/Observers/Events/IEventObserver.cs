/*
 * Empty marker interfaces for event observers and the types they observe.
 */
namespace Assets._CrimeStories._Scripts.Observers.Events
{
    public interface IEventObserver
    {
    }

    public interface IEventObservable
    {
    }
}
