// The season view from the start by taps (the main menu's season tile): the season's time from the server, a
// closed season answered by the code's own message, an open one entered with its first guide saved.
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

    // Season 2 from the top bar's ghost tab, unlocked after level 1: its first-open guide adds two ghosts and is
    // tapped through (its messages, then its highlighted spots: the tab, the first free ghost, its info, its appoint
    // button), so that ghost leads a new group in the department tree, kept in the season's own save.
    [Fact]
    public void TheGhostTabsGuideMakesAGhostAGroupsLeaderKeptInTheSeasonsSave()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        Game_SaveLoad.rwReachLevel = 1;
        Start.Tap("Ui_Battle(Clone)/BtnBackpack");
        foreach (var step in new[] { "clickGhost", "ghost_1", "ghost_2", "ghost_3", "ghost_4", "ghost_5", "ghost_6" })
        {
            Assert.True(Start.Until(() => !Game_GlbFunc.isScreenLocked() && TouchScreen.Show().Contains("\"ui_guide_msg_" + step + "\"")), step);
            if (step != "ghost_6") TouchScreen.Tap(TouchScreen.Find("Ui_Guide(Clone)/Block/Light") != null ? "Ui_Guide(Clone)/Block/Light" : "Ui_Guide(Clone)");
        }
        Assert.Contains("Season2Canvas(Clone)/Tree/Scroll/Content/GroupRoot/Group(Clone)/Leader/Count \"1/5\"", TouchScreen.Show());
        var saved = Season2.Season2Dao.LoadData();
        Assert.Equal(5, (int)saved.nowPage.groups.Single().leader.property.lead);
        Assert.Single(saved.freeMembers);
    }
}
