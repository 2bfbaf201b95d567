/// <summary>
/// 游戏版本类型
/// </summary>
public enum versionType
{
    /// <summary>
    /// None is explicitly -1, so GooglePlay is 0, IOS is 1 and Steam is 11. As a result, an
    /// uninitialized versionType field or default(versionType) equals GooglePlay, not None.
    /// </summary>
    None = -1,

    /// <summary>
    /// GooglePlay
    /// </summary>
    GooglePlay,

    /// <summary>
    /// IOS
    /// </summary>
    IOS,

    /// <summary>
    /// CN_TapTap
    /// </summary>
    CN_TapTap,

    /// <summary>
    /// CN_Lorrofen
    /// </summary>
    CN_Lorrofen,

    /// <summary>
    /// 华为
    /// </summary>
    Huawei,

    /// <summary>
    /// CN_Other
    /// </summary>
    CN_Other,

    /// <summary>
    /// 国服iOS版本
    /// </summary>
    CN_IOS,

    /// <summary>
    /// 国际服TapTap
    /// </summary>
    GB_TapTap,

    /// <summary>
    /// 国际服华为(先无)
    /// </summary>
    GB_HuaWei,

    /// <summary>
    /// 国服咪咕
    /// </summary>
    CN_Migu,

    /// <summary>
    /// 韩国ONE商店
    /// </summary>
    OneStoreKR,

    /// <summary>
    /// Steam全球发行
    /// </summary>
    Steam,

    // Editions the code checks but no build of this tree sets.
    jp,
    /// <summary>
    /// Counting continues from jp at 12, so sea is 13 and tw is 14. Adding a member anywhere above
    /// shifts all of these.
    /// </summary>
    sea,
    tw,
    /// <summary>
    /// C# allows this non-ASCII identifier, and ToString returns it unchanged.
    /// </summary>
    埃尔托兰亚洲,
    phase2_inDia,
    Mac_Editor,
    HYWY,
    sweep,
    Internation_CN,
    enMars,
    VersionAone,
    Aliyun,
    Android_Kunbuyu,
    Android_taptap,
    BZYM,
    BZYM2,
    BradevexVersion,
    China,
    ChinaApple_NeedVerified,
    ChinaApple_NeedVerified_notDownloadExtraRes,
    CoolBoyStore,
    Debug,
    FC,
    FireID,
    FullActivity,
    Google_CN,
    /// <summary>
    /// Invalid and Null are ordinary values distinct from None, so a comparison against None does
    /// not match them.
    /// </summary>
    Invalid,
    Japan,
    MB,
    MiGuCloud,
    MiroLin,
    Normal,
    Null,
    Oppo,
    Release,
    STClient_Native,
    Steam_CN,
    Test,
    TestAndroidAll,
    VIVO,
    VelroNex,
    VelroNex2,
    WX,
    WanbaYYB,
    Xiaomi,
    YSDK_YYB,
    appStore,
    app_asix,
    app_asix_cn,
    app_asix_hw,
    app_cmcc,
    app_google,
    app_lorrofen,
    app_only_phone,
    app_tap_tap,
    buff,
    cnGp,
    debug_asix,
    debug_internal,
    kevin,
    ladnuo,
    /// <summary>
    /// noTx is the last member. A new member appended after it leaves every existing value
    /// unchanged.
    /// </summary>
    noTx
}
