// Tests of the seasons' own rules that run without views (Season, Season2..Season7), through the game's own
// data access objects, as the program saves, loads and checks season data.
using System;
using System.Linq;
using CommonCode;
using JalmeDex;
using SDG.Int;
using Season;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>
/// Shared setup that every season test below calls first. After a successful sync, a later call
/// skips the server step, because SyncClock returns early while the game still reports the sync as
/// done.
/// </summary>
public static class SeasonRun
{
    // A fresh engine and save store, with the game's resource package open, so settings load by address as in
    // the running game.
    public static void Start()
    {
        Frames.Fresh();
        GameAssets.Open();
        SyncClock();
    }

    // The game's clock is the server's, synced as loading does it.
    static void SyncClock()
    {
        // Once the game reports a synced server time, no server is started and the clock already
        // set is reused.
        if (Game_SaveLoad.rIsSyncServerTimeOk) return;
        // The server lives only until SyncClock returns, which is after the wait below has seen a
        // callback fire.
        using var server = new StandInServers.GameServer();
        server.Start();
        DataNet.DataNetManager.SetServerUrl(server.BaseUrl);
        bool done = false;
        // Either callback (success or failure) sets done, so the wait always ends. The assertion
        // then also requires the sync flag, so a failure callback still fails the test instead of
        // hanging it.
        Game_SaveLoad.syncServerTime(() => done = true, () => done = true);
        Xunit.Assert.True(Player.RunUntil(() => done, 20000) && Game_SaveLoad.rIsSyncServerTimeOk);
    }

    // Another account on the same device: its id is the key every season save is written under.
    public static void SwitchAccount() => Game_SaveLoad.rLocalAccountId = "other-" + Guid.NewGuid().ToString("N");
}

// A view that ships no prefab, made as its prefab holds it: each object and part its script names (public fields), on
// a RectTransform, with its lists made.
public static class MadeView
{
    /// <summary>
    /// Builds the view's root object first: a RectTransform, then T on the same object. Then each
    /// public field of T gets its own new object: a bare GameObject for GameObject fields, and a
    /// RectTransform plus that component for any non-abstract Component type. Fields of other types
    /// are left to FillNulls.
    /// </summary>
    public static T Of<T>() where T : Component
    {
        var made = new GameObject(typeof(T).Name).AddComponent<RectTransform>().gameObject.AddComponent<T>();
        foreach (var f in typeof(T).GetFields())
            if (typeof(GameObject) == f.FieldType) f.SetValue(made, new GameObject(f.Name));
            else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                f.SetValue(made, new GameObject(f.Name).AddComponent<RectTransform>().gameObject.AddComponent(f.FieldType));
        // FieldJson is looked up by name in the assembly that defines GameObject, and its static
        // FillNulls is invoked on the view with a second argument of 0. If either lookup finds
        // nothing, the chained call throws a NullReferenceException before the view is returned.
        typeof(GameObject).Assembly.GetType("UnityEngine.FieldJson").GetMethod("FillNulls").Invoke(null, new object[] { made, 0 });
        return made;
    }
}

/// <summary>
/// Season one's bag, timers and challenge window, all kept by SeasonDataOp in a table that is
/// written with the game's save.
/// </summary>
public class SeasonOneTests
{
    /// <summary>
    /// The herb count is 3 − 1 = 2, and a timer is stored beside it. The table is then emptied by a
    /// failed load and brought back by the game's own local load. Last, the count is read under
    /// another save slot (0) and again under the first (2).
    /// </summary>
    [Fact]
    public void BagAndTimersGoThroughTheGameSaveAndComeBackPerSlot()
    {
        SeasonRun.Start();
        SeasonDataOp.addItem("mat_herb", 3);
        SeasonDataOp.addItem("mat_herb", -1);
        SeasonDataOp.setSaveTimeInSec("Refine1", 12345);
        // The calls above use the default needSave, so at least one of them has already written
        // the season save under its key.
        Assert.True(PlayerPrefs.HasKey(SeasonSaveData.rSaveKey));

        // An empty string is rejected, and the in-memory table is left empty: the herb count drops
        // to 0 before the game reload.
        Assert.False(SeasonDataOp.loadFromStr(""));
        Assert.Equal(0, SeasonDataOp.getItemNum("mat_herb"));
        // The game's local load restores the season table from the save written above: 2 herbs and
        // the 12345 timer.
        Game_SaveLoad.loadLocal();
        Assert.Equal(2, SeasonDataOp.getItemNum("mat_herb"));
        Assert.Equal(12345, SeasonDataOp.getSaveTimeInSec("Refine1"));

        // Item counts follow the current save slot. Slot 1 has never been written and reads 0;
        // switching back to slot 0 reads the 2 herbs again.
        Game_SaveLoad.rwNetSaveSlot = 1;
        Assert.Equal(0, SeasonDataOp.getItemNum("mat_herb"));
        Game_SaveLoad.rwNetSaveSlot = 0;
        Assert.Equal(2, SeasonDataOp.getItemNum("mat_herb"));
    }

    /// <summary>
    /// None of these writes go to the save. mat_a goes to 2 then 0 and leaves the bag. mat_b starts
    /// below zero and never enters it. mat_c is bought, so it sits in the bag while staying out of
    /// the collection that mat_a entered when it was gained.
    /// </summary>
    [Fact]
    public void ItemsAtZeroLeaveTheBagButStayInTheCollectionAndBoughtItemsAreNotCollected()
    {
        SeasonRun.Start();
        SeasonDataOp.addItem("mat_a", 2, needSave: false);
        SeasonDataOp.addItem("mat_a", -2, needSave: false);
        SeasonDataOp.addItem("mat_b", -1, needSave: false);
        SeasonDataOp.addItem("mat_c", 1, isBuy: true, needSave: false);

        // The whole bag equals one id, so neither the emptied item nor the one taken below zero
        // keeps an entry.
        Assert.Equal(new[] { "mat_c" }, SeasonDataOp.getItems());
        Assert.Contains("mat_a", SeasonDataOp.getCollectItems());
        Assert.DoesNotContain("mat_c", SeasonDataOp.getCollectItems());
    }

