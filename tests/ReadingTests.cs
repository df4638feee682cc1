using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets._CrimeStories._Scripts;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Menu;
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Presenters;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameRun;

public class ReadingTests
{
    class NoPoints : FlowManager.INoEnoughPoints, IEventObserver
    {
        public int Count;
        public void NoEnoughPoints() => Count++;
    }

    static FlowManager Flow => FlowManager.Instance;
    static DialogueEntry Entry => Flow.currentDialogue?.Value;
    static PlayerData Model => ModelManager.Instance.Model;

    static bool MenuShown() => GameRun.Find<MenuPresenter>().bookCategoriesDictionary.Values.Any(books => books.Any(b => b.BookConfig.ID == "book_01"))
        && !Get<CanvasGroup>(LoadingPresenter.I, "group").gameObject.activeSelf;

    // The book panel's Play (MenuManager.OnBookPlay), then frames until the chapter's first entry runs.
    static void Play(GameRun run, int firstId)
    {
        Assert.True(run.RunUntil(MenuShown), run.Log.ToString());
        Call(GameRun.Find<MenuManager>(), "OnBookPlay", "book_01", false);
        Assert.True(run.RunUntil(() => Model.ActualBook != null && Entry?.id == firstId, 10), run.Log.ToString());
    }

    static DialogueOptionsComponent[] Options() =>
        GameRun.Find<DialoguePresenter>().menuComponent.OptionsContainer.transform.Cast<Transform>()
            .Select(t => t.GetComponent<DialogueOptionsComponent>()).Where(o => o != null && o.gameObject.activeSelf).ToArray();

    static DialogueCharacterComponent Speech => GameRun.Find<DialoguePresenter>().player2;

    // The tap on a line (DialoguePresenter.NextButtonClick, the next button's handler), then frames until the story is on nextId.
    static void Tap(GameRun run, int nextId)
    {
        GameRun.Find<DialoguePresenter>().NextButtonClick();
        Assert.True(run.RunUntil(() => Entry.id == nextId, 5), $"at {Entry.id}, not {nextId}\n{run.Log}");
    }

    static DialogueOptionsComponent Option(GameRun run, string text)
    {
        Assert.True(run.RunUntil(() => !Flow.disableInput && Options().Any(o => o.textDialogue.text == text), 5),
            $"no option {text} at {Entry.id}: {string.Join(", ", Options().Select(o => o.textDialogue.text))}\n{run.Log}");
        return Options().Single(o => o.textDialogue.text == text);
    }

    static void Choose(GameRun run, string text, int nextId)
    {
        Option(run, text).OnButtonClick();
        Assert.True(run.RunUntil(() => Entry.id == nextId, 5), $"at {Entry.id}, not {nextId}\n{run.Log}");
    }

