/// <summary>
/// Cheat skip modes in the order of CheatPresenter's slider.
/// </summary>
public enum SkipMode
{
    None,
    Instant,
    SkipToChoiceWithScenes,
    SkipToChoice,
    ChapterSkip
}
