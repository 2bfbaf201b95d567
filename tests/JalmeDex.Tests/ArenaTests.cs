// Arena, rankings, clubs and gang chat from the start, through the game's own calls to its servers, then the rules
// they rest on.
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
    public void TheNewcomerRankListsThePlayerInItsPlace()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        int slot = Game_SaveLoad.rwNetSaveSlot;
        Game_SaveLoad.rwNetSaveSlot = slot + 1;
        Assert.Equal(0, Call(done => NewComerRankDao.SignUpNewComerRank(500, done)));
        Game_SaveLoad.rwNetSaveSlot = slot;
        Assert.Equal(0, Call(done => NewComerRankDao.SignUpNewComerRank(300, done)));

        List<GlobalRankUserEntity> list = null;
        Assert.Equal(0, Call(done => NewComerRankDao.GetNewComerRankList((r, l) => { list = l; done(r); })));
        Assert.Equal(new[] { (500, 1), (300, 2) }, list.Select(e => (e.score, e.rank)));
        Assert.Equal((Game_SaveLoad.rwRoleId_real, Ex_DataNetOp.getServerName()), (list[1].userId, list[1].serverName));
        GlobalRankUserEntity self = null;
        Assert.Equal(0, Call(done => NewComerRankDao.GetMyNewComerRank((r, e) => { self = e; done(r); })));
        Assert.Equal(2, self.rank);
    }

    [Fact]
    public void AClubIsMadeFoundJoinedAndLeft()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        Assert.Equal(0, Call(ClubNetDao.LoadClubServerUrl));
        Assert.Equal(0, Call(done => ClubNetDao.CreateClub(1, "s1_1", "Ann", "s1", 10, "Wolves", "we hunt", false, done)));
        S4ClubSearchReplyEntity found = null;
        Assert.Equal(0, Call(done => ClubNetDao.RandSearchClubs(1, 10, 30, (r, e) => { found = e; done(r); })));
        var club = Assert.Single(found.rows);
        Assert.Equal(("Wolves", 1), (club.clubName, club.memberCount));

        IEnumerable<string> Members()
        {
            S4ClubMembersReplyEntity members = null;
            Assert.Equal(0, Call(done => ClubNetDao.GetClubMembers(club.id, (r, e) => { members = e; done(r); })));
            return members.list.Select(m => m.userName);
        }
        Assert.Equal(0, Call(done => ClubNetDao.JoinClub("s1_2", "Bob", "s1", 5, club.id, 1, done)));
        Assert.Equal(new[] { "Ann", "Bob" }, Members());
        Assert.Equal(0, Call(done => ClubNetDao.LeaveClub("s1_2", done)));
        Assert.Equal(new[] { "Ann" }, Members());
        S4GetClubInfoReplyEntity info = null;
        Assert.Equal(0, Call(done => ClubNetDao.GetClubInfo(1, "s1_2", club.id, (r, e) => { info = e; done(r); })));
        Assert.Equal(0, info.clubId);
    }

    [Fact]
    public void AGangChatMessageIsRelayedToASecondConnection()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        int registered = -1;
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
}
