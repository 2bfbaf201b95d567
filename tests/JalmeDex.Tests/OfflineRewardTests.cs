// The offline reward that a player back after time away takes, from the start by taps.
using System;
using JalmeDex;
using Xunit;

public class OfflineRewardTests
{
    [Fact]
    public void APlayerBackAfterTimeAwayTakesTheOfflineRewardIntoTheSave()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        // Level 1's monsters all killed: it is farmed on as the infinite level, which earns while the player is away.
        Game_SaveLoad.rwClearLevel = 0;
        bool saved = false;
        Game_SaveLoad.save(true, () => saved = true);
        Assert.True(Start.Until(() => saved));
        int gold = Game_SaveLoad.rwGold;
        servers.Game.Away = TimeSpan.FromHours(2);

        // The app sent to the background, there for 4 minutes, and brought back: the game starts again.
        var level = Game_Level.rwInst;
        Assert.True(TouchScreen.Run("pause"));
        typeof(Game_Level).GetField("_pauseTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
            .SetValue(null, DateTime.Now.AddMinutes(-4).Ticks);
        Assert.True(TouchScreen.Run("resume"));
        // The rewards are laid out a frame after the view shows: its button collects them from then on.
        Assert.True(Start.Until(() => TouchScreen.Show().Contains("Ui_OfflineRes(Clone)/Bl/gold")));
        Assert.NotSame(level, Game_Level.rwInst);
        Start.Tap("Ui_OfflineRes(Clone)/BtnGet");
        // The rewards fly to their counters, then the game's one-time notices are tapped away.
        Assert.True(Start.Until(() => !Start.Shown<Ui_OfflineRes>() || TouchScreen.Tap("Ui_MsgBox(Clone)/BtnOk") && false));
        Assert.Equal(0, Game_SaveLoad.rwRoleExpOffset); // the HUD's level bar shows the exp it has
        Assert.True(Game_SaveLoad.loadFromStr(Game_SaveLoad.getLocalSaveStr()));
        Assert.True(Game_SaveLoad.rwGold > gold, $"gold {gold} -> {Game_SaveLoad.rwGold}");
    }
}
