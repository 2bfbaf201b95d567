// The services that run inside the start and the game: the hot update of config files against the file server
// stand-in, anti-cheat and ban, multi-login and the screen cut-off.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandInServers;
using UnityEngine;
using Xunit;

public class HotUpdateTests
{
    // The log lines while it runs.
    static List<string> Log(Action<List<string>> run)
    {
        var log = new List<string>();
        Application.LogCallback record = (msg, stack, type) => log.Add(msg);
        Application.logMessageReceived += record;
        try { run(log); }
        finally { Application.logMessageReceived -= record; }
        return log;
    }

    static void HotUpdate() => Assert.True(Frames.Run(SG_HotFix.Instance.DoBeginUpdate(null)));

    [Fact]
    public void ChangedFilesAreDownloadedAgainUnchangedOnesReadFromTheCacheAndAServerDownKeepsThem()
    {
        Frames.Fresh();
        GameAssets.Open();
        var folder = Path.Combine(Path.GetTempPath(), "hotupdate-" + Guid.NewGuid().ToString("N"));
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "HotUpdate"), "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(folder, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "HotUpdate"), file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        var cache = Path.Combine(Application.persistentDataPath, "HUpdate");
        if (Directory.Exists(cache)) Directory.Delete(cache, true);
        var server = new FileServer(folder);
        server.Start();
        var urls = DataNet.DataNetConfig.Instance.rServerZoneInfo.hotUpdateUrls;
        string url = urls[0], version = HUpdate.HUpdateSetting.instance.version;
        urls[0] = server.BaseUrl;
        var announcement = Path.Combine(folder, version, "announcement.txt");
        try
        {
            HotUpdate();
            Assert.Equal(Directory.GetFiles(Path.GetDirectoryName(announcement)).Length, server.Sent.Count);
            Assert.Equal(File.ReadAllText(announcement), SG_HotFix.Instance.SynRead("announcement.txt"));

            string changed = File.ReadAllText(announcement) + "\n";
            File.WriteAllText(announcement, changed);
            int sent = server.Sent.Count;
            HotUpdate();
            Assert.Equal(new[] { version + "/announcement.txt" }, server.Sent.Skip(sent));
            Assert.Equal(changed, SG_HotFix.Instance.SynRead("announcement.txt"));

            server.Dispose();
            var log = Log(_ => HotUpdate());
            Assert.Contains(log, l => l.StartsWith("hot update failed: "));
            Assert.Equal(changed, SG_HotFix.Instance.SynRead("announcement.txt"));
        }
        finally
        {
            urls[0] = url;
            Directory.Delete(folder, true);
            if (Directory.Exists(cache)) Directory.Delete(cache, true); // later starts would read these files from the cache
        }
    }

    // The message box on the screen shows the message of that key: tap its button of that name.
    static void TapMsgBox(string msgKey, string button)
    {
        var box = UnityEngine.Object.FindObjectsOfType<JalmeDex.Ui_MsgBox>().Single();
        Assert.Contains(box.GetComponentsInChildren<UnityEngine.UI.Text>(), t => t.text.StartsWith(CommonCode.Ex.local(msgKey)));
        Assert.True(TouchScreen.Tap(TouchScreen.PathOf(box.transform) + "/" + button));
    }

    [Fact]
    public void ASecondSessionThatReplacedTheLoginFileEndsTheFirstOnResume()
    {
        Frames.Fresh();
        GameAssets.Open();
        new GameObject("session1").AddComponent<JalmeDex.MulLoginCheck>();
        UnityStandIn.Player.RunFrames(1);
        UnityStandIn.Player.Pause(true);
        UnityStandIn.Player.Pause(false);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<JalmeDex.Ui_MsgBox>());

        new GameObject("session2").AddComponent<JalmeDex.MulLoginCheck>();
        UnityStandIn.Player.RunFrames(1);
        UnityStandIn.Player.Pause(true);
        UnityStandIn.Player.Pause(false);
        UnityStandIn.Player.RunFrames(1);
        TapMsgBox("tip_net_loginAgain", "BtnOk");
        Assert.True(Application.HasQuit);
    }

    [Fact]
    public void ASpedUpGameIsQuitAndAnAccountThatItReportedIsRefusedAtItsNextSignIn()
    {
        Frames.Fresh();
        GameAssets.Open();
        using var servers = new StartServers();
        Log(log =>
        {
            Launcher.Boot();
            // Signed in: the game asks for the account's roles.
            Assert.True(UnityStandIn.Player.RunUntil(() => log.Any(l => l.EndsWith("/game/gameUser/list")), 20000));
        });
        // The game reports the account, as its checks do on a cheat they find (CheckManager, Check, the shop).
        bool reported = false;
        JalmeDex.Ex_DataNetOp.banAccount("test", () => reported = true);
        Assert.True(UnityStandIn.Player.RunUntil(() => reported, 3000));

        // A speed hack holds the game at four times its speed: the game's own time check, a while into play, sees
        // less server time pass than game time.
        Assert.True(UnityStandIn.Player.RunUntil(() =>
        {
            Time.timeScale = 4;
            return UnityEngine.Object.FindObjectsOfType<JalmeDex.Ui_MsgBox>().Any();
        }, 12000));
        TapMsgBox("error_msg_cheater", "BtnOk");
        Assert.True(Application.HasQuit);

        UnityStandIn.Player.Reset();
        Launcher.Boot();
        Assert.True(UnityStandIn.Player.RunUntil(() => UnityEngine.Object.FindObjectsOfType<JalmeDex.Ui_MsgBox>().Any(), 20000));
        TapMsgBox("error_msgBox_msg_BAN", "BtnCancel");
        Assert.True(Application.HasQuit);
    }

    [Fact]
    public void AWideScreenIsCutOffOnlyWhereTheAndroidLevelIsBelow28()
    {
        Frames.Fresh();
        GameAssets.Open();
        int width = Screen.width, height = Screen.height;
        Screen.SetResolution(2400, 1080, true);
        try
        {
            Camera cam = null;
            var log = Log(_ =>
            {
                var camMgr = UnityStandIn.Player.CreateSceneObject("Main Camera", (typeof(Camera), null),
                    (typeof(JalmeDex.Game_CamMgr), "{\"_defCamState\":[{\"_tag\":\"normal\",\"_chaseDis\":20}]}"));
                cam = camMgr.GetComponent<Camera>();
                UnityStandIn.Player.RunFrames(2);
            });
            // Off the device the Android level is unknown, which the code takes as 31: the view stays whole.
            Assert.Contains("屏幕大小：w=2400,h=1080", log);
            Assert.Contains("获取android的APILevel失败了！", log);
            Assert.False(FENNERA_toOS.Instance.ifNeedCutOffScreen());
            Assert.Equal(new Rect(0, 0, 1, 1), cam.rect);
        }
        finally
        {
            Screen.SetResolution(width, height, true);
        }
    }
}
