// Stand-in for the SDK's (FENNERA) platform server: sign-in, BI log intake, products, orders that are never paid, sensitive words, time.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandInServers
{
    public sealed class SdkServer : StandInServer
    {
        public sealed class Product
        {
            public string ProductId, PlatformProductId, Name = "", Desc = "", Channel = "";
            public int PriceCents;
        }

        public sealed class WordList
        {
            public string[] Exact = new string[0], Fuzzy = new string[0], Regex = new string[0];
        }

        sealed class Account
        {
            public string Uid, GameClientId;
            public long RoleId, ShortId;
        }

        sealed class Order
        {
            public string Id, Uid, ProductId, Channel, Extra, Additional;
            public int State; // 1 created, 2 pay failed: no order here is ever paid
            public long ExpiredAt;
        }

        readonly object m_lock = new object();
        readonly Dictionary<string, Account> m_accountsByClient = new Dictionary<string, Account>();
        readonly Dictionary<string, Account> m_accountsByToken = new Dictionary<string, Account>();
        readonly Dictionary<string, Order> m_orders = new Dictionary<string, Order>();
        readonly List<List<JsonElement>> m_biBatches = new List<List<JsonElement>>();
        readonly Dictionary<string, (byte[] data, long got)> m_biUploads = new Dictionary<string, (byte[] data, long got)>();
        long m_nextRole = 100000;

        public string AppId { get; }
        public string AppSecret { get; }
        public List<Product> Products { get; } = new List<Product>();
        public WordList CommonWords { get; } = new WordList();
        public WordList CustomWords { get; } = new WordList();
        public string GatewayUrl { get; set; } = "";
        public string ServerId { get; set; } = "1";
        public string ServerStatus { get; set; } = "normal";

        // The BI batches received, each the list of its events.
        public List<List<JsonElement>> BiBatches
        {
            get { lock (m_lock) return m_biBatches.Select(b => b.ToList()).ToList(); }
        }

        public SdkServer(string appId, string appSecret, int port = 0) : base(port)
        {
            AppId = appId;
            AppSecret = appSecret;
            Route("POST", "/auth/user/login", req => App(req) ?? Login(req));
            Route("POST", "/LogServer/log/report", BiReport);
            Route("POST", "/LogServer/log/upload", BiUpload);
            Route("POST", "/aggregate/user/configuration", req => App(req) ?? Configuration());
            Route("POST", "/iap/user/create", req => App(req) ?? User(req, CreateOrder));
            Route("POST", "/iap/user/verify", req => App(req) ?? User(req, VerifyOrder));
            Route("POST", "/iap/user/update_status", req => App(req) ?? User(req, UpdateOrder));
            Route("POST", "/iap/user/get_pending", req => App(req) ?? User(req, PendingOrders));
            Route("POST", "/aggregate/sensitive_words/configuration", req => App(req) ?? Signed(req) ?? WordsConfiguration());
            Route("GET", "/sensitive_words/common", req => Json(Words(CommonWords)));
            Route("GET", "/sensitive_words/custom", req => Json(Words(CustomWords)));
            Route("POST", "/aggregate/user/time", req => App(req) ?? Json(new JsonObject { ["now"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() }));
        }

        static Response Json(JsonNode node) => new Response { Body = Encoding.UTF8.GetBytes(node.ToJsonString()) };

        // A refusal the SDK reads as a server error: the X-Request-Result header and the message as body.
        static Response ServerError(string message)
        {
            var r = new Response { ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(message) };
            r.Headers["X-Request-Result"] = "1";
            return r;
        }

        static JsonElement Body(Request req)
        {
            using var doc = JsonDocument.Parse(req.Body.Length == 0 ? "{}"u8.ToArray() : req.Body);
            return doc.RootElement.Clone();
        }

        static string Str(JsonElement e, string name) =>
            e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v) ? (v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText()) : null;

        Response App(Request req) =>
            req.Headers.TryGetValue("X-App-Id", out var id) && id == AppId ? null : ServerError("unknown app");

        Response User(Request req, Func<Account, JsonElement, Response> handler)
        {
            Account account;
            lock (m_lock) m_accountsByToken.TryGetValue(req.Headers.TryGetValue("X-User-Token", out var t) ? t : "", out account);
            return account == null ? ServerError("user token invalid") : handler(account, Body(req));
        }

        static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

        // Sign-in by game client id: param is {"open_id": id} and must name the open_id sent; the same id is the same account.
        Response Login(Request req)
        {
            var b = Body(req);
            string channel = Str(b, "channel"), openId = Str(b, "open_id");
            if (channel != "gameClient") return ServerError($"channel '{channel}' is not served here");
            JsonElement param;
            try { param = JsonDocument.Parse(Str(b, "param") ?? "").RootElement; }
            catch (JsonException) { return ServerError("param is not JSON"); }
            if (string.IsNullOrEmpty(openId) || Str(param, "open_id") != openId) return ServerError("param does not match open_id");

            Account account;
            bool isNew;
            string token = NewToken();
            lock (m_lock)
            {
                isNew = !m_accountsByClient.TryGetValue(openId, out account);
                if (isNew)
                {
                    long role = ++m_nextRole;
                    account = new Account { Uid = "u" + role, GameClientId = openId, RoleId = role, ShortId = role % 100000 };
                    m_accountsByClient[openId] = account;
                }
                m_accountsByToken[token] = account;
            }
            return Json(new JsonObject
            {
                ["code"] = 0,
                ["token"] = token,
                ["token_expire_at"] = DateTimeOffset.UtcNow.AddDays(7).ToUnixTimeSeconds(),
                ["role_id"] = account.RoleId,
                ["short_id"] = account.ShortId,
                ["is_new"] = isNew,
                ["channel_users"] = new JsonArray(
                    new JsonObject { ["uid"] = account.Uid, ["channel"] = "shimmer" },
                    new JsonObject { ["uid"] = account.GameClientId, ["channel"] = "gameClient" }),
                ["server"] = new JsonObject { ["gateway_url"] = GatewayUrl, ["server_id"] = ServerId, ["status"] = ServerStatus },
            });
        }

        // BI upload: log holds the (gzip'd when compress) bytes of newline-separated JSON events; a bad batch gets 400.
        Response BiReport(Request req)
        {
            var b = Body(req);
            if (Str(b, "app") != AppId || Str(b, "token") != AppSecret) return new Response { Status = 400, Body = Encoding.UTF8.GetBytes("unknown app") };
            if (!b.TryGetProperty("log", out var log)) return new Response { Status = 400 };
            byte[] bytes = Bytes(log);
            if (Str(b, "size") != bytes.Length.ToString()) return new Response { Status = 400, Body = Encoding.UTF8.GetBytes("size mismatch") };
            AddBatch(bytes, Str(b, "compress") == "true");
            return Json(new JsonObject { ["code"] = 0 });
        }

        static byte[] Bytes(JsonElement e) =>
            e.ValueKind == JsonValueKind.String ? Convert.FromBase64String(e.GetString()) : e.EnumerateArray().Select(x => (byte)x.GetInt32()).ToArray();

        // A large body comes in blocks under one file name: each is kept at its offset, and once the whole length is
        // there and its MD5 matches, the events are taken in as one batch.
        Response BiUpload(Request req)
        {
            var b = Body(req);
            if (Str(b, "app") != AppId || Str(b, "token") != AppSecret) return new Response { Status = 400, Body = Encoding.UTF8.GetBytes("unknown app") };
            if (!b.TryGetProperty("content", out var content) || !long.TryParse(Str(b, "start"), out long start) || !long.TryParse(Str(b, "total"), out long total))
                return new Response { Status = 400 };
            byte[] block = Bytes(content), whole = null;
            string name = Str(b, "filename");
            lock (m_lock)
            {
                if (!m_biUploads.TryGetValue(name, out var file)) file = (new byte[total], 0);
                Array.Copy(block, 0, file.data, start, Math.Min(block.Length, total - start));
                m_biUploads[name] = file = (file.data, file.got + block.Length);
                if (file.got >= total) { whole = file.data; m_biUploads.Remove(name); }
            }
            if (whole != null)
            {
                if (Convert.ToHexString(System.Security.Cryptography.MD5.HashData(whole)).ToLowerInvariant() != Str(b, "md5"))
                    return new Response { Status = 400, Body = Encoding.UTF8.GetBytes("md5 mismatch") };
                AddBatch(whole, Str(b, "compress") == "true");
            }
            return Json(new JsonObject { ["code"] = 0 });
        }

        void AddBatch(byte[] bytes, bool compress)
        {
            if (compress)
            {
                using var gz = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress);
                using var ms = new MemoryStream();
                gz.CopyTo(ms);
                bytes = ms.ToArray();
            }
            var events = Encoding.UTF8.GetString(bytes).Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Select(line => { using var d = JsonDocument.Parse(line); return d.RootElement.Clone(); }).ToList();
            lock (m_lock) m_biBatches.Add(events);
        }

        Response Configuration()
        {
            var products = new JsonArray();
            var custom = new JsonArray();
            foreach (var p in Products)
            {
                products.Add(new JsonObject { ["channel"] = p.Channel, ["product_id"] = p.ProductId, ["platform_product_id"] = p.PlatformProductId });
                custom.Add(new JsonObject { ["product_id"] = p.PlatformProductId, ["price"] = p.PriceCents.ToString(), ["default_name"] = p.Name, ["default_desc"] = p.Desc });
            }
            return Json(new JsonObject { ["products"] = products, ["custom_products"] = custom });
        }

        Response CreateOrder(Account account, JsonElement b)
        {
            string productId = Str(b, "product_id");
            if (!Products.Any(p => p.ProductId == productId)) return ServerError($"product '{productId}' is not configured");
            var order = new Order
            {
                Id = "SO" + NewToken().Substring(0, 16), Uid = account.Uid, ProductId = productId, Channel = Str(b, "pay_channel"),
                Extra = Str(b, "extra"), Additional = Str(b, "additional"), State = 1,
                ExpiredAt = DateTimeOffset.UtcNow.AddMinutes(30).ToUnixTimeMilliseconds(),
            };
            lock (m_lock) m_orders[order.Id] = order;
            return Json(new JsonObject { ["order_id"] = order.Id, ["expired_at"] = order.ExpiredAt });
        }

        Order FindOrder(Account account, JsonElement b)
        {
            lock (m_lock) return m_orders.TryGetValue(Str(b, "order_id") ?? "", out var o) && o.Uid == account.Uid ? o : null;
        }

        // Nothing is paid here: an order answers the state it has, created (1) or pay failed (2).
        Response VerifyOrder(Account account, JsonElement b)
        {
            var order = FindOrder(account, b);
            return order == null ? ServerError("order not found") : Json(new JsonObject { ["state"] = order.State });
        }

        // A client may only report a payment as failed (state 2).
        Response UpdateOrder(Account account, JsonElement b)
        {
            var order = FindOrder(account, b);
            if (order == null) return ServerError("order not found");
            if (Str(b, "state") != "2") return ServerError("only state 2 may be set");
            lock (m_lock) order.State = 2;
            return Json(new JsonObject { ["state"] = 2 });
        }

        Response PendingOrders(Account account, JsonElement b)
        {
            var orders = new JsonArray();
            lock (m_lock)
                foreach (var o in m_orders.Values.Where(o => o.Uid == account.Uid && o.State == 1))
                    orders.Add(new JsonObject
                    {
                        ["order_id"] = o.Id, ["channel"] = o.Channel, ["state"] = o.State, ["product_id"] = o.ProductId,
                        ["platform_product"] = Products.FirstOrDefault(p => p.ProductId == o.ProductId)?.PlatformProductId,
                        ["extra"] = o.Extra, ["additional"] = o.Additional, ["expired_at"] = o.ExpiredAt,
                    });
            return Json(new JsonObject { ["orders"] = orders });
        }

        // Signed requests: Authorization carries nonce, timestamp and signature = Base64(HMAC-SHA256(AppSecret, path + timestamp + nonce + body)).
        Response Signed(Request req)
        {
            if (!req.Headers.TryGetValue("Authorization", out var auth)) return new Response { Status = 401 };
            var fields = System.Text.RegularExpressions.Regex.Matches(auth, "(\\w+)=\"([^\"]*)\"").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
            if (!fields.TryGetValue("nonce", out var nonce) || !fields.TryGetValue("timestamp", out var ts) || !fields.TryGetValue("signature", out var sign)) return new Response { Status = 401 };
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(AppSecret ?? ""));
            var expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(req.Path + ts + nonce + Encoding.UTF8.GetString(req.Body))));
            return expected == sign ? null : ServerError("signature mismatch");
        }

        // A list's version follows its words, so a client holding the current version downloads nothing.
        static int Version(WordList w)
        {
            uint h = 2166136261;
            foreach (var c in string.Join("\u0001", w.Exact) + "\u0002" + string.Join("\u0001", w.Fuzzy) + "\u0002" + string.Join("\u0001", w.Regex))
                h = (h ^ c) * 16777619;
            return (int)(h & 0x7fffffff) | 1;
        }

        Response WordsConfiguration() => Json(new JsonObject
        {
            ["common_version"] = new JsonObject { ["version_id"] = Version(CommonWords), ["download_url"] = BaseUrl + "/sensitive_words/common" },
            ["custom_version"] = new JsonObject { ["version_id"] = Version(CustomWords), ["download_url"] = BaseUrl + "/sensitive_words/custom" },
        });

        static JsonObject Words(WordList w) => new JsonObject
        {
            ["exact_match"] = new JsonArray(w.Exact.Select(x => (JsonNode)x).ToArray()),
            ["fuzzy_match"] = new JsonArray(w.Fuzzy.Select(x => (JsonNode)x).ToArray()),
            ["regex_match"] = new JsonArray(w.Regex.Select(x => (JsonNode)x).ToArray()),
        };
    }
}