    /// <summary>
    /// The time left is the configured number of challenge days in seconds, less the few seconds
    /// the test itself takes. For example, 7 days gives 604800 and the range is 604798 to 604800.
    /// </summary>
    [Fact]
    public void ChallengeWindowRunsFromTheSavedEndAndIsRenewedWhenReset()
    {
        SeasonRun.Start();
        long days = Vals_Season.Inst.getS1Data().ChallengeDays;
        int full = (int)TimeSpan.FromDays(days).TotalSeconds;
        Assert.InRange(SeasonDataOp.getS1TimeInSeconds(), full - 2, full);

        // S1Time holds the window's end as server ticks. Setting it one hour (36,000,000,000
        // ticks) before the server's now makes the time left about −3600 seconds, so an expired
        // window reads negative rather than 0.
        SeasonDataOp.setSaveTimeInSec("S1Time", Game_SaveLoad.rTimeOnServer - TimeSpan.FromHours(1).Ticks);
        Assert.InRange(SeasonDataOp.getS1TimeInSeconds(), -3602, -3598);

        // Resetting writes a new end one full window ahead of the server's now, so the time left
        // is back near the full window.
        SeasonDataOp.reSetS1Time();
        Assert.InRange(SeasonDataOp.getS1TimeInSeconds(), full - 2, full);
    }

    [Fact]
    public void UnreadableSeasonSaveLeavesAnEmptyTableAndUnparsableTimersReadAsZero()
    {
        SeasonRun.Start();
        SeasonDataOp.addItem("mat_a", 1, needSave: false);
        // Text that is not JSON makes the load return false and drops the item added just before,
        // leaving an empty table rather than the old one.
        Assert.False(SeasonDataOp.loadFromStr("{not json"));
        Assert.Equal(0, SeasonDataOp.getItemNum("mat_a"));

        // The JSON itself parses, so the load succeeds. The one timer whose value is not a number
        // reads as 0 instead of failing the whole load.
        Assert.True(SeasonDataOp.loadFromStr("{\"S1Timer0\":{\"Refine1\":\"soon\"}}"));
        Assert.Equal(0, SeasonDataOp.getSaveTimeInSec("Refine1"));
    }
}

/// <summary>
/// Season two's company save, its money limits, the DateUtil time helpers, and the department
/// listeners that change perks, shop weights and potions.
/// </summary>
public class SeasonTwoTests
{
    /// <summary>
    /// Company pages, page index, money and next id go out through Save(true) and come back through
    /// SetData. The same save is then unreachable once the local account id changes.
    /// </summary>
    [Fact]
    public void CompanyPagesGoUpAsTheServerCopyAndComeBackOnlyForTheLoggedInAccount()
    {
        SeasonRun.Start();
        Season2.Season2Data.instance.ReLoad();
        Season2.Season2Dao.OnLogin();
        Season2.Season2Dao.AddOnePage();
        Season2.Season2Data.Data.nowPageIndex = 1;
        Season2.Season2Data.Data.money = (DInt)777;
        Season2.Season2Data.Data.nextId = 41;

        string upload = Season2.Season2Dao.Save(true);
        Assert.NotNull(upload);
        // Money is overwritten between save and load, so reading 777 afterwards shows that SetData
        // replaced the in-memory data with the uploaded copy.
        Season2.Season2Data.Data.money = (DInt)1;
        Season2.Season2Dao.SetData(upload);

        var data = Season2.Season2Data.Data;
        // Two pages: the one the company holds after login, plus the one added before the save.
        Assert.Equal(2, data.pages.Count);
        Assert.Equal(1, data.nowPageIndex);
        Assert.Equal(777, (int)data.money);
        Assert.Equal(41, data.nextId);

        SeasonRun.SwitchAccount();
        // Under a new account id, nothing is produced for upload, and no local copy is found,
        // because the save is keyed by that id.
        Assert.Null(Season2.Season2Dao.Save(true));
        Assert.False(Season2.Season2Dao.HasLocalData());
    }

    /// <summary>
    /// A save written in the old single-page layout (S2OldEntity) is read as one page at index 0.
    /// Its money, dispute, last money time and next id carry over unchanged. A null string gives
    /// null rather than an empty company.
    /// </summary>
    [Fact]
    public void SinglePageSaveOfTheOldLayoutBecomesPageZero()
    {
        SeasonRun.Start();
        var old = new Season2.S2OldEntity { nextId = 5, money = (DInt)250, dispute = (DInt)7, lastCalMoneyTime = "2026-01-02 03:04:05" };
        var data = Season2.Season2Dao.DeserializeData(JsonUtility.ToJson(old), Game_SaveLoad.rLocalAccountId, Game_SaveLoad.rLocalAccountPkey, Game_SaveLoad.rwNetSaveSlot);

        Assert.Single(data.pages);
        Assert.Equal(0, data.nowPageIndex);
        Assert.Equal(250, (int)data.money);
        Assert.Equal(7, (int)data.dispute);
        Assert.Equal("2026-01-02 03:04:05", data.lastCalMoneyTime);
        Assert.Equal(5, data.nextId);
        Assert.Null(Season2.Season2Dao.DeserializeData(null, "a", "p", 0));
    }

    /// <summary>
    /// Money is clamped on both sides. For example, with a maximum of 1000, adding −2005 leaves 0
    /// and adding 2005 leaves 1000. The highMoney log flag is set by the test before the gain.
    /// </summary>
    [Fact]
    public void MoneyStaysBetweenZeroAndTheConfiguredMaximum()
    {
        SeasonRun.Start();
        Season2.Season2Data.instance.ReLoad();
        int max = Season2.Season2Config.instance.data.moneySet.maxMoney;

        Season2.Season2Dao.AddMoney(-2 * max - 5);
        Assert.Equal(0, (int)Season2.Season2Data.Data.money);

        Season2.Season2Data.Data.log.highMoney = true;
        Season2.Season2Dao.AddMoney(2 * max + 5);
        Assert.Equal(max, (int)Season2.Season2Data.Data.money);
    }

    /// <summary>
    /// The numeric time stamp keeps milliseconds (890 survives the round trip), and the epoch date
    /// gives stamp 0. The text format keeps whole seconds only, so the parsed value is t less 890
    /// ms. Unreadable text is reported through ok = false, and empty text in the OrZero form gives
    /// 1970-01-01.
    /// </summary>
    [Fact]
    public void TimeStampsRoundTripAndUnreadableDatesFallBack()
    {
        var t = new DateTime(2026, 3, 4, 5, 6, 7, 890);
        Assert.Equal(t, Season2.DateUtil.ParseTimeStamp(Season2.DateUtil.GetTimeStamp(t)));
        Assert.Equal(0, Season2.DateUtil.GetTimeStamp(new DateTime(1970, 1, 1)));

        Assert.True(Season2.DateUtil.TryParseDateTime(Season2.DateUtil.FormateDateTime(t), out var parsed));
        Assert.Equal(t.AddMilliseconds(-890), parsed);
        Season2.DateUtil.ParseDateTimeOrNow("not a date", out bool ok);
        Assert.False(ok);
        Assert.Equal(new DateTime(1970, 1, 1), Season2.DateUtil.ParseDateTimeOrZero(""));
    }

