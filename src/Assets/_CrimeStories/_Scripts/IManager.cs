using UniRx;

namespace Assets._CrimeStories._Scripts
{
    public interface IManager
    {
        /// <summary>
        /// ManagerBase starts it at NotInitialized, and WaitForManager polls it once per frame for
        /// Initialized.
        /// </summary>
        ReactiveProperty<EManagerInitState> InitializationState { get; }
    }
}
