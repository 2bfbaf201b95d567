// The season modes from the start as the player takes them: the season competition (SCompet), entered from the season
// view's race tab, its rogue-like floor played in battle and its progress saved.
using System.Linq;
using JalmeDex;
using SCompet;
using UnityEngine;
using Xunit;

public class SeasonModeTests
{
    static Game_Role Player => Game_Level.rwInst == null ? null : Game_Level.rwInst.rPlayer;

    // A player past the level that unlocks the competition, who has had its guides, opens the season view from the menu.
    static void OpenSeasonViewUnlocked()
    {
        Start.PastGuide();
        Game_SaveLoad.rwReachLevel = (int)Vals.Inst._exVals._unlockSeasonRaceOnClear - 1;
        foreach (var guide in new[] { SCGuideEnter.GUIDE_KEY, "mainUI", "floorAffix", "bag" }) SCData.Data.setGuideComplete(guide);
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnMenu") && Start.Shown<Ui_Menu>()));
        var tile = TouchScreen.Show().Split('\n').First(l => l.EndsWith("/Name \"Season\""));
        Start.Tap(tile.Substring(0, tile.LastIndexOf("/Name")));
        Assert.True(Start.Shown<Ui_SeasonView>());
    }

    [Fact]
    public void TheCompetitionIsEnteredFromTheRaceTabAndAFloorClearedIsSaved()
    {
        using var servers = Start.Game();
        OpenSeasonViewUnlocked();
        Start.Tap("Ui_SeasonView(Clone)/Bottom/BtnRace");
        Assert.True(Start.Until(() => TouchScreen.Find("SCEEnterCanvas(Clone)/Normal/BtnBattle") != null));
        Start.Tap("SCEEnterCanvas(Clone)/Normal/BtnBattle");
        Assert.True(Start.Until(() => Game_Level.rwInst is Game_Level_SC_Endless && !Game_Level.isInLoading() && GameRolesManager.rTeam_1_Count > 0));
        Assert.Equal(1, SCEndlessBHandler.nowFloor);

        // The floor's monsters felled by the player's hits: the floor is saved and the next one entered.
        Assert.True(Start.Until(() =>
        {
            foreach (var m in GameRolesManager.rTeam_1.Where(m => m != null && m.rIsAlive).ToList())
                Game_Event.onHit(Player, m, Player.rBaseSkill, 100000f, Vector3.zero, null);
            return SCEndlessBHandler.nowFloor == 2;
        }));
        Game_SaveLoad.loadLocal();
        Assert.Equal(1, (int)SCData.Data.endlessData.normal.floor);
        Assert.Equal(1, (int)SCData.Data.endlessData.normal.maxFloorRecord);
    }
}