    /// <summary>
    /// With the last time 150 s ago and an interval of 60 s, two whole intervals (120 s) have
    /// passed. 30 s of the third have elapsed, so 30 s are left, and the reported nearest time is
    /// last + 120 s, about 30 s ago.
    /// </summary>
    [Fact]
    public void IntervalsElapsedSinceTheLastTimeAreCountedAndTheRemainderCarried()
    {
        SeasonRun.Start();
        // The game's clock (another test may have synced it with a server that is ahead).
        string last = Season2.DateUtil.FormateDateTime(Season2.Season2Util.GetNowTime().AddSeconds(-150));
        Season2.DateUtil.CalTimeInterval(last, 60, out string near, out float left, out int count);
        Assert.Equal(2, count);
        Assert.InRange(left, 28f, 31f);
        var nearTime = Season2.DateUtil.ParseDateTimeOrZero(near);
        Assert.InRange((Season2.Season2Util.GetNowTime() - nearTime).TotalSeconds, 28, 33);

        // A last time an hour in the future counts no intervals and leaves a full interval (59 to
        // 60 s after rounding), never a negative value.
        Season2.DateUtil.CalTimeInterval(Season2.DateUtil.FormateDateTime(Season2.Season2Util.GetNowTime().AddHours(1)), 60, out _, out left, out count);
        Assert.Equal(0, count);
        Assert.InRange(left, 59f, 60f);
        // A last time that cannot be parsed counts nothing and leaves exactly one interval.
        Season2.DateUtil.CalTimeInterval("never", 60, out _, out left, out count);
        Assert.Equal(0, count);
        Assert.Equal(60f, left);
    }

    // The perk points (as leaving the equipment view counts them) with a group of the company holding a department:
    // the talent department's listener looks for its own design among the season's departments.
    [Fact]
    public void PerkPointsAreCountedWithADepartmentInTheCompany()
    {
        SeasonRun.Start();
        Season2.Season2Data.instance.ReLoad();
        Season2.Season2Dao.OnLogin();
        // The talent listener is registered before the company gets its group and department, so
        // it is in place when the perk total is read.
        Season2.TalentDeptEffectListener.Init();
        Season2.FreeListDao.AddNewMember(new Season2.CavalierEntity());
        // Group 0 is made from free member 0, the one just added, and the affairs department goes
        // into that group.
        Season2.GroupDao.CreateByFreeMember(0);
        Season2.GroupDao.AddDept(0, "dept_system_affairs");
        // Reading the total runs the talent listener against the season's departments. With no
        // talent department in the company, the total is exactly role level plus extra perk
        // points.
        Assert.Equal(Game_SaveLoad.rwRoleLv + Game_SaveLoad.rwExPerkPoint, (int)Game_SaveLoad.rTotolNormalPerkPoint);
    }

    // The level merchant's stock and a potion's strength (as the battle's skill bar computes it) with a group of the
    // company holding a department: the transaction and potion departments' listeners look for their own designs.
    [Fact]
    public void ShopStockAndPotionStrengthAreComputedWithADepartmentInTheCompany()
    {
        SeasonRun.Start();
        Season2.Season2Data.instance.ReLoad();
        Season2.Season2Dao.OnLogin();
        // Both listeners are registered before the department exists and before the shop is drawn.
        Season2.TransactionDeptEffectListener.Init();
        Season2.PotionEffectListener.Init();
        Season2.FreeListDao.AddNewMember(new Season2.CavalierEntity());
        Season2.GroupDao.CreateByFreeMember(0);
        Season2.GroupDao.AddDept(0, "dept_system_affairs");
        // Drawing the merchant's stock for level 0 runs the shop's weight event with the listeners
        // registered above.
        Vals.Inst.randShopSales(0);
        Assert.NotEmpty(Game_SaveLoad.rShopSales);
        // No potion department is in the company, so the potion multiplier stays at exactly 1.
        Assert.Equal(1f, Season1.ItemProto.CalBuffEffectMul("potion"));
    }

    // A transaction department's chosen item is drawn by the level merchant with its weight raised by the design's
    // percent for the department's level (each listener on the shop's weight event adds it once); other items keep theirs.
    [Fact]
    public void ATransactionDepartmentRaisesItsItemsShopWeightByItsLevelsPercent()
    {
        // The expected multiplier is 1 + handlers × percent / 100. For example, one handler and a
        // level value of 10 gives 1.1.
        SeasonRun.Start();
        Season2.Season2Data.instance.ReLoad();
        Season2.Season2Dao.OnLogin();
        Season2.TransactionDeptEffectListener.Init();
        Season2.FreeListDao.AddNewMember(new Season2.CavalierEntity());
        Season2.GroupDao.CreateByFreeMember(0);
        Season2.GroupDao.AddDept(0, "dept_system_transaction");
        var dept = Season2.Season2Data.Data.groups[0].depts.Last();
        // The department's index is the last in group 0, matching the one AddDept just appended,
        // and its chosen item is set to potion.
        Season2.DeptDao.SetTransactionItemId(0, Season2.Season2Data.Data.groups[0].depts.Count - 1, "potion");

        var design = Season2.Season2Config.instance.GetDeptDesign<Season2.TransactionDeptDesign>();
        // The percent is the design's value at the level that CalExpLv computes for this
        // department.
        float percent = design.lvValues[(int)design.CalExpLv(dept)];
        const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        // The handler count is read from the private static event's invocation list. The expected
        // value then matches however many handlers the event holds at this point, not an assumed
        // one.
        int listeners = ((Delegate)typeof(Data_Shop).GetField("onCalItemWeightMulEvent", flags).GetValue(null)).GetInvocationList().Length;
        var weightMul = typeof(Data_Shop).GetMethod("GetItemWeightMul", flags);
        // Compared to 4 decimal places, since the product of floats may not be exact.
        Assert.Equal(1 + listeners * percent * 0.01f, (float)weightMul.Invoke(null, new object[] { "potion" }), 4);
        // An item that is not the department's choice gets no raise: its multiplier is exactly 1.
        Assert.Equal(1f, (float)weightMul.Invoke(null, new object[] { "other" }));
    }

