// Tests of the game's core (002_JalmeDex) that run without views: numbers, saves, archives, dates, tables, messages,
// element charges and the factory, each through the game's own calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using CommonCode;
using DataNet;
using JalmeDex;
using Network.Msg;
using SDG.Int;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>
/// Calls the game's core code directly and checks its results against worked values. State is
/// shared between tests through statics such as Game_Role._playerRunData, Game_SaveLoad's slot
/// fields, LangPack.rwCurLang, DInt.OnValueCheatEvent and the Fsm states. Where a test changes one
/// of these, it usually saves the old value first and restores it in a finally block. Tests that
/// wait on game time step frames with Player.RunFrames or Player.RunUntil and measure against
/// Time.time. Logged records which log types a call writes, so a test can expect an error or
/// exception and still pass.
/// </summary>
public class GameCoreTests
{
    // The log types that the game writes while it does act.
    internal static List<LogType> Logged(Action act)
    {
        var log = new List<LogType>();
        // Only the log type is kept; the message and stack trace are ignored, because the tests
        // only ask whether an Error or Exception was written.
        Application.LogCallback record = (msg, stack, type) => log.Add(type);
        // The handler is static and global, so it must be removed in finally; otherwise a throwing
        // act would leave it attached and later tests would record into a stale list.
        Application.logMessageReceived += record;
        try
        {
            act();
        }
        finally
        {
            Application.logMessageReceived -= record;
        }
        // The list is in the order the log entries arrived, and it is empty when act wrote
        // nothing.
        return log;
    }

    // ---- DInt ----

    [Fact]
    public void DIntKeepsItsValueThroughArithmeticAndTheSerializedStore()
    {
        Frames.Fresh();
        // DInt converts implicitly from int, so increment and decrement below run through its own
        // operators rather than on a plain int.
        DInt gold = 41;
        gold++;
        Assert.Equal(42, (int)gold);
        gold--;
        gold--;
        Assert.Equal(40, (int)gold);
        // Equality and hash code must agree for equal values, so a DInt can serve as a dictionary
        // key.
        Assert.Equal((DInt)40, gold);
        Assert.Equal(((DInt)40).GetHashCode(), gold.GetHashCode());
        Assert.Equal("40", gold.ToString());
        // An unset DInt reads as 0, so a default field needs no initialisation.
        Assert.Equal(0, (int)default(DInt));

        // A negative value has to survive the JsonUtility round trip as well.
        var restored = JsonUtility.FromJson<DInt>(JsonUtility.ToJson((DInt)(-123456)));
        Assert.Equal(-123456, (int)restored);
        // The serialized form must not contain the plain decimal digits, which shows the stored
        // field is masked rather than the raw int.
        Assert.DoesNotContain("123456", JsonUtility.ToJson((DInt)123456));
    }

    [Fact]
    public void DIntReportsAStoreChangedFromOutsideAndNotAnIntactOne()
    {
        Frames.Fresh();
        // The handler is static, so the test keeps the previous one and puts it back in finally.
        var saved = DInt.OnValueCheatEvent;
        int cheats = 0;
        DInt.OnValueCheatEvent = () => cheats++;
        try
        {
            var store = JsonNode.Parse(JsonUtility.ToJson((DInt)500));
            // Loading an untouched store and reading a default DInt must both leave the counter at
            // 0, so a cheat is reported only for a store that does not check out.
            int intact = JsonUtility.FromJson<DInt>(store.ToJsonString());
            int zero = default(DInt);
            Assert.Equal(500, intact);
            Assert.Equal(0, cheats);

            // Flipping a single bit of the stored _enc field stands for an edit made outside the
            // game; the value read back must differ and the handler must fire exactly once.
            store["_enc"] = (int)store["_enc"] ^ 0x400;
            int changed = JsonUtility.FromJson<DInt>(store.ToJsonString());
            Assert.NotEqual(500, changed);
            Assert.Equal(1, cheats);
        }
        finally
        {
            DInt.OnValueCheatEvent = saved;
        }
    }

    // ---- Role properties ----

    static Game_Role_PropMod Mod(eOp op, eRolePropType type, float val) =>
        new Game_Role_PropMod { _op = op, _prop = new Game_Role_Property(type, val) };

    [Fact]
    public void PropertyModsAddUpAndComeOffExactlyAlsoInThePlayersMaskedData()
    {
        Frames.Fresh();
        GameAssets.Open();
        // calModVal is checked against the game's own result for the bit operation before any of
        // the array-based mods run.
        Assert.Equal(8f, JalmeDex.Ex.calModVal(7f, eOp.bit, 3f));

        var baseData = JalmeDex.Ex.rolePropsBuild();
        baseData.setProp(eRolePropType.atk, 20f);
        // plain is an ordinary array, while player becomes Game_Role._playerRunData; each mod runs
        // on both arrays to show that the masked storage gives the same arithmetic.
        var plain = (Game_Role_Property[])baseData.Clone();
        var player = (Game_Role_Property[])baseData.Clone();
        // _playerRunData is static and is swapped for the duration of the test, then restored in
        // finally.
        var savedRun = Game_Role._playerRunData;
        Game_Role._playerRunData = player;
        try
        {
            player.setProp(eRolePropType.atk, 20f);
            // Once the array is the player's run data, the raw _val no longer holds 20, so reads
            // must go through getProp.
            Assert.NotEqual(20f, player[(int)eRolePropType.atk]._val);

            // Starting from a base atk of 20: add 5 gives 25; mul 0.5 adds half of the base (10),
            // giving 35; rep 50 moves the base-derived part up by 30, giving 65.
            var mods = new[] { Mod(eOp.add, eRolePropType.atk, 5f), Mod(eOp.mul, eRolePropType.atk, 0.5f), Mod(eOp.rep, eRolePropType.atk, 50f) };
            var expected = new[] { 25f, 35f, 65f };
            for (int i = 0; i < mods.Length; i++)
            {
                foreach (var data in new[] { plain, player })
                {
                    // calculate returns the mod's own value (5, 0.5, 50) and not the new atk,
                    // which is checked separately on the next line.
                    Assert.Equal(mods[i]._prop._val, mods[i].calculate(data, baseData, 0f));
                    Assert.Equal(expected[i], data.getProp(eRolePropType.atk), 0.01);
                }
            }
            // The mods are removed in reverse order through Ex.mod with its flag set to false, and
            // atk must come back to exactly 20; the masked array is allowed a 0.01 tolerance.
            foreach (var mod in mods.Reverse())
                foreach (var data in new[] { plain, player })
                    JalmeDex.Ex.mod(data, baseData, mod._op, mod._prop._type, mod._prop._val, false, null);
            Assert.Equal(20f, plain.getProp(eRolePropType.atk));
            Assert.Equal(20f, player.getProp(eRolePropType.atk), 0.01);

            // A power raises the mod by its share.
            Assert.Equal(15f, Mod(eOp.add, eRolePropType.atk, 10f).calculate(plain, baseData, 0.5f));
            // The extra share takes the add of 10 up to 15, so atk goes from 20 to 35.
            Assert.Equal(35f, plain.getProp(eRolePropType.atk));
        }
        finally
        {
            Game_Role._playerRunData = savedRun;
        }
    }

