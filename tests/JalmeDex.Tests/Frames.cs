// Test helper: a fresh engine stand-in per test, and coroutines of the game's own code run on its frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StandInServers;
using UnityEngine;
using UnityStandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public class CoroutineHost : MonoBehaviour { }

public static class Frames
{
    public static void Fresh()
    {
        Player.Reset();
        PlayerPrefs.DeleteAll();
        Time.timeScale = 1; // a fresh engine's, whatever the last run left
        UIEventSystem.EnableInput = true; // a new process's, whatever screen the last test left locking input
        // A new process's level proxies (a mode sets them while it runs), whatever mode the last test left unfinished.
        JalmeDex.Game_Level.onFinishEndlessBattleBossProxy = JalmeDex.Game_Level_FightBoss.onBossClearProxy = JalmeDex.Game_Level_FightBoss.bossBattleProxy = null;
        JalmeDex.Game_Level.afterBossLevelChangeProxy = null;
        JalmeDex.Game_Level_FightBoss.mapRoomPreProxy = null;
        // Season 4's data holder lives as long as the process; its first-use switch back to a new process's (else the
        // next holder loses what the start filled in).
        typeof(Season4.Season4Data).GetField("hasInit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        Season2.RightFloatCanasManager._nowcanvas = null; // a new process's: no right float canvas open (the last test's is gone)
        // The SDK's BI consumer lives as long as the process; a new process's starts over (else a batch the last test left
        // in flight, whose request and timeout the reset destroyed, holds its one upload slot for good).
        var bi = typeof(FENNERA.SGSingleton<>).MakeGenericType(typeof(FENNERA.SGSingleton<>).Assembly.GetType("FENNERA.BI.BIConsumer"));
        bi.GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        bi.GetField("_ready", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
    }

    // Runs a coroutine to its end; false when it has not ended within maxFrames.
    public static bool Run(IEnumerator routine, int maxFrames = 20000)
    {
        var host = new GameObject("CoroutineHost").AddComponent<CoroutineHost>();
        var c = host.StartCoroutine(routine);
        bool done = false;
        host.StartCoroutine(Wait(c, () => done = true));
        return Player.RunUntil(() => done, maxFrames);
    }

    static IEnumerator Wait(Coroutine c, System.Action onDone)
    {
        yield return c;
        onDone();
    }
}

public static class GameAssets
{
    // Opens the game's resource package as the launcher does and hands it to the game's loader (once a run).
    public static void Open()
    {
        if (CommonCode.ResLoader.IsInitialized) return;
        var init = new YooAssetInitializer(new HotUpdateCallbacks(), null, null);
        Xunit.Assert.True(Frames.Run(init.Initialize()));
        Xunit.Assert.NotNull(init.Package);
        CommonCode.ResLoader.MarkInitialized(init.Package);
    }
}

// The servers' stand-ins that the start needs, on free ports where the settings name them; the settings are put
// back when they are disposed.
public sealed class StartServers : IDisposable
{
    readonly ChatServer m_chat = new ChatServer();
    readonly GameServer m_game = new GameServer { Editions = Enum.GetNames(typeof(versionType)) };
    public GameServer Game => m_game;
    readonly AccountServer m_account = new AccountServer();
    readonly List<DataNet.ServerZoneInfo> m_zones = DataNet.DataNetConfig.Instance.serverZoneInfo.ToList();
    readonly string m_accountUrl = VersionConfigs.Instance.accountServerUrl;

    public StartServers()
    {
        m_chat.Start();
        m_game.Chat = m_chat;
        m_game.Start();
        m_account.Start();
        VersionConfigs.Instance.accountServerUrl = m_account.BaseUrl;
        var zones = DataNet.DataNetConfig.Instance.serverZoneInfo;
        for (int i = 0; i < zones.Count; i++)
            zones[i] = new DataNet.ServerZoneInfo { type = zones[i].type, netGateUrls = new List<string> { m_game.BaseUrl }, idVerifyUrl = m_game.BaseUrl,
                logServerUrl = m_game.BaseUrl, hotUpdateUrls = zones[i].hotUpdateUrls };
    }

    public void Dispose()
    {
        m_game.Dispose();
        m_chat.Dispose();
        m_account.Dispose();
        VersionConfigs.Instance.accountServerUrl = m_accountUrl;
        DataNet.DataNetConfig.Instance.serverZoneInfo.Clear();
        DataNet.DataNetConfig.Instance.serverZoneInfo.AddRange(m_zones);
    }
}