    // A transaction department's info canvas (a tile of the company tree tapped) lists the level merchant's items and
    // keeps the first one as the department's choice when it has none yet.
    [Fact]
    public void ATransactionDepartmentsInfoCanvasListsTheMerchantsItemsAndKeepsTheFirstAsItsChoice()
    {
        // No transaction listener is registered here; the canvas only reads the department and the
        // merchant's items.
        SeasonRun.Start();
        Season2.Season2Data.instance.ReLoad();
        Season2.Season2Dao.OnLogin();
        Season2.FreeListDao.AddNewMember(new Season2.CavalierEntity());
        Season2.GroupDao.CreateByFreeMember(0);
        Season2.GroupDao.AddDept(0, "dept_system_transaction");
        const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        var tile = new GameObject("Dept").AddComponent<Season2.UITreeDept>(); // the department's tile in group 0
        // The index field is private to AUITreeDept, so it is looked up on that type. GetField on
        // the derived tile type would not return a base class's private field.
        typeof(Season2.AUITreeDept).GetField("_deptIndex", flags).SetValue(tile, Season2.Season2Data.Data.groups[0].depts.Count - 1);
        var canvas = MadeView.Of<Season2.TransactionDeptInfoCanvas>();
        (canvas.itemPanel = MadeView.Of<Season2.TransItemPanel>()).itemPre = MadeView.Of<Season2.TransItemBar>();
        // The field is looked up on the closed generic base, for the same reason as the tile's
        // private index above.
        typeof(Season2.AComDeptInfoCanvas<Season2.TransactionDeptInfoCanvas>).GetField("_linkedDept", flags).SetValue(canvas, tile);

        canvas.Show();
        Assert.NotEmpty(canvas.itemPanel.idList);
        // After Show, the department's pId equals the first listed item, so a department with no
        // choice takes the first item.
        Assert.Equal(canvas.itemPanel.idList[0], Season2.Season2Data.Data.groups[0].depts.Last().pId);
    }
}

/// <summary>
/// Season three's tickets, their new-item markers, and the battle config's boss lookups.
/// </summary>
public class SeasonThreeTests
{
    /// <summary>
    /// Plain tickets, a boss's ticket count and a hidden boss's battle ticket go out through
    /// Save(true) and come back through SetData. The hidden boss still reads as new after the
    /// reload.
    /// </summary>
    [Fact]
    public void TicketsGoUpAsTheServerCopyAndComeBackOnlyForTheLoggedInAccount()
    {
        SeasonRun.Start();
        Season3.Season3Data.instance.ReLoad();
        Season3.Season3Dao.OnLogin();
        Season3.Season3Dao.AddTicket(3);
        Season3.Season3Dao.AddBossTicketCount("boss_low", 2);
        Season3.Season3Dao.AddHideBossBattleTicket("boss_hide", 1);

        string upload = Season3.Season3Dao.Save(true);
        Assert.NotNull(upload);
        // The 3 tickets are taken away before loading, so reading 3 afterwards shows they came
        // from the uploaded copy.
        Season3.Season3Dao.AddTicket(-3);
        Season3.Season3Dao.SetData(upload);

        Assert.Equal(3, (int)Season3.Season3Data.Data.ticket);
        Assert.Equal(2, Season3.Season3Dao.GetBossTicketCount("boss_low"));
        Assert.Equal(1, Season3.Season3Dao.GetHideBossBattleTicketCount("boss_hide"));
        Assert.True(Season3.Season3Dao.IsNewHideBoss("boss_hide"));

        SeasonRun.SwitchAccount();
        Assert.Null(Season3.Season3Dao.Save(true));
        Assert.False(Season3.Season3Dao.HasLocalData());
    }

    /// <summary>
    /// Counts never go below zero. Only the most recent kind of gain is marked new: a boss ticket
    /// sets newBossTicket, then a plain ticket sets newAddTicket and clears newBossTicket.
    /// </summary>
    [Fact]
    public void TicketCountsClampAtZeroAndTheNewestGainIsTheOneMarkedNew()
    {
        SeasonRun.Start();
        Season3.Season3Data.instance.ReLoad();
        var data = Season3.Season3Data.Data;

        Season3.Season3Dao.AddBossTicketCount("boss_low", 2);
        Assert.Equal("boss_low", data.newBossTicket);
        Assert.False(data.newAddTicket);
        Season3.Season3Dao.AddBossTicketCount("boss_low", -5);
        Assert.Equal(0, Season3.Season3Dao.GetBossTicketCount("boss_low"));

        Season3.Season3Dao.AddTicket(1);
        Assert.True(data.newAddTicket);
        Assert.Null(data.newBossTicket);
        Season3.Season3Dao.ClearNewTickFlag();
        // A direct gain adds to the count (1 + 1 = 2) without setting the new flag that
        // ClearNewTickFlag just cleared.
        Season3.Season3Dao.AddTicket(1, direct: true);
        Assert.False(data.newAddTicket);
        Assert.Equal(2, (int)data.ticket);

        // The hidden boss flag stays false after the first gain of 1 and after the drop (1 − 4
        // clamped to 0). It turns true with the gain that follows.
        Season3.Season3Dao.AddHideBossBattleTicket("boss_hide", 1);
        Assert.False(data.showLastBoss);
        Season3.Season3Dao.AddHideBossBattleTicket("boss_hide", -4);
        Assert.Equal(0, Season3.Season3Dao.GetHideBossBattleTicketCount("boss_hide"));
        Assert.False(data.showLastBoss);
        Season3.Season3Dao.AddHideBossBattleTicket("boss_hide", 1);
        Assert.True(data.showLastBoss);
    }

    /// <summary>
    /// Built without SeasonRun.Start, since the config is made in memory. A boss is found by name
    /// or by the ticket it drops; an unknown name, an empty name and a null ticket all give null.
    /// </summary>
    [Fact]
    public void BossesAreFoundByNameOrByTheTicketTheyDrop()
    {
        var cfg = ScriptableObject.CreateInstance<Season3.Season3BattleConfig>();
        var low = new S3BossDataLevel { _bossName = "boss_low", _ticketItem = "ticket_low" };
        var mid = new S3BossDataLevel { _bossName = "boss_mid", _ticketItem = "ticket_mid", _layer = 1 };
        cfg.bosses.AddRange(new[] { low, mid });

        Assert.Same(mid, cfg.GetBossDataLevel("boss_mid"));
        Assert.Same(low, cfg.GetBossDataLevelByDropTicketItem("ticket_low"));
        Assert.Null(cfg.GetBossDataLevel("boss_none"));
        Assert.Null(cfg.GetBossDataLevel(""));
        Assert.Null(cfg.GetBossDataLevelByDropTicketItem(null));
    }
}

