/*
 * Global enums, interfaces and one small struct used across the game outside any namespace. They
 * cover account results, login channels, effect names, analytics and attribution event keys, item
 * and equipment categories, scene triggers, blend modes and UI state kinds. The interfaces only
 * declare contracts. IVersionFun gathers SDK start-up, event sending, update skipping and a
 * coroutine for the server zone. Every enum here uses default numbering from 0, so inserting or
 * reordering members shifts the values of every member after it.
 */
using System;

public enum AccountRes
{
    Close,
    BindSuccess,
    Switch,
    Unbound,
    BindFail,
    Bind,
    ChangePSW,
}

/// <summary>
/// Unity stores a serialized enum as its number, so new channels must be appended at the end to
/// keep stored data meaning the same channel.
/// </summary>
[System.Serializable]
public enum ChannelType
{
    None,
    Email,
    Facebook,
    Google,
    Apple,
    WeiXin,
    TapTap,
    HuaWei,
    Migu,
    Steam,
    Lorrofen,
    QQ,
}

public enum EEffectType
{
    none,
    fx_3rdCastBuff,
    fx_voidBlade_hit,
    fx_voidBlade_hit_thunder,
}

/// <summary>
/// Several names here match adjustKey members but carry different numbers (Ads0DTimes_1 is 9 here
/// and 26 in adjustKey), so convert between the two by name, not by value.
/// </summary>
public enum FireBaseKey
{
    Ad_Impression_Revenue,
    Total_Ads_Revenue_001,
    Ads_RV_request,
    Ads_RV_loaded,
    Ads_RV_show,
    Ads_RV_close,
    Ads_RV_complete,
    Ads_Button_Click,
    Ads_RV_show_fail,
    Ads0DTimes_1,
    Ads0DTimes_5,
    Ads0DTimes_10,
    Ads1DTimes_25,
    AdsTimes_35,
    AdsTimes_45,
    AdsTimes_60,
    Ads0DValue_0_3,
    Ads0DValue_0_5,
    Ads1DValue_1_0,
    AdsValue_1_5,
    AdsValue_2_0,
    FloorStart,
    FloorEnd,
    Revive,
    WildparkStart,
    WildparkEnd,
    SeasonProperty,
    SeasonProUnlock,
    MineDig,
    MineSweep,
    ActivityGacha,
    ActivityTask2,
    ActivityTask2Acc,
}

public enum GA_itemType
{
    IAP,
    unlockPack,
    lootTime,
    upgrade,
    randShop,
    arena,
    redeemCode,
    perk,
    equipPack,
    gamePlay,
    unknown,
    fightEndless,
    buyShard,
    Season,
    breakCoin,
    SeasonCard,
    SkinBuy,
    ghostPack,
}

public enum GA_source
{
    gems,
    golds,
}

public enum GenEquipType
{
    None,
    Normal,
    EquipPack,
    FloorBoss,
    RebelBoss,
    Smelt,
    ModPack,
    HandBook,
}

public enum HandbookType
{
    Main,
    Dungeon,
    RandShop,
    Season,
}

/// <summary>
/// Declares the same members as IFilterRule below; FilterChildren and FilterSelf judge a
/// transform's children and the transform itself separately, and FilterSelf may get a component or
/// keep the null default.
/// </summary>
public interface IFilterNodeRule
{
    string Name { get; }
    bool FilterChildren(UnityEngine.Transform trans);
    bool FilterSelf(UnityEngine.Transform trans, UnityEngine.Component comp = null);
}

public interface IFilterRule
{
    string Name { get; }
    bool FilterChildren(UnityEngine.Transform trans);
    bool FilterSelf(UnityEngine.Transform trans, UnityEngine.Component comp = null);
}

public interface IGame_SceneTrigger
{
    /// <summary>
    /// Both overloads take the same three callbacks for trigger, entry and leave, each receiving
    /// the role and the trigger; the second also takes a radius.
    /// </summary>
    void Init(Action<JalmeDex.Game_Role, JalmeDex.Game_SceneTriggerBase> onTrigger, Action<JalmeDex.Game_Role, JalmeDex.Game_SceneTriggerBase> onEnter, Action<JalmeDex.Game_Role, JalmeDex.Game_SceneTriggerBase> onLeave);
    void Init(float radius, Action<JalmeDex.Game_Role, JalmeDex.Game_SceneTriggerBase> onTrigger, Action<JalmeDex.Game_Role, JalmeDex.Game_SceneTriggerBase> onEnter, Action<JalmeDex.Game_Role, JalmeDex.Game_SceneTriggerBase> onLeave);
}

public interface IVersionFun
{
    void StartYiDun(versionType type);
    void InitSDK();
    void SendAdjustEvent(adjustKey key);
    void SendAdjustIAPEvent(string transactionId, string currency, float price);
    void SendFireBaseEvent(FireBaseKey key, FireBaseEventData[] data);
    void Skip2Update(Action OnEnd);
    /// <summary>
    /// Returns an IEnumerator, the shape Unity's StartCoroutine accepts.
    /// </summary>
    System.Collections.IEnumerator coGetServerZone();
}

public enum LegenPropTag
{
    all,
    atk,
    def,
    skill,
    special,
}

public enum LegenPropTypeOnCreate
{
    none,
    equipLv,
    bestRandProp,
    powerLv,
}

[System.Serializable]
public struct RoleKillCfg
{
    public float _posPower;
    public float _posPowerY;
    public float _rotPower;
}

/// <summary>
/// The milestone members are not in numeric order (clearLevel30 is 1, before clearLevel5 at 2), so
/// code must not assume the value rises with the level number.
/// </summary>
public enum adjustKey
{
    inAppPurchase,
    clearLevel30,
    clearLevel5,
    clearLevel10,
    clearLevel14,
    clearLevel50,
    clearLevel100,
    clearLevel200,
    clearLevel250,
    clearLevel300,
    clearLevel350,
    clearLevel400,
    clearLevel450,
    clearLevel500,
    roleLv3,
    roleLv5,
    roleLv8,
    roleLv30,
    roleLv45,
    roleLv60,
    roleLv70,
    playTime1h,
    iap_gem,
    iap_giftUncle,
    iap_newEquips,
    iap_monGift,
    Ads0DTimes_1,
    Ads0DTimes_5,
    Ads0DTimes_10,
    Ads1DTimes_25,
    AdsTimes_35,
    AdsTimes_45,
    AdsTimes_60,
    Ads0DValue_0_3,
    Ads0DValue_0_5,
    Ads1DValue_1_0,
    AdsValue_1_5,
    AdsValue_2_0,
}

public enum eBlendMode
{
    PreMultipliedAlpha,
    StandardAlpha,
    Opaque,
    Additive,
    SoftAdditive,
    Multiply,
    Multiplyx2,
}

public enum eCustomUiStateType
{
    Color,
    Image,
    Active,
    outLine2Color,
    LangPackText,
    RectTrans,
    RectTransSize,
    PlaySpineAni,
    UnityEvent,
    PlayFx,
    material,
    FontSize,
}

public enum eNewcomerRankState
{
    None,
    Lock,
    Active,
    Showing,
    Completed,
    Finished,
    Expired,
}

public enum exPowerType
{
    Normal,
    Dungeon,
    SpBoss,
    Expedition,
    Mine,
    Goblin,
}

public enum rebuildId
{
    none,
    variant,
    ex_slot,
    ex_enchant,
    ex_equipPower,
    ex_roleDataMod,
    ex_dataMain,
    lightToHeavy,
    heavyToLight,
    ex_suit,
    ex_randProp,
    ex_randPropPool,
    dataMainChange_wp,
}
