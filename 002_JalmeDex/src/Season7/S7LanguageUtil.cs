/*
 * String keys grouped by feature: general messages, gang logic, logs, kicks and jobs, season and
 * battle, sharing, and tips. Each key is a const, so its value is compiled into every caller, and
 * an edit takes effect only once callers are rebuilt. The value leaves this class and the constant
 * name does not, so renaming a constant keeps the key, while editing a value detaches it from any
 * existing text entry. No two constants here share a value.
 */
namespace Season7
{
    public class S7LanguageUtil
    {
        public const string LABEL_SCRORE = "s7_label_score"; //得分
        public const string LOADING = "s7_loading";//加载中
        /// <summary>
        /// This value and NO_POINT's are the only two that don't start with lowercase s7_, so a
        /// search on that prefix misses both.
        /// </summary>
        public const string LOAD_ERROR = "error_msgBox_getS7Info_fail";//读取赛季信息失败

        public const string OPT_FAILED = "s7_optFailed";
        public const string HAS_ATTACKED_POINT = "s7_tip_hasAttackedPoint";

        //公会logic
        public const string ASSIST_FULL = "s7_assistFull";
        /// <summary>
        /// Gang logic keys. The in-battle limits on joining and configuring are here, while the
        /// limits on exit, disband and kick are in the TIP_ groups further down.
        /// </summary>
        public const string GANG_MEMBER_FULL = "s7_gangMemberFull";
        public const string CANTJOIN_IN_BATTLE = "s7_cantJoin_inBattle";
        public const string CANT_CONFIG_IN_BATTLE_DAY = "s7_cantConfig_inBattleDay";
        public const string HAS_APPLY_JOIN = "s7_hasApplyJoin";
        public const string CREATE_GANG_FAILED = "s7_createGangFailed";
        public const string CREATE_GANG_NAME_EXIST = "s7_createGangNameExist";
        public const string CREATE_GANG_NO_NAME = "s7_createGangNoName";
        public const string JOIN_LIST_REFRESH_FAILED = "s7_joinListRefreshFailed";
        /// <summary>
        /// The search path has three separate keys (bad gang id, gang not found, search failed), so
        /// each outcome can get its own text.
        /// </summary>
        public const string SEARCH_ERROR_GANG_ID = "s7_search_error_gangId";
        public const string NOT_FIND_GANG = "s7_not_find_gang";
        public const string SEARCH_GANG_FAILED = "s7_searchGangFailed";
        public const string JOIN_GANG_FAILED = "s7_joinGangFailed";
        public const string JOIN_GANG_WAITING_VERIFY = "s7_joinGang_waitingVerify";
        public const string GET_GANG_INFO_FAILED = "s7_getGangInfoFailed";

        //battleList
        public const string MATCH_NO_ENOUGH_MEMBER = "s7_match_noEnoughMember";

        //Log
        public const string LOG_TIME_JUST = "s7_logTime_just";
        /// <summary>
        /// Together with LOG_TIME_JUST above, these make the set just, minute, hour and day.
        /// LOG_TIME_HOURE's value is spelled s7_logTime_hour, and that value is what gets used.
        /// </summary>
        public const string LOG_TIME_MINUTE = "s7_logTime_minute";
        public const string LOG_TIME_HOURE = "s7_logTime_hour";
        public const string LOG_TIME_DAY = "s7_logTime_day";
        /// <summary>
        /// Log type keys, one per action from createGang to banMember, under an s7_logType_ prefix
        /// kept apart from the s7_logTime_ keys.
        /// </summary>
        public const string LOG_TYPE_CREATE = "s7_logType_createGang";
        public const string LOG_TYPE_ENTER_GANG = "s7_logType_joinGang";
        public const string LOG_TYPE_EXIT_GANG = "s7_logType_exitGang";
        public const string LOG_TYPE_REFUSE_APPLY = "s7_logType_refuseApply";
        public const string LOG_TYPE_KICKOUT = "s7_logType_kickOut";
        public const string LOG_TYPE_BAN_MEMBER = "s7_logType_banMember";

