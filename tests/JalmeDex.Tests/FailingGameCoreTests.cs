// Tests of the game's core that fail on a fault in the game's own code; each is skipped with the fault it meets
// and goes back in once the fault is mended.
using System.Collections.Generic;
using CommonCode;
using DataNet;
using JalmeDex;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class FailingGameCoreTests
{
    const string StateTestBFault = "StateTestB.cs:6 declares StateTestB : IState only, so Fsm<IStateTest>.change(\"StateTestB\") " +
        "(StateTestA.cs:34) throws 'StateTestB is not IStateTest' and the hand-over never happens";

    [Fact(Skip = StateTestBFault)]
    public void StateMachineHandsOverBetweenStatesByName()
    {
        Frames.Fresh();
        Fsm<IStateTest>.clearStates();
        var log = new List<LogType>();
        Application.LogCallback record = (msg, stack, type) => log.Add(type);
        Application.logMessageReceived += record;
        try
        {
            Assert.True(Fsm<IStateTest>.change("StateTestA"));
            float start = Time.time;
            // StateTestA hands over to StateTestB after three seconds, and B hands back after three more.
            Assert.True(Player.RunUntil(() => Fsm<IStateTest>.rCurState is StateTestB, 1000));
            Assert.InRange(Time.time - start, 2.9f, 3.2f);
            Assert.True(Player.RunUntil(() => Fsm<IStateTest>.rCurState is StateTestA, 1000));
        }
        finally
        {
            Application.logMessageReceived -= record;
            Fsm<IStateTest>.clearStates();
        }
        Assert.DoesNotContain(LogType.Exception, log);
    }

    const string ToRightBase64Fault = "SArchiveParse.cs:97 returns every string whose length is a multiple of 4 before " +
        "looking at its last character, so the m == 3 branch (line 116, a copy that lost one '=' and got a stray " +
        "character) is never reached and such a copy still fails to decode";

    [Fact(Skip = ToRightBase64Fault)]
    public void ArchiveParseRepairsACopyThatLostOnePaddingCharacter()
    {
        Frames.Fresh();
        // The first of these archives whose text ends in exactly one padding character.
        string text = null, packed = null;
        for (int slot = 1; packed == null || !packed.EndsWith("=") || packed.EndsWith("=="); slot++)
            packed = SG_GZIP.Compress(text = "{\"slot\":" + slot + "}");
        var parse = new GameObject("SArchiveParse").AddComponent<SArchiveParse>();
        parse.check = true;
        parse.pData = packed.TrimEnd('=') + "\u0019";
        parse.SendMessage("ParseBase64");
        Assert.Equal(text, parse.aData);
    }

    const string PlayerIntSetFault = "JalmeDex/Ex.cs:490 the int overload of setProp masks a player's value with the int " +
        "Sec_Bit.encode (an XOR) and stores that int in the float _val, while getProp/getPropInt unmask with the float " +
        "decode (Ex.cs:436 uses the float encode): setProp(rtHp, 0) on the player's data, as Game_Level_Combo.cs:358 and " +
        "Game_Level_Hunter.cs:365 do at time-out, leaves a huge rtHp";

    [Fact(Skip = PlayerIntSetFault)]
    public void APlayersPropertySetFromAWholeNumberReadsBackThatNumber()
    {
        Frames.Fresh();
        var saved = Game_Role._playerFData;
        var data = JalmeDex.Ex.rolePropsBuild();
        Game_Role._playerFData = data;
        try
        {
            data.setProp(eRolePropType.rtHp, 0);
            Assert.Equal(0f, data.getProp(eRolePropType.rtHp, GetPropType.noLimit), 0.01);
            data.setProp(eRolePropType.aiDis, 1000);
            Assert.Equal(1000f, data.getProp(eRolePropType.aiDis, GetPropType.noLimit), 0.01);
        }
        finally
        {
            Game_Role._playerFData = saved;
        }
    }

    const string PlayerIntFault = "JalmeDex/Ex.cs:453 getPropInt truncates Sec_Bit.decode of the player's masked float, and " +
        "CommonCode/Sec_Bit.cs:45-53 brings a value back only to float precision (encoded as val * 2..4 + up to 10000), " +
        "so a stored 20 can read 19.9998 and getPropInt gives 19, depending on the run's random keys";

    [Fact(Skip = PlayerIntFault)]
    public void ThePlayersWholeNumberPropertiesReadBackExactly()
    {
        Frames.Fresh();
        var saved = Game_Role._playerRunData;
        var data = JalmeDex.Ex.rolePropsBuild();
        Game_Role._playerRunData = data;
        try
        {
            for (int v = 1; v <= 1000; v++)
            {
                data.setProp(eRolePropType.atk, (float)v);
                Assert.Equal(v, data.getPropInt(eRolePropType.atk));
            }
        }
        finally
        {
            Game_Role._playerRunData = saved;
        }
    }
}
