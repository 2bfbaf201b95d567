// The battle from the start: a new player's first main-line level, entered by the battle state past the guide, and
// played to its clear by the player's own AI with auto path turned on in the menu's controls.
using System.Linq;
using JalmeDex;
using Shimmer;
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

    // The HUD's hit points, as the player's status sends them: full at the start, lowered once a monster's hit lands.
    [Fact]
    public void ThePlayerStruckInTheFirstLevelShowsItsLoweredHitPointsOnTheHud()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var player = Game_Level.rwInst.rPlayer;
        float Hp(eRolePropType t) => player.getFData().getProp(t);
        string Shown() => TouchScreen.Show().Split('\n').FirstOrDefault(l => l.StartsWith("Ui_Battle(Clone)/PlayerState/txt_prop/hp/txt_hp "));
        string Computed() => $"Ui_Battle(Clone)/PlayerState/txt_prop/hp/txt_hp \"{Helper.ConvertNumberToSuffix(Hp(eRolePropType.rtHp))}/{Helper.ConvertNumberToSuffix(Hp(eRolePropType.hp))}\"";
        float full = Hp(eRolePropType.hp);
        Assert.True(Start.Until(() => Shown() == Computed()), Shown());

        AutoPathOn();
        Assert.True(PlayUntil(() => Hp(eRolePropType.rtHp) < full - 1));
        Assert.True(Start.Until(() => Shown() == Computed() && Hp(eRolePropType.rtHp) < full - 1), Shown());
    }

    // The player's idle wander (from the third play level on), asked from its start spot in the middle of the first
    // room with every room loaded: each ground spot of the first room lies within the 9 units the wander asks for, and
    // past its two bridges' turns the wander gives up with no spot, rather than rolling for ever (on a thread of its
    // own, so that a hang fails the test).
    [Fact]
    public void ThePlayersWanderFromTheMiddleOfTheFirstRoomGivesUpWhenNoGroundIsFarEnough()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var level = Game_Level.rwInst;
        Game_SaveLoad.rwPlayLevel = 3;
        level.rLoadedMap[2].delayLoadOrGen();
        var wander = new System.Threading.Thread(() => { for (int i = 0; i < 5; i++) level.findStayMovePos(); }) { IsBackground = true };
        wander.Start();
        Assert.True(wander.Join(10000), "the wander never returned");
        Assert.Equal(Vector3.zero, level._stayMovePos);
    }

    // A hit of a skill of radius 4 (the first level's attack has none: set here) whose caster has the radius-to-damage
    // bonus (as a rune's passive gives it): the bonus counts for that hit alone, so hit after hit the skill's damage
    // stays where it was.
    [Fact]
    public void TheRadiusToDamageBonusCountsForEachHitAloneAndLeavesTheSkillsDamageAsItWas()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        var player = Game_Level.rwInst.rPlayer;
        Game_Role monster = null;
        Assert.True(Start.Until(() => (monster = GameRolesManager.rTeam_1.FirstOrDefault(m => m != null && m.rIsAlive)) != null));
        System.Func<float> bonus = () => 0.05f;
        player.addGlbRoleConditionData(bonus, "skillRadiusToDmgX");
        try
        {
            var skill = player.rBaseSkill;
            skill.rRunData.setProp(eRoleSkillPropType.radius, 4);
            float damage = skill.rRunData.getProp(eRoleSkillPropType.damage_x, false);
            for (int i = 0; i < 3; i++)
            {
                Ex.setProp(monster.getFData(), eRolePropType.rtHp, Ex.getProp(monster.getFData(), eRolePropType.hp, monster)); // kept up for the next hit
                Game_RoleSkill.onHit(player, monster, skill);
            }
            Assert.Equal(damage, skill.rRunData.getProp(eRoleSkillPropType.damage_x, false));
        }
        finally { player.removeGlbRoleConditionData(bonus, "skillRadiusToDmgX"); }
    }

    // The menu's controls page: auto path on, so the player's AI walks on from room to room.
    public static void AutoPathOn()
    {
        const string Menu = "Ui_Menu(Clone)/";
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnMenu") && Start.Shown<Ui_Menu>()));
        Start.Tap(Menu + "BtnSettings");
        Start.Tap(Menu + "Settings/BtnOperation");
        Assert.True(Start.Until(() => TouchScreen.Tap(Menu + "Settings/Operation/AutoPath/Off") && Game_SaveLoad.autoFindPath));
        Start.Tap(Menu + "BtnClose");
    }

    // The condition, the player kept at full hit points meanwhile, as by potions: a player weaker than the endless floors' monsters.
    public static bool KeptUp(bool done)
    {
        var player = Game_Level.rwInst == null ? null : Game_Level.rwInst.rPlayer;
        if (player != null && player.rIsAlive) Ex.setProp(player.getFData(), eRolePropType.rtHp, Ex.getProp(player.getFData(), eRolePropType.hp, player));
        return done;
    }

    // The player plays on until the condition: the boss's guide messages tapped away, the boss chest opened and its
    // screens closed, the day's pop-ups closed.
    public static bool PlayUntil(System.Func<bool> condition)
    {
        int frame = 0;
        return Start.Until(() =>
        {
            if (++frame % 30 != 0) return condition();
            if (Start.Shown<Ui_Guide>() && !Game_GlbFunc.isScreenLocked() && !TouchScreen.Tap("Ui_Guide(Clone)/Block/Light")) TouchScreen.Tap("Ui_Guide(Clone)");
            // Felled, the player revives for the gems a test gave, as a player would.
            if (Game_SaveLoad.rwGem >= Vals.Inst._exVals._reviveConsumeGem && TouchScreen.Find("Ui_Revive(Clone)/View/BtnRevive") != null) TouchScreen.Tap("Ui_Revive(Clone)/View/BtnRevive");
            foreach (var button in new[] { "Ui_BossTreasure(Clone)/BtnBox", "Ui_BossTreasure(Clone)/BtnOk", "Ui_BossTreasure(Clone)/AllClear/BtnOk", "GActivityCapsuleToysAD(Clone)/BtnClose",
                "GActivityCookingWorkshopAD(Clone)/BtnClose", "GActivityWheelDiscContestAD(Clone)/BtnClose" })
                if (TouchScreen.Find(button) != null) TouchScreen.Tap(button);
            return condition();
        });
    }

    // The first level played to its clear goes on to the next; its drops are saved, a gold bonus running (as a level's
    // feature adds it) added to the dropped gold only, never to the gold already held.
    [Fact]
    public void TheFirstLevelClearedByThePlayerSavesItsDropsAndGoesOnToTheNextLevel()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        AutoPathOn();
        Game_SaveLoad.rwGold = 1000;
        Game_GlbRtData._addDropGold.addGlbRtData(1); // drops doubled
        try
        {
            Assert.True(PlayUntil(() => Game_Level.rwInst != null && Game_Level.rwInst.rData._id == "2" && !Game_Level.isInLoading()));
        }
        finally
        {
            Game_GlbRtData._addDropGold.addGlbRtData(-1);
        }
        Assert.True(Season2.ASingleton<Season4.S4BattleManager>.InstanceIsNull()); // the boss's drop made no season 4 battle manager

        // The save holds the next level, the gold picked up (the boss's 50 to 80 doubled, the monsters' few) and the boss chest's gear.
        Assert.True(Game_SaveLoad.loadFromStr(Game_SaveLoad.getLocalSaveStr()));
        Assert.Equal(1, Game_SaveLoad.rwPlayLevel);
        Assert.InRange(Game_SaveLoad.rwGold, 1100, 1999); // the gold held doubled too would be 2100 at least
        Assert.NotEmpty(Game_SaveLoad.getGroupItems(ItemGroup.Equip).Concat(Game_SaveLoad.getGroupItems(ItemGroup.Rune)));
    }

    // A main-line level not yet cleared holds a chest in its second room where its floor's chest rate says so (the
    // shipped Config_SBox/SBoxConfig holds none: the rate set here): the player walking in meets it (its first guide kept
    // in the save), its OK starts its fight, its monsters beaten it goes to the HUD's chest bar, and at the level's clear
    // it is opened: its reward shown and kept in the save.
    [Fact]
    public void AChestInTheFirstLevelIsMetFoughtForAndOpenedAtTheClearWithItsRewardSaved()
    {
        using var servers = Start.Game();
        _ = SBox.SBoxMapGenLisenter.instance; // a new process's listener (the last test's went with its engine)
        var floor = SingletonConfig<SBox.SBoxConfig>.instance.data.GetFloor(1);
        floor.boxRate = 1;
        try
        {
            Start.PastGuide();
            AutoPathOn();
            Assert.True(PlayUntil(() => TouchScreen.Find("SBoxOpenSureCanvas(Clone)/BtnOk") != null && SBox.SBoxData.Data.guides.Contains("meet")));
            Start.Tap("SBoxOpenSureCanvas(Clone)/BtnOk");
            Assert.IsType<SBox.SBoxTower>(Game_Level.SpecialEventProxy);
            Assert.True(PlayUntil(() => SBox.SBoxData.Data.GetBoxTotalCount() == 1 && Game_Level.SpecialEventProxy == null));

            Assert.True(PlayUntil(() => TouchScreen.Find("SBoxRewardCanvas(Clone)/BtnOk") != null), TouchScreen.Show());
            int gold = Game_SaveLoad.rwGold;
            Start.Tap("SBoxRewardCanvas(Clone)/BtnOk");
            Assert.True(Start.Until(() => TouchScreen.Find("SBoxRewardCanvas(Clone)/List/BtnOk") != null));
            Assert.Contains("SBoxRewardCanvas(Clone)/List/Content/Item(Clone)/Other/Count \"30\"", TouchScreen.Show());
            Start.Tap("SBoxRewardCanvas(Clone)/List/BtnOk");
            Assert.True(Game_SaveLoad.loadFromStr(Game_SaveLoad.getLocalSaveStr()));
            Assert.True(Game_SaveLoad.rwGold >= gold + 30, $"gold {gold} -> {Game_SaveLoad.rwGold}");
            Assert.Equal(0, SBox.SBoxData.Data.GetBoxTotalCount());
            Assert.Contains("meet", SBox.SBoxData.Data.guides);
        }
        finally { floor.boxRate = 0; }
    }
}
