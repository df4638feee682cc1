/// <summary>
/// Implements IAnimateObject so that hiding it makes the scene presenter return to its previous
/// state, while showing it does nothing.
/// </summary>
public class BackToPreviousPositionSceneHelper : IAnimateObject
{
    private ScenePresenter presenter;
    public BackToPreviousPositionSceneHelper(ScenePresenter presenter)
    {
        this.presenter = presenter;
    }

    public void Hide()
    {
        presenter.BackToPreviousState(this);
    }

    public void Show()
    {
    }
}
