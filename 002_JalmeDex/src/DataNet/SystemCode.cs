/*
 * Defines integer result codes shared by DataNetManager and the DAO classes. SUCCESS, FAILED and
 * TIME_OUT are also produced locally by DoAccess, and NO_LOGIN by IsLogin when there is no token.
 * All other values arrive only in the code field of a server reply. Codes are grouped by feature
 * into numeric ranges, but are not declared in numeric order. NO_LOGIN and MUL_LOGIN are the two
 * codes on which logout and the heartbeat treat the session as gone.
 */
namespace DataNet
{
    /// <summary>
    /// Constants rather than an enum, so they compare directly with the int results given to
    /// callbacks and serve as case labels, as in AccountLogOut. Every constant in the class has a
    /// distinct value.
    /// </summary>
    public class SystemCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        public const int SUCCESS = 0;
        /// <summary>
        /// 访问失败
        /// </summary>
        public const int FAILED = 1;
        /// <summary>
        /// 访问超时
        /// </summary>
        public const int TIME_OUT = 2;
        /// <summary>
        /// 未登录
        /// </summary>
        public const int NO_LOGIN = 3;
        /// <summary>
        /// 账户已存在
        /// </summary>
        public const int ACCOUNT_HAS_EXIST = 4;
        /// <summary>
        /// 账户不存在
        /// </summary>
        public const int ACCOUNT_NOT_EXIST = 5;
        /// <summary>
        /// 密码错误
        /// </summary>
        public const int PASSWORD_ERROR = 6;
        /// <summary>
        /// 设备不匹配
        /// </summary>
        public const int DEVICE_NO_MATCH = 7;
        /// <summary>
        /// 账户被禁用
        /// </summary>
        public const int ACCOUNT_BAN = 8;
        /// <summary>
        /// 重复登陆
        /// </summary>
        public const int MUL_LOGIN = 9;
        /// <summary>
        /// 角色存在
        /// </summary>
        public const int HAS_THMUMB = 10;
        /// <summary>
        /// 版本不一致
        /// </summary>
        public const int VERSION_ERROR = 11;
        /// <summary>
        /// 校验失败
        /// </summary>
        public const int VALIDATE_ERROR = 12;
        /// <summary>
        /// 用户不存在
        /// </summary>
        public const int USER_NOT_EXIST = 13;
        /// <summary>
        /// 账户不一致
        /// </summary>
        public const int ACCOUNT_INCONSISTENT = 14;
        /// <summary>
        /// 角色名不匹配
        /// </summary>
        public const int ROLEID_NOT_MATCH = 15;
        /// <summary>
        /// 绑定服务器相同
        /// </summary>
        public const int BIND_SERVER_SAME = 20;

        //--兑换-----
        /// <summary>
        /// 兑换码不存在
        /// </summary>
        public const int REDEMPTION_CODE_NOT_EXIST = 1001;
        /// <summary>
        /// 兑换码已过期
        /// </summary>
        public const int REDEMPTION_CODE_EXPIRED = 1002;
        /// <summary>
        /// 他人已领取该多人兑换码
        /// </summary>
        public const int REDEMPTION_CODE_RECEIVED_BY_OTHER = 1003;
        /// <summary>
        /// 自己已领取该多人兑换码
        /// </summary>
        public const int REDEMPTION_CODE_RECEIVED_BY_SELF = 1004;
        //------------
        /// <summary>
        /// 于段位比赛人数不够不融self_series
        /// </summary>
        public const int ARENA_MATCH_NOT_ENOUGH = 2001;
        //-----赛季-----
        /// <summary>
        /// 赛季无数据
        /// </summary>
        public const int SEASON_NO_DATA = 3001;
        /// <summary>
        /// 赛季未结束
        /// </summary>
        public const int SEASON_NOT_OVER = 3002;
        /// <summary>
        /// 赛季礼包已领取
        /// </summary>
        public const int SEASON_HAS_RECEIVE_GIFT = 3003;

        /// <summary>
        /// 赛季未开始
        /// </summary>
        public const int SEASON_NOT_BEGIN = 3004;

        /// <summary>
        /// 赛季已结束
        /// </summary>
        public const int SEASON_HAS_OVER = 3005;
        //--------------
        /// <summary>
        /// 重复报名新人赛
        /// </summary>
        public const int NEWCOMER_RANK_REPEAT = 4100;
        /// <summary>
        /// 未报名新人赛
        /// </summary>
        public const int NEWCOMER_RANK_NOT_SIGNUP = 4101;

        /// <summary>
        /// ACCOUNT_HAS_BIND is the only code in the 5000s. Declaration order does not follow value
        /// order; for example, the iOS codes 300 and 600 are declared after 5001.
        /// </summary>
        public const int ACCOUNT_HAS_BIND = 5001;
        #region ios系统
        //-----------------ios充值错误码-警察抓小偷--------
        /// <summary>
        /// 在iap中查询不到回执文件
        /// </summary>
        public const int IOS_NOT_IN_APP_RECEIPT = 300;
        /// <summary>
        /// 回执文件时间在进入游戏时间前
        /// </summary>
        public const int IOS_ERROR_DATE_RECEIPT = 301;
        //--------------------------------------------------
        //-----------------ios充值错误码-送小偷上法庭--------
        /// <summary>
        /// iap请求的接口中发生了服务器内部错误
        /// </summary>
        public const int IOS_ERROR_PARSE_RECEIPT = 600;
        /// <summary>
        /// Bundle Id 与该应用的 Bundle Id 不匹配
        /// </summary>
        public const int IOS_ERROR_BUNDLE_ID_RECEIPT = 601;
        /// <summary>
        /// Product Id 与该应用中 IAP 列表中的 Product Id 不匹配
        /// </summary>
        public const int IOS_ERROR_PRODUCT_ID_RECEIPT = 602;
        /// <summary>
        /// 回执文件是null
        /// </summary>
        public const int IOS_ERROR_RECEIPT_NULL = 603;
        //----------------------------------------------
        #endregion
        //----------------邮件--------------------------
        public const int MAIL_REACH_MAX_COUNT = 701;
        //----------------解锁赛季--------------------------
        public const int SEASON_COMPET_NOT_EXIST = 801;
        #region 订单和产品
        //----------------订单如下--------------------------
        /// <summary>
        /// 订单不存在
        /// </summary>
        public const int ORDER_NOT_EXIST = 901;
        /// <summary>
        /// 订单未支付
        /// </summary>
        public const int ORDER_NOT_PAY = 902;
        /// <summary>
        /// 订单的金额和产品不符合，感觉像黑令牌
        /// </summary>
        public const int ORDER_OTHER = 903;

