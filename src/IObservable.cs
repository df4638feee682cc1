/// <summary>
/// Something that takes observers of type T.
/// </summary>
public interface IObservable<T>
{
    void AddObserver(T target);
}