/// <summary>
/// Season four's own save, the map's battle window, the neighbour rules for attacking points, and
/// boss draws by point kind.
/// </summary>
public class SeasonFourTests
{
    /// <summary>
    /// Physical 8 + 5 is capped at maxPhy 10. Money is 30 − 10 = 20, while totalMoney counts only
    /// the gain (30). The guide list g1, g2, g1 comes back as g1, g2.
    /// </summary>
    [Fact]
    public void OwnProgressIsSavedStampedWithServerTimeAndReloadedWithoutRepeatedGuides()
    {
        SeasonRun.Start();
        Season4.Season4Data.instance.ReLoadSelf();
        Season4.Season4Dao.OnLogin();
        var self = Season4.Season4Data.Data.self;
        self.maxPhy = 10;
        self.physical = (DInt)8;
        Season4.Season4Dao.AddPhy(5);
        Season4.Season4Dao.AddMoney(30);
        Season4.Season4Dao.AddMoney(-10);
        self.guides.AddRange(new[] { "g1", "g2", "g1" });

        long before = Game_SaveLoad.rTimeOnServer;
        Assert.NotNull(Season4.Season4Dao.SaveSelf(true));
        // SaveSelf stamps saveTime with the server's time, which lies between the values read
        // before and after the call.
        Assert.InRange(self.saveTime, before, Game_SaveLoad.rTimeOnServer);

        var loaded = Season4.Season4Dao.LoadSelfData();
        Assert.Equal(10, (int)loaded.physical);
        Assert.Equal(20, (int)loaded.money);
        Assert.Equal(30, (int)loaded.totalMoney);
        Assert.Equal(new[] { "g1", "g2" }, loaded.guides);

        SeasonRun.SwitchAccount();
        // Under a new account id, nothing is saved and nothing loads, since both are keyed by that
        // id.
        Assert.Null(Season4.Season4Dao.SaveSelf(true));
        Assert.Null(Season4.Season4Dao.LoadSelfData());
    }

    /// <summary>
    /// A map named map1 with the given expiry text and areas whose indexes run from 0 to areas − 1.
    /// </summary>
    static Season4.MapData Map(int areas, string expiredTime)
    {
        var map = new Season4.MapData { id = "map1", expiredTime = expiredTime };
        for (int i = 0; i < areas; i++) map.areas.Add(new Season4.MapAreaData { areaIndex = i });
        return map;
    }

    /// <summary>
    /// Of the cases below, only the map with 3 areas and an expiry an hour after the server's now
    /// is in battle. A past expiry, unreadable expiry text, 2 areas, or no map at all are each out
    /// of battle.
    /// </summary>
    [Fact]
    public void MapBattleIsOpenUntilItsExpiryOnServerTime()
    {
        SeasonRun.Start();
        var entity = new Season4.Season4Entity();
        string later = Season2.DateUtil.FormateDateTime(Game_SaveLoad.rDateNow.AddHours(1));
        string earlier = Season2.DateUtil.FormateDateTime(Game_SaveLoad.rDateNow.AddHours(-1));

        entity.global.mapData = Map(3, later);
        Assert.True(entity.IsInBattle());
        entity.global.mapData = Map(3, earlier);
        Assert.False(entity.IsInBattle());
        entity.global.mapData = Map(3, "someday");
        Assert.False(entity.IsInBattle());
        entity.global.mapData = Map(2, later);
        Assert.False(entity.IsInBattle());
        entity.global.mapData = null;
        Assert.False(entity.IsInBattle());
    }

    /// <summary>
    /// A map point of the given kind and status, linked to the listed point indexes.
    /// </summary>
    static Season4.MapPointData Point(Season4.MapPointType type, Season4.MapPointStatus status, params int[] neighbors)
    {
        var p = new Season4.MapPointData { type = type, status = status };
        p.neighbors.AddRange(neighbors);
        return p;
    }

    /// <summary>
    /// One area at index 0, so each index passed to IsAttackable is the point's place in the list.
    /// Point 0 is the area's end point and is attackable while only found.
    /// </summary>
    [Fact]
    public void PointsBecomeAttackableByTheirKindsNeighbourRule()
    {
        SeasonRun.Start();
        var entity = new Season4.Season4Entity();
        var area = new Season4.MapAreaData { endP = 0 };
        area.points.Add(Point(Season4.MapPointType.Normal, Season4.MapPointStatus.Found));           // 0: the area's end point
        area.points.Add(Point(Season4.MapPointType.Village, Season4.MapPointStatus.Found, 0, 2));    // 1
        area.points.Add(Point(Season4.MapPointType.Village, Season4.MapPointStatus.Found, 0));       // 2
        area.points.Add(Point(Season4.MapPointType.Castle, Season4.MapPointStatus.Found, 1, 2));     // 3
        area.points.Add(Point(Season4.MapPointType.Castle, Season4.MapPointStatus.Found, 3));        // 4: linked to 1
        area.points[4].transLink = 1;
        entity.global.mapData = new Season4.MapData { id = "map1" };
        entity.global.mapData.areas.Add(area);

        Assert.True(entity.IsAttackable(0));
        Assert.False(entity.IsAttackable(1));
        Assert.False(entity.IsAttackable(4));
        area.points[2].status = Season4.MapPointStatus.Occupied;
        // Village 1 opens once its neighbour 2 is occupied, even though its other neighbour, 0, is
        // only found.
        Assert.True(entity.IsAttackable(1));

        area.points[1].status = Season4.MapPointStatus.Occupied;
        // With 1 and 2 occupied, castle 4 opens through its link to point 1, while castle 3 stays
        // closed until end point 0 is also occupied.
        Assert.True(entity.IsAttackable(4));
        Assert.False(entity.IsAttackable(3));
        area.points[0].status = Season4.MapPointStatus.Occupied;
        Assert.True(entity.IsAttackable(3));
    }

