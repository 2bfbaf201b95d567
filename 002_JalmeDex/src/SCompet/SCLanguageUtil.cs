/*
 * Gathers the localization keys used by the season competition and endless mode screens as string
 * constants, so every caller refers to each key by one compile-checked name instead of repeating
 * the literal.
 */
namespace SCompet
{
    // 赛季赛语言工具类
    public class SCLanguageUtil
    {
        // 退出战斗提示
        public const string EXIT_BATTLE_SURE = "sCompet_exitBattleSure";

        // 赛事活动时间
        public const string SC_ACTIVITY_TIME = "sc_activityTime";

        /// <summary>
        /// Key for the message shown after a successful purchase in the endless shop.
        /// </summary>
        public const string SC_ENDLESS_SHOP_BUY_SUCCESS = "sc_endless_shopBuySuccess";

        //复活靠钱
        public const string SC_REVIVE_MONEY_DES = "sc_ui_revive_money_des";
        //复活靠钻石
        public const string SC_REVICE_NEED_GEM_DES = "sc_ui_revice_needGemDes";

        //商店购买靠钻石
        public const string SC_SHOP_BUY_NEED_GEM_DES = "sc_shopBuyNeedGemDes";
        /// <summary>
        /// Keys for shop and money-purchase texts; each value is the lookup key itself, not display
        /// text, so changing a value changes which translation is found.
        /// </summary>
        public const string SC_BUY_MONEY_DES = "sc_buyMoney_des";
        public const string SC_SHOP_HAS_DES = "sc_shop_hasDes";
        public const string SC_SHOP_LEFT_COUNT = "sc_shop_leftCount";
        //本层词缀只出现 % 次
        public const string SC_FLOOR_AFFIX_SEL_ONE = "sc_floorAffix_selOne";
        //选择词条，删除层内词条
        public const string SC_FLOOR_AFFIX_SEL_ONE_DEL = "sc_floorAffix_selOneDel";
        //选择词条，降低生效层数
        public const string SC_FLOOR_AFFIX_SEL_ONE_REDUCE = "sc_floorAffix_selOneReduce";
        //选择词条，减半强度
        public const string SC_FLOOR_AFFIX_SEL_ONE_HALF = "sc_floorAffix_selOneHalf";
        //清同层词缀
        public const string SC_NOW_FLOOR_IS_CLEARD = "sc_nowFloorIsCleared";

        //道具使用tip: 使用道具
        public const string SC_USE_ITEM_POP_TITLE = "sc_useItemPopTitle";
        //奖杯排行
        public const string LABEL_REWARD_RANK = "sc_label_rewardRank";

        //无尽-移除词条 提示
        public const string SC_FLOOR_AFFIX_CLEAR = "sc_floorAffixClear";

        //无尽-领取奖励 提示
        public const string SC_GET_RANK_REWARD_DES = "sc_getRankRewardDes";
        //无尽-领取层奖励 提示
        public const string SC_GET_FLOOR_REWARD_DES = "sc_getFloorRewardDes";

        //无尽-每张地图仅能使用一次词条死神
        public const string SC_ONLY_CAN_USE_ONCE = "sc_onlyCanUseOnce";

        //无尽Tip
        public const string TIP_NO_FIND_FIX_AFFIX = "sc_tip_noFindFixAffix";

        //无尽层数
        public const string SC_EDN_FLOOR = "sc_end_floor";
        //更多层数
        public const string SC_MORE_FLOOR = "sc_more_floor";
        //我的排名:没有
        public const string SC_NO_RANK = "sc_no_rank";
    }
}
