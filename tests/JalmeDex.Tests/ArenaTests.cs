// Arena, rankings, clubs, gangs and gang chat from the start, through the game's own calls to its servers (the newcomer rank
// from the HUD, clubs from the game-mode screen's season 4 card, gangs from the menu's gang tile, by taps), then the rules they rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using DataNet;
using JalmeDex;
using Network;
using Network.Msg;
using UnityEngine;
using Xunit;

public class ArenaTests
{
    // A call of the game's to its server, run until it answers; its result code.
    static int Call(Action<Action<int>> call)
    {
        int result = -1;
        call(r => result = r);
        Assert.True(Start.Until(() => result >= 0));
        return result;
    }

    [Fact]
    public void AnArenaResultIsSavedAndAnotherRolesArenaDataIsMatched()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        int slot = Game_SaveLoad.rwNetSaveSlot;
        // Another role (the next slot) with its arena data, of an edition that does not ban itself from the arena (the
        // settings' default bans it, and a banned role is matched by nobody); the player's own result of a lost fight.
        Vals_Version.Inst._isBanArena = false;
        Assert.Equal(0, Call(done => Ex_DataNetOp.setArenaData(slot + 1, 0, 40, "sword", 3, 1, "{}", () => done(0), () => done(1))));
        Vals_Version.Inst._isBanArena = true;
        Game_SaveLoad.rwArenaScore = 25;
        Game_GlbFunc.saveArenaData_lvScore();
        int Score()
        {
            int score = -1;
            Assert.Equal(0, Call(done => Ex_DataNetOp.getArenaScore(slot, s => { score = s; done(0); }, () => done(1))));
            return score;
        }
        Assert.True(Start.Until(() => Score() == 25));

