// The main menu's jobs from the start by taps (HUD menu button, settings, account, saves, gift codes), then the rules
// they rest on.
using BRIVERA;
using CommonCode;
using DataNet;
using JalmeDex;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests
{
    const string Menu = "Ui_Menu(Clone)/", Slot = "Ui_Menu(Clone)/Account/Slots/Slot(Clone)";

    // The HUD's menu button, tapped once the level takes it, by a player past the first level's guide (before it the
    // button does nothing and nothing is saved).
    static void OpenMenu()
    {
        Game_SaveLoad.setGuideComplete("_guide_firstPlay");
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnMenu") && Start.Shown<Ui_Menu>()));
    }

    static bool Shows(string path) => TouchScreen.Find(path) != null;

    // Until the server has answered what the screen lock waits for.
    static void Answered() => Assert.True(Start.Until(Game_GlbFunc.isScreenLocked) && Start.Until(() => !Game_GlbFunc.isScreenLocked()));

    // A reload of the game (a new slot or account) back into the battle state.
    static void Reloaded()
    {
        Assert.True(Start.Until(() => SceneManager.GetActiveScene().name == "loadingScene"));
        Assert.True(Start.Until(Start.InBattle));
    }

    [Fact]
    public void TheLanguageSwitchChangesTheShownTexts()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        OpenMenu();
        Assert.Contains("/Name \"Help\"", TouchScreen.Show());
        void Language(string name)
        {
            Start.Tap(Menu + "Settings/BtnLang");
            Start.Tap("Ui_LangChange(Clone)/Contents/Btn" + name);
        }
        Start.Tap(Menu + "BtnSettings");
        Language("ChineseSimplified");
        Assert.Contains("/Name \"帮助\"", TouchScreen.Show());
        Assert.DoesNotContain("/Name \"Help\"", TouchScreen.Show());
        Language("English");
        Assert.Contains("/Name \"Help\"", TouchScreen.Show());
    }

    [Fact]
    public void ABoundEmailAccountSignsInAfterAReloadAndAWrongPasswordIsRefused()
    {
        // An edition whose account view lists the e-mail channel (the shipped ones list none).
        var edition = VersionConfigs.Instance.curVersion;
        VersionConfigs.Instance.curVersion = versionType.app_google;
        try
        {
            using var servers = Start.Game();
            servers.Game.AddEmailAccount("player@example.com", "secret1");
            Assert.True(Start.Until(Start.InBattle));
            OpenMenu();
            Start.Tap(Menu + "BtnAccount");
            void SignIn(string password)
            {
                Start.Tap(Menu + "Account/BtnMail");
                Start.Tap("Ui_Account_Change(Clone)/BtnSwitch");
                Assert.True(TouchScreen.Type("Ui_Settings_Mail_Change(Clone)/InputMail", "player@example.com"));
                Assert.True(TouchScreen.Type("Ui_Settings_Mail_Change(Clone)/InputPsw", password));
                Start.Tap("Ui_Settings_Mail_Change(Clone)/BtnConfirm");
                Answered();
            }
            SignIn("wrong");
            Assert.False(Start.Shown<Ui_Settings_AccountSwitch>());
            Assert.Null(DataNetManager.globalAccount);

            SignIn("secret1");
            Start.Tap("Ui_Settings_AccountSwitch(Clone)/BtnSwitch");
            Reloaded();
            Assert.NotNull(DataNetManager.globalAccount);
            Assert.Equal("player@example.com", FENNERA_Login.GetAccountID(ChannelType.Email));

            // Its password changed from the same view: a wrong old one is refused before any request.
            OpenMenu();
            Start.Tap(Menu + "BtnAccount");
            Start.Tap(Menu + "Account/BtnMail");
            Assert.True(Start.Until(() => Shows("Ui_Account_Change(Clone)/BtnChangePSW")));
            Start.Tap("Ui_Account_Change(Clone)/BtnChangePSW");
            void Change(string old)
            {
                Assert.True(TouchScreen.Type(Menu + "Account/PswChange/InputOld", old));
                Assert.True(TouchScreen.Type(Menu + "Account/PswChange/InputNew", "secret2"));
                Start.Tap(Menu + "Account/PswChange/BtnConfirm");
            }
            Change("wrong");
            Assert.False(Game_GlbFunc.isScreenLocked());
            Change("secret1");
            Answered();
            Assert.Equal("secret2", Ex_DataNetOp._rwSystemAccount[1]);
            Assert.False(Shows(Menu + "Account/PswChange"));
        }
        finally { VersionConfigs.Instance.curVersion = edition; }
    }

    // The sound switches kept in the player's prefs, the policy link opened, and the menu's quit ending the run.
    [Fact]
    public void TheSettingsKeepTheSoundSwitchesOpenThePolicyAndTheMenuQuitsTheGame()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        OpenMenu();
        Start.Tap(Menu + "BtnSettings");
        Start.Tap(Menu + "Settings/Bgm/On");
        Assert.Equal(0, PlayerPrefs.GetInt("setting_bgm"));
        Assert.True(Shows(Menu + "Settings/Bgm/Off"));
        Start.Tap(Menu + "Settings/BtnPolicy");
        Assert.True(Start.Until(() => Application.lastOpenedURL == "http://www.studio.example/policy"));
        Start.Tap(Menu + "BtnQuit");
        Start.Tap("Ui_MsgBox(Clone)/BtnOk");
        Assert.True(Application.HasQuit);
    }

    [Fact]
    public void ACloudSaveLoadsBackIntoAnotherSlotAndASlotIsDeleted()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        string role = Game_SaveLoad.rwRoleId;
        OpenMenu();
        Start.Tap(Menu + "BtnAccount");
        Assert.True(Start.Until(() => Shows(Slot + "[1]/BtnCreate")));
        Start.Tap(Slot + "[1]/BtnCreate");
        Reloaded();
        int other = Game_SaveLoad.rwNetSaveSlot;
        Assert.NotEqual(0, other);
        Assert.NotEqual(role, Game_SaveLoad.rwRoleId);

        // Slot 0 only in the cloud, as on another device.
        Game_SaveLoad.clearSave(0);
        OpenMenu();
        Start.Tap(Menu + "BtnAccount");
        Assert.True(Start.Until(() => Shows(Slot + "[0]/BtnSel")));
        Start.Tap(Slot + "[0]/BtnSel");
        Reloaded();
        Assert.Equal(0, Game_SaveLoad.rwNetSaveSlot);
        Assert.Equal(role, Game_SaveLoad.rwRoleId);

        OpenMenu();
        Start.Tap(Menu + "BtnAccount");
        Assert.True(Start.Until(() => Shows(Slot + "[1]/BtnDel")));
        Start.Tap(Slot + "[1]/BtnDel");
        Assert.True(Start.Until(() => TouchScreen.Show().Contains("Ui_MsgBox(Clone)/BtnOk/Text \"yes\""))); // its countdown over
        Start.Tap("Ui_MsgBox(Clone)/BtnOk");
        Assert.True(Start.Until(() => !Shows(Slot + "[1]/BtnDel")));
    }

    // The announcement from the hot-update server lists a tab for each entry with a name, title and message; opened from the
    // menu, its first tab shows that tab's own title and message, whatever entry before it was left out.
    [Fact]
    public void TheAnnouncementsFirstTabShowsItsOwnTitleAndMessage()
    {
        using var servers = Start.Game();
        WithAnnouncement(@"{ ""_international"": [
            { ""_btnName"": """", ""_title"": ""Old"", ""_msg"": ""Last week's news."" },
            { ""_btnName"": ""News"", ""_title"": ""Welcome"", ""_msg"": ""A new season."" } ], ""_internationalIsOpen"": true }", () =>
        {
            Start.Tap(Menu + "BtnAnnouncement");
            var screen = TouchScreen.Show();
            Assert.Contains("Ui_Announcement(Clone)/Tabs/Sel/Text \"News\"", screen);
            Assert.Contains("Ui_Announcement(Clone)/Content/Title \"Welcome\"", screen);
            Assert.Contains("Ui_Announcement(Clone)/Content/Msg \"A new season.\"", screen);
        });
    }

    // The menu opened in battle with this announcement.txt among the hot-update files (a file server's); the run's
    // cached copy of those files is deleted after.
    static void WithAnnouncement(string json, System.Action play)
    {
        var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "announcement-" + System.Guid.NewGuid().ToString("N"));
        var version = System.IO.Path.Combine(folder, HUpdate.HUpdateSetting.instance.version);
        System.IO.Directory.CreateDirectory(version);
        System.IO.File.WriteAllText(System.IO.Path.Combine(version, "announcement.txt"), json);
        using var files = new StandInServers.FileServer(folder);
        files.Start();
        var urls = DataNetConfig.Instance.rServerZoneInfo.hotUpdateUrls;
        string url = urls[0];
        urls[0] = files.BaseUrl;
        try
        {
            Assert.True(Start.Until(Start.InBattle));
            OpenMenu();
            play();
        }
        finally
        {
            urls[0] = url;
            System.IO.Directory.Delete(folder, true);
            var cache = System.IO.Path.Combine(Application.persistentDataPath, "HUpdate");
            if (System.IO.Directory.Exists(cache)) System.IO.Directory.Delete(cache, true); // later starts would read the file from the cache
        }
    }

    // An announcement whose open section lists no entries still opens from the menu, with no page shown, and its close
    // button closes it and takes the menu's mask away.
    [Fact]
    public void AnAnnouncementWithNoEntriesOpensFromTheMenuAndCloses()
    {
        using var servers = Start.Game();
        WithAnnouncement(@"{ ""_international"": [], ""_internationalIsOpen"": true }", () =>
        {
            Assert.DoesNotContain(LogType.Exception, GameCoreTests.Logged(() => Start.Tap(Menu + "BtnAnnouncement")));
            Assert.True(Start.Shown<Ui_Announcement>() && Shows(Menu + "Mask"));
            Start.Tap("Ui_Announcement(Clone)/BtnClose");
            Assert.True(Start.Until(() => !Start.Shown<Ui_Announcement>()));
            Assert.False(Shows(Menu + "Mask"));
        });
    }

    [Fact]
    public void AGiftCodeRewardsOnceAndIsRefusedTheSecondTime()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(() => Start.InBattle() && Game_Level.rwInst != null && !Game_Level.isInLoading()));
        int gold = Game_SaveLoad.rwGold;
        void Redeem(string code)
        {
            OpenMenu();
            Start.Tap(Menu + "BtnCode");
            Assert.True(TouchScreen.Type(Menu + "CodeGift/Frame/Input", code));
            // The button takes one tap in 0.2 s: tapped until the code is sent.
            Assert.True(Start.Until(() => TouchScreen.Tap(Menu + "CodeGift/BtnSend") && Game_GlbFunc.isScreenLocked()));
            Answered();
        }
        Redeem("welcome100");
        Assert.Contains("Ui_GiftBox(Clone)/Frame/Res/Slot(Clone)/Name \"100\"", TouchScreen.Show());
        Assert.Equal(gold + 100, Game_SaveLoad.rwGold);
        Start.Tap("Ui_GiftBox(Clone)/Frame/BtnOk");
        Assert.NotNull(GameObject.Find("fx_lightGiftItem(Clone)")); // the gift's light over the player
        Assert.True(Start.Until(() => !Start.Shown<Ui_Menu>()));

        Redeem("WELCOME100");
        Assert.False(Start.Shown<Ui_GiftBox>());
        Assert.Equal(gold + 100, Game_SaveLoad.rwGold);
        Assert.True(SaveLoad._allowAutoSave); // the refused code leaves auto-save on, as the reward did
    }
}

// The rules under them: a gift code's reward text and the language packs.
public class MenuRuleTests
{
    // Entries split by ',' and their fields by '+'; a purchase entry is granted but not listed.
    [Fact]
    public void AGiftRewardIsListedEntryByEntryWithoutItsPurchases()
    {
        var gifts = Game_GlbFunc.unpackGift("gold+100, gem+5,IAP_pack1+1", ',', true);
        Assert.Equal(new[] { new[] { "gold", "100" }, new[] { "gem", "5" } }, gifts);
    }

    // A language without a pack falls back to English, and that is what is kept.
    [Fact]
    public void ALanguageWithoutAPackFallsBackToEnglish()
    {
        Frames.Fresh();
        GameAssets.Open();
        LangPack.rwLang = "ChineseSimplified";
        Assert.Equal("帮助", LangPack.getLocalStr("ui_functionName_help"));
        LangPack.rwLang = "Thai";
        Assert.Equal("English", LangPack.rwCurLang);
        Assert.Equal("English", PlayerPrefs.GetString("langRegion"));
        Assert.Equal("Help", LangPack.getLocalStr("ui_functionName_help"));
    }
}
