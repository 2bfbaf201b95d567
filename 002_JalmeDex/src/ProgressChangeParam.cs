/// <summary>
/// Break options stored by position; append new keys so existing values keep their meaning.
/// </summary>
public enum breakKey
{
    randAdd,    // 吸收
    randLv1,    // 精锻1级
    randLv2,    // 精锻2级
    suit,    // 拆分套装
    randMax, // 获取最大随机值
    rebuild, //重铸

    legendEssence, // 传奇精粹
}

public enum breakItemType
{
    /// <summary>
    /// none = 0 is the default for an unset item source.
    /// </summary>
    none = 0,
    normal = 1, // 打刀&熔炼
    dungeon = 2, // 副本商店
    season = 3, // 赛季
    randShop = 4, // 幻影商店
}