    [Fact]
    public void PoolsRefillUpToTheirMaximumAndTransfersNeverDrainHpToZero()
    {
        Frames.Fresh();
        GameAssets.Open();
        var baseData = JalmeDex.Ex.rolePropsBuild();
        var data = JalmeDex.Ex.rolePropsBuild();
        data.setProp(eRolePropType.hp, 100f);
        data.setProp(eRolePropType.rtHp, 80f);

        // rtHp 80 plus 50 would give 130, but it is capped at hp 100; the returned 50 is the mod's
        // value, not the amount actually gained.
        Assert.Equal(50f, Mod(eOp.add, eRolePropType.rtHp, 50f).calculate(data, baseData, 0f));
        Assert.Equal(100f, data.getProp(eRolePropType.rtHp));
        data.setProp(eRolePropType.rtHp, 40f);
        // mul 0.1 on rtHp is a share of hp 100, so it adds 10: 40 becomes 50.
        Assert.Equal(10f, Mod(eOp.mul, eRolePropType.rtHp, 0.1f).calculate(data, baseData, 0f));
        Assert.Equal(50f, data.getProp(eRolePropType.rtHp));

        var drainer = JalmeDex.Ex.rolePropsBuild();
        var drained = JalmeDex.Ex.rolePropsBuild();
        drained.setProp(eRolePropType.hp, 10f);
        drainer.setProp(eRolePropType.atk, 5f);
        var drain = new Game_RolePropChange { _from = eRolePropType.hp, _to = eRolePropType.atk, _keepFromVal = false };
        // The drain moves the whole hp of 10 onto atk (5 becomes 15), while hp itself stops at 1
        // rather than 0.
        drain.calculate(drained, drained, drainer, 0f, null, null);
        Assert.Equal(15f, drainer.getProp(eRolePropType.atk));
        Assert.Equal(1f, drained.getProp(eRolePropType.hp));

        drained.setProp(eRolePropType.hp, 10f);
        // With _maxRate 4 the transfer is capped at 4: atk goes from 15 to 19 and hp from 10 to 6.
        drain._maxRate = 4f;
        drain.calculate(drained, drained, drainer, 0f, null, null);
        Assert.Equal(19f, drainer.getProp(eRolePropType.atk));
        Assert.Equal(6f, drained.getProp(eRolePropType.hp));

        var copy = new Game_RolePropChange { _from = eRolePropType.hp, _to = eRolePropType.atk, _fromRate = 0.5f, _isMul = true };
        // hp 6 times _fromRate 0.5 gives 3, and with _isMul that 3 scales the current atk, so 19
        // becomes 19 + 19*3 = 76; hp stays at 6.
        copy.calculate(drained, drained, drainer, 0f, null, null);
        Assert.Equal(19f + 19f * 3f, drainer.getProp(eRolePropType.atk));
        Assert.Equal(6f, drained.getProp(eRolePropType.hp));
    }

    // ---- SG_GZIP and SArchiveParse ----

    [Fact]
    public void GzipSaveTextRoundTripsAndOnlyMarkedTextCountsAsCompressed()
    {
        // The text mixes multibyte characters with a long, repetitive list, so it must compress to
        // something shorter and still come back byte for byte.
        string save = "{\"role\":\"勇者\",\"gold\":1200,\"items\":[" + string.Join(",", Enumerable.Range(0, 200)) + "]}";
        string packed = SG_GZIP.Compress(save);
        Assert.True(SG_GZIP.isGZIPData(packed));
        Assert.True(packed.Length < save.Length);
        Assert.Equal(save, SG_GZIP.Decompress(packed));

        // Only text carrying the gzip marker counts; plain JSON, the empty string and null are all
        // reported as not compressed.
        Assert.False(SG_GZIP.isGZIPData(save));
        Assert.False(SG_GZIP.isGZIPData(""));
        Assert.False(SG_GZIP.isGZIPData(null));
    }

    static SArchiveParse Archive(string fields)
    {
        // A fresh component each time; FromJsonOverwrite fills only the fields named in the JSON,
        // so "{}" leaves the defaults in place.
        var parse = new GameObject("SArchiveParse").AddComponent<SArchiveParse>();
        JsonUtility.FromJsonOverwrite(fields, parse);
        return parse;
    }

    [Fact]
    public void ArchiveParseReadsGzipAndPlainArchivesAndRepairsACutOneWhenChecking()
    {
        Frames.Fresh();
        string text = "{\"slot\":2,\"name\":\"测试\"}";

        var gz = Archive("{}");
        gz.pData = SG_GZIP.Compress(text);
        // ParseBase64 is a private method, reached here by the same SendMessage route that
        // GMHelp-style tooling uses; its result lands in aData.
        gz.SendMessage("ParseBase64");
        Assert.Equal(text, gz.aData);

        var plain = Archive("{}");
        // Plain base64 with no gzip marker must also decode, straight to the UTF-8 text.
        plain.pData = Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        plain.SendMessage("ParseBase64");
        Assert.Equal(text, plain.aData);

        // A pasted copy that got a stray character at its end, with or without the padding lost.
        string packed = SG_GZIP.Compress(text);
        // This check pins the compressed text to two padding characters, so the second pasted form
        // really has lost padding.
        Assert.EndsWith("==", packed);
        foreach (var pasted in new[] { packed + "\u0019", packed.TrimEnd('=') + "\u0019" })
        {
            // check is turned on only for the damaged copies; the repair is expected only when
            // checking is asked for.
            var repaired = Archive("{\"check\":true}");
            repaired.pData = pasted;
            repaired.SendMessage("ParseBase64");
            Assert.Equal(text, repaired.aData);
        }
    }

