/*
 * Localization keys for season two messages, kept as string constants, with a one-time Init
 * guarded by a static flag.
 */
using CommonCode;
using UnityEngine;


namespace Season2 {
    public class LanguageKeyConst
    {
        /// <summary>
        /// These are const, so their values are compiled into every caller; changing one means
        /// rebuilding the code that uses it.
        /// </summary>
        public const string FREE_MEMBER_FULL = "s2_free_member_full";
        public const string DEPT_MEMBER_FULL = "s2_dept_member_full";
        public const string DEPT_IS_SINGLE = "s2_dept_isSingle";
        public const string GROUP_LEADER_NOT_MEET = "s2_group_leader_not_meet";
        public const string NEED_MORE_MONEY = "s2_need_more_money";
        public const string PERK_POINT_USED = "s2_perk_point_used";
        public const string MONEY_NEGATIVE_GROW = "s2_money_negative_grow";
        public const string DISPUTE_POSITIVE_GROW = "s2_dispute_positive_grow";
        public const string GHOST_COMPENSATE_TITLE = "s2_ghost_compenstate_title";
        public const string GHOST_COMPENSATE_DES = "s2_ghost_compenstate_des";
        public const string DEPT_DES_LABEL = "s2_dept_des_label";
        public const string DEPT_REQUIRE_PROPERTIES_LABEL = "s2_dept_require_properties_label";
        /// <summary>
        /// Values don't all follow the identifier; e.g. PERSON_SPECIAL_LV maps to
        /// "s2_ui_specialLv", so copy the value rather than deriving it from the name.
        /// </summary>
        public const string PERSON_SPECIAL_LV = "s2_ui_specialLv";
        public const string TRAIN_PROPERTY_VALUE_FULL = "s2_train_propertyValueFull";
        public const string DRAG_GHOST_PROPERTY_VALUE_FULL = "s2_drag_ghost_propertyValueFull";
        public const string GOST_SAVE_TIME = "s2_ghost_saveTime";
        public const string GROUP_GHOST_FULL = "s2_group_ghost_full";
        public const string TOTAL_GHOST_FULL = "s2_total_ghost_full";
        public const string LACK_GEM = "s2_lackGem";
        public const string GHOST_BAG_SIZE_MAX = "s2_ghostBag_size_max";
        public const string TIME_UP_AFFAIRS = "s2_timespeed_affairs";
        public const string TIME_UP_TRAIN = "s2_timespeed_train";
        public const string TIME_UP_PARLIAMENT = "s2_timespeed_parliament";
        public const string MISS_GHOST_BY_DISPUTE = "s2_ghost_leave_by_dispute";
        public const string MISS_DEPT_BY_MONEY = "s2_miss_dept_by_money";
        



        /// <summary>
        /// Static, so it is shared by every caller for the life of the app domain; once set, it
        /// stays true.
        /// </summary>
        private static bool _inited;
        public static void Init()
        {
            // Second and later calls return here, so the body below runs at most once.
            if (_inited) return;
            _inited = true;
            var lib = LangPack.rwLang;
        }



    }
}
