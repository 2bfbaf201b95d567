// Tests of the modes' own rules that run without views (SCompet, SCTrial, SBox, SeasonActivity, SeasonProperty,
// SeasonWildpark, Shimmer), through the game's own code, as the program saves, loads and draws their data.
using System;
using System.Linq;
using CommonCode;
using JalmeDex;
using SDG.Int;
using SCompet;
using SCTrial;
using Shimmer;
using Shimmer.Manager;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class SeasonCompetTests
{
    [Fact]
    public void LoadedCompetDataDropsRepeatedGuidesAndACorruptEntryGivesFreshData()
    {
        // Every competition test starts from a fresh engine with the resource package open and the
        // clock synced. SCData.Init comes before the first load here.
        SeasonRun.Start();
        SCData.Init();
        // The competition data sits in the save as a JSON string inside the outer JSON object, so
        // its quotes are escaped twice. The guides "a", "a", "b" should come back as "a", "b".
        Game_SaveLoad.loadFromStr("{\"SCData\":\"{\\\"competId\\\":7,\\\"mode\\\":\\\"Trial\\\",\\\"guides\\\":[\\\"a\\\",\\\"a\\\",\\\"b\\\"]}\"}");
        Assert.Equal(7, SCData.Data.competId);
        Assert.Equal(new[] { "a", "b" }, SCData.Data.guides);

        // The SCData value is not valid JSON, so the load leaves fresh data: competId goes back to
        // 0 and the guides are empty, not the 7 and "a", "b" loaded just before.
        Game_SaveLoad.loadFromStr("{\"SCData\":\"{not json\"}");
        Assert.Equal(0, SCData.Data.competId);
        Assert.Empty(SCData.Data.guides);
    }

    [Fact]
    public void CompetDataGoesThroughTheGameSaveWithOnlyTheActiveModesData()
    {
        SeasonRun.Start();
        UnityTypeBindings.Register();
        SCData.Init();
        // Loading "{}" gives an empty save, so the data filled in next is the only competition
        // data the save will hold.
        Game_SaveLoad.loadFromStr("{}");
        var data = SCData.Data;
        // Joining competition 7 in RogueLike mode makes RogueLike the active mode. Of the two
        // values set next, only the endless money belongs to that mode.
        data.JoinCompet(7, nameof(SCGameMode.RogueLike));
        data.endlessData.normal.money = (DInt)120;
        data.trialData.maxFloorRecord = 5;

        // The first-play guide is marked complete before saving, as in every save round trip here.
        // Loading "{}" then wipes memory, so only loadLocal can bring the values back.
        Game_SaveLoad.setGuideComplete(Game_SaveLoad._guide_firstPlay);
        Game_SaveLoad.save();
        Game_SaveLoad.loadFromStr("{}");
        Game_SaveLoad.loadLocal();

        data = SCData.Data;
        Assert.Equal(7, data.competId);
        Assert.Equal(nameof(SCGameMode.RogueLike), data.mode);
        Assert.Equal(120, (int)data.endlessData.normal.money);
        // The trial record of 5 comes back as 0: the save carried only the active RogueLike mode's
        // data.
        Assert.Equal(0, data.trialData.maxFloorRecord);
    }

    /// <summary>
    /// Uses an entity built directly, with no save involved, to check the joining and reward lists.
    /// </summary>
    [Fact]
    public void JoiningKeepsTheTwoNewestCompetsAndANewCompetClearsItsModesData()
    {
        var data = new SCompetEntity();
        data.JoinCompet(1, nameof(SCGameMode.Trial));
        data.trialData.maxFloorRecord = 9;
        // Joining the same competition again keeps its mode data, so the record stays 9. Joining a
        // new id (2) clears it to 0.
        data.JoinCompet(1, nameof(SCGameMode.Trial));
        Assert.Equal(9, data.trialData.maxFloorRecord);
        data.JoinCompet(2, nameof(SCGameMode.Trial));
        Assert.Equal(0, data.trialData.maxFloorRecord);
        data.JoinCompet(3, nameof(SCGameMode.RogueLike));
        // After joining 1, 2 and 3, only the two newest ids, 2 and 3, are kept.
        Assert.Equal(new[] { 2, 3 }, data.joinedCompets.Select(c => c.id));

        // Adding the rewards 1, 2, 2, 3, 4 ends as 2, 3, 4: the repeated 2 is added only once, and
        // 1 is no longer kept.
        foreach (int id in new[] { 1, 2, 2, 3, 4 }) data.AddRewardCompet(id);
        Assert.Equal(new[] { 2, 3, 4 }, data.rewardCompets);
    }

    /// <summary>
    /// Builds a parsed endless group from JSON. It covers floors start to start+count-1 and has two
    /// map pools, two monster pools (8 and 9 monsters) and one boss pool (an ogre at level 10). Its
    /// level additions are a monster level offset of 10, an elite base rate of 0.1 and an elite
    /// rate offset of 0.2.
    /// </summary>
    static SCData_Level_Endless Group(int start, int count)
    {
        var json = JsonRW.loadStr<Json_SCData_Level_Endless>(
            "{\"_startLevel\":" + start + ",\"_levelCount\":" + count + ",\"_bossExp\":30," +
            "\"_poolMaps\":[{\"_startRoom\":\"s1\",\"_roomList\":\"r1\",\"_bossRoom\":\"b1\",\"_mapMonNum\":4},{\"_startRoom\":\"s2\",\"_roomList\":\"r2\",\"_bossRoom\":\"b2\",\"_mapMonNum\":6}]," +
            "\"_poolMons\":[{\"_monNum\":8,\"_monList\":[\"slime 1 5\"]},{\"_monNum\":9,\"_monList\":[\"bat 1 7, rat 2 3\"]}]," +
            "\"_poolBosses\":[{\"_bossEnterType\":\"rise\",\"_boss\":\"ogre 1 10\"}]," +
            "\"_presetContentGroup\":[{\"_rate\":1,\"_content\":\"c1\"},{\"_rate\":1,\"_content\":\"c2\"}]," +
            "\"_leveAddVals\":{\"_mon_lv_ofs\":10,\"_elite_baseRate\":0.1,\"_elite_rate_ofs\":0.2}}");
        return json.Parse();
    }

    [Fact]
    public void EndlessFloorsAreTheSameForTheSameSeedAndGrowWithinTheirGroup()
    {
        SeasonRun.Start();
        var group = Group(1, 20);
        // The same floor and seed produce the same floor twice: same start room, monster count and
        // preset content.
        var a = group.GetLevel(11, 424242);
        var b = group.GetLevel(11, 424242);
        Assert.Equal(a._startRoom.rwAssetPath, b._startRoom.rwAssetPath);
        Assert.Equal(a._monNum, b._monNum);
        Assert.Equal(a._presetContent, b._presetContent);

        // Picks out the pool the floor drew its monsters from, so its level can be compared with
        // the floor's.
        var pool = group._pool_mons.Single(p => p._monNum == a._monNum);
        // Floor 11 of a group that starts at 1 with 20 floors is 10 floors in, so half of the
        // offset 10 is added: pool level + 5.
        Assert.Equal(pool._monList[0]._refList[0]._lv + 5, a._monList[0]._refList[0]._lv);
        Assert.Equal(a._monList[0]._refList[0]._lv, b._monList[0]._refList[0]._lv);
        // Floor 11 has no boss. Floors 3, 6 and 10 get the ogre, whose name "ogre" resolves to the
        // role prefab path.
        Assert.Empty(a._boss._refList);
        foreach (int floor in new[] { 3, 6, 10 })
            Assert.Equal("pfb/role/ogre", group.GetLevel(floor, 424242)._boss._refList[0]._monRef.rwAssetPath);
        // A boss floor's bonus goes on its own copy: made twice it is the same, and the pool's boss is unchanged.
        Assert.Equal(group.GetLevel(13, 7)._boss._refList[0]._lv, group.GetLevel(13, 7)._boss._refList[0]._lv);
        // The boss pool's own entry still has its configured level 10 after boss floors were built
        // from it.
        Assert.Equal(10, group._pool_bosses[0]._boss._refList[0]._lv);

        var cfg = ScriptableObject.CreateInstance<SCEndlessConfig>();
        // Normal mode has two groups (floors 1–20 and 21–40), hard mode only the first.
        cfg.data._normal._lvs.AddRange(new[] { Group(1, 20), Group(21, 20) });
        cfg.data._hard._lvs.Add(Group(1, 20));
        // Floor 25 on normal falls in the 21–40 group. On hard it lies past the only group's end.
        var normal = cfg.GetLevelData(25, SCDifficultyMode.Normal, 1);
        var hard = cfg.GetLevelData(25, SCDifficultyMode.Hard, 1);
        Assert.Equal(("Normal_25", "Hard_25"), (normal._id, hard._id));
        // On normal, floor 25 is 4 floors into its group: elite rate 0.1 + 0.2 × 4 / 20 = 0.14.
        Assert.Equal(0.1f + 0.2f * 4 / 20, normal._eliteRate, 4);
        // On hard, floor 25 is beyond its group, so the full offset applies: 0.1 + 0.2 = 0.3.
        Assert.Equal(0.1f + 0.2f, hard._eliteRate, 4);
    }
}

