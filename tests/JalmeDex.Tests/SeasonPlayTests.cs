// The season view from the start by taps (the main menu's season tile): the season's time from the server, a
// closed season answered by the code's own message, an open one entered with its first guide saved; season 3's
// bosses from the game-mode screen, one fought and its ticket saved.
using System.Linq;
using JalmeDex;
using Season3;
using UnityEngine;
using Xunit;

public class SeasonPlayTests
{
    const string View = "Ui_SeasonView(Clone)/";

    // The main menu's season tile, found by its name, tapped by a player past the first level's guide.
    static void OpenSeasonView()
    {
        Assert.True(Start.Until(Start.InBattle));
        Game_SaveLoad.setGuideComplete("_guide_firstPlay");
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnMenu") && Start.Shown<Ui_Menu>()));
        var tile = TouchScreen.Show().Split('\n').First(l => l.EndsWith("/Name \"Season\""));
        Start.Tap(tile.Substring(0, tile.LastIndexOf("/Name")));
        Assert.True(Start.Shown<Ui_SeasonView>());
    }

    [Fact]
    public void TheSeasonViewShowsTheServersSeasonAndAClosedSeasonIsComingSoon()
    {
        using var servers = Start.Game();
        OpenSeasonView();
        Assert.Contains(View + "Center/Title/Time \"" + servers.Game.SeasonBegin.ToShortDateString() + "\"", TouchScreen.Show());
        Start.Tap(View + "Bottom/BtnProperty");
        Assert.Contains(View + "Center/Unopen/Msg \"Coming soon\"", TouchScreen.Show());
        Start.Tap(View + "Bottom/BtnClose");
        Assert.True(Start.Until(() => !Start.Shown<Ui_SeasonView>()));
    }

    [Fact]
    public void AnOpenSeasonShowsItsTabsAndItsFirstGuideIsSaved()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        var season = Vals_Season.Inst;
        int unlockOn = Vals.Inst._exVals._unlockSeasonOnClear;
        season._isSeasonLock = false;
        Vals.Inst._exVals._unlockSeasonOnClear = 0;
        try
        {
            OpenSeasonView();
            Assert.True(Start.Until(() => TouchScreen.Find("Ui_Guide(Clone)") != null));
            Start.Tap("Ui_Guide(Clone)");
            Assert.True(Start.Until(() => Game_SaveLoad.isGuideComplete("_guide_seasonView", false)));
            Start.Tap(View + "Bottom/BtnProperty");
            var screen = TouchScreen.Show();
            Assert.Contains(View + "Center/Property", screen);
            Assert.DoesNotContain("Unopen", screen);
        }
        finally
        {
            season._isSeasonLock = true;
            Vals.Inst._exVals._unlockSeasonOnClear = unlockOn;
        }
    }

    [Fact]
    public void ASeason3BossIsFoughtFromTheGameModeScreenAndItsTicketIsSaved()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        Game_SaveLoad.rwReachLevel = (int)Vals.Inst._exVals._unlockS3OnClear - 1;
        Game_SaveLoad.addItem("s3_ticket"); // a season ticket, as the season's drops give it
        Start.Tap("Ui_Battle(Clone)/BtnGameMode");
        Assert.True(Start.Until(() => TouchScreen.Find("Ui_GameMode(Clone)/Content/ModeS3/NotSelect") != null));
        Start.Tap("Ui_GameMode(Clone)/Content/ModeS3/NotSelect");
        Start.Tap("Ui_GameMode(Clone)/Content/ModeS3/Select/BtnGo");
        const string box = "Season3Canvas(Clone)/BossTree/Root/Layer1/Box";
        // The tree's layers are laid out a frame after it shows: the boss's box answers from then on.
        Assert.True(Start.Until(() => TouchScreen.Tap(box) && TouchScreen.Find("BossInfoCanvas(Clone)/BossPanel") != null));
        Assert.Contains("BossInfoCanvas(Clone)/BossPanel/Needs/Ticket(Clone)/HasNum \"1/1\"", TouchScreen.Show());
        Start.Tap("BossInfoCanvas(Clone)/BossPanel/Needs/BtnChallenge");
        Assert.True(Start.Until(() => S3SpaceManager.IsBattleBoss && GameRolesManager.rTeam_1.Any(m => m != null && m.rIsAlive)));
        Assert.Equal(0, (int)Season3Data.Data.ticket);

        var player = Game_Level.rwInst.rPlayer;
        Assert.True(Start.Until(() =>
        {
            foreach (var m in GameRolesManager.rTeam_1.Where(m => m != null && m.rIsAlive).ToList())
                Game_Event.onHit(player, m, player.rBaseSkill, 100000f, Vector3.zero, null);
            if (TouchScreen.Find("Ui_Guide(Clone)") != null && !Game_GlbFunc.isScreenLocked()) TouchScreen.Tap("Ui_Guide(Clone)");
            return Season3Dao.GetBossTicketCount("s3_boss_ogre") == 1;
        }));
        // The boss's chest opened by taps; the ticket is kept in the season's save.
        Assert.True(Start.Until(() => (TouchScreen.Tap("Ui_BossTreasure(Clone)/BtnOk") || TouchScreen.Tap("Ui_BossTreasure(Clone)/BtnBox")) && false || Season3Dao.LoadData()?.GetBossTicketCount("s3_boss_ogre") == 1));
    }
}
