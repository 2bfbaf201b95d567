// The battle from the start: a new player's first main-line level, entered by the battle state past the guide.
using System.Linq;
using JalmeDex;
using UnityEngine;
using Xunit;

public class BattleTests
{
    [Fact]
    public void ANewPlayerEntersTheFirstMainLineLevelWithItsRoomsApartAndItsMonsters()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var level = Game_Level.rwInst;
        Assert.Equal("1", level.rData._id);
        Assert.NotNull(level.rPlayer);
        Assert.Equal(0, Game_SaveLoad.rwPlayLevel);

        // The rooms are placed side by side, joined by bridges, never over one another.
        var rooms = level.rLoadedMap.Select(m => m.rBoundCol).ToArray();
        Assert.Equal(3, rooms.Length);
        bool Overlap(BoxCollider a, BoxCollider b, int axis)
            => Mathf.Abs(a.transform.TransformPoint(a.center)[axis] - b.transform.TransformPoint(b.center)[axis]) < (a.size[axis] + b.size[axis]) / 2 - 0.01f;
        for (int i = 0; i < rooms.Length; i++)
            for (int j = i + 1; j < rooms.Length; j++)
                Assert.False(Overlap(rooms[i], rooms[j], 0) && Overlap(rooms[i], rooms[j], 2), $"rooms {i} and {j} overlap");

        // The second room's monsters come.
        Assert.True(Start.Until(() => GameRolesManager.rTeam_1_Count > 0));
        Assert.All(GameRolesManager.rTeam_1, m => Assert.Contains(m.name, level.rData._monPreload));
    }
}
