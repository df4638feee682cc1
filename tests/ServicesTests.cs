/*
 * Tests the options popup, reminder notifications, account-link buttons, help and localization
 * through a GameRun harness. The harness boots the game, advances frames with RunFor and RunUntil,
 * and can Boot again on the same data to check what persists. Helpers read private fields by name
 * through GameRun.Get. They also read the notification state the plugin writes to
 * notifications.json in the run's data directory, and count lines in the run log. Each test owns
 * its GameRun in a using block. The static RewardBasedVideoAd.TestFillAds flag is reset in finally
 * so it cannot leak into other tests.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Notifications;
using Assets._CrimeStories._Scripts.Presenters;
using Firebase.Auth;
using GoogleMobileAds.Api;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameRun;

public class ServicesTests
{
    /// <summary>
    /// Reads the menu's private optionsPopup field; tests call this again after Boot instead of
    /// reusing an earlier reference.
    /// </summary>
    static OptionsPopup Options() => Get<OptionsPopup>(MenuPresenter.I, "optionsPopup");

    static void Click(object owner, string button) => Get<Button>(owner, button).onClick.Invoke();

    /// <summary>
    /// A run whose plugin has not written the file yet yields a default Values instead of a file
    /// error.
    /// </summary>
    static NotificationCustomPlugin.Values Device(GameRun run)
    {
        var path = Path.Combine(run.DataPath, "notifications.json");
        return File.Exists(path) ? JsonConvert.DeserializeObject<NotificationCustomPlugin.Values>(File.ReadAllText(path)) : new NotificationCustomPlugin.Values();
    }

    /// <summary>
    /// Reads the nonpublic ShopConfig property by reflection; the null-conditional makes the result
    /// null while that property is still null, which is why callers poll before using it.
    /// </summary>
    static BookConfig Book(string id) => ((ShopConfig)typeof(ShopConfigManager).GetProperty("ShopConfig", BindingFlags.Instance | BindingFlags.NonPublic)
        .GetValue(GameRun.Find<ShopConfigManager>()))?.GetConfig(id);

    /// <summary>
    /// Makes chapter 1 of the book the current reading, then reports that chapter's end with an
    /// empty third argument.
    /// </summary>
    static void FinishChapter(BookConfig book)
    {
        ModelManager.Instance.Model.ActualBook = new ReadedBook(book, book.GetConfig(1));
        ModelManager.Instance.OnChapterEnd(book, book.GetConfig(1), "");
    }

    /// <summary>
    /// Substring match on the body, so "The Silent Witness - " matches a reminder for any chapter
    /// of that book.
    /// </summary>
    static bool Scheduled(GameRun run, string text) => Device(run).Scheduled.Any(s => s.Notification.body.Contains(text));

    /// <summary>
    /// Counts matching log lines, not occurrences, so two clicks that each log one line give 2.
    /// </summary>
    static int Count(GameRun run, string line) => run.Log.ToString().Split('\n').Count(l => l.Contains(line));

    [Fact]
    public void OptionSwitchesTakeEffectAndSurviveRestart()
    {
        // Lets a rewarded video load, so the later check shows that the switched-off reward option
        // alone suppresses the offer.
        RewardBasedVideoAd.TestFillAds = true;
        try
        {
            using var run = new GameRun();
            MenuPresenter.I.OptionClick();
            var popup = Options();
            // The version label embeds DeltaID; the next assert rules out a match that only passed
            // because DeltaID was empty.
            Assert.True(run.RunUntil(() => popup.version.text == "Opt Key Version 1.0 DeltaID: " + ModelManager.Instance.DeltaID));
            Assert.False(string.IsNullOrEmpty(ModelManager.Instance.DeltaID));

            // The three switches are toggled and their effect is checked at once: dark background
            // colour, and no ad offered even though one is loaded.
            Get<SwitchComponent>(popup, "darkMode").OnClick();
            Get<SwitchComponent>(popup, "reward").OnClick();
            Get<SwitchComponent>(popup, "notification").OnClick();
            Assert.Equal(new Color32(0x19, 0x19, 0x19, 0xFF), (Color32)Get<Image>(MenuPresenter.I, "mainBackground").color);
            Assert.True(RewardBasedVideoAd.Instance.IsLoaded());
            var noOffer = false;
            GameRun.Find<AdmobManager>().OnOpenAdd(() => noOffer = true);
            Assert.True(noOffer);

            var hud = GameRun.Find<HudPresenter>();
            hud.ShowSettings();
            // The audio switch lives on the HUD's own options popup; the popup is hidden and a
            // frame run before mute is checked.
            Get<SwitchComponent>(hud.optionsPopup, "audioSwitch").OnClick();
            hud.optionsPopup.Hide();
            run.RunFor(0.1f);
            Assert.True(SoundManager.Instance.backgroundMusicSource.mute && SoundManager.Instance.soundEffectsSource.mute);

            popup.OpenPrivacy();
            popup.OpenTerms();
            // In the harness, opened links appear as OpenURL lines in the log.
            Assert.Contains("OpenURL: https://studio.example/privacypolicy/", run.Log.ToString());
            Assert.Contains("OpenURL: https://studio.example/termsofservices/", run.Log.ToString());

            // After a second of frames the game boots again on the same data; mute, dark
            // background and all three switch states must come back.
            run.RunFor(1);
            run.Boot();
            run.RunFor(0.1f);
            Assert.True(SoundManager.Instance.backgroundMusicSource.mute, run.Log.ToString());
            Assert.True(run.RunUntil(() => ((Color32)Get<Image>(MenuPresenter.I, "mainBackground").color).r == 0x19));
            MenuPresenter.I.OptionClick();
            Assert.True(Get<SwitchComponent>(Options(), "darkMode").IsChecked);
            Assert.False(Get<SwitchComponent>(Options(), "reward").IsChecked);
            Assert.False(Get<SwitchComponent>(Options(), "notification").IsChecked);
        }
        finally
        {
            RewardBasedVideoAd.TestFillAds = false;
        }
    }

    [Fact]
    public void RemindersAreScheduledForBooksAndOnPauseAndCancelledOnResume()
    {
        // Starts unbooted so the server's book files can be edited before the first start.
        using var run = new GameRun(boot: false);
        // Format string for one upcoming chapter with a release date that has not yet arrived; {0}
        // is the chapter number and the doubled braces yield a literal brace.
        var release = ",\"chapter_release_count\":1,\"chapter_release_number_1\":{0},\"chapter_release_date_1\":\"2100-01-01T12:00:00\"}}";
        foreach (var (id, chapter) in new[] { ("book_01", 2), ("book_02", 1) })
        {
            var path = Path.Combine(run.ServerData, "engage", id + ".json");
            // Trims trailing braces and whitespace from each engage file and appends the release
            // fields: book_01 gets chapter 2, book_02 chapter 1.
            File.WriteAllText(path, File.ReadAllText(path).TrimEnd().TrimEnd('}').TrimEnd().TrimEnd('}') + string.Format(release, chapter));
        }
        run.Boot();
        // The upcoming first chapter of book_02 gives a new-book reminder at boot; book_01 gets
        // none until it is favourited and read.
        Assert.True(run.RunUntil(() => Scheduled(run, "New book Midnight Park"), 5), run.Log.ToString());
        Assert.False(Scheduled(run, "The Silent Witness"));

        ModelManager.Instance.Model.AddToFavourites("book_01");
        FinishChapter(Book("book_01"));
        run.RunFor(1);
        run.Boot();
        Assert.True(run.RunUntil(() => Scheduled(run, "The Silent Witness - Chapter 2"), 5), run.Log.ToString());

        // Pausing adds the come-back reminder, but not the chapter-based ones, since chapter 2 is
        // unreleased; resuming removes it while the book reminder stays.
        EngineLoop.Pause(true);
        Assert.True(Scheduled(run, "Come back to investigate new cases!"));
        Assert.False(Scheduled(run, "Come back!") || Scheduled(run, "Continue playing!"), "chapter 2 is not out yet");
        EngineLoop.Pause(false);
        Assert.False(Scheduled(run, "Come back to investigate new cases!"));
        Assert.True(Scheduled(run, "New book Midnight Park"));

        MenuPresenter.I.OptionClick();
        // With notifications switched off, a pause leaves nothing scheduled and records
        // cancellations instead.
        Get<SwitchComponent>(Options(), "notification").OnClick();
        EngineLoop.Pause(true);
        Assert.Empty(Device(run).Scheduled);
        Assert.NotEmpty(Device(run).Cancelled);
    }

    [Fact]
    public void ComeBackReminderFollowsAFinishedLatestChapter()
    {
        using var run = new GameRun();
        // Polls because the shop config, and with it the book, loads some time after boot.
        Assert.True(run.RunUntil(() => Book("book_01")?.IsReady == true));
        FinishChapter(Book("book_01"));

        EngineLoop.Pause(true);
        Assert.True(Scheduled(run, "The Silent Witness - "), run.Log.ToString());
    }

    static bool TextsLoaded()
    {
        string text = null;
        // Only true once the callback has delivered the loaded text; until then text stays null,
        // so the condition is polled.
        LocalizationManager.Instance.GetValueForKey("logout_key", v => text = v);
        return text == "logout key";
    }

    [Fact]
    public void FacebookButtonLinksAndUnlinksTheAccount()
    {
        using var run = new GameRun();
        Assert.True(run.RunUntil(TextsLoaded));
        MenuPresenter.I.OptionClick();
        var popup = Options();
        // Linking is expected to store the signed-in user's id as FacebookID; the second click
        // unlinks, clearing it and restoring the login label.
        var user = FirebaseAuth.DefaultInstance.CurrentUser.UserId;

        Click(popup, "facebookLogin");
        run.RunFor(0.1f);
        Assert.Equal(user, ModelManager.Instance.Model.FacebookID);
        Assert.Equal("logout key", Get<TextMeshProUGUI>(popup, "facebookLoginText").text);

        Click(popup, "facebookLogin");
        run.RunFor(0.1f);
        Assert.Equal("", ModelManager.Instance.Model.FacebookID);
        Assert.Equal("login key", Get<TextMeshProUGUI>(popup, "facebookLoginText").text);
    }

    [Fact]
    public void SocialButtonLinksPlayGamesAndOpensAchievementsAndLeaderboard()
    {
        using var run = new GameRun();
        MenuPresenter.I.OptionClick();
        var popup = Options();
        Click(popup, "socialLogin");
        run.RunFor(0.1f);
        // Linking stores the user id as SocialsID and enables the achievements and leaderboard
        // buttons, whose clicks are logged.
        Assert.Equal(FirebaseAuth.DefaultInstance.CurrentUser.UserId, ModelManager.Instance.Model.SocialsID);
        Assert.True(Get<Button>(popup, "achievements").interactable && Get<Button>(popup, "leaderboard").interactable);
        Click(popup, "achievements");
        Click(popup, "leaderboard");
        Assert.Contains("Play Games: achievements", run.Log.ToString());
        Assert.Contains("Play Games: leaderboard", run.Log.ToString());

        run.Boot();
        Assert.True(run.RunUntil(() => Social.localUser.authenticated, 2), "the social login is replayed on the next start");
        // After the replayed login, the same button signs out and disables achievements again.
        Click(Options(), "socialLogin");
        Assert.False(Social.localUser.authenticated);
        Assert.False(Get<Button>(Options(), "achievements").interactable);
    }

    [Fact]
    public void HelpButtonsShowTheFaq()
    {
        using var run = new GameRun();
        MenuPresenter.I.OptionClick();
        Click(Options(), "help");
        var hud = GameRun.Find<HudPresenter>();
        hud.ShowSettings();
        run.RunFor(0.1f);
        Click(hud.optionsPopup, "help");
        // One FAQ line from the menu popup and one from the HUD popup.
        Assert.Equal(2, Count(run, "Helpshift: showFAQs"));
    }

    [Fact]
    public void LabelsShowTheBundleTextsAndAMissingKeyShowsTheKey()
    {
        using var run = new GameRun();
        // A fresh label with a LocalizationComponent gets its text filled in over later frames, so
        // it is polled.
        var label = new GameObject("label");
        var text = label.AddComponent<TextMeshProUGUI>();
        label.AddComponent<LocalizationComponent>().LocalizationKey = "button_ok";
        Assert.True(run.RunUntil(() => text.text == "OK"), text.text);

        string missing = null;
        LocalizationManager.Instance.GetValueForKey("no_such_key", v => missing = v);
        // An unknown key is delivered as the key itself rather than null or empty.
        Assert.Equal("no_such_key", missing);
    }
}
