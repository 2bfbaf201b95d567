// Dungeons and game modes, as the host plays them: the HUD's game-mode screen (Ui_GameMode), its dungeon card's go, the
// dungeon screen (Ui_Dungeon) with the player's shards of mode, room and feature, its level entered in the shard's mode and
// played to its clear; then the rules a dungeon's clear rests on.
using System.Linq;
using JalmeDex;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class DungeonTests
{
    static readonly string[] Shards = { "T1_mode_normal", "T1_room_a", "T1_feature_gold" };

    static bool Shows(string path) => TouchScreen.Find(path) != null;

    // A new player past the guide, with auto path on and the shards given, goes from the HUD's game-mode screen to the
    // dungeon screen and taps its go.
    static void GoWith(string[] shards)
    {
        Start.PastGuide();
        BattleTests.AutoPathOn();
        foreach (var id in shards) Game_SaveLoad.addDungeonShard(id);

        Assert.True(Start.Until(() => TouchScreen.Tap("GActivityCapsuleToysAD(Clone)/BtnClose") || Shows("Ui_Battle(Clone)/BtnGameMode")));
        Start.Tap("Ui_Battle(Clone)/BtnGameMode");
        Assert.True(Start.Until(() => Shows("Ui_GameMode(Clone)/Content/ModeDungeon/NotSelect")));
        Start.Tap("Ui_GameMode(Clone)/Content/ModeDungeon/NotSelect");
        Start.Tap("Ui_GameMode(Clone)/Content/ModeDungeon/Select/BtnGo");
        // The dungeon screen's first-visit guide: its messages tapped away, its marked places tapped.
        int idle = 0;
        Assert.True(Start.Until(() => Ui_Guide.isInGuide()
            ? (TouchScreen.Tap("Ui_Guide(Clone)/Block/Light") || TouchScreen.Tap("Ui_Guide(Clone)")) && (idle = 0) > 0
            : ++idle > 60 && Shows("Ui_Dungeon(Clone)/BtnGo")));
        Start.Tap("Ui_Dungeon(Clone)/BtnGo");
    }

    // The HUD's gift panel's daily shards: a new player's first are the fixed mode, room and feature shards.
    [Fact]
    public void TheHudsDailyShardGiftGivesANewPlayerItsFirstShards()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        Assert.True(Start.Until(() => Shows("Ui_Battle(Clone)/MsgRect/BtnGiftInfo") || TouchScreen.Tap("GActivityCapsuleToysAD(Clone)/BtnClose") && false));
        Start.Tap("Ui_Battle(Clone)/MsgRect/BtnGiftInfo");
        Assert.True(Start.Until(() => Shows("Ui_Battle(Clone)/GiftInfo/Rect/View/Hints/DungeonShard")));
        Start.Tap("Ui_Battle(Clone)/GiftInfo/Rect/View/Hints/DungeonShard");
        Assert.All(Shards, id => Assert.Equal(1, Game_SaveLoad.getDungeonShardNum(id)));
        Assert.Equal(3, Game_SaveLoad.getTotalShardNums());
    }

    [Fact]
    public void ADungeonEnteredFromTheGameModeScreenInTheModeOfThePlayersShardIsPlayedToItsClear()
    {
        using var servers = Start.Game();
        GoWith(Shards);
        Assert.True(Start.Until(() => Game_Level.rwInst != null && Game_Level.rwInst.rMode == "Game_Level_Normal" && Game_Level.rwInst.rData._id == "T1" && !Game_Level.isInLoading()));

        // Its boss killed, its award taken, the player is back in the main line; the save holds the shards done, the
        // dungeon's first (free) challenge used, and the award's rune.
        Assert.True(BattleTests.PlayUntil(() => Game_Level.rwInst != null && string.IsNullOrEmpty(Game_Level.rwInst.rMode) && !Game_Level.isInLoading()), TouchScreen.Show());
        Assert.True(Game_SaveLoad.loadFromStr(Game_SaveLoad.getLocalSaveStr()));
        Assert.All(Shards, id => Assert.True(Game_SaveLoad.isDungeonShardComplete(id), id));
        Assert.False(Game_SaveLoad.hasDungeonFireChallenge("T1"));
        Assert.NotEmpty(Game_SaveLoad.getGroupItems(ItemGroup.Rune));
    }

    [Fact]
    public void ASumoDungeonEndsWhenTheMonstersOfItsLastWaveAreDownAndSavesItsShardsDone()
    {
        string[] shards = { "T1_mode_sumo", "T1_room_a", "T1_feature_gold" };
        using var servers = Start.Game();
        GoWith(shards);
        Assert.True(Start.Until(() => Game_Level.rwInst is Game_Level_Sumo && !Game_Level.isInLoading()));

        // Its bar counts the waves; the last one's monsters down, its award taken, the player is back in the main line.
        Assert.True(BattleTests.PlayUntil(() => TouchScreen.Find("Ui_Battle(Clone)/LevelInfo/levelInfo_sumo/Wave")?.GetComponent<UnityEngine.UI.Text>().text == "2/2"));
        Assert.True(BattleTests.PlayUntil(() => Game_Level.rwInst != null && string.IsNullOrEmpty(Game_Level.rwInst.rMode) && !Game_Level.isInLoading()), TouchScreen.Show());
        Assert.True(Game_SaveLoad.loadFromStr(Game_SaveLoad.getLocalSaveStr()));
        Assert.All(shards, id => Assert.True(Game_SaveLoad.isDungeonShardComplete(id), id));
        Assert.False(Game_SaveLoad.isDungeonShardComplete("T1_mode_normal"));
    }

    [Fact]
    public void AHunterDungeonEndsAtItsKillsWithinItsTimeAndThePlayerIsBackInTheMainLineAtTheDungeonScreen()
    {
        string[] shards = { "T1_mode_hunter", "T1_room_a", "T1_feature_gold" };
        using var servers = Start.Game();
        GoWith(shards);
        Assert.True(Start.Until(() => Game_Level.rwInst is Game_Level_Hunter && !Game_Level.isInLoading()));
        Assert.Contains("levelInfo_hunter/KillCountLeft \"4\"", TouchScreen.Show());

        // Its four kills made before its time is up (the player never falls), its award taken: back in the main-line
        // level, the dungeon screen open over it, the shards done.
        Assert.True(BattleTests.PlayUntil(() => Game_Level.rwInst != null && string.IsNullOrEmpty(Game_Level.rwInst.rMode) && !Game_Level.isInLoading()), TouchScreen.Show());
        Assert.Equal("1", Game_Level.rwInst.rData._id);
        Assert.True(Start.Until(() => Start.Shown<Ui_Dungeon>()));
        Assert.True(Game_SaveLoad.loadFromStr(Game_SaveLoad.getLocalSaveStr()));
        Assert.All(shards, id => Assert.True(Game_SaveLoad.isDungeonShardComplete(id), id));
    }

    static bool At(string id) => Game_Level.rwInst != null && Game_Level.rwInst.rData._id == id && !Game_Level.isInLoading();

    // Past the last main-line level the player goes on into the endless floors (the skip-guide setting on: the guides
    // that reaching level 2 unlocks ask for drags, and the day's season race pop-up closed).
    static void IntoTheEndlessFloors()
    {
        Start.PastGuide();
        BattleTests.AutoPathOn();
        Game_SaveLoad.isSkipGuide = true;
        Game_SaveLoad.rwGem = 100; // revives, should a floor's monsters fell the player
        Assert.True(BattleTests.PlayUntil(() => TouchScreen.Tap("SCEEnterPopCanvas(Clone)/BtnClose") && false || At("3")), TouchScreen.Show());
        Assert.True(Check.isInEndlessLevel);
    }

    // The HUD's quit button takes the player back to the last main-line level, whose endless button opens the endless
    // challenge screen (its boss node opens the boss panel, whose go is refused before the boss floor is reached), and
    // its free go enters the group's first floor again.
    [Fact]
    public void PastTheMainLineThePlayerGoesIntoTheEndlessFloorsQuitsAndComesBackByTheChallengeScreensFreeGo()
    {
        using var servers = Start.Game();
        IntoTheEndlessFloors();
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnQuitEndless") && Shows("Ui_MsgBox(Clone)/BtnOk")));
        Start.Tap("Ui_MsgBox(Clone)/BtnOk");
        Assert.True(BattleTests.PlayUntil(() => At("2") && Shows("Ui_Battle(Clone)/BtnNextEndless")));
        Start.Tap("Ui_Battle(Clone)/BtnNextEndless");
        Assert.True(Start.Until(() => Shows("Ui_EndlessChallenge(Clone)/BtnFreeGo")));
        Start.Tap("Ui_EndlessChallenge(Clone)/BossNode");
        Start.Tap("Ui_EndlessChallenge(Clone)/BossPanel/BtnGo");
        Start.Tap("Ui_EndlessChallenge(Clone)/BossPanel/BtnClose");
        Assert.False(Shows("Ui_EndlessChallenge(Clone)/BossPanel"));
        Start.Tap("Ui_EndlessChallenge(Clone)/BtnFreeGo");
        Assert.True(Start.Until(() => At("3") && Check.isInEndlessLevel));
        Assert.Equal(1, Game_SaveLoad.rwEndlessTimes);
    }

    // The boss of floor 3 drops the card of the group's boss floor into its chest; past the group's last floor (the record at
    // the boss floor) the endless finish screen goes back to the main line, whose endless button opens the challenge
    // screen: the boss panel's go takes the card into the boss fight, which the player's own AI wins, its clear saved.
    [Fact]
    public void AFloorBossesCardTakesThePlayerFromTheBossPanelIntoTheEndlessBossFightWhoseClearIsSaved()
    {
        using var servers = Start.Game();
        IntoTheEndlessFloors();
        Assert.True(BattleTests.PlayUntil(() => BattleTests.KeptUp(Shows("Ui_OnPlayerKilled_Endless(Clone)/BtnReplay"))));
        Assert.Equal(1, Game_SaveLoad.getEndlessBossCardNum(5));
        Assert.Equal(5, Game_SaveLoad.rwEndlessRecordLevel);
        Start.Tap("Ui_OnPlayerKilled_Endless(Clone)/BtnReplay");
        Assert.True(BattleTests.PlayUntil(() => At("2") && Shows("Ui_Battle(Clone)/BtnNextEndless")));
        Start.Tap("Ui_Battle(Clone)/BtnNextEndless");
        // Its boss node tapped at once, before its unlock reveal has played: the reveal ends with the screen.
        Assert.True(Start.Until(() => Shows("Ui_EndlessChallenge(Clone)/BossNode")));
        var log = GameCoreTests.Logged(() =>
        {
            Start.Tap("Ui_EndlessChallenge(Clone)/BossNode");
            Start.Tap("Ui_EndlessChallenge(Clone)/BossPanel/BtnGo");
            Assert.True(Start.Until(() => Game_Level.rwInst is Game_Level_FightBoss && At("5")));
        });
        Assert.DoesNotContain(LogType.Exception, log);
        Assert.Equal(0, Game_SaveLoad.getEndlessBossCardNum(5));

        Assert.True(BattleTests.PlayUntil(() => At("2") && Start.Shown<Ui_EndlessChallenge>()), TouchScreen.Show());
        Assert.True(Game_SaveLoad.loadFromStr(Game_SaveLoad.getLocalSaveStr()));
        Assert.Equal(1, Game_SaveLoad.getEndlessBossCompleteTimes(5));
    }

    // A player felled by a monster's hits on an endless floor, the revive offer given up, sees the endless death screen;
    // its button takes the player back to the last main-line level, kept in the save.
    [Fact]
    public void APlayerKilledOnAnEndlessFloorSeesTheEndlessDeathScreenWhoseButtonGoesBackToTheLastMainLineLevel()
    {
        using var servers = Start.Game();
        IntoTheEndlessFloors();
        var player = Game_Level.rwInst.rPlayer;
        Game_Role monster = null;
        Assert.True(Start.Until(() => (monster = GameRolesManager.rTeam_1.FirstOrDefault(m => m != null && m.rIsAlive && m.rBaseSkill != null)) != null));
        Assert.True(Start.Until(() =>
        {
            if (player.rIsAlive) Game_Event.onHit(monster, player, monster.rBaseSkill, 100f, Vector3.zero, null);
            return !player.rIsAlive;
        }));
        // The revive offer given up (a run with a multiplier asks first: the game starts with one, the challenge screen
        // sets none), the endless death screen, not the main line's.
        Assert.True(Start.Until(() => Shows("Ui_Revive(Clone)/View/BtnGiveUp")));
        Start.Tap("Ui_Revive(Clone)/View/BtnGiveUp");
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_MsgBox(Clone)/BtnOk") || Shows("Ui_OnPlayerKilled_Endless(Clone)/BtnReplay")));
        Assert.True(Start.Until(() => Shows("Ui_OnPlayerKilled_Endless(Clone)/BtnReplay")));
        Assert.False(Start.Shown<Ui_OnPlayerKilled>());

        Start.Tap("Ui_OnPlayerKilled_Endless(Clone)/BtnReplay");
        Assert.True(Start.Until(() => !Start.Shown<Ui_OnPlayerKilledEndless>() && At("2") && Game_Level.rwInst.rPlayer?.rIsAlive == true));
        Assert.False(Check.isInEndlessLevel);
        Assert.True(Game_SaveLoad.loadFromStr(Game_SaveLoad.getLocalSaveStr()));
        Assert.Equal(1, Game_SaveLoad.rwPlayLevel);
    }

    // On an endless floor the HUD's level bar opens the endless level info (floors, drops, the floor's monsters); its
    // OK takes the player back to the last main-line level.
    [Fact]
    public void OnAnEndlessFloorTheLevelBarOpensTheEndlessLevelInfoWhoseOkGoesBackToTheLastMainLineLevel()
    {
        using var servers = Start.Game();
        IntoTheEndlessFloors();
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/LevelInfo/levelInfo_endless")));
        Assert.True(Start.Until(() => Shows("Ui_LevelInfoEndless(Clone)/BtnOk")));
        Start.Tap("Ui_LevelInfoEndless(Clone)/BtnMonDesc");
        Assert.True(Start.Until(() => Shows("Ui_LevelInfoEndless(Clone)/Rect/Frame/CellLevel(Clone)[0]")));
        Start.Tap("Ui_LevelInfoEndless(Clone)/BtnOk");
        Assert.True(Start.Until(() => At("2") && !Start.Shown<Ui_LevelInfoEndless>()));
        Assert.Equal(1, Game_SaveLoad.rwPlayLevel);
    }

    // On level 1 the HUD's level bar opens the level info (the levels around it, the level's monsters); its close
    // button shuts it and gives time back.
    [Fact]
    public void OnTheFirstLevelTheLevelBarOpensTheLevelInfoWhoseCloseShutsIt()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        Assert.True(Start.Until(() => TouchScreen.Tap("GActivityCapsuleToysAD(Clone)/BtnClose") && false || TouchScreen.Tap("Ui_Battle(Clone)/LevelInfo/levelInfo_base")));
        Assert.True(Start.Until(() => Shows("Ui_LevelInfo(Clone)/Rect/Frame/CellLevel(Clone)[0]") && !Shows("Ui_LevelInfo(Clone)/BtnOk")));
        Assert.Equal("1", TouchScreen.Find("Ui_LevelInfo(Clone)/Levels/Contents/LevelProto(Clone)[0]/Name").GetComponent<UnityEngine.UI.Text>().text);
        Start.Tap("Ui_LevelInfo(Clone)/BtnClose");
        Assert.True(Start.Until(() => !Start.Shown<Ui_LevelInfo>()));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ADungeonsStarComesWhenEachOfItsShardsIsDoneAndItsProgressStartsAgain()
    {
        Frames.Fresh();
        GameAssets.Open();
        Game_SaveLoad.loadFromStr("{}");
        var t1 = Vals.Inst.getDungeon("T1");
        var ids = Vals.Inst.getDungeonShardCfgs("T1").Select(s => s._id).ToArray();
        foreach (var id in ids.Skip(1)) Game_SaveLoad.addDungeonShardComplete(id);
        Assert.Equal(0, Vals.Inst.refreshDungeonStarLevel(t1));
        Assert.Equal((ids.Length - 1f) / ids.Length, Vals.Inst.getCurrentDungeonRate("T1"), 3);

        Game_SaveLoad.addDungeonShardComplete(ids[0]);
        Assert.Equal(1, Vals.Inst.refreshDungeonStarLevel(t1));
        Assert.True(Vals.Inst.isDungeonClear("T1"));
        Assert.Equal(0f, Vals.Inst.getCurrentDungeonRate("T1"));
        Assert.Equal(1, Vals.Inst.refreshDungeonStarLevel(t1));
    }

    [Fact]
    public void ComboScoresWithTheMultiplierOfTheLongestChainReachedAndAwardsDrawFromTheirWeights()
    {
        var combo = new DunComboData { scoreMuls = { new DunComboMulData { count = 3, mul = 2 }, new DunComboMulData { count = 6, mul = 3 } } };
        Assert.Equal(new[] { 1, 1, 2, 2, 3, 3 }, new[] { 0, 2, 3, 5, 6, 9 }.Select(combo.GetMul));

        var award = new Vals_Dungeon.DungeonAward();
        award.Init(new Vals_Dungeon.Json_DungeonAward { _type = "rune", _loots = new Vals_Dungeon.DungeonLoot[0], _baseDropNum = new[] { "1-70, 2-30", "3" } });
        Assert.Equal(eItemType.rune, award._type);
        Assert.Equal(new[] { (1, 70), (2, 30) }, award._baseDropNum[0]._valList.Select(v => (v._val, v._rate)));
        Assert.Equal(new[] { (3, 1) }, award._baseDropNum[1]._valList.Select(v => (v._val, v._rate)));
    }
}