public class SeasonTrialTests
{
    [Fact]
    public void FinishedFloorsRaiseTheRecordOnlyAndClearingKeepsRecordAndMoney()
    {
        SeasonRun.Start();
        var trial = SCData.Data.trialData = new SCTrialEnity();
        // Finishing floor 4 sets the record to 5. Finishing floor 1 afterwards moves the current
        // floor to 2 but leaves the record at 5.
        SCTrialDao.FinishFloor(4);
        SCTrialDao.FinishFloor(1);
        Assert.Equal(2, (int)trial.floor);
        Assert.Equal(5, trial.maxFloorRecord);

        trial.money = (DInt)30;
        // With affixes 3, 1, 3, the second argument limits the count to the first entries.
        // GetAffixCount(3, 2) sees 3 and 1, giving 1. (3, 10) sees all, giving 2. (1, 1) sees only
        // the first 3, giving 0.
        trial.affixes.AddRange(new[] { 3, 1, 3 });
        Assert.Equal(1, trial.GetAffixCount(3, 2));
        Assert.Equal(2, trial.GetAffixCount(3, 10));
        Assert.Equal(0, trial.GetAffixCount(1, 1));

        // Clearing resets the floor and the affixes but keeps the record of 5 and the money of 30.
        trial.ClearFloor();
        Assert.Equal(0, (int)trial.floor);
        Assert.Empty(trial.affixes);
        Assert.Equal(5, trial.maxFloorRecord);
        Assert.Equal(30, (int)trial.money);
    }

