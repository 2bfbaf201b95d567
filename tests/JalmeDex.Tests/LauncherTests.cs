/*
 * Runs the launcher and its forced-update check against a local AccountServer. The boot test
 * points VersionConfigs at the server, records every log message and runs frames until
 * loadingScene is active, then checks the hot-update context and key log lines. Check runs
 * ForceUpdateChecker's coroutine through Frames.Run and returns what its callback received.
 */
using System.Collections.Generic;
using StandInServers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

public class LauncherTests
{
    [Fact]
    public void StartRunsThePipelineIntoLoadingScene()
    {
        Frames.Fresh();
        using var server = new AccountServer();
        server.Start();
        VersionConfigs.Instance.accountServerUrl = server.BaseUrl;
        var log = new List<string>();
        Application.LogCallback record = (msg, stack, type) => log.Add(msg);
        Application.logMessageReceived += record;
        try
        {
            Launcher.Boot();
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "loadingScene", 20000));
        }
        finally
        {
            Application.logMessageReceived -= record;
        }
        Assert.True(HotUpdateContext.IsReady);
        Assert.NotNull(HotUpdateContext.Package);
        Assert.Contains(log, l => l.StartsWith("[HotUpdateManager] Logo 播放完成"));
        Assert.Contains("[ForceUpdateFlow] 强更检查通过，继续热更流程", log);
        Assert.Contains("[YooAsset] 远端版本: 1.0.0", log);
    }

    static (ForceUpdateResult, string) Check(string url)
    {
        // The result starts at -1, so the value checked can only come from the callback.
        ForceUpdateResult result = (ForceUpdateResult)(-1);
        string message = null;
        Assert.True(Frames.Run(ForceUpdateChecker.Check(url, (r, m) => { result = r; message = m; })));
        return (result, message);
    }

    [Fact]
    public void ForceUpdateCheckPassesForACurrentVersionAndAsksOlderOnesToUpdate()
    {
        Frames.Fresh();
        using var server = new AccountServer();
        server.Start();
        // A base URL with a trailing slash is accepted as well.
        Assert.Equal(ForceUpdateResult.Pass, Check(server.BaseUrl + "/").Item1);

        // A server that asks for at least 9.0 puts the client below the minimum.
        server.MinVersion = new System.Version(9, 0);
        var (result, message) = Check(server.BaseUrl);
        Assert.Equal(ForceUpdateResult.ForceUpdate, result);
        Assert.Contains("below 9.0", message);
    }

    [Fact]
    public void ForceUpdateCheckReportsANetworkErrorWhenTheServerIsDown()
    {
        Frames.Fresh();
        var server = new AccountServer();
        // The port is read before the server is disposed, so nothing is listening on it.
        int port = server.Port;
        server.Dispose();
        Assert.Equal(ForceUpdateResult.NetworkError, Check($"http://127.0.0.1:{port}").Item1);
    }
}
