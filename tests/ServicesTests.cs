using System.IO;
using System.Reflection;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Presenters;
using UnityEngine;
using Xunit;

public class ServicesTests
{
    static T Field<T>(object owner, string name) => (T)owner.GetType()
        .GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);

    [Fact]
    public void Probe()
    {
        using var run = new GameRun();
        var popup = Field<OptionsPopup>(MenuPresenter.I, "optionsPopup");
        MenuPresenter.I.OptionClick();
        run.RunFor(0.5f);
        System.Console.Error.WriteLine("VERSION " + popup.version.text);
        Field<SwitchComponent>(popup, "darkMode").OnClick();
        Field<SwitchComponent>(popup, "reward").OnClick();
        Field<SwitchComponent>(popup, "notification").OnClick();
        Field<UnityEngine.UI.Button>(popup, "facebookLogin").onClick.Invoke();
        run.RunFor(0.5f);
        Field<UnityEngine.UI.Button>(popup, "socialLogin").onClick.Invoke();
        run.RunFor(0.5f);
        Field<UnityEngine.UI.Button>(popup, "achievements").onClick.Invoke();
        Field<UnityEngine.UI.Button>(popup, "help").onClick.Invoke();
        var hud = GameRun.Find<HudPresenter>();
        var game = hud.optionsPopup;
        Field<SwitchComponent>(game, "audioSwitch").OnClick();
        game.Hide();
        EngineLoop.Pause(true);
        run.RunFor(0.5f);
        EngineLoop.Pause(false);
        run.RunFor(0.5f);
        System.Console.Error.WriteLine(run.Log.ToString());
        System.Console.Error.WriteLine(File.ReadAllText(Path.Combine(run.DataPath, "notifications.json")));
        System.Console.Error.WriteLine("MUTE " + SoundManager.Instance.backgroundMusicSource.mute);
    }
}
