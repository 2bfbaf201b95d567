/// <summary>
/// 游戏版本类型
/// </summary>
public enum versionType
{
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
    Steam
}