    [Fact]
    public void FloorSettingsAreAStepTableFromTheFirstSet()
    {
        var data = new SCTrialData();
        // Floor sets start at floors 1, 5 and 10. Each floor uses the last set whose start it has
        // reached.
        foreach (int start in new[] { 1, 5, 10 }) data.floors.Add(new SCTrialFloorSetDomain { startFloor = start });

        // Floor 7 uses the set starting at 5 and floor 30 the set at 10. Floor 0, below every
        // start, falls back to the first set.
        Assert.Equal(5, data.GetFloorSet(7).startFloor);
        Assert.Equal(10, data.GetFloorSet(30).startFloor);
        Assert.Equal(1, data.GetFloorSet(0).startFloor);
    }
}

public class SeasonBoxTests
{
    [Fact]
    public void BoxCountsGoThroughTheGameSaveAndABadEntryGivesFreshCounts()
    {
        SeasonRun.Start();
        SBox.SBoxData.Init();
        Game_SaveLoad.loadFromStr("{}");
        // Four boxes of kind 1 and a repeated guide "g" are saved through the game save.
        SBox.SBoxData.Data.boxCounts[1] = (DInt)4;
        SBox.SBoxData.Data.guides.AddRange(new[] { "g", "g" });

        Game_SaveLoad.setGuideComplete(Game_SaveLoad._guide_firstPlay);
        Game_SaveLoad.save();
        Game_SaveLoad.loadFromStr("{}");
        // After loading "{}", the count reads 0 until loadLocal restores the saved 4, with the
        // guide kept only once.
        Assert.Equal(0, SBox.SBoxData.Data.GetBoxCount(1));
        Game_SaveLoad.loadLocal();
        Assert.Equal(4, SBox.SBoxData.Data.GetBoxCount(1));
        Assert.Equal(new[] { "g" }, SBox.SBoxData.Data.guides);

        // An SBox value that is not valid JSON leaves fresh counts, so the total is 0.
        Game_SaveLoad.loadFromStr("{\"SBox\":\"{not json\"}");
        Assert.Equal(0, SBox.SBoxData.Data.GetBoxTotalCount());
        // A counts array of length 2 is read at index 2. The read answers 0 and grows the array to
        // length 3.
        SBox.SBoxData.Data.boxCounts = new DInt[] { 2, 2 };
        Assert.Equal(0, SBox.SBoxData.Data.GetBoxCount(2));
        Assert.Equal(3, SBox.SBoxData.Data.boxCounts.Length);
    }
}

