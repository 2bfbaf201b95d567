// Stand-in for the game's own servers (gate, real-name config, game server): gate lists, time, sign-in sessions, role slots and their saves, answered from what they are sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace StandInServers
{
    public sealed class GameServer : StandInServer
    {
        sealed class Role
        {
            public int Id, Order;
            public string UserName = "", Info = "", DeviceId = "", CreateTime, SaveTime = "", Data = "";
        }

        sealed class Account
        {
            public string Name, PKey, DeviceId;
            public readonly Dictionary<int, Role> Roles = new Dictionary<int, Role>();
            public string Info = "";
        }

        const int Success = 0, NoLogin = 3;

        readonly object m_lock = new object();
        readonly Dictionary<string, Account> m_accounts = new Dictionary<string, Account>();
        readonly Dictionary<string, Account> m_sessions = new Dictionary<string, Account>();
        int m_nextRole = 100001;

        // The game's editions (versionType names) and those of them that must sign in: /ip/gameDataStatus lists the
        // others, which the game lets play as guests. By default none must sign in.
        public string[] Editions { get; set; } = Array.Empty<string>();
        public HashSet<string> SignInEditions { get; } = new HashSet<string>();
        public string ServerName { get; set; } = "s1";

        public GameServer(int port = 0) : base(port)
        {
            // Gate: no session needed.
            Route("PUT", "/ip/getMaintainMsgs", _ => Answer(Success, "{\"list\":[],\"nowTime\":\"" + Now() + "\"}"));
            Route("PUT", "/ip/getMaintainMsg", _ => Answer(Success, ""));
            Route("PUT", "/ip/surls", _ => Answer(Success, ServerList()));
            Route("PUT", "/ip/surls2", _ => Answer(Success, ServerList()));
            Route("PUT", "/ip/gameDataStatus", _ => Answer(Success, string.Join(",", Editions.Where(e => !SignInEditions.Contains(e)))));
            Route("PUT", "/idverify/getConfig", _ => Answer(Success, "false"));
            Route("PUT", "/game/login/getTime", _ => Answer(Success, Now()));

            // Sign-in: one account per account name; a new one when the name is empty or unknown.
            Route("PUT", "/game/login/loginN", Login);
            Route("PUT", "/game/gameUser/isLogin", r => Answer(SessionOf(r) == null ? NoLogin : Success, ""));
            Route("PUT", "/game/login/newHeartBeat", r => Answer(SessionOf(r) == null ? NoLogin : Success, ""));
            Route("PUT", "/game/gameUser/logout", Logout);

            // Role slots of the signed-in account.
            Route("PUT", "/game/gameUser/list", r => WithAccount(r, (a, f) => Answer(Success, "{\"list\":[" + string.Join(",", a.Roles.Values.OrderBy(x => x.Order).Select(RoleJson)) + "]}")));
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
                return Answer(Success, "{\"saveTime\":" + Str(role.SaveTime) + ",\"data\":" + Str(role.Data) + "}");
            }));
            foreach (var path in new[] { "/game/gameUser/saveArchive", "/game/gameUser/saveArchiveNew", "/game/gameUser/saveArchiveNewVerify" })
                Route("PUT", path, r => WithAccount(r, (a, f) =>
                {
                    var role = RoleOf(a, f);
                    role.Data = Field(f, "data");
                    role.SaveTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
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

        static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        static string Str(string s) => JsonSerializer.Serialize(s ?? "");
        static string Field(Dictionary<string, string> f, string key) => f.TryGetValue(key, out var v) ? v : "";
        static int Order(Dictionary<string, string> f) => int.TryParse(Field(f, "order"), out var o) ? o : 0;

        string ServerList() =>
            "{\"servers\":[{\"id\":1,\"address\":" + Str(BaseUrl) + ",\"cnAlias\":" + Str(ServerName) + ",\"enAlias\":" + Str(ServerName) +
            ",\"areaNum\":1,\"serverName\":" + Str(ServerName) + ",\"status\":0,\"weight\":1,\"serverNum\":\"1\"}],\"areas\":[]," +
            "\"bestServerName\":" + Str(ServerName) + ",\"nowTime\":\"" + Now() + "\"}";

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

        Role RoleOf(Account a, Dictionary<string, string> f)
        {
            int order = Order(f);
            if (!a.Roles.TryGetValue(order, out var role))
                a.Roles[order] = role = new Role { Id = m_nextRole++, Order = order, CreateTime = Now() };
            return role;
        }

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
                account.DeviceId = Field(f, "deviceId");
                var session = Guid.NewGuid().ToString("N");
                m_sessions[session] = account;
                var token = Guid.NewGuid().ToString("N");
                string msg = "{\"TK\":" + Str(token) + ",\"AK\":" + Str(account.PKey) + ",\"SK\":" + Str(token.Substring(0, 8)) +
                             ",\"accountPKey\":" + Str(account.PKey) + ",\"accountName\":" + Str(account.Name) + "}";
                return Answer(Success, msg, session);
            }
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
