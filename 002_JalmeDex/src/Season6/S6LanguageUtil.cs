/*
 * Text keys for season six. Three helpers format ore and ore-pit keys from a zero-based ore index,
 * and the constants are fixed keys for menus, tips, goblin hiring and the battle page. Every value
 * is a key string ending in a name, label or tip form, not the text shown itself.
 */
using JalmeDex;
namespace Season6
{
    public class S6LanguageUtil
    {
        public static string GetOrePitNameKey(int oreIndex)
        {
            // oreIndex is zero-based, so index 0 gives "s6_orePit1_name".
            return $"s6_orePit{oreIndex + 1}_name";
        }

        public static string GetOreNameKey(int oreIndex)
        {
            // Index 2 gives "s6_ore3_name", which carries the same number as S6ItemNameConst.ORE3.
            return $"s6_ore{oreIndex + 1}_name";
        }

        public static string GetOreDesKey(int oreIndex)
        {
            // Uses the same numbering as the name key, with a _des suffix; index 0 gives
            // "s6_ore1_des".
            return $"s6_ore{oreIndex + 1}_des";
        }

        /// <summary>
        /// From here on the keys are used as they stand, with no index formatting.
        /// </summary>
        public const string DEPTH = "s6_depth";

        public const string MAKE_SUCCESS = "s6_makeSuccess";
        public const string UP_LOCKED_TILE = "s6_upLockedTitle";

        public const string GOBLIN_LOCKED_LABEL = "s6_goblin_lockedLabel";
        public const string GOBLIN_UP_LOCKED = "s6_goblin_upLocked";
        public const string GOBLIN_HIRE_COUNT = "s6_goblin_hireCount";
        public const string GOBLIN_HIRE_DES = "s6_goblin_hireDes";
        public const string BTN_HIRE = "s6_btn_hire";
        public const string BTN_FIRE = "s6_btn_fire";


        /// <summary>
        /// Missing-item messages for the hoe, drill bit and bomb defined in S6ItemNameConst.
        /// </summary>
        public const string NO_HOE = "s6_noHoe";
        public const string TIP_NO_EBOUGH_HOE = "s6_tip_noEnoughHoe";
        public const string NO_DRILLBIT = "s6_noDrillbit";
        public const string NO_BOMB = "s6_noBomb";
        
        public const string TIP_DRILLBIT_NOTCLOSETARGET = "s6_tip_drillbit_notClosetarget";
        public const string TIP_NOTROAD = "s6_tip_noRoad";
        public const string TIP_BOMB_NOFULLCOVERAGE = "s6_tip_bomb_noFullCoverage";
        public const string PIT_AREA_AFFIX_LABEL = "s6_pitAreaAffixLabel";
        public const string REFRESH_AFFIX_NO_GOLD = "s6_refreshAffix_noGold";
        public const string BUY_HOLE_NO_GOLD = "s6_buyHole_noGold";
        public const string MAX_HOLE_TIP = "s6_maxHole_tip";
        public const string BUY_HOLE_MAX_TIP = "s6_buyHole_maxTip";
        public const string EXIT_BATTLE_SURE = "s6_exitBattle_sure";
        
        public const string LABEL_ORE_COUNT = "s6_label_oreCount";
        public const string LABEL_TOWER_COUNT = "s6_label_towerCount";
        public const string BTN_FREE = "s6_btn_free";

        // 战斗页面
        public const string LABEL_HP = "s6_label_hp";
        public const string LABEL_DEFENSE = "s6_label_defense";
        public const string LABEL_ATTACK = "s6_label_attack";
        /// <summary>
        /// RECOMMEND_DEPTH and RECOMMEND_DEPTH_LABEL below are separate keys with different values.
        /// </summary>
        public const string RECOMMEND_DEPTH = "s6_recommendDepth";


        public const string LABEL_NEXT_LV = "s6_label_nextLv";
        public const string title_readyDes = "s6_title_readyDes";
        public const string TIP_MAX_BATTLE_GOBLIN = "s6_tip_maxBattleGoblin";
        public const string RESET_GOBIN_LV_DES = "s6_resetGoblin_des";
        public const string RESET_GOBIN_LV_TITLE = "s6_resetGoblin_title";
        public const string TIP_HAS_IN_THE_DEPTH = "s6_tip_hasInTheDepth";
        public const string RECOMMEND_DEPTH_LABEL = "s6_recommend_depth_label";
    }
    
    
    
}
