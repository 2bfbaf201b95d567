namespace Season
{
    public enum eActiveAchvType
    {
        /// <summary>
        /// Level is 0 and each following entry takes the previous value plus one, until
        /// EnchantEquipCnt, which is set to 6.
        /// </summary>
        Level = 0,//1级
        RoleLv,//角色达到
        ArenaWinCnt,//竞技场胜利
        SmeltEquipCnt,//锻造装备
        LegendEquipCnt,//传说装备
        /// <summary>
        /// Setting this to 6 leaves 5 unused, since LegendEquipCnt is 4; every entry after it
        /// counts up from 6, so removing this value would shift all of them.
        /// </summary>
        EnchantEquipCnt = 6,//附魔装备
        RandPropMaxCnt,//满词条
        RandPropGoldCnt,//金词条
        BookEquipGetCnt,//获得附魔页
        BookRuneGetCnt,//获得符文
        MaxLvRuneCnt,//满级符文
        ArenaScoreCnt,//竞技场分数
        DungeonShardUse,//使用碎片
        S1PotionCnt,//黑兔子
        S1AnimMatCnt,//制药材料
        S1PlantMatCnt,//种植材料
        S1UnlockHidePage,//解锁隐藏页
        S1WinBoss,//击败boss
        S1SaveUncle,//救小叔
        S2SaveGhost,//救鬼人
        S2KillBoss,// 击杀boss
        S2GroupGhostCount,//鬼人
        S2SpecialGhostTypeCount,//特殊鬼人
        SmeltAddUseCnt,//词条置换
        SmeltUpg1UseCnt, // 词条精进
        SmeltUpg2UseCnt, // 词条升华
        SmeltMaxUseCnt, // 词条完全体
        SmeltSuitAddCnt, // 追加词条首次
        SmeltSuitNewCnt, // 重构词条首次
        BreakUpCoinCnt, // 棋牌累计获得设计师星历币
        EndlessBoss300Cnt, // 无尽模式300层击杀
        EndlessBoss400Cnt, // 无尽模式400层击杀
        EndlessBoss500Cnt, // 无尽模式500层击杀
        WinT11Cnt,// 败血血瓮胜利次数
        WinT12Cnt,// 渡厄炉胜利次数
        UniqueEquipCnt,//唯一装备
        KillS3HighBoss,// 击杀 S3 高难boss
        KillS3HighConcealBoss,// 击杀 S3 高难暗藏boss
        KillS3FinallyBoss,
        ChallengeS3,// 向大波百变怪发起挑战
        KillS4FinallyBoss,// S4连锁黑洞击杀
        ChallengeS4,// 向连锁黑洞发起挑战
        S6MiningDepth,// 加工生成
        S6MakeSmelt,// s6制造词条
        NewSeasonPlayer,//新赛季玩家
        CompletionAllGroupAchv, // 完成所有赛季新手组队就
        NewSeasonPlayerLevel, // 新赛季玩家升级
        ChallengeSA,// 向SA招式发起挑战
        ExpendSeasonCoin,// 使用赛季币的次数
        SWAddRankCoin,// 战灵之潮活动获得赛季币
        SWShopExchange,// 战灵之潮活动兑换赛季币
        SPUseProp,  // 使用徽记道具的次数
        SPPropUpMax,// 提升徽记道具等级的次数
    }
}