        //----------------产品如下--------------------------
        /// <summary>
        /// 产品不存在
        /// </summary>
        public const int PRODUCT_NOT_EXIST = 904;
        #endregion
        //----------------实名认证--------------------------
        public const int ID_VERIFY_EROOR = 101;

        /// <summary>
        /// The identity-verification codes 101 and 102 lie numerically between the account codes (0
        /// to 20) and the iOS codes (300 on), even though they are declared after the order codes.
        /// </summary>
        public const int ID_NO_VERIFY = 102;
        #region S4_GameClub
        //------------GameClub------------------------
        /// <summary>
        /// 已有公会
        /// </summary>
        public const int S4_HAS_CLUB = 1101;
        /// <summary>
        /// 公会不存在
        /// </summary>
        public const int S4_CLUB_NOT_EXIST = 1102;
        /// <summary>
        /// 团长无法《离开公会》
        /// </summary>
        public const int S4_LEADER_CANT_LEAVE = 1103;
        /// <summary>
        /// 在观察中的地图和当前响应的地图不同
        /// </summary>
        public const int S4_MAP_DATA_NOT_SAME = 1104;
        
        //--------------------------------------------
        #endregion
        #region s5
        public const int ACTIVITY_NOTFIRSTKILL = 2101;
        #endregion
        #region 兑换
        /// <summary>
        /// 4000 and 4002 sit just below NEWCOMER_RANK_REPEAT (4100). A range test such as code
        /// &gt;= 4000 would catch both groups, so compare exact values.
        /// </summary>
        public const int ACCOUNTCODENOTIMES = 4000;
        public const int ACCOUNTCODEINVALID = 4002;
        #endregion
        #region 帮派
        /// <summary>
        /// The gang codes run from 10001 to 10038, and no constant takes 10004. They are the only
        /// five-digit codes, so code &gt;= 10000 selects exactly this group.
        /// </summary>
        public const int S7_GANG_NAME_EXIST = 10001;
        public const int S7_GANG_ENTER_EXIST = 10002;
        public const int S7_GANG_NOT_EXIST = 10003;
        public const int S7_GANG_NOT_ENTER = 10005;
        public const int S7_GANG_NOT_POWER = 10006;
        public const int S7_GANG_MSG_NOT_EXIST = 10007;
        public const int S7_GANG_MSG_PROCESSED = 10008;
        public const int S7_GANG_EXIST_APPLY = 10009;
        public const int S7_GANG_MSG_ERROR = 10010;
        public const int S7_GANG_MASTER = 10011;
        public const int S7_GANG_MEMBER_NOT_EXIST = 10012;
        public const int S7_GANG_ONLY_MASTER = 10013;
        public const int S7_GANG_NOT_GANGLIST = 10014;
        public const int S7_GANG_NOT_APPLYLIST = 10015;
        public const int S7_GANG_NOT_INVITLIST = 10016;
        public const int S7_GANG_NOTAPPLY_ENTER = 10017;
        public const int S7_GANG_ACTVBUFF_LIMIT = 10018;
        public const int S7_GANG_IDENTITY_LIMIT = 10019;
        /// <summary>
        /// The S7_GANGFIGHT codes are interleaved with the other S7_GANG codes, so the name, not a
        /// sub-range, tells them apart.
        /// </summary>
        public const int S7_GANGFIGHT_NOT_MATCH = 10020;
        public const int S7_GANGFIGHT_MEMBER_COUNT = 10021;
        public const int S7_GANGFIGHT_EXIST_OPPONENT = 10022;
        public const int S7_GANG_NOT_SCORING = 10023;
        public const int S7_GANG_ACTIVITY_END = 10024;
        public const int S7_GANG_STRONG_MAX = 10025;
        public const int S7_GANG_STRONG_POS = 10026;
        public const int S7_GANG_STRONG_FIGHTING = 10027;
        public const int S7_GANG_DEL_EXISTMEMBER = 10028;
        public const int S7_GANG_DEL_EXISTGANGFIGHT = 10029;
        public const int S7_GANG_BD_NOTEXIST = 10030;
        public const int S7_GANGBATTLE_NOT_EXIST = 10031;
        public const int S7_GANG_MAXLIMIT = 10032;
        public const int S7_NOT_GANGFIGHT = 10033;
        public const int S7_NOT_ENTERGANG = 10034;
        public const int S7_EXIT_MATCHING = 10035;
        public const int S7_EXIT_GANGTRUCE = 10036;
        public const int S7_EXIT_GANGTWAR = 10037;
        public const int S7_NOT_ATTACK = 10038;
        #endregion
    }
}
