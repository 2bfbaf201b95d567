// Death in a level, as the host plays it: the player felled by a monster's hits is offered a revive (Ui_Revive), once
// a level; felled again, the death screen (Ui_OnPlayerKilled) replays from the base level.
using System.Linq;
using JalmeDex;
using UnityEngine;
using Xunit;

public class DeathTests
{
    static Game_Role Player => Game_Level.rwInst == null ? null : Game_Level.rwInst.rPlayer;

    static Game_Role Monster => GameRolesManager.rTeam_1.FirstOrDefault(m => m != null && m.rIsAlive && m.rBaseSkill != null);

    static bool InLevel() => Start.InBattle() && !Game_Level.isInLoading() && Player != null && Player.rIsAlive && Monster != null;

    // A monster's hits on the player, through the game's own hit resolution, until the player falls.
    static void KilledByAMonster()
    {
        var monster = Monster;
        Assert.True(Start.Until(() =>
        {
            if (Player.rIsAlive) Game_Event.onHit(monster, Player, monster.rBaseSkill, 100f, Vector3.zero, null);
            return !Player.rIsAlive;
        }));
    }

    static bool ReviveOffered() => TouchScreen.Find("Ui_Revive(Clone)/View") != null;

    [Fact]
    public void APlayerKilledIsRevivedOnceThenFelledAgainReplaysFromTheBaseLevel()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        Assert.True(Start.Until(InLevel));
        Game_SaveLoad.rwFreeRevive = 1;

        KilledByAMonster();
        Assert.True(Start.Until(ReviveOffered));
        Start.Tap("Ui_Revive(Clone)/View/BtnRevive");
        Assert.True(Start.Until(() => Player.rIsAlive && !Start.Shown<Ui_Revive>()));
        Assert.False(Player.rwWaitRevive);
        Assert.Equal(0, Game_SaveLoad.rwFreeRevive);

        KilledByAMonster();
        Assert.True(Start.Until(() => TouchScreen.Find("Ui_OnPlayerKilled(Clone)/BtnReplay") != null));
        Assert.False(Start.Shown<Ui_Revive>());
        Start.Tap("Ui_OnPlayerKilled(Clone)/BtnReplay");
        Assert.True(Start.Until(() => !Start.Shown<Ui_OnPlayerKilled>() && InLevel()));
        Assert.Equal(0, Game_SaveLoad.rwPlayLevel);
    }

    [Fact]
    public void WithoutAFreeReviveOrGemsThePlayerStaysDown()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        Assert.True(Start.Until(InLevel));
        int cost = Vals.Inst._exVals._reviveConsumeGem;
        Game_SaveLoad.rwFreeRevive = 0;
        Game_SaveLoad.rwGem = cost - 1;

        KilledByAMonster();
        Assert.True(Start.Until(ReviveOffered));
        Start.Tap("Ui_Revive(Clone)/View/BtnRevive");
        Assert.True(Start.Until(() => Start.Shown<Ui_MsgBox>()));
        Assert.False(Player.rIsAlive);
        Assert.True(Player.rwWaitRevive);
        Assert.Equal(cost - 1, Game_SaveLoad.rwGem);
    }
}
