// Stand-in for the game's own servers (gate, real-name, game, login and log servers): gate lists, time, real-name checks, sign-in sessions, global accounts with their bound e-mail and third-party accounts, account codes, role slots with their saves and season data, gift codes (RedemptionCodes.json), arena roles and their matches (other players' roles seeded from ArenaRoles.json by the host), newcomer and season ranks, clubs made and joined with their territory maps and marks, gangs made, joined and left and their gang fight (match, battles, strongholds' defence, attacks' records and stars, members' scores, the rank), the chat server's address, season hunting bosses' damage and ranks, all-server racing's first kills and their awards, logs; answered from what they are sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace StandInServers
{
    public sealed class GameServer : StandInServer
    {
        sealed class Role
        {
            public int Id, Order;
            public string UserName = "", Info = "", DeviceId = "", CreateTime, SaveTime = "", Data = "", ArenaMap = "";
            public int ArenaScore, ArenaLv, RoleLv, EqLv;
            public string ArenaTag = "", ArenaData; // the arena role data: null until the role sends it
            public int? RookieScore; // the newcomer rank score: null until the role signs up
            public readonly Dictionary<int, Season> Seasons = new Dictionary<int, Season>();
            public readonly Dictionary<int, (int Score, string Tag)> Compets = new Dictionary<int, (int, string)>(); // season competition scores by id
            public bool ArenaBan, SeasonBan;
            public long SignInTime; // its last sign-in (its game loading its save), in milliseconds since 1970 (UTC)
        }

        sealed class Season
        {
            public int Score;
            public string Data = "", Tag = "";
            public string Ban; // the reason sent with the season's ban
        }

        sealed class Account
        {
            public string Name, PKey, DeviceId, Global;
            public readonly Dictionary<int, Role> Roles = new Dictionary<int, Role>();
            public string Info = "";
            public string Ban; // the reason the game sent when it banned the account
            public int AccountCodes; // account codes made
        }

        // A gift code of RedemptionCodes.json: its reward, whether only one role may take it, and its last day.
        sealed class GiftCode
        {
            public string Code { get; set; }
            public string Reward { get; set; }
            public bool OnePlayer { get; set; }
            public DateTime? Until { get; set; }
            public readonly HashSet<int> TakenBy = new HashSet<int>();
        }

        // An account of the login server's global account: an e-mail (system) account has a password and no platform.
        sealed class Bind
        {
            public string Name, Password, Platform, Data;
        }

        sealed class GlobalAccount
        {
            public string Id;
            public readonly List<Bind> Binds = new List<Bind>();
        }

        const int AccountBan = 8;
        const int Success = 0, Failed = 1, NoLogin = 3, AccountExists = 4, AccountNotExist = 5, PasswordError = 6, AccountHasBind = 5001, GangNotEntered = 10005;
        const int CodeNotExist = 1001, CodeExpired = 1002, CodeTakenByOther = 1003, CodeTakenBySelf = 1004, AccountCodeNoTimes = 4000,
            AccountCodeInvalid = 4002, GangMemberNotExist = 10012, AccountCodesPerAccount = 3;

        readonly object m_lock = new object();
        readonly Dictionary<string, Account> m_accounts = new Dictionary<string, Account>();
        readonly Dictionary<string, Account> m_sessions = new Dictionary<string, Account>();
        readonly Dictionary<string, GlobalAccount> m_globals = new Dictionary<string, GlobalAccount>();
        readonly Dictionary<string, GlobalAccount> m_tokens = new Dictionary<string, GlobalAccount>();
        readonly List<Dictionary<string, string>> m_logs = new List<Dictionary<string, string>>();
        readonly List<Dictionary<string, string>> m_feedback = new List<Dictionary<string, string>>();
        readonly Dictionary<string, GiftCode> m_giftCodes = LoadGiftCodes();
        readonly Dictionary<string, Account> m_accountCodes = new Dictionary<string, Account>();
        int m_nextRole = 100001;
        readonly Dictionary<int, Club> m_clubs = new Dictionary<int, Club>();
        int m_nextClub = 1, m_nextMember = 1;
        int m_nextTalk = 1, m_nextProxy = 1;
        readonly Dictionary<int, Gang> m_gangs = new Dictionary<int, Gang>();
        readonly Dictionary<string, (int Id, int Type, string Data)> m_gangBDs = new Dictionary<string, (int, int, string)>(); // saved BDs by global role id
        int m_nextGang = 1, m_nextGangMember = 1;
        readonly List<GangBattle> m_gangBattles = new List<GangBattle>();
        readonly List<Stronghold> m_strongholds = new List<Stronghold>();
        readonly List<GangRecord> m_gangRecords = new List<GangRecord>();
        // Season hunting bosses (/game/boss/*): each role's damage by season and hunting ground (the day's first uploads add up), its uploads of the day, each boss's damage.
        readonly Dictionary<(int Compet, int Type, int UserId), (int BossId, long Damage, string Name, string Time)> m_bossRanks = new Dictionary<(int, int, int), (int, long, string, string)>();
        readonly Dictionary<int, (DateTime Day, int Times)> m_bossUploads = new Dictionary<int, (DateTime, int)>();
        readonly Dictionary<int, long> m_bossDamage = new Dictionary<int, long>();
        const int BossUploadsADay = 2;
        // All-server racing (/activity/*): by activity id and tag, the role ahead (for a boss, its first killer) and whether it took its award.
        sealed class FirstKill
        {
            public string UserId, ServerName, KillInfo, CreateTime;
            public int FirstValue, MaxValue;
            public bool IsAward;
        }
        readonly Dictionary<(string Activity, string Tag), FirstKill> m_firstKills = new Dictionary<(string, string), FirstKill>();
        const int FirstKillTaken = 2102;
        const int GangNameExists = 10001, GangEntered = 10002, GangNotExist = 10003, GangNotFound = 10014, GangNoBattle = 10020, GangHasMembers = 10028,
            GangFull = 10032, GangReviewEnter = 1, GangFreeEnter = 2, GangMaxMembers = 30, GangPoints = 3, GangPointSlots = 3,
            GangFightSeconds = 86400, GangActivityDays = 8, GangMaster = 0, GangPlainMember = 2, GangApply = 1, GangInvite = 2, GangOptDone = 10008;
        // The first gang fight activity's start (yesterday); each runs GangActivityDays, the next one from the last one's end.
        readonly DateTime m_gangActivityStart = DateTime.Today.AddDays(-1);

        // A gang (season 7) and its members by their global role id, the first its master; Match: the gang fight's match status.
        sealed class Gang
        {
            public int Id, Cond, Match;
            public string Name, Notice, Introduce, CreateTime;
            public readonly List<GangMember> Members = new List<GangMember>(), Applies = new List<GangMember>(), Invites = new List<GangMember>();
        }

        // A gang fight between two matched gangs (by id, with their names then), on its battle day from the match for a day;
        // each gang's strongholds (GangPoints, each with GangPointSlots places) defended by its members' saved BDs, and the records saved.
        sealed class GangBattle
        {
            public int Id, One, Two, Activity;
            public string OneName, TwoName;
            public long CreateTime;
        }

        sealed class Stronghold
        {
            public int Id, BattleId, GangId;
            public readonly List<(int Bd, int Pos)>[] Defense = Enumerable.Range(0, GangPoints).Select(_ => new List<(int, int)>()).ToArray();
            public readonly string[] Other = new string[GangPoints];
        }

        // An attack's record; GangId: the gang attacked.
        sealed class GangRecord
        {
            public int Id, GangId, BattleId, StrongNum, Star, Kill;
            public string GlobalId, ShowData, CreateTime;
        }

        sealed class GangMember
        {
            public int Id, Lv, Spent; // Spent: the gang fight score spent on gang buffs
            public int Identity = GangPlainMember; // as set by the master (its master is the gang's first member)
            public string GlobalId, UserName, ServerName, Head, JoinTime;
            public string Inviter; // an invitation's: the inviting member's name
        }

        // A club (season 4 team) and its members by their global role id.
        sealed class Club
        {
            public int Id, Version;
            public string Name, Info, CreateTime;
            public bool Hide;
            public readonly List<Member> Members = new List<Member>();
            // Its territory map as the leader's game made it, and the points marked and looked at on it.
            public string MapData = "", MarkData = "";
            // Whether its map's last castle was taken, and how many maps it finished so.
            public bool MapFinish;
            public int FinishCount;
            public readonly List<Talk> Talks = new List<Talk>();
            // Help asked between members for points of its map (Status None, Agree or Refuse).
            public readonly List<Proxy> Proxies = new List<Proxy>();
        }

        sealed class Talk
        {
            public int Id, MemberId;
            public string UserName, Content, CreateTime;
        }

        sealed class Proxy
        {
            public int Id, FromId, ToId, GpIndex;
            public string Status = "None";
        }

        sealed class Member
        {
            public int Id, TotalScore;
            public string UserGId, UserName, ServerName, JoinTime;
            // Its battles on the club's map (the points' progress) as its game sends them.
            public string BattleData;
        }

        // The game's editions (versionType names) and those of them that must sign in: /ip/gameDataStatus lists the
        // others, which the game lets play as guests. By default none must sign in.
        public string[] Editions { get; set; } = Array.Empty<string>();
        public HashSet<string> SignInEditions { get; } = new HashSet<string>();
        public string ServerName { get; set; } = "s1";
        // The gang chat stand-in whose address /ip/getChatServerUrl hands out.
        public ChatServer Chat { get; set; }
        // The current season (whatever number the game asks for) runs three months from this day.
        public DateTime SeasonBegin { get; set; } = DateTime.Today.AddDays(1 - DateTime.Today.Day);
        // The season competition (id 1) runs in this mode (RogueLike or Trial) from yesterday for a month.
        public string CompetMode { get; set; } = "RogueLike";
        // Roles of other players with the arena data that their game sent before this run (as /game/arena/setAll keeps it),
        // each in an account of its own: whom the arena matches. None unless set (the host sets those of ArenaRoles.json).
        public IEnumerable<ArenaUpload> ArenaRoles
        {
            set
            {
                lock (m_lock)
                    foreach (var u in value)
                    {
                        var account = new Account { Name = "arena_" + m_nextRole };
                        m_accounts[account.Name] = account;
                        account.Roles[0] = new Role { Id = m_nextRole++, CreateTime = Now(), UserName = u.UserName, RoleLv = u.RoleLv, EqLv = u.EqLv,
                            ArenaLv = u.ArenaLv, ArenaScore = u.ArenaScore, ArenaTag = u.ArenaTag ?? "", ArenaData = u.ArenaData };
                    }
            }
        }

        public sealed class ArenaUpload
        {
            public string UserName { get; set; }
            public int RoleLv { get; set; }
            public int EqLv { get; set; }
            public int ArenaLv { get; set; }
            public int ArenaScore { get; set; }
            public string ArenaTag { get; set; }
            public string ArenaData { get; set; }
        }

        public static List<ArenaUpload> LoadArenaRoles()
        {
            var file = Path.Combine(AppContext.BaseDirectory, "ArenaRoles.json");
            return File.Exists(file) ? JsonSerializer.Deserialize<List<ArenaUpload>>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) : new List<ArenaUpload>();
        }
        // Other players' gangs made before this run, each with its master (a role of no account here): whom the gang list
        // offers. None unless set (the host sets those of Gangs.json).
        public IEnumerable<GangUpload> OtherGangs
        {
            set
            {
                lock (m_lock)
                    foreach (var u in value)
                    {
                        var g = new Gang { Id = m_nextGang++, Name = u.Name, Introduce = u.Introduce ?? "", Notice = "", Cond = u.EnterCondition, CreateTime = Now() };
                        g.Members.Add(new GangMember { Id = m_nextGangMember++, GlobalId = "gang_" + g.Id, UserName = u.Master, ServerName = ServerName, Lv = u.MasterLv, JoinTime = Now() });
                        m_gangs[g.Id] = g;
                        if (u.Bd == null) continue;
                        m_gangBDs[g.Members[0].GlobalId] = (m_gangBDs.Count + 1, 0, u.Bd);
                        g.Match = 1;
                    }
            }
        }

        public sealed class GangUpload
        {
            public string Name { get; set; }
            public string Introduce { get; set; }
            public string Master { get; set; }
            public int MasterLv { get; set; }
            public int EnterCondition { get; set; }
            public string Bd { get; set; } // the master's saved BD (the game's arena role data); a gang with one is signed up for the gang fight
        }

        public static List<GangUpload> LoadOtherGangs()
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Gangs.json");
            return File.Exists(file) ? JsonSerializer.Deserialize<List<GangUpload>>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) : new List<GangUpload>();
        }

        // Time the player spends away from the game beyond the wall clock: the server's time runs that much ahead.
        public TimeSpan Away { get; set; }

        // The log server's entries (/log/addLognew), each its form fields.
        public List<Dictionary<string, string>> Logs
        {
            get { lock (m_lock) return m_logs.ToList(); }
        }

        // The file that keeps the server's state across runs, as plain JSON: its m_* fields, but the lock, sign-in sessions, one-use
        // tokens and logs. Read when set (a missing file is a new server; what it holds takes the place of what was set before), written
        // when an answered request has changed the state. None unless set (the host sets one beside its program).
        public string StateFile
        {
            set
            {
                lock (m_lock)
                {
                    m_stateFile = value;
                    if (File.Exists(value)) JsonSerializer.Deserialize<GameServer>(m_keptState = File.ReadAllText(value), StateOptions());
                }
            }
        }
        string m_stateFile, m_keptState;
        JsonSerializerOptions m_stateOptions;
        static readonly string[] NotKept = { nameof(m_lock), nameof(m_sessions), nameof(m_tokens), nameof(m_logs), nameof(m_stateFile), nameof(m_keptState), nameof(m_stateOptions) };

        protected override void Served()
        {
            if (m_stateFile == null) return;
            lock (m_lock)
            {
                var json = JsonSerializer.Serialize(this, StateOptions());
                if (json != m_keptState) File.WriteAllText(m_stateFile, m_keptState = json);
            }
        }

        // The state as JSON: this server's kept fields, and the fields of what they hold (read-only ones set by reflection); an object held
        // twice is written once and referred to; a dictionary whose keys JSON cannot name (tuples) is a list of its pairs.
        JsonSerializerOptions StateOptions() => m_stateOptions ??= new JsonSerializerOptions
        {
            IncludeFields = true, ReferenceHandler = ReferenceHandler.Preserve, Converters = { new PairsConverter() }, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { info =>
            {
                if (info.Type != typeof(GameServer))
                {
                    foreach (var p in info.Properties)
                        if (p.Set == null && p.AttributeProvider is FieldInfo f) p.Set = f.SetValue;
                    return;
                }
                info.CreateObject = () => this;
                info.Properties.Clear();
                foreach (var f in typeof(GameServer).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => f.Name.StartsWith("m_") && !NotKept.Contains(f.Name)))
                {
                    var p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    (p.Get, p.Set) = (f.GetValue, f.SetValue);
                    info.Properties.Add(p);
                }
            } } },
        };

        sealed class PairsConverter : JsonConverterFactory
        {
            public override bool CanConvert(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>) &&
                                                       t.GetGenericArguments()[0] is var k && !(k == typeof(string) || k.IsPrimitive || k.IsEnum);
            public override JsonConverter CreateConverter(Type t, JsonSerializerOptions o) => (JsonConverter)Activator.CreateInstance(typeof(Pairs<,>).MakeGenericType(t.GetGenericArguments()));

            sealed class Pairs<K, V> : JsonConverter<Dictionary<K, V>>
            {
                public override Dictionary<K, V> Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o) =>
                    JsonSerializer.Deserialize<List<KeyValuePair<K, V>>>(ref r, o).ToDictionary(x => x.Key, x => x.Value);
                public override void Write(Utf8JsonWriter w, Dictionary<K, V> d, JsonSerializerOptions o) => JsonSerializer.Serialize(w, d.ToList(), o);
            }
        }

        // The players' feedback (/game/view/send), each its form fields.
        public List<Dictionary<string, string>> Feedback
        {
            get { lock (m_lock) return m_feedback.ToList(); }
        }

        public GameServer(int port = 0) : base(port)
        {
            // Gate: no session needed.
            Route("PUT", "/ip/getMaintainMsgs", _ => Answer(Success, "{\"list\":[],\"nowTime\":\"" + Now() + "\"}"));
            Route("PUT", "/ip/getMaintainMsg", _ => Answer(Success, ""));
            Route("PUT", "/ip/surls", _ => Answer(Success, ServerList()));
            Route("PUT", "/ip/surls2", _ => Answer(Success, ServerList()));
            Route("PUT", "/ip/gameDataStatus", _ => Answer(Success, string.Join(",", Editions.Where(e => !SignInEditions.Contains(e)))));
            Route("PUT", "/idverify/getConfig", _ => Answer(Success, "false"));
            Route("PUT", "/game/login/getTime", _ => Answer(Success, Time(DateTime.Now + Away)));
            Route("PUT", "/log/addLognew", r => Locked(r, f => { m_logs.Add(f); return Answer(Success, ""); }));
            Route("PUT", "/game/view/send", r => Locked(r, f => { m_feedback.Add(f); return Answer(Success, ""); }));

            // Sign-in: one account per account name; a new one when the name is empty or unknown.
            Route("PUT", "/game/login/loginN", Login);
            Route("PUT", "/game/gameUser/isLogin", r => Answer(SessionOf(r) == null ? NoLogin : Success, ""));
            Route("PUT", "/game/login/newHeartBeat", r => Answer(SessionOf(r) == null ? NoLogin : Success, ""));
            Route("PUT", "/game/gameUser/logout", Logout);

            // Login server: global accounts and the e-mail and third-party accounts bound to them.
            Route("PUT", "/account/createSystem", r => Locked(r, f => CreateGlobal(new Bind { Name = Field(f, "accountName"), Password = Field(f, "password") })));
            Route("PUT", "/account/createThirdAccount", r => Locked(r, f => CreateGlobal(new Bind { Name = Field(f, "accountName"), Platform = Field(f, "platform") })));
            Route("PUT", "/account/bindSystem", r => Locked(r, f => AddBind(Field(f, "account"), new Bind { Name = Field(f, "systemAccount"), Password = Field(f, "password") })));
            Route("PUT", "/account/bindThird", r => Locked(r, f => AddBind(Field(f, "account"), new Bind { Name = Field(f, "thirdAccount"), Platform = Field(f, "platform") })));
            Route("PUT", "/account/systemLogin", r => Locked(r, f => GlobalLogin(Field(f, "accountName"), null, Field(f, "password"))));
            Route("PUT", "/account/thirdLogin", r => Locked(r, f => GlobalLogin(Field(f, "accountName"), Field(f, "platform"), null)));
            Route("PUT", "/account/getBindList", r => Locked(r, f => m_globals.TryGetValue(Field(f, "account"), out var g)
                ? Answer(Success, "{\"list\":[" + string.Join(",", g.Binds.Select(b => "{\"accountName\":" + Str(b.Name) +
                    (b.Platform == null ? ",\"password\":" + Str(b.Password) : ",\"platform\":" + Str(b.Platform)) + "}")) + "]}")
                : Answer(AccountNotExist, "")));
            Route("PUT", "/account/systemChangePassword", r => Locked(r, f =>
            {
                var b = Find(Field(f, "account"), null).Bind;
                if (b == null) return Answer(AccountNotExist, "");
                if (b.Password != Field(f, "oldPassword")) return Answer(PasswordError, "");
                b.Password = Field(f, "newPassword");
                return Answer(Success, "");
            }));
            Route("PUT", "/account/findPassword", r => Locked(r, f => Answer(Find(Field(f, "accountName"), null).Bind == null ? AccountNotExist : Success, "")));
            Route("PUT", "/account/uploadData", r => Locked(r, f =>
            {
                var b = Find(Field(f, "thirdAccount"), Field(f, "platform")).Bind;
                if (b == null) return Answer(AccountNotExist, "");
                b.Data = Field(f, "agentData");
                return Answer(Success, "");
            }));
            Route("PUT", "/account/delThirdAccount", r => Locked(r, f =>
            {
                var (g, b) = Find(Field(f, "accountName"), Field(f, "platform"));
                return Answer(g != null && g.Binds.Remove(b) ? Success : AccountNotExist, "");
            }));
            Route("PUT", "/account/delAllBind", r => Locked(r, f =>
            {
                if (!m_globals.Remove(Field(f, "account"), out var g)) return Answer(AccountNotExist, "");
                foreach (var a in m_accounts.Values.Where(a => a.Global == g.Id)) a.Global = null;
                return Answer(Success, "");
            }));
            // A migration request waits for a review that never happens here.
            Route("PUT", "/account/accountMigrate", r => Locked(r, f => Answer(m_globals.ContainsKey(Field(f, "accountName")) ? Success : AccountNotExist, "")));
            Route("PUT", "/account/queryAccountMigrate", r => Locked(r, f => Answer(m_globals.ContainsKey(Field(f, "accountName")) ? Success : AccountNotExist, "{\"migrated\":false}")));

            // Game server side of a global account: its game account (one per global account), made at its first sign-in.
            Route("PUT", "/game/login/bindAccount", r => Locked(r, f =>
            {
                if (!m_accounts.TryGetValue(Field(f, "account"), out var a) || !m_globals.ContainsKey(Field(f, "globalAccount"))) return Answer(AccountNotExist, "");
                if (a.Global != null) return Answer(AccountHasBind, "");
                a.Global = Field(f, "globalAccount");
                return Answer(Success, "");
            }));
            Route("PUT", "/game/login/globalAccountLogin", r => Locked(r, f =>
                TokenAccount(f) is Account a ? SignIn(a, Field(f, "deviceId")) : Answer(Failed, "")));
            Route("PUT", "/game/login/globalAccountGetUserList", r => Locked(r, f =>
                TokenAccount(f) is Account a ? Answer(Success, RoleList(a)) : Answer(Failed, "")));

            // Role slots of the signed-in account.
            Route("PUT", "/game/gameUser/list", r => WithAccount(r, (a, f) => Answer(Success, RoleList(a))));
            Route("PUT", "/game/gameUser/getInfoByOrder", r => WithAccount(r, (a, f) => Answer(Success, RoleJson(RoleOf(a, f)))));
            Route("PUT", "/game/gameUser/saveInfo", r => WithAccount(r, (a, f) =>
            {
                var role = RoleOf(a, f);
                role.UserName = Field(f, "userName");
                role.Info = Field(f, "info");
                role.DeviceId = Field(f, "deviceId");
                return Answer(Success, "");
            }));
            Route("PUT", "/game/gameUser/loadArchive", r => WithAccount(r, (a, f) =>
            {
                var role = RoleOf(a, f);
                role.SignInTime = DateTimeOffset.UtcNow.Add(Away).ToUnixTimeMilliseconds();
                return Answer(Success, "{\"saveTime\":" + Str(role.SaveTime) + ",\"data\":" + Str(role.Data) + "}");
            }));
            foreach (var path in new[] { "/game/gameUser/saveArchive", "/game/gameUser/saveArchiveNew", "/game/gameUser/saveArchiveNewVerify" })
                Route("PUT", path, r => WithAccount(r, (a, f) =>
                {
                    var role = RoleOf(a, f);
                    role.Data = Field(f, "data");
                    role.SaveTime = Time(DateTime.Now + Away); // by the server's clock, as /game/login/getTime tells it
                    return Answer(Success, "");
                }));
            Route("PUT", "/game/gameUser/delete", r => WithAccount(r, (a, f) =>
            {
                a.Roles.Remove(Order(f));
                return Answer(Success, "");
            }));
            Route("PUT", "/game/gameUser/getAccountInfo", r => WithAccount(r, (a, f) => Answer(Success, a.Info)));
            Route("PUT", "/game/gameUser/saveAccountInfo", r => WithAccount(r, (a, f) =>
            {
                a.Info = Field(f, "data");
                return Answer(Success, "");
            }));

            // Gift codes (RedemptionCodes.json): check answers whether this role may take the code, receive takes it and
            // answers its reward ("gold+100,gem+5"); unknown 1001, past its last day 1002, a one-role code another role
            // took 1003, already taken by this role 1004.
            Route("PUT", "/game/redemption/check", r => WithAccount(r, (a, f) => Answer(Redeem(RoleOf(a, f), Field(f, "code"), false), "")));
            Route("PUT", "/game/redemption/receive", r => WithAccount(r, (a, f) =>
            {
                int code = Redeem(RoleOf(a, f), Field(f, "code"), true);
                return Answer(code, code == Success ? m_giftCodes[Field(f, "code")].Reward : "");
            }));

            // Account codes: a few per account; a code moves a Steam account onto the global account of the account
            // that made it (a new global account if it has none).
            Route("PUT", "/game/login/getTodayBindCodeRemainingGenTimes", r => WithAccount(r, (a, f) =>
                Answer(Success, "{\"remainingTimes\":" + (AccountCodesPerAccount - a.AccountCodes) + "}")));
            Route("PUT", "/game/login/generateAccountBindCode", r => WithAccount(r, (a, f) =>
            {
                if (a.AccountCodes >= AccountCodesPerAccount) return Answer(AccountCodeNoTimes, "");
                a.AccountCodes++;
                var code = "W" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
                m_accountCodes[code] = a;
                return Answer(Success, "{\"accountBindCode\":" + Str(code) + "}");
            }));
            Route("PUT", "/account/changeSteamBinding", r => Locked(r, f =>
            {
                if (!m_accountCodes.Remove(Field(f, "accountBindCode").ToUpperInvariant(), out var a)) return Answer(AccountCodeInvalid, "");
                var (old, bind) = Find(Field(f, "steamAccountName"), "Steam");
                old?.Binds.Remove(bind);
                if (a.Global == null || !m_globals.ContainsKey(a.Global))
                {
                    a.Global = "g" + Guid.NewGuid().ToString("N").Substring(0, 16);
                    m_globals[a.Global] = new GlobalAccount { Id = a.Global };
                }
                m_globals[a.Global].Binds.Add(new Bind { Name = Field(f, "steamAccountName"), Platform = "Steam" });
                return Answer(Success, "");
            }));

            // Real-name server: a name with an 18-character id number passes; the limits of an identity go by the age
            // that the number's birth date (characters 7-14) gives, a visitor's are a guest's (group ids 1 guest ... 5 adult).
            Route("PUT", "/idverify/check", r => Locked(r, f => Answer(Field(f, "name").Length > 0 && Field(f, "idNum").Length == 18 ? Success : Failed, "")));
            Route("PUT", "/idverify/getIdVerifyData", r => Locked(r, f => Answer(Success, IdLimits(f))));
            Route("PUT", "/idverify/login", _ => Answer(Success, ""));
            Route("PUT", "/idverify/logout", _ => Answer(Success, ""));

            // Seasons: the role's data of each season number, and the current season.
            Route("PUT", "/game/season/getAllData", r => WithAccount(r, (a, f) =>
            {
                var role = RoleOf(a, f);
                var s = SeasonOf(role, f);
                return Answer(Success, "{\"userId\":" + role.Id + ",\"seasonNum\":" + Field(f, "seasonNum") + ",\"score\":" + s.Score +
                                       ",\"data\":" + Str(s.Data) + ",\"ban\":" + (s.Ban != null || role.SeasonBan ? "true" : "false") + ",\"tag\":" + Str(s.Tag) + "}");
            }));
            foreach (var path in new[] { "/game/season/setAllData", "/game/season/setData" })
                Route("PUT", path, r => WithAccount(r, (a, f) =>
                {
                    var s = SeasonOf(RoleOf(a, f), f);
                    s.Data = Field(f, "data");
                    if (f.ContainsKey("score")) s.Score = int.Parse(Field(f, "score"));
                    if (f.ContainsKey("tag")) s.Tag = Field(f, "tag");
                    return Answer(Success, "");
                }));
            Route("PUT", "/game/season/getSeasonInfo", r => WithAccount(r, (a, f) => Answer(Success,
                "{\"num\":" + Field(f, "seasonNum") + ",\"beginTime\":" + Str(Time(SeasonBegin)) + ",\"endTime\":" + Str(Time(SeasonBegin.AddMonths(3))) +
                ",\"nowTime\":" + Str(Now()) + ",\"data\":\"\"}")));
            // A role made since the season began is new in it.
            Route("PUT", "/game/season/isNewPlayer", r => WithAccount(r, (a, f) =>
                Answer(Success, DateTime.Parse(RoleOf(a, f).CreateTime, CultureInfo.InvariantCulture) >= SeasonBegin ? "true" : "false")));

            // Bans that the game reports: an account so banned is refused at its next sign-in (8); a role's arena and season bans.
            Route("PUT", "/game/login/banAccount", r => WithAccount(r, (a, f) => { a.Ban = Field(f, "description"); return Answer(Success, ""); }));
            Route("PUT", "/game/arena/setBan", r => WithAccount(r, (a, f) => { RoleOf(a, f).ArenaBan = bool.Parse(Field(f, "ban")); return Answer(Success, ""); }));
            Route("PUT", "/game/arena/setArenaAndSeasonBan", r => WithAccount(r, (a, f) =>
            {
                var role = RoleOf(a, f);
                role.ArenaBan = role.SeasonBan = bool.Parse(Field(f, "ban"));
                return Answer(Success, "");
            }));
            Route("PUT", "/game/season/setBan", r => WithAccount(r, (a, f) => { SeasonOf(RoleOf(a, f), f).Ban = Field(f, "des"); return Answer(Success, ""); }));

            // Arena: the role's score and its map.
            Route("PUT", "/game/arena/getScore", r => WithAccount(r, (a, f) => Answer(Success, RoleOf(a, f).ArenaScore.ToString(CultureInfo.InvariantCulture))));
            foreach (var path in new[] { "/game/arena/setLvAndScore", "/game/arena/setAll" })
                Route("PUT", path, r => WithAccount(r, (a, f) =>
                {
                    var role = RoleOf(a, f);
                    role.ArenaScore = int.Parse(Field(f, "score"));
                    role.ArenaLv = int.Parse(Field(f, "lv"));
                    if (f.ContainsKey("data")) SetArena(role, f);
                    return Answer(Success, "");
                }));
            Route("PUT", "/game/arena/setData", r => WithAccount(r, (a, f) => { SetArena(RoleOf(a, f), f); return Answer(Success, ""); }));
            Route("PUT", "/game/arena/load", r => WithAccount(r, (a, f) => Answer(Success, ArenaJson(RoleOf(a, f), false))));
            Route("PUT", "/game/arena/getDataByUserId", r => WithAccount(r, (a, f) =>
                RoleById(Field(f, "id")) is Role role ? Answer(Success, ArenaJson(role, false)) : Answer(Failed, "")));
            // Opponents: for each condition, up to its count of other roles with arena data of that arena level (any for -1), role
            // levels, equipment level and (if any are named) weapon tags; an empty entry (id 0) where none is left.
            Route("PUT", "/game/arena/matchArea", r => WithAccount(r, (a, f) =>
            {
                var self = RoleOf(a, f);
                var taken = new HashSet<Role> { self };
                var list = new List<string>();
                foreach (var c in JsonDocument.Parse(Field(f, "conditions")).RootElement.GetProperty("list").EnumerateArray())
                {
                    int lv = c.GetProperty("lv").GetInt32(), min = c.GetProperty("minRoleLv").GetInt32(), max = c.GetProperty("maxRoleLv").GetInt32(),
                        maxEq = c.GetProperty("maxEqLv").GetInt32();
                    var tags = c.GetProperty("tags").EnumerateArray().Select(t => t.GetString()).ToList();
                    for (int i = 0; i < c.GetProperty("count").GetInt32(); i++)
                    {
                        var match = AllRoles().FirstOrDefault(x => !taken.Contains(x) && x.ArenaData != null && !x.ArenaBan && (lv < 0 || x.ArenaLv == lv) &&
                            x.RoleLv >= min && x.RoleLv <= max && x.EqLv <= maxEq && (tags.Count == 0 || tags.Contains(x.ArenaTag)));
                        if (match != null) taken.Add(match);
                        list.Add(match == null ? "{\"id\":0}" : ArenaJson(match, true));
                    }
                }
                return Answer(Success, "{\"list\":[" + string.Join(",", list) + "]}");
            }));
            Route("PUT", "/game/arena/getMatchData", r => WithAccount(r, (a, f) => Answer(Success, RoleOf(a, f).ArenaMap)));
            Route("PUT", "/game/arena/setMatchData", r => WithAccount(r, (a, f) =>
            {
                RoleOf(a, f).ArenaMap = Field(f, "data");
                return Answer(Success, "");
            }));

            // Newcomer rank: roles that signed up, by score.
            foreach (var path in new[] { "/game/rookieRank/signUp", "/game/rookieRank/setScore" })
                Route("PUT", path, r => WithAccount(r, (a, f) => { RoleOf(a, f).RookieScore = int.Parse(Field(f, "score")); return Answer(Success, ""); }));
            Route("PUT", "/game/rookieRank/getRankData", r => WithAccount(r, (a, f) =>
                Answer(Success, "{\"reportEndAt\":" + new DateTimeOffset(SeasonBegin.AddMonths(3)).ToUnixTimeSeconds() + "}")));
            Route("PUT", "/game/rookieRank/getRankMembers", r => WithAccount(r, (a, f) =>
                Answer(Success, "{\"members\":[" + string.Join(",", RookieRanks().Skip(int.Parse(Field(f, "offset"))).Take(int.Parse(Field(f, "limit")))
                    .Select(x => RookieJson(x.Role, x.Rank))) + "]}")));
            Route("PUT", "/game/rookieRank/getSelfRank", r => WithAccount(r, (a, f) =>
            {
                var self = RookieRanks().FirstOrDefault(x => x.Role == RoleOf(a, f));
                return Answer(Success, self.Role == null ? "{}" : "{\"member\":" + RookieJson(self.Role, self.Rank) + "}");
            }));
            // Season rank: the roles with data of that season, by season score.
            Route("PUT", "/game/globalRank/getSeasonRankList", r => WithAccount(r, (a, f) =>
                Answer(Success, RankList(SeasonRanks(f).Take(int.Parse(Field(f, "count"))).Select(x => (x, SeasonOf(x, f).Score, SeasonOf(x, f).Tag))))));
            Route("PUT", "/game/globalRank/getMySeasonRank", r => WithAccount(r, (a, f) =>
                Answer(Success, (SeasonRanks(f).IndexOf(RoleOf(a, f)) + 1).ToString(CultureInfo.InvariantCulture))));
            Route("PUT", "/game/globalRank/getDataByUserId", r => WithAccount(r, (a, f) =>
                RoleById(Field(f, "id")) is Role role ? Answer(Success, ArenaJson(role, true)) : Answer(Success, "")));

            // Season competition: the one running, and the roles' best scores in it, ranked.
            Route("PUT", "/seasonCompet/newlist", _ => Answer(Success, "{\"list\":[{\"id\":1,\"mode\":" + Str(CompetMode) + ",\"beginTime\":" +
                Str(Time(DateTime.Today.AddDays(-1))) + ",\"endTime\":" + Str(Time(DateTime.Today.AddMonths(1))) + ",\"ban\":false,\"info\":\"\",\"test\":false}]}"));
            Route("PUT", "/game/seasonCompet/getRankData", r => WithAccount(r, (a, f) =>
            {
                var role = RoleOf(a, f);
                role.Compets.TryGetValue(int.Parse(Field(f, "competId")), out var c);
                return Answer(Success, "{\"userId\":" + role.Id + ",\"competId\":" + Field(f, "competId") + ",\"score\":" + c.Score + ",\"ban\":false,\"tag\":" + Str(c.Tag) + "}");
            }));
            Route("PUT", "/game/seasonCompet/setRankData", r => WithAccount(r, (a, f) =>
            {
                RoleOf(a, f).Compets[int.Parse(Field(f, "competId"))] = (int.Parse(Field(f, "score")), Field(f, "tag"));
                return Answer(Success, "");
            }));
            Route("PUT", "/game/globalRank/getCompetRankList", r => WithAccount(r, (a, f) =>
            {
                int id = int.Parse(Field(f, "competId"));
                return Answer(Success, RankList(AllRoles().Where(x => x.Compets.ContainsKey(id)).OrderByDescending(x => x.Compets[id].Score)
                    .Take(int.Parse(Field(f, "count"))).Select(x => (x, x.Compets[id].Score, x.Compets[id].Tag))));
            }));
            Route("PUT", "/game/globalRank/getMyCompetRank", r => WithAccount(r, (a, f) =>
            {
                int id = int.Parse(Field(f, "competId")), score = RoleOf(a, f).Compets.TryGetValue(id, out var c) ? c.Score : -1;
                return Answer(Success, (1 + m_accounts.Values.SelectMany(x => x.Roles.Values).Count(x => x.Compets.TryGetValue(id, out var o) && o.Score > score)).ToString(CultureInfo.InvariantCulture));
            }));

            // Season hunting bosses: a boss's damage (on the gang server's address), each role's damage by hunting ground, its uploads left today, ranks by damage.
            Route("PUT", "/hunting/boss/damageRecord", r => WithAccount(r, (a, f) =>
            {
                int boss = int.Parse(Field(f, "bossId"));
                long damage = long.Parse(Field(f, "damage"), CultureInfo.InvariantCulture);
                m_bossDamage[boss] = m_bossDamage.GetValueOrDefault(boss) + damage;
                return Answer(Success, "{\"bossId\":" + boss + ",\"sumDamage\":" + m_bossDamage[boss] + ",\"firstDamage\":" + damage + "}");
            }));
            Route("PUT", "/game/boss/getDamageRecordTimes", r => WithAccount(r, (a, f) =>
                Answer(Success, "{\"remain_times\":" + (BossUploadsADay - BossUploadsToday(int.Parse(Field(f, "userId")))) + "}")));
            Route("PUT", "/game/boss/userDamageRecord", r => WithAccount(r, (a, f) =>
            {
                int user = int.Parse(Field(f, "userId")), times = BossUploadsToday(user) + 1;
                m_bossUploads[user] = (DateTime.Today, times);
                var key = (int.Parse(Field(f, "competId")), int.Parse(Field(f, "bossType")), user);
                long damage = long.Parse(Field(f, "damage"), CultureInfo.InvariantCulture);
                if (times <= BossUploadsADay)
                    m_bossRanks[key] = (int.Parse(Field(f, "bossId")), m_bossRanks.GetValueOrDefault(key).Damage + damage, Field(f, "userName"), Now());
                return Answer(Success, "{\"remain_times\":" + Math.Max(0, BossUploadsADay - times) + "}");
            }));
            Route("PUT", "/game/boss/getBossRank", r => WithAccount(r, (a, f) => Answer(Success, BossRankList(BossRanks(f, true)))));
            Route("PUT", "/game/boss/getBossAllRank", r => WithAccount(r, (a, f) => Answer(Success, BossRankList(BossRanks(f, false)))));
            Route("PUT", "/game/boss/getSelfBossRank", r => WithAccount(r, (a, f) =>
                Answer(Success, BossRanks(f, true).FirstOrDefault(x => x.UserId == int.Parse(Field(f, "userId"))).Json ?? "{\"damage\":0}")));
            Route("PUT", "/game/boss/getSelfBossAllRankInfo", r => WithAccount(r, (a, f) =>
                Answer(Success, BossRanks(f, false).FirstOrDefault(x => x.UserId == int.Parse(Field(f, "userId"))).Json ?? "{\"damage\":0}")));
            Route("PUT", "/game/boss/getBossSelfRank", r => WithAccount(r, (a, f) =>
                Answer(Success, (BossRanks(f, false).FindIndex(x => x.UserId == int.Parse(Field(f, "userId"))) + 1).ToString(CultureInfo.InvariantCulture))));

            // Club (team) server: clubs made and joined in the run, their members by global role id.
            Route("PUT", "/game/login/getClubUrl", r => WithAccount(r, (a, f) => Answer(Success, BaseUrl)));
            Route("PUT", "/game/club/getClubInfo", r => WithAccount(r, (a, f) =>
            {
                var (club, m) = ClubOf(Field(f, "userGId"));
                return Answer(Success, "{\"memberId\":" + (m?.Id ?? 0) + ",\"status\":0,\"time\":" + Str(Now()) + ",\"clubId\":" + (club?.Id ?? 0) +
                                       (club == null ? "" : ",\"club\":" + ClubJson(club)) + "}");
            }));
            Route("PUT", "/game/club/createClub", r => WithAccount(r, (a, f) =>
            {
                if (ClubOf(Field(f, "userGId")).Club != null) return Answer(Failed, "");
                var club = new Club { Id = m_nextClub++, Version = int.Parse(Field(f, "teamVersion")), Name = Field(f, "clubName"), Info = Field(f, "info"),
                    Hide = bool.Parse(Field(f, "hide")), CreateTime = Now() };
                club.Members.Add(NewMember(f));
                m_clubs[club.Id] = club;
                return Answer(Success, "");
            }));
            Route("PUT", "/game/club/joinClub", r => WithAccount(r, (a, f) =>
            {
                if (ClubOf(Field(f, "userGId")).Club != null || !m_clubs.TryGetValue(int.Parse(Field(f, "clubId")), out var club)) return Answer(Failed, "");
                club.Members.Add(NewMember(f));
                return Answer(Success, "");
            }));
            // The leader leaving hands the club to the next member; the last one leaving ends it.
            Route("PUT", "/game/club/leaveClub", r => WithAccount(r, (a, f) =>
            {
                var (club, m) = ClubOf(Field(f, "userGId"));
                if (club == null) return Answer(Failed, "");
                club.Members.Remove(m);
                if (club.Members.Count == 0) m_clubs.Remove(club.Id);
                return Answer(Success, "");
            }));
            // A member removed by the leader.
            Route("PUT", "/game/club/kick", r => WithAccount(r, (a, f) =>
            {
                var (club, m) = ClubOf(Field(f, "userGId"));
                return Answer(club != null && club.Members[0] != m && club.Members.Remove(m) ? Success : Failed, "");
            }));
            // The club's description and whether searches find it.
            Route("PUT", "/game/club/setClubDes", r => WithAccount(r, (a, f) =>
            {
                if (!m_clubs.TryGetValue(int.Parse(Field(f, "clubId")), out var club)) return Answer(Failed, "");
                (club.Info, club.Hide) = (Field(f, "info"), bool.Parse(Field(f, "hide")));
                return Answer(Success, "");
            }));
            Route("PUT", "/game/club/deleteClub", r => WithAccount(r, (a, f) =>
            {
                var (club, m) = ClubOf(Field(f, "userGId"));
                return Answer(club != null && club.Members[0] == m && m_clubs.Remove(club.Id) ? Success : Failed, "");
            }));
            Route("PUT", "/game/club/randSearchClubs", r => WithAccount(r, (a, f) => Answer(Success, ClubList(m_clubs.Values.Where(c =>
                !c.Hide && c.Version == int.Parse(Field(f, "teamVersion")) && c.Members.Count < int.Parse(Field(f, "maxMemberCount"))).Take(int.Parse(Field(f, "count")))))));
            Route("PUT", "/game/club/searchClubById", r => WithAccount(r, (a, f) => Answer(Success, ClubList(m_clubs.Values.Where(c =>
                c.Id == int.Parse(Field(f, "clubId")) && c.Version == int.Parse(Field(f, "teamVersion")))))));
            Route("PUT", "/game/club/getClubMembers", r => WithAccount(r, (a, f) => m_clubs.TryGetValue(int.Parse(Field(f, "clubId")), out var club)
                ? Answer(Success, "{\"list\":[" + string.Join(",", club.Members.Select(m => "{\"id\":" + m.Id + ",\"userGId\":" + Str(m.UserGId) +
                    ",\"userName\":" + Str(m.UserName) + ",\"serverName\":" + Str(m.ServerName) + ",\"teamVersion\":" + club.Version + ",\"score\":0,\"totalScore\":" +
                    m.TotalScore + ",\"lastVisitTime\":" + Str(Now()) + ",\"joinTime\":" + Str(m.JoinTime) + "}")) + "],\"nowTime\":" + Str(Now()) + "}")
                : Answer(Failed, "")));
            // A member's name (a role renamed) and scores as the game sends them.
            foreach (var path in new[] { "/game/club/setMemberInfo", "/game/club/setMemberAllInfo" })
                Route("PUT", path, r => WithAccount(r, (a, f) =>
                {
                    if (ClubOf(Field(f, "userGId")).Member is not Member m) return Answer(Failed, "");
                    (m.UserName, m.ServerName) = (Field(f, "userName"), Field(f, "serverName"));
                    if (f.ContainsKey("totalScore")) m.TotalScore = int.Parse(Field(f, "totalScore"));
                    return Answer(Success, "");
                }));
            // A club's territory map: the one the leader's game made (a new one clears the marks), its marks and looks, and members' battles on it.
            Route("PUT", "/game/club/createMapData", r => WithAccount(r, (a, f) =>
            {
                var (club, m) = ClubOf(Field(f, "userGId"));
                if (club == null || club.Members[0] != m) return Answer(Failed, "");
                (club.MapData, club.MarkData, club.MapFinish) = (Field(f, "data"), "", false);
                club.Proxies.Clear();
                return Answer(Success, "");
            }));
            Route("PUT", "/game/club/setMarkData", r => WithAccount(r, (a, f) =>
            {
                if (ClubOf(Field(f, "userGId")).Club is not Club club) return Answer(Failed, "");
                club.MarkData = Field(f, "data");
                return Answer(Success, "");
            }));
            foreach (var path in new[] { "/game/club/loadMapData", "/game/club/loadMapAndBattleData", "/game/club/loadAllBattleData" })
                Route("PUT", path, r => WithAccount(r, (a, f) => ClubOf(Field(f, "userGId")).Club is Club club
                    ? Answer(Success, "{\"clubId\":" + club.Id + ",\"mapFinish\":" + (club.MapFinish ? "true" : "false") + ",\"mapData\":" + Str(club.MapData) + ",\"userDatas\":[" + string.Join(",", club.Members
                        .Where(m => m.BattleData != null).Select(m => "{\"memberId\":" + m.Id + ",\"data\":" + Str(m.BattleData) + "}")) + "],\"markData\":" + Str(club.MarkData) + "}")
                    : Answer(Failed, "")));
            Route("PUT", "/game/club/saveMemberBattleNew", r => WithAccount(r, (a, f) =>
            {
                if (ClubOf(Field(f, "userGId")).Member is not Member m) return Answer(Failed, "");
                m.BattleData = Field(f, "data");
                return Answer(Success, "");
            }));
            // Help asked between members for points of the club's map: asked of other members, agreed or refused by them.
            Route("PUT", "/game/clubProxy/getAllProxies", r => WithAccount(r, (a, f) => Answer(Success, "{\"list\":[" + string.Join(",",
                (ClubOf(Field(f, "userGId")).Club?.Proxies ?? new List<Proxy>()).Select(p => "{\"id\":" + p.Id + ",\"fromId\":" + p.FromId + ",\"toId\":" + p.ToId +
                    ",\"gpIndex\":" + p.GpIndex + ",\"status\":" + Str(p.Status) + "}")) + "]}")));
            Route("PUT", "/game/clubProxy/createProxies", r => WithAccount(r, (a, f) =>
            {
                var (club, m) = ClubOf(Field(f, "userGId"));
                if (club == null) return Answer(Failed, "");
                foreach (var to in JsonDocument.Parse(Field(f, "toMemberIds")).RootElement.GetProperty("list").EnumerateArray())
                    club.Proxies.Add(new Proxy { Id = m_nextProxy++, FromId = m.Id, ToId = to.GetInt32(), GpIndex = int.Parse(Field(f, "gpIndex")) });
                return Answer(Success, "");
            }));
            Route("PUT", "/game/clubProxy/optProxy", r => WithAccount(r, (a, f) =>
            {
                var (club, m) = ClubOf(Field(f, "userGId"));
                if (club?.Proxies.FirstOrDefault(p => p.Id == int.Parse(Field(f, "proxyId")) && p.ToId == m.Id) is not Proxy proxy) return Answer(Failed, "");
                proxy.Status = bool.Parse(Field(f, "agree")) ? "Agree" : "Refuse";
                return Answer(Success, "");
            }));
            // The map's last castle taken: the club finished one more map.
            Route("PUT", "/game/club/finishMap", r => WithAccount(r, (a, f) =>
            {
                if (ClubOf(Field(f, "userGId")).Club is not Club club) return Answer(Failed, "");
                if (!club.MapFinish) (club.MapFinish, club.FinishCount) = (true, club.FinishCount + 1);
                return Answer(Success, "{\"finishCount\":" + club.FinishCount + ",\"finishTime\":" + Str(Now()) + "}");
            }));
            // The club's chat: members' messages, the newest of them since a time.
            Route("PUT", "/game/club/talk", r => WithAccount(r, (a, f) =>
            {
                var (club, m) = ClubOf(Field(f, "userGId"));
                if (club == null) return Answer(Failed, "");
                club.Talks.Add(new Talk { Id = m_nextTalk++, MemberId = m.Id, UserName = m.UserName, Content = Field(f, "content"), CreateTime = Now() });
                return Answer(Success, club.Talks[^1].Id.ToString(CultureInfo.InvariantCulture));
            }));
            Route("PUT", "/game/club/getTalks", r => WithAccount(r, (a, f) => m_clubs.TryGetValue(int.Parse(Field(f, "clubId")), out var club)
                ? Answer(Success, "{\"list\":[" + string.Join(",", club.Talks.Where(t => string.CompareOrdinal(t.CreateTime, Field(f, "time")) >= 0).TakeLast(int.Parse(Field(f, "size")))
                    .Select(t => "{\"id\":" + t.Id + ",\"memberId\":" + t.MemberId + ",\"createTime\":" + Str(t.CreateTime) + ",\"userName\":" + Str(t.UserName) +
                        ",\"content\":" + Str(t.Content) + "}")) + "]}")
                : Answer(Failed, "")));

            // Gang server (season 7): gangs made, searched, joined and left in the run, by their members' global role ids; a free
            // gang takes an applicant at once, one that reviews keeps the application; invitations; each member's saved BD; the gang fight's
            // match (1 while matching, 2 once it meets another gang signed up: a battle, see MatchGangs).
            Route("PUT", "/game/gang/getMyGangInfo", r => WithAccount(r, (a, f) => GangOf(Field(f, "myGloblId")).Gang is Gang g
                ? Answer(Success, GangJson(g, Field(f, "myGloblId"))) : Answer(GangNotEntered, "")));
            Route("PUT", "/game/gang/getGangList", r => WithAccount(r, (a, f) =>
                Answer(Success, "{\"total\":" + m_gangs.Count + ",\"rows\":[" + string.Join(",", m_gangs.Values.Select(g => GangJson(g, Field(f, "myGloblId")))) + "]}")));
            Route("PUT", "/game/gang/searchGangById", r => WithAccount(r, (a, f) => m_gangs.TryGetValue(int.Parse(Field(f, "gangId")), out var g)
                ? Answer(Success, GangJson(g, Field(f, "myglobId"))) : Answer(GangNotFound, "")));
            Route("PUT", "/game/gang/createGang", r => WithAccount(r, (a, f) =>
            {
                if (GangOf(Field(f, "myGlobalId")).Gang != null) return Answer(GangEntered, "");
                if (m_gangs.Values.Any(x => x.Name == Field(f, "gangName"))) return Answer(GangNameExists, "");
                var g = new Gang { Id = m_nextGang++, Name = Field(f, "gangName"), Notice = Field(f, "notice"), Introduce = Field(f, "introduce"),
                    Cond = int.Parse(Field(f, "enterCondition")), CreateTime = Now() };
                g.Members.Add(NewGangMember(f, Field(f, "myGlobalId"), "masterLv"));
                m_gangs[g.Id] = g;
                return Answer(Success, "");
            }));
            Route("PUT", "/game/gang/applyEnterGang", r => WithAccount(r, (a, f) =>
            {
                if (!m_gangs.TryGetValue(int.Parse(Field(f, "gangId")), out var g)) return Answer(GangNotExist, "");
                if (GangOf(Field(f, "globlId")).Gang != null) return Answer(GangEntered, "");
                if (g.Members.Count >= GangMaxMembers) return Answer(GangFull, "");
                if (g.Cond == GangFreeEnter) g.Members.Add(NewGangMember(f, Field(f, "globlId"), "playerLv"));
                else if (g.Cond == GangReviewEnter) g.Applies.Add(NewGangMember(f, Field(f, "globlId"), "playerLv"));
                else return Answer(Failed, "");
                return Answer(Success, "");
            }));
            // Applications to a gang that reviews them, and invitations (to a role, or sent by a gang), until agreed or refused.
            Route("PUT", "/game/gang/getApplyList", r => WithAccount(r, (a, f) => m_gangs.TryGetValue(int.Parse(Field(f, "gangId")), out var g)
                ? Answer(Success, OptMsgList(g.Applies.Select(m => OptMsgJson(g, m, GangApply)))) : Answer(GangNotExist, "")));
            Route("PUT", "/game/gang/getInvitList", r => WithAccount(r, (a, f) => Answer(Success, OptMsgList(m_gangs.Values.SelectMany(g => g.Invites
                .Where(m => Field(f, "gangId") == "0" ? m.GlobalId == Field(f, "myGloblId") : g.Id.ToString(CultureInfo.InvariantCulture) == Field(f, "gangId"))
                .Select(m => OptMsgJson(g, m, GangInvite)))))));
            Route("PUT", "/game/gang/invitEnterGang", r => WithAccount(r, (a, f) =>
            {
                if (GangOfMember(Field(f, "myMemberId")) is not (Gang g, GangMember inviter)) return Answer(GangMemberNotExist, "");
                if (GangOf(Field(f, "invitGloblId")).Gang != null) return Answer(GangEntered, "");
                if (g.Members.Count >= GangMaxMembers) return Answer(GangFull, "");
                g.Invites.Add(new GangMember { Id = m_nextGangMember++, GlobalId = Field(f, "invitGloblId"), UserName = Field(f, "invitUserName"),
                    ServerName = Field(f, "invitServerName"), Lv = int.Parse(Field(f, "invitPlayerLv")), Head = Field(f, "invitPlayerHead"), JoinTime = Now(), Inviter = inviter.UserName });
                return Answer(Success, "");
            }));
            // An application (by its gang's master or assistant) or an invitation (by the invited role) agreed (optType 1) or refused:
            // taken off its list; agreed, its role joins the gang, unless it is in a gang already or the gang is full.
            Route("PUT", "/game/gang/agreeEnterGang", r => WithAccount(r, (a, f) =>
            {
                if (m_gangs.Values.SelectMany(x => x.Applies.Concat(x.Invites).Select(m => (x, m))).FirstOrDefault(x => x.m.Id == int.Parse(Field(f, "optMsgId"))) is not (Gang g, GangMember m))
                    return Answer(GangOptDone, "");
                if (Field(f, "optType") == "1")
                {
                    if (GangOf(m.GlobalId).Gang != null) return Answer(GangEntered, "");
                    if (g.Members.Count >= GangMaxMembers) return Answer(GangFull, "");
                    m.JoinTime = Now();
                    g.Members.Add(m);
                }
                g.Applies.Remove(m);
                g.Invites.Remove(m);
                return Answer(Success, "");
            }));
            Route("PUT", "/game/gang/getGangNewUpLog", r => WithAccount(r, (a, f) => Answer(Success, "{\"total\":0,\"rows\":[]}")));
            Route("PUT", "/game/gang/getGangMemberList", r => WithAccount(r, (a, f) => m_gangs.TryGetValue(int.Parse(Field(f, "gangId")), out var g)
                ? Answer(Success, "{\"total\":" + g.Members.Count + ",\"rows\":[" + string.Join(",", g.Members.Select(m => GangMemberJson(g, m))) + "]}") : Answer(GangNotExist, "")));
            Route("PUT", "/game/gang/getGangMemberById", r => WithAccount(r, (a, f) =>
                m_gangs.Values.SelectMany(g => g.Members.Select(m => (g, m))).FirstOrDefault(x => x.m.Id == int.Parse(Field(f, "memberId"))) is var (g, m) && m != null
                ? Answer(Success, GangMemberJson(g, m)) : Answer(GangMemberNotExist, "")));
            Route("PUT", "/game/gang/getGangSimpleMemberList", r => WithAccount(r, (a, f) => m_gangs.TryGetValue(int.Parse(Field(f, "gangId")), out var g)
                ? Answer(Success, "{\"total\":" + g.Members.Count + ",\"rows\":[" + string.Join(",", g.Members.Select(m =>
                    "{\"memberId\":" + m.Id + ",\"bdId\":" + (m_gangBDs.TryGetValue(m.GlobalId, out var bd) ? bd.Id : 0) + ",\"gameUserName\":" + Str(m.UserName) + "}")) + "]}") : Answer(GangNotExist, "")));
            Route("PUT", "/game/gang/updateMemberInfo", r => WithAccount(r, (a, f) =>
            {
                if (m_gangs.Values.SelectMany(g => g.Members).FirstOrDefault(m => m.Id.ToString(CultureInfo.InvariantCulture) == Field(f, "memberId")) is not GangMember m)
                    return Answer(GangMemberNotExist, "");
                (m.Lv, m.UserName, m.Head) = (int.Parse(Field(f, "playerLv")), Field(f, "gameUserName"), Field(f, "playerHead"));
                return Answer(Success, "");
            }));
            // The gang's join condition, introduction and notice as its master or assistant sets them.
            foreach (var (path, member, set) in new (string, string, Action<Gang, Dictionary<string, string>>)[] {
                ("/game/gang/updateEnterGangCond", "myMemberId", (g, f) => g.Cond = int.Parse(Field(f, "upEnterGangCond"))),
                ("/game/gang/setGangIntroduce", "myGangMemberId", (g, f) => g.Introduce = Field(f, "introduce")),
                ("/game/gang/setGangNotice", "myGangMemberId", (g, f) => g.Notice = Field(f, "gangNotice")) })
                Route("PUT", path, r => WithAccount(r, (a, f) =>
                {
                    if (GangOfMember(Field(f, member)).Gang is not Gang g) return Answer(GangMemberNotExist, "");
                    set(g, f);
                    return Answer(Success, "");
                }));
            // A member made master (the master becoming a plain member), assistant, or a plain member again.
            Route("PUT", "/game/gang/setMemberIdentity", r => WithAccount(r, (a, f) =>
            {
                if (GangOfMember(Field(f, "setMemberId")) is not (Gang g, GangMember m)) return Answer(GangMemberNotExist, "");
                m.Identity = int.Parse(Field(f, "identity"));
                if (m.Identity == GangMaster)
                {
                    g.Members[0].Identity = GangPlainMember;
                    g.Members.Remove(m);
                    g.Members.Insert(0, m);
                }
                return Answer(Success, "");
            }));
            // A member's gang fight score set by the game (a gang buff bought with it): kept as what it spent of its stars.
            Route("PUT", "/game/gang/updateMemberScoring", r => WithAccount(r, (a, f) =>
            {
                if (m_gangs.Values.SelectMany(g => g.Members).FirstOrDefault(m => m.Id.ToString(CultureInfo.InvariantCulture) == Field(f, "myMemberId")) is not GangMember m)
                    return Answer(GangMemberNotExist, "");
                m.Spent = StarsOf(m) - int.Parse(Field(f, "scoring"));
                return Answer(Success, "");
            }));
            // A member leaves (or is removed); the master leaving hands the gang to the next member, the last one ends it.
            Route("PUT", "/game/gang/removeGangMember", r => WithAccount(r, (a, f) =>
            {
                var g = m_gangs.Values.FirstOrDefault(x => x.Members.Any(m => m.Id.ToString(CultureInfo.InvariantCulture) == Field(f, "removeMemberId")));
                if (g == null) return Answer(GangMemberNotExist, "");
                g.Members.RemoveAll(m => m.Id.ToString(CultureInfo.InvariantCulture) == Field(f, "removeMemberId"));
                if (g.Members.Count == 0) m_gangs.Remove(g.Id);
                return Answer(Success, "");
            }));
            Route("PUT", "/game/gang/delGang", r => WithAccount(r, (a, f) =>
            {
                if (GangOf(Field(f, "myGloblId")).Gang is not Gang g) return Answer(GangNotExist, "");
                if (g.Members.Count > 1) return Answer(GangHasMembers, "");
                m_gangs.Remove(g.Id);
                return Answer(Success, "");
            }));
            Route("PUT", "/game/gangfight/saveMemberBD", r => WithAccount(r, (a, f) =>
            {
                m_gangBDs[Field(f, "myGloblId")] = (m_gangBDs.TryGetValue(Field(f, "myGloblId"), out var old) ? old.Id : m_gangBDs.Count + 1,
                    int.Parse(Field(f, "type")), Field(f, "data"));
                return Answer(Success, "");
            }));
            Route("PUT", "/game/gangfight/getGangDBByGlobId", r => WithAccount(r, (a, f) => m_gangBDs.TryGetValue(Field(f, "myGloblId"), out var bd)
                ? Answer(Success, "{\"id\":" + bd.Id + ",\"globlId\":" + Str(Field(f, "myGloblId")) + ",\"type\":" + bd.Type + ",\"data\":" + Str(bd.Data) + "}")
                : Answer(Failed, "")));
            Route("PUT", "/game/gangfight/getMatchInfo", r => WithAccount(r, (a, f) => m_gangs.TryGetValue(int.Parse(Field(f, "gangId")), out var g)
                ? Answer(Success, "{\"id\":" + g.Id + ",\"gangId\":" + g.Id + ",\"gangName\":" + Str(g.Name) + ",\"status\":" + g.Match +
                    ",\"activityId\":" + GangActivity() + ",\"isBan\":false}") : Answer(GangNotExist, "")));
            foreach (var (path, status) in new[] { ("/game/gangfight/startMatchFight", 1), ("/game/gangfight/cancelMath", 0) })
                Route("PUT", path, r => WithAccount(r, (a, f) =>
                {
                    var g = m_gangs.Values.FirstOrDefault(x => x.Members.Any(m => m.Id.ToString(CultureInfo.InvariantCulture) == Field(f, "myMemberId")));
                    if (g == null) return Answer(GangMemberNotExist, "");
                    g.Match = status;
                    if (status == 1 && m_gangs.Values.FirstOrDefault(x => x != g && x.Match == 1) is Gang other) MatchGangs(other, g);
                    return Answer(Success, "");
                }));
            Route("PUT", "/game/gangfight/getGangBattleInfo", r => WithAccount(r, (a, f) =>
                m_gangBattles.LastOrDefault(b => b.One == int.Parse(Field(f, "myGangId")) || b.Two == int.Parse(Field(f, "myGangId"))) is GangBattle b
                ? Answer(Success, BattleJson(b)) : Answer(GangNoBattle, "")));
            Route("PUT", "/game/gangfight/getGangBattleInfoById", r => WithAccount(r, (a, f) =>
                m_gangBattles.FirstOrDefault(b => b.Id == int.Parse(Field(f, "battleId"))) is GangBattle b ? Answer(Success, BattleJson(b)) : Answer(GangNoBattle, "")));
            Route("PUT", "/game/gangfight/getGangStrongholdInfo", r => WithAccount(r, (a, f) =>
                m_strongholds.FirstOrDefault(s => s.BattleId == int.Parse(Field(f, "battileId")) && s.GangId == int.Parse(Field(f, "gangId"))) is Stronghold s
                ? Answer(Success, StrongholdJson(s)) : Answer(GangNoBattle, "")));
            Route("PUT", "/game/gangfight/getGangDBById", r => WithAccount(r, (a, f) => m_gangBDs.FirstOrDefault(x => x.Value.Id == int.Parse(Field(f, "bdId"))) is var bd && bd.Key != null
                ? Answer(Success, BDJson(bd.Key, bd.Value)) : Answer(Failed, "")));
            Route("PUT", "/game/gangfight/getGangAllBD", r => WithAccount(r, (a, f) =>
            {
                if (!m_gangs.TryGetValue(int.Parse(Field(f, "gangId")), out var g)) return Answer(GangNotExist, "");
                var rows = g.Members.Where(m => m_gangBDs.ContainsKey(m.GlobalId)).Select(m => BDJson(m.GlobalId, m_gangBDs[m.GlobalId])).ToList();
                return Answer(Success, "{\"total\":" + rows.Count + ",\"rows\":[" + string.Join(",", rows) + "]}");
            }));
            // Defence: one saved BD placed in a stronghold's place (taken from any other place), or a stronghold's whole defence replaced.
            Route("PUT", "/game/gangfight/configDefense", r => WithAccount(r, (a, f) =>
            {
                if (m_strongholds.FirstOrDefault(s => s.Id == int.Parse(Field(f, "strongholdId"))) is not Stronghold s) return Answer(GangNoBattle, "");
                int bd = int.Parse(Field(f, "dbId")), pos = int.Parse(Field(f, "pos"));
                foreach (var d in s.Defense) d.RemoveAll(x => x.Bd == bd);
                s.Defense[int.Parse(Field(f, "strongNum")) - 1].RemoveAll(x => x.Pos == pos);
                s.Defense[int.Parse(Field(f, "strongNum")) - 1].Add((bd, pos));
                return Answer(Success, "");
            }));
            Route("PUT", "/game/gangfight/replyDefense", r => WithAccount(r, (a, f) =>
            {
                if (m_strongholds.FirstOrDefault(s => s.Id == int.Parse(Field(f, "strongholdId"))) is not Stronghold s) return Answer(GangNoBattle, "");
                var n = int.Parse(Field(f, "strongNum")) - 1;
                s.Defense[n].Clear();
                foreach (var d in JsonDocument.Parse(Field(f, "defenseData")).RootElement.GetProperty("defenseDatas").EnumerateArray())
                    s.Defense[n].Add((d.GetProperty("gangMemberBDId").GetInt32(), d.GetProperty("position").GetInt32()));
                s.Other[n] = Field(f, "otherData");
                return Answer(Success, "");
            }));
            // An attack on a stronghold of a battle on its battle day; its record (the gang attacked, the place, its stars: the empty places
            // passed and the defenders felled) answers its id.
            Route("PUT", "/game/gangfight/attackStronghold", r => WithAccount(r, (a, f) =>
                m_strongholds.FirstOrDefault(s => s.Id == int.Parse(Field(f, "strongholdId"))) is Stronghold s && BattleStatus(m_gangBattles.First(b => b.Id == s.BattleId)) == 1
                ? Answer(Success, "") : Answer(GangNoBattle, "")));
            Route("PUT", "/game/gangfight/saveGangFightRecordNew", r => WithAccount(r, (a, f) =>
            {
                if (m_gangBattles.FirstOrDefault(b => b.Id == int.Parse(Field(f, "gangBattleId"))) is not GangBattle b) return Answer(GangNoBattle, "");
                var rec = new GangRecord { Id = m_gangRecords.Count + 1, BattleId = b.Id, GangId = b.One == int.Parse(Field(f, "mygangId")) ? b.Two : b.One,
                    GlobalId = Field(f, "myGloblId"), StrongNum = int.Parse(Field(f, "gangStrongNum")), Star = int.Parse(Field(f, "starNum")) + int.Parse(Field(f, "killNum")),
                    Kill = int.Parse(Field(f, "killNum")), ShowData = Field(f, "showData"), CreateTime = Now() };
                m_gangRecords.Add(rec);
                return Answer(Success, rec.Id.ToString(CultureInfo.InvariantCulture));
            }));
            Route("PUT", "/game/gangfight/getGangFightRecordByBattleIdNew", r => WithAccount(r, (a, f) =>
            {
                var rows = m_gangRecords.Where(x => x.BattleId == int.Parse(Field(f, "battleId"))).ToList();
                return Answer(Success, "{\"total\":" + rows.Count + ",\"rows\":[" + string.Join(",", rows.Select(x => "{\"gangId\":" + x.GangId +
                    ",\"activityId\":" + m_gangBattles.First(b => b.Id == x.BattleId).Activity + ",\"battleId\":" + x.BattleId + ",\"globalId\":" + Str(x.GlobalId) + ",\"attackStrongNum\":" + x.StrongNum + ",\"starNum\":" + x.Star +
                    ",\"killNum\":" + x.Kill + ",\"createTime\":" + Str(x.CreateTime) + ",\"showData\":" + Str(x.ShowData) + "}")) + "]}");
            }));
            // The gang fight's rank of an activity: gangs that fought in it, by the stars of their attacks, with their battles ended won, lost or tied by stars.
            Route("PUT", "/game/gangfight/getGangFightRank", r => WithAccount(r, (a, f) =>
            {
                var rows = GangFightRank(int.Parse(Field(f, "activityId")));
                var mine = rows.FirstOrDefault(x => x.Id == int.Parse(Field(f, "myGangId"))).Json ?? "{\"rankNum\":0,\"gangId\":" + Field(f, "myGangId") + "}";
                return Answer(Success, "{\"total\":" + rows.Count + ",\"myRank\":" + mine + ",\"rows\":[" + string.Join(",", rows.Select(x => x.Json)) + "]}");
            }));
            // A gang's row of the rank: of the activity of its last battle, or of the activity asked (none where it did not fight).
            Route("PUT", "/game/gangfight/getGangFightRankByGangId", r => WithAccount(r, (a, f) => GangRank(int.Parse(Field(f, "gangId")),
                m_gangBattles.LastOrDefault(b => b.One == int.Parse(Field(f, "gangId")) || b.Two == int.Parse(Field(f, "gangId")))?.Activity ?? GangActivity())));
            Route("PUT", "/game/gangfight/getGangFightRankByGangIdNew", r => WithAccount(r, (a, f) => GangRank(int.Parse(Field(f, "gangId")), int.Parse(Field(f, "activityId")))));
            Route("PUT", "/game/gang/checkMemberIdEntity", r => WithAccount(r, (a, f) => Answer(GangMemberNotExist, "")));

            // All-server racing: a tag's record is the role furthest ahead until one reaches its target, then it is taken (2102).
            Route("PUT", "/activity/getNewFirstKill", r => WithAccount(r, (a, f) =>
            {
                var rows = Field(f, "tagIds").Split(',').Where(t => m_firstKills.ContainsKey((Field(f, "activityId"), t)))
                    .Select(t => FirstKillJson(t, Field(f, "activityId"), m_firstKills[(Field(f, "activityId"), t)])).ToList();
                return Answer(Success, "{\"total\":" + rows.Count + ",\"rows\":[" + string.Join(",", rows) + "]}");
            }));
            Route("PUT", "/activity/saveFirstKill", r => WithAccount(r, (a, f) =>
            {
                var key = (Field(f, "activityId"), Field(f, "tagId"));
                int value = int.Parse(Field(f, "firstValue")), max = int.Parse(Field(f, "maxValue"));
                if (m_firstKills.TryGetValue(key, out var k) && (k.FirstValue >= k.MaxValue || k.FirstValue >= value)) return Answer(k.FirstValue >= k.MaxValue ? FirstKillTaken : Success, "");
                m_firstKills[key] = new FirstKill { UserId = Field(f, "userId"), ServerName = Field(f, "serverName"), KillInfo = Field(f, "killInfo"),
                    CreateTime = Now(), FirstValue = value, MaxValue = max };
                return Answer(Success, "");
            }));
            Route("PUT", "/activity/updateKillInfo", r => WithAccount(r, (a, f) =>
            {
                foreach (var k in m_firstKills.Where(x => x.Key.Activity == Field(f, "activityId") && x.Value.UserId == Field(f, "userId"))) k.Value.KillInfo = Field(f, "killInfo");
                return Answer(Success, "");
            }));
            Route("PUT", "/activity/saveAwardLog", r => WithAccount(r, (a, f) =>
            {
                if (!m_firstKills.TryGetValue((Field(f, "activityId"), Field(f, "tagId")), out var k) || k.UserId != Field(f, "userId") || k.IsAward) return Answer(Failed, "");
                k.IsAward = true;
                return Answer(Success, "");
            }));

            // Chat server: the address of the gang chat stand-in.
            Route("PUT", "/ip/getChatServerUrl", _ => Chat == null ? Answer(Failed, "") : Answer(Success, "{\"address\":\"127.0.0.1\",\"port\":" + Chat.Port + "}"));
        }

        // The body and the answer travel with the "bs1" byte transform that the x-p-mode header names (each byte
        // XOR ((index + length/2) mod 256)); the answer is JSON {code, msg} with msg in Base64.
        static byte[] Bs1(byte[] bytes)
        {
            var res = new byte[bytes.Length];
            int mod = bytes.Length / 2;
            for (int i = 0; i < bytes.Length; i++) res[i] = (byte)(bytes[i] ^ (byte)((i + mod) % 256));
            return res;
        }

        static Dictionary<string, string> FormOf(Request req)
        {
            var body = req.Headers.TryGetValue("x-p-mode", out var mode) && mode == "bs1" ? Bs1(req.Body) : req.Body;
            return ParseForm(Encoding.UTF8.GetString(body));
        }

        static Response Answer(int code, string msg, string sessionId = null)
        {
            string json = "{\"code\":" + code + ",\"msg\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes(msg ?? "")) + "\"}";
            var resp = new Response { Body = Bs1(Encoding.UTF8.GetBytes(json)) };
            if (sessionId != null) resp.Headers["SESSIONID"] = sessionId;
            return resp;
        }

        static string Now() => Time(DateTime.Now);
        static string Time(DateTime t) => t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        static string Str(string s) => JsonSerializer.Serialize(s ?? "");
        static string Field(Dictionary<string, string> f, string key) => f.TryGetValue(key, out var v) ? v : "";
        static int Order(Dictionary<string, string> f) => int.TryParse(Field(f, "order"), out var o) ? o : 0;

        string ServerList() =>
            "{\"servers\":[{\"id\":1,\"address\":" + Str(BaseUrl) + ",\"cnAlias\":" + Str(ServerName) + ",\"enAlias\":" + Str(ServerName) +
            ",\"areaNum\":1,\"serverName\":" + Str(ServerName) + ",\"status\":0,\"weight\":1,\"serverNum\":\"1\"}],\"areas\":[]," +
            "\"bestServerName\":" + Str(ServerName) + ",\"nowTime\":\"" + Now() + "\",\"loginServerAddress\":" + Str(BaseUrl) +
            ",\"clubServerAddress\":" + Str(BaseUrl) + ",\"gangServerAddress\":" + Str(BaseUrl) + "}";

        Account SessionOf(Request req)
        {
            if (!req.Headers.TryGetValue("Cookie", out var cookie)) return null;
            foreach (var part in cookie.Split(';'))
            {
                var kv = part.Trim();
                if (!kv.StartsWith("JSESSIONID=")) continue;
                lock (m_lock) return m_sessions.TryGetValue(kv.Substring(11), out var a) ? a : null;
            }
            return null;
        }

        Response WithAccount(Request req, Func<Account, Dictionary<string, string>, Response> handler)
        {
            var account = SessionOf(req);
            if (account == null) return Answer(NoLogin, "not logged in");
            lock (m_lock) return handler(account, FormOf(req));
        }

        Response Locked(Request req, Func<Dictionary<string, string>, Response> handler)
        {
            var form = FormOf(req);
            lock (m_lock) return handler(form);
        }

        Role RoleOf(Account a, Dictionary<string, string> f)
        {
            int order = Order(f);
            if (!a.Roles.TryGetValue(order, out var role))
                a.Roles[order] = role = new Role { Id = m_nextRole++, Order = order, CreateTime = Now() };
            return role;
        }

        static Season SeasonOf(Role r, Dictionary<string, string> f)
        {
            int num = int.Parse(Field(f, "seasonNum"));
            if (!r.Seasons.TryGetValue(num, out var s)) r.Seasons[num] = s = new Season();
            return s;
        }

        IEnumerable<Role> AllRoles() => m_accounts.Values.SelectMany(a => a.Roles.Values);
        int BossUploadsToday(int user) => m_bossUploads.TryGetValue(user, out var u) && u.Day == DateTime.Today ? u.Times : 0;

        // The season's hunting ranks by damage: of one hunting ground (bossType), or each role's total over all of them.
        List<(int UserId, string Json)> BossRanks(Dictionary<string, string> f, bool byType) => m_bossRanks
            .Where(x => x.Key.Compet == int.Parse(Field(f, "competId")) && (!byType || x.Key.Type == int.Parse(Field(f, "bossType"))))
            .GroupBy(x => x.Key.UserId).Select(g => (User: g.Key, Damage: g.Sum(x => x.Value.Damage), Last: g.Last().Value)).OrderByDescending(x => x.Damage)
            .Select(x => (x.User, "{\"userId\":" + x.User + ",\"bossId\":" + x.Last.BossId + ",\"serverName\":" + Str(ServerName) + ",\"damage\":" + x.Damage +
                ",\"userName\":" + Str(x.Last.Name) + ",\"createTime\":" + Str(x.Last.Time) + ",\"saveTime\":" + Str(x.Last.Time) + "}")).ToList();

        static string BossRankList(List<(int UserId, string Json)> rows) => "{\"total\":" + rows.Count + ",\"rows\":[" + string.Join(",", rows.Select(x => x.Json)) + "]}";

        Role RoleById(string id) => AllRoles().FirstOrDefault(x => x.Id.ToString(CultureInfo.InvariantCulture) == id);

        static void SetArena(Role role, Dictionary<string, string> f)
        {
            role.ArenaData = Field(f, "data");
            role.ArenaTag = Field(f, "tag");
            role.RoleLv = int.Parse(Field(f, "roleLv"));
            if (f.ContainsKey("eqLv")) role.EqLv = int.Parse(Field(f, "eqLv"));
        }

        // A role's arena entry (with its name: a match or a rank entry); empty before the role sent its arena data.
        static string ArenaJson(Role r, bool named) => r.ArenaData == null ? "" :
            "{\"id\":" + r.Id + ",\"userId\":" + r.Id + ",\"lv\":" + r.ArenaLv + ",\"eqLv\":" + r.EqLv + ",\"score\":" + r.ArenaScore + ",\"tag\":" + Str(r.ArenaTag) +
            ",\"roleLv\":" + r.RoleLv + ",\"data\":" + Str(r.ArenaData) + ",\"ban\":" + (r.ArenaBan ? "true" : "false") + (named ? ",\"userName\":" + Str(r.UserName) : "") + "}";

        List<(Role Role, int Rank)> RookieRanks() =>
            AllRoles().Where(x => x.RookieScore != null).OrderByDescending(x => x.RookieScore).Select((x, i) => (x, i + 1)).ToList();

        string RookieJson(Role r, int rank) => "{\"uid\":" + Str(ServerName + "_" + r.Id) + ",\"score\":" + r.RookieScore + ",\"rank\":" + rank +
                                              ",\"attachment\":" + Str("{\"userName\":" + Str(r.UserName) + "}") + "}";

        // A rank list as the game reads it, in rank order.
        string RankList(IEnumerable<(Role Role, int Score, string Tag)> rows) => "{\"list\":[" + string.Join(",", rows.Select((x, i) =>
            "{\"userId\":" + x.Role.Id + ",\"serverName\":" + Str(ServerName) + ",\"userName\":" + Str(x.Role.UserName) + ",\"createTime\":" + Str(x.Role.CreateTime) +
            ",\"score\":" + x.Score + ",\"rank\":" + (i + 1) + ",\"tag\":" + Str(x.Tag) + "}")) + "]}";

        List<Role> SeasonRanks(Dictionary<string, string> f) =>
            AllRoles().Where(x => x.Seasons.ContainsKey(int.Parse(Field(f, "seasonNum")))).OrderByDescending(x => SeasonOf(x, f).Score).ToList();

        (Club Club, Member Member) ClubOf(string userGId)
        {
            foreach (var c in m_clubs.Values)
                foreach (var m in c.Members)
                    if (m.UserGId == userGId) return (c, m);
            return (null, null);
        }

        Member NewMember(Dictionary<string, string> f) => new Member { Id = m_nextMember++, UserGId = Field(f, "userGId"), UserName = Field(f, "userName"),
            ServerName = Field(f, "serverName"), TotalScore = int.Parse(Field(f, "totalScore")), JoinTime = Now() };

        static string ClubJson(Club c) =>
            "{\"id\":" + c.Id + ",\"version\":" + c.Version + ",\"leaderId\":" + Str(c.Members[0].UserGId) + ",\"leaderServer\":" + Str(c.Members[0].ServerName) +
            ",\"clubName\":" + Str(c.Name) + ",\"info\":" + Str(c.Info) + ",\"hide\":" + (c.Hide ? "true" : "false") + ",\"memberCount\":" + c.Members.Count +
            ",\"createTime\":" + Str(c.CreateTime) + ",\"finishCount\":" + c.FinishCount + ",\"beginMapTime\":\"\"}";

        (Gang Gang, GangMember Member) GangOf(string globalId) => GangOf(m => m.GlobalId == globalId);
        (Gang Gang, GangMember Member) GangOfMember(string memberId) => GangOf(m => m.Id.ToString(CultureInfo.InvariantCulture) == memberId);
        (Gang Gang, GangMember Member) GangOf(Func<GangMember, bool> which)
        {
            foreach (var g in m_gangs.Values)
                foreach (var m in g.Members)
                    if (which(m)) return (g, m);
            return (null, null);
        }

        // The current gang fight activity (the first from m_gangActivityStart, each GangActivityDays by the server's time) and an activity's start.
        int GangActivity() => 1 + (int)((DateTime.Now + Away - m_gangActivityStart).TotalDays / GangActivityDays);
        DateTime ActivityStart(int activity) => m_gangActivityStart.AddDays((activity - 1) * GangActivityDays);

        // Applications and invitations as the game reads them (optType: GangApply or GangInvite).
        static string OptMsgJson(Gang g, GangMember m, int type) =>
            "{\"id\":" + m.Id + ",\"createTime\":" + Str(m.JoinTime) + ",\"gangId\":" + g.Id + ",\"gangName\":" + Str(g.Name) + ",\"globlId\":" + Str(m.GlobalId) +
            ",\"gameUserName\":" + Str(m.UserName) + ",\"playerLv\":" + m.Lv + ",\"invitName\":" + Str(m.Inviter) + ",\"optType\":" + type + "}";

        static string OptMsgList(IEnumerable<string> rows) => "{\"total\":" + rows.Count() + ",\"rows\":[" + string.Join(",", rows) + "]}";

        // The gang fight rank of an activity (see /game/gangfight/getGangFightRank), and a gang's row of it.
        List<(int Id, string Json)> GangFightRank(int activity)
        {
            var battles = m_gangBattles.Where(b => b.Activity == activity).ToList();
            int StarsOf(int gang, GangBattle b) => m_gangRecords.Where(x => x.BattleId == b.Id && x.GangId != gang).Sum(x => x.Star);
            return battles.SelectMany(b => new[] { (Id: b.One, Name: b.OneName), (Id: b.Two, Name: b.TwoName) }).Distinct().Select(x =>
            {
                var its = battles.Where(b => b.One == x.Id || b.Two == x.Id).ToList();
                var ended = its.Where(b => BattleStatus(b) == 2).Select(b => StarsOf(x.Id, b) - StarsOf(b.One == x.Id ? b.Two : b.One, b)).ToList();
                return (x.Id, x.Name, Scoring: its.Sum(b => StarsOf(x.Id, b)), Won: ended.Count(d => d > 0), Lost: ended.Count(d => d < 0), Tied: ended.Count(d => d == 0));
            }).OrderByDescending(x => x.Scoring).Select((x, i) => (x.Id, "{\"rankNum\":" + (i + 1) + ",\"gangId\":" + x.Id + ",\"scoring\":" + x.Scoring +
                ",\"gangName\":" + Str(x.Name) + ",\"victorNum\":" + x.Won + ",\"failNum\":" + x.Lost + ",\"tieNum\":" + x.Tied + "}")).ToList();
        }

        Response GangRank(int gang, int activity) => GangFightRank(activity).FirstOrDefault(x => x.Id == gang).Json is string row ? Answer(Success, row) : Answer(GangNoBattle, "");

        GangMember NewGangMember(Dictionary<string, string> f, string globalId, string lvField) => new GangMember { Id = m_nextGangMember++, GlobalId = globalId,
            UserName = Field(f, "gameUserName"), ServerName = Field(f, "serverName"), Lv = int.Parse(Field(f, lvField)), Head = Field(f, "playerHead"), JoinTime = Now() };

        // A member's gang fight score (less what it spent) and title experience: the stars of its attacks; its role's last sign-in.
        string GangMemberJson(Gang g, GangMember m) =>
            "{\"id\":" + m.Id + ",\"gangId\":" + g.Id + ",\"globlId\":" + Str(m.GlobalId) + ",\"gameUserName\":" + Str(m.UserName) + ",\"playerLv\":" + m.Lv +
            ",\"playerHead\":" + Str(m.Head) + ",\"identity\":" + (m == g.Members[0] ? GangMaster : m.Identity) + ",\"serverName\":" + Str(m.ServerName) + ",\"createTime\":" + Str(m.JoinTime) +
            ",\"gangFightScoring\":" + (StarsOf(m) - m.Spent) + ",\"titleExp\":" + StarsOf(m) + ",\"loginTime\":" + (RoleById(m.GlobalId)?.SignInTime ?? 0) + "}";

        int StarsOf(GangMember m) => m_gangRecords.Where(x => x.GlobalId == m.GlobalId).Sum(x => x.Star);

        // A gang as the game reads it, with whether that role applied to it; the current gang fight activity and its time.
        string GangJson(Gang g, string globalId) =>
            "{\"gangId\":" + g.Id + ",\"curActivityId\":" + GangActivity() + ",\"startTime\":" + Str(Time(ActivityStart(GangActivity()))) + ",\"endMatchTime\":\"\"" +
            ",\"endTime\":" + Str(Time(ActivityStart(GangActivity() + 1))) + ",\"gangName\":" + Str(g.Name) + ",\"masterGloblId\":" + Str(g.Members[0].GlobalId) +
            ",\"masterGUserName\":" + Str(g.Members[0].UserName) + ",\"notice\":" + Str(g.Notice) + ",\"introduce\":" + Str(g.Introduce) + ",\"gangCurNum\":" + g.Members.Count +
            ",\"isApplay\":" + (g.Applies.Any(m => m.GlobalId == globalId) ? 1 : 0) + ",\"gangMembers\":[" + string.Join(",", g.Members.Select(m => GangMemberJson(g, m))) +
            "],\"enterGangCond\":" + g.Cond + ",\"createTime\":" + Str(g.CreateTime) + ",\"maxLimit\":" + GangMaxMembers + ",\"readyTime\":0,\"intervalTime\":" + GangFightSeconds + "}";

        // Two gangs signed up for the gang fight meet: a battle, each gang's strongholds defended by its members' saved BDs in turn.
        void MatchGangs(Gang one, Gang two)
        {
            var b = new GangBattle { Id = m_gangBattles.Count + 1, One = one.Id, OneName = one.Name, Two = two.Id, TwoName = two.Name, Activity = GangActivity(),
                CreateTime = DateTimeOffset.UtcNow.Add(Away).ToUnixTimeMilliseconds() };
            m_gangBattles.Add(b);
            foreach (var g in new[] { one, two })
            {
                g.Match = 2;
                var s = new Stronghold { Id = m_strongholds.Count + 1, BattleId = b.Id, GangId = g.Id };
                var bds = g.Members.Where(m => m_gangBDs.ContainsKey(m.GlobalId)).Select(m => m_gangBDs[m.GlobalId].Id).Take(GangPoints * GangPointSlots).ToList();
                for (var i = 0; i < bds.Count; i++) s.Defense[i / GangPointSlots].Add((bds[i], i % GangPointSlots));
                m_strongholds.Add(s);
            }
        }

        // 1 on its battle day, 2 after it.
        int BattleStatus(GangBattle b) => DateTimeOffset.UtcNow.Add(Away).ToUnixTimeMilliseconds() < b.CreateTime + GangFightSeconds * 1000L ? 1 : 2;

        // A battle as the game reads it; each side's stars are those of its attacks on the other.
        string BattleJson(GangBattle b) =>
            "{\"id\":" + b.Id + ",\"createTime\":" + b.CreateTime + ",\"activityId\":" + b.Activity + ",\"oneGangId\":" + b.One +
            ",\"oneStar\":" + m_gangRecords.Where(x => x.BattleId == b.Id && x.GangId == b.Two).Sum(x => x.Star) + ",\"oneGangName\":" + Str(b.OneName) +
            ",\"twoGangId\":" + b.Two + ",\"twoStar\":" + m_gangRecords.Where(x => x.BattleId == b.Id && x.GangId == b.One).Sum(x => x.Star) +
            ",\"twoGangName\":" + Str(b.TwoName) + ",\"battleStatus\":" + BattleStatus(b) + "}";

        string StrongholdJson(Stronghold s) =>
            "{\"id\":" + s.Id + ",\"gangBattleId\":" + s.BattleId + ",\"gangId\":" + s.GangId + ",\"strongholdNum\":" + GangPoints + ",\"strongholdData\":[" +
            string.Join(",", Enumerable.Range(0, GangPoints).Select(i => "{\"id\":" + (i + 1) + ",\"status\":0,\"globalId\":\"\",\"fightTime\":0,\"limitNum\":" + GangPointSlots +
                ",\"starNum\":" + m_gangRecords.Where(x => x.BattleId == s.BattleId && x.GangId == s.GangId && x.StrongNum == i + 1).Sum(x => x.Star) +
                ",\"otherData\":" + Str(s.Other[i]) + ",\"defenseData\":[" + string.Join(",", s.Defense[i].Select(d => "{\"gangMemberBDId\":" + d.Bd + ",\"position\":" + d.Pos + "}")) + "]}")) + "]}";

        static string BDJson(string globalId, (int Id, int Type, string Data) bd) =>
            "{\"id\":" + bd.Id + ",\"globlId\":" + Str(globalId) + ",\"type\":" + bd.Type + ",\"data\":" + Str(bd.Data) + "}";

        static string FirstKillJson(string tag, string activity, FirstKill k) =>
            "{\"userId\":" + Str(k.UserId) + ",\"tagId\":" + Str(tag) + ",\"serverName\":" + Str(k.ServerName) + ",\"killInfo\":" + Str(k.KillInfo) +
            ",\"createTime\":" + Str(k.CreateTime) + ",\"firstValue\":" + k.FirstValue + ",\"maxValue\":" + k.MaxValue + ",\"isAward\":" + (k.IsAward ? "true" : "false") +
            ",\"activityId\":" + activity + "}";

        static string ClubList(IEnumerable<Club> clubs)
        {
            var list = clubs.ToList();
            return "{\"total\":" + list.Count + ",\"rows\":[" + string.Join(",", list.Select(ClubJson)) + "]}";
        }

        string RoleList(Account a) => "{\"list\":[" + string.Join(",", a.Roles.Values.OrderBy(x => x.Order).Select(RoleJson)) + "]}";

        string RoleJson(Role r) =>
            "{\"id\":" + r.Id + ",\"globalId\":" + Str(r.Id.ToString()) + ",\"userName\":" + Str(r.UserName) + ",\"userOrder\":" + r.Order +
            ",\"info\":" + Str(r.Info) + ",\"deviceId\":" + Str(r.DeviceId) + ",\"createTime\":" + Str(r.CreateTime) + ",\"migrateUserId\":0}";

        Response Login(Request req)
        {
            var f = FormOf(req);
            lock (m_lock)
            {
                var name = Field(f, "account");
                if (string.IsNullOrEmpty(name) || !m_accounts.TryGetValue(name, out var account))
                {
                    if (string.IsNullOrEmpty(name)) name = "acc" + Guid.NewGuid().ToString("N").Substring(0, 16);
                    account = new Account { Name = name, PKey = Guid.NewGuid().ToString("N") };
                    m_accounts[name] = account;
                }
                return SignIn(account, Field(f, "deviceId"));
            }
        }

        Response SignIn(Account account, string deviceId)
        {
            if (account.Ban != null) return Answer(AccountBan, "");
            account.DeviceId = deviceId;
            var session = Guid.NewGuid().ToString("N");
            m_sessions[session] = account;
            var token = Guid.NewGuid().ToString("N");
            string msg = "{\"TK\":" + Str(token) + ",\"AK\":" + Str(account.PKey) + ",\"SK\":" + Str(token.Substring(0, 8)) +
                         ",\"accountPKey\":" + Str(account.PKey) + ",\"accountName\":" + Str(account.Name) + "}";
            return Answer(Success, msg, session);
        }

        // The global account that holds an account of that name (e-mail accounts: any case) and platform (null: e-mail).
        (GlobalAccount Global, Bind Bind) Find(string name, string platform)
        {
            foreach (var g in m_globals.Values)
                foreach (var b in g.Binds)
                    if (b.Platform == platform && string.Equals(b.Name, name, platform == null ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                        return (g, b);
            return (null, null);
        }

        // A new global account holding the account; its id is the answer.
        // An email account in the store, as one the player made on another device.
        public void AddEmailAccount(string name, string password)
        {
            lock (m_lock) CreateGlobal(new Bind { Name = name, Password = password });
        }

        Response CreateGlobal(Bind bind)
        {
            if (Find(bind.Name, bind.Platform).Bind != null) return Answer(bind.Platform == null ? AccountExists : AccountHasBind, "");
            var g = new GlobalAccount { Id = "g" + Guid.NewGuid().ToString("N").Substring(0, 16) };
            g.Binds.Add(bind);
            m_globals[g.Id] = g;
            return Answer(Success, g.Id);
        }

        Response AddBind(string global, Bind bind)
        {
            if (!m_globals.TryGetValue(global, out var g)) return Answer(AccountNotExist, "");
            if (Find(bind.Name, bind.Platform).Bind != null) return Answer(bind.Platform == null ? AccountExists : AccountHasBind, "");
            g.Binds.Add(bind);
            return Answer(Success, "");
        }

        // Signs in to the login server: a token for the game server, which the player last played on (this one).
        Response GlobalLogin(string name, string platform, string password)
        {
            var (g, b) = Find(name, platform);
            if (b == null) return Answer(AccountNotExist, "");
            if (platform == null && b.Password != password) return Answer(PasswordError, "");
            var token = Guid.NewGuid().ToString("N");
            m_tokens[token] = g;
            return Answer(Success, "{\"accountName\":" + Str(g.Id) + ",\"platform\":" + Str(platform) + ",\"lastServer\":" + Str(ServerName) + ",\"token\":" + Str(token) + "}");
        }

        // The game account of the global account that a login-server token names (made at its first use).
        Account TokenAccount(Dictionary<string, string> f)
        {
            if (!m_tokens.Remove(Field(f, "token"), out var g) || g.Id != Field(f, "account") || !m_globals.ContainsKey(g.Id)) return null;
            var account = m_accounts.Values.FirstOrDefault(a => a.Global == g.Id);
            if (account == null)
            {
                account = new Account { Name = "acc" + Guid.NewGuid().ToString("N").Substring(0, 16), PKey = Guid.NewGuid().ToString("N"), Global = g.Id };
                m_accounts[account.Name] = account;
            }
            return account;
        }

        static Dictionary<string, GiftCode> LoadGiftCodes()
        {
            var file = Path.Combine(AppContext.BaseDirectory, "RedemptionCodes.json");
            var codes = File.Exists(file) ? JsonSerializer.Deserialize<List<GiftCode>>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) : null;
            return (codes ?? new List<GiftCode>()).ToDictionary(g => g.Code);
        }

        int Redeem(Role role, string code, bool take)
        {
            if (!m_giftCodes.TryGetValue(code, out var g)) return CodeNotExist;
            if (g.Until < DateTime.Today) return CodeExpired;
            if (g.TakenBy.Contains(role.Id)) return CodeTakenBySelf;
            if (g.OnePlayer && g.TakenBy.Count > 0) return CodeTakenByOther;
            if (take) g.TakenBy.Add(role.Id);
            return Success;
        }

        static string IdLimits(Dictionary<string, string> f)
        {
            int group = 1;
            if (Field(f, "visitor") != "True" && DateTime.TryParseExact(Field(f, "idNum").Length == 18 ? Field(f, "idNum").Substring(6, 8) : "", "yyyyMMdd",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var birth))
            {
                int age = DateTime.Today.Year - birth.Year - (DateTime.Today.DayOfYear < birth.DayOfYear ? 1 : 0);
                group = age < 8 ? 2 : age < 16 ? 3 : age < 18 ? 4 : 5;
            }
            return group == 5 ? "{\"id\":5,\"maxPayOnce\":0,\"maxPayMon\":0,\"totalPlayTime\":0,\"dayPlayTime\":0,\"banTimes\":\"\"}"
                : "{\"id\":" + group + ",\"maxPayOnce\":50,\"maxPayMon\":200,\"totalPlayTime\":1,\"dayPlayTime\":1.5,\"banTimes\":\"22,8\"}";
        }

        Response Logout(Request req)
        {
            if (req.Headers.TryGetValue("Cookie", out var cookie))
                lock (m_lock)
                    foreach (var part in cookie.Split(';'))
                        if (part.Trim().StartsWith("JSESSIONID=")) m_sessions.Remove(part.Trim().Substring(11));
            return Answer(Success, "");
        }
    }
}