    [Fact]
    public void ArchiveParseEncryptsAnArchiveForItsAccountSlotAndDecryptsIt()
    {
        Frames.Fresh();
        string text = "{\"lv\":30}";
        var tool = Archive("{\"accountName\":\"acc-1\",\"pKey\":\"pk-0123456789abcdef\",\"slot\":1}");
        tool.data = text;
        tool.SendMessage("SeSave");
        // The encrypted text starts with the prefix, then the slot, then the first ten characters
        // of pKey, then the account name, so a save shows which account slot wrote it.
        Assert.StartsWith(SaveSecurityUtil.PRE + "1_pk-0123456|acc-1,", tool.sData);
        // The value 30 must not appear, which shows the body is encrypted and not only wrapped.
        Assert.DoesNotContain("30", tool.sData);

        // The encrypted output goes back in as input, and ParseSe must return the original text in
        // pData.
        tool.data = tool.sData;
        tool.SendMessage("ParseSe");
        Assert.Equal(text, tool.pData);
    }

    // The debug helper turns plain save text into a new save for an account slot, and that save back into its text.
    [Fact]
    public void TheDebugHelperTurnsANewSaveBackIntoItsSaveText()
    {
        Frames.Fresh();
        string text = "{\"glbData\":{\"rwTaskReward\":12}}";
        var help = new GameObject("RtDataViewHelp").AddComponent<GMHelp.RtDataViewHelp>();
        help.pKey = "pk-0123456789abcdef";
        help.slot = 1;
        help.accountName = "acc-1";
        help.oldSaveData = text;
        // LoadNewSaveData reads oldSaveData and writes newSaveData under the same prefix layout as
        // SeSave.
        help.LoadNewSaveData();
        Assert.StartsWith(SaveSecurityUtil.PRE + "1_pk-0123456|acc-1,", help.newSaveData);

        // oldSaveData is cleared first, so the equality check below can only pass if LoadSaveData
        // rebuilt it from newSaveData.
        help.oldSaveData = null;
        help.LoadSaveData();
        Assert.Equal(text, help.oldSaveData);
    }

    [Fact]
    public void ArchiveParseLogsACorruptedArchiveInsteadOfReadingIt()
    {
        Frames.Fresh();
        var bad = Archive("{}");
        // The gzip marker followed by characters that are not base64 must fail, be logged as an
        // exception and leave the previous aData untouched.
        bad.pData = SG_GZIP.versionGZIP + "not*base64!";
        bad.aData = "before";
        var log = Logged(() => bad.SendMessage("ParseBase64"));
        Assert.Equal("before", bad.aData);
        Assert.Contains(LogType.Exception, log);

        // Base64 that is not gzip inside is refused too.
        var notGzip = Archive("{}");
        // Valid base64 whose bytes are not gzip is refused in the same way; aData keeps its
        // default of null.
        notGzip.pData = SG_GZIP.versionGZIP + Convert.ToBase64String(Encoding.UTF8.GetBytes("plain text"));
        log = Logged(() => notGzip.SendMessage("ParseBase64"));
        Assert.Null(notGzip.aData);
        Assert.Contains(LogType.Exception, log);
    }

    // ---- Sensitive words ----

    [Fact]
    public void SensitiveWordsAreMaskedInsideEnglishTextAndOnlyAsWholeTextElsewhere()
    {
        Frames.Fresh();
        GameAssets.Open();
        // The current language is static and picks the masking rule, so it is restored in finally.
        string lang = LangPack.rwCurLang;
        try
        {
            LangPack.rwCurLang = SystemLanguage.English.ToString();
            // In English the spaces and the ampersand are dropped before matching, and each banned
            // word inside the text is replaced by one star per letter.
            Assert.Equal("you****ing****!", Lang_Sensitive.getSafeStr("you fuck ing&shit!"));
            Assert.Equal("finewords", Lang_Sensitive.getSafeStr("fine words"));

            LangPack.rwCurLang = SystemLanguage.Chinese.ToString();
            // In Chinese a banned word is masked only when it is the whole text; the same word
            // inside a longer sentence passes unchanged.
            Assert.Equal("**", Lang_Sensitive.getSafeStr("傻逼"));
            Assert.Equal("你是傻逼", Lang_Sensitive.getSafeStr("你是傻逼"));
            // checkIsSensitive needs an exact match, so a word with an extra letter is not
            // flagged.
            Assert.True(Lang_Sensitive.checkIsSensitive("shit"));
            Assert.False(Lang_Sensitive.checkIsSensitive("shits"));
        }
        finally
        {
            LangPack.rwCurLang = lang;
        }
    }