        /// <summary>
        /// Disband and exit keys: the _sure entries come first, then TIP_CANT_ entries split into
        /// plain inBattle and inBattleConfig variants.
        /// </summary>
        public const string DISBAND_GANG_SURE = "s7_disbandGang_sure";
        public const string EXIT_GANG_SURE = "s7_exitGang_sure";
        public const string GANG_HASMEMBER_CANT_DISBAND = "s7_hasMemberCantDisband";
        public const string TIP_CANT_EXIT_IN_BATTLE = "s7_tip_cantExit_inBattle";
        public const string TIP_CANT_DEL_ROLE_IN_BATTLE = "s7_tip_cantDelRole_inBattle";
        public const string TIP_CANT_EXIT_IN_BATTLE_CONFIG = "s7_tip_cantExit_inBattleConfig";
        public const string TIP_CANT_DISBAND_IN_BATTLE = "s7_tip_cantDisband_inBattle";
        public const string TIP_CANT_DEL_MASTER_ROLE = "s7_tip_cantDelMasterRole";

        //kick & job opt
        public const string TIP_CANT_KICK_IN_BATTLE = "s7_tip_cantKick_inBattle";
        /// <summary>
        /// Together with TIP_CANT_KICK_IN_BATTLE above, kick keys follow the exit keys' pattern,
        /// with one value for inBattle and one for inBattleConfig, then the _sure and cant-kick
        /// entries.
        /// </summary>
        public const string TIP_CANT_KICK_IN_BATTLE_CONFIG = "s7_tip_cantKick_inBattleConfig";
        public const string KICK_MEMBER_SURE = "s7_kickMember_sure";
        public const string CANT_KICK_MASTER = "s7_tip_cantKickMaster";
        public const string CANT_KICK_SELF = "s7_tip_cantKickSelf";
        /// <summary>
        /// Job change keys: set and cancel assistant and change master, followed by the ALREADY_IS_
        /// entries for each role.
        /// </summary>
        public const string SET_ASSISTANT_SURE = "s7_setAssistant_sure";
        public const string CANCEL_ASSISTANT_SURE = "s7_cancelAssistant_sure";
        public const string CHANGE_MASTER_SURE = "s7_changeMaster_sure";
        public const string ALREADY_IS_MASTER = "s7_tip_alreadyIsMaster";
        public const string ALREADY_IS_ASSISTANT = "s7_tip_alreadyIsAssistant";

        public const string JOIN_GANG_SURE = "s7_joinGang_sure";
        /// <summary>
        /// BATTLE_RECORD uses s7_gang_battleRecord, a key separate from LABEL_BATTLE_RECORD's
        /// s7_label_battleRecord further down.
        /// </summary>
        public const string BATTLE_RECORD = "s7_gang_battleRecord";

        //job
        public const string GANG_MASTER = "s7_gang_master";
        /// <summary>
        /// Together with GANG_MASTER above, these make the three job keys: master, assistant and
        /// member.
        /// </summary>
        public const string GANG_ASSISTANT = "s7_gang_assistant";
        public const string GANG_MEMBER = "s7_gang_member";

        //gangBuff
        public const string GANG_BUFF_UNLOCKLV = "s7_gangBuff_unLockLv";

        //shop
        public const string NO_ENOUGH_SCORE = "s7_tip_noEnoughScore";

        //season
        public const string REWARD_TIME = "s7_label_rewardTime";
        /// <summary>
        /// GET_SERVER_DATA_FAILED has its own key, separate from LOAD_ERROR near the top.
        /// </summary>
        public const string GET_SERVER_DATA_FAILED = "s7_getServerDataFailed";