        List<ArenaMatchEntity> matched = null;
        var condition = new ArenaMatchCondition { lv = 0, minRoleLv = 1, maxRoleLv = 10, maxEqLv = 5, count = 2 };
        Assert.Equal(0, Call(done => Ex_DataNetOp.getMatchPlayers(slot, new List<ArenaMatchCondition> { condition }, m => { matched = m; done(0); }, () => done(1))));
        Assert.Equal(2, matched.Count);
        Assert.Equal((40, "sword", 3), (matched[0].score, matched[0].tag, matched[0].roleLv));
        Assert.Null(matched[1]);
    }

    [Fact]
    public void AnArenaFightWonFromTheGameModeScreenIsSavedOnTheServerAndMovesTheRank()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        // The player's fights are played by its AI: auto path on in the menu's controls.
        BattleTests.AutoPathOn();
        int slot = Game_SaveLoad.rwNetSaveSlot;
        // Another player's role with the arena data its game sent (level 1, nothing equipped), of an edition that does not
        // ban its uploads from matching.
        Vals_Version.Inst._isBanArena = false;
        var other = new ArenaRoleInfo_SubDataV2 { _equips = new object[6], _perks = new System.Collections.Hashtable(), _skins = new object[0] };
        Assert.Equal(0, Call(done => Ex_DataNetOp.setArenaData(slot + 1, 0, 0, "", 1, 0, CommonCode.JsonRW.saveStr(other, false), () => done(0), () => done(1))));
        Vals_Version.Inst._isBanArena = true;

        Assert.True(Start.Until(() => TouchScreen.Tap("GActivityCapsuleToysAD(Clone)/BtnClose") || TouchScreen.Find("Ui_Battle(Clone)/BtnGameMode") != null));
        Start.Tap("Ui_Battle(Clone)/BtnGameMode");
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_GameMode(Clone)/Content/ModeArena/NotSelect")));
        Start.Tap("Ui_GameMode(Clone)/Content/ModeArena/Select/BtnGo");
        // The map's battle node, matched with the other role, picked by the arena's first-visit guide; then the fight.
        const string Arena = "Ui_Arena(Clone)/", End = "Ui_ArenaEndBattle(Clone)/";
        Assert.True(Start.Until(() => TouchScreen.Find(Arena + "Buttons/btn_battle") != null || Ui_Guide.isInGuide() && !Game_GlbFunc.isScreenLocked() && TouchScreen.Tap("Ui_Guide(Clone)") && false));
        Start.Tap(Arena + "Buttons/btn_battle");
        Assert.True(Start.Until(() => TouchScreen.Find(End + "BtnOk") != null));
        var screen = TouchScreen.Show();
        Assert.Contains(End + "Victory", screen);
        Assert.Contains(End + "Score/Score \"10\"", screen);
        Start.Tap(End + "BtnOk");
        // Back in the main line, the arena's map opened again over it with the new score, the screen free.
        Assert.True(Start.Until(() => Game_Level.rwInst is not Game_Level_Arena && !Game_GlbFunc.isScreenLocked() &&
            TouchScreen.Find(Arena + "TopBar/Score")?.GetComponent<UnityEngine.UI.Text>().text == "10"));

        // The win's score kept by the server, and the rank it moves the player to.
        int score = -1;
        Assert.Equal(0, Call(done => Ex_DataNetOp.getArenaScore(slot, s => { score = s; done(0); }, () => done(1))));
        Assert.Equal((10, 1), (score, Game_SaveLoad.rArenaLv));
    }

    // Another player's role whose arena data this game cannot read is still shown on the arena map's battle node: its name
    // (none uploaded), nothing equipped, and the node's battle button; a tap on it fights that role, with nothing equipped.
    [Fact]
    public void AnotherRoleWhoseArenaDataCannotBeReadIsShownWithNothingEquippedAndFought()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        BattleTests.AutoPathOn();
        int slot = Game_SaveLoad.rwNetSaveSlot;
        Vals_Version.Inst._isBanArena = false;
        Assert.Equal(0, Call(done => Ex_DataNetOp.setArenaData(slot + 1, 0, 0, "", 1, 0, "not a role", () => done(0), () => done(1))));
        Vals_Version.Inst._isBanArena = true;

        Assert.True(Start.Until(() => TouchScreen.Tap("GActivityCapsuleToysAD(Clone)/BtnClose") || TouchScreen.Find("Ui_Battle(Clone)/BtnGameMode") != null));
        Start.Tap("Ui_Battle(Clone)/BtnGameMode");
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_GameMode(Clone)/Content/ModeArena/NotSelect")));
        Start.Tap("Ui_GameMode(Clone)/Content/ModeArena/Select/BtnGo");
        const string Arena = "Ui_Arena(Clone)/";
        Assert.True(Start.Until(() => TouchScreen.Find(Arena + "Buttons/btn_battle") != null || Ui_Guide.isInGuide() && !Game_GlbFunc.isScreenLocked() && TouchScreen.Tap("Ui_Guide(Clone)") && false), TouchScreen.Show());
        var screen = TouchScreen.Show();
        Assert.Contains("Ui_Arena_PanelRole(Clone)/Head/Name \"nameless\"", screen);
        Assert.Contains("Ui_Arena_PanelRole(Clone)/Equip/Slot0/SlotName", screen); // an empty slot's look
        Start.Tap(Arena + "Buttons/btn_battle");
        Assert.True(Start.Until(() => TouchScreen.Find("Ui_ArenaEndBattle(Clone)/BtnOk") != null), TouchScreen.Show());
        Assert.Contains("Ui_ArenaEndBattle(Clone)/Victory", TouchScreen.Show());
    }

    [Fact]
    public void AWeekendNpcFoughtOnTheArenaMapShowsItsEndAndGivesItsReward()
    {
        using var servers = Start.Game();
        // The game takes the day from the server's time: the server's clock on the coming Saturday.
        servers.Game.Away = TimeSpan.FromDays(((int)DayOfWeek.Saturday - (int)DateTime.Today.DayOfWeek + 7) % 7);
        Start.PastGuide();
        BattleTests.AutoPathOn();
        int slot = Game_SaveLoad.rwNetSaveSlot, iron = Game_SaveLoad.getItemNumInAnyGroup("mat_iron");
        // Other players' roles for the map's battle node and (a level above the player's) for its NPC node, each matched with one.
        Vals_Version.Inst._isBanArena = false;
        var data = CommonCode.JsonRW.saveStr(new ArenaRoleInfo_SubDataV2 { _equips = new object[6], _perks = new System.Collections.Hashtable(), _skins = new object[0] }, false);
        Assert.Equal(0, Call(done => Ex_DataNetOp.setArenaData(slot + 1, 0, 0, "", 1, 0, data, () => done(0), () => done(1))));
        Assert.Equal(0, Call(done => Ex_DataNetOp.setArenaData(slot + 2, 0, 0, "", Game_SaveLoad.rwRoleLv + 1, 0, data, () => done(0), () => done(1))));
        Vals_Version.Inst._isBanArena = true;

        Assert.True(Start.Until(() => TouchScreen.Tap("GActivityCapsuleToysAD(Clone)/BtnClose") || TouchScreen.Find("Ui_Battle(Clone)/BtnGameMode") != null));
        Start.Tap("Ui_Battle(Clone)/BtnGameMode");
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_GameMode(Clone)/Content/ModeArena/NotSelect")));
        Start.Tap("Ui_GameMode(Clone)/Content/ModeArena/Select/BtnGo");
        // The weekend's rules on the day's first visit, the guide's first battle node, won; then the NPC on the path after it.
        const string Arena = "Ui_Arena(Clone)/", End = "Ui_ArenaNpcEndBattle(Clone)/";
        Assert.True(Start.Until(() => TouchScreen.Find(Arena + "Buttons/btn_battle") != null || (Start.Shown<Ui_MsgBox>() ?
            TouchScreen.Tap(TouchScreen.PathOf(UnityEngine.Object.FindObjectOfType<Ui_MsgBox>().transform) + "/BtnOk") :
            Ui_Guide.isInGuide() && !Game_GlbFunc.isScreenLocked() && TouchScreen.Tap("Ui_Guide(Clone)")) && false));
        Start.Tap(Arena + "Buttons/btn_battle");
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_ArenaEndBattle(Clone)/BtnOk")));
        Assert.True(Start.Until(() => Game_Level.rwInst is not Game_Level_Arena && !Game_GlbFunc.isScreenLocked() && TouchScreen.Find(Arena + "Map") != null));
        Start.Tap(TouchScreen.PathOf(UnityEngine.Object.FindObjectsOfType<Ui_Arena_MapNode>().First(n => n._nodeData.StartsWith("npc")).transform));
        Assert.True(Start.Until(() => TouchScreen.Find("Ui_Arena_PanelNpc(Clone)") != null));
        Start.Tap(Arena + "Buttons/btn_battle");
        // The NPC's end: the win's score, its chest opened by a tap, its reward taken by OK.
        Assert.True(Start.Until(() => TouchScreen.Find(End + "Box") != null && TouchScreen.Find(End + "Score/Add") != null));
        Start.Tap(End + "Box");
        Assert.True(Start.Until(() => TouchScreen.Find(End + "BtnOk") != null));
        var screen = TouchScreen.Show();
        Assert.Contains(End + "Victory", screen);
        Assert.Contains(End + "Score/Add \"+10\"", screen);
        Start.Tap(End + "BtnOk");
        Assert.Equal(iron + 2, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        // Back on the map, closed with the screen free.
        Assert.True(Start.Until(() => Game_Level.rwInst is not Game_Level_Arena && !Game_GlbFunc.isScreenLocked() && TouchScreen.Tap(Arena + "BtnClose")));
        Assert.True(Start.Until(() => Start.Shown<Ui_GameMode>() && !Game_GlbFunc.isScreenLocked()));
        int score = -1;
        Assert.Equal(0, Call(done => Ex_DataNetOp.getArenaScore(slot, s => { score = s; done(0); }, () => done(1))));
        Assert.Equal(20, score);
    }

    // A map node's data is its type, then its parameters if it takes any: a node with none reads as its type.
    [Fact]
    public void AnArenaMapNodeWithoutParametersReadsAsItsType()
        => Assert.Equal("boss", new Data_Arena_Node { _id = "boss", _nodeData = "boss" }.getNodeType());

    [Fact]
    public void TheNewcomerRankOpenedFromTheHudListsThePlayerInItsPlace()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        // The rank opens from the first level here (13 by default): the player signs up on reaching a level.
        int unlockOn = Vals.Inst._exVals._unlockNewcomerRankOnClear;
        Vals.Inst._exVals._unlockNewcomerRankOnClear = 1;
        try
        {
            int slot = Game_SaveLoad.rwNetSaveSlot;
            Game_SaveLoad.rwNetSaveSlot = slot + 1;
            Assert.Equal(0, Call(done => NewComerRankDao.SignUpNewComerRank(500, done)));
            Game_SaveLoad.rwNetSaveSlot = slot;
            Game_SaveLoad.onNewLevelReach(Game_SaveLoad.rwReachLevel);
            Assert.True(Start.Until(() => NewcomerRankState.isActive));

            Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnNewComerRank") && Start.Shown<RankUI_NewComer>()));
            const string View = "RankUI_NewComer(Clone)/";
            Assert.True(Start.Until(() => TouchScreen.Find(View + "Self") != null && TouchScreen.Find(View + "List/Proto(Clone)[1]") != null));
            var screen = TouchScreen.Show();
            // The other role's 500 first, then the player's floor (0), which is also the player's own row.
            Assert.Contains(View + "List/Proto(Clone)[0]/Score \"500\"", screen);
            Assert.Contains(View + "List/Proto(Clone)[1]/Score \"0\"", screen);
            Assert.Contains(View + "Self/Score \"0\"", screen);
            Start.Tap(View + "BtnClose");
            Assert.True(Start.Until(() => !Start.Shown<RankUI_NewComer>() && TouchScreen.Find("Ui_Battle(Clone)/BtnMenu") != null));
        }
        finally
        {
            Vals.Inst._exVals._unlockNewcomerRankOnClear = unlockOn;
        }
    }

    [Fact]
    public void AClubIsFoundJoinedLeftAndMadeFromItsCanvas()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        // Another role's club; season 4 opens from the first level here (200 by default).
        Assert.Equal(0, Call(done => ClubNetDao.CreateClub(Vals_Season.Inst._teamVersion, "s1_99", "Ann", "s1", 10, "Wolves", "we hunt", false, done)));
        int unlockOn = Vals.Inst._exVals._unlockS4OnClear;
        Vals.Inst._exVals._unlockS4OnClear = 0;
        try
        {
            Start.Tap("Ui_Battle(Clone)/BtnGameMode");
            Assert.True(Start.Until(() => TouchScreen.Tap("Ui_GameMode(Clone)/Content/ModeS4/NotSelect")));
            Start.Tap("Ui_GameMode(Clone)/Content/ModeS4/Select/BtnGo");
            const string Create = "Season4Canvas(Clone)/ClubCreateCanvas(Clone)/", Club = "Season4Canvas(Clone)/ClubCanvas(Clone)/Info/";
            Assert.True(Start.Until(() => TouchScreen.Tap(Create + "Select/BtnJoin")));
            Assert.True(Start.Until(() => TouchScreen.Find(Create + "Search/List/Item(Clone)/Name")?.GetComponent<UnityEngine.UI.Text>().text == "Wolves"));
            Start.Tap(Create + "Search/List/Item(Clone)/BtnJoin");
            TapMsgBoxOk();
            // The member rows on the screen, by the names they show.
            string Members() => TouchScreen.Find(Club + "Show/Members") is GameObject list ? string.Join(",", list.GetComponentsInChildren<Season4.ClubMemberInfoShow>()
                .Where(m => m.gameObject.activeInHierarchy).Select(m => m.nameTxt.text)) : "";
            Assert.True(Start.Until(() => Members().StartsWith("Ann,") && Members().Split(',').Length == 2));

            Start.Tap(Club + "BtnLeave");
            TapMsgBoxOk();
            Assert.True(Start.Until(() => TouchScreen.Tap(Create + "Select/BtnCreate")));
            Assert.True(TouchScreen.Type(Create + "Create/Name", "Bears") && TouchScreen.Type(Create + "Create/Detail", "we fish"));
            Start.Tap(Create + "Create/BtnSure");
            Assert.True(Start.Until(() => TouchScreen.Find(Club + "Show/Name")?.GetComponent<UnityEngine.UI.Text>().text == "Bears"));
            // One row, the player's (named as season 4 read the role's name at startup, before the guide's nickname).
            Assert.True(Start.Until(() => TouchScreen.Find(Club + "Show/Members/Member(Clone)") != null && !Members().Contains(',') && Members() != "Ann"));
            // The club's log keeps its founding, in the words of the season's log language (Config_S4/LogLang).
            var log = Season4.Season4Data.Data.self.log.logs.Last(l => l.logType == Season4.S4LogType.CreateClub);
            var info = Season4.S4LogInfoBeanUtil.CreateLogInfoBeanByType(log.logType);
            info.ParseInfoString(log.info);
            Assert.Equal("The club <color=#FFFFFFFF>Bears</color> was founded.", info.GetUIDescription(Color.white));
        }
        finally
        {
            Vals.Inst._exVals._unlockS4OnClear = unlockOn;
        }
    }

    // The player's club with another member (Ann): its chat tab shows Ann's message and the player's own sent from it, its
    // info tab edits the description and hides the club after the confirmation, the role's new name goes to the club, and
    // Ann is kicked from her row; each kept on the club server, the member rows reloaded from it.
    [Fact]
    public void AClubsLeaderChatsEditsAndHidesTheClubRenamesItsRoleAndKicksAMember()
    {
        using var servers = Start.Game();
        InSeason4(() =>
        {
            const string Club = "Season4Canvas(Clone)/ClubCanvas(Clone)/";
            SeasonPlayTests.MakeClub();
            Assert.True(Start.Until(() => TouchScreen.Find(Club + "Info/Show/Members/Member(Clone)") != null));
            var data = Season4.Season4Data.Data;
            int version = Vals_Season.Inst._teamVersion;
            Assert.Equal(0, Call(done => ClubNetDao.JoinClub("s1_99", "Ann", "s1", 10, data.clubInfo.id, version, done)));
            Assert.Equal(0, Call(done => ClubNetDao.Talk("s1_99", "hi bears", (r, id) => done(r))));

            Start.Tap(Club + "TabChat");
            Assert.True(Start.Until(() => TouchScreen.Show().Contains("/Other/Des \"hi bears\"")));
            Assert.True(TouchScreen.Type(Club + "Chat/Input", "hello"));
            Start.Tap(Club + "Chat/BtnSend");
            Assert.True(Start.Until(() => TouchScreen.Show().Contains("/Self/Des \"hello\"")));

            Start.Tap(Club + "TabInfo");
            Start.Tap(Club + "Info/BtnEdit");
            Assert.True(TouchScreen.Type(Club + "Info/Edit/Info", "anglers"));
            Start.Tap(Club + "Info/Edit/BtnSure");
            Assert.True(Start.Until(() => TouchScreen.Find(Club + "Info/Show/Des")?.GetComponent<UnityEngine.UI.Text>().text == "anglers"));
            Start.Tap(Club + "Info/Hide");
            Start.Tap("SureHideClubCanvas(Clone)/BtnOk");
            Assert.True(Start.Until(() => data.clubInfo.hide));
            S4ClubSearchReplyEntity found = null;
            ClubNetDao.SearchClubById(version, data.clubInfo.id, (r, e) => found = e);
            Assert.True(Start.Until(() => found != null));
            Assert.True(found.rows[0].hide && found.rows[0].info == "anglers");

            Game_SaveLoad.rwRoleName = "Bruin";
            Season4.Season4Dao.OnChangeRoleName();
            IEnumerable<string> Rows() => TouchScreen.Find(Club + "Info/Show/Members").GetComponentsInChildren<Season4.ClubMemberInfoItem>().Select(m => m.user.userName);
            Assert.True(Start.Until(() => Rows().Contains("Ann")));
            string ann = Club + "Info/Show/Members/Member(Clone)[" + Rows().ToList().IndexOf("Ann") + "]";
            Start.Tap(ann);
            Start.Tap(ann + "/Selected/BtnKick");
            TapMsgBoxOk();
            Assert.True(Start.Until(() => Rows().SequenceEqual(new[] { "Bruin" })));
        });
    }

    // A player past the guide with season 4 open, from the first level here (200 by default).
    static void InSeason4(Action play)
    {
        Start.PastGuide();
        int unlockOn = Vals.Inst._exVals._unlockS4OnClear;
        Vals.Inst._exVals._unlockS4OnClear = 0;
        try
        {
            play();
        }
        finally
        {
            Vals.Inst._exVals._unlockS4OnClear = unlockOn;
        }
    }

    // On the club's territory map its leader (the player) asks Ann for help on the start point from the point's panel, for
    // its stamina; Ann agrees and asks the player's help on that point in turn, which the map shows when the player enters
    // it again and the player agrees to. Then the map's last castle, taken, finishes the map for the club.
    [Fact]
    public void ClubMembersAskAndAgreeToHelpOnTheTerritoryMapAndItsLastCastleFinishesIt()
    {
        using var servers = Start.Game();
        InSeason4(() =>
        {
            var data = SeasonPlayTests.OntoTheTerritoryMapAsLeader();
            // A leader who has had the map's guides.
            foreach (var guide in new[] { Season4.MapBattleGuide.GUIDE_KEY, Season4.MapAreaTaskGuide.GUIDE_KEY, Season4.MapAffixGuide.GUIDE_KEY, Season4.MapMarkGuid.GUIDE_KEY })
                data.self.setGuideComplete(guide);
            Assert.Equal(0, Call(done => ClubNetDao.JoinClub("s1_99", "Ann", "s1", 10, data.clubInfo.id, Vals_Season.Inst._teamVersion, done)));
            int start = Season4.MapData.GetGlobalPosIndex(data.global.mapData.areas[0].startP, 0), phy = (int)data.self.physical;
            Assert.True(TouchScreen.Run("tap Season4Canvas(Clone)/MapCanvas(Clone)/UI/Events at " + TouchScreen.PathOf(Season4.MapRenderer.instance.GetNode(start).transform)));
            Start.Tap("ComPointInfoCanvas(Clone)/NotOc/Btts/BtnProxy");
            Assert.True(Start.Until(() => TouchScreen.Tap("ProxyCanvas(Clone)/List/Item(Clone)")));
            Start.Tap("ProxyCanvas(Clone)/BtnOk");
            Assert.True(Start.Until(() => (int)data.self.physical == phy - (int)SingletonConfig<Season4.Season4Config>.instance.data.proxyCost));

            List<S4ClubProxyEntity> Proxies()
            {
                List<S4ClubProxyEntity> list = null;
                ClubNetDao.GetAllProxies("s1_99", (r, l) => list = l);
                Assert.True(Start.Until(() => list != null));
                return list;
            }
            var asked = Assert.Single(Proxies());
            Assert.Equal((data.memberId, start, ClubProxyStatus.None), (asked.fromId, asked.gpIndex, asked.state));
            Assert.Equal(0, Call(done => ClubNetDao.OptProxy("s1_99", asked.id, true, done)));
            Assert.Equal(0, Call(done => ClubNetDao.CreateProxies("s1_99", start, new List<int> { data.memberId }, done)));
            // The player leaves the map and enters it again from the game-mode screen: the map checks the club server.
            Start.Tap("Season4Canvas(Clone)/MapCanvas(Clone)/UI/BtnClose");
            Assert.True(Start.Until(() => TouchScreen.Tap("Ui_GameMode(Clone)/Content/ModeS4/Select/BtnGo") || TouchScreen.Tap("Ui_GameMode(Clone)/Content/ModeS4/NotSelect") && false));
            Assert.True(Start.Until(() => TouchScreen.Tap("Season4Canvas(Clone)/ToProxyCanvas(Clone)/Panel/List/Item(Clone)")));
            Start.Tap("Season4Canvas(Clone)/ToProxyCanvas(Clone)/Panel/BtnOk");
            Assert.True(Start.Until(() => Proxies().All(p => p.state == ClubProxyStatus.Agree) && data.self.agreeProxied.Contains(asked.id)));

            var last = data.global.mapData.areas[2];
            data.self.points[Season4.MapData.GetGlobalPosIndex(last.castleP, 2).ToString()] = 100;
            data.RefreshPointsStatus();
            Assert.True(Start.Until(() => data.global.mapFinish));
            Assert.Equal(1, data.clubInfo.finishCount);
            S4ReplyMapDataEntty map = null;
            ClubNetDao.LoadMapData("s1_99", (r, e) => map = e);
            Assert.True(Start.Until(() => map != null) && map.mapFinish);
        });
    }

    // The leader on the club's territory map, a neighbour of an event point taken (as a won battle's progress does):
    // the event point tapped through the map's event layer opens its info, its choice shows its reward, and OK keeps
    // it: the season money paid, the point done for this player, both in the season's save.
    [Fact]
    public void AnEventPointOnTheTerritoryMapIsTappedItsChoiceMadeAndItsRewardKept()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        int unlockOn = Vals.Inst._exVals._unlockS4OnClear;
        Vals.Inst._exVals._unlockS4OnClear = 0;
        try
        {
            var data = SeasonPlayTests.OntoTheTerritoryMapAsLeader();

            var point = data.global.mapData.areas[0].points.First(p => p.eventIndex >= 0);
            int gp = Season4.MapData.GetGlobalPosIndex(point.index, 0), money = data.self.money;
            data.self.points[Season4.MapData.GetGlobalPosIndex(point.neighbors[0], 0).ToString()] = 100;
            data.RefreshPointsStatus();
            Season4.MapRenderer.instance.Refresh();
            var node = Season4.MapRenderer.instance.GetNode(gp);
            Season4.MapCanvas.instance.scrollController.MoveToPos(node.transform.position); // the map over it, as after a battle nearby
            TouchScreen.Wait(60);
            Assert.True(TouchScreen.Run("tap Season4Canvas(Clone)/MapCanvas(Clone)/UI/Events at " + TouchScreen.PathOf(node.transform)));
            Assert.Equal("Help him push it out", TouchScreen.Find("EventPointInfoCanvas(Clone)/Btts/A/Active/Text")?.GetComponent<UnityEngine.UI.Text>().text);
            Start.Tap("EventPointInfoCanvas(Clone)/Btts/A");
            Assert.True(Start.Until(() => TouchScreen.Find("EventRewardCanvas(Clone)/Rewards/Item(Clone)/Count")?.GetComponent<UnityEngine.UI.Text>().text == "10"));
            Start.Tap("EventRewardCanvas(Clone)/BtnOk");
            Assert.True(Start.Until(() => TouchScreen.Find("EventRewardCanvas(Clone)") == null));
            Assert.Equal(money + 10, (int)data.self.money);
            var kept = Season4.Season4Dao.LoadSelfData();
            Assert.Equal(money + 10, (int)kept.money);
            Assert.True(kept.HasTriggerEventPoint(gp));
        }
        finally
        {
            Vals.Inst._exVals._unlockS4OnClear = unlockOn;
        }
    }

    static void TapMsgBoxOk()
    {
        Assert.True(Start.Until(() => Start.Shown<Ui_MsgBox>()));
        Start.Tap(TouchScreen.PathOf(UnityEngine.Object.FindObjectOfType<Ui_MsgBox>().transform) + "/BtnOk");
    }

    [Fact]
    public void AGangChatMessageIsRelayedToASecondConnection()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        int registered = -1;
        TCPClientManager.Instance.Init("s1_1", 6, code => registered = code);
        Assert.True(Start.Until(() => registered == 0));
        // The player moves to gang 7 while connected: the chat is registered again in the new gang.
        registered = -1;
        TCPClientManager.Instance.Init("s1_1", 7, code => registered = code);
        Assert.True(Start.Until(() => registered == 0));

        // A second member of the gang on its own connection.
        var looper = new GameObject("Looper").AddComponent<MsgHandlerManager>();
        var second = new TCPClient(looper);
        bool joined = false;
        var got = new List<string>();
        looper.RegistHandler(ResCurrencyCodeMessage.MSGID, m => joined = ((ResCurrencyCodeMessage)m).getCode() == 0);
        looper.RegistHandler(ResChatMessageMessage.MSGID, m => got.Add(((ResChatMessageMessage)m).getSendUserId() + ": " + ((ResChatMessageMessage)m).getMsgContent()));
        second.onOpen = () =>
        {
            var regist = new ReqRegistPlayerMessage();
            regist.setUserId("s1_2");
            regist.setGangId(7);
            second.WriteMessage(regist);
        };
        var address = NetGateDao.serverUrlsModel.chatServerAddress;
        second.Connect(address.address, address.port);
        Assert.True(Start.Until(() => joined));

        // A short message, and one long enough for the frame's two-byte length.
        var longText = new string('x', 200);
        TCPClientManager.Instance.getChatManager().sendGangChatMsg("hello gang");
        TCPClientManager.Instance.getChatManager().sendGangChatMsg(longText);
        Assert.True(Start.Until(() => got.Count == 2));
        Assert.Equal(new[] { "s1_1: hello gang", "s1_1: " + longText }, got);
        second.Close();
        TCPClientManager.Instance.closeMSGServer();
    }

    const string Entry = "S7Canvas(Clone)/S7JoinOrCreateCanvas(Clone)/", Gang = "S7Canvas(Clone)/S7GangCanvas(Clone)/";
    static bool Shows(string path) => TouchScreen.Find(path) != null;
    static string TextOf(string path) => TouchScreen.Find(path)?.GetComponent<UnityEngine.UI.Text>().text;
    // The guides that lead the way, tapped as they come: from the HUD's head to the menu's gang tile, then the season's.
    static bool Guide() => Ui_Guide.isInGuide() && !Game_GlbFunc.isScreenLocked() && (TouchScreen.Tap("Ui_Guide(Clone)/Block/Light") | TouchScreen.Tap("Ui_Guide(Clone)"));

    // The daily pop-ups closed as they come.
    static bool PopUp() => new[] { "GActivityCapsuleToysAD", "GActivityCookingWorkshopAD", "GActivityWheelDiscContestAD" }.Any(p => TouchScreen.Tap(p + "(Clone)/BtnClose"));

    // Level 1 cleared: the gangs open, reached through their guides (the daily pop-ups closed), at the screen to join or make one.
    static void OpenGangs()
    {
        Game_SaveLoad.rwReachLevel = (int)Vals.Inst._exVals._unlockS7OnClear - 1;
        Assert.True(Start.Until(() => Shows(Entry + "Normal/TabJoin") && !Ui_Guide.isInGuide() || (PopUp() || Guide()) && false), TouchScreen.Show());
    }

    // A gang made by its name from that screen, its screen open on its info (the screen's guide tapped through).
    static void MakeGang(string name)
    {
        Start.Tap(Entry + "Normal/TabCreate");
        Start.Tap(Entry + "BtnEnterCreate");
        Assert.True(TouchScreen.Type(Entry + "Create/Name", name));
        Start.Tap(Entry + "Create/BtnCreate");
        Assert.True(Start.Until(() => TextOf(Gang + "Panels/Info/Name") == name && !Game_GlbFunc.isScreenLocked() && !Ui_Guide.isInGuide() || Guide() && false));
    }

    [Fact]
    public void AGangIsJoinedLeftMadeAndMatchedFromTheMenu()
    {
        using var servers = Start.Game();
        servers.Game.OtherGangs = new[] { new StandInServers.GameServer.GangUpload { Name = "Wolves", Master = "Ann", MasterLv = 10, EnterCondition = 2 } };
        Start.PastGuide();
        BattleTests.AutoPathOn(); // the player's AI goes for the gang fight's opponent
        OpenGangs();
        Start.Tap(Entry + "Normal/TabJoin");
        Start.Tap(Entry + "BtnEnterJoin");
        Assert.True(Start.Until(() => TextOf(Entry + "Join/List/Item(Clone)/Name") == "Wolves"));
        Start.Tap(Entry + "Join/List/Item(Clone)/Normal/BtnJoin");
        TapMsgBoxOk();
        Assert.True(Start.Until(() => TextOf(Gang + "Panels/Info/Name") == "Wolves"));
        Start.Tap(Gang + "Tabs/Tab1");
        Assert.True(Start.Until(() => TextOf(Gang + "Panels/Members/List/Member(Clone)[1]/Name") == "Hero"));
        Assert.Equal(("Ann", "2/30"), (TextOf(Gang + "Panels/Members/List/Member(Clone)[0]/Name"), TextOf(Gang + "Panels/Members/Count")));
        // The fight tab's buttons, for a member too: the player's BD (after the tab's and the AI type's guides), the rank rewards and
        // the rank (no fights yet), each closed.
        const string BD = "S7Canvas(Clone)/S7BDSetCanvas(Clone)/", RankView = "S7Canvas(Clone)/S7RankCanvas(Clone)/", RewardView = "S7Canvas(Clone)/S7RankRewardViewCanvas(Clone)/";
        Start.Tap(Gang + "Tabs/Tab4");
        Assert.True(Start.Until(() => Shows(Gang + "Panels/Battle/Btts/BtnSetBD") && !Ui_Guide.isInGuide() || Guide() && false));
        Start.Tap(Gang + "Panels/Battle/Btts/BtnSetBD");
        Assert.True(Start.Until(() => TextOf(BD + "Info/Role/Head/Name") == "Hero" && !Ui_Guide.isInGuide() || Guide() && false), TouchScreen.Show());
        Start.Tap(BD + "BtnClose");
        Start.Tap(Gang + "Panels/Battle/BtnRewardTip");
        Assert.True(Start.Until(() => TextOf(RewardView + "List/Item(Clone)[0]/Rewards/Reward(Clone)/Count") == "50"), TouchScreen.Show());
        Start.Tap(RewardView + "BtnClose");
        Start.Tap(Gang + "Panels/Battle/Btts/BtnRank");
        Assert.True(Start.Until(() => TextOf(RankView + "Record")?.Length > 0 && !Shows(RankView + "List/Item(Clone)")), TouchScreen.Show());
        Start.Tap(RankView + "BtnClose");
        Assert.True(Start.Until(() => !Shows(BD) && !Shows(RewardView) && !Shows(RankView)), TouchScreen.Show());

        Start.Tap(Gang + "Tabs/Tab0");
        Assert.True(Start.Until(() => Shows(Gang + "Panels/Info/BtnExit")));
        Start.Tap(Gang + "Panels/Info/BtnExit");
        TapMsgBoxOk();
        Assert.True(Start.Until(() => Shows(Entry + "Normal/TabCreate")));
        MakeGang("Bears");
        Assert.Equal("1/30", TextOf(Gang + "Panels/Info/MemberCount"));
        // The chat tab: a message sent, shown as the player's own and relayed back by the chat server.
        string relayed = null;
        Start.Tap(Gang + "Tabs/Tab2");
        Assert.True(Start.Until(() => Shows(Gang + "Panels/Chat/BtnSend") && Season7.S7ChatDao.IsConnected()));
        TCPClientManager.Instance.RegistHandler(ResChatMessageMessage.MSGID, m => relayed = ((ResChatMessageMessage)m).getMsgContent());
        Assert.True(TouchScreen.Type(Gang + "Panels/Chat/Input", "hello"));
        Start.Tap(Gang + "Panels/Chat/BtnSend");
        Assert.True(Start.Until(() => TouchScreen.Show().Contains("/Right/Text \"hello\"") && relayed?.Contains("hello") == true), TouchScreen.Show());
        // The gang fight: its master signs the gang up for a match, which waits for another gang.
        Start.Tap(Gang + "Tabs/Tab4");
        Assert.True(Start.Until(() => Shows(Gang + "Panels/Battle/Btts/BtnMatch") && !Ui_Guide.isInGuide() || Guide() && false));
        Start.Tap(Gang + "Panels/Battle/Btts/BtnMatch");
        Assert.True(Start.Until(() => Shows(Gang + "Panels/Battle/Matching") && Shows(Gang + "Panels/Battle/Btts/BtnCancelMatch")));
        // Another gang signs up with its master's saved BD: matching again meets it, on the battle day, each side's master defending.
        servers.Game.OtherGangs = new[] { new StandInServers.GameServer.GangUpload { Name = "Foxes", Master = "Bob", MasterLv = 12, EnterCondition = 1,
            Bd = CommonCode.JsonRW.saveStr(new ArenaRoleInfo { _roleName = "Bob", _roleData = CommonCode.JsonRW.saveStr(new ArenaRoleInfo_SubDataV2 { _equips = new object[6], _perks = new System.Collections.Hashtable(), _skins = new object[0] }, false) }, false) } };
        Start.Tap(Gang + "Panels/Battle/Btts/BtnCancelMatch");
        Assert.True(Start.Until(() => Shows(Gang + "Panels/Battle/Btts/BtnMatch")));
        Start.Tap(Gang + "Panels/Battle/Btts/BtnMatch");
        Assert.True(Start.Until(() => Season7.S7Data.Data.enemyBPData?.strongholdData?[0].defenseData.Count == 1));
        Assert.Equal(("Foxes", 1, 1), (Season7.S7Data.Data.battleInfo.oneGangName, Season7.S7Data.Data.battleInfo.battleStatus,
            Season7.S7Data.Data.friendBPData.strongholdData[0].defenseData.Count));
        // The battle day: the enemy's strongholds, the day's guide opening the first one's defence, an attack on it fought by the
        // player's own AI against Bob's BD, its result, and the record's stars kept on the server, counted on the battle day's bar.
        const string Day = "S7Canvas(Clone)/S7BattleDayCanvas(Clone)/", Enemy = "S7Canvas(Clone)/S7EnemyBattleDayConfigCanvas(Clone)/";
        Assert.True(Start.Until(() => Shows(Enemy + "Btts/BtnBattle") && TextOf(Enemy + "Members/Member(Clone)[0]/Name") == "Bob" && !Ui_Guide.isInGuide() || Guide() && false));
        Assert.Equal(("Foxes", "1/3"), (TextOf(Day + "Data/EnemyCamp/Name"), TextOf(Day + "Maps/Enemy/Ground/Point(Clone)[0]/Count")));
        Start.Tap(Enemy + "Btts/BtnBattle");
        Assert.True(BattleTests.PlayUntil(() => Shows("S7BattleResultCanvas(Clone)/BtnOk")));
        Assert.True(Shows("S7BattleResultCanvas(Clone)/Win"));
        Start.Tap("S7BattleResultCanvas(Clone)/BtnOk");
        // Back on the battle day, the record from the server: three stars, Bob felled and two empty places passed.
        Assert.True(Start.Until(() => TextOf(Day + "Data/SelfCamp/Star") == "3"));
        // Its tabs: the rank (the gang first by its stars) with its reward view, the record (the attack just fought), the members
        // (the player with its attack used and its BD) and the chat with an emoji.
        const string Rank = "S7Canvas(Clone)/S7RankCanvas(Clone)/List/Item(Clone)[0]/", Record = "S7Canvas(Clone)/S7BattleRecordCanvas(Clone)/List/Item(Clone)/",
            Chat = "S7Canvas(Clone)/S7FloatChatCanvas(Clone)/Chat/", Reward = "S7Canvas(Clone)/S7RankRewardViewCanvas(Clone)/List/Item(Clone)[0]/",
            Members = "S7Canvas(Clone)/S7FloatMemberInfoCanvas(Clone)/";
        Start.Tap(Day + "Btts/Rank");
        Assert.True(Start.Until(() => TextOf(Rank + "Name") == "Bears"), TouchScreen.Show());
        Assert.Equal(("1", "3"), (TextOf(Rank + "Rank"), TextOf(Rank + "Score")));
        Start.Tap("S7Canvas(Clone)/S7RankCanvas(Clone)/BtnInfo");
        Assert.True(Start.Until(() => TextOf(Reward + "Rewards/Reward(Clone)/Count") == "50" && Shows(Reward + "Rewards/Reward(Clone)/Gem")), TouchScreen.Show());
        Start.Tap("S7Canvas(Clone)/S7RankRewardViewCanvas(Clone)/BtnClose");
        Start.Tap(Day + "Btts/Record");
        Assert.True(Start.Until(() => TextOf(Record + "Name") == "Hero" && Shows(Record + "Stars/Star2/Valid")), TouchScreen.Show());
        Start.Tap(Day + "Btts/Members");
        Assert.True(Start.Until(() => TextOf(Members + "Members/Member(Clone)/Select/Count") == "1/2" && TextOf(Members + "Info/Role/Head/Name") == "Hero"), TouchScreen.Show());
        Start.Tap(Day + "Btts/Chat");
        Assert.True(Start.Until(() => Shows(Chat + "BtnSend")) && TouchScreen.Type(Chat + "Input", "hi"));
        Start.Tap(Chat + "BtnSend");
        Assert.True(Start.Until(() => TouchScreen.Show().Contains("/Right/Text \"hi\"")), TouchScreen.Show());
        Start.Tap(Chat + "BtnPhiz");
        Start.Tap(Chat + "Phizs/Phiz(Clone)"); // picked, then sent by a second tap
        Start.Tap(Chat + "Phizs/Phiz(Clone)");
        Assert.True(Start.Until(() => TouchScreen.Show().Contains("/Right/Phiz")), TouchScreen.Show());
        // The gang screen's buff tab: the player's score (the win's three stars), a buff bought with two of them, running and kept.
        const string Buff = Gang + "Panels/Buff/";
        Start.Tap(Gang + "Tabs/Tab3");
        Assert.True(Start.Until(() => TextOf(Buff + "Score")?.EndsWith("3") == true && Shows(Buff + "List/Item(Clone)/Normal/BtnActive")), TouchScreen.Show());
        Start.Tap(Buff + "List/Item(Clone)/Normal/BtnActive");
        Assert.True(Start.Until(() => TextOf(Buff + "Score")?.EndsWith("1") == true && TextOf(Buff + "List/Item(Clone)/Active/Time")?.Length > 0), TouchScreen.Show());
        Assert.NotNull(Season7.S7Data.Data.self.GetGangBuff(0));
        // The gang screen's back button returns to the menu it was opened from.
        Start.Tap("S7Canvas(Clone)/BtnBack");
        Assert.True(Start.Until(() => !Shows("S7Canvas(Clone)") && Shows("Ui_Menu(Clone)/Tiles")), TouchScreen.Show());
        // The battle day and its activity over (the server's clock nine days on): the gang tile, once the screen's 30 s cache is past,
        // shows the fight's result with both gangs' ranks, then the ended activity's rank reward, the first place's 50 gems, paid.
        servers.Game.Away = TimeSpan.FromDays(9);
        int gems = Game_SaveLoad.rwGem;
        TouchScreen.Wait(1900);
        Start.Tap(TouchScreen.PathOf(UnityEngine.Object.FindObjectsOfType<Ui_Menu_FunctionItem>().First(i => i.rFunctionType == eMenuFunctionType.s7).transform));
        const string Result = "S7Canvas(Clone)/S7RoundResultCanvas(Clone)/Root/", Prize = "S7ActivityRewardCanvas(Clone)/";
        Assert.True(Start.Until(() => TextOf(Result + "Win/Rank") == "1" && TextOf(Result + "Fail/Rank") == "2"), TouchScreen.Show());
        Assert.Equal(("Bears", "3", "+3"), (TextOf(Result + "Win/Stars/Name"), TextOf(Result + "Win/Stars/Star"), TextOf(Result + "Win/AddScore")));
        Start.Tap(Result + "BtnClose");
        Assert.True(Start.Until(() => TextOf(Prize + "Rewards/Reward(Clone)/Count") == "50" && Shows(Prize + "Rewards/Reward(Clone)/Gem")), TouchScreen.Show());
        Assert.Equal(("1", gems + 50), (TextOf(Prize + "Rank"), Game_SaveLoad.rwGem));
        Start.Tap(Prize + "BtnClose");
        // A tab switch checks again: the result already shown does not pop up a second time.
        Assert.True(Start.Until(() => !Shows(Prize) && Shows(Gang + "Tabs/Tab0")), TouchScreen.Show());
        Start.Tap(Gang + "Tabs/Tab0");
        TouchScreen.Wait(120);
        Assert.False(Shows(Result + "BtnClose"), TouchScreen.Show());
    }

    // A gang fight's defender whose role data this game cannot read is still fought, with nothing equipped: the attack's result.
    [Fact]
    public void AGangFightDefenderWhoseDataCannotBeReadIsFought()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        BattleTests.AutoPathOn();
        OpenGangs();
        MakeGang("Bears");
        servers.Game.OtherGangs = new[] { new StandInServers.GameServer.GangUpload { Name = "Foxes", Master = "Bob", MasterLv = 12, EnterCondition = 1,
            Bd = CommonCode.JsonRW.saveStr(new ArenaRoleInfo { _roleName = "Bob", _roleData = "not a role" }, false) } };
        Start.Tap(Gang + "Tabs/Tab4");
        Assert.True(Start.Until(() => Shows(Gang + "Panels/Battle/Btts/BtnMatch") && !Ui_Guide.isInGuide() || Guide() && false), TouchScreen.Show());
        Start.Tap(Gang + "Panels/Battle/Btts/BtnMatch");
        const string Enemy = "S7Canvas(Clone)/S7EnemyBattleDayConfigCanvas(Clone)/";
        Assert.True(Start.Until(() => Shows(Enemy + "Btts/BtnBattle") && TextOf(Enemy + "Members/Member(Clone)[0]/Name") == "Bob" && !Ui_Guide.isInGuide() || Guide() && false), TouchScreen.Show());
        Start.Tap(Enemy + "Btts/BtnBattle");
        Assert.True(BattleTests.PlayUntil(() => Shows("S7BattleResultCanvas(Clone)/BtnOk")), TouchScreen.Show());
        Assert.True(Shows("S7BattleResultCanvas(Clone)/Win"));
    }

    // The game's gang DAO (internal to the game) called by name with these arguments.
    static void GangDao(string method, params object[] args) =>
        typeof(Season7.S7Dao).Assembly.GetType("DataNet.GangNetDao").GetMethod(method, args.Select(a => a.GetType()).ToArray()).Invoke(null, args);

    // A call of another role's game through the gang DAO (its global id, gang and member id the DAO's parameters) that succeeds;
    // then the player's parameters again.
    static void AsRole(string globalId, int gangId, int memberId, string method, params object[] args)
    {
        GangDao("initGangParame", globalId, "s1", gangId, memberId);
        Assert.Equal(0, Call(done => GangDao(method, args.Append(done).ToArray())));
        Season7.S7Dao.InitGangParams();
    }

    // A gang's master edits its description and notice on the info tab and picks its join condition on the members tab: the
    // server's gang has them.
    [Fact]
    public void AGangsMasterSetsItsDescriptionNoticeAndJoinCondition()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        OpenGangs();
        MakeGang("Bears");
        foreach (var (edit, text) in new[] { ("Des", "Fishers"), ("Notice", "Nine") })
        {
            Start.Tap(Gang + "Panels/Info/Edit" + edit);
            Assert.True(TouchScreen.Type(Gang + "Panels/Info/" + edit + "Editor/Field", text));
            Start.Tap(Gang + "Panels/Info/" + edit + "Editor/BtnOk");
            Assert.True(Start.Until(() => TextOf(Gang + "Panels/Info/" + edit) == text && !Shows(Gang + "Panels/Info/" + edit + "Editor")), TouchScreen.Show());
        }
        Start.Tap(Gang + "Tabs/Tab1");
        Assert.True(Start.Until(() => Shows(Gang + "Tool/Type2")));
        Start.Tap(Gang + "Tool/Type2"); // closed to entry (it was made free)
        Assert.True(Start.Until(() => Season7.S7Data.Data.gangInfo.enterGangCond == EnterGangCondtion.NOTENTER));
        Season7.S7Data.Data.gangInfo = null;
        Assert.Equal(0, Call(Season7.S7Dao.ReloadMyGangInfo));
        var info = Season7.S7Data.Data.gangInfo;
        Assert.Equal(("Fishers", "Nine", EnterGangCondtion.NOTENTER), (info.introduce, info.notice, info.enterGangCond));
    }

    // A master's member list tells when each member last signed in: its own role, whose game loaded its save minutes ago.
    [Fact]
    public void AGangsMemberListTellsWhenAMemberLastSignedIn()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        OpenGangs();
        MakeGang("Bears");
        Start.Tap(Gang + "Tabs/Tab1");
        Assert.True(Start.Until(() => TextOf(Gang + "Panels/Members/List/Member(Clone)/LoginTime") is string t &&
            Enumerable.Range(1, 59).Any(m => t == string.Format(CommonCode.Ex.local("ui_minuteBefore"), m))), TouchScreen.Show());
    }

    // A gang's master takes in members: of two roles applying, one refused and one agreed on the member tool's request list; a member
    // of the player's club invited from the tool's invite list, who agrees; the one agreed made assistant, a plain member again, then master.
    [Fact]
    public void AGangsMasterTakesInAnApplicantAndAnInvitedClubMemberAndHandsOutRoles()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        // The player's club (season 4) and another member of it, Cat.
        int version = Vals_Season.Inst._teamVersion;
        Assert.Equal(0, Call(done => ClubNetDao.CreateClub(version, Season4.Season4Data.Data.userGId, "Hero", "s1", 0, "Owls", "", false, done)));
        Assert.True(Frames.Run(Season4.S4DataLoadListener.LoadClubInfo()) && Season4.Season4Data.Data.HasClub());
        Assert.Equal(0, Call(done => ClubNetDao.JoinClub("s1_cat", "Cat", "s1", 0, Season4.Season4Data.Data.clubInfo.id, version, done)));
        OpenGangs();
        MakeGang("Bears");
        Start.Tap(Gang + "Tabs/Tab1");
        Assert.True(Start.Until(() => Shows(Gang + "Tool/Type0")), TouchScreen.Show());
        Start.Tap(Gang + "Tool/Type0"); // its members reviewed
        Assert.True(Start.Until(() => Season7.S7Data.Data.gangInfo.enterGangCond == EnterGangCondtion.PLAYENTER), TouchScreen.Show());
        foreach (var name in new[] { "Ann", "Bob" })
            AsRole("s1_" + name, 0, 0, "applyEnterGang", Season7.S7Data.Data.gangInfo.gangId, "Bears", name, "s1", 5);
        const string Requests = "S7Canvas(Clone)/S7JoinRequestCanvas(Clone)/", Invite = "S7Canvas(Clone)/S7InviteCanvas(Clone)/", Members = Gang + "Panels/Members/List/";
        Start.Tap(Gang + "Tabs/Tab0");
        Start.Tap(Gang + "Tabs/Tab1"); // the list of applications loaded again
        Assert.True(Start.Until(() => TextOf(Gang + "Tool/Requests/Count") == "2"), TouchScreen.Show());
        Start.Tap(Gang + "Tool/BtnRequests");
        Assert.True(Start.Until(() => TextOf(Requests + "List/Item(Clone)[1]/Normal/Name") == "Bob"), TouchScreen.Show());
        Start.Tap(Requests + "List/Item(Clone)[1]");
        Start.Tap(Requests + "Btts/BtnRefuse");
        Assert.True(Start.Until(() => TextOf(Requests + "List/Item(Clone)/Normal/Name") == "Ann" && !Game_GlbFunc.isScreenLocked()), TouchScreen.Show());
        Start.Tap(Requests + "List/Item(Clone)");
        Start.Tap(Requests + "Btts/BtnAgree");
        // The list closed once the gang's info is loaded again.
        Assert.True(Start.Until(() => !Shows(Requests + "List/Item(Clone)") && Season7.S7Data.Data.gangInfo.gangMembers.Count == 2), TouchScreen.Show());
        Start.Tap(Requests + "BtnClose");
        Assert.True(Start.Until(() => TextOf(Members + "Member(Clone)[1]/Name") == "Ann" && !Shows(Gang + "Tool/Requests")), TouchScreen.Show());

        Start.Tap(Gang + "Tool/Invite");
        Assert.True(Start.Until(() => TextOf(Invite + "List/Member(Clone)/Name") == "Cat" && !Game_GlbFunc.isScreenLocked()), TouchScreen.Show());
        Start.Tap(Invite + "List/Member(Clone)/BtnInvite");
        Assert.True(Start.Until(() => Shows(Invite + "List/Member(Clone)/Invited")), TouchScreen.Show());
        Start.Tap(Invite + "BtnClose");
        // Cat's invitation as the gang's invited list has it, agreed by Cat's game.
        Assert.Equal(0, Call(done => Season7.S7Dao.LoadInvitedList(true, done)));
        var invite = Season7.S7Data.Data.invitedList.Single();
        Assert.Equal(("Bears", "Hero", "Cat"), (invite.gangName, invite.invitName, invite.gameUserName));
        AsRole("s1_cat", 0, 0, "agreeEnterGang", invite.id, 1);

        // Each change picked on Ann's row and confirmed; the rows as the server lists them again.
        string Career(int i) => TextOf(Members + "Member(Clone)[" + i + "]/Career");
        foreach (var (button, row, career) in new[] { ("BtnAssistant", 1, "s7_gang_assistant"), ("BtnCancelAssistant", 1, "s7_gang_member"), ("BtnMaster", 0, "s7_gang_master") })
        {
            Start.Tap(Members + "Member(Clone)[1]/BtnOpt");
            Start.Tap(Gang + "Panels/Members/Opt/Root/Content/" + button);
            TapMsgBoxOk();
            Assert.True(Start.Until(() => TextOf(Members + "Member(Clone)[2]/Name") == "Cat" && TextOf(Members + "Member(Clone)[" + row + "]/Name") == "Ann" &&
                Career(row) == CommonCode.Ex.local(career)), TouchScreen.Show());
        }
        Assert.Equal(("Hero", CommonCode.Ex.local("s7_gang_member")), (TextOf(Members + "Member(Clone)[1]/Name"), Career(1)));
        Assert.False(Shows(Gang + "Tool"));
    }

    // Invitations of two other gangs' masters, shown by the HUD's pop-up when the game starts again (as the app's return does it):
    // the second one picked and accepted puts the player in its gang.
    [Fact]
    public void AnInvitationFromTheHudsPopUpIsAccepted()
    {
        using var servers = Start.Game();
        servers.Game.OtherGangs = new[] { "Wolves", "Foxes" }.Select(n => new StandInServers.GameServer.GangUpload { Name = n, Master = "Ann", MasterLv = 10, EnterCondition = 1 });
        Start.PastGuide();
        OpenGangs();
        GangInfoListEntity gangs = null;
        Assert.Equal(0, Call(done => GangDao("getGangList", 0, 0, (Action<GangInfoListEntity>)(list => { gangs = list; done(0); }), done)));
        foreach (var g in gangs.rows)
            AsRole(g.masterGloblId, g.gangId, g.gangMembers[0].id, "invitEnterGang", Season7.S7Dao.myUserGID, "Hero", "s1", 1);
        // Back in play (the gang screen and the menu closed, the game saved), the game started again as the app's return does it.
        Start.Tap("S7Canvas(Clone)/BtnBack");
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Menu(Clone)/BtnClose")));
        Assert.True(Start.Until(() => !Shows("Ui_Menu(Clone)") && !Game_GlbFunc.isScreenLocked()));
        bool saved = false;
        Game_SaveLoad.save(true, () => saved = true);
        Assert.True(Start.Until(() => saved));
        Game_GlbFunc.reloadGame(Game_SaveLoad.rwNetSaveSlot);
        const string Invites = "S7ReceivedInviteCanvas(Clone)/";
        Assert.True(Start.Until(() => Shows(Invites + "List/Item(Clone)[1]") || PopUp() && false), TouchScreen.Show());
        Start.Tap(Invites + "List/Item(Clone)[1]");
        Start.Tap(Invites + "BtnAccept");
        Assert.True(Start.Until(() => Season7.S7Data.Data.gangInfo?.gangName == "Foxes" && !Shows(Invites)));
    }
}
