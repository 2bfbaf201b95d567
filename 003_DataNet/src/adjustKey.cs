/// <summary>
/// Adjust事件类型
/// </summary>
public enum adjustKey
{
    /// <summary>
    /// 支付
    /// </summary>
    inAppPurchase,

    /// <summary>
    /// 30关通关
    /// </summary>
    clearLevel30,

    /// <summary>
    /// 第五关通关
    /// </summary>
    clearLevel5,

    /// <summary>
    /// 第十关通关
    /// </summary>
    clearLevel10,

    /// <summary>
    /// 十四关通关
    /// </summary>
    clearLevel14,

    /// <summary>
    /// 50关通关
    /// </summary>
    clearLevel50,

    /// <summary>
    /// 100关通关
    /// </summary>
    clearLevel100,

    /// <summary>
    /// 200
    /// </summary>
    clearLevel200,

    /// <summary>
    /// 250
    /// </summary>
    clearLevel250,

    /// <summary>
    /// 300
    /// </summary>
    clearLevel300,

    /// <summary>
    /// 350
    /// </summary>
    clearLevel350,

    /// <summary>
    /// 400
    /// </summary>
    clearLevel400,

    /// <summary>
    /// 450
    /// </summary>
    clearLevel450,

    /// <summary>
    /// 500
    /// </summary>
    clearLevel500,

    /// <summary>
    /// 角色等级3
    /// </summary>
    roleLv3,

    /// <summary>
    /// 角色等级5
    /// </summary>
    roleLv5,

    /// <summary>
    /// 角色等级8
    /// </summary>
    roleLv8,

    /// <summary>
    /// 角色等级30
    /// </summary>
    roleLv30,

    /// <summary>
    /// 角色等级45
    /// </summary>
    roleLv45,

    /// <summary>
    /// 角色等级60
    /// </summary>
    roleLv60,

    /// <summary>
    /// 角色等级70
    /// </summary>
    roleLv70,

    /// <summary>
    /// 游戏时长1小时
    /// </summary>
    playTime1h,

    /// <summary>
    /// 充值钻石
    /// </summary>
    iap_gem,

    /// <summary>
    /// 钻石大礼包
    /// </summary>
    iap_giftUncle,

    /// <summary>
    /// 装备
    /// </summary>
    iap_newEquips,

    /// <summary>
    /// 月卡
    /// </summary>
    iap_monGift,

    /// <summary>
    /// 0秒广告次数
    /// </summary>
    Ads0DTimes_1,

    /// <summary>
    /// 0秒广告次数5
    /// </summary>
    Ads0DTimes_5,

    /// <summary>
    /// 0秒广告次数10
    /// </summary>
    Ads0DTimes_10,

    /// <summary>
    /// 1秒广告次数
    /// </summary>
    Ads1DTimes_25,

    /// <summary>
    /// No member of adjustKey has an explicit value, so values follow declaration order:
    /// inAppPurchase is 0, Ads1DTimes_25 is 29 and AdsTimes_35 is 30.
    /// </summary>
    AdsTimes_35,
    AdsTimes_45,
    AdsTimes_60,

    /// <summary>
    /// Continuing that count, Ads0DValue_0_3 is 33 and Ads0DValue_0_5 is 34. Inserting a member
    /// above this point shifts every later value, which matters wherever a value is saved or
    /// compared as an integer.
    /// </summary>
    Ads0DValue_0_3,
    Ads0DValue_0_5,

    /// <summary>
    /// Ads1DValue_1_0 is 35 and AdsValue_2_0, the last member, is 37. ToString on any member
    /// returns the identifier exactly as written here, so renaming one changes that text.
    /// </summary>
    Ads1DValue_1_0,
    AdsValue_1_5,
    AdsValue_2_0
}
