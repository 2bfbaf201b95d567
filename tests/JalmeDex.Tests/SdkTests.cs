// Tests of the SDK (004_FENNERA) through its own entry points, as the game calls them, against the SDK server stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FENNERA;
using FENNERA.Ad;
using FENNERA.Executor;
using FENNERA.Kit;
using FENNERA.Kit.Html.Parse;
using FENNERA.Pay;
using FENNERA.Vender;
using StandInServers;
using UnityStandIn;
using Xunit;

public class SdkTests
{
    // A fresh start (its load hooks run on the first frame), the SDK server stand-in on a free port and the
    // loaded settings pointed at it, then the SDK initialised as the game does first.
    static SdkServer Start(string serverAppId = null)
    {
        Frames.Fresh();
        Player.RunFrames(1);
        var settings = FENNERA_Settings.Instance;
        var server = new SdkServer(serverAppId ?? settings.AppId, settings.AppSecret);
        server.Start();
        // This is written on the shared settings instance, so it stays pointed at this server
        // until the next Start overwrites it.
        settings.CustomeServer = server.BaseUrl;
        bool ready = false;
        FENNERA.FENNERA.InitSdk(new Callback { success = () => ready = true });
        // Only success is handled. A failed init leaves ready false, and the assert fails once
        // RunUntil reaches its limit of 3000.
        Assert.True(Player.RunUntil(() => ready, 3000));
        return server;
    }

    // Runs frames until the SDK answers the callback.
    static (T result, SGError error) Answer<T>(Action<Callback<T>> call)
    {
        // If the call fails, result stays at its default, null for the reference types used here.
        // Callers check error to tell which callback fired.
        T result = default;
        SGError error = null;
        bool done = false;
        // Both callbacks set done, so a failure stops the wait as quickly as a success does.
        call(new Callback<T> { success = r => { result = r; done = true; }, fail = e => { error = e; done = true; } });
        Assert.True(Player.RunUntil(() => done, 100000));
        return (result, error);
    }

    [Fact]
    public void TrackedEventsReachTheServerAsABatchAndInvalidOnesAreDropped()
    {
        // A new device's: none of the events that earlier tests cached (with no server to take them) is left to go first.
        var cache = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "fenneraCache", "BILogs");
        // Clearing the cache means the batches the server receives hold only events tracked from
        // here on.
        if (System.IO.Directory.Exists(cache)) System.IO.Directory.Delete(cache, true);
        using var server = Start();
        // The name is unique per run, so the event can be picked out of batches that may also
        // carry other events.
        string name = "sdk_test_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        FENNERA.FENNERA.BI.Track(name, new Dictionary<string, object> { { "level", 3 }, { "mode", "arena" } });
        // This event differs from the first only in a property key that starts with a digit. The
        // last assertion expects it to be absent from every batch the server received.
        FENNERA.FENNERA.BI.Track(name + "_bad", new Dictionary<string, object> { { "9level", 3 } });
        FENNERA.FENNERA.BI.Flush();