public class SeasonActivityTests
{
    [Fact]
    public void PoolDrawsFollowWeightsBansAndOnlyOnce()
    {
        // Weights: "a" 1, "b" 3, "d" 2. "c" has weight 0, so it is never drawn.
        var pool = new SeasonActivity.SAStrRandPool
        {
            _valArray = new[]
            {
                new SeasonActivity.SAStrRandData { _val = "a", _rate = 1 },
                new SeasonActivity.SAStrRandData { _val = "b", _rate = 3 },
                new SeasonActivity.SAStrRandData { _val = "c", _rate = 0 },
                new SeasonActivity.SAStrRandData { _val = "d", _rate = 2 },
            }
        };
        var ban = new[] { "d" };
        for (int i = 0; i < 50; i++)
        {
            // With "d" banned, only "a" and "b" can be drawn. Asking for 3 without repeats returns
            // just those two.
            var only = pool.RandData(3, true, ban);
            Assert.Equal(new[] { "a", "b" }, only.OrderBy(v => v));
            // Without a ban, five draws come only from the weighted entries "a", "b" and "d".
            Assert.All(pool.RandData(5), v => Assert.Contains(v, new[] { "a", "b", "d" }));
        }
        // The ban array passed in is left as it was.
        Assert.Equal(new[] { "d" }, ban);
        // A pool with no values answers null.
        Assert.Null(new SeasonActivity.SAStrRandPool().RandData(2));
    }

    [Fact]
    public void MarksmanWaveCountsAreReadByWaveNumberAndHeldAtTheEnds()
    {
        // Wave counts 4, 6 and 9 are read by one-based wave number. Waves past the end hold at 9
        // and wave 0 holds at 4.
        var info = new SeasonActivity.SABattleConfigData_Marksman { _monCount = new[] { 4, 6, 9 } };
        Assert.Equal(4, info.GetMonCount(1));
        Assert.Equal(9, info.GetMonCount(3));
        Assert.Equal(9, info.GetMonCount(7));
        Assert.Equal(4, info.GetMonCount(0));
    }
}

public class SeasonPropertyTests
{
    /// <summary>
    /// A property with a value range of 5 to 20, two generation ranges read as three-component
    /// vectors, the Defense tag and the given description format.
    /// </summary>
    static SeasonProperty.SPData Prop(string desc) => new SeasonProperty.SPData(new SeasonProperty.SPData_Json
    {
        _id = "sp1", _valRange = "(5 20)", _valGenRange = "(0.5 0 0.3)(1 0.3 1)", _tag = "Defense", _desc = desc,
    });

