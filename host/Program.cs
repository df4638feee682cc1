// Starts the game: the local server stand-in (unless GAME_SERVER_URL points at one), the boot scene,
// then one engine frame after another until Application.Quit, or for the seconds given as the first argument;
// or, with --tool, the studio's tool (FirebaseEditorDB) in place of the game.
// "--test-manager <Book bundle file>" instead walks that book's conversation with TestManager and console keys.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets._CrimeStories._Scripts;
using Assets._CrimeStories._Scripts.Managers;
using Assets._CrimeStories._Scripts.Observers.Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Says on the console when the menu appears, as a player would see it.
class MenuWatcher : MenuManager.IOnShowMenu, IEventObserver
{
    public void OnShowMenu() => Debug.Log("Menu shown.");
}

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length > 1 && args[0] == "--test-manager")
            return WalkConversation(BootScene.BuildTestManager(args[1]));
        LocalServer.Server server = null;
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER_URL")))
        {
            server = LocalServer.Server.Start(Path.Combine(AppContext.BaseDirectory, "data"));
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
        }
        if (args.Length > 1 && args[0] == "--tool")
            return Tool(args);
        var seconds = args.Length > 0 ? float.Parse(args[0]) : float.MaxValue;
        ManagerBase.OnPreInit += (addEventObserver, _) => addEventObserver(new MenuWatcher());
        BootScene.Build();
        for (float time = 0; time < seconds && !EngineLoop.QuitRequested; time += EngineLoop.DeltaTime)
            EngineLoop.Frame();
        server?.Stop();
        return 0;
    }

    // --tool <catalogue.json> [field=value...] [action...]: the studio's tool signs in, then runs each named action
    // (FirebaseEditorDB's PutConfig, PutBundleAndroid, PutBundleIOS, PutBundleArticyAndroid/IOS,
    // CreateUser, SendGiftButton; default PutConfig PutBundleAndroid) on that catalogue, reading bundles from
    // ./AssetBundles/<Android|iOS>/. A field=value argument first fills that field of the tool, as the inspector
    // would: an input field's text, a toggle's isOn, or a plain field's value.
    static int Tool(string[] args)
    {
        var config = JsonUtility.FromJson<Assets._CrimeStories._Scripts.Model.ShopConfig>(File.ReadAllText(args[1]));
        var tool = BootScene.BuildTool();
        foreach (var setting in args[2..].Where(a => a.Contains('=')).Select(a => a.Split('=', 2)))
        {
            var field = tool.GetType().GetField(setting[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field.GetValue(tool) is TMP_InputField input)
                input.text = setting[1];
            else if (field.GetValue(tool) is Toggle toggle)
                toggle.isOn = bool.Parse(setting[1]);
            else
                field.SetValue(tool, Convert.ChangeType(setting[1], field.FieldType));
        }
        EngineLoop.Frame();
        var actions = args[2..].Where(a => !a.Contains('=')).ToArray();
        foreach (var action in actions.Length > 0 ? actions : new[] { "PutConfig", "PutBundleAndroid" })
        {
            var method = tool.GetType().GetMethod(action);
            method.Invoke(tool, method.GetParameters().Length == 0 ? null : new object[] { config });
        }
        for (var i = 0; i < 300; i++)
            EngineLoop.Frame();
        return 0;
    }

    // Each console line is the keys of one frame: a space (or an empty line) is Space, 1 to 4 are Alpha1 to
    // Alpha4; the walker's actor, line and menu are printed whenever they change. The walk ends with the input.
    static int WalkConversation(TestManager walker)
    {
        string shown = null;
        void Show()
        {
            for (var frame = 0; frame < 100; frame++)
            {
                EngineLoop.Frame();
                var text = $"[{walker.actor.text}] {walker.dialog.text}\n{walker.menu.text}";
                if (text == shown)
                    return;
                Console.WriteLine(shown = text);
            }
        }
        Show();
        for (string line; (line = Console.ReadLine()) != null; Show())
            foreach (var c in line.Length == 0 ? " " : line)
                if (c == ' ' || c >= '1' && c <= '4')
                    EngineLoop.PressKey(c == ' ' ? KeyCode.Space : KeyCode.Alpha1 + (c - '1'));
        return 0;
    }
}
