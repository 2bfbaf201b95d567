namespace JalmeDex.Ads
{
    /// <summary>
    /// The ids are explicit; saved or logged reward types depend on these numbers staying the same.
    /// </summary>
    public enum eAdsRewardedIdType
    {
        none = 0,
        offline = 1,             // 离线收益
        lootTime = 2,            // 战斗计时时间
        equipTreasureBox1 = 3,   // 随机武器箱子
        equipTreasureBox2 = 4,   // 装备宝箱
        equipTreasureBox3 = 5,   // -（附魔页）
        gem = 6,                 // 钻石
        revive = 7,              // 复活
        endlessMultiple = 8,     // 无尽奖励翻倍
        addRoleBuff1 = 9,        //周一永久buff
        addRoleBuff2 = 10,       //周三活力buff
        addRoleBuff3 = 11,       //周五周末幸运buff

    }
}