    [Fact]
    public void RatesMapIntoTheRangeAndRollsStayAboveTheBase()
    {
        var sp = Prop("+{0}");
        Assert.Equal((5f, 20f), (sp._valRange._min, sp._valRange._max));
        Assert.Equal(new[] { new Vector3(0.5f, 0f, 0.3f), new Vector3(1f, 0.3f, 1f) }, sp._valGenRange);
        Assert.Equal(SeasonProperty.eSpTag.Defense, sp._tag);
        // A rate maps linearly into the range: 5 + 0.4 × 15 = 11. A rate of 3 is held at the
        // maximum of 20.
        Assert.Equal(11f, sp.getRateVal(0.4f), 4);
        Assert.Equal(20f, sp.getRateVal(3f));

        Assert.True(sp.isMax(1f));
        Assert.False(sp.isMax(0.99f));
        // With the format "{0:0}", rate 0.99 gives 19.85, which shows as 20, so it already counts
        // as the maximum.
        Assert.True(Prop("+{0:0}").isMax(0.99f));

        for (int i = 0; i < 200; i++)
        {
            // Rolled rates stay within 0..1. With a base of 0.6, they never fall below it.
            Assert.InRange(sp.genRateVal(), 0f, 1f);
            Assert.InRange(sp.genRateVal(0.6f), 0.6f, 1f);
        }
    }
}

public class SeasonWildparkTests
{
    [Fact]
    public void HuntingCoinsGrowLinearlyFromTheHighestReachedBossLevel()
    {
        var cfg = ScriptableObject.CreateInstance<SeasonWildpark.SWConfig>();
        // Two coin rows: from boss level 1 (10 coins plus 2 per level, rank 5 plus 1) and from
        // boss level 10 (100 plus 5, rank 50 plus 2). There are info entries for the Skilled and
        // Expert types.
        JsonUtility.FromJsonOverwrite("{\"_data\":{\"_damageToCoin\":[" +
            "{\"_bossLv\":1,\"_baseCoin\":10,\"_addCoin\":2,\"_baseRankCoin\":5,\"_addRankCoin\":1}," +
            "{\"_bossLv\":10,\"_baseCoin\":100,\"_addCoin\":5,\"_baseRankCoin\":50,\"_addRankCoin\":2}]," +
            "\"_info\":[{\"_typeStr\":\"Skilled\",\"_startTime\":\"2026-01-01\"},{\"_typeStr\":\"Expert\",\"_startTime\":\"2026-02-01\"}]}}", cfg);

        // Below the first row's level no coins are paid. Level 1 pays the row's base of 10.
        Assert.Equal(0, cfg.GetCoinCount(0));
        Assert.Equal(10, cfg.GetCoinCount(1));
        // Level 4 uses the level-1 row: 10 + 2 × 3 = 16. Level 12 uses the level-10 row: 100 + 5 ×
        // 2 = 110.
        Assert.Equal(16, cfg.GetCoinCount(4));
        Assert.Equal(110, cfg.GetCoinCount(12));
        // Rank coins follow the same rows: 50 + 2 × 2 = 54 at level 12, and 0 at a negative level.
        Assert.Equal(54, cfg.GetRankCoin(12));
        Assert.Equal(0, cfg.GetRankCoin(-3));
        Assert.Equal("2026-02-01", cfg.GetInfo(SeasonWildpark.eSWType.Expert)._startTime);
        // A type with no info entry gives null.
        Assert.Null(cfg.GetInfo(SeasonWildpark.eSWType.Master));
    }
}

public class ShimmerTests
{
    [Fact]
    public void GroupListenersHearTheirNotifyUntilTheGroupIsDestroyed()
    {
        int grouped = 0, direct = 0;
        string got = null;
        // Listeners added through a MessengerGroup are removed together when the group is
        // destroyed.
        var group = new MessengerGroup();
        group.AddListener(ENotify.LangChange, () => grouped++);
        group.AddListener<string>(ENotify.AddBuff, s => got = s);
        Action own = () => direct++;
        NotifyManager.I.AddListener(ENotify.LangChange, own);
        // The same delegate is added twice, yet one LangChange call raises direct only once.
        NotifyManager.I.AddListener(ENotify.LangChange, own);

        NotifyManager.I.Call(ENotify.LangChange);
        NotifyManager.I.Call(ENotify.AddBuff, "x");
        Assert.Equal((1, 1, "x"), (grouped, direct, got));

        // After the group is destroyed, only the listener added directly still hears LangChange,
        // and AddBuff no longer reaches the group's string listener.
        group.Destroy();
        NotifyManager.I.Call(ENotify.LangChange);
        NotifyManager.I.Call(ENotify.AddBuff, "y");
        Assert.Equal((1, 2, "x"), (grouped, direct, got));

        // Once removed, the direct listener hears nothing. Calling PlayerDie, which has no
        // listeners, does nothing.
        NotifyManager.I.RemoveListener(ENotify.LangChange, own);
        NotifyManager.I.Call(ENotify.LangChange);
        NotifyManager.I.Call(ENotify.PlayerDie);
        Assert.Equal(2, direct);
    }

