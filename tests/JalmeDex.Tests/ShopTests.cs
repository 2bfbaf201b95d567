// The shop's, tasks', activities' and ads' jobs from the start by taps (the HUD's shop button, the menu's tiles), then
// the rules they rest on.
using System.Linq;
using JalmeDex;
using JalmeDex.Ads;
using StandInServers;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the shop, task, sign-in, activity, ad, review and season-4 shop screens through taps on
/// scene paths of the form "Object(Clone)/Child", then checks the save's gold, gems, items and
/// flags and what the game server received in its logs and feedback. Each test opens the servers
/// with Start.Game() and disposes them at its end; OpenShop, MenuTile and EnterSeasonActivity bring
/// the UI to a screen first. ActivityFiles points the first hot-update URL at a local FileServer
/// and clears the cached activity configs on creation and on disposal, so each activity test reads
/// its configs from the served files. The old season-pass tests build their views by hand with Ui,
/// Part, Made, OldPass and Tier and call the views' handlers directly instead of tapping.
/// </summary>
public class ShopTests
{
    /// <summary>
    /// Root of every shop path below; it ends with a slash so child paths are appended directly.
    /// </summary>
    const string Shop = "Ui_Shop(Clone)/";

    // The HUD's shop button, tapped once the level takes it, by a player past the first level's guide.
    static void OpenShop()
    {
        // Start.Until polls its condition and returns whether it became true, so each wait is
        // asserted rather than silently skipped.
        Assert.True(Start.Until(Start.InBattle));
        // Marked before the first tap, so the HUD is tapped as by a player who has finished the
        // first-play guide.
        Game_SaveLoad.setGuideComplete("_guide_firstPlay");
        // Tap returns whether the tap landed; retrying until the tap succeeds and Ui_Shop is shown
        // covers a HUD that is not yet ready on the first frames.
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnShop") && Start.Shown<Ui_Shop>()));
    }

    // The main menu's tile of a function, from the HUD's menu button.
    static void MenuTile(eMenuFunctionType type)
    {
        // Same guide flag as OpenShop, so the menu button is tapped as by a player past the first
        // level's guide.
        Game_SaveLoad.setGuideComplete("_guide_firstPlay");
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnMenu") && Start.Shown<Ui_Menu>()));
        // First throws if no tile of that function type is in the menu, so a missing function
        // fails the test here rather than at the later tap.
        var tile = Object.FindObjectsOfType<Ui_Menu_FunctionItem>().First(i => i.rFunctionType == type);
        // The tile's own transform gives the tap path, because menu tiles are cloned items with no
        // fixed name.
        Start.Tap(TouchScreen.PathOf(tile.transform));
    }

