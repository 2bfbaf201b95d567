// The player's path from the start, as the host runs it with the player's taps: loading, signing in and the game
// scene `main` in its first state.
using System.Linq;
using JalmeDex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

public static class Start
{
    // The start as the host runs it, with the servers' stand-ins on free ports.
    public static StartServers Game(bool mustSignIn = false)
    {
        Frames.Fresh();
        GameAssets.Open();
        var servers = new StartServers();
        if (mustSignIn) servers.Game.SignInEditions.Add(Vals.Inst._versionType._curVersion.ToString());
        // A new process: no account signed in yet, and the gate's sign-in switch at its start value.
        DataNet.DataNetManager.globalAccount = null;
        typeof(Ex_DataNetOp).GetField("_forceLogin", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);
        Launcher.Boot();
        return servers;
    }

    public static bool Until(System.Func<bool> condition) => Player.RunUntil(condition, 100000);

    public static bool Shown<T>() where T : Object => Object.FindObjectOfType<T>() != null;

    // In the battle state of `main`, its HUD made.
    public static bool InBattle() => SceneManager.GetActiveScene().name == "main" && GameState.rCurState is GameState_Battle && Shown<Ui_Battle>();

    public static void Tap(string path) => Assert.True(TouchScreen.Tap(path), path);

    static bool Shows(string path) => TouchScreen.Find(path) != null;

    // A new player's first-play guide as the player takes it: its messages tapped away (each once the guide's screen
    // lock is off, as its mask lets a finger through), the tap controls chosen, then
    // the HUD's skip button, into the first main-line level and past its first guides.
    public static void PastGuide()
    {
        Assert.True(Until(() => InBattle() && Game_Level.rwInst is Game_Level_Guide));
        Assert.True(Until(() => Shows("OperationSelectPanel(Clone)/Click") || Shows("Ui_Guide(Clone)") && !Game_GlbFunc.isScreenLocked() && TouchScreen.Tap("Ui_Guide(Clone)") && false));
        Tap("OperationSelectPanel(Clone)/Click");
        Assert.True(Until(() => Shows("OperationSelectPanel(Clone)/BtnOk")));
        Tap("OperationSelectPanel(Clone)/BtnOk");
        Assert.True(Until(() => Shows("Ui_Battle(Clone)/BtnAuxiliary")));
        Tap("Ui_Battle(Clone)/BtnAuxiliary");
        Assert.True(Until(() => Game_Level.rwInst is not Game_Level_Guide && Game_Level.rIsInLevel && !Game_Level.isInLoading()));
        // The level's first guides, which hold its time still: a nickname typed in, its greeting, the level bar.
        Assert.True(Until(() => Shows("Ui_Guide(Clone)/Msg/Input/Field") || Shows("Ui_Guide(Clone)") && !Game_GlbFunc.isScreenLocked() && TouchScreen.Tap("Ui_Guide(Clone)") && false));
        Assert.True(TouchScreen.Type("Ui_Guide(Clone)/Msg/Input/Field", "Hero"));
        Tap("Ui_Guide(Clone)/Msg/Input/BtnConfirm");
        Assert.True(Until(() => Shows("Ui_Guide(Clone)/Block/Light") || Shows("Ui_Guide(Clone)") && !Game_GlbFunc.isScreenLocked() && TouchScreen.Tap("Ui_Guide(Clone)") && false));
        Assert.True(Until(() => !Shows("Ui_Guide(Clone)") || !Game_GlbFunc.isScreenLocked() && TouchScreen.Tap("Ui_Guide(Clone)/Block/Light") && false));
    }
}