    [Fact]
    public void TimersDrivenByTheGameNodeFireOnceInLoopsOrUntilRemoved()
    {
        SeasonRun.Start();
        // Timers advance only while the GameNode prefab is in the scene, so it is instantiated
        // first.
        GameObject.Instantiate(ResLoader.Load<GameObject>("GameNode"));
        int once = 0, thrice = 0, forever = 0, now = 0;
        // Delays are in milliseconds: a single 100 ms timer, a 50 ms timer limited to 3 loops, and
        // an endless 50 ms loop whose id is kept for removal.
        TimeManager.I.CreateTimer(() => once++, 100);
        TimeManager.I.CreateLoopTimer(() => thrice++, 50, 3);
        long id = TimeManager.I.CreateLoopTimer(() => forever++, 50);
        // A delay of 0 runs the action at once and returns -1 instead of a timer id.
        Assert.Equal(-1, TimeManager.I.CreateTimer(() => now++, 0));
        Assert.Equal(1, now);

        Assert.True(Player.RunUntil(() => Time.time >= 0.5f, 1000));
        Assert.Equal((1, 3), (once, thrice));
        // By 0.5 s, the endless 50 ms loop has fired about 500 / 50 = 10 times. The range allows
        // for frame timing.
        Assert.InRange(forever, 8, 10);

        // After RemoveTimer, the endless loop's count stays where it was.
        TimeManager.I.RemoveTimer(id);
        int stopped = forever;
        Assert.True(Player.RunUntil(() => Time.time >= 1f, 1000));
        Assert.Equal(stopped, forever);
    }
}

public class LevelInfoTests
{
    const string Info = "Ui_LevelInfo(Clone)/";

    /// <summary>
    /// True only when the loaded level has this id and no level load is running.
    /// </summary>
    static bool At(string id) => Game_Level.rwInst != null && Game_Level.rwInst.rData._id == id && !Game_Level.isInLoading();

    // On level 2 (level 1 cleared by the player's own AI) the HUD's level bar opens the level info at level 2; its strip
    // dragged one level to the right picks level 1, whose monster rows it fills anew, and its OK takes the player there.
    [Fact]
    public void TheLevelInfosStripDraggedToTheLevelBeforePicksItListsItsMonstersAndItsOkGoesThere()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        BattleTests.AutoPathOn();
        Assert.True(BattleTests.PlayUntil(() => At("2")));
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/LevelInfo/levelInfo_base") && Start.Shown<Ui_LevelInfo>()));
        // The first monster row is kept so that its destruction can be checked after the strip
        // moves.
        var row = TouchScreen.Find(Info + "Rect/Frame/CellLevel(Clone)[0]");
        Assert.NotNull(row);
        // While the strip sits on the current level, the OK button is hidden. The test waits for
        // that.
        Assert.True(Start.Until(() => TouchScreen.Find(Info + "BtnOk") == null));

        // Let go past half a level's width, the strip settles on level 1.
        Assert.True(TouchScreen.Drag(Info + "Levels", 130, 0, 10));
        var strip = TouchScreen.Find(Info + "Levels/Contents").GetComponent<RectTransform>();
        Assert.True(Start.Until(() => strip.anchoredPosition == Vector2.zero && TouchScreen.Find(Info + "BtnOk") != null));
        // The comparison uses Unity's equality, so a destroyed row compares equal to null: the
        // rows were rebuilt for level 1.
        Assert.True(row == null);
        Assert.NotNull(TouchScreen.Find(Info + "Rect/Frame/CellLevel(Clone)[0]"));
        Start.Tap(Info + "BtnOk");
        Assert.True(Start.Until(() => At("1") && !Start.Shown<Ui_LevelInfo>()));
        // Level 1 is saved as play level 0.
        Assert.Equal(0, Game_SaveLoad.rwPlayLevel);
    }
}
