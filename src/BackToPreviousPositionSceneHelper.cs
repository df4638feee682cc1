/// <summary>
/// Hiding this object asks the presenter to return to its previous state; showing it does nothing.
/// </summary>
public class BackToPreviousPositionSceneHelper : IAnimateObject
{
    private ScenePresenter presenter;
    public BackToPreviousPositionSceneHelper(ScenePresenter pr)
    {
        presenter = pr;
    }

    public void Hide()
    {
        presenter.BackToPreviousState(this);
    }

    public void Show()
    {
    }
}