    [Fact]
    public void AHotFixWordListReplacesTheShippedOneUntilItIsGone()
    {
        Frames.Fresh();
        GameAssets.Open();
        // The hot-fix list is looked up under this path in HUpdateFileReader.fileMap, and the test
        // puts text there directly in place of a downloaded file.
        const string file = "lang\\Fix\\sensitiveWords.txt";
        try
        {
            Assert.True(Lang_Sensitive.checkIsSensitive("fuck"));
            // The entries are split on the Chinese comma, CRLF, the Chinese enumeration comma,
            // spaces and tabs, with blanks trimmed, giving four words: 坏蛋, badword, scam and x.
            HUpdate.HUpdateFileReader.fileMap[file] = "坏蛋，badword\r\nbadword、 scam \tx";
            Lang_Sensitive.HotFixLangPackUpCfg();
            // Once the hot-fix list is loaded it replaces the shipped list rather than adding to
            // it, so a shipped word stops matching.
            Assert.False(Lang_Sensitive.checkIsSensitive("fuck"));
            Assert.True(Lang_Sensitive.checkIsSensitive("坏蛋"));
            Assert.True(Lang_Sensitive.checkIsSensitive("badword"));
            Assert.True(Lang_Sensitive.checkIsSensitive("scam"));
            Assert.True(Lang_Sensitive.checkIsSensitive("x"));
            Assert.False(Lang_Sensitive.checkIsSensitive("y"));
        }
        finally
        {
            // Unloading the file and reloading the config must bring the shipped list back, which
            // the two checks after finally confirm.
            HUpdate.HUpdateFileReader.UnLoadFile(file);
            Lang_Sensitive.HotFixLangPackUpCfg();
        }
        Assert.True(Lang_Sensitive.checkIsSensitive("fuck"));
        Assert.False(Lang_Sensitive.checkIsSensitive("badword"));
    }

    // ---- NetDateUtil ----

    [Fact]
    public void NetDatesParseServerTimestampsAndTextAndFormatBack()
    {
        // One day, one hour and 1.5 seconds in milliseconds after the epoch gives 1970-01-02
        // 01:00:01.500.
        var day2 = NetDateUtil.ParseTimeStamp(86400000L + 3600000L + 1500);
        Assert.Equal(new DateTime(1970, 1, 2, 1, 0, 1, 500), day2);
        // The formatted text has whole seconds only, so the 500 ms drop out of both formats.
        Assert.Equal("1970-01-02 01:00:01", NetDateUtil.FormateDateTime(day2));
        Assert.Equal("1970-01-02", NetDateUtil.FormateDate(day2));

        // A leap day close to midnight must survive formatting and parsing unchanged.
        var t = new DateTime(2024, 2, 29, 23, 59, 58);
        Assert.Equal(t, NetDateUtil.ParseDateTime(NetDateUtil.FormateDateTime(t)));
        Assert.Equal(t, NetDateUtil.ParseDateTimeOrNow(NetDateUtil.FormateDateTime(t), out bool ok));
        Assert.True(ok);
    }

    [Fact]
    public void NetDatesFallBackOnTextThatIsNoDate()
    {
        // Text that is not a date, and the empty string, both give the epoch instead of throwing.
        Assert.Equal(new DateTime(1970, 1, 1), NetDateUtil.ParseDateTimeOrZero("not a date"));
        Assert.Equal(new DateTime(1970, 1, 1), NetDateUtil.ParseDateTimeOrZero(""));

        var before = DateTime.Now;
        // For null the current time is returned and ok is false, so a caller can tell a fallback
        // from a parsed value.
        var now = NetDateUtil.ParseDateTimeOrNow(null, out bool ok);
        Assert.False(ok);
        Assert.InRange(now, before, DateTime.Now);

        // The strict parser throws on a month 13 rather than rolling it over.
        Assert.Throws<FormatException>(() => NetDateUtil.ParseDateTime("2024-13-45 99:00:00"));
    }

    // ---- ByteBuffer and the messages ----

    static byte[] Drain(ByteBuffer buf)
    {
        // Reads every readable byte one at a time, which leaves the buffer empty.
        var bytes = new byte[buf.ReadableBytes()];
        for (int i = 0; i < bytes.Length; i++) bytes[i] = buf.ReadByte();
        return bytes;
    }

    // A frame as TCPClient reads it: an order int, the message id, then the body.
    static byte[] Frame(Message msg, int order)
    {
        var body = new ByteBuffer(8);
        // write returns false on failure, so a broken message fails here instead of producing a
        // short frame.
        Assert.True(msg.write(body));
        var frame = new ByteBuffer(8);
        frame.WriteInt(order);
        frame.WriteInt(msg.getId());
        frame.WriteBytes(Drain(body));
        return Drain(frame);
    }

    static MsgBean Chat(string user, string content, long time)
    {
        var bean = new MsgBean();
        // A MsgBean is built through its setters, with no constructor arguments.
        bean.setSendUserId(user);
        bean.setMsgContent(content);
        bean.setCreateTime(time);
        return bean;
    }

    [Fact]
    public void ChatMessagesRoundTripThroughTheirFrameAndTheMessageFactory()
    {
        Frames.Fresh();
        var sent = new ResChatMsgsMessage();
        sent.setMsgBeans(new List<MsgBean>
        {
            Chat("u-1", "你好, world " + new string('x', 300), 1_700_000_000_123L),
            Chat(null, "", -1L),
        });

        var received = new ByteBuffer(Frame(sent, 526));
        // The order int comes back first and is read before the message id.
        Assert.Equal(526, received.ReadInt());
        // The factory maps the id written by getId back to a new message of the same type.
        var msg = MessageManager.getInstance().createMessage(received.ReadInt());
        var chats = Assert.IsType<ResChatMsgsMessage>(msg);
        Assert.True(chats.read(received));
        // read must consume the frame exactly, leaving no readable bytes.
        Assert.Equal(0, received.ReadableBytes());

        var beans = chats.getMsgBeans();
        Assert.Equal(2, beans.Count);
        Assert.Equal("u-1", beans[0].getSendUserId());
        Assert.Equal("你好, world " + new string('x', 300), beans[0].getMsgContent());
        Assert.Equal(1_700_000_000_123L, beans[0].getCreateTime());
        // A null user id is read back as the empty string.
        Assert.Equal("", beans[1].getSendUserId());
        Assert.Equal(-1L, beans[1].getCreateTime());

        var single = new ResChatMessageMessage();
        single.setSendUserId("u-2");
        single.setMsgContent("hi");
        // 32768 does not fit in 16 bits, so this value shows the time is carried as a full long.
        single.setCreateTime(short.MaxValue + 1L);
        var frame = new ByteBuffer(Frame(single, 0));
        frame.ReadInt();
        var one = Assert.IsType<ResChatMessageMessage>(MessageManager.getInstance().createMessage(frame.ReadInt()));
        Assert.True(one.read(frame));
        Assert.Equal(("u-2", "hi", short.MaxValue + 1L), (one.getSendUserId(), one.getMsgContent(), one.getCreateTime()));
    }