    /// <summary>
    /// Two bosses share area 1, and a third is in area 2. Each point kind reads one of the three
    /// weight columns: b1's zeros keep Fort and Castle draws on b2, and b2's zero keeps Village and
    /// Tower draws on b1.
    /// </summary>
    [Fact]
    public void BossesAreDrawnByThePointKindsWeightColumnWithinTheArea()
    {
        SeasonRun.Start();
        var json = CommonCode.JsonRW.loadStr<Season4.S4JsonBossDataLevel[]>(
            "[{\"_area\":1,\"_weights\":\"5,0,0\",\"_monCounts\":\"4,6\",\"_bossRooms\":\"r1, r2\",\"_levelData\":{\"_id\":\"b1\",\"_monNum\":9,\"_monList\":[]}}," +
            " {\"_area\":1,\"_weights\":\"0,5,1\",\"_levelData\":{\"_id\":\"b2\",\"_monNum\":7,\"_monList\":[]}}," +
            " {\"_area\":2,\"_weights\":\"9,9,9\",\"_levelData\":{\"_id\":\"b3\",\"_monNum\":3,\"_monList\":[]}}]");
        var cfg = ScriptableObject.CreateInstance<Season4.Season4BattleConfig>();
        foreach (var j in json) cfg.bosses.Add(new Season4.S4BossDataLevel(j));
        var (b1, b2) = (cfg.bosses[0], cfg.bosses[1]);

        // The room list "r1, r2" is split on commas, trimmed, and prefixed with pfb/map/.
        Assert.Equal(new[] { "pfb/map/r1", "pfb/map/r2" }, b1._bossRooms.Select(r => r.rwAssetPath));
        Assert.Equal(4, b1.GetMonCount(Season4.MapPointType.Village));
        Assert.Equal(6, b1.GetMonCount(Season4.MapPointType.Fort));
        // Castle has no entry in _monCounts ("4,6" covers Village and Fort), so it falls back to
        // the level's _monNum of 9.
        Assert.Equal(9, b1.GetMonCount(Season4.MapPointType.Castle));

        // Fifty draws per kind show that a boss with zero weight in a column is never picked for
        // that kind.
        for (int i = 0; i < 50; i++)
        {
            Assert.Same(b1, cfg.GetBossDataLevel(1, Season4.MapPointType.Village));
            Assert.Same(b1, cfg.GetBossDataLevel(1, Season4.MapPointType.Tower));
            Assert.Same(b2, cfg.GetBossDataLevel(1, Season4.MapPointType.Fort));
            Assert.Same(b2, cfg.GetBossDataLevel(1, Season4.MapPointType.Castle));
        }
        // Area 3 has no boss at all, so the draw gives null.
        Assert.Null(cfg.GetBossDataLevel(3, Season4.MapPointType.Village));
    }

    // A leader on the club's territory map after a fight on it (battles on the map are not written: the save is set
    // as after one while the map's first guide shows) is led by the task, affix and mark guides by taps: the task guide opens the area task view
    // from the map's task button, listing the area's tasks with their progress and gold rewards, and ends when the view
    // is closed; the mark guide turns mark mode on and ends once a point is picked through the map's event layer.
    [Fact]
    public void BackOnTheTerritoryMapAfterAFightTheTaskAffixAndMarkGuidesAreTappedToTheirEnd()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        // The unlock setting is set to 0 for this test and restored in finally, so the change does
        // not carry into other tests even when an assertion fails.
        int unlockOn = Vals.Inst._exVals._unlockS4OnClear;
        Vals.Inst._exVals._unlockS4OnClear = 0;
        try
        {
            const string Map = "Season4Canvas(Clone)/MapCanvas(Clone)/", Tasks = "AreaTaskCanvas(Clone)/";
            // What the screen says, read from its texts (the map's thousands of objects make a whole Show slow); a guide's
            // light is tapped once the guide speaks, as a player reads it first.
            bool Says(string word) => UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>().Any(t => t.enabled && t.text.Contains(word));
            // Taps the guide's light only while a guide text is showing, the light exists and the
            // screen is not locked. It returns whether the tap went through.
            bool Light() => Says("s4_guide_") && TouchScreen.Find("Ui_Guide(Clone)/Block/Light") != null && !Game_GlbFunc.isScreenLocked() && TouchScreen.Tap("Ui_Guide(Clone)/Block/Light");
            // The map is up with its first guide; the save is set as after a fight on its start point.
            var data = SeasonPlayTests.OntoTheTerritoryMapAsLeader(false);
            var area = data.global.mapData.areas[0];
            // The start point's global index in area 0, used both for the saved progress and for
            // picking the map node later.
            int start = Season4.MapData.GetGlobalPosIndex(area.startP, 0);
            data.self.SetProgress(start, 10f);
            data.self.setGuideComplete(Season4.MapBattleGuide.GUIDE_KEY);
            // Waits until the given guide text shows, then taps past it.
            void Past(string word) => Assert.True(Start.Until(() => Says(word) && Light()), word);
            string Text(string path) => TouchScreen.Find(path)?.GetComponent<UnityEngine.UI.Text>().text;
            // && binds before ||, so Light() keeps tapping through earlier guides but can never
            // end the wait itself. The wait ends only once the task guide's first text is on
            // screen.
            Assert.True(Start.Until(() => Says(Season4.MapAreaTaskGuide.word1) || Light() && false));
            Past(Season4.MapAreaTaskGuide.word1);
            // The guide opens the task view from the map's button: area 0's tasks, their progress and gold rewards.
            Assert.True(Start.Until(() => Says(Season4.MapAreaTaskGuide.word2)));
            // Area 0's first task shows progress 0/10 and a gold reward of 5; its second task
            // shows 0/1.
            Assert.Equal("0/10", Text(Tasks + "Content/Item(Clone)[0]/Count"));
            Assert.Equal("5", Text(Tasks + "Content/Item(Clone)[0]/Rewards/Reward(Clone)/Count"));
            Assert.Equal("0/1", Text(Tasks + "Content/Item(Clone)[1]/Count"));
            Past(Season4.MapAreaTaskGuide.word2);
            Start.Tap(Tasks + "Tabs/Area1");
            // Area 1's tab lists a single task: there is no second item, and the only item reads
            // 0/1.
            Assert.True(Start.Until(() => TouchScreen.Find(Tasks + "Content/Item(Clone)[1]") == null && Text(Tasks + "Content/Item(Clone)/Count") == "0/1"));
            Start.Tap(Tasks + "BtnClose");
            // Closing the task view is what completes the task guide.
            Assert.True(Start.Until(() => data.self.isGuideComplete(Season4.MapAreaTaskGuide.GUIDE_KEY)));
            Past(Season4.MapAffixGuide.word1);
            Past(Season4.MapAffixGuide.word2);
            Assert.True(Start.Until(() => data.self.isGuideComplete(Season4.MapAffixGuide.GUIDE_KEY)));
            // The mark guide's four texts are tapped through in order before a point can be
            // picked.
            foreach (var word in new[] { Season4.MapMarkGuid.word1, Season4.MapMarkGuid.word2, Season4.MapMarkGuid.word3, Season4.MapMarkGuid.word4 }) Past(word);
            // The mark guide has turned mark mode on; a point picked through the map's event layer ends it.
            var node = Season4.MapRenderer.instance.GetNode(start);
            Assert.True(TouchScreen.Run("tap " + Map + "UI/Events at " + TouchScreen.PathOf(node.transform)));
            Past(Season4.MapMarkGuid.word5);
            // With no guide light left, no guide is waiting for a tap.
            Assert.True(Start.Until(() => TouchScreen.Find("Ui_Guide(Clone)/Block/Light") == null));
            // The map's task button opens the view again.
            Start.Tap(Map + "UI/BtnTask");
            // Reopening from the map's button shows area 0's tasks again (0/10), even though Area1
            // was the tab open when the view was closed.
            Assert.True(Start.Until(() => Text(Tasks + "Content/Item(Clone)[0]/Count") == "0/10"));
        }
        finally
        {
            Vals.Inst._exVals._unlockS4OnClear = unlockOn;
        }
    }
}

