namespace Assets._CrimeStories._Scripts.AssetBundles
{
    /// <summary>
    /// The names are folder names in bundle paths.
    /// </summary>
    public enum BundleType
    {
        Assets,
        Book,
        UI,
        PromoArt,
        Localization
    }
}