public class FlowTests
{
    [Fact]
    public void ANewPlayerGoesOnAsAGuestIntoTheBattleStateWithItsHud()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        Assert.False(Start.Shown<Ui_Account_Change>());
        Assert.Contains("Ui_Battle(Clone)/BtnMenu [button]", TouchScreen.Show());
        Assert.Contains(servers.Game.Logs, l => l.Values.Contains("进入游戏"));
    }

    // The game server's status is read before the version check passes its success on: a caller reading the switches
    // there sees what the server sent (this edition not made to sign in), not their start values.
    [Fact]
    public void TheVersionChecksSuccessSeesTheSwitchesTheServerSent()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        typeof(Ex_DataNetOp).GetField("_forceLogin", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true); // its start value
        bool? forceLogin = null;
        Ex_DataNetOp.checkDataVersion(() => forceLogin = Ex_DataNetOp.rForceLogin, () => { });
        Assert.True(Start.Until(() => forceLogin.HasValue));
        Assert.False(forceLogin);
    }

    // A returning player: a game server started again on the file the first one kept signs the device's guest account in again
    // and answers its save, which the load takes: the role comes back past its first-play guide.
    [Fact]
    public void AGameServerStartedAgainOnItsFileGivesAReturningPlayerItsAccountAndSave()
    {
        var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".json");
        string account, role;
        using (var servers = Start.Game())
        {
            servers.Game.StateFile = file;
            Start.PastGuide();
            (account, role) = (Game_SaveLoad.rLocalAccountId, Game_SaveLoad.rwRoleId);
        }
        using (var servers = Start.Game())
        {
            servers.Game.StateFile = file;
            Game_SaveLoad.rLocalAccountId = account; // the device's prefs, which a new test's start clears
            Assert.True(Start.Until(() => Start.InBattle() && Game_Level.rwInst != null));
            Assert.IsNotType<Game_Level_Guide>(Game_Level.rwInst);
            Assert.Equal(role, Game_SaveLoad.rwRoleId);
        }
        System.IO.File.Delete(file);
    }

    // The device's own save at the next start: taken when it is newer than the cloud's (the role named after the last upload),
    // and the cloud's taken when that is newer (an upload of a day later, as from another device).
    [Fact]
    public void TheDevicesSaveIsTakenWhenItIsNewerThanTheCloudsAndTheCloudsWhenItIsOlder()
    {
        var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".json");
        string[] device = { "rLocalAccountId", "saveData0", "saveTime0" }, kept;
        using (var servers = Start.Game())
        {
            servers.Game.StateFile = file;
            Start.PastGuide();
            kept = device.Select(k => PlayerPrefs.GetString(k)).ToArray();
        }
        StartServers StartAgain()
        {
            var servers = Start.Game();
            servers.Game.StateFile = file;
            for (int i = 0; i < device.Length; i++) PlayerPrefs.SetString(device[i], kept[i]); // the device's prefs, which a new test's start clears
            Assert.True(Start.Until(() => Start.InBattle() && Game_Level.rwInst != null));
            return servers;
        }
        using (var servers = StartAgain())
        {
            Assert.Equal("Hero", Game_SaveLoad.rwRoleName);
            servers.Game.Away = System.TimeSpan.FromDays(1);
            Game_SaveLoad.rwTaskReward = 321;
            bool saved = false;
            Game_SaveLoad.save(true, () => saved = true);
            Assert.True(Start.Until(() => saved));
        }
        using (StartAgain())
            Assert.Equal(321, Game_SaveLoad.rwTaskReward);
        System.IO.File.Delete(file);
    }

    [Fact]
    public void AnEditionThatMustSignInSignsInWithAnEmailAccountAndAWrongPasswordIsRefused()
    {
        using var servers = Start.Game(mustSignIn: true);
        servers.Game.AddEmailAccount("player@example.com", "secret1");
        Assert.True(Start.Until(() => Start.Shown<Ui_Account_Change>()));

        void SignIn(string password)
        {
            Start.Tap("Ui_Account_Change(Clone)/BtnEmail");
            Assert.True(Start.Until(() => Start.Shown<Ui_Settings_Mail_Change>()));
            Assert.True(TouchScreen.Type("Ui_Settings_Mail_Change(Clone)/InputMail", "player@example.com"));
            Assert.True(TouchScreen.Type("Ui_Settings_Mail_Change(Clone)/InputPsw", password));
            Start.Tap("Ui_Settings_Mail_Change(Clone)/BtnConfirm");
        }

        SignIn("wrong");
        Assert.True(Start.Until(() => !Start.Shown<Ui_Settings_Mail_Change>() && Start.Shown<Ui_Account_Change>()));
        Assert.Null(DataNet.DataNetManager.globalAccount);

        SignIn("secret1");
        Assert.True(Start.Until(() => Start.Shown<Ui_Settings_AccountSwitch>()));
        Start.Tap("Ui_Settings_AccountSwitch(Clone)/BtnSwitch");
        Assert.True(Start.Until(Start.InBattle));
        Assert.NotNull(DataNet.DataNetManager.globalAccount);
    }

    // The channel's storage of a Steam player, as the Steam plug-in keeps it: it counts the zone's saves and fails the
    // first (as offline).
    sealed class SteamStorage : FENNERA.Executor.ChannelStorageExecutor.Handle
    {
        public readonly System.Collections.Generic.List<float> Saves = new System.Collections.Generic.List<float>();
        public string ModuleName => "steam-storage";
        public int Priority => 1;
        public FENNERA.SGPromise<string> GetStorage(string key) => FENNERA.SGPromise<string>.Reject(new FENNERA.SGError("offline"));
        public FENNERA.SGPromise<bool> SetStorage(string key, string value)
        {
            Saves.Add(Time.realtimeSinceStartup);
            return Saves.Count > 1 ? FENNERA.SGPromise<bool>.Resolve(true) : FENNERA.SGPromise<bool>.Reject(new FENNERA.SGError("offline"));
        }
        public FENNERA.SGPromise<bool> RemoveStorage(string key) => FENNERA.SGPromise<bool>.Resolve(true);
        public FENNERA.SGPromise<bool> ClearStorage() => FENNERA.SGPromise<bool>.Resolve(true);
    }

    // A new Steam player's start picks a server zone and saves it to the channel's storage; a save that fails is
    // tried again ten seconds later, not over and over at once.
    [Fact]
    public void ANewSteamPlayersServerZoneSaveThatFailsIsTriedAgainTenSecondsLater()
    {
        var (edition, settings) = (VersionConfigs.Instance.curVersion, FENNERA.FENNERA_Settings.Instance);
        var (overseas, appId, secret) = (settings.IsOverseas, settings.AppId, settings.AppSecret);
        VersionConfigs.Instance.curVersion = versionType.Steam;
        var storage = new SteamStorage();
        try
        {
            using var servers = Start.Game();
            FENNERA.Executor.ChannelStorageExecutor.RegisterHandle(storage);
            Assert.True(Player.RunUntil(() => storage.Saves.Count > 0, 100000));
            Player.RunFrames(60);
            Assert.Single(storage.Saves);
            Assert.True(Player.RunUntil(() => storage.Saves.Count > 1, 100000));
            Assert.True(storage.Saves[1] - storage.Saves[0] >= 10f);
        }
        finally
        {
            FENNERA.Executor.ChannelStorageExecutor.RemoveHandle(storage);
            Game_SaveLoad.onChangeSeverZone = null; // the Steam start's listener, which outlives its run
            VersionConfigs.Instance.curVersion = edition;
            (settings.IsOverseas, settings.AppId, settings.AppSecret) = (overseas, appId, secret);
        }
    }
}
