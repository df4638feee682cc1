/*
 * Boots the game through GameRun and checks start-up as a whole: each manager in
 * BootScene.Managers logs its initialisation, the menu's pop-up windows start hidden, and the
 * loading screen hands over to the menu. Observers are added through ManagerBase.OnPreInit before
 * Boot, so the handler is in place when the managers initialise. The maintenance case edits the
 * server's copy of the engagement config before the scene is built, so that path is taken from the
 * start.
 */
using System;
using System.IO;
using System.Reflection;
using Assets._CrimeStories._Scripts;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Observers.Methods;
using Assets._CrimeStories._Scripts.Presenters;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BootTests
{
    /// <summary>
    /// It also declares IEventObserver and IMethodObserver, so the same object can go to both
    /// registration callbacks; it counts back presses, and the model manager fills
    /// DeleteRemoteSave.
    /// </summary>
    class SceneObserver : InputManager.IBackButton, ModelManager.IDeleteRemoteSave, IEventObserver, IMethodObserver
    {
        public int BackPresses;
        public Action DeleteRemoteSave { get; set; }
        public void OnBackButton() => BackPresses++;
    }

    [Fact]
    public void StartInitialisesEveryManagerAndShowsTheMenu()
    {
        using var run = new GameRun();
        var log = run.Log.ToString();
        foreach (var manager in BootScene.Managers)
            Assert.Matches($@"Manager initialized: (\S+\.)?{manager}\b", log);
        Assert.Contains("SpawnQueue finished, game will run.", log);
        Assert.DoesNotContain("CreditsComponent", log);
        foreach (var window in new[] { "messageBox", "watchAd", "rateusPopup", "rewardPopup", "rewardAdPopup", "credits" })
            Assert.False(GameRun.Get<Component>(MenuPresenter.I, window).gameObject.activeSelf, window);
        Assert.False(GameRun.Find<HudPresenter>().noInternet.gameObject.activeSelf);

        // MenuPresenter.OnShowMenu hands the shop its InitShop; the loading screen's Hide clears the logo.
        Assert.True(run.RunUntil(() => Array.Exists(IapManager.Instance.ShowShopAction.GetInvocationList(), d => d.Target is MenuPresenter)), run.Log.ToString());
        // canvasForLogo is private and is read by reflection; RunUntil waits for its alpha to
        // reach 0, for at most its default 30 simulated seconds.
        var logo = typeof(LoadingPresenter).GetField("canvasForLogo", BindingFlags.Instance | BindingFlags.NonPublic);
        Assert.True(run.RunUntil(() => ((CanvasGroup)logo.GetValue(LoadingPresenter.I)).alpha == 0f), run.Log.ToString());
    }

    [Fact]
    public void PreInitObserversAreWiredToManagerEventsAndMethods()
    {
        using var run = new GameRun(boot: false);
        var observer = new SceneObserver();
        // The handler gets one callback per kind of observer and passes the same object to both.
        ManagerBase.OnPreInit += (addEventObserver, addMethodObserver) =>
        {
            addEventObserver(observer);
            addMethodObserver(observer);
        };
        run.Boot();

        // One frame after the press must give exactly one call, even though the observer went to
        // both callbacks.
        EngineLoop.PressKey(KeyCode.Escape);
        EngineLoop.Frame();
        Assert.Equal(1, observer.BackPresses);

        // The delegate is not invoked; its target and method name show that the model manager
        // bound its own DeleteRemoteSave.
        Assert.Same(ModelManager.Instance, observer.DeleteRemoteSave.Target);
        Assert.Equal("DeleteRemoteSave", observer.DeleteRemoteSave.Method.Name);
    }

    [Fact]
    public void MaintenanceUpdateOpensTheGamesStorePageAndQuits()
    {
        using var run = new GameRun(boot: false);
        var config = Path.Combine(run.ServerData, "engage", "SelectConfig.json");
        // Only the server's copy is edited, so the sample data next to the build stays as it was
        // for later runs.
        File.WriteAllText(config, File.ReadAllText(config).Replace("\"maintenance_update\": false", "\"maintenance_update\": true"));
        // The scene is built directly because run.Boot asserts that every manager finished; here
        // only the DeltaDNAManager log line is awaited.
        EngineLoop.Reset();
        BootScene.Build();
        Assert.True(run.RunUntil(() => run.Log.ToString().Contains("Manager initialized: Assets._CrimeStories._Scripts.Managers.DeltaDNAManager")), run.Log.ToString());

        // The yes button is clicked as a tap would; its effect shows only as the logged OpenURL
        // line and the engine's quit flag.
        GameRun.Get<Button>(GameRun.Get<object>(LoadingPresenter.I, "messageBox"), "yes").onClick.Invoke();
        Assert.Contains("OpenURL: market://details?id=" + Application.identifier, run.Log.ToString());
        Assert.True(EngineLoop.QuitRequested);
    }
}
