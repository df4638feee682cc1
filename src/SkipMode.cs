/// <summary>
/// Cheat skip modes in the order of CheatPresenter's slider.
/// </summary>
public enum SkipMode
{
    Instant,
    FastDialogues,
    SkipToChoiceWithScenes,
    SkipToChoice,
    ChapterSkip
}