    [Fact]
    public void AShortFrameOrAnUnknownIdIsRefused()
    {
        Frames.Fresh();
        var sent = new ResChatMessageMessage();
        sent.setSendUserId("u-1");
        sent.setMsgContent("a message that will be cut");
        sent.setCreateTime(5);
        var bytes = Frame(sent, 0);

        // Dropping the last five bytes cuts into the body; read must return false and log an error
        // rather than throw.
        var cut = new ByteBuffer(bytes.Take(bytes.Length - 5).ToArray());
        cut.ReadInt();
        var msg = MessageManager.getInstance().createMessage(cut.ReadInt());
        var log = Logged(() => Assert.False(msg.read(cut)));
        Assert.Contains(LogType.Error, log);

        // An id with no registered message gives null from the factory.
        Assert.Null(MessageManager.getInstance().createMessage(424242));
        // Reading an int from three bytes runs past the end and throws.
        Assert.Throws<IndexOutOfRangeException>(() => new ByteBuffer(new byte[3]).ReadInt());
    }

    // Frames from the chat server that reach TCPClient cut across reads: a read of a header's first bytes only,
    // then one of the rest of that frame and the next frame's first four bytes, then the rest.
    [Fact]
    public void FramesCutAcrossReadsAfterFourOrFewerBytesAreRebuilt()
    {
        Frames.Fresh();
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        // MsgHandlerManager dispatches received messages to registered handlers while frames run,
        // so Wait steps frames until a condition holds or five seconds pass.
        var looper = new GameObject("Looper").AddComponent<Network.MsgHandlerManager>();
        var client = new Network.TCPClient(looper);
        var got = new List<string>();
        looper.RegistHandler(ResChatMessageMessage.MSGID, m => got.Add(((ResChatMessageMessage)m).getMsgContent()));
        bool open = false, closed = false;
        void Wait(Func<bool> done) { for (var until = DateTime.UtcNow.AddSeconds(5); !done() && DateTime.UtcNow < until; System.Threading.Thread.Sleep(1)) Player.RunFrames(1); }
        client.onOpen = () => open = true;
        client.onDisconnect = _ => closed = true;
        client.Connect("127.0.0.1", ((System.Net.IPEndPoint)listener.LocalEndpoint).Port);
        var peer = listener.AcceptTcpClient();
        Wait(() => open);
        var wire = new List<byte>();
        int firstEnd = 0;
        foreach (var text in new[] { "first", "second" })
        {
            var msg = new ResChatMessageMessage();
            msg.setSendUserId("u-1");
            msg.setMsgContent(text);
            var frame = Frame(msg, 0);
            // firstEnd is set before the frame is appended, so after the loop it holds the offset
            // where the second frame starts.
            firstEnd = wire.Count;
            // Each frame goes out with a two-byte header, 0 followed by the frame length, so these
            // frames must stay under 256 bytes.
            wire.AddRange(new byte[] { 0, (byte)frame.Length }.Concat(frame));
        }
        // The first write carries the two-byte header plus one byte; the second writes the rest of
        // the first frame and the second frame's first four bytes; the third writes the remainder.
        foreach (var (from, to) in new[] { (0, 3), (3, firstEnd + 4), (firstEnd + 4, wire.Count) })
        {
            peer.GetStream().Write(wire.ToArray(), from, to - from);
            // The pause gives each write time to arrive as a separate read on the client side.
            System.Threading.Thread.Sleep(200);
        }
        Wait(() => got.Count == 2);
        peer.Close(); // the client sees the stream end and closes itself, leaving no read behind
        listener.Stop();
        Wait(() => closed);
        // Both messages must come out whole and in the order they were sent.
        Assert.Equal(new[] { "first", "second" }, got);
    }

    // TCPClient connected to one server and then sent to another closes the first connection (that server sees it end)
    // and opens on the second, with no disconnect raised by the old connection.
    [Fact]
    public void ConnectingToAnotherServerClosesTheFirstConnection()
    {
        Frames.Fresh();
        var first = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        var second = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        first.Start();
        second.Start();
        var client = new Network.TCPClient(new GameObject("Looper").AddComponent<Network.MsgHandlerManager>());
        bool open = false, closed = false;
        void Wait(Func<bool> done) { for (var until = DateTime.UtcNow.AddSeconds(5); !done() && DateTime.UtcNow < until; System.Threading.Thread.Sleep(1)) Player.RunFrames(1); }
        client.onOpen = () => open = true;
        client.onDisconnect = _ => closed = true;
        client.Connect("127.0.0.1", ((System.Net.IPEndPoint)first.LocalEndpoint).Port);
        var firstPeer = first.AcceptTcpClient();
        Wait(() => open);
        // open is reset so that Wait below sees the second connection's onOpen, not the first.
        open = false;
        client.Connect("127.0.0.1", ((System.Net.IPEndPoint)second.LocalEndpoint).Port);
        var secondPeer = second.AcceptTcpClient();
        // A read on the first server's side completes with 0 bytes once the client has closed that
        // connection.
        var firstRead = firstPeer.GetStream().ReadAsync(new byte[1], 0, 1);
        Wait(() => open && firstRead.IsCompleted);
        bool firstEnded = firstRead.IsCompleted && firstRead.Result == 0;
        // closed is captured before cleanup, so a disconnect raised by the old connection during
        // the switch is told apart from the one raised when the second server closes.
        bool closedEarly = closed;
        firstPeer.Close();
        first.Stop();
        secondPeer.Close(); // the client sees the stream end and closes itself, leaving no read behind
        second.Stop();
        Wait(() => closed);
        Assert.True(firstEnded);
        Assert.True(open);
        Assert.False(closedEarly);
    }

    // ---- Save slots ----

    static void OpenSlot(int slot)
    {
        Frames.Fresh();
        GameAssets.Open();
        // The slot number picks the PlayerPrefs key, saveData followed by the slot.
        Game_SaveLoad.rwNetSaveSlot = slot;
    }

