/*
 * Empty marker interfaces for method observers and their observables.
 */
namespace Assets._CrimeStories._Scripts.Observers.Methods
{
    public interface IMethodObserver
    {
    }

    public interface IMethodObservable
    {
    }
}
