// Runs the launcher until the game's first scene is loaded and has run for a while, or the app quits; then takes the
// player's taps from standard input, a line at a time (TouchScreen), until its end.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = args.Length > 0 && int.TryParse(args[0], out var n) ? n : 600;
        Player.RealTime = true;
        // The build's edition: VersionConfigs' own, or the environment variable EDITION's (e.g. app_google).
        if (System.Environment.GetEnvironmentVariable("EDITION") is string edition) VersionConfigs.Instance.curVersion = System.Enum.Parse<versionType>(edition);
        var servers = Launcher.StartServers();
        Launcher.Boot();
        bool loaded = Player.RunUntil(() => SceneManager.GetActiveScene().name == "loadingScene" || Application.HasQuit, 20000);
        if (loaded && !Application.HasQuit) TouchScreen.Wait(frames);
        for (string line; loaded && !Application.HasQuit && (line = System.Console.ReadLine()) != null;) TouchScreen.Run(line);
        Debug.Log($"[host] stopped in scene '{SceneManager.GetActiveScene().name}' at frame {Time.frameCount}, HotUpdateContext.IsReady={HotUpdateContext.IsReady}");
        foreach (var server in servers) server.Dispose();
        return loaded ? 0 : 1;
    }
}