    [Fact]
    public void ASaveSlotRoundTripsThroughTheGamesSaveAndLoad()
    {
        OpenSlot(4);
        // The first-play guide must be marked complete, or save writes nothing.
        Game_SaveLoad.setGuideComplete(Game_SaveLoad._guide_firstPlay);
        Game_SaveLoad.rwTaskReward = 321;
        Game_SaveLoad.rwIsFirstPlayEnd = true;
        Game_SaveLoad.rwDurabilityRaceGameTicks = 12.5f;
        Game_SaveLoad.save();
        Assert.True(Game_SaveLoad.hasLocalSave());
        Assert.Equal(Game_SaveLoad.getLocalSaveStr(), PlayerPrefs.GetString("saveData4"));

        // A fresh start of the game (its stored preferences kept) reads the slot back.
        Player.Reset();
        // Loading an empty object resets the fields, so the 321 read next can only come from
        // storage.
        Assert.True(Game_SaveLoad.loadFromStr("{}"));
        Assert.Equal(0, Game_SaveLoad.rwTaskReward);
        Game_SaveLoad.loadLocal();
        Assert.Equal(321, Game_SaveLoad.rwTaskReward);
        Assert.True(Game_SaveLoad.rwIsFirstPlayEnd);
        Assert.Equal(12.5f, Game_SaveLoad.rwDurabilityRaceGameTicks);
        Assert.True(Game_SaveLoad.isGuideComplete(Game_SaveLoad._guide_firstPlay));

        // Another slot is another save; clearing a slot drops it from storage and memory.
        Game_SaveLoad.rwNetSaveSlot = 5;
        // Slot 5 has no key of its own, so it reports no save even while slot 4 has one.
        Assert.False(Game_SaveLoad.hasLocalSave());
        Game_SaveLoad.rwNetSaveSlot = 4;
        // clearSave removes the stored key and resets the in-memory fields, so rwTaskReward is 0
        // again.
        Game_SaveLoad.clearSave(4);
        Assert.False(Game_SaveLoad.hasLocalSave());
        Assert.Equal(0, Game_SaveLoad.rwTaskReward);
    }

    [Fact]
    public void NoSaveIsWrittenBeforeTheFirstGuideAndACorruptedSaveLoadsEmpty()
    {
        OpenSlot(6);
        Game_SaveLoad.setGuideComplete(Game_SaveLoad._guide_firstPlay);
        Game_SaveLoad.rwTaskReward = 5;
        Game_SaveLoad.save();
        string kept = Game_SaveLoad.getLocalSaveStr();

        // Loading "{}" also clears the guide state, so the next save is skipped and the stored
        // text stays as kept.
        Assert.True(Game_SaveLoad.loadFromStr("{}"));
        Game_SaveLoad.rwTaskReward = 999;
        Game_SaveLoad.save();
        Assert.Equal(kept, PlayerPrefs.GetString("saveData6"));

        // Truncated JSON makes loadFromStr return false, and the fields are still reset to their
        // defaults.
        Assert.False(Game_SaveLoad.loadFromStr("{\"glbData\":{\"rwTaskReward\":12"));
        Assert.Equal(0, Game_SaveLoad.rwTaskReward);

        // Text in the slot that does not parse as a save counts as no save, and loadLocal resets
        // the fields instead of keeping 7.
        PlayerPrefs.SetString("saveData6", "garbage");
        Assert.False(Game_SaveLoad.hasLocalSave());
        Game_SaveLoad.rwTaskReward = 7;
        Game_SaveLoad.loadLocal();
        Assert.Equal(0, Game_SaveLoad.rwTaskReward);
    }

    [Fact]
    public void AnEncryptedSaveLoadsOnlyForTheAccountSlotThatWroteIt()
    {
        Frames.Fresh();
        // The key, the account id and the slot together pick the decryption, so all three are set
        // before the save is built.
        Game_SaveLoad.rLocalAccountPkey = "pkey-of-the-account";
        Game_SaveLoad.rLocalAccountId = "acc-42";
        Game_SaveLoad.rwNetSaveSlot = 1;
        var data = new Dictionary<string, object> { { "rwGold", 77 }, { "rwRoleName", "勇者" } };
        string json = JsonFx.Json.JsonWriter.Serialize(data);
        // As JsonRW.saveStr writes a save when the settings turn encryption on.
        string stored = SaveSecurityUtil.Encrypt(SG_GZIP.Compress(json), "pkey-of-the-account", 1, "acc-42");
        Assert.True(SaveSecurityUtil.IsValid(stored));

        // Passing true makes loadStr decrypt with the account key, id and slot currently set.
        var loaded = JsonRW.loadStr<Dictionary<string, object>>(stored, true);
        Assert.Equal(77, Convert.ToInt32(loaded["rwGold"]));
        Assert.Equal("勇者", loaded["rwRoleName"]);

        // The same text read under slot 2 gives null rather than data.
        Game_SaveLoad.rwNetSaveSlot = 2;
        Assert.Null(JsonRW.loadStr<Dictionary<string, object>>(stored, true));
    }

    // The account's own save, as its prefab sets it up, is found once written and loads back.
    [Fact]
    public void TheAccountSaveIsFoundOnceWrittenAndLoadsBack()
    {
        Frames.Fresh();
        GameAssets.Open();
        // Inst holds the account data in memory; save writes it, and loadLocal overwrites the
        // in-memory 1 with the stored 7.
        Game_AccountSaveLoad.Inst.setData("headId", 7);
        Game_AccountSaveLoad.save();
        Assert.True(Game_AccountSaveLoad.hasLocalSave());
        Game_AccountSaveLoad.Inst.setData("headId", 1);
        Game_AccountSaveLoad.loadLocal();
        // getData's second argument is the value returned when the key is missing.
        Assert.Equal(7, Game_AccountSaveLoad.Inst.getData("headId", 0));
    }

    // ---- Tables ----

