/*
 * Reads book_02's first chapter through each of its special screens and checks that each one hands
 * control back to the story at the expected dialogue entry id. The screens are texting, a web
 * browser, name input, an item pick, popups, a look picker, a wardrobe, an item scene, shake and
 * particles, an arrow scene, login cards, a big-character reply and a gift. The helpers
 * ReadToTheNameInput, ReadToTheWardrobe and ReadPastTheItemScene call one another in that order:
 * each starts from the entry where the one before stops, so a test can begin at any of those
 * points. Screens are driven by calling their handlers directly, and private fields or methods are
 * reached through reflection. RunFor and RunUntil advance frames so that fades, timers and typing
 * finish between steps. Several tests reboot inside the run to check that saved state comes back.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets._CrimeStories._Scripts;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Menu;
using Assets._CrimeStories._Scripts.Presenters;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;
using static GameRun;

public class ScreensTests
{
    static FlowManager Flow => FlowManager.Instance;
    /// <summary>
    /// Null before a chapter has a current entry, which lets waits start before anything is loaded.
    /// </summary>
    static DialogueEntry Entry => Flow.currentDialogue?.Value;
    static PlayerData Model => ModelManager.Instance.Model;

    /// <summary>
    /// Finds the method by name and argument count, public or not. Single throws if no method
    /// matches or several overloads share that count. For example, the item's OnMouseDown is called
    /// with no arguments.
    /// </summary>
    static void Call(object target, string name, params object[] args) =>
        target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Single(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(target, args);

    /// <summary>
    /// The menu counts as shown once book_02 sits in a category and the loading group is hidden.
    /// </summary>
    static bool MenuShown() => GameRun.Find<MenuPresenter>().bookCategoriesDictionary.Values.Any(books => books.Any(b => b.BookConfig.ID == "book_02"))
        && !Get<CanvasGroup>(LoadingPresenter.I, "group").gameObject.activeSelf;

    static void Play(GameRun run, int firstId)
    {
        Assert.True(run.RunUntil(MenuShown), run.Log.ToString());
        // book_02's tile on its shelf opens the book panel; its chapter card's Play starts the chapter.
        ((BaseCategoryButton)Get<IDictionary>(Get<IDictionary>(Get<object>(MenuPresenter.I, "Categories"), "Objects")[2], "Objects")["book_02"]).OnPointerClick(null);
        // The book panel fills its chapter cards after the tile click, so the code waits up to 2
        // seconds for the first one.
        var cards = Get<IList>(Get<object>(MenuPresenter.I, "bookPanel"), "chapterList");
        Assert.True(run.RunUntil(() => cards.Count > 0, 2), run.Log.ToString());
        Get<UnityEngine.UI.Button>(cards[0], "playButton").onClick.Invoke();
        Assert.True(run.RunUntil(() => Model.ActualBook != null && Entry?.id == firstId, 10), run.Log.ToString());
    }

    static void At(GameRun run, int id, float seconds = 5) =>
        Assert.True(run.RunUntil(() => Entry.id == id, seconds), $"at {Entry.id}, not {id}\n{run.Log}");

    static void Tap(GameRun run, TextingPresenter texting, int next)
    {
        // The first call cuts short what is showing and the second moves on. The pauses let each
        // call's animation start before the next one. At entry 5, for example, this skips the
        // typing dots and then lays out the replies.
        run.RunFor(0.5f);
        texting.GoToNextDialogue();
        run.RunFor(0.2f);
        texting.GoToNextDialogue();
        At(run, next);
    }

    /// <summary>
    /// Reads ScenePresenter's SceneBundle property through the backing field behind it.
    /// </summary>
    static Assets._CrimeStories._Scripts.AssetBundles.SceneBundle Scene => Get<Assets._CrimeStories._Scripts.AssetBundles.SceneBundle>(GameRun.Find<ScenePresenter>(), "<SceneBundle>k__BackingField");

    [Fact]
    public void TheChapterOpensEachStoryScreenInTurnAndEachHandsBackToTheStory()
    {
        using var run = new GameRun();
        ReadPastTheItemScene(run);
        // Clicking the scene's single item stores "key" both in the chapter's collected items and
        // in the Lua variable Book.Item.
        Assert.Equal("key", Assert.Single(Flow.readedBook.CollectedItems));
        Assert.Equal("key", DialogueLua.GetVariable("Book.Item").AsString);
    }

    // Returns where the scene stood (panned left by entry 32) when the item scene opened.
    static float ReadPastTheItemScene(GameRun run)
    {
        ReadToTheWardrobe(run);
        GameRun.Find<DialoguePresenter>().NextButtonClick();
        At(run, 31);
        // Lets the pan to the left finish, so x is where the scene stood when the item scene
        // opened.
        run.RunFor(2);
        var x = GameRun.Find<ScenePresenter>().scene.localPosition.x;
        // Assert.Single fails unless the scene holds exactly one item.
        Call(Assert.Single(Scene.Items), "OnMouseDown");
        At(run, 41);
        return x;
    }

    /// <summary>
    /// Every child of the particle container, active or not.
    /// </summary>
    static Transform[] Particles => GameRun.Find<ScenePresenter>().particleContainer.transform.Cast<Transform>().ToArray();

    [Fact]
    public void ParticlesShakeAndTheArrowSceneAdvanceAsWrittenAndAnEmptyLoginKeepsTheVariable()
    {
        using var run = new GameRun();
        var x = ReadPastTheItemScene(run);
        var scene = GameRun.Find<ScenePresenter>();
        var dialogue = GameRun.Find<DialoguePresenter>();
        // Entry 41 spawns exactly one particle object almost at once.
        Assert.True(run.RunUntil(() => Particles.Length == 1, 0.1f), run.Log.ToString());
        Assert.NotNull(Particles[0].GetComponent<ParticleSystem>());
        run.RunFor(0.1f);
        // The shake moves the scene off its origin; half a second later it is back at zero.
        Assert.NotEqual(Vector3.zero, Scene.transform.localPosition);
        run.RunFor(0.5f);
        Assert.Equal(Vector3.zero, Scene.transform.localPosition);
        dialogue.NextButtonClick();
        At(run, 42);
        Assert.True(run.RunUntil(() => scene.uiCanvas.gameObject.activeSelf && dialogue.NextButton.activeSelf, 3), run.Log.ToString());
        // Pressing the right arrow for 0.1 seconds reaches the right end, so only the left arrow
        // stays shown.
        scene.rightArrow.OnPointerDown(null);
        run.RunFor(0.1f);
        scene.rightArrow.OnPointerUp(null);
        Assert.Equal((true, false), (scene.leftArrow.gameObject.activeSelf, scene.rightArrow.gameObject.activeSelf));
        dialogue.NextButtonClick();
        At(run, 44);
        run.RunFor(0.1f);
        // The particles from entry 41 are gone by entry 44.
        Assert.Empty(Particles);
        // With an empty password, Book.Password keeps its earlier value, "1234".
        SignIn(run, "");
        Assert.False(scene.uiCanvas.gameObject.activeSelf);
        // A non-zero x shows the scene had really panned, so equal positions afterwards are not
        // trivially zero.
        Assert.NotEqual(0, x);
        Assert.Equal(x, scene.scene.localPosition.x);                        // the item and arrow scenes hand the scene back where it stood
        Assert.Equal("1234", DialogueLua.GetVariable("Book.Password").AsString);
    }

    // Two login cards in a row, each taking input once shown; the second shows the password that the first kept.
    static void SignIn(GameRun run, string password)
    {
        var login = GameRun.Find<LoginPresenter>();
        // The first card leads to entry 52 and the second to entry 45.
        foreach (var next in new[] { 52, 45 })
        {
            // Input is only sent once the card is fully faded in and takes clicks.
            Assert.True(run.RunUntil(() => login.canvas.alpha == 1 && login.canvas.interactable, 3), run.Log.ToString());
            // The password placeholder shows Book.Password as it stands, so the second card shows
            // whatever the first card kept.
            Assert.Equal(("sam_k", DialogueLua.GetVariable("Book.Password").AsString), (login.username.text, login.password.placeholder.GetComponent<TMPro.TextMeshProUGUI>().text));
            login.SignIn();
            run.RunFor(0.5f);
            Assert.True(login.password.gameObject.activeSelf);
            login.password.text = password;
            // Invoking onSubmit directly runs the same handlers as pressing enter in the field.
            login.password.onSubmit.Invoke(password);
            At(run, next);
        }
    }

    /// <summary>
    /// Assert.Single requires exactly one variable counter on screen.
    /// </summary>
    static VariableComponent Counter => Assert.Single(GameRun.Find<VariablePresenter>().container.transform.Cast<Transform>()).GetComponent<VariableComponent>();

    static RewardPopup Gift => Get<RewardPopup>(GameRun.Find<HudPresenter>(), "rewardBuyDiamonds");

    [Fact]
    public void TheLoginCardARewardedChoiceOnTheHudABigCharacterReplyAndAGiftDoTheirWorkAndComeBackAfterARestart()
    {
        using var run = new GameRun();
        ReadPastTheItemScene(run);
        GameRun.Find<DialoguePresenter>().NextButtonClick();
        At(run, 42);
        // Gives the arrow scene at entry 42 time to show before it is tapped past.
        run.RunFor(1.5f);
        GameRun.Find<DialoguePresenter>().NextButtonClick();
        At(run, 44);
        SignIn(run, "river");
        Assert.Equal("river", DialogueLua.GetVariable("Book.Password").AsString);
        // The counter starts at 0; choosing "Trust Sam" raises it to 1, and the approval banner
        // shows "+ 1".
        Assert.Equal("0", Counter.text.text);
        var menu = GameRun.Find<DialoguePresenter>().menuComponent.OptionsContainer.transform;
        Assert.True(run.RunUntil(() => menu.Cast<Transform>().Count(t => t.gameObject.activeSelf) == 2, 3), run.Log.ToString());
        menu.Cast<Transform>().Select(t => t.GetComponent<DialogueOptionsComponent>()).Single(o => o.textDialogue.text == "Trust Sam").OnButtonClick();
        At(run, 48);
        var approved = GameRun.Find<DialoguePresenter>().approved;
        Assert.Equal((true, "+ 1"), (approved.ApproveCanvas.gameObject.activeSelf, approved.approveText.text));
        Assert.Equal(("1", true), (Counter.text.text, Counter.gameObject.activeSelf));

        var big = GameRun.Find<SetupPresenter>().showBigCharacter;
        Assert.True(run.RunUntil(() => big.LayerContainer.GetComponent<CanvasGroup>().alpha == 1, 3), run.Log.ToString());
        // The tier 1 price from the delta parameters, which the second option must show and
        // charge.
        var price = ModelManager.Instance.DeltaParameters.GetTierValue(1);
        Assert.Equal(("Will you help me?", "Later", "0", "Right now", price.ToString()), (big.Text.text, big.ButtonText.text, big.DiamondsCost1.text, big.ButtonText2.text, big.DiamondsCost2.text));
        var diamonds = Model.Diamonds;
        run.RunFor(0.1f);
        big.SecondOptionClikc();
        big.SecondOptionClikc();                                            // a second tap while it hides costs nothing more
        At(run, 51);
        // Two taps charge the price only once.
        Assert.Equal(diamonds - price, Model.Diamonds);
        Assert.True(run.RunUntil(() => Gift.gameObject.activeSelf && Gift.can.alpha == 1, 3), run.Log.ToString());
        // The gift popup offers 5 diamonds; the diamonds are added only when it closes.
        Assert.Equal(("A gift", "5"), (Gift.titleLabel.text, Gift.rewardLabel.text));

        // The restart resumes at entry 51 with the gift still open, the counter at 1 and the
        // purchase kept at entry 50.
        run.Boot();
        Assert.True(run.RunUntil(() => Entry?.id == 51 && Gift.gameObject.activeSelf && Gift.can.alpha == 1, 10), run.Log.ToString());
        Assert.Equal(("1", true), (Counter.text.text, Counter.gameObject.activeSelf));
        Assert.Equal(diamonds - price, Model.Diamonds);
        Assert.Contains(Model.SavedPurchases, p => p.BookID == "book_02" && p.DialogueID == 50);
        Gift.ClosePopup();
        Assert.Equal(diamonds - price + 5, Model.Diamonds);
        // Closing the gift adds its 5 diamonds and records park_gift as consumed.
        Assert.Contains("park_gift", Model.ConsumedGifts);
        // The scene is taken away (entry 57), then a blurred scene blends in (58): the blur comes back,
        // and the captured frame shown during the blend is let go after it.
        var mask = Get<SpriteRenderer>(GameRun.Find<ScenePresenter>(), "fadeMask");
        // The sprite the mask shows before the blend, so the test can tell when the blend swaps in
        // the captured frame.
        var plain = mask.sprite;
        At(run, 58);
        Assert.True(run.RunUntil(() => mask.sprite != plain, 3), run.Log.ToString());
        var blend = mask.sprite;
        Assert.True(MainCameraManager.Instance.superBlurFast.enabled);
        At(run, 28);
        // Unity's == reports a destroyed object as null, so this shows the captured frame was
        // destroyed once the mask returned to its plain sprite.
        Assert.True(blend == null && mask.sprite == plain);
        Assert.True(run.RunUntil(() => !MainCameraManager.Instance.superBlurFast.enabled, 3), run.Log.ToString());
    }

    static SetupPresenter ReadToTheNameInput(GameRun run)
    {
        Play(run, 1);
        var sound = SoundManager.Instance;
        // The music is stopped with a fade, then the park music starts without one: at full volume.
        Assert.True(run.RunUntil(() => sound.backgroundMusicSource.clip?.name == "music_park", 5), run.Log.ToString());
        // 0.7 is the volume the music plays at with no fade applied.
        Assert.Equal(0.7f, sound.backgroundMusicSource.volume);
        At(run, 2);
        Assert.Equal(("music_park", true, "sfx_rain"), (sound.backgroundMusicSource.clip?.name, sound.backgroundMusicSource.loop, sound.soundEffectsSource.clip?.name));
        // Music, sound effect, scene position and tint are also stored in the current chapter, for
        // use after a restart.
        Assert.Equal(("music_park", "sfx_rain"), (Model.ActualBook.ActualAudio, Model.ActualBook.ActualSoundEffect));
        Assert.Equal(((int)Directions.Left, "#A0A0A0"), (Model.ActualBook.ActualScenePosition, Model.ActualBook.ActualSceneColor));
        GameRun.Find<DialoguePresenter>().NextButtonClick();
        At(run, 3);
        // Taken once entry 3 is reached, before the texting exchange at 4 and on.
        var texting = GameRun.Find<TextingPresenter>();
        At(run, 4);
        Tap(run, texting, 5);
        Tap(run, texting, 6);
        Assert.Equal(new[] { "Where are you?", "At the park.", "On my way." }, Get<GameObject>(texting, "messageContainer").transform.Cast<Transform>()
            .Select(t => t.GetComponent<TextingMessageComponent>()?.text.text).Where(text => !string.IsNullOrEmpty(text)));   // each bubble its own text
        // Entry 7, the reply gated by Book.Courage, is passed over, so the story goes on to 8.
        Tap(run, texting, 8);
        At(run, 9);
        var browser = GameRun.Find<WebBrowserPresenter>();
        Assert.True(run.RunUntil(() => browser.siteTitle.text == "City News", 3));
        var cards = Get<Transform>(browser, "articlesParent").Cast<Transform>().Select(t => t.GetComponent<BrowserArticleComponent>()).ToArray();
        // Each article of the site gets its own card, in the written order.
        Assert.Equal(new[] { "Park closed", "Weather" }, cards.Select(c => c.articleTitle.text));
        cards[0].OnButtonClick();
        At(run, 54);                                                        // the browser opens again and takes clicks
        Assert.True(run.RunUntil(() => browser.canvas.alpha == 1 && browser.canvas.interactable, 3), run.Log.ToString());
        // When the browser opens again it shows a single article, and that article leads on to
        // entry 13.
        Get<Transform>(browser, "articlesParent").Cast<Transform>().Single().GetComponent<BrowserArticleComponent>().OnButtonClick();
        At(run, 13);
        // Lets entry 13's name input settle before the caller types into it.
        run.RunFor(1);
        return GameRun.Find<SetupPresenter>();
    }

    [Fact]
    public void AnEmptyNameKeepsTheVariablesValueAndTheStoryGoesOn()
    {
        using var run = new GameRun();
        var setup = ReadToTheNameInput(run);
        setup.setupText.InputLetters.text = "";
        setup.setupText.OnOkButtonClick();
        At(run, 14);
        // "Lane" is the value Book.Name already had; an empty name leaves it unchanged.
        Assert.Equal("Lane", DialogueLua.GetVariable("Book.Name").AsString);
    }

    /// <summary>
    /// hair is the Layer 2 image the officer is expected to end with. The wardrobe test passes ""
    /// after blanking it in the chapter file.
    /// </summary>
    static void ReadToTheWardrobe(GameRun run, string hair = "hair_01")
    {
        var setup = ReadToTheNameInput(run);
        setup.setupText.InputLetters.text = "Alex";
        setup.setupText.OnOkButtonClick();
        At(run, 14);
        // No texting history is kept in the chapter once the texting is over.
        Assert.Empty(Flow.readedBook.oldTextsInTexting);
        Assert.Equal("Alex", DialogueLua.GetVariable("Book.Name").AsString);
        Assert.True(run.RunUntil(() => setup.selectItemcomponent.selectItemContainer.transform.childCount == 2, 3), $"{Entry.id} {setup.selectItemcomponent.gameObject.activeSelf} {run.Log}");
        var items = setup.selectItemcomponent.selectItemContainer.transform.Cast<Transform>().Select(t => t.GetComponent<ItemOptionComponent>()).ToArray();
        Assert.Equal(2, items.Length);
        // Picking the second of the two items leads to entry 16.
        items[1].OnClick();
        At(run, 16);
        At(run, 17);
        run.RunFor(1);
        setup.popupComponent.GoNext();
        At(run, 18);
        run.RunFor(1);
        Assert.True(run.RunUntil(() => setup.docComponent.mainText.color.a == 1, 5));   // the reveal of a text ending in a space ends
        setup.docComponent.GoNext();
        At(run, 19);
        At(run, 21);
        var look = setup.characterCustomization;
        run.RunFor(3);
        Assert.Equal(("Red coat", "Warm"), (look.Title.text, look.Text.text));
        // Confirming the look goes on through 23 to 25. It records a purchase of coat_02 at entry
        // 23 and fills the wardrobe's Layer 3 choices.
        look.OnOkButtonClick();
        At(run, 23);
        At(run, 25);
        var officer = Assert.Single(Flow.readedBook.Actors);
        Assert.Equal(("body_01", hair, "coat_02"), (officer.imageNameForLayer1, officer.imageNameForLayer2, officer.imageNameForLayer3));
        Assert.Equal(new[] { "coat_02", "coat_03" }, Assert.Single(Flow.readedBook.WardrobeElements).Layer3Elements.Select(w => w.ImageName));
        Assert.Contains(Model.SavedPurchases, p => p.BookID == "book_02" && p.DialogueID == 23 && p.ItemName == "coat_02");
        run.RunFor(1);
        GameRun.Find<DialoguePresenter>().NextButtonClick();
        At(run, 27);
        // Only from entry 27 on is the wardrobe enabled for the HUD button.
        Assert.True(Flow.readedBook.WardrobeEnabled);
    }

    static void Choose(GameRun run, WardrobeCustomizationComponent wardrobe, string item)
    {
        wardrobe.SelectHairstyles();
        run.RunFor(1);
        (item == "coat_02" ? wardrobe.Option1 : wardrobe.Option2).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        run.RunFor(1);
        wardrobe.OnOkButtonClick();
        run.RunFor(3);
    }

    [Fact]
    public void TheHudWardrobeButtonChangesTheLookPaidOnceAndBackReturnsToTheStory()
    {
        using var run = new GameRun(boot: false);
        // The officer is set up with no hair image: the look picker and the wardrobe show without that layer.
        var book = Path.Combine(run.ServerData, "android", "Book", "1", "book_02_ch1");
        // Rewriting the chapter file in ServerData before the boot makes the officer's Layer_02
        // image empty for this run only.
        File.WriteAllText(book, File.ReadAllText(book).Replace("\"Layer_02\": \"hair_01\"", "\"Layer_02\": \"\""));
        run.Boot();
        ReadToTheWardrobe(run, hair: "");
        run.RunFor(1);
        GameRun.Find<HudPresenter>().ShowWardrobe();
        var wardrobe = GameRun.Find<WardrobeCustomizationComponent>();
        Assert.True(run.RunUntil(() => wardrobe.gameObject.activeSelf && wardrobe.LayerContainer.GetComponent<CanvasGroup>().alpha == 1, 5), run.Log.ToString());
        var diamonds = Model.Diamonds;
        Choose(run, wardrobe, "coat_02");
        // coat_02 was already bought when the look was picked, so choosing it again costs nothing.
        Assert.Equal(diamonds, Model.Diamonds);
        Choose(run, wardrobe, "coat_03");
        var price = ModelManager.Instance.DeltaParameters.GetTierValue(1);
        // coat_03 costs the tier 1 price the first time and nothing the second time.
        Assert.Equal(diamonds - price, Model.Diamonds);
        Choose(run, wardrobe, "coat_03");
        Assert.Equal(diamonds - price, Model.Diamonds);
        Assert.Equal("coat_03", Assert.Single(Flow.readedBook.Actors).imageNameForLayer3);
        wardrobe.BAckToStory();
        run.RunFor(1);
        // Going back from the wardrobe returns to the same entry, 27.
        Assert.Equal(27, Entry.id);
        GameRun.Find<DialoguePresenter>().NextButtonClick();
        At(run, 31);
        run.RunFor(1);
        run.Boot();
        // After a restart the saved chapter still carries coat_03 on the officer.
        Assert.Equal("coat_03", Assert.Single(Model.Books.Single(b => b.BookID == "book_02").Actors).imageNameForLayer3);
    }

    static TextingPresenter ReadToTheTexting(GameRun run)
    {
        Play(run, 1);
        At(run, 2);
        GameRun.Find<DialoguePresenter>().NextButtonClick();
        var texting = GameRun.Find<TextingPresenter>();
        At(run, 4);
        Tap(run, texting, 5);
        return texting;
    }

    [Fact]
    public void TextingOptionsShowTheirOwnLabelsAndWithCourageTheGatedOneGoesOn()
    {
        using var run = new GameRun();
        var texting = ReadToTheTexting(run);
        DialogueLua.SetVariable("Book.Courage", 1);                         // the gated reply (entry 7, "Stay here") is offered
        Tap(run, texting, 5);                                               // skips the typing dots, then lays out the replies
        run.RunFor(1);
        // OptionsContainer is enumerated directly here, one entry per reply shown.
        var options = texting.menuComponent.OptionsContainer.Select(o => o.GetComponent<TextingOptionComponent>()).ToArray();
        Assert.Equal(new[] { "On my way", "Stay here" }, options.Select(o => o.textOption.text));
        // The gated reply is picked by its link to entry 7, which leads to 8.
        options.Single(o => o.OutgoingLink.destinationDialogueID == 7).OnButtonClick();
        At(run, 8);
    }

    [Fact]
    public void ARestartBringsBackTheSavedSceneTintBlurMusicAndTextingHistory()
    {
        using var run = new GameRun();
        var texting = ReadToTheTexting(run);
        run.RunFor(1);
        Assert.Equal(("scene_park", "#A0A0A0", true, true), (Model.ActualBook.ActualScene, Model.ActualBook.ActualSceneColor, Model.ActualBook.blur, MainCameraManager.Instance.superBlurFast.enabled));

        run.Boot();
        texting = GameRun.Find<TextingPresenter>();
        // The restart resumes at entry 5 inside the texting screen, once its canvas is fully
        // shown.
        Assert.True(run.RunUntil(() => Entry?.id == 5 && Flow.isInTextingMode && Get<CanvasGroup>(texting, "canvas").alpha == 1, 10), run.Log.ToString());
        Assert.Equal(("scene_park", "#A0A0A0", true, true), (Model.ActualBook.ActualScene, Model.ActualBook.ActualSceneColor, Model.ActualBook.blur, MainCameraManager.Instance.superBlurFast.enabled));
        // Only the two messages already read are stored as texting history.
        Assert.Equal(new[] { "Where are you?", "At the park." }, Model.ActualBook.oldTextsInTexting.Select(t => t.message));
        run.RunFor(0.2f);
        // The restored container alternates children with empty text and the two messages; a null
        // text is read as "".
        Assert.Equal(new[] { "", "Where are you?", "", "At the park." }, Get<GameObject>(texting, "messageContainer").transform.Cast<Transform>().Select(t => t.GetComponent<TextingMessageComponent>().text.text ?? ""));
        Assert.Equal("Sam", texting.conversationName.text);
        var sound = SoundManager.Instance;
        // The background music loops after the restart but the rain effect does not.
        Assert.Equal(("music_park", true, "sfx_rain", false), (sound.backgroundMusicSource.clip?.name, sound.backgroundMusicSource.loop, sound.soundEffectsSource.clip?.name, sound.soundEffectsSource.loop));
        // The restored texting still moves on to entry 6.
        Tap(run, texting, 6);
    }
}
