/// <summary>
/// Anything that can be shown and hidden, such as DialogueCharacterComponent's speech view.
/// </summary>
public interface IAnimateObject
{
    void Show();
    void Hide();
}
