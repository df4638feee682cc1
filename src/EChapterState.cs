/// <summary>
/// ChapterPreview and BookPanel name the same states differently; FeatureArea casts the numbers.
/// </summary>
public enum EChapterState
{
    NotStarted = 0,
    Active = 0,
    ShouldPay = 1,
    Unlock = 1,
    Started = 2,
    Playable = 2,
    Locked = 3,
    Lock = 3,
    Completed = 4,
    Passed = 4
}