    [Fact]
    public void TheFirstChapterIsReadFromPlayThroughEachKindOfOptionToTheMenuResumingAfterARestart()
    {
        using var run = new GameRun(boot: false);
        var noPoints = new NoPoints();
        ManagerBase.OnPreInit += (addEventObserver, _) => addEventObserver(noPoints);
        run.Boot();
        Play(run, 1);
        var keys = Model.Keys;
        Assert.Equal(20, Model.Diamonds);
        Assert.True(run.RunUntil(() => Entry.id == 2, 5)); // the scene step moves on by itself
        Assert.True(run.RunUntil(() => GameRun.Find<DialoguePresenter>().NextButton.activeSelf, 5));
        Assert.Equal(("Detective Reed", "Another long night. Something is not right here."), (Speech.Name.text, Speech.Text.text));
        Tap(run, 3);
        Assert.True(run.RunUntil(() => GameRun.Find<DialoguePresenter>().NextButton.activeSelf, 5));   // a line ending in a space
        Tap(run, 4);

        // Book.Courage 0 < 1: the Condition option is shown locked, and choosing it only flashes "no points".
        var locked = Option(run, "Trust your instinct");
        Assert.Equal(3, Options().Length);
        locked.OnButtonClick();
        run.RunFor(1);
        Assert.Equal((1, 4), (noPoints.Count, Entry.id));

        // The paid option costs tier 1 (5 diamonds) once: offered again, it is free.
        Assert.True(Option(run, "Pick the lock").paidOptions.activeSelf);
        Choose(run, "Pick the lock", 9);
        Assert.Equal(15, Model.Diamonds);
        Tap(run, 4);
        Assert.False(Option(run, "Pick the lock").paidOptions.activeSelf);
        Assert.Equal("15", GameRun.Find<DialoguePresenter>().menuComponent.DiamondsValue.text);
        Choose(run, "Pick the lock", 9);
        Tap(run, 4);
        Assert.Equal(15, Model.Diamonds);
        Assert.Single(Model.SavedPurchases, p => p.BookID == "book_01" && p.DialogueID == 7);

        Choose(run, "Read the letter", 8);
        Assert.True(run.RunUntil(() => Speech.Text.text == "The letter names a suspect: Mr. Grey.", 2), Speech.Text.text);
        Tap(run, 11);
        Assert.True(run.RunUntil(() => Entry.id == 13, 5));
        Assert.Equal((1, 13), (DialogueLua.GetVariable("Book.Courage").asInt, Model.ActualBook.ActualDialogID));

        // A restart resumes at the saved line with the saved variables: Book.Courage 1 now unlocks the Condition option.
        run.RunFor(1);
        run.Boot();
        var menu = GameRun.Find<MenuManager>();
        var book = ((Assets._CrimeStories._Scripts.Model.ShopConfig)typeof(MenuManager).GetProperty("ShopConfig", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu)).GetConfig("book_01");
        Assert.True(run.RunUntil(() => Entry?.id == 13 && Flow.readedBook != null, 10), run.Log.ToString());
        Assert.Equal(1, DialogueLua.GetVariable("Book.Courage").asInt);
        Assert.True(run.RunUntil(() => Speech.Name.text == "Reed", 2), Speech.Name.text);
        Choose(run, "Confront Mr. Grey", 16);
        Assert.Equal(keys, Model.Keys);

        // The chapter end marks it finished, goes back to the menu and queues the reward (+1 diamond).
        Tap(run, 10);
        var reward = Get<RewardPopup>(GameRun.Find<MenuPresenter>(), "rewardPopup");
        Assert.True(run.RunUntil(() => Model.ActualBook == null && Get<System.Action>(reward, "onCloseAction") != null && MenuShown(), 10), run.Log.ToString());
        Assert.Equal((true, "Key ChComTitle 1"), (Model.GetLastReadChapter("book_01").BookWasFinished, reward.titleLabel.text));
        reward.ClosePopup();
        Assert.True(run.RunUntil(() => Model.Diamonds == 16, 5), run.Log.ToString());

        // Chapter 2 costs one key once and starts from chapter 1's saved variables and names; the HUD's home button
        // leaves it, and Play resumes it free.
        Play(run, 1);
        Assert.Equal(keys - 1, Model.Keys);
        Assert.True(run.RunUntil(() => Speech.Text.text == "The next morning, Mr. Grey is gone." && Speech.Name.text == "Reed", 2), Speech.Text.text);
        GameRun.Find<HudPresenter>().BackToShop();
        Assert.True(run.RunUntil(() => Model.ActualBook == null && MenuShown(), 10), run.Log.ToString());
        Play(run, 1);
        Assert.Equal(keys - 1, Model.Keys);
        Tap(run, 2);

        // Replaying the finished chapter 2 keeps chapter 1's customisation, as the first read did.
        Assert.True(run.RunUntil(() => Model.ActualBook == null && MenuShown(), 10), run.Log.ToString());
        Call(menu, "OpenBook", "book_01", book.GetConfig(2));
        Assert.True(run.RunUntil(() => Entry?.id == 1 && !Flow.readedBook.BookWasFinished, 5));
        Assert.Equal("Reed", Assert.Single(Flow.readedBook.ActorsNames).CurrentName);
    }

