namespace Assets._CrimeStories._Scripts
{
    /// <summary>
    /// WaitForManager waits only for Initialized, so a manager left in Error keeps its waiters
    /// waiting.
    /// </summary>
    public enum EManagerInitState
    {
        NotInitialized,
        Initialized,
        Error
    }
}
