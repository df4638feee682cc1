/// <summary>
/// Kinds of in-game product; none is the default value zero.
/// </summary>
public enum GameProductType
{
    none,
    diamond,
    key
}