    [Fact]
    public void LevelTableFindsLevelsByNumberOrIdAndCountsOnlyContiguousEndlessLevels()
    {
        Frames.Fresh();
        var vals = new GameObject("Vals").AddComponent<Vals>();
        JsonUtility.FromJsonOverwrite("{\"_levels\":[{\"_id\":\"forest\"},{\"_id\":\"cave\"},{\"_id\":\"tower\"}]," +
            "\"_levels_endless\":[{\"_startLevel\":4,\"_levelCount\":10},{\"_startLevel\":14,\"_levelCount\":5}]}", vals);

        // A number looks up a level by its 1-based position, so "2" gives the second entry; any
        // other text is matched against _id.
        Assert.Equal("cave", vals.getLevel("2")._id);
        Assert.Equal("tower", vals.getLevel("tower")._id);
        Assert.Equal(3, vals.getTotalNormalLevelCount());
        // The endless groups start at 4 and at 14, each right after the last level before them, so
        // the total is 3 + 10 + 5 = 18.
        Assert.Equal(18, vals.getTotalLevelCount());
        // Level 19 lies beyond the 18 counted levels, and an unknown id also gives null.
        Assert.Null(vals.getLevel("19"));
        Assert.Null(vals.getLevel("castle"));

        // Endless groups that do not follow the last level add nothing.
        JsonUtility.FromJsonOverwrite("{\"_levels_endless\":[{\"_startLevel\":6,\"_levelCount\":10}]}", vals);
        Assert.Equal(3, vals.getTotalLevelCount());
    }

    [Fact]
    public void GhostPackDrawsLevelsByWeightAndSkipsZeroWeights()
    {
        var cfg = JsonUtility.FromJson<Vals_GhostPack.GhostPackCfg>(
            "{\"_ghostRate\":[{\"_rate\":0,\"_lv\":9},{\"_rate\":60,\"_lv\":1},{\"_rate\":30,\"_lv\":2},{\"_rate\":10,\"_lv\":3}]}");
        // A fixed seed makes the 3000 draws repeatable.
        UnityEngine.Random.InitState(1234);
        var counts = new Dictionary<int, int>();
        for (int i = 0; i < 3000; i++)
        {
            int lv = cfg.randLv();
            counts[lv] = counts.TryGetValue(lv, out var n) ? n + 1 : 1;
        }
        // The level with weight 0 is never drawn, so only levels 1, 2 and 3 appear.
        Assert.Equal(new[] { 1, 2, 3 }, counts.Keys.OrderBy(k => k));
        Assert.True(counts[1] > counts[2] && counts[2] > counts[3]);
        // Weight 60 out of 100 expects about 1800 draws of level 1 in 3000.
        Assert.InRange(counts[1], 1650, 1950);

        var allZero = JsonUtility.FromJson<Vals_GhostPack.GhostPackCfg>("{\"_ghostRate\":[{\"_rate\":0,\"_lv\":5}]}");
        // With no positive weight, and with an empty table, randLv falls back to level 1.
        Assert.Equal(1, allZero.randLv());
        var empty = JsonUtility.FromJson<Vals_GhostPack.GhostPackCfg>("{\"_ghostRate\":[]}");
        Assert.Equal(1, empty.randLv());
    }

    // Picking several random items from an array gives that many distinct items, none of them banned.
    [Fact]
    public void RandomPicksFromAnArrayAreDistinctAndNeverBanned()
    {
        var items = new[] { "a", "b", "c", "d", "e", "f" };
        UnityEngine.Random.InitState(1234);
        for (int i = 0; i < 200; i++)
        {
            // Four distinct items are drawn from the five that are not banned.
            var picked = items.getRandItems(4, new[] { "a" });
            Assert.Equal(4, picked.Distinct().Count());
            Assert.DoesNotContain("a", picked);
            // Asking for all five, or for three with getRandItemsSingle, still gives that many
            // distinct items.
            Assert.Equal(5, items.getRandItems(5).Distinct().Count());
            Assert.Equal(3, items.getRandItemsSingle(3).Distinct().Count());
        }
    }

    // ---- Element charges ----

    static Game_Role_ElemChargesMgr Charges()
    {
        var mgr = new GameObject("ElemCharges").AddComponent<Game_Role_ElemChargesMgr>();
        // Charges start at 0 with a maximum of 3, as the checks below show.
        mgr.initElemCharges(null);
        return mgr;
    }

    [Fact]
    public void ElementChargesStayBetweenTheirMinimumAndMaximum()
    {
        Frames.Fresh();
        var mgr = Charges();
        var added = new List<bool>();
        int refused = 0;
        mgr.onAddElemCharges += (type, full) => added.Add(full);
        mgr.onCantAddRtElemCharges += type => refused++;

        Assert.False(mgr.canUseRtElemCharges(eElemType.fire));
        Assert.Equal(0, mgr.useRtElemCharges(eElemType.fire));
        // Four adds against a maximum of 3: the third reports full=true, and the fourth is
        // refused, raising onCantAddRtElemCharges once.
        for (int i = 0; i < 4; i++) mgr.addRtElemCharges(eElemType.fire);
        Assert.Equal(new[] { false, false, true }, added);
        Assert.Equal(1, refused);
        Assert.Equal(3, mgr.getRunElemCharges(eElemType.fire)._rtCharges);
        Assert.Equal(0, mgr.getRunElemCharges(eElemType.ice)._rtCharges);

        // With false one charge is used; the default call uses every charge held and returns how
        // many, here 2.
        Assert.Equal(1, mgr.useRtElemCharges(eElemType.fire, false));
        Assert.Equal(2, mgr.useRtElemCharges(eElemType.fire));
        Assert.Equal(0, mgr.getRunElemCharges(eElemType.fire)._rtCharges);

        // A raised minimum fills up to it and is kept by use; a lowered maximum cuts the charges held.
        mgr.setMinECWithNum(eElemType.fire, 2);
        Assert.Equal(2, mgr.getRunElemCharges(eElemType.fire)._rtCharges);
        mgr.addRtElemCharges(eElemType.fire);
        mgr.useRtElemCharges(eElemType.fire);
        Assert.Equal(2, mgr.getRunElemCharges(eElemType.fire)._rtCharges);
        // Adding -2 brings the minimum back down before the maximum is tested.
        mgr.setMinECWithNum(eElemType.fire, -2);

        mgr.addRtElemCharges(eElemType.fire);
        // Adding -2 to the maximum of 3 gives 1, and the 3 charges held are cut to 1.
        mgr.setMaxECWithNum(eElemType.fire, -2);
        Assert.Equal(1, mgr.getRunElemCharges(eElemType.fire)._rtCharges);
        // Raising the maximum back to 3 does not restore the charges that were cut.
        mgr.setMaxECWithNum(eElemType.fire, 2);
        Assert.Equal(3, mgr.getRunElemCharges(eElemType.fire)._maxCharges);
        Assert.Equal(1, mgr.getRunElemCharges(eElemType.fire)._rtCharges);
    }