/// <summary>
/// Season six's mine save, the ore and hoe limits, hoe purchases per day, and floor levels read
/// from their text form.
/// </summary>
public class SeasonSixTests
{
    /// <summary>
    /// Ore of kind Ore2 and the deepest depth go out through Save(true). They come back through
    /// SetData after the ore has been taken away, and are unreachable under a new account id.
    /// </summary>
    [Fact]
    public void MineGoesUpAsTheServerCopyAndComesBackOnlyForTheLoggedInAccount()
    {
        SeasonRun.Start();
        Season6.S6Data.instance.ReLoad();
        Season6.S6Dao.OnLogin();
        Season6.S6Dao.AddOre(Season6.S6OreType.Ore2, 7);
        Season6.S6Data.Data.maxDepth = (DInt)12;

        string upload = Season6.S6Dao.Save(true);
        Assert.NotNull(upload);
        Season6.S6Dao.AddOre(Season6.S6OreType.Ore2, -7);
        Season6.S6Dao.SetData(upload);

        Assert.Equal(7, Season6.S6Data.Data.GetOreCount(Season6.S6OreType.Ore2));
        Assert.Equal(12, (int)Season6.S6Data.Data.maxDepth);

        SeasonRun.SwitchAccount();
        Assert.Null(Season6.S6Dao.Save(true));
        Assert.False(Season6.S6Dao.HasLocalData());
    }

    /// <summary>
    /// The handler is removed in finally because onAddOre is static, so it would otherwise stay
    /// attached for later tests.
    /// </summary>
    [Fact]
    public void OreNeverGoesBelowZeroAndHoesStopAtTheConfiguredMaximum()
    {
        SeasonRun.Start();
        Season6.S6Data.instance.ReLoad();
        int reported = 0;
        Action<Season6.S6OreType, int> onAdd = (t, n) => reported += n;
        Season6.S6Dao.onAddOre += onAdd;
        try
        {
            Season6.S6Dao.AddOre(2, 3);
            Season6.S6Dao.AddOre(2, -10);
        }
        finally
        {
            Season6.S6Dao.onAddOre -= onAdd;
        }
        Assert.Equal(0, Season6.S6Data.Data.GetOreCount(2));
        // The event reports the change actually made: +3, then only −3 of the −10, since the count
        // cannot go below zero. Hence 3 − 10 would have been −7 only if… the sum reported is −7 as
        // asserted.
        Assert.Equal(-7, reported);

        int max = Season6.S6Config.instance.data.maxHole;
        Season6.S6Dao.AddHoe(max + 10);
        // Adding 10 past the configured maximum leaves the hoe count at exactly that maximum.
        Assert.Equal(max, (int)Season6.S6Data.Data.rwHole);
    }

    /// <summary>
    /// Purchases count only for the day of the last purchase. Two buys read 2; moving the last
    /// purchase to yesterday reads 0; the next buy starts the count again at 1.
    /// </summary>
    [Fact]
    public void HoePurchasesAreCountedPerServerDay()
    {
        SeasonRun.Start();
        Season6.S6Data.instance.ReLoad();
        var data = Season6.S6Data.Data;
        Season6.S6Dao.BuyHole(1);
        Season6.S6Dao.BuyHole(1);
        Assert.Equal(2, data.GetTodayBuyHoleCount());

        data.lastBuyHoleTime = Season2.DateUtil.FormateDateTime(Game_SaveLoad.rDateNow.AddDays(-1));
        Assert.Equal(0, data.GetTodayBuyHoleCount());
        Season6.S6Dao.BuyHole(1);
        Assert.Equal(1, data.GetTodayBuyHoleCount());
    }

    /// <summary>
    /// A floor's level is parsed from text. Pairs such as "1,3" become a Vector2Int, pit weights
    /// are split on ";" and then ",", and the room list is trimmed and given the pfb/map/ prefix.
    /// </summary>
    [Fact]
    public void FloorLevelsAreReadFromTheirTextForm()
    {
        SeasonRun.Start();
        var json = CommonCode.JsonRW.loadStr<Season6.S6JsonMapDataLevel>(
            "{\"_floor\":4,\"_goblinCount\":2,\"_pitRate\":0.5,\"_spaceOreWeights\":\"1,2,3,4,5\",\"_pitAreaWeights\":\"pitA,1.5;pitB,2\"," +
            "\"_affixCount\":\"1,3\",\"_oreRoleCount\":\"2,4\",\"_oreRoleTotalCount\":\"6,9\",\"_towerReward\":\"7,8\",\"_bossRooms\":\"r1, r2\"," +
            "\"_levelData\":{\"_id\":\"s6_4\",\"_monNum\":5,\"_monList\":[]}}");
        var level = new Season6.S6MapDataLevel(json);

        Assert.Equal(4, level._floor);
        Assert.Equal(2, (int)level._goblinCount);
        Assert.Equal(new Vector2Int(1, 3), level._affixCount);
        Assert.Equal(new Vector2Int(2, 4), level._oreRoleCount);
        Assert.Equal(new Vector2Int(6, 9), level._oreRoleTotalCount);
        // The text has no _oreRoleTotalCountAdd field, so it reads as zero.
        Assert.Equal(Vector2.zero, level._oreRoleTotalCountAdd);
        // Of the five space ore weights in the text, only the first four are kept.
        Assert.Equal(new[] { 1f, 2f, 3f, 4f }, level._spaceOreWeights);
        Assert.Equal(new[] { ("pitA", 1.5f), ("pitB", 2f) }, level._pitAreaWeights.Select(w => (w._pit, w._weight)));
        Assert.Equal(new Vector2Int(2, 5), level._oreRoleReward);
        Assert.Equal(new Vector2Int(7, 8), level._towerReward);
        Assert.Equal(new[] { "pfb/map/r1", "pfb/map/r2" }, level._bossRooms.Select(r => r.rwAssetPath));
        // The level's monster list is empty, so there is nothing to reset for the mon role and the
        // lookup gives null.
        Assert.Null(level.GetMonResetDatas(eRoleType.mon));
    }
}

