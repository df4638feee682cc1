// Starts the game: the local server stand-in (unless GAME_SERVER_URL points at one), the boot scene,
// then one engine frame after another until Application.Quit, or for the seconds given as the first argument.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        LocalServer.Server server = null;
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER_URL")))
        {
            server = LocalServer.Server.Start(Path.Combine(AppContext.BaseDirectory, "data"));
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
        }
        var seconds = args.Length > 0 ? float.Parse(args[0]) : float.MaxValue;
        BootScene.Build();
        for (float time = 0; time < seconds && !EngineLoop.QuitRequested; time += EngineLoop.DeltaTime)
            EngineLoop.Frame();
        server?.Stop();
        return 0;
    }
}