    [Fact]
    public void ElementChargesFallOffOneADurationAfterTheLastCharge()
    {
        Frames.Fresh();
        var mgr = Charges();
        var fire = mgr.getRunElemCharges(eElemType.fire);
        // The ratio is added up: 0.5 gives 10 times 1.5 = 15, and -0.5 brings it back to 10.
        mgr.setElemChargesDuration(eElemType.fire, 0.5f);
        Assert.Equal(15f, fire._duration);
        mgr.setElemChargesDuration(eElemType.fire, -0.5f);
        Assert.Equal(10f, fire._duration);

        float start = Time.time;
        mgr.addRtElemCharges(eElemType.fire);
        mgr.addRtElemCharges(eElemType.fire);
        Player.RunUntil(() => Time.time - start >= 5f);
        // The third charge restarts the timer, so none fall off at 10 seconds from start.
        mgr.addRtElemCharges(eElemType.fire);
        float last = Time.time;

        // One charge falls off 10 seconds after the last add, then one more every 10 seconds,
        // reaching 0 at 30.
        Assert.True(Player.RunUntil(() => fire._rtCharges == 2));
        Assert.InRange(Time.time - last, 9.9f, 10.1f);
        Assert.True(Player.RunUntil(() => fire._rtCharges == 0));
        Assert.InRange(Time.time - last, 29.9f, 30.1f);
        // At 0 the timer stops, and nothing goes below zero.
        Player.RunUntil(() => Time.time - last >= 45f);
        Assert.Equal(0, fire._rtCharges);
    }

    // ---- Factory and state machine ----

    [Fact]
    public void FactoryBuildsLevelsAndAisByNameOntoTheirObject()
    {
        Frames.Fresh();
        var go = new GameObject("level");
        // Factory.create adds the named component to the given object and returns that same
        // instance.
        var level = Factory.create("Game_Level_Normal", go);
        Assert.IsType<Game_Level_Normal>(level);
        Assert.Same(go.GetComponent<Game_Level_Normal>(), level);

        var role = new GameObject("ally");
        var ai = Factory.create("Game_RoleAi_Ally", role);
        Assert.IsType<Game_RoleAi_Ally>(ai);
        Assert.Same(role.GetComponent<Game_RoleAi_Ally>(), ai);

        // An unknown name, or a call with no object, gives null.
        Assert.Null(Factory.create("Game_Level_NoSuchMode", new GameObject()));
        Assert.Null(Factory.create("Game_Level_Normal"));
    }

    [Fact]
    public void StateMachineStartsAStateByNameAndEndsItsWorkWhenCleared()
    {
        Frames.Fresh();
        Fsm<IStateTest>.clearStates();
        // Both names fail to resolve to a state, and change throws instead of returning false.
        Assert.Throws<UnityException>(() => Fsm<IStateTest>.change("NoSuchState"));
        Assert.Throws<UnityException>(() => Fsm<IStateTest>.change("ProductCustomA"));
        Assert.Null(Fsm<IStateTest>.rCurState);

        Assert.True(Fsm<IStateTest>.change("StateTestA"));
        Assert.IsType<StateTestA>(Fsm<IStateTest>.rCurState);
        // Changing to the state that is already current returns false.
        Assert.False(Fsm<IStateTest>.change("StateTestA"));

        // Clearing ends the state, which stops its pending hand-over.
        Fsm<IStateTest>.clearStates();
        Assert.Null(Fsm<IStateTest>.rCurState);
        var log = Logged(() =>
        {
            float start = Time.time;
            Player.RunUntil(() => Time.time - start >= 4f);
        });
        Assert.Null(Fsm<IStateTest>.rCurState);
        Assert.DoesNotContain(LogType.Exception, log);
    }
}

/// <summary>
/// Checks the timed state hand-over and the player's masked property storage for whole numbers and
/// ratios.
/// </summary>
public class GamePlayerPropertyAndStateTests
{
    [Fact]
    public void StateMachineHandsOverBetweenStatesByName()
    {
        Frames.Fresh();
        // States are cleared both before and after the test, so no state or pending hand-over
        // leaks between tests.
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
            // The hand-over is timed in game time, so it is checked against Time.time with a small
            // tolerance.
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

    [Fact]
    public void APlayersPropertySetFromAWholeNumberReadsBackThatNumber()
    {
        Frames.Fresh();
        var saved = Game_Role._playerFData;
        var data = JalmeDex.Ex.rolePropsBuild();
        // _playerFData is static and swapped for the test, so the masked path is used for these
        // writes.
        Game_Role._playerFData = data;
        try
        {
            // The values are passed as ints, including 0, and must read back as the same float
            // with no limit applied.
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

    // The player's masked properties read back exactly as set: whole numbers and ratios alike.
    [Fact]
    public void ThePlayersPropertiesReadBackExactly()
    {
        Frames.Fresh();
        var saved = Game_Role._playerRunData;
        var data = JalmeDex.Ex.rolePropsBuild();
        Game_Role._playerRunData = data;
        try
        {
            // Every whole number from 1 to 1000 and every ratio v/1000 must read back with exact
            // float equality, with no rounding allowed.
            for (int v = 1; v <= 1000; v++)
            {
                data.setProp(eRolePropType.atk, (float)v);
                Assert.Equal(v, data.getPropInt(eRolePropType.atk));
                data.setProp(eRolePropType.fatalRate, v / 1000f);
                Assert.Equal(v / 1000f, data.getProp(eRolePropType.fatalRate, GetPropType.noLimit));
            }
        }
        finally
        {
            Game_Role._playerRunData = saved;
        }
    }
}