        // The consumer reads and packs its cache between frames.
        bool Sent() => server.BiBatches.SelectMany(b => b).Any(e => e.GetProperty("#event_name").GetString() == name);
        // The deadline is measured in wall-clock time rather than frames. The 1 ms sleep gives
        // work done between frames time to happen, for up to three minutes.
        for (var until = DateTime.UtcNow.AddMinutes(3); !Sent() && DateTime.UtcNow < until; System.Threading.Thread.Sleep(1)) Player.RunFrames(1);
        Assert.True(Sent());
        // Single also proves the event arrived exactly once across all batches, not once per
        // flush.
        var ev = server.BiBatches.SelectMany(b => b).Single(e => e.GetProperty("#event_name").GetString() == name);
        Assert.Equal("track", ev.GetProperty("#type").GetString());
        Assert.Equal(3, ev.GetProperty("properties").GetProperty("level").GetInt32());
        Assert.Equal("arena", ev.GetProperty("properties").GetProperty("mode").GetString());
        Assert.DoesNotContain(server.BiBatches.SelectMany(b => b), e => e.GetProperty("#event_name").GetString() == name + "_bad");
    }

    /// <summary>
    /// This wraps LoginWithGameClientId through Answer, so a login reads as a plain call that
    /// returns the result and the error.
    /// </summary>
    static (LoginResult, SGError) Login(string gameClientId) =>
        Answer<LoginResult>(cb => FENNERA.FENNERA.Account.LoginWithGameClientId(gameClientId, cb));

    [Fact]
    public void LoginWithGameClientIdKeepsOneAccountPerId()
    {
        using var server = Start();
        // The gateway address is only compared as text with gateway_url in the login result.
        server.GatewayUrl = "ws://127.0.0.1:9/gate";
        string id = "gc-" + Guid.NewGuid().ToString("N");

        var (first, err) = Login(id);
        Assert.Null(err);
        Assert.True(first.accountInfo.roleInfo.isNew);
        Assert.Equal(id, first.accountInfo.gameClientId);
        Assert.False(string.IsNullOrEmpty(first.accountInfo.token));
        Assert.Equal("ws://127.0.0.1:9/gate", first.gateway_url);
        // A successful login also leaves the account in AccountExecutor.AccountInfo, which the
        // start-login test polls later.
        Assert.Equal(first.accountInfo.accountId, AccountExecutor.AccountInfo.accountId);

        // The same id again returns the same account and role, now no longer marked new.
        var (again, _) = Login(id);
        Assert.False(again.accountInfo.roleInfo.isNew);
        Assert.Equal(first.accountInfo.accountId, again.accountInfo.accountId);
        Assert.Equal(first.accountInfo.roleInfo.roleId, again.accountInfo.roleInfo.roleId);

        // A different id gets its own account.
        var (other, _) = Login(id + "-2");
        Assert.NotEqual(first.accountInfo.accountId, other.accountInfo.accountId);
    }

    [Fact]
    public void LoginRejectsAnEmptyIdBeforeAnyRequestAndReportsTheServersRefusal()
    {
        using var server = Start(serverAppId: "another-app");
        // This server accepts only "another-app", so any request that reached it would be refused
        // with "unknown app". Getting the SDK's own message instead shows that an empty id is
        // turned away before any request is sent.
        var (_, empty) = Login("");
        Assert.Equal("gameClientId is null", empty.errMsg);

        // A real id does reach the server. The app id mismatch then comes back as code "1003" with
        // no result.
        var (result, refused) = Login("gc-" + Guid.NewGuid().ToString("N"));
        Assert.Null(result);
        Assert.Equal("1003", refused.code);
        Assert.Equal("unknown app", refused.errMsg);
    }

    // The start's login gives the SDK its account: a player signed in by e-mail at the start is logged into the SDK
    // under its global account once the role's data is loaded.
    [Fact]
    public void TheStartLogsASignedInPlayerIntoTheSdkUnderItsGlobalAccount()
    {
        // global:: is needed because this class's own static Start method hides the Start class
        // used by the game tests.
        using var servers = global::Start.Game(mustSignIn: true);
        // The server is built by hand rather than through the local Start, which would call
        // Frames.Fresh and InitSdk under the game that is already running.
        using var sdk = new SdkServer(FENNERA_Settings.Instance.AppId, FENNERA_Settings.Instance.AppSecret);
        sdk.Start();
        FENNERA_Settings.Instance.CustomeServer = sdk.BaseUrl;
        servers.Game.AddEmailAccount("player@example.com", "secret1");
        // Tap returns false until the button exists, so it is retried until the account view
        // shows.
        Assert.True(global::Start.Until(() => TouchScreen.Tap("Ui_Account_Change(Clone)/BtnEmail")));
        Assert.True(global::Start.Until(() => TouchScreen.Type("Ui_Settings_Mail_Change(Clone)/InputMail", "player@example.com")));
        Assert.True(TouchScreen.Type("Ui_Settings_Mail_Change(Clone)/InputPsw", "secret1"));
        global::Start.Tap("Ui_Settings_Mail_Change(Clone)/BtnConfirm");
        Assert.True(global::Start.Until(() => TouchScreen.Tap("Ui_Settings_AccountSwitch(Clone)/BtnSwitch")));
        Assert.True(global::Start.Until(global::Start.InBattle));
        Assert.NotNull(DataNet.DataNetManager.globalAccount);
        // The SDK account is set some frames after the battle starts, so it is polled. The
        // optional operator keeps the check false until AccountInfo exists.
        Assert.True(global::Start.Until(() => AccountExecutor.AccountInfo?.gameClientId == DataNet.DataNetManager.globalAccount));
    }

    // The store's side of a purchase, as a store plug-in answers it: the store took the payment and gives its receipt.
    sealed class TestStore : PayExecutor.Handle
    {
        public string ModuleName => "test-store";
        public int Priority => 1;

        public SGPromise<ProductDetail> PreparePay(PayParam param, ConfigItem item, IAPProduct product) =>
            SGPromise.Resolve(new ProductDetail { configItem = item, product = product, additional = "" });

        public SGPromise<Receipt> StartPay(PayParam param, ProductDetail detail, IAPOrderEntity entity) =>
            SGPromise.Resolve(new Receipt { token = "store-receipt-" + entity.orderId, channelOrderId = "GPA." + entity.orderId });

        public SGPromise<Receipt> VerifyPayResult(PayParam param, IAPOrderEntity entity) => StartPay(param, null, entity);
    }

    /// <summary>
    /// This holds whatever each purchase callback delivered. Done becomes true on any of three
    /// endings: the order was not created, validation failed, or validation succeeded.
    /// </summary>
    sealed class Purchase
    {
        public IAPOrderEntity Created;
        public IAPOrderFailEntity CreateFailed;
        /// <summary>
        /// onOrderPayFail also writes ValidateFailed, so a payment failure ends the wait as well.
        /// </summary>
        public IAPOrderValidateEntity Paid, Validated, ValidateFailedEntity;
        public SGError ValidateFailed;
        public bool Done => CreateFailed != null || ValidateFailed != null || Validated != null;
    }

    static Purchase Buy(string productId, string token)
    {
        // Both handles are registered again on each call. The purchase handle's name matches
        // TestStore.ModuleName, "test-store".
        PurchaseExecutor.RegisterHandle(new DefaultPurchaseHandle("test-store"));
        PayExecutor.RegisterHandle(new TestStore());
        var p = new Purchase();
        PayExecutor.BuyProduct(new IAPPayParam
        {
            productId = productId,
            token = token,
            extras = "pack-1",
            onCreateOrderSuccess = e => p.Created = e,
            onCreateOrderFail = e => p.CreateFailed = e,
            onOrderPaySuccess = e => p.Paid = e,
            onOrderPayFail = (e, err) => p.ValidateFailed = err,
            onOrderValidateSuccess = e => p.Validated = e,
            onOrderValidateFail = (e, err) => { p.ValidateFailedEntity = e; p.ValidateFailed = err; },
        });
        // Paid alone does not end the wait, because Done looks only at the three final outcomes.
        Assert.True(Player.RunUntil(() => p.Done, 3000));
        return p;
    }

    static SdkServer StartShop()
    {
        var server = Start();
        // The price is kept in cents. The 99 here comes back on the created order as 0.99.
        server.Products.Add(new SdkServer.Product { ProductId = "gems_100", PlatformProductId = "com.jalmedex.gems100", PriceCents = 99, Name = "100 gems" });
        return server;
    }

    [Fact]
    public void APurchaseIsCreatedButTheServerAnswersUnpaid()
    {
        using var server = StartShop();
        var (login, _) = Login("gc-" + Guid.NewGuid().ToString("N"));

        var p = Buy("gems_100", login.accountInfo.token);
        Assert.NotNull(p.Created);
        Assert.StartsWith("SO", p.Created.orderId);
        Assert.Equal(0.99, p.Created.price, 3);
        // The store resolved its receipt, so the payment step succeeds. The server's validation
        // then answers "10012", and no Validated entity is recorded.
        Assert.NotNull(p.Paid);
        Assert.Null(p.Validated);
        Assert.Equal("10012", p.ValidateFailed.code);
        Assert.Equal(p.Created.orderId, p.ValidateFailedEntity.orderId);
    }

    [Fact]
    public void APurchaseFailsAtCreationForAnUnknownProductOrAnUnknownUser()
    {
        using var server = StartShop();
        var (login, _) = Login("gc-" + Guid.NewGuid().ToString("N"));

        var unknownProduct = Buy("gems_999", login.accountInfo.token);
        // An unknown product id fails at creation with this message, and no order is recorded.
        Assert.Equal("configSetting size == 0", unknownProduct.CreateFailed.errMsg);
        Assert.Null(unknownProduct.Created);

        var unknownUser = Buy("gems_100", "not-a-token");
        // A token the server does not know is refused with "1003", "user token invalid".
        Assert.Equal("1003", unknownUser.CreateFailed.code);
        Assert.Equal("user token invalid", unknownUser.CreateFailed.errMsg);
        Assert.Null(unknownUser.Created);
    }

    [Fact]
    public void SensitiveWordsFromTheServerAreMaskedAndEmptyTextPasses()
    {
        using var server = Start();
        // Each list is served under its own category, and ClearMemoryCache makes the SDK use these
        // lists rather than any it held in memory.
        server.CommonWords.Exact = new[] { "darnit" };
        server.CommonWords.Fuzzy = new[] { "abc" };
        server.CommonWords.Regex = new[] { "f+o+o+" };
        server.CustomWords.Exact = new[] { "gremlin" };
        FENNERA.FENNERA.SensitiveWords.ClearMemoryCache();

        var (res, err) = Answer<SensitiveWordsResult>(cb =>
            FENNERA.FENNERA.SensitiveWords.VerificationWords(Language.English, "darnit, a cab of gremlins says fooo", cb));
        Assert.Null(err);
        Assert.False(res.IsThrough);
        // Worked example: "darnit" matches exactly and becomes six stars. "cab" matches the fuzzy
        // "abc" and becomes three. In "gremlins" only "gremlin" is masked, so the "s" stays.
        // "fooo" matches the regex and becomes four stars.
        Assert.Equal("******, a *** of *******s says ****", res.replacedContent);
        Assert.Contains("darnit", res.sensitiveWords);
        Assert.Contains("cab", res.sensitiveWords);
        Assert.Contains("gremlin", res.sensitiveWords);
        // A regex match is reported as its pattern "f+o+o+", while the fuzzy match is reported as
        // the text it found, "cab".
        Assert.Contains("f+o+o+", res.sensitiveWords);

        var (clean, _) = Answer<SensitiveWordsResult>(cb =>
            FENNERA.FENNERA.SensitiveWords.VerificationWords(Language.English, "a friendly message", cb));
        Assert.True(clean.IsThrough);
        Assert.Equal("a friendly message", clean.replacedContent);

        var (empty, _) = Answer<SensitiveWordsResult>(cb => FENNERA.FENNERA.SensitiveWords.VerificationWords(Language.English, "", cb));
        // Empty text passes, as the test name states.
        Assert.True(empty.IsThrough);
    }

    // An ad network's video unit that loads at once and, shown, plays and is closed at once.
    class InstantAdNetwork : SGAdBase
    {
        /// <summary>
        /// The network defines no ad object types. It exists only to fill the network argument of
        /// the base constructor.
        /// </summary>
        public override Dictionary<string, Type> GetAdObjectTypeConfig() => new Dictionary<string, Type>();
        public override string[] GetAdTypeArgs(Type type) => null;
    }

    class InstantVideoAd : SGAdObjBase
    {
        public InstantVideoAd() : base("instant", "arg", new InstantAdNetwork(), LoadType.ordinary) { }
        public override AdType AdType => AdType.Video;
        public override LoadType SupportLoadType => LoadType.ordinary;
        public override void InitAd(Callback callBack) => callBack.success();
        /// <summary>
        /// Loading succeeds at once, and PlayAd shows and closes in the same call, so one Show
        /// drives all three cycle events.
        /// </summary>
        public override void LoadAd() => Cycle_LoadSuccess();
        public override void PlayAd() { Cycle_ShowSuccess(); Cycle_DidClosed(); }
        public override void CloseAd() { }
    }

    [Fact]
    public void AnAdShownForAPlacementReportsThatPlacementInItsEvents()
    {
        using var server = Start();
        var ad = new InstantVideoAd();
        var locations = new List<string>();
        // RegisterCycle is not public, so it is reached by reflection. Each of the three hooks
        // records the adLocation it is given.
        typeof(SGAdObjBase).GetMethod("RegisterCycle", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(ad,
            new object[] { new AdCycleItem { On_userRequest = v => locations.Add(v.adLocation), On_ShowSuccess = v => locations.Add(v.adLocation),
                On_DidClosed = v => locations.Add(v.adLocation) } });
        Player.RunFrames(2);
        ad.CreateAd().Show(new AdData { adType = AdType.Video, adLocation = "shop_gems" });
        // A count of three means one user request, one show and one close. The next line checks
        // that all three carry the placement passed to Show.
        Assert.True(Player.RunUntil(() => locations.Count == 3, 3000));
        Assert.Equal(new[] { "shop_gems", "shop_gems", "shop_gems" }, locations);
    }

    [Fact]
    public void HtmlParserLaysOutLinesAndAnswersLinkClicks()
    {
        Frames.Fresh();
        var lines = new List<DrwaElement>();
        // DrawHtml adds its elements to the list, and those with zero width are dropped. The
        // heading and the paragraph leave two drawn lines.
        new HtmlElement("<h1>Rules</h1><p>Read the <a href=\"https://example.invalid/terms\">terms</a></p>").DrawHtml(lines, 2000);
        var drawn = lines.Where(l => l.frame.Width > 0).ToList();
        Assert.Equal(2, drawn.Count);

        var p = drawn[1];
        string clicked = null;
        p.listener = new DrwaElement.ListenerItem { clickUrl = url => clicked = url };
        var bounds = new SGRect(0, 0, p.frame.Width, p.frame.Height);
        // A point at x = 1 lies on "Read the", so no link answers. The right edge lies on "terms",
        // whose URL is returned.
        p.OnClick(bounds, new SGPoint(1, 1));
        Assert.Null(clicked);
        p.OnClick(bounds, new SGPoint(p.frame.Width - 1, 1));
        Assert.Equal("https://example.invalid/terms", clicked);

        // A line break is a tag that is never closed; the text and link after it go on a line of
        // their own.
        var broken = new List<DrwaElement>();
        new HtmlElement("<p>Read<br>the <a href=\"https://example.invalid/terms\">terms</a></p>").DrawHtml(broken, 2000);
        // Index 1 is the line after the break, which begins "the" and ends with the link.
        var link = broken.Where(l => l.frame.Width > 0).ToList()[1];
        clicked = null;
        link.listener = new DrwaElement.ListenerItem { clickUrl = url => clicked = url };
        link.OnClick(new SGRect(0, 0, link.frame.Width, link.frame.Height), new SGPoint(link.frame.Width - 1, 1));
        Assert.Equal("https://example.invalid/terms", clicked);

        var narrow = new List<DrwaElement>();
        // At a width of 200 the ten words cannot share one line. Every line they wrap into must
        // stay within that width.
        new HtmlElement("<p>one two three four five six seven eight nine ten</p>").DrawHtml(narrow, 200);
        var wrapped = narrow.Where(l => l.frame.Width > 0).ToList();
        Assert.True(wrapped.Count > 1);
        Assert.All(wrapped, l => Assert.True(l.frame.Width <= 200));
    }

    [Fact]
    public void LayoutSolverPlacesTwoViewsFromTheirConstraints()
    {
        Frames.Fresh();
        var window = new SGWindow(new SGRect(0, 0, 400, 300));
        var a = new SGView();
        var b = new SGView();
        window.AddSubView(a);
        window.AddSubView(b);
        a.MakeConstraints(m =>
        {
            // Frame a works out to x 20, y 10, 100 wide and 50 high.
            m.Left.Eq(window).Offset(20);
            m.Top.Eq(window).Offset(10);
            m.Width.Eq(100);
            m.Height.Eq(50);
        });
        b.MakeConstraints(m =>
        {
            // Frame b works out as follows: its left edge is a's right, 20 + 100 = 120, plus 10,
            // giving 130. Its right edge is 400 - 20 = 380, so its width is 250. Its top and
            // height are taken from a, 10 and 50.
            m.Left.Eq(a.Attributes.Right).Offset(10);
            m.Top.Eq(a);
            m.Right.Eq(window).Offset(-20);
            m.Height.Eq(a);
        });
        window.LayoutIfNeeded();

        Assert.Equal(new SGRect(20, 10, 100, 50), a.Frame);
        Assert.Equal(new SGRect(130, 10, 250, 50), b.Frame);
    }

    [Fact]
    public void ZipCrcAndDosTimesRoundTrip()
    {
        var check = Encoding.ASCII.GetBytes("123456789");
        // 0xCBF43926 is the standard CRC-32 check value for "123456789". UpdateCRC carries the
        // register without the final inversion, so the caller starts at 0xFFFFFFFF and XORs at the
        // end.
        Assert.Equal(0xCBF43926u, ZipCrc32.UpdateCRC(0xFFFFFFFF, check, check.Length) ^ 0xFFFFFFFF);
        uint half = ZipCrc32.UpdateCRC(0xFFFFFFFF, check, 4);
        // Feeding the first 4 bytes and then the other 5 gives the same register as one pass over
        // all 9, so a CRC can be built chunk by chunk.
        Assert.Equal(ZipCrc32.UpdateCRC(0xFFFFFFFF, check, check.Length), ZipCrc32.UpdateCRC(half, check.Skip(4).ToArray(), 5));

        // A leap day and an even second both round-trip exactly.
        var t = new DateTime(2024, 2, 29, 23, 59, 58);
        Assert.Equal(t, ZipDate.DosTimeToDateTime(ZipDate.DateTimeToDosTime(t)));
        // DOS time stores seconds in 2 s steps, so 23:59:57 comes back as 23:59:56.
        Assert.Equal(t.AddSeconds(-2), ZipDate.DosTimeToDateTime(ZipDate.DateTimeToDosTime(t.AddSeconds(-1))));
    }

    [Fact]
    public void ExpressionRulesEvaluateWithPrecedenceVariablesAndLogic()
    {
        var vars = new Dictionary<string, double> { { "a", 3 }, { "b", 2 }, { "c", 0 } };
        EvalExp.EcpCallback lookup = key => vars[key];
        // a + b * 2 = 3 + 4 = 7, so multiplication binds first and the >= holds.
        Assert.True(new EvalExp("a+b*2>=7").CalcExpResults(lookup));
        // 3 - 2 - 1 = 0 only when subtraction groups from the left.
        Assert.True(new EvalExp("a-b-1==0").CalcExpResults(lookup));
        // Both sides hold: 3 > 2 and 2 != 0.
        Assert.True(new EvalExp("a>b&&b!=c").CalcExpResults(lookup));
        // Both sides fail, since c is 0 and a is 3.
        Assert.False(new EvalExp("c>0||a==4").CalcExpResults(lookup));
        Assert.True(new EvalExp("").CalcExpResults(lookup));
        // An empty rule is expected to pass, while an incomplete one like "a+" is expected to give
        // false.
        Assert.False(new EvalExp("a+").CalcExpResults(lookup));
    }
}