    // A new player, no ad loaded: chapter 1 from its card's Play to the end, then the reward, rate-us and
    // next-chapter popups in turn (leaving meanwhile schedules the come-back reminder); chapter 2 from that
    // panel's card to its end credits its reward; then Escape at the menu offers to leave and the diamonds
    // button opens the shop.
    [Fact]
    public void AfterAChapterThePopupsRunInTurnAndTheBackButtonShopAndReminderWork()
    {
        using var run = new GameRun();
        MenuTests.BackStack.Clear();
        var menu = MenuPresenter.I;
        var reward = Get<RewardPopup>(menu, "rewardPopup");
        var rateUs = Get<MessageBox>(menu, "rateusPopup");
        var panel = Get<BookPanel>(menu, "bookPanel");
        Assert.True(run.RunUntil(MenuShown), run.Log.ToString());
        Get<Button>(Get<ChapterPreview>(Get<object>(menu, "featureArea"), "chapterPreview"), "playButton").onClick.Invoke();
        Assert.True(run.RunUntil(() => Entry?.id == 2 && GameRun.Find<DialoguePresenter>().NextButton.activeSelf, 10), run.Log.ToString());
        Tap(run, 3);
        Tap(run, 4);
        Choose(run, "Read the letter", 8);
        Tap(run, 13);                                                       // 11 and 12 move on by themselves
        Choose(run, "Wait for backup", 16);
        Tap(run, 10);

        Assert.True(run.RunUntil(() => Get<System.Action>(reward, "onCloseAction") != null && MenuShown(), 10), run.Log.ToString());
        EngineLoop.Pause(true);
        Assert.Contains("The Silent Witness - ", File.ReadAllText(Path.Combine(run.DataPath, "notifications.json")));
        EngineLoop.Pause(false);
        reward.ClosePopup();
        Assert.True(run.RunUntil(() => Get<TMPro.TextMeshProUGUI>(rateUs, "title").text == "Key RateTitle", 5), run.Log.ToString());
        Assert.False(panel.gameObject.activeSelf);
        Get<Button>(rateUs, "no").onClick.Invoke();
        Assert.True(run.RunUntil(() => panel.gameObject.activeSelf, 5), run.Log.ToString());

        Get<Button>(Get<List<ChapterPreview>>(panel, "chapterList")[1], "pay").onClick.Invoke();
        Assert.True(run.RunUntil(() => Model.ActualBook != null && Entry?.id == 1 && GameRun.Find<DialoguePresenter>().NextButton.activeSelf, 10), run.Log.ToString());
        Tap(run, 2);
        var diamonds = Model.Diamonds;
        Assert.True(run.RunUntil(() => reward.gameObject.activeSelf && MenuShown(), 10), run.Log.ToString());
        reward.ClosePopup();
        Assert.Equal(diamonds + 1, Model.Diamonds);

        run.RunFor(5);
        EngineLoop.PressKey(KeyCode.Escape);
        run.RunFor(0.3f);
        var box = Get<MessageBox>(menu, "messageBox");
        Assert.Equal("Key ExitTitle", Get<TMPro.TextMeshProUGUI>(box, "title").text);
        Get<Button>(box, "no").onClick.Invoke();
        menu.OnDiamondsButtonClick();
        var shop = GameRun.Find<ShopPresenter>();
        Assert.True(run.RunUntil(() => shop.canvasGroup.activeSelf && !shop.blocker.activeSelf, 5), run.Log.ToString());
    }

    // The keyboard walker (host --test-manager): Space and 1 as console keys, through lines without text to the chapter end.
    [Fact]
    public void TheWalkerWalksTheFirstChapterToItsEnd()
    {
        using var run = new GameRun(boot: false);
        var walker = BootScene.BuildTestManager(System.IO.Path.Combine(run.ServerData, "android", "Book", "1", "book_01_ch1"));
        foreach (var key in "    1    1 ")
        {
            EngineLoop.PressKey(key == ' ' ? KeyCode.Space : KeyCode.Alpha1);
            run.RunFor(0.1f);
        }
        Assert.Equal((10, ""), (Get<DialogueEntry>(walker, "currentDialogue").id, walker.dialog.text));
        Assert.DoesNotContain("\nException: ", "\n" + run.Log);
    }

    [Fact]
    public void TheHudButtonsTheStoryLuaAndTextVariablesWorkOnALine()
    {
        using var run = new GameRun();
        Play(run, 1);
        Assert.True(run.RunUntil(() => Entry.id == 2, 5));
        var hud = GameRun.Find<HudPresenter>();
        hud.ShowSettings();
        Assert.True(hud.optionsPopup.gameObject.activeSelf);
        Assert.False(hud.WardrobeButton.GetComponent<UnityEngine.UI.Button>().interactable);

        // LuaManager's functions, as a story's Lua calls them.
        Assert.False(Lua.Run("return Condition('Book.Courage', 1)").asBool);
        Lua.Run("RewardedOptions('Book.Courage', 2)");
        Assert.True(Lua.Run("return Condition('Book.Courage', 2)").asBool);
        Lua.Run("PaidOptions('GlobalData.Diamonds', 5)");
        Assert.Equal((15, 15), (Model.Diamonds, DialogueLua.GetVariable("GlobalData.Diamonds").asInt));

        // A "V:" with no ";" after it, and a value holding "V:…;", are left as they are.
        DialogueLua.SetVariable("Book.Suspect", "V:Book.Suspect;");
        Assert.Equal("Wait; V:Book.Suspect", Flow.ReplaceVariablesInText("Wait; V:Book.Suspect"));
        Assert.Equal("It was V:Book.Suspect;!", Flow.ReplaceVariablesInText("It was V:Book.Suspect;!"));

        // A prequel that is not in the catalogue: the story goes on without its variables.
        Flow.actualBook.PreviousBookID = "book_99";
        Call(Flow, "LoadDataFromPreviousBook");
        Assert.Equal(3, Entry.id);
    }
}