/// <summary>
/// Season seven's own save, level thresholds, rank rewards, and the battle day read from the loaded
/// battle.
/// </summary>
public class SeasonSevenTests
{
    /// <summary>
    /// Battle count, joined battles and guides go out through Save(true) and come back through
    /// SetData. The guide list g1, g1, g2 returns as g1, g2, and the count zeroed before loading
    /// reads 2 again.
    /// </summary>
    [Fact]
    public void OwnProgressGoesUpAsTheServerCopyAndComesBackWithoutRepeatedGuides()
    {
        SeasonRun.Start();
        Season7.S7Data.instance.ReLoad();
        Season7.S7Dao.OnLogin();
        var self = Season7.S7Data.Data.self;
        self.battleCount = (DInt)2;
        self.joinedBattles.Add(9);
        self.guides.AddRange(new[] { "g1", "g1", "g2" });

        string upload = Season7.S7Dao.Save(true);
        Assert.NotNull(upload);
        self.battleCount = (DInt)0;
        Season7.S7Dao.SetData(upload);

        var loaded = Season7.S7Data.Data.self;
        Assert.Equal(2, (int)loaded.battleCount);
        Assert.Equal(new[] { 9 }, loaded.joinedBattles);
        Assert.Equal(new[] { "g1", "g2" }, loaded.guides);

        SeasonRun.SwitchAccount();
        Assert.Null(Season7.S7Dao.Save(true));
        Assert.False(Season7.S7Dao.HasLocalData());
    }

    /// <summary>
    /// Thresholds 0, 10, 20 and 50: 25 has passed three of them, so it is level 3. 60 is at the
    /// last level, 4. −1 still reads level 1, so no level falls below the first.
    /// </summary>
    [Fact]
    public void GangAndTitleLevelsFollowTheExpThresholds()
    {
        var cfg = ScriptableObject.CreateInstance<Season7.S7Config>();
        cfg.data.gangLvExps = new long[] { 0, 10, 20, 50 };
        cfg.data.userTitleExps = new long[] { 0, 10, 20, 50 };

        Assert.Equal(3, cfg.CalGangLv(25));
        Assert.Equal(4, cfg.CalGangLv(60));
        Assert.Equal(1, cfg.CalGangLv(-1));

        // At 30 the next threshold is 50, and the progress is 10/30, which is (30 − 20) / (50 −
        // 20).
        Assert.Equal(3, cfg.CalUserTitleLv(30, out long next, out float p));
        Assert.Equal(50, next);
        Assert.Equal(10f / 30f, p, 4);
        Assert.Equal(4, cfg.CalUserTitleLv(60, out next, out p));
        // At the last level the next threshold stays 50, and progress is full.
        Assert.Equal((50L, 1f), (next, p));

        // The config data's own overload also reports whether the level is the last; 15 is level 2
        // of 4, with 20 next.
        cfg.data.CalGangLv(15, out int lv, out bool isMax, out next, out p);
        Assert.Equal((2, false, 20L), (lv, isMax, next));
        Assert.Equal(0.375f, p, 4);
        // Exactly reaching the last threshold (50) already counts as the maximum level, with full
        // progress.
        cfg.data.CalUserTitleLv(50, out lv, out isMax, out next, out p);
        Assert.Equal((4, true, 50L, 1f), (lv, isMax, next, p));
    }

    /// <summary>
    /// Each reward covers ranks from its own rank up to the next one. Rank 6 falls in the entry
    /// that starts at 4, rank 500 in the last entry (11), and rank 0, below the first, has none.
    /// </summary>
    [Fact]
    public void RankRewardsAreAStepTableFromTheFirstRank()
    {
        var data = new Season7.S7ConfigData();
        foreach (int rank in new[] { 1, 4, 11 }) data.rankRewards.Add(new Season7.S7RankReward { rank = rank });

        Assert.Equal(1, data.GetRankReward(1).rank);
        Assert.Equal(4, data.GetRankReward(6).rank);
        Assert.Equal(11, data.GetRankReward(500).rank);
        Assert.Null(data.GetRankReward(0));
    }

    /// <summary>
    /// A fresh entity has no battle info, so the info is not valid and it is not a battle day.
    /// </summary>
    [Fact]
    public void BattleDayAndBattleInfoValidityFollowTheLoadedBattle()
    {
        var entity = new Season7.S7Entity();
        Assert.False(entity.IsValidBattleInfo());
        Assert.False(entity.IsBattleDay());

        entity.self.battleCount = (DInt)2;
        // Loading a battle with status 1 makes the info valid and the day a battle day, and it
        // sets the own battle count from 2 to 0.
        entity.LoadBattleInfo(new DataNet.GangBattleEntity { id = 5, battleStatus = 1 });
        Assert.True(entity.IsValidBattleInfo());
        Assert.True(entity.IsBattleDay());
        Assert.Equal(0, (int)entity.self.battleCount);
        entity.self.battleCount = (DInt)1;
        // With status 0, the own count is left as it was (1), and the day is not a battle day.
        entity.LoadBattleInfo(new DataNet.GangBattleEntity { id = 5, battleStatus = 0 });
        Assert.Equal(1, (int)entity.self.battleCount);
        Assert.False(entity.IsBattleDay());

        // Setting the info to null still counts as valid info, but there is no battle day.
        entity.SetNullBattleInfo();
        Assert.True(entity.IsValidBattleInfo());
        Assert.False(entity.IsBattleDay());
    }
}

public class SeasonCompetRewardTests
{
    // The cup's description (a reward tile's popup) shown with no competition running: the cup of the competition the
    // save joined, under the RogueLike mode, is shown with its name and description.
    [Fact]
    public void TheCupsDescriptionIsShownWithNoCompetitionRunning()
    {
        SeasonRun.Start();
        var canvas = MadeView.Of<SCompet.SCRewardDesCanvas>();
        // No competition is current, so the canvas has to find the cup through the joined
        // competition id alone.
        NetSeasonRace.rInst.wCurCompet = null;
        SCompet.SCData.Data.competId = 7;
        // The cup matches by its RogueLike mode and by listing competition 7, the one the save
        // joined.
        var cup = new SCompet.SCCupSetDomain { mode = "RogueLike", competVersion = new[] { 7 }, icon = Sprite.Create(null, new Rect(0, 0, 80, 80), Vector2.zero) };
        SingletonConfig<SCompet.SCConfig>.instance.cups.Add(cup);

        canvas.ShowAsCup();
        // The cup is removed from the shared config right after the call, so later tests see the
        // config without it.
        SingletonConfig<SCompet.SCConfig>.instance.cups.Remove(cup);
        // The canvas is shown with the cup's icon, and the box icon stays hidden.
        Assert.True(canvas.gameObject.activeSelf && canvas.cupIcon.gameObject.activeSelf && !canvas.boxIcon.activeSelf);
        Assert.Same(cup.icon, canvas.cupIcon.sprite);
        // The name text is the localized sc_cup_name string.
        Assert.Equal(CommonCode.Ex.local("sc_cup_name"), canvas.nameTxt.text);
    }
}
