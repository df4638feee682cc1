/*
 * Checks that saves come back after a restart. Covered cases are the player and settings saves, a
 * damaged local save that falls back to the cloud copy, keeping the local save and then deleting
 * the cloud one, a local save that throws, and the cheat console's debug saves. Each test drives
 * managers and menu buttons directly, then reads log lines, files under DataPath and ServerData,
 * and PlayerPrefs. run.Boot() restarts the game inside the same run and folders, so what loads can
 * be compared with what was written before. The helpers wait for a given total of save log lines,
 * and for the message box's prompt before pressing one of its buttons.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Presenters;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameRun;

public class SavesTests
{
    /// <summary>
    /// A chapter whose serialization hook throws, so any local save made while it sits in the
    /// model's books fails; removing it lets the next save succeed.
    /// </summary>
    class UnserializableChapter : ReadedBook, ISerializationCallbackReceiver
    {
        public void OnBeforeSerialize() => throw new IOException("disk full");
        public void OnAfterDeserialize() { }
    }

    /// <summary>
    /// Registered through ManagerBase.OnPreInit before a boot, it keeps the last PlayerData passed
    /// to OnChangeModel, so a test can compare it with the model in use afterwards.
    /// </summary>
    class ModelObserver : ModelManager.IChangeModel, IEventObserver
    {
        public PlayerData Changed;
        public void OnChangeModel(PlayerData save) => Changed = save;
    }

    /// <summary>
    /// Regex.Escape makes the line match literally, so the count is how many times that exact text
    /// appears in the whole log so far.
    /// </summary>
    static int Count(GameRun run, string line) => Regex.Matches(run.Log.ToString(), Regex.Escape(line)).Count;

    // The saves of a new player and settings are written at creation, one of each.
    static void WaitForSaves(GameRun run, int player, int settings = 1) =>
        Assert.True(run.RunUntil(() => Count(run, "Save player data success!") == player && Count(run, "Save settings success") == settings, 5), run.Log.ToString());

    /// <summary>
    /// An empty title means no prompt is up yet; waiting for a title keeps the click from landing
    /// before the box is filled.
    /// </summary>
    static Button SelectSaveButton(GameRun run, string name)
    {
        var box = Get<object>(MenuPresenter.I, "messageBox");
        Assert.True(run.RunUntil(() => Get<TextMeshProUGUI>(box, "title").text != "", 5), run.Log.ToString());
        return Get<Button>(box, name);
    }

    [Fact]
    public void ProgressCurrenciesAndSettingsSurviveARestart()
    {
        using var run = new GameRun();
        WaitForSaves(run, 1);
        Assert.True(File.Exists(Path.Combine(run.DataPath, "player.save")));
        Assert.True(File.Exists(Path.Combine(run.DataPath, "settings.save")));

        var model = ModelManager.Instance.Model;
        var diamonds = model.Diamonds;
        // The test expects this reward to add exactly one diamond, as checked after the restart.
        ModelManager.Instance.AddRewardAfterChapter();
        var chapter = new ReadedBook { BookID = "book_1", ChapterID = "ch_1", ChapterNumber = 1, ActualStep = "step_7" };
        model.AddBook(chapter);
        model.ActualBook = chapter;
        ModelManager.Instance.SaveGame();
        Get<SwitchComponent>(Get<object>(MenuPresenter.I, "optionsPopup"), "reward").OnClick();
        // Totals include the one save of each made at creation: two more player saves and one more
        // settings save (from the switch) must be logged before the reboot can rely on the files.
        WaitForSaves(run, 3, 2);

        run.Boot();
        Assert.Contains("Load local model success!", run.Log.ToString());
        model = ModelManager.Instance.Model;
        Assert.Equal(diamonds + 1, model.Diamonds);
        Assert.Equal("step_7", model.GetLastReadChapter("book_1").ActualStep);
        // The single toggle of the reward switch is expected to come back as EarnRewards false.
        Assert.False(Get<Settings>(MenuPresenter.I, "settings").EarnRewards);
    }

    [Fact]
    public void DamagedLocalSaveFallsBackToTheCloudCopy()
    {
        using var run = new GameRun();
        // The cloud record is named after GoogleID, so the test waits until that ID is set.
        Assert.True(run.RunUntil(() => !string.IsNullOrEmpty(ModelManager.Instance.Model.GoogleID)));
        var user = ModelManager.Instance.Model.GoogleID;
        // Changes the diamonds so that the cloud copy differs from a freshly created model.
        ModelManager.Instance.AddDiamond(40);
        var record = Path.Combine(run.ServerData, "player_saves", user + ".json");
        Assert.True(run.RunUntil(() => File.Exists(record), 5));
        var cloudDiamonds = ModelManager.Instance.Model.Diamonds;

        File.WriteAllText(Path.Combine(run.DataPath, "player.save"), "damaged");
        // The failing-save test shows this flag at 1 after a failed local save and at 0 after a
        // good one. Setting it here with a damaged file makes the boot distrust the local save.
        PlayerPrefs.SetInt("player_save_valid", 1);
        var observer = new ModelObserver();
        ManagerBase.OnPreInit += (addEventObserver, _) => addEventObserver(observer);
        run.Boot();
        Assert.Contains("Last validation not pass, try load remote save!", run.Log.ToString());
        // Right after the boot the model is not yet the cloud copy; it changes only when the
        // player accepts the offer below.
        Assert.NotEqual(cloudDiamonds, ModelManager.Instance.Model.Diamonds);

        Assert.True(run.RunUntil(() => run.Log.ToString().Contains("Get remote save"), 5), run.Log.ToString());
        SelectSaveButton(run, "yes").onClick.Invoke();
        Assert.Equal(cloudDiamonds, ModelManager.Instance.Model.Diamonds);
        Assert.Equal(user, ModelManager.Instance.Model.ID);
        // The observer must receive the very instance now held by ModelManager, not a copy.
        Assert.Same(ModelManager.Instance.Model, observer.Changed);
    }

    [Fact]
    public void KeepingTheLocalSaveThenDeletingTheCloudCopy()
    {
        using var run = new GameRun(boot: false);
        // Written before the boot, so the run signs in as player_1 and finds the cloud record
        // prepared below.
        File.WriteAllText(Path.Combine(run.DataPath, "firebase_user"), "player_1");
        var record = Path.Combine(run.ServerData, "player_saves", "player_1.json");
        Directory.CreateDirectory(Path.GetDirectoryName(record));
        File.WriteAllText(record, "{\"ID\":\"player_1\",\"GoogleID\":\"player_1\",\"isNewModel\":false,\"Diamonds\":99}");
        run.Boot();

        Assert.True(run.RunUntil(() => run.Log.ToString().Contains("Get remote save"), 5), run.Log.ToString());
        SelectSaveButton(run, "no").onClick.Invoke();
        Assert.Contains("KEEP LOCAL SAVE", run.Log.ToString());
        // Keeping the local save leaves the cloud's 99 diamonds unused, yet the model takes on the
        // cloud user's GoogleID.
        Assert.NotEqual(99, ModelManager.Instance.Model.Diamonds);
        Assert.Equal("player_1", ModelManager.Instance.Model.GoogleID);

        run.RunFor(0.5f);
        Get<Button>(MenuPresenter.I, "deleteSave").onClick.Invoke();
        Assert.True(run.RunUntil(() => !File.Exists(record), 5), run.Log.ToString());
    }

    [Fact]
    public void AFailedLocalSaveReachesItsObserversAndDoesNotBlockTheNext()
    {
        using var run = new GameRun();
        // CrashlyticsManager must be among the handlers of the failed-save event.
        var failures = Get<Delegate>(ModelManager.Instance, "onLocalSaveFaild").GetInvocationList();
        Assert.Contains(failures, handler => handler.Target is CrashlyticsManager);

        WaitForSaves(run, 1);
        var chapter = new UnserializableChapter();
        ModelManager.Instance.Model.Books.Add(chapter);
        ModelManager.Instance.SaveGame();
        Assert.True(run.RunUntil(() => run.Log.ToString().Contains("LocalSave throw exception"), 5));
        // The failed save leaves the flag at 1, so the next boot would not trust the file.
        Assert.Equal(1, PlayerPrefs.GetInt("player_save_valid"));

        ModelManager.Instance.Model.Books.Remove(chapter);
        ModelManager.Instance.SaveGame();
        // The failed attempt logged no success line, so this good save makes two in total.
        WaitForSaves(run, 2);
        Assert.Equal(0, PlayerPrefs.GetInt("player_save_valid"));
    }

    [Fact]
    public void CheatConsoleDebugSavesAreWrittenLoadedAndListed()
    {
        using var run = new GameRun();
        WaitForSaves(run, 1);
        var diamonds = ModelManager.Instance.Model.Diamonds;
        CheatManager.Instance.CreateNewSave("debug_1");
        // The debug save is a file in DataPath named exactly as given.
        Assert.True(File.Exists(Path.Combine(run.DataPath, "debug_1")));

        ModelManager.Instance.AddDiamond(10);
        CheatManager.Instance.LoadSave("debug_1");
        Assert.Equal("Save loaded!", CheatManager.Instance.Presenter.infoLabel.text);
        // Loading restores the diamonds saved before the 10 were added.
        Assert.Equal(diamonds, ModelManager.Instance.Model.Diamonds);
        CheatManager.Instance.LoadSave("missing");
        Assert.Equal("FAIL!", CheatManager.Instance.Presenter.infoLabel.text);

        WaitForSaves(run, 3);
        run.Boot();
        // After a restart only the debug save is listed; player.save and settings.save are not.
        Assert.Equal(new[] { "debug_1" }, ModelManager.Instance.Saves);
    }
}