    [Fact]
    public void ACurrencyPurchaseTakesTheGoldAndAddsTheGoods()
    {
        using var servers = Start.Game();
        OpenShop();
        // Gold is set after the shop opens. The slot's price is then read from the result: 25
        // before and 15 after gives a cost of 10.
        Game_SaveLoad.rwGold = 25;
        Start.Tap(Shop + "ViewShop/Content/SaleSlot");
        Start.Tap(Shop + "BtnPurchase");
        Assert.Equal(15, Game_SaveLoad.rwGold);
        // Two iron, counted in whichever item group holds it.
        Assert.Equal(2, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        // The SoldOut child appears under the slot once it is bought, which marks it as sold.
        Assert.True(TouchScreen.Find(Shop + "ViewShop/Content/SaleSlot/SoldOut") != null);
    }

    [Fact]
    public void TheSeasonCardTabIsHiddenWithoutAnOldSeasonsPass()
    {
        using var servers = Start.Game();
        OpenShop();
        // Find returns null for a path that is absent, so the card tab is absent while the skin
        // tab is present.
        Assert.Null(TouchScreen.Find(Shop + "Tabs/Card"));
        Assert.NotNull(TouchScreen.Find(Shop + "Tabs/Skin"));
    }

    [Fact]
    public void ASkinOnSaleIsRefusedWithoutGoldAndBoughtWithItIntoTheSave()
    {
        using var servers = Start.Game();
        OpenShop();
        const string Slot = Shop + "ViewSkin/Content/SaleSlot";
        Start.Tap(Shop + "Tabs/Skin");
        // Show lists each shown object as its path followed by its quoted text; here the skin's
        // cost text reads 50.
        Assert.Contains(Slot + "/Cost/Text \"50\"", TouchScreen.Show());
        // The slot is selected first, so the purchase button acts on this skin.
        Start.Tap(Slot);
        // Gold is emptied after selecting, so the purchase meets a balance below the cost of 50.
        Game_SaveLoad.rwGold = 0;
        Start.Tap(Shop + "ViewSkin/BtnPurchase");
        // The lack-of-gold message box shows its text key, and no skin pack item is written.
        Assert.Contains("ui_msgBox_msg_lackGold", TouchScreen.Show());
        Assert.Empty(Game_SaveLoad.GetSkinPackItems());
        // Trace with 60 gold: the cost of 50 leaves 10, which the next assertion checks.
        Game_SaveLoad.rwGold = 60;
        Start.Tap(Shop + "ViewSkin/BtnPurchase");
        Assert.Equal(10, Game_SaveLoad.rwGold);
        // The saved skin key starts with the skin's name and a "+" and then a suffix; Single also
        // requires that exactly one skin was saved.
        Assert.StartsWith("skin_robeRed+", Game_SaveLoad.GetSkinPackItems().Keys.Cast<string>().Single());
        Assert.NotNull(TouchScreen.Find(Slot + "/SoldOut"));
    }

    [Fact]
    public void AMoneyPurchaseIsRefusedUnpaidAndGrantsNothing()
    {
        using var servers = Start.Game();
        OpenShop();
        Start.Tap(Shop + "Tabs/Iap");
        var gems = Game_SaveLoad.rwGem;
        Start.Tap(Shop + "ViewIap/Content/Gem/Gem1");
        // With no real payment the order fails, and the game server logs an entry containing this
        // text; the test waits until any log value contains it.
        Assert.True(Start.Until(() => servers.Game.Logs.Any(l => l.Values.Any(v => v.Contains("创建订单失败")))));
        // Gems are read before the tap and compared after it, so a failed order must grant
        // nothing.
        Assert.Equal(gems, Game_SaveLoad.rwGem);
    }

    [Fact]
    public void AnAdOfferIsNotGrantedWhileNoAdIsReady()
    {
        using var servers = Start.Game();
        OpenShop();
        Start.Tap(Shop + "Tabs/Iap");
        var gems = Game_SaveLoad.rwGem;
        // The gem-for-ad offer is tapped while no ad can be shown.
        Start.Tap(Shop + "ViewIap/Content/AdsGem");
        Assert.Equal(gems, Game_SaveLoad.rwGem);
        // The save's watch count for the gem ad is still zero, so no watch was recorded.
        Assert.Equal(0, Game_SaveLoad.GetRewardedAdData(eAdsRewardedIdType.gem)._count);
    }

    [Fact]
    public void ATaskRewardEarnedInPlayIsClaimedOnce()
    {
        using var servers = Start.Game();
        OpenShop(); // entering the random shop is the task's play
        // The shop is closed so the HUD's menu button can be reached.
        Start.Tap(Shop + "BtnClose");
        MenuTile(eMenuFunctionType.task);
        Assert.True(Start.Until(Start.Shown<Ui_Task>));
        // "[0]" picks the first TaskItem clone, which is the task that can be claimed.
        const string Get = "Ui_Task(Clone)/Tasks/TaskItem(Clone)[0]/BtnGet";
        Start.Tap(Get);
        // The claimed task paid one iron.
        Assert.Equal(1, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        Assert.Null(TouchScreen.Find("Ui_Task(Clone)/Tasks/TaskItem(Clone)[1]/BtnGet")); // the claimed task, listed last, takes no claim
        // After a wait, the same path is tapped again; the item now at index 0 is a different,
        // unfinished task.
        TouchScreen.Wait(60);
        Start.Tap(Get);
        // The count stays at one, so the second tap paid nothing.
        Assert.Equal(1, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        // Task 2 is recorded as completed in the save.
        Assert.True(Game_SaveLoad.GetTaskCompleted(2));
    }

    [Fact]
    public void TodaysSignInIsClaimedOnce()
    {
        using var servers = Start.Game();
        // The game must reach the battle before the HUD's menu button can be used.
        Assert.True(Start.Until(Start.InBattle));
        MenuTile(eMenuFunctionType.gameActivity);
        const string SignIn = "Ui_GameActivity(Clone)/Panels/SignIn/Items/Day1/BtnSignIn";
        // Retried until the sign-in tab takes the tap, since the activity screen may still be
        // loading.
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_GameActivity(Clone)/Btns/SignIn")));
        Start.Tap(SignIn);
        // Day 1's sign-in pays three iron.
        Assert.Equal(3, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        // A false result means the day's button no longer takes a tap once it has been claimed.
        Assert.False(TouchScreen.Tap(SignIn));
        // The Received mark replaces the button, and the iron count still reads three after the
        // refused tap.
        Assert.NotNull(TouchScreen.Find("Ui_GameActivity(Clone)/Panels/SignIn/Items/Day1/Received"));
        Assert.Equal(3, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
    }

    [Fact]
    public void TheHudsAdBuffOfferIsNotGrantedWhileNoAdIsReady()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        Game_SaveLoad.setGuideComplete("_guide_firstPlay");
        const string Buff = "Ui_Battle(Clone)/GiftInfo/Rect/View/Hints/AdsRoleBuff";
        // The gift info button is retried until it takes the tap, after the guide flag has been
        // set.
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/MsgRect/BtnGiftInfo")));
        // The ad buff hint can appear a few frames after the panel opens.
        Assert.True(Start.Until(() => TouchScreen.Find(Buff) != null));
        Start.Tap(Buff);
        Start.Tap("Ui_Battle_AdsAddBuff(Clone)/Item1/BtnAds");
        // While no ad is ready, a tip shows its loading key instead of playing an ad.
        Assert.Contains("Ui_Tip(Clone)/Frame/Msg \"hint_adsLoading\"", TouchScreen.Show());
        // The buff's level stays at zero, so nothing was granted.
        Assert.Equal(0, Game_SaveLoad.GetRewardedAdBuffData(eAdsRewardedIdType.addRoleBuff1)._lv);
    }

    // A player past the review's level is asked for a review on the HUD: its dislike view sends the typed feedback to the
    // game server and pays the review's gems, kept in the save with the request done.
    [Fact]
    public void TheReviewRequestSendsTheTypedFeedbackAndPaysItsGems()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        // Both values are read before the change, so the gem payment can be measured and the
        // unlock level restored.
        int gems = Game_SaveLoad.rwGem, unlockOn = Vals.Inst._exVals._reviewGuideUnlockLevel;
        Vals.Inst._exVals._reviewGuideUnlockLevel = 0; // level 24 by default; this build has two main-line levels
        // The finally block puts the unlock level back even if an assertion fails, so later tests
        // see the shipped value.
        try
        {
            const string View = "Ui_ReviewGuide(Clone)/";
            // The initial view's dislike button leads to the feedback form.
            Assert.True(Start.Until(() => TouchScreen.Tap(View + "Init/BtnDiss")));
            // The form's Num text shows the 200 gems that the request pays.
            Assert.True(Start.Until(() => TouchScreen.Find(View + "Diss/Num")?.GetComponent<UnityEngine.UI.Text>().text == "200"));
            // Type returns whether the input field took the text.
            Assert.True(TouchScreen.Type(View + "Diss/Input", "more levels"));
            Start.Tap(View + "Diss/BtnSend");
            // The test waits until the view has closed and the game server holds exactly one
            // feedback entry.
            Assert.True(Start.Until(() => !Start.Shown<Ui_ReviewGuide>() && servers.Game.Feedback.Count == 1));
        }
        finally
        {
            Vals.Inst._exVals._reviewGuideUnlockLevel = unlockOn;
        }
        // The content ends with the typed text; anything before it is not checked.
        Assert.EndsWith("more levels", servers.Game.Feedback[0]["content"]);
        // The save is reloaded from local storage, so the gems and the flag below are the
        // persisted values, not only the ones in memory.
        Game_SaveLoad.loadLocal();
        Assert.Equal(gems + 200, Game_SaveLoad.rwGem);
        // CheckReviewGuide is true once the request has been completed and saved.
        Assert.True(Game_SaveLoad.CheckReviewGuide());
    }

    [Fact]
    public void ADailyPackPickIsShownAndItsPurchaseIsRefusedUnpaid()
    {
        using var servers = Start.Game();
        OpenShop();
        Start.Tap(Shop + "Tabs/Gift");
        Start.Tap(Shop + "ViewGift/Content/DailyPack/Smelt/BtnBuy");
        // "OtionalDesc" is the name of the object in the scene, written as it is.
        const string Panel = Shop + "OtionalDesc/";
        // The first pick of the panel is tapped once the panel has filled.
        Assert.True(Start.Until(() => TouchScreen.Tap(Panel + "Content/Item(Clone)")));
        // The plus button is retried until the counter reads 1/1, which is the single pick this
        // pack allows.
        Assert.True(Start.Until(() => TouchScreen.Tap(Panel + "ItemView/BtnAdd") && TouchScreen.Show().Contains(Panel + "Num \"1/1\"")));
        // The picked item's frame shows a count of x1.
        Assert.Contains(Panel + "Content/Item(Clone)/Frame/Num \"x1\"", TouchScreen.Show());
        // Confirming starts a money purchase, which fails without payment as in the gem test.
        Start.Tap(Panel + "BtnOk");
        Assert.True(Start.Until(() => servers.Game.Logs.Any(l => l.Values.Any(v => v.Contains("创建订单失败")))));
        // Zero iron shows that the pack's picked goods were not granted.
        Assert.Equal(0, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
    }

    [Fact]
    public void TheSeasonCardShowsItsLockedPassAndItsPriceAndStaysLockedUnpaid()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        MenuTile(eMenuFunctionType.seasonCard);
        const string Card = "Ui_SeasonCard(Clone)/";
        // The locked pass's buy button is retried until it takes the tap, then the buy view is
        // awaited.
        Assert.True(Start.Until(() => TouchScreen.Tap(Card + "MainView/Right/Locked/BtnBuy")));
        Assert.True(Start.Until(() => TouchScreen.Find(Card + "BuyView/BtnBuy") != null));
        // The wait gives the price a chance to update before the screen is read; it still shows
        // the placeholder key.
        TouchScreen.Wait(60);
        Assert.Contains(Card + "BuyView/BtnBuy/Price \"ui_btn_iap_getPrice\"", TouchScreen.Show()); // the store lists no products off-device
        Start.Tap(Card + "BuyView/BtnBuy");
        Assert.True(Start.Until(() => servers.Game.Logs.Any(l => l.Values.Any(v => v.Contains("创建订单失败")))));
        // The pass's high track stays locked after the failed order.
        Assert.False(SeasonCardSave.Data._awardData._isUnlockHigh);
    }

    [Fact]
    public void TheGiftTabShowsItsPrivilegeDailyAndLimitedPacksAndAPackBoughtUnpaidGrantsNothing()
    {
        using var servers = Start.Game();
        OpenShop();
        Start.Tap(Shop + "Tabs/Gift");
        const string Gift = Shop + "ViewGift/Content/";
        // One screen listing is used for all three checks, so they describe the same frame.
        var screen = TouchScreen.Show();
        Assert.Contains(Gift + "Privilege/BtnBuy [button]", screen); // the first level, to buy
        Assert.Contains(Gift + "DailyPack/Rune/BtnBuy/Price \"ui_btn_iap_getPrice\"", screen); // the store lists no products off-device
        // No LockBuy cover means the daily rune pack is offered for purchase.
        Assert.DoesNotContain(Gift + "DailyPack/Rune/LockBuy", screen);
        Start.Tap(Gift + "Ui_Shop_NewCommerPack(Clone)"); // the newcomer pack, on sale from the first level
        // The newcomer pack's detail shows a price object before its buy button is tapped.
        Assert.NotNull(TouchScreen.Find(Shop + "NewcommerPackDesc/BtnBuy/Price"));
        Start.Tap(Shop + "NewcommerPackDesc/BtnBuy");
        Assert.True(Start.Until(() => servers.Game.Logs.Any(l => l.Values.Any(v => v.Contains("创建订单失败")))));
        Assert.Equal(0, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        // The newcomer pack is not marked as purchased after the failed order.
        Assert.False(Game_SaveLoad.isPackPurchased("newPack1"));
    }

    [Fact]
    public void ANoviceRewardIsClaimedOnceAndThePaidTrackStaysLockedUnpaid()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        Game_SaveLoad.setGuideComplete("_guide_firstPlay");
        // The novice reward button is retried until it lands and the view is shown.
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnNovicesReward") && Start.Shown<UI_NewNovicesReward>()));
        // Free and paid tracks use the same item path under different parents; the Pay path is
        // tapped later, after the failed purchase.
        const string Free = "Ui_NewNovicesReward(Clone)/Free/Items/Item(Clone)/BtnOk", Pay = "Ui_NewNovicesReward(Clone)/Pay/Items/Item(Clone)/BtnOk";
        Start.Tap(Free);
        // The free tier pays ten iron.
        Assert.Equal(10, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        // The free claim button disappears and a Received mark takes its place.
        Assert.Null(TouchScreen.Find(Free));
        Assert.NotNull(TouchScreen.Find("Ui_NewNovicesReward(Clone)/Free/Items/Item(Clone)/Received"));
        Start.Tap("Ui_NewNovicesReward(Clone)/Pay/BtnBuy");
        Assert.True(Start.Until(() => servers.Game.Logs.Any(l => l.Values.Any(v => v.Contains("创建订单失败")))));
        // The paid tier's claim is tapped after the failed purchase; the pay flag stays false and
        // the iron stays at ten.
        Start.Tap(Pay);
        Assert.False(Game_SaveLoad.rwIsPayNovicesReward);
        Assert.Equal(10, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
    }

    // The activities' configs served by the hot-update file server stand-in, as the host serves them; the game reads
    // them on its first use of the activity settings, as in a new process. Afterwards the files downloaded are gone, and the
    // config assets that they overlaid are read afresh.
    sealed class ActivityFiles : System.IDisposable
    {
        /// <summary>
        /// Local HTTP server that serves the activity files; it is disposed with this object.
        /// </summary>
        readonly FileServer m_server = new FileServer();
        /// <summary>
        /// A reference to the live URL list in the network config, so writing to an entry changes
        /// the URL the game downloads from.
        /// </summary>
        readonly System.Collections.Generic.List<string> m_urls = DataNet.DataNetConfig.Instance.rServerZoneInfo.hotUpdateUrls;
        /// <summary>
        /// The original first URL, kept so Dispose can put it back.
        /// </summary>
        readonly string m_url;

        public ActivityFiles()
        {
            // Started first, because BaseUrl is used on the next lines.
            m_server.Start();
            m_url = m_urls[0];
            // Only the first hot-update URL is replaced; any other entries are left as they are.
            m_urls[0] = m_server.BaseUrl;
            // Clearing the caches makes the next use of the activity settings download from this
            // server.
            Forget();
        }

        static void Forget()
        {
            // Each pair names a type and its private static field that caches a loaded config;
            // nulling them forces a fresh load.
            foreach (var (type, field) in new[] { (typeof(Vals_GameActivity), "_buf"), (typeof(GActivity_CapsuleToysConfig), "_instance"),
                (typeof(GActivity_RechargeDrawConfig), "_instance"), (typeof(GActivity_SeasonActivity), "_instance"),
                (typeof(GActivity_WheelDiscContest), "_instance"), (typeof(GActivity_CookingWorkshop), "_instance") })
            {
                // Private static lookup; the field value is read with a null target because it is
                // static.
                var f = type.GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                if (f.GetValue(null) is ScriptableObject loaded) Object.DestroyImmediate(loaded, true); // the asset overlaid with the files: read afresh
                // Set to null even when it held no ScriptableObject, so every cache starts empty.
                f.SetValue(null, null);
            }
        }

        public void Dispose()
        {
            // The URL is restored before Forget, so any later reload goes to the original host.
            m_urls[0] = m_url;
            m_server.Dispose();
            // Clearing again drops the configs loaded from the served files, so tests that run
            // afterwards load the shipped assets.
            Forget();
            // Downloaded hot-update files are stored under the persistent data path in HUpdate;
            // deleting the folder stops the next test from reusing them.
            var cache = System.IO.Path.Combine(Application.persistentDataPath, "HUpdate");
            if (System.IO.Directory.Exists(cache)) System.IO.Directory.Delete(cache, true);
        }
    }

    /// <summary>
    /// Root of the activity screen's paths.
    /// </summary>
    const string Activity = "Ui_GameActivity(Clone)/";

    [Fact]
    public void AnExchangeTakesItsCostOnceAndGivesItsGoods()
    {
        using var servers = Start.Game();
        using var files = new ActivityFiles();
        Assert.True(Start.Until(Start.InBattle));
        Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.killMon, 0, -1, 6); // six kills: the exchange's task, done twice, gives four tokens
        var exchange = Vals_GameActivity.Inst.rExchangeActivityCfg;
        // Four candy before any exchange, from the task counted twice.
        Assert.Equal(4, exchange.GetExchangeActivityConsumeCount("candy"));
        MenuTile(eMenuFunctionType.gameActivity);
        Assert.True(Start.Until(() => TouchScreen.Find(Activity + "Btns/Exchange") != null));
        Start.Tap(Activity + "Btns/Exchange");
        Start.Tap(Activity + "Panels/ExchangeActivity/Task/BtnExchange");
        const string Buy = Activity + "Panels/ExchangeActivity/Exchange/Items/Item(Clone)/BtnExchange";
        // Iron is read just before the exchange, so only the exchange's goods are counted.
        int iron = Game_SaveLoad.getItemNumInAnyGroup("mat_iron");
        Start.Tap(Buy);
        // Trace: the exchange pays five iron and takes two candy, so 4 becomes 2.
        Assert.Equal(iron + 5, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        Assert.Equal(2, exchange.GetExchangeActivityConsumeCount("candy"));
        // Candy is still at two, enough for the cost, yet the second tap changes nothing; the item
        // itself limits how many times it can be bought.
        Start.Tap(Buy);
        Assert.Equal(iron + 5, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        Assert.Equal(2, exchange.GetExchangeActivityConsumeCount("candy"));
    }

    [Fact]
    public void ACapsuleDrawTakesItsTicket()
    {
        using var servers = Start.Game();
        using var files = new ActivityFiles();
        Assert.True(Start.Until(Start.InBattle));
        MenuTile(eMenuFunctionType.gameActivity);
        Assert.True(Start.Until(() => TouchScreen.Find(Activity + "Btns/CapsuleToys") != null));
        Start.Tap(Activity + "Btns/CapsuleToys");
        // A single ticket is added after the panel is open, so the first draw has exactly one
        // ticket to spend.
        Game_CompositeItem.AddItem(new CompositeItemData { typeStr = "capsuleToysTicket", num = 1 }); // a reward of one ticket
        const string Toys = Activity + "Panels/CapsuleToys/";
        int iron = Game_SaveLoad.getItemNumInAnyGroup("mat_iron");
        Start.Tap(Toys + "BtnOpen");
        // The draw's award view is awaited before its results are checked.
        Assert.True(Start.Until(() => TouchScreen.Find(Toys + "Award/BtnOk") != null));
        // The ticket count drops from one to zero, and the draw paid two iron.
        Assert.Equal(0, GActivity_CapsuleToysConfig.rInfo.rwTicket);
        Assert.Equal(iron + 2, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        Start.Tap(Toys + "Award/BtnOk");
        // With no ticket left, a second open is tried and the iron count is checked again after
        // the wait.
        Start.Tap(Toys + "BtnOpen");
        TouchScreen.Wait(120);
        Assert.Equal(iron + 2, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
    }

    [Fact]
    public void ARechargeDrawIsRefusedWithoutAPaidRecharge()
    {
        using var servers = Start.Game();
        using var files = new ActivityFiles();
        Assert.True(Start.Until(Start.InBattle));
        MenuTile(eMenuFunctionType.gameActivity);
        // Retried until the activity's tab takes the tap.
        Assert.True(Start.Until(() => TouchScreen.Tap(Activity + "Btns/RechargeDraw")));
        int iron = Game_SaveLoad.getItemNumInAnyGroup("mat_iron");
        Start.Tap(Activity + "Panels/RechargeDraw/BtnOpen");
        TouchScreen.Wait(60);
        // Without a paid recharge, opening pays no iron.
        Assert.Equal(iron, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        // The recharge amount the draw counts against is zero.
        Assert.Equal(0f, GActivity_RechargeDrawConfig.rInfo.rwExpendValue);
        // The first prize's stock still reads 3/3, so no draw was taken.
        Assert.Contains(Activity + "Panels/RechargeDraw/Items/Item0/Stock \"3/3\"", TouchScreen.Show());
    }

    [Fact]
    public void TheWheelDiscContestAndTheCookingWorkshopRefuseTheirFirstStepWithoutDiceOrHammers()
    {
        using var servers = Start.Game();
        using var files = new ActivityFiles();
        Assert.True(Start.Until(Start.InBattle));
        MenuTile(eMenuFunctionType.gameActivity);
        // The contest's go button, in the activity's own root view.
        const string Go = Activity + "view/UiRoot/Ui_GActivity_WheelDiscContest(Clone)/Dice/BtnGo";
        // The go button is the first step, tapped while the save holds no dice.
        Assert.True(Start.Until(() => TouchScreen.Tap(Go)));
        TouchScreen.Wait(30);
        // The missing-dice message key is shown.
        Assert.Contains("ui_wheelDiscContest_deficiencyDice", TouchScreen.Show());
        Assert.True(Start.Until(() => TouchScreen.Tap(Activity + "Btns/CookingWorkshop")));
        int iron = Game_SaveLoad.getItemNumInAnyGroup("mat_iron");
        // Retried until the first cooking item takes the tap.
        Assert.True(Start.Until(() => TouchScreen.Tap(Activity + "Panels/CookingWorkshop/Items/Item(Clone)[0]")));
        TouchScreen.Wait(30);
        // The workshop's ticket count is zero and no iron was paid.
        Assert.Equal(0, GActivity_CookingWorkshop.rInfo.rwTicket);
        Assert.Equal(iron, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
    }

    [Fact]
    public void AFirstBossKillIsRecordedOnTheServerAndItsAwardClaimedOnce()
    {
        using var servers = Start.Game();
        using var files = new ActivityFiles();
        Assert.True(Start.Until(Start.InBattle));
        // The racing config is read after the battle starts, so it comes from the served files.
        var racing = Vals_GameActivity.Inst.rAllServerRacing;
        Game_SaveLoad.addEndlessBossCompleteTime(500); // the endless boss 500 cleared: a first kill, sent to the server
        // Progress reaches 1 only after the kill has been recorded, so this waits for that round
        // trip.
        Assert.True(Start.Until(() => racing.GetProgress(Game_ActivityAllServerRacing.eAllServerRacingType.boss500) == 1));
        MenuTile(eMenuFunctionType.gameActivity);
        Assert.True(Start.Until(() => TouchScreen.Tap(Activity + "Btns/AllServerRacing")));
        const string Award = Activity + "Panels/ActivityAllServerRacing/Boss/Item(Clone)/BtnAward";
        // The award button appears once the recorded progress reaches the panel.
        Assert.True(Start.Until(() => TouchScreen.Find(Award) != null));
        int iron = Game_SaveLoad.getItemNumInAnyGroup("mat_iron");
        Start.Tap(Award);
        // Awaited, since the claim pays five iron asynchronously.
        Assert.True(Start.Until(() => Game_SaveLoad.getItemNumInAnyGroup("mat_iron") == iron + 5));
        // The claim is recorded under the boss500 key.
        Assert.True(racing.GetAwardStatus("boss500"));
        TouchScreen.Wait(60);
        // After a wait the award button is gone, and the Kill mark shows the boss as taken.
        Assert.Null(TouchScreen.Find(Award));
        Assert.NotNull(TouchScreen.Find(Activity + "Panels/ActivityAllServerRacing/Boss/Item(Clone)/Tap/Kill"));
    }

    // The welfare activity's HUD gift is taken once a refresh period: taken on the activity's first day, it stays taken
    // when the refresh check (each daily reset's) runs again that day.
    [Fact]
    public void AWelfareGiftTakenOnTheActivitysFirstDayStaysTakenWhenTheRefreshRunsAgainThatDay()
    {
        using var servers = Start.Game();
        // Created here so the welfare settings changed below are discarded from the cache when the
        // test ends.
        using var files = new ActivityFiles(); // the activity settings set here are read afresh afterwards
        Assert.True(Start.Until(Start.InBattle));
        var welfare = Vals_GameActivity.Inst.rWelfareActivityCfg;
        // rTimeOnServer is in ticks; its Date is midnight of the server's day, which becomes the
        // start of a seven-day window.
        var today = new System.DateTime(Game_SaveLoad.rTimeOnServer).Date;
        (welfare._activitySwitch, welfare._startTime, welfare._endTime) = (true, $"{today:yyyy-MM-dd} 00:00:00", $"{today.AddDays(7):yyyy-MM-dd} 00:00:00");
        // A single gift of 100 gold.
        welfare._data = new[] { new WelfareActivity_Data { _welfareID = 1, _type = "gold", _count = 100 } };
        // The handler is called on the HUD directly, without a tap.
        var hud = Object.FindObjectOfType<Ui_Battle>();
        Vals_GameActivity.Inst.CheckRefreshData(); // the run's first check: its gifts cleared
        // Gold is read after the first refresh, so only the gift's 100 is measured.
        int gold = Game_SaveLoad.rwGold;
        // A new GameObject is passed as the sender argument of the button handler.
        hud.ui_btnWelfareGift(new GameObject());
        Assert.Equal(gold + 100, Game_SaveLoad.rwGold);
        // A second refresh on the same day keeps the taken state, so the next call pays nothing
        // more.
        Vals_GameActivity.Inst.CheckRefreshData();
        hud.ui_btnWelfareGift(new GameObject());
        Assert.Equal(gold + 100, Game_SaveLoad.rwGold);
    }

    [Fact]
    public void TheSeasonActivityOpensWithItsAwardsAndItsGoLeadsToTheRolePickOwnRoleFirst()
    {
        using var servers = Start.Game();
        using var files = new ActivityFiles();
        Assert.True(Start.Until(Start.InBattle));
        MenuTile(eMenuFunctionType.gameActivity);
        Assert.True(Start.Until(() => TouchScreen.Tap(Activity + "Btns/SASumo")));
        Assert.Contains(Activity + "Panels/SeasonActivity/Award/Items/Item(Clone)/Msg \"5\"", TouchScreen.Show()); // the fifth wave's award
        // Sumo's award count reads 3 before any round; after one round the Sumo test expects 2.
        Assert.Equal(3, GActivity_SeasonActivity.rInfo.GetAwardNum(SeasonActivity.eSAGameMode.Sumo));
        // Go leads to the role pick, which must show the player's own role first.
        Start.Tap(Activity + "Panels/SeasonActivity/BtnGo");
        const string Pick = "SARolePrefabCanvas(Clone)/";
        // The pick's right button is awaited as the sign that the pick has loaded.
        Assert.True(Start.Until(() => TouchScreen.Find(Pick + "BtnRight") != null));
        Assert.Contains(Pick + "Center/Title \"saRolePrefab_selfName\"", TouchScreen.Show());
        // One step right switches to the mode's own role, the sumo wrestler.
        Start.Tap(Pick + "BtnRight");
        Assert.Contains(Pick + "Center/Title \"saRolePrefab_sumoWrestler\"", TouchScreen.Show());
    }

    // A season activity's mode entered from its button and go with the player's own role (the guide's gear).
    static void EnterSeasonActivity(string mode)
    {
        // Past the guide, so the player has the guide's gear.
        Start.PastGuide();
        MenuTile(eMenuFunctionType.gameActivity);
        // The tab name is "SA" plus the mode, such as SASumo or SAMarksman.
        Assert.True(Start.Until(() => TouchScreen.Tap(Activity + "Btns/SA" + mode)));
        Start.Tap(Activity + "Panels/SeasonActivity/BtnGo");
        // Enter is retried until it lands; the own role is the one selected by default.
        Assert.True(Start.Until(() => TouchScreen.Tap("SARolePrefabCanvas(Clone)/BtnEnter")));
    }

    [Fact]
    public void ASeasonActivitySumoRoundIsFoughtWithTheOwnRoleUntilItsTimeIsUpAndItsBestWaveAndAwardAreSaved()
    {
        using var servers = Start.Game();
        using var files = new ActivityFiles();
        EnterSeasonActivity("Sumo");
        const string Info = "SALvInfoCanvas(Clone)/"; // the bar's rules button, once the wave's monsters are out: they, then the rules
        // The bar's button is retried until it lands and the monster list appears.
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/SASumoBattleUI(Clone)/BtnExInfo") && TouchScreen.Find(Info + "Mon") != null));
        // The open quote only requires a message text to follow; its value is not checked.
        Assert.Contains(Info + "Mon/Content/Item(Clone)/Msg \"", TouchScreen.Show());
        // The game is paused while the info view is open.
        Assert.True(Time.timeScale < 0.001f);
        Start.Tap(Info + "BtnRule");
        Assert.Contains(Info + "Rule/Msg \"saSumo_challengeRuleMsg\"", TouchScreen.Show());
        Start.Tap(Info + "BtnClose");
        // Closing the view restores normal time.
        Assert.Equal(1f, Time.timeScale);
        const string Result = "SAAwardCanvas(Clone)/", Wave = "Ui_Battle(Clone)/SASumoBattleUI(Clone)/Wave";
        Game_SaveLoad.rwGem = 10; // a revive's gems, should a monster fell the player
        // The wave counter must reach 5; on failure the screen listing becomes the assertion's
        // message.
        Assert.True(BattleTests.PlayUntil(() => TouchScreen.Find(Wave)?.GetComponent<UnityEngine.UI.Text>().text == "5"), TouchScreen.Show());
        Assert.True(BattleTests.PlayUntil(() => TouchScreen.Find(Result + "BtnGiveUp") != null),
            TouchScreen.Show()); // the waves fought by the player's own AI until the time is up
        // Iron is read just before giving up, so the result's payment of two is measured.
        int iron = Game_SaveLoad.getItemNumInAnyGroup("mat_iron");
        Start.Tap(Result + "BtnGiveUp");
        Assert.Equal(iron + 2, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        Assert.True(Start.Until(() => TouchScreen.Find(Activity + "Panels/SeasonActivity/BtnGo") != null)); // back in the main line, the activity open again
        // The level instance is no longer the Sumo level after returning.
        Assert.IsNotType<SeasonActivity.Game_Level_SASumo>(Game_Level.rwInst);
        // A round trip through the local save string, so the score and award checks read persisted
        // values.
        Assert.True(Game_SaveLoad.loadFromStr(Game_SaveLoad.getLocalSaveStr()));
        // The best score is stored as text; parsing it requires at least five waves.
        Assert.True(int.Parse(GActivity_SeasonActivity.rInfo.GetHistoryScore(SeasonActivity.eSAGameMode.Sumo, SeasonActivity.eSADifficultyMode.Common)) >= 5);
        Assert.Equal(2, GActivity_SeasonActivity.rInfo.GetAwardNum(SeasonActivity.eSAGameMode.Sumo));
    }

    // A mode's round fought to its last wave by the player's own AI (revived with its gems, should the monster fell it):
    // its bar's wave, two iron taken at the result, the activity open again, the mode's best and award in the save.
    static void ARoundIsFoughtToItsLastWaveAndItsBestAndAwardAreSaved(SeasonActivity.eSAGameMode mode, string best)
    {
        using var servers = Start.Game();
        using var files = new ActivityFiles();
        // The mode's enum name builds the button and bar paths.
        EnterSeasonActivity(mode.ToString());
        const string Result = "SAAwardCanvas(Clone)/";
        Game_SaveLoad.rwGem = 10; // a revive's gems, should a monster fell the player
        Assert.True(BattleTests.PlayUntil(() => TouchScreen.Find(Result + "BtnGiveUp") != null),
            TouchScreen.Show());
        // A single wave, shown as "1/1", means the round reached its last wave.
        Assert.Contains($"Ui_Battle(Clone)/SA{mode}BattleUI(Clone)/Wave \"1/1\"", TouchScreen.Show());
        int iron = Game_SaveLoad.getItemNumInAnyGroup("mat_iron");
        Start.Tap(Result + "BtnGiveUp");
        Assert.Equal(iron + 2, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        Assert.True(Start.Until(() => TouchScreen.Find(Activity + "Panels/SeasonActivity/BtnGo") != null));
        Assert.True(Game_SaveLoad.loadFromStr(Game_SaveLoad.getLocalSaveStr()));
        // The saved best is compared as text: a rating key for one mode, a wave number for the
        // other.
        Assert.Equal(best, GActivity_SeasonActivity.rInfo.GetHistoryScore(mode, SeasonActivity.eSADifficultyMode.Common));
        // Two award claims remain after one round.
        Assert.Equal(2, GActivity_SeasonActivity.rInfo.GetAwardNum(mode));
    }

    [Fact]
    public void ASeasonActivityMarksmanRoundIsShotToItsLastWaveAndItsRatingAndAwardAreSaved()
        => ARoundIsFoughtToItsLastWaveAndItsBestAndAwardAreSaved(SeasonActivity.eSAGameMode.Marksman, "saMarksman_rating_c");

    [Fact]
    public void ASeasonActivityElemChargesRoundIsFoughtToItsLastWaveAndItsBestWaveAndAwardAreSaved()
        => ARoundIsFoughtToItsLastWaveAndItsBestAndAwardAreSaved(SeasonActivity.eSAGameMode.ElemCharges, "1");

    [Fact]
    public void TheNewYearBossIsFoughtForItsTimeAndItsBestScoreAndRewardAreSaved()
    {
        using var servers = Start.Game();
        using var files = new ActivityFiles();
        // Past the guide, so the guide's gear is equipped before the boss.
        Start.PastGuide(); // with the guide's gear
        MenuTile(eMenuFunctionType.gameActivity);
        Assert.True(Start.Until(() => TouchScreen.Tap(Activity + "Btns/NewYear")));
        // The first boss is chosen, then its battle is started.
        Start.Tap(Activity + "Panels/NewYear/Bosses/Boss0");
        Start.Tap(Activity + "Panels/NewYear/BossPanel/BtnBattle");
        const string Result = "UI_NewYearBResultCanvas(Clone)/";
        Game_SaveLoad.rwGem = 10; // a revive's gems, should the boss fell the player
        Assert.True(BattleTests.PlayUntil(() => TouchScreen.Find(Result + "BtnOk") != null),
            TouchScreen.Show()); // the boss hit by the player's own AI until its time is up
        var newYear = Vals_GameActivity.Inst.newYearCfg;
        // The best score for boss 0 is recorded during the fight.
        Assert.True(newYear.GetData().GetBossBestScore(0) > 0);
        int iron = Game_SaveLoad.getItemNumInAnyGroup("mat_iron");
        Start.Tap(Result + "BtnOk");
        Assert.Equal(iron + 2, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        // The OK tap pays two iron and counts one reward for boss 0.
        Assert.Equal(1, newYear.GetData().GetBossRewardCount(0));
        Assert.True(Start.Until(() => TouchScreen.Find(Activity + "Panels/NewYear/Bosses/Boss0") != null)); // back in the main line, the activity open again
        // The level instance is no longer the New Year level.
        Assert.IsNotType<Game_Level_ActivityNewYear>(Game_Level.rwInst);
    }

    // An iOS build's store tells a product's price in dollars from the dollar table, as the other stores do, not the
    // App Store's local price (what the VIP level and the accumulated-pay activity count).
    [Fact]
    public void AnIosBuildTellsAProductsDollarPriceFromTheDollarTable()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        var cfg = Vals_IAPCfg.Inst;
        // Reflection reaches the private purchaser list on the config instance and the store
        // cached inside Purchaser.
        var types = typeof(Vals_IAPCfg).GetField("allPurchaserType", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var store = typeof(Purchaser).GetField("_IAPInst", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // Version, purchaser list and id table are all saved for the finally block.
        var (edition, purchasers, dictionary) = (VersionConfigs.Instance.curVersion, types.GetValue(cfg), cfg._purchaserIdDic);
        // The App Store's prices in yuan beside the shipped dollar table, as a purchaser patch lists them.
        types.SetValue(cfg, new[] { new Vals_IAPCfg.PurchaserData(new Vals_IAPCfg.Json_PurchaserData { version = "IOS", iapType = "IAP_IOS", purchaserId = "AppStore" }),
            ((Vals_IAPCfg.PurchaserData[])purchasers)[0] });
        // The App Store entry lists the product with a local price of 6.
        cfg._purchaserIdDic = dictionary.Append(new Vals_IAPCfg.PurchaserIdDic { key = "AppStore", val = new[] { new Json_PurchaserData.PurchaserIdData { id = "com.shimmer.gems1", money = 6 } } }).ToArray();
        // The build is marked as iOS, so the next store creation picks the App Store purchaser.
        VersionConfigs.Instance.curVersion = versionType.IOS;
        store.SetValue(Purchaser.Instance, null); // the store of the build, picked on first use
        try
        {
            // The local price comes from the App Store entry added above.
            Assert.Equal(6f, Purchaser.Instance.getPriceOfLocallied("com.shimmer.gems1"));
            // The dollar price of 0.99 comes from the shipped table, which was kept as the second
            // purchaser entry.
            Assert.Equal(0.99f, Purchaser.Instance.getPriceOfUSD("com.shimmer.gems1"));
        }
        finally
        {
            (VersionConfigs.Instance.curVersion, cfg._purchaserIdDic) = (edition, dictionary);
            // The purchaser list is restored, and the cached store is dropped so it is rebuilt for
            // the restored build.
            types.SetValue(cfg, purchasers);
            store.SetValue(Purchaser.Instance, null);
        }
    }

    // The rules under them.

    [Fact]
    public void KillsCountTowardsATaskUntilItsAmount()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        // First kill-monster task of the first area in the task config.
        var task = Vals_Task.cfg.rAreaTask._areaTask[0]._taskList.First(t => t._taskType == Vals_Task.eTaskType.killMon);
        // Two kills leave the task unfinished.
        Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.killMon, count: 2);
        Assert.False(Vals_Task.cfg.IsTaskFinished(task));
        // One more kill event finishes it.
        Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.killMon);
        Assert.True(Vals_Task.cfg.IsTaskFinished(task));
    }

    [Fact]
    public void AnAdOfferCoolsDownForItsSecondsFromTheLastShow()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        long now = Game_SaveLoad.rTimeOnServer;
        // 50 seconds since the last show, against a 60-second cooldown, is not yet cooled down.
        Assert.False(new RewardedAdSaveData { _lastTime = now - System.TimeSpan.TicksPerSecond * 50 }.isCooledDown(60));
        // Exactly 60 seconds counts as cooled down, so the boundary is included.
        Assert.True(new RewardedAdSaveData { _lastTime = now - System.TimeSpan.TicksPerSecond * 60 }.isCooledDown(60));
        // A cooldown of zero is over at once.
        Assert.True(new RewardedAdSaveData { _lastTime = now }.isCooledDown(0));
    }

    // The shop's old season pass (its view is not shipped): a popup as the pass's view holds it, its fields named set.
    static T Made<T>(GameObject go, params (string field, object value)[] fields) where T : Component => BattleTests.Filled(go.AddComponent<T>(), fields);

    // A view's object, under its parent, with a text child of each name given.
    static GameObject Ui(string name, GameObject parent = null, params string[] children)
    {
        // A RectTransform is added, as UI components expect.
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        // Parented with worldPositionStays false, so local values are kept.
        if (parent) go.transform.SetParent(parent.transform, false);
        // Each child name gets a GameObject with a Text component.
        foreach (var child in children) Ui(child, go).AddComponent<UnityEngine.UI.Text>();
        return go;
    }

    /// <summary>
    /// A fresh parentless UI object that carries a component of type T.
    /// </summary>
    static T Part<T>(string name) where T : Component => Ui(name).AddComponent<T>();

    // The pass itself, with what its refresh after a claim reaches (season 13, no tiers), left asleep as a closed tab is.
    static Ui_ShopSeasonCard OldPass()
    {
        // Deactivated before its components are added, so Unity defers their Awake until
        // activation, as on a closed tab.
        var go = Ui("Pass");
        go.SetActive(false);
        var row = Ui("Row", go);
        // The row carries the card item component that the pass's refresh clones.
        row.AddComponent<Ui_Shop_CardItem>();
        // Season 13 with empty tier arrays gives the refresh nothing to list.
        var pass = Made<Ui_ShopSeasonCard>(go, ("_seasonCard", new Data_SeasonCard(new SeasonCardCfg[0], new SeasonCardCfg[0], 13)),
            ("_textTitle", Part<UnityEngine.UI.Text>("Title")), ("_textMoney", Part<UnityEngine.UI.Text>("Money")), ("_item", row),
            ("_highBtn", Ui("High")), ("_form", go.GetComponent<RectTransform>()), ("_cardGroupRoot", Ui("Group")));
        // Nine empty sprite slots, read by the view by index.
        pass.shopCardSpType = new Sprite[9];
        return pass;
    }

    /// <summary>
    /// Every tier made here is level 5, with one data level of zero for each reward.
    /// </summary>
    static SeasonCardCfg Tier(string[] rewards, int[] nums) => new SeasonCardCfg(new Json_SeasonCard { _level = 5, _awradData = rewards, _num = nums,
        _datalevel = new int[rewards.Length], _quality = "normal" });

    // A currency tier of the paid pass that also holds a voucher, claimed: the gold and the voucher that its popup shows.
    [Fact]
    public void AnOldPassCurrencyTiersVoucherIsGrantedWithItsGold()
    {
        using var servers = Start.Game();
        OpenShop(); // the pass's claim refreshes the shop
        // The reward template has a "num" text child and sits under a Rewards parent.
        var template = Ui("Reward", Ui("Rewards"), "num");
        template.AddComponent<UnityEngine.UI.Image>();
        // The same template is used for both reward slots.
        var award = Made<Ui_Shop_CardAward>(Ui("Award"), ("_item", new[] { template, template }), ("_title", Part<UnityEngine.UI.Text>("Title")),
            ("_ui_card", OldPass()), ("_color", new Color[3]), ("_btn_get", new[] { Part<UnityEngine.UI.Button>("BtnGet") }));
        int gold = Game_SaveLoad.rwGold;
        // Show with a gold and a voucher reward of 100 and 2.
        award.Show(Tier(new[] { "gold", "voucher_equipPack" }, new[] { 100, 2 }), true, true);
        // The claim handler is called directly.
        award.ui_btn_get();
        Assert.Equal(gold + 100, Game_SaveLoad.rwGold);
        Assert.Equal(2, Game_SaveLoad.getItemNumInAnyGroup("voucher_equipPack"));
        // The save records the claimed high tier's level, 5, for season 13.
        Assert.Equal("5", Game_SaveLoad.getSeasonCardVal("high", 13, string.Empty));
    }

    // A rune tier of the pass's pick-your-rewards popup with the rune picked twice: two runes, each added once, and no
    // wrong count reported to the game's log.
    [Fact]
    public void AnOldPassRunePickedTwiceIsClaimedAsTwoRunesWithoutAWrongCount()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        var row = Ui("Row");
        var icon = Ui("Icon", row);
        // The icon's three image children, named as the award item expects them.
        foreach (var name in new[] { "icon", "shadow", "Image" }) Ui(name, icon).AddComponent<UnityEngine.UI.Image>();
        var item = Ui("Item", Ui("Items", row));
        var popup = Made<Ui_Shop_CardOtional>(Ui("Optional"), ("_ui_card", OldPass()), ("item", item.GetComponent<RectTransform>()),
            ("_title", Part<UnityEngine.UI.Text>("Title")), ("_numText", Part<UnityEngine.UI.Text>("Num")), ("_desc", Part<UnityEngine.UI.Text>("Desc")),
            ("_descNum", Part<UnityEngine.UI.Text>("DescNum")), ("iconsBg", Ui("IconsBg")), ("iconPos", new Vector3[2]),
            ("_btn_get", new[] { Part<UnityEngine.UI.Button>("BtnGet") }));
        item.AddComponent<UnityEngine.UI.Image>();
        // The award item component on the item, wired to the popup and its parts.
        Made<Ui_ShopCardAwardItem>(item, ("otional", popup), ("icon", icon.GetComponent<RectTransform>()), ("gou", Part<UnityEngine.UI.Image>("Gou")),
            ("quality", Part<UnityEngine.UI.Image>("Quality")), ("bookItem", Part<UnityEngine.UI.Image>("Book")), ("num", Part<UnityEngine.UI.Text>("Count")),
            ("_bdRecommend", Ui("Recommend")));
        // The save's group key for runes, used to count every rune.
        string runes = Bp_dataHelper.getGroupKey(ItemGroup.Rune);
        int had = Game_SaveLoad.GetGroupItemCount(runes);
        popup.Show(Tier(new[] { "rune_power" }, new[] { 2 }), true, true);
        // The shown item whose nameId starts with the rune's name and a "+".
        var pick = Object.FindObjectsOfType<Ui_ShopCardAwardItem>().Single(i => i.nameId != null && i.nameId.StartsWith("rune_power+"));
        pick.ui_btn_Add(null, null);
        // The second plus makes two picks of the same rune.
        pick.ui_btn_Add(null, null); // the item panel's plus, twice
        popup.ui_btn_get();
        // Claiming adds exactly two runes.
        Assert.Equal(had + 2, Game_SaveLoad.GetGroupItemCount(runes));
        // Queued logs are sent, so a wrong-count entry would reach the game server.
        SG_LogManager.Instance.SendAllLogs();
        var waited = System.Diagnostics.Stopwatch.StartNew();
        // A wall-clock wait of about two seconds for the logs; the result of Until is ignored here
        // on purpose.
        Start.Until(() => waited.ElapsedMilliseconds > 2000);
        // No log value holds the wrong-count text.
        Assert.DoesNotContain(servers.Game.Logs, l => l.Values.Any(v => v.Contains("符文数量异常")));
    }

    // Season 4's shop, from its button on a club leader's territory map (season 4 open from the first level here): the
    // common item bought for the season's money, the random item refused while the money falls short.
    [Fact]
    public void TheTerritoryMapsShopSellsItsGoodsForSeason4MoneyAndRefusesWhatItCannotPay()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        // The season-4 unlock setting is saved and set to 0, and the finally block restores it.
        int unlockOn = Vals.Inst._exVals._unlockS4OnClear;
        Vals.Inst._exVals._unlockS4OnClear = 0;
        try
        {
            const string S4Shop = "Season4Canvas(Clone)/S4ShopCanvas(Clone)/";
            // The helper puts the player on the territory map as club leader and returns the
            // season's data.
            var data = SeasonPlayTests.OntoTheTerritoryMapAsLeader();

            // Season money is set to 15 before the shop opens.
            data.self.money = 15;
            int gold = Game_SaveLoad.rwGold, gem = Game_SaveLoad.rwGem;
            Start.Tap("Season4Canvas(Clone)/MapCanvas(Clone)/UI/BtnShop");
            UnityStandIn.Player.RunFrames(2); // the player's taps are frames apart: the listed items wake
            // The common item costs 10.
            Assert.Contains(S4Shop + "ComPanel/Content/Item(Clone)/CanBuy/Cost \"10\"", TouchScreen.Show());
            Start.Tap(S4Shop + "ComPanel/Content/Item(Clone)");
            // Enough is the confirm button shown when the money covers the cost.
            Start.Tap(S4Shop + "Buy/Enough");
            // Trace: 15 - 10 leaves 5 season money, and the item paid 100 gold.
            Assert.Equal(5, (int)data.self.money);
            Assert.Equal(gold + 100, Game_SaveLoad.rwGold);
            // NoBuy marks the common item as bought.
            Assert.NotNull(TouchScreen.Find(S4Shop + "ComPanel/Content/Item(Clone)/NoBuy"));

            Start.Tap(S4Shop + "Tabs/Rand");
            UnityStandIn.Player.RunFrames(2);
            // The random item costs 20, more than the 5 left.
            Assert.Contains(S4Shop + "RandPanel/Content/Item(Clone)/CanBuy/Cost \"20\"", TouchScreen.Show());
            Start.Tap(S4Shop + "RandPanel/Content/Item(Clone)");
            // No Enough button appears when the money falls short.
            Assert.Null(TouchScreen.Find(S4Shop + "Buy/Enough"));
            Start.Tap(S4Shop + "Buy/NotEnough");
            // After tapping NotEnough, season money and gems are unchanged.
            Assert.Equal(5, (int)data.self.money);
            Assert.Equal(gem, Game_SaveLoad.rwGem);
        }
        finally
        {
            Vals.Inst._exVals._unlockS4OnClear = unlockOn;
        }
    }

    // Season 4's shop with a gold card in its last tier, still locked: the card tapped glows in its quality's colour.
    [Fact]
    public void ALockedSeason4ShopCardGlowsInItsQualitysColourWhenSelected()
    {
        using var servers = Start.Game();
        Start.PastGuide();
        // The season-4 shop config singleton; its last random tier is replaced below.
        var shop = SingletonConfig<Season4.S4ShopConfig>.instance;
        // The original values are saved for the finally block.
        var (unlockOn, lockedCount, locked) = (Vals.Inst._exVals._unlockS4OnClear, shop.rand3Count, shop.rand3);
        Vals.Inst._exVals._unlockS4OnClear = 0;
        (shop.rand3Count, shop.rand3) = (1, new System.Collections.Generic.List<Season4.S4ShopItemSetting> { new() { itemName = "gold", type = Season4.S4ShopItemType.Gold } });
        try
        {
            // The locked card's cloned object in the random panel.
            const string Locked = "Season4Canvas(Clone)/S4ShopCanvas(Clone)/RandPanel/Content/Locked(Clone)";
            SeasonPlayTests.OntoTheTerritoryMapAsLeader();
            Start.Tap("Season4Canvas(Clone)/MapCanvas(Clone)/UI/BtnShop");
            Start.Tap("Season4Canvas(Clone)/S4ShopCanvas(Clone)/Tabs/Rand");
            UnityStandIn.Player.RunFrames(2);
            Start.Tap(Locked);
            // The card's icon image, whose material tint is checked.
            var icon = TouchScreen.Find(Locked + "/Icon").GetComponent<UnityEngine.UI.Image>();
            // The tint is the dark colour for the normal quality, indexed by the enum value.
            Assert.Equal(Vals.Inst._itemQuaColorDark[(int)eItemQuality.normal], icon.material.GetColor("_TintColor"));
        }
        finally
        {
            Vals.Inst._exVals._unlockS4OnClear = unlockOn;
            (shop.rand3Count, shop.rand3) = (lockedCount, locked);
        }
    }
}
