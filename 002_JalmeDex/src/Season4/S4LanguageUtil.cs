/*
 * Gathers localization keys for Season 4 text, along with helpers that choose or build a key and
 * return the string that CommonCode.Ex.local gives for it. Every key shares the s4_ prefix. The
 * helpers map map-point states and types onto these keys. The constants are plain strings, so
 * their names can change freely, but changing a value changes which localized entry it names.
 */
using UnityEngine;

namespace Season4
{
    public class S4LanguageUtil
    {
        /// <summary>
        /// Keys mix naming styles (s4_loadFailed, s4_phyNotEnough, s4_chat_sendFailed), so copy a
        /// value exactly when reusing it elsewhere.
        /// </summary>
        public const string LOAD_FAILED = "s4_loadFailed";
        public const string OPT_FAILED = "s4_optFailed";
        public const string PHY_NOT_ENOUGH = "s4_phyNotEnough";
        public static string GetStatus(MapPointStatus status)
        {
            // The key is built from the enum member's name, so a status member named Open looks up
            // s4_Open. Renaming a MapPointStatus member therefore changes the key it reads.
            return  CommonCode.Ex.local("s4_" + status);
        }

        public static string GetEventPointTypeLocal()
        {
            // All event points share one key, whatever their kind.
            return CommonCode.Ex.local("s4_event_point");
        }
        public static string GetPointTypeLocal(MapPointType pointType)
        {
            // Start and Village share the low-tier key, Tower maps to mid and Fort to high. Every
            // other type, including any added to the enum later, falls through to the final-point
            // key.
            switch (pointType)
            {
                case MapPointType.Start:
                case MapPointType.Village:
                    return CommonCode.Ex.local("s4_low_point");
                case MapPointType.Tower:
                    return CommonCode.Ex.local("s4_mid_point");
                case MapPointType.Fort:
                    return CommonCode.Ex.local("s4_high_point");
                default:
                    return CommonCode.Ex.local("s4_final_point");
            }
        }
        /// <summary>
        /// From here on the keys cover chat, club and team management, battle entry and shop
        /// messages.
        /// </summary>
        public const string CHAT_SEND_FAILED = "s4_chat_sendFailed";
        public const string NOT_FIND_CLUB = "s4_not_find_club";
        public const string CANT_KICK_SELF = "s4_cantKickSelf";
        public const string SEARCH_CLUB_FAILED = "s4_searchClubFailed";
        public const string GET_CLUB_INFO_FAILED = "s4_getClubInfoFailed";
        public const string CREATE_CLUB_FAILED = "s4_createClubFailed";
        public const string EDIT_CLUBINFO_FAILED = "s4_editClubInfoFailed";
        public const string ONLINE = "s4_onLine";
        public const string OFFLINE = "s4_offLine";
        public const string NO_START = "s4_leftTime_noStart";
        public const string NOT_FOUND_POINT_NAME = "s4_notFoundPoint_name";
        /// <summary>
        /// DAY, HOUR, MINUTE and SECOND are the unit words for a time display.
        /// </summary>
        public const string DAY = "s4_day";
        public const string HOUR = "s4_hour";
        public const string MINUTE = "s4_minute";
        public const string SECOND = "s4_second";
        public const string RECEIVE_PROXY_DES = "s4_receive_proxy_des";
        public const string SEARCH_ERROR_CLUB_ID = "s4_search_error_clubId";
        public const string SHOP_GOLD = "s4_shop_gold";
        public const string SHOP_GEM = "s4_shop_gem";
        public const string MAP_OVER = "s4_mapOver";
        public const string TEAM_DISBAND = "s4_team_disband";
        public const string KICKED = "s4_kicked";
        public const string JOIN_TEAM_SURE = "s4_joinTeam_sure";
        public const string DISBAND_TEAM_SURE = "s4_disband_sure";
        public const string LEAVE_TEAM_SURE = "s4_leave_sure";
        public const string LEAVE_BATTLE_TEAM_SURE = "s4_leaveBattleTeam_sure";
        public const string KICK_SURE = "s4_kick_sure";
        /// <summary>
        /// Shown when a new club's description or name is left empty.
        /// </summary>
        public const string CREATE_CLUB_DES_ISNULL = "s4_createTeam_desIsNull";
        public const string CREATE_CLUB_NAME_ISNULL = "s4_createTeam_nameIsNull";
        public const string TEAM_IN_BATTLE = "s4_team_inBattle";
        public const string TEAM_WAIT_BATTLE = "s4_team_waitBattle";
        public const string EXIT_BATTLE_SURE = "s4_exitBattle_sure";
        public const string EXIT_MUL_BATTLE_SURE = "s4_exitMulBattle_sure";
        public const string AREA_REWARD_OCQ_LABEL = "s4_areaOcqReward";
        public const string WAIT_LEADER_BEGIN = "s4_waitLeaderBegin";
        public const string NO_BATTLE_COUNT = "s4_noBattleCount";
        public const string SURE_ENTER_BATTLE_TIP = "s4_sureEnterBattleTip";
        public const string OLD_MEMBER_TIP = "s4_oldMemberTip";
        public const string MUL_BATTLE_COUNT_DES = "s4_mulBattleCountDes";
    }
}
