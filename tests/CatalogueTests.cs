/*
 * Follows books and bundles from the local server into the game: a fresh start downloads bundles
 * and fills the shelves, later starts fall back on what was saved, single bundles load or fail
 * through AssetBundleManager, GoogleDatabase stores and removes a record, and the catalogue tool
 * uploads what the game then reads. Midway, GAME_SERVER_URL is pointed at another address, so
 * later requests miss the test server without stopping it. ShelvesFilled is the shared sign that
 * the menu has been built from the sample catalogue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets._CrimeStories._Scripts;
using Assets._CrimeStories._Scripts.AssetBundles;
using Assets._CrimeStories._Scripts.Google;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Presenters;
using UnityEngine;
using Xunit;
using static GameRun;

public class CatalogueTests
{
    /// <summary>
    /// Records each progress value, each exception and the number of end calls that
    /// AssetBundleManager reports to registered observers.
    /// </summary>
    class Downloads : AssetBundleManager.IProgress, AssetBundleManager.IDownloadEnd, AssetBundleManager.IException, IEventObserver
    {
        public readonly List<float> Progress = new List<float>();
        public readonly List<Exception> Errors = new List<Exception>();
        public int Ends;
        public void OnDownloadAssetsProgress(float value) => Progress.Add(value);
        public void OnDownloadAssetsEnd() => Ends++;
        public void OnDownloadAssetsException(Exception exception) => Errors.Add(exception);
    }

    /// <summary>
    /// A bare MonoBehaviour, used only to lend its StartCoroutine to GoogleDatabase.
    /// </summary>
    class Runner : MonoBehaviour { }

    /// <summary>
    /// Callers must do this before run.Boot for the recorder to be registered during
    /// initialisation.
    /// </summary>
    static Downloads Observe()
    {
        var downloads = new Downloads();
        ManagerBase.OnPreInit += (addEventObserver, _) => addEventObserver(downloads);
        return downloads;
    }

    /// <summary>
    /// Returns the sorted book IDs on one category of the menu, or an empty array when that
    /// category has no entry; with the sample catalogue, Shelf(2) gives book_01, book_02.
    /// </summary>
    static string[] Shelf(int category) =>
        GameRun.Find<MenuPresenter>().bookCategoriesDictionary.TryGetValue(category, out var books)
            ? books.Select(b => b.BookConfig.ID).OrderBy(id => id).ToArray() : new string[0];

    /// <summary>
    /// The null-conditional makes this return false, not throw, while the feature area still has no
    /// config.
    /// </summary>
    static bool ShelvesFilled() =>
        Shelf(2).SequenceEqual(new[] { "book_01", "book_02" }) && Shelf(3).SequenceEqual(new[] { "book_02" }) &&
        Get<BookConfig>(GameRun.Find<FeatureArea>(), "config")?.ID == "book_01";

    [Fact]
    public void FreshStartDownloadsBundlesAndFillsShelvesThenAnOfflineStartUsesTheCaches()
    {
        using var run = new GameRun(boot: false);
        var downloads = Observe();
        run.Boot();
        Assert.True(run.RunUntil(ShelvesFilled), run.Log.ToString());
        Assert.True(run.RunUntil(() => !Get<CanvasGroup>(LoadingPresenter.I, "group").gameObject.activeSelf), run.Log.ToString());
        Assert.Equal(1f, downloads.Progress.Last());
        // Sorting the values and comparing them with the originals proves they never decrease:
        // 0.5, 1 passes while 1, 0.5 fails.
        Assert.Equal(downloads.Progress.OrderBy(p => p), downloads.Progress);
        Assert.Empty(downloads.Errors);
        // The cache path is bundles, then the bundle type, then its version, then its name, under
        // the save folder.
        Assert.True(File.Exists(Path.Combine(run.DataPath, "bundles", "PromoArt", "1", "promo_book_02")));
        string play = null;
        // The assertion on the next line needs the callback to have run before GetValueForKey
        // returns.
        LocalizationManager.Instance.GetValueForKey("Key_PLAY", v => play = v);
        Assert.Equal("PLAY", play);

        // From here, every request goes to another address, so this boot can fill the shelves only
        // from what the first boot saved, and it logs the failed book request.
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9/");
        run.Boot();
        Assert.True(run.RunUntil(ShelvesFilled), run.Log.ToString());
        Assert.Contains("Get Books throw exceptions", run.Log.ToString());

        // Without the engagement cache the remote config stored last, with its books' shelves, is used.
        Directory.Delete(Path.Combine(run.DataPath, "engage"), true);
        run.Boot();
        Assert.True(run.RunUntil(ShelvesFilled), run.Log.ToString());
    }

    [Fact]
    public void LoadReportsAMissingBundleAndTakesCachedOnesWithoutTheServer()
    {
        using var run = new GameRun(boot: false);
        var downloads = Observe();
        run.Boot();
        Assert.True(run.RunUntil(() => downloads.Ends > 0), run.Log.ToString());
        var promo = new BundleInfo(new Bundle("promo_book_01", "1"), BundleType.PromoArt);
        var missing = new BundleInfo(new Bundle("nowhere", "1"), BundleType.Assets);

        BundleInfo failed = default;
        bool done = false;
        // When an error callback is given, a failed load calls it with the bundle instead of the
        // completion callback, and observers also get one exception.
        AssetBundleManager.Load(new List<BundleInfo> { missing }, () => done = true, null, (info, e) => failed = info);
        // failed starts as default; its Name becomes non-null only when the error callback assigns
        // the bundle.
        Assert.True(run.RunUntil(() => failed.Name != null));
        Assert.False(done);
        Assert.False(AssetBundleManager.HasBundle(missing));
        Assert.Single(downloads.Errors);

        // promo still loads afterwards without a server, so this unload keeps what the first boot
        // cached.
        AssetBundleManager.UnloadAll(true, false);
        Assert.False(AssetBundleManager.HasBundle(promo));
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9/");
        AssetBundleManager.Load(new List<BundleInfo> { promo }, () => done = true);
        Assert.True(run.RunUntil(() => done));
        Assert.NotNull(AssetBundleManager.GetAssetBundle(promo).LoadAsset("cover", typeof(Sprite)));

        // After this unload, the same offline load still calls done within one simulated second,
        // yet the bundle is absent and a second exception reaches the observers.
        AssetBundleManager.UnloadAll(true, true);
        done = false;
        AssetBundleManager.Load(new List<BundleInfo> { promo }, () => done = true);
        run.RunFor(1);
        Assert.True(done);
        Assert.False(AssetBundleManager.HasBundle(promo));
        Assert.Equal(2, downloads.Errors.Count);
    }

    [Fact]
    public void DatabaseSavesLoadsAndDeletesARecordAndReportsFailures()
    {
        using var run = new GameRun(boot: false);
        // StartCoroutine is passed as a method group, so the database's requests run as coroutines
        // on this runner during the simulated frames.
        var db = new GoogleDatabase(new GameObject("runner").AddComponent<Runner>().StartCoroutine);
        GiftConfig loaded = null;
        bool answered = false;
        Exception failure = null;

        db.Save(new GiftConfig("player_1") { rewardAmount = 7, messageForUser = "hi" }, () => answered = true, e => failure = e);
        Assert.True(run.RunUntil(() => answered));
        db.Load<GiftConfig>("player_1", g => loaded = g, e => failure = e);
        Assert.True(run.RunUntil(() => loaded != null));
        Assert.Equal((7, "hi"), (loaded.rewardAmount, loaded.messageForUser));

        answered = false;
        db.Delete<GiftConfig>("player_1", () => answered = true, e => failure = e);
        Assert.True(run.RunUntil(() => answered));
        answered = false;
        // Once the record is deleted, loading it answers through the success callback with null,
        // not through the failure callback.
        db.Load<GiftConfig>("player_1", g => { loaded = g; answered = true; }, e => failure = e);
        Assert.True(run.RunUntil(() => answered));
        Assert.Null(loaded);
        Assert.Null(failure);

        Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9/");
        db.Load<GiftConfig>("player_1", g => answered = false, e => failure = e);
        Assert.True(run.RunUntil(() => failure != null));
    }

    [Fact]
    public void TheToolsCatalogueAndBundlesAreWhatTheGameReads()
    {
        using var run = new GameRun(boot: false);
        var catalogue = Path.Combine(run.ServerData, "shop_config", "dev_02.json");
        // The second book is renamed and the server's copy of the catalogue is deleted, so a boot
        // that shows the new name must have read the tool's upload.
        var config = JsonUtility.FromJson<ShopConfig>(File.ReadAllText(catalogue));
        config.Books[1].BookName = "Written by the tool";
        File.Delete(catalogue);
        var project = Directory.CreateTempSubdirectory("tool").FullName;
        Directory.CreateDirectory(Path.Combine(project, "AssetBundles"));
        // The bundles move from the server into the tool's AssetBundles/Android layout, and one
        // chapter file is removed so that one upload fails.
        Directory.Move(Path.Combine(run.ServerData, "android"), Path.Combine(project, "AssetBundles", "Android"));
        File.Delete(Path.Combine(project, "AssetBundles", "Android", "Book", "1", "book_01_ch2"));
        File.WriteAllText(Path.Combine(project, "catalogue.json"), JsonUtility.ToJson(config));
        var cwd = Directory.GetCurrentDirectory();
        // The tool resolves catalogue.json and AssetBundles against the working directory; because
        // that setting is process-wide, finally restores it even if Main throws.
        Directory.SetCurrentDirectory(project);
        try
        {
            Program.Main(new[] { "--tool", "catalogue.json" });
        }
        finally
        {
            Directory.SetCurrentDirectory(cwd);
        }
        Assert.Contains("Failed put file AssetBundles/Android/Book/1/book_01_ch2", run.Log.ToString());
        Assert.Contains("Success put bundles!!", run.Log.ToString());

        run.Boot();
        Assert.True(run.RunUntil(ShelvesFilled), run.Log.ToString());
        // Category 3 holds only book_02, so the renamed second catalogue entry is that book.
        Assert.Equal("Written by the tool", GameRun.Find<MenuPresenter>().bookCategoriesDictionary[3][0].BookConfig.BookName);
    }
}