        /// <summary>
        /// Battle and defense keys; the LABEL_ entries here share the s7_label_ prefix with
        /// LABEL_SCRORE, REWARD_TIME and the LABEL_REWARD_RANK pair.
        /// </summary>
        public const string BATTLE_POINT = "s7_battlePoint";
        public const string BATTLE_READY_TIME = "s7_battleReadyTime";
        public const string BATTLE_OVER_TIME = "s7_battleOverTime";
        public const string SELF_DEFENSE_SURE = "s7_selfDefense_sure";
        public const string SELF_DELET_DEFENSE_SURE = "s7_delteSelfDefense_sure";
        public const string BATTLE_COUNT_FULL = "s7_battleCountFull";
        public const string NO_DEFENSE_ROLE = "s7_noDefenseRole";
        public const string LABEL_GANG_LV = "s7_label_gangLv";
        public const string LABEL_MY_SCORE = "s7_label_myScore";
        public const string LABEL_BATTLE_RECORD = "s7_label_battleRecord";
        public const string NOT_FIND_POINT = "s7_tip_notFoundPoint";
        public const string POINT_NO_AFFIX = "s7_pointNoAffix";
        //share
        public const string SHARE_TO_CHAT_SUCCESS = "s7_shareToChat_success";
        /// <summary>
        /// Chat message keys share the s7_chatMsg_ prefix and come in attck, shareBD and sharePoint
        /// variants.
        /// </summary>
        public const string CHAT_MSG_ATTCK = "s7_chatMsg_attck";
        public const string CHAT_MSG_SHAREBD = "s7_chatMsg_shareBD";
        public const string CHAT_MSG_SHARE_POINT = "s7_chatMsg_sharePoint";

        /// <summary>
        /// This value starts with uppercase S7_, and the string is used exactly as written, so that
        /// casing is part of the key.
        /// </summary>
        public const string NO_POINT = "S7_noPoint";
        public const string HAS_JOIN_GANG = "s7_tip_hasJoinGang";
        public const string INITE_DES = "s7_invite_des";
        public const string EXIT_BATTLE_SURE = "s7_exitBattleSure";
        public const string AUTO_VICTORY = "s7_auto_victory";
        public const string SAVE_BD_SUCCESS = "s7_saveBD_success";
        public const string KICKED_TIP = "s7_tip_kicked";
        /// <summary>
        /// WIN_TITLE, FAIL_TITLE and DRAW_TITLE make the set of three result title keys.
        /// </summary>
        public const string WIN_TITLE = "s7_win_title";
        public const string FAIL_TITLE = "s7_fail_title";
        public const string DRAW_TITLE = "s7_draw_title";
        public const string CHANGE_POINT_SURE = "s7_changePoint_sure";
        public const string TIP_ERROR_LOADMEMBERS = "s7_tip_errorLoadMembers";
        public const string LABEL_REWARD_RANK = "s7_label_rewardRank";
        public const string LABEL_REWARD_RANK_END = "s7_label_rewardRankEnd";

        //tip
        public const string TIP_LOCKED = "s7_tip_locked";
        /// <summary>
        /// Tip keys. ERROR_MSGBOX_FINISH_BATTLE keeps the s7_ prefix ahead of error_msgBox, unlike
        /// LOAD_ERROR.
        /// </summary>
        public const string ERROR_MSGBOX_FINISH_BATTLE = "s7_error_msgBox_finishBattle";
        public const string TIP_GANG_NOT_EXIST = "s7_tip_gangNotExist";
        public const string TIP_EXIST_GANG_CANT_JOIN = "s7_tip_existGang_cantJoin";
        public const string TIP_TARGET_EXIST_GANG = "s7_tip_target_existGang";
        public const string TIP_CHAT_SHARE_INVALID = "s7_tip_chatShare_invalid";
        public const string TIP_JOIN_REQUEST_DONE_BY_OTHER = "s7_tip_joinRequestDoneByOther";
        public const string TIP_BAN_MATCH = "s7_tip_ban_match";
        public const string TIP_SAVE_BD_INVALID_S2 = "s7_tip_saveBD_invalidS2";

    }
}
