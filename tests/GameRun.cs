// Boots the game the way the start does (BootScene.Build), over a fresh save folder and a copy of the
// sample server data, and runs simulated frames.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LocalServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class GameRun : IDisposable
{
    static readonly string SampleData = Path.Combine(AppContext.BaseDirectory, "data");

    public readonly string DataPath = Directory.CreateTempSubdirectory("game-save").FullName;
    public readonly string ServerData = Directory.CreateTempSubdirectory("game-server").FullName;
    public readonly StringWriter Log = new StringWriter();
    readonly Server server;

    public GameRun(bool boot = true)
    {
        CopyFolder(SampleData, ServerData);
        server = Server.Start(ServerData);
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        Console.SetOut(Log);
        if (boot)
            Boot();
    }

    /// <summary>A (re)start: the engine's scene is cleared, the save folder and the server stay.</summary>
    public void Boot()
    {
        EngineLoop.Reset();
        BootScene.Build();
        Assert.True(RunUntil(() => InitGameBehaviour.AllManagersInitialized.Value), Log.ToString());
    }

    /// <summary>Runs frames until the condition holds, for up to the given simulated seconds.</summary>
    public bool RunUntil(Func<bool> condition, float seconds = 30)
    {
        for (float time = 0; time < seconds; time += EngineLoop.DeltaTime)
        {
            if (condition())
                return true;
            EngineLoop.Frame();
        }
        return condition();
    }

    public void RunFor(float seconds) => RunUntil(() => false, seconds);

    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>A field or property of any access, on the object's type or a base type.</summary>
    public static T Get<T>(object target, string name)
    {
        const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            if (type.GetField(name, any) is { } field) return (T)field.GetValue(target);
            if (type.GetProperty(name, any) is { } property) return (T)property.GetValue(target);
        }
        throw new MissingMemberException(target.GetType().Name, name);
    }

    /// <summary>Calls a non-public instance method, found by name and argument count.</summary>
    public static object Call(object target, string name, params object[] args) =>
        target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
            .Single(m => m.Name == name && m.GetParameters().Length == args.Length).Invoke(target, args);

    public void Dispose()
    {
        EngineLoop.Reset();
        server.Stop();
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
    }

    static void CopyFolder(string from, string to)
    {
        if (!Directory.Exists(from))
            return;
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
    }
}
