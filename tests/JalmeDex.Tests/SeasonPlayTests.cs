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
        Start.Tap(View + "BtnClose");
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

    // The season view's property tab with the season open: a slot opens the forge, whose locked property is forged
    // for its unlock gold and put into the slot, kept in the save.
    [Fact]
    public void ASeasonPropertyIsForgedForItsGoldAndPutIntoASlotKeptInTheSave()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        int unlockOn = Vals.Inst._exVals._unlockSeasonOnClear;
        Vals_Season.Inst._isSeasonLock = false;
        Vals.Inst._exVals._unlockSeasonOnClear = 0;
        Game_SaveLoad.setGuideComplete("_guide_seasonView");
        try
        {
            OpenSeasonView();
            Start.Tap(View + "Bottom/BtnProperty");
            const string Slot = View + "Center/Property/HomePage/Slot1/Attack(Clone)", Forge = View + "Center/Property/Forge/";
            Assert.True(Start.Until(() => TouchScreen.Tap(Slot)));
            Start.Tap(Forge + "List/Item(Clone)");
            Game_SaveLoad.rwGold = 150;
            Start.Tap(Forge + "BtnForge");
            Assert.Equal(50, (int)Game_SaveLoad.rwGold);
            Start.Tap(Forge + "BtnUse");
            Start.Tap(Forge + "BtnClose");
            Assert.Contains(Slot + "/Name \"sp_atk\"", TouchScreen.Show());
            var saved = CommonCode.JsonRW.loadStr<SeasonProperty.SPSaveEntity>(Game_SaveLoad.rwSeasonProperty, false);
            Assert.Equal("sp_atk", saved._useProperty[0]);
            Assert.InRange(saved._unlockPropertyId.Single()._val, 0f, 0.5f);
        }
        finally
        {
            Vals_Season.Inst._isSeasonLock = true;
            Vals.Inst._exVals._unlockSeasonOnClear = unlockOn;
        }
    }

    // Season 2 from the top bar's ghost tab, unlocked after level 1: its first-open guide adds two ghosts and is
    // tapped through (its messages, then its highlighted spots: the tab, the first free ghost, its info, its appoint
    // button, the group's count, its add button, the affairs department, its needs, its OK), so that ghost leads a
    // new group with a new department, whose place the other ghost is dragged into, kept in the season's own save; the
    // guide then goes on to its end and the department's info opens from its item, which glows.
    [Fact]
    public void TheGhostTabsGuideMakesAGroupWithADepartmentKeptInTheSeasonsSave()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        Game_SaveLoad.rwReachLevel = 1;
        Start.Tap("Ui_Battle(Clone)/BtnBackpack");
        foreach (var step in new[] { "clickGhost", "ghost_1", "ghost_2", "ghost_3", "ghost_4", "ghost_5", "ghost_6", "ghost_7", "ghost_8", "ghost_9", "ghost_10", "ghost_11" })
        {
            Assert.True(Start.Until(() => !Game_GlbFunc.isScreenLocked() && TouchScreen.Show().Contains("\"ui_guide_msg_" + step + "\"")), step);
            if (step != "ghost_11") TouchScreen.Tap(TouchScreen.Find("Ui_Guide(Clone)/Block/Light") != null ? "Ui_Guide(Clone)/Block/Light" : "Ui_Guide(Clone)");
        }
        const string Group = "Season2Canvas(Clone)/Tree/Scroll/Content/GroupRoot/Group(Clone)/";
        Assert.True(TouchScreen.Drag(TouchScreen.PathOf(Season2.UIFreeList.instance.nowItems[0].transform), 0, 300, 10, TouchScreen.Find(Group + "Depts/Dept(Clone)")));
        Assert.True(Start.Until(() => TouchScreen.Show().Contains(Group + "Leader/Count \"2/5\"")));
        var saved = Season2.Season2Dao.LoadData();
        var dept = saved.nowPage.groups.Single().depts.Single();
        Assert.Equal("dept_system_affairs", dept.deptName);
        Assert.Single(dept.members);
        Assert.Empty(saved.freeMembers);
        Assert.Equal(90, (int)saved.money);
        // The guide's drag step on its own op area, then the department's info (its level bar), the money, the dispute.
        Assert.True(TouchScreen.Drag("Ui_Guide(Clone)/Block/OpArea", 0, 300, 10));
        for (int i = 12; i <= 15; i++)
        {
            Assert.True(Start.Until(() => !Game_GlbFunc.isScreenLocked() && TouchScreen.Show().Contains("\"ui_guide_msg_ghost_" + i + "\"")), "ghost_" + i);
            TouchScreen.Tap(TouchScreen.Find("Ui_Guide(Clone)/Block/Light") != null ? "Ui_Guide(Clone)/Block/Light" : "Ui_Guide(Clone)");
        }
        Assert.True(Start.Until(() => Game_SaveLoad.isGuideComplete("_hint_unlockGhost", false)));
        Start.Tap("CommonDeptInfoCanvas(Clone)/BtnClose");
        Assert.Null(TouchScreen.Find("CommonDeptInfoCanvas(Clone)/Active"));
        Start.Tap(Group + "Depts/Dept(Clone)");
        Assert.Contains("CommonDeptInfoCanvas(Clone)/Active/ExpBar/Lv \"LV1\"", TouchScreen.Show());
        Assert.NotNull(TouchScreen.Find(Group + "Depts/Dept(Clone)/DragRoot/TreeDeptBgEffect(Clone)")); // the tapped department's glow
        // The tab left and opened again: the tree torn down and built anew with the staffed department.
        var log = GameCoreTests.Logged(() =>
        {
            Start.Tap("Ui_TopNavBar(Clone)/Tabs/EquipUnSel");
            Assert.True(Start.Until(() => TouchScreen.Tap("Ui_TopNavBar(Clone)/Tabs/GhostUnSel")));
            Assert.True(Start.Until(() => TouchScreen.Find(Group + "Depts/Dept(Clone)/DragRoot/Members/deptMember(Clone)") != null));
        });
        Assert.DoesNotContain(LogType.Exception, log);
    }

    // The season view's hunting tab with the season open: its first guide leads to the open hunting ground's entry, whose
    // canvas loads the day's uploads and the ranks from the game server; its rules guide is kept in the save.
    [Fact]
    public void AHuntingGroundIsEnteredFromTheSeasonViewByItsGuide()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        int unlockOn = Vals.Inst._exVals._unlockSeasonOnClear;
        Vals_Season.Inst._isSeasonLock = false;
        Vals.Inst._exVals._unlockSeasonOnClear = 0;
        Game_SaveLoad.setGuideComplete("_guide_seasonView");
        try
        {
            OpenSeasonView();
            Start.Tap(View + "Bottom/BtnWildpark");
            foreach (var step in new[] { "ui_guide_sw_first1", "ui_guide_sw_first2", "ui_guide_sw_first3" })
            {
                Assert.True(Start.Until(() => !Game_GlbFunc.isScreenLocked() && TouchScreen.Show().Contains("\"" + step + "\"")), step);
                TouchScreen.Tap(TouchScreen.Find("Ui_Guide(Clone)/Block/Light") != null ? "Ui_Guide(Clone)/Block/Light" : "Ui_Guide(Clone)");
            }
            Assert.True(Start.Until(() => Game_SaveLoad.isGuideComplete("_guide_sw_first1", false)));
            var screen = TouchScreen.Show();
            Assert.Contains("SeasonWildparkCanvas(Clone)/Rules", screen);
            Assert.Contains("SeasonWildparkCanvas(Clone)/Center/Battle/Bosses/Item(Clone)/Count", screen);
            Assert.Equal(2, Game_SaveLoad.rSWDailyChallengeCount);
            // The boss card's go: the boss fought for its time or until the player, felled, gives up its revive (each hit
            // to its last hit point raises its level), its award's damage uploaded and ranked on the game server, back at
            // the hunting ground with one upload left.
            Start.Tap("SeasonWildparkCanvas(Clone)/Center/Battle/Bosses/Item(Clone)/BtnGo");
            Assert.True(Start.Until(() => Game_Level.rwInst is SeasonWildpark.Game_Level_SeasonWildpark lv && lv.rBoss != null));
            var level = (SeasonWildpark.Game_Level_SeasonWildpark)Game_Level.rwInst;
            int frame = 0;
            Assert.True(Start.Until(() =>
            {
                if (TouchScreen.Find("Ui_Guide(Clone)") != null && !Game_GlbFunc.isScreenLocked())
                    TouchScreen.Tap(TouchScreen.Find("Ui_Guide(Clone)/Block/Light") != null ? "Ui_Guide(Clone)/Block/Light" : "Ui_Guide(Clone)");
                else if (TouchScreen.Find("Ui_Revive(Clone)/View/BtnGiveUp") != null)
                    TouchScreen.Tap("Ui_Revive(Clone)/View/BtnGiveUp");
                else if (level != null && level.rBoss != null && ++frame % 30 == 0)
                    Game_Event.onHit(level.rPlayer, level.rBoss, level.rPlayer.rBaseSkill, 1e7f, Vector3.zero, null);
                return TouchScreen.Find("SWAwardCanvas(Clone)/Uploading/BtnUploading") != null;
            }));
            string rankCoin = TouchScreen.Show().Split('\n').First(l => l.StartsWith("SWAwardCanvas(Clone)/Uploading/RankCoin ")).Split('"')[1].Substring(1);
            Assert.NotEqual("0", rankCoin);
            Start.Tap("SWAwardCanvas(Clone)/Uploading/BtnUploading");
            Assert.True(Start.Until(() => TouchScreen.Find("SWAwardCanvas(Clone)/OverView/BtnClose") != null));
            Start.Tap("SWAwardCanvas(Clone)/OverView/BtnClose");
            Assert.True(Start.Until(() => TouchScreen.Find("SeasonWildparkCanvas(Clone)/Center/Battle/Ranks/Item(Clone)/Damage") != null));
            Assert.Contains("SeasonWildparkCanvas(Clone)/Center/Battle/Ranks/Item(Clone)/Damage \"" + CommonCode.Ex.toKMBStr(long.Parse(rankCoin)) + "\"", TouchScreen.Show());
            Assert.Equal(1, Game_SaveLoad.rSWDailyChallengeCount);
        }
        finally
        {
            Vals_Season.Inst._isSeasonLock = true;
            Vals.Inst._exVals._unlockSeasonOnClear = unlockOn;
        }
    }

    // The season view's rank tab: the roles ranked on the game server by their season score (the player's, from its
    // level 1 clear, sent with its save), the player's own row marked among them.
    [Fact]
    public void TheSeasonRankListsTheRankedRolesWithThePlayersOwnRowMarked()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        Game_SaveLoad.rwClearLevel = 0; // level 1 cleared: the record the season rank counts
        bool saved = false;
        Game_SaveLoad.save(true, () => saved = true);
        Assert.True(Start.Until(() => saved));
        OpenSeasonView();
        Start.Tap(View + "Bottom/BtnRank");
        const string Row = "SeasonRankUI(Clone)/List/Proto(Clone)/";
        Assert.True(Start.Until(() => TouchScreen.Find(Row + "Self") != null), TouchScreen.Show());
        Assert.Contains(Row + "Score \"1\"", TouchScreen.Show());
    }

    // From the HUD's game-mode screen (season 4 open), a club made and its territory map begun by its leader: the game
    // builds it, the server keeps it, the map opens with its guides, tapped through its time-and-stamina guide (or only
    // shown).
    public static Season4.Season4Entity OntoTheTerritoryMapAsLeader(bool pastItsFirstGuides = true)
    {
        MakeClub();
        Assert.True(Start.Until(() => TouchScreen.Tap("Season4Canvas(Clone)/ClubCanvas(Clone)/Info/BtnEnter")));
        var data = Season4.Season4Data.Data;
        Assert.True(Start.Until(() => !pastItsFirstGuides ? TouchScreen.Find("Ui_Guide(Clone)/Block/Light") != null : data.self.isGuideComplete(Season4.MapTimeAndPhyGuide.GUIDE_KEY) ||
            TouchScreen.Find("Ui_Guide(Clone)/Block/Light") != null && !Game_GlbFunc.isScreenLocked() && TouchScreen.Tap("Ui_Guide(Clone)/Block/Light") && false));
        return data;
    }

    // From the HUD's game-mode screen (season 4 open), the club Bears made from the club screen.
    public static void MakeClub()
    {
        Start.Tap("Ui_Battle(Clone)/BtnGameMode");
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_GameMode(Clone)/Content/ModeS4/NotSelect")));
        Start.Tap("Ui_GameMode(Clone)/Content/ModeS4/Select/BtnGo");
        const string Create = "Season4Canvas(Clone)/ClubCreateCanvas(Clone)/";
        Assert.True(Start.Until(() => TouchScreen.Tap(Create + "Select/BtnCreate")));
        Assert.True(TouchScreen.Type(Create + "Create/Name", "Bears") && TouchScreen.Type(Create + "Create/Detail", "we fish"));
        Start.Tap(Create + "Create/BtnSure");
    }

    [Fact]
    public void AClubsTerritoryMapIsEnteredFromItsCanvasAndAPointOnItMarkedOnTheServer()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        int unlockOn = Vals.Inst._exVals._unlockS4OnClear;
        Vals.Inst._exVals._unlockS4OnClear = 0; // season 4 opens from the first level here (200 by default)
        try
        {
            const string Map = "Season4Canvas(Clone)/MapCanvas(Clone)/";
            var data = SeasonPlayTests.OntoTheTerritoryMapAsLeader();

            // In mark mode, a finger on the map's event layer over the start point, as the host takes `tap <layer> at <point>`:
            // the layer hands it to the point that the camera's physics raycaster finds under the finger; the mark is sent and
            // kept by the server.
            Start.Tap(Map + "Marks/Root/BtnMark");
            var area = data.global.mapData.areas[0];
            int start = Season4.MapData.GetGlobalPosIndex(area.startP, 0);
            var node = Season4.MapRenderer.instance.GetNode(start);
            Assert.True(TouchScreen.Run("tap " + Map + "UI/Events at " + TouchScreen.PathOf(node.transform)));
            Assert.Equal("0%", TouchScreen.Find("ComPointInfoCanvas(Clone)/NotOc/Progress")?.GetComponent<UnityEngine.UI.Text>().text);
            Start.Tap(Map + "Marks/Root/BtnSure");
            Assert.True(Start.Until(() => node.markedTip.activeSelf && area.points[area.startP].marked));
            DataNet.S4AllBattlesEntity kept = null;
            DataNet.ClubNetDao.LoadAllBattleData(data.userGId, (r, e) => kept = e);
            Assert.True(Start.Until(() => kept != null));
            Assert.Equal(new System.Collections.Generic.List<int> { start }, JsonUtility.FromJson<Season4.MarkDataEnttiy>(kept.markData).markPoints);
        }
        finally
        {
            Vals.Inst._exVals._unlockS4OnClear = unlockOn;
        }
    }

    // The club's leader on its territory map taps the start point and attacks it from the point's panel (its battle
    // guide's tap); the player's own AI fights the point's battle, its result is shown and kept (the point's progress and
    // the season money on the server), and its button leads back to the map.
    [Fact]
    public void APointOnTheTerritoryMapIsAttackedFromItsPanelFoughtAndItsResultKept()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        BattleTests.AutoPathOn();
        int unlockOn = Vals.Inst._exVals._unlockS4OnClear;
        Vals.Inst._exVals._unlockS4OnClear = 0;
        try
        {
            var data = OntoTheTerritoryMapAsLeader();
            int start = Season4.MapData.GetGlobalPosIndex(data.global.mapData.areas[0].startP, 0);
            long money = data.self.money;
            Assert.True(TouchScreen.Run("tap Season4Canvas(Clone)/MapCanvas(Clone)/UI/Events at " + TouchScreen.PathOf(Season4.MapRenderer.instance.GetNode(start).transform)));
            // The battle guide points at the panel's attack button; the player's tap there starts the battle.
            Assert.True(Start.Until(() => Season4.S4BattleManager.IsInRunning ||
                TouchScreen.Find("Ui_Guide(Clone)/Block/Light") != null && !Game_GlbFunc.isScreenLocked() && TouchScreen.Tap("Ui_Guide(Clone)/Block/Light") && false));
            Assert.True(BattleTests.PlayUntil(() => TouchScreen.Find("BattleResultCanvas(Clone)/Btts/BtnOk") != null));
            Assert.True(data.global.GetFinishProgress(start) > 0 && data.self.money > money);
            Start.Tap("BattleResultCanvas(Clone)/Btts/BtnOk");
            Assert.True(Start.Until(() => TouchScreen.Find("Season4Canvas(Clone)/MapCanvas(Clone)/UI/Events") != null && !Season4.S4BattleManager.IsInRunning));
            DataNet.S4AllBattlesEntity kept = null;
            DataNet.ClubNetDao.LoadAllBattleData(data.userGId, (r, e) => kept = e);
            Assert.True(Start.Until(() => kept != null));
            Assert.Equal(data.global.mapData.id, JsonUtility.FromJson<Season4.S4MemberBattlePEnttiy>(Assert.Single(kept.userDatas).data).mapId);
        }
        finally
        {
            Vals.Inst._exVals._unlockS4OnClear = unlockOn;
        }
    }

    // A player with a floor record of 200 picks the space room mode on the endless challenge screen (from the last
    // main-line level's endless button), paid for in gold, with the screen's auto entry on, and goes on its floor, whose
    // room holds season 3's door: auto path leads the player along its footprints through the door into the void's rooms,
    // which the player's AI crosses; its tickets are kept in the season's save and the player is back on the floor.
    [Fact]
    public void ASpaceRoomDoorOnAnEndlessFloorLeadsIntoSeason3sVoidAndBackWithItsTicketsSaved()
    {
        // Season 3's map listener is made once a process; a test's fresh engine destroys it, so its first-use switch goes
        // back to a new process's (else the start makes none).
        typeof(S3MapGenListener).GetField("_inited", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        using var servers = Start.Game();
        Start.PastGuide();
        BattleTests.AutoPathOn();
        Game_SaveLoad.isSkipGuide = true;
        Game_SaveLoad.rwGem = 100; // revives, should a floor's monsters fell the player
        bool At(string id) => Game_Level.rwInst != null && Game_Level.rwInst.rData._id == id && !Game_Level.isInLoading();
        Assert.True(BattleTests.PlayUntil(() => TouchScreen.Tap("SCEEnterPopCanvas(Clone)/BtnClose") && false || At("3")));
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnQuitEndless") && TouchScreen.Find("Ui_MsgBox(Clone)/BtnOk") != null));
        Start.Tap("Ui_MsgBox(Clone)/BtnOk");
        Assert.True(BattleTests.PlayUntil(() => At("2") && TouchScreen.Find("Ui_Battle(Clone)/BtnNextEndless") != null));
        // The season open (from the first level here), as its floor record is kept only then.
        int unlockOn = Vals.Inst._exVals._unlockSeasonOnClear;
        Vals_Season.Inst._isSeasonLock = false;
        Vals.Inst._exVals._unlockSeasonOnClear = 0;
        try
        {
            Game_SaveLoad.rwEndlessRecordLevel = 200;
            Start.Tap("Ui_Battle(Clone)/BtnNextEndless");
            const string Screen = "Ui_EndlessChallenge(Clone)/";
            Assert.True(Start.Until(() => TouchScreen.Tap(Screen + "Events/BtnAdd")));
            Start.Tap(Screen + "EventPanel/List/Item(Clone)[2]/BtnAdd");
            Start.Tap(Screen + "EventPanel/BtnClose");
            Start.Tap(Screen + "AutoEnterSpaceRoom");
            Assert.Equal(new[] { EndlessEventMod.SpaceRoom }, Game_SaveLoad.rwEndlessEventModes);
            Start.Tap(Screen + "BtnFreeGo");
            Start.Tap(Screen + "MsgBox/BtnOk");
            Assert.True(Start.Until(() => Check.isInEndlessLevel && !Game_Level.isInLoading()));
            string floor = Game_Level.rwInst.rData._id;
            int tickets = (int)Season3Data.Data.ticket;

            // The door's footprints walked by auto entry (which skips the entry prompt) into the void, and back. The player,
            // weaker than the floor's and the void's monsters, is kept at full hit points as by potions; stopped for five
            // seconds (auto entry drops the monsters out of its reach and walks at a room's closed door), it fells those around.
            int frame = 0, still = 0;
            var last = Vector3.zero;
            bool Helped(System.Func<bool> condition)
            {
                var player = Game_Level.rwInst.rPlayer;
                if (++frame % 30 == 0 && player != null && player.rIsAlive)
                {
                    Ex.setProp(player.getFData(), eRolePropType.rtHp, Ex.getProp(player.getFData(), eRolePropType.hp, player));
                    still = (player.rTrans.position - last).sqrMagnitude < 0.01f ? still + 30 : 0;
                    last = player.rTrans.position;
                    if (still >= 300)
                        foreach (var monster in GameRolesManager.rTeam_1.Where(m => m != null && m.rIsAlive && (m.rTrans.position - last).sqrMagnitude < 25f).ToList())
                            Game_Event.onHit(player, monster, player.rBaseSkill, 1e7f, Vector3.zero, null);
                }
                return condition();
            }
            Assert.True(BattleTests.PlayUntil(() => Helped(() => S3SpaceManager.IsInRunning)));
            Assert.True(BattleTests.PlayUntil(() => Helped(() => !S3SpaceManager.IsInRunning && At(floor))));
            Assert.True((int)Season3Dao.LoadData().ticket > tickets);
        }
        finally
        {
            Vals_Season.Inst._isSeasonLock = true;
            Vals.Inst._exVals._unlockSeasonOnClear = unlockOn;
        }
    }
}
