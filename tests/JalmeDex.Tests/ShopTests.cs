// The shop's, tasks', activities' and ads' jobs from the start by taps (the HUD's shop button, the menu's tiles), then
// the rules they rest on.
using System.Linq;
using JalmeDex;
using JalmeDex.Ads;
using UnityEngine;
using Xunit;

public class ShopTests
{
    const string Shop = "Ui_Shop(Clone)/";

    // The HUD's shop button, tapped once the level takes it, by a player past the first level's guide.
    static void OpenShop()
    {
        Assert.True(Start.Until(Start.InBattle));
        Game_SaveLoad.setGuideComplete("_guide_firstPlay");
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnShop") && Start.Shown<Ui_Shop>()));
    }

    // The main menu's tile of a function, from the HUD's menu button.
    static void MenuTile(eMenuFunctionType type)
    {
        Game_SaveLoad.setGuideComplete("_guide_firstPlay");
        Assert.True(Start.Until(() => TouchScreen.Tap("Ui_Battle(Clone)/BtnMenu") && Start.Shown<Ui_Menu>()));
        var tile = Object.FindObjectsOfType<Ui_Menu_FunctionItem>().First(i => i.rFunctionType == type);
        Start.Tap(TouchScreen.PathOf(tile.transform));
    }

    [Fact]
    public void ACurrencyPurchaseTakesTheGoldAndAddsTheGoods()
    {
        using var servers = Start.Game();
        OpenShop();
        Game_SaveLoad.rwGold = 25;
        Start.Tap(Shop + "ViewShop/Content/SaleSlot");
        Start.Tap(Shop + "BtnPurchase");
        Assert.Equal(15, Game_SaveLoad.rwGold);
        Assert.Equal(2, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        Assert.True(TouchScreen.Find(Shop + "ViewShop/Content/SaleSlot/SoldOut") != null);
    }

    [Fact]
    public void AMoneyPurchaseIsRefusedUnpaidAndGrantsNothing()
    {
        using var servers = Start.Game();
        OpenShop();
        Start.Tap(Shop + "Tabs/Iap");
        var gems = Game_SaveLoad.rwGem;
        Start.Tap(Shop + "ViewIap/Content/Gem/Gem1");
        Assert.True(Start.Until(() => servers.Game.Logs.Any(l => l.Values.Any(v => v.Contains("创建订单失败")))));
        Assert.Equal(gems, Game_SaveLoad.rwGem);
    }

    [Fact]
    public void AnAdOfferIsNotGrantedWhileNoAdIsReady()
    {
        using var servers = Start.Game();
        OpenShop();
        Start.Tap(Shop + "Tabs/Iap");
        var gems = Game_SaveLoad.rwGem;
        Start.Tap(Shop + "ViewIap/Content/AdsGem");
        Assert.Equal(gems, Game_SaveLoad.rwGem);
        Assert.Equal(0, Game_SaveLoad.GetRewardedAdData(eAdsRewardedIdType.gem)._count);
    }

    [Fact]
    public void ATaskRewardEarnedInPlayIsClaimedOnce()
    {
        using var servers = Start.Game();
        OpenShop(); // entering the random shop is the task's play
        Start.Tap(Shop + "BtnClose");
        MenuTile(eMenuFunctionType.task);
        Assert.True(Start.Until(Start.Shown<Ui_Task>));
        const string Get = "Ui_Task(Clone)/Tasks/TaskItem(Clone)[0]/BtnGet";
        Start.Tap(Get);
        Assert.Equal(1, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        TouchScreen.Wait(60);
        Start.Tap(Get);
        Assert.Equal(1, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        Assert.True(Game_SaveLoad.GetTaskCompleted(2));
    }

    [Fact]
    public void TodaysSignInIsClaimedOnce()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        MenuTile(eMenuFunctionType.gameActivity);
        const string SignIn = "Ui_GameActivity(Clone)/Panels/SignIn/Items/Day1/BtnSignIn";
        Assert.True(Start.Until(() => TouchScreen.Find(SignIn) != null));
        Start.Tap(SignIn);
        Assert.Equal(3, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
        Assert.False(TouchScreen.Tap(SignIn));
        Assert.NotNull(TouchScreen.Find("Ui_GameActivity(Clone)/Panels/SignIn/Items/Day1/Received"));
        Assert.Equal(3, Game_SaveLoad.getItemNumInAnyGroup("mat_iron"));
    }

    // The rules under them.

    [Fact]
    public void KillsCountTowardsATaskUntilItsAmount()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        var task = Vals_Task.cfg.rAreaTask._areaTask[0]._taskList.First(t => t._taskType == Vals_Task.eTaskType.killMon);
        Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.killMon, count: 2);
        Assert.False(Vals_Task.cfg.IsTaskFinished(task));
        Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.killMon);
        Assert.True(Vals_Task.cfg.IsTaskFinished(task));
    }

    [Fact]
    public void AnAdOfferCoolsDownForItsSecondsFromTheLastShow()
    {
        using var servers = Start.Game();
        Assert.True(Start.Until(Start.InBattle));
        long now = Game_SaveLoad.rTimeOnServer;
        Assert.False(new RewardedAdSaveData { _lastTime = now - System.TimeSpan.TicksPerSecond * 50 }.isCooledDown(60));
        Assert.True(new RewardedAdSaveData { _lastTime = now - System.TimeSpan.TicksPerSecond * 60 }.isCooledDown(60));
        Assert.True(new RewardedAdSaveData { _lastTime = now }.isCooledDown(0));
    }
}
