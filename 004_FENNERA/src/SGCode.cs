/*
 * Collects string error codes as constants, grouped by area: general and network, app version and
 * package, account login, binding and unbinding, cloud storage, redeem codes and in-app purchase
 * verification. Codes within a group count up by one from a shared prefix, e.g. 1301 to 1305 for
 * redeem codes.
 */
using System.Linq;
using UnityEngine;

namespace FENNERA {
    /// <summary>
    /// These are const strings, so their values are compiled into each caller; changing one needs a
    /// rebuild of the code that uses it. Matches are by string, so "1001" does not equal "01001".
    /// </summary>
    public static class SGCode {

        /// <summary>
        /// Normal err codes from server and sdk itself .
        /// </summary>
        public const string Normal_Err = "1001";
        public const string NetWork_Normal_Err = "1002";
        public const string NetWork_Response_Err = "1003";

        #region about Account
        #region app code
        public const string App_Version_Expire = "1011";
        public const string App_Version_Invalid = "1012";
        public const string App_Package_illegal = "1013";
        #endregion

        #region common
        public const string Account_Had_Login = "1101";
        public const string Account_Not_Login = "1102";
        public const string Account_Not_Exist = "1103";
        #endregion

        #region bind
        public const string Account_Had_Bind = "1111";
        public const string Account_Had_Userd_Bind = "1112";
        public const string Account_Had_Bind_Channel = "1113";
        #endregion

        #region unBind
        public const string Account_Not_Bind_Channel = "1121";
        #endregion
        #endregion

        #region cloud storage
        public const string CloudStorage_Remote_New_Archive = "1201";
        public const string CloudStorage_Not_Get = "1202";
        public const string CloudStorage_Session_Expired = "1203";
        public const string CloudStorage_Device_Conflict = "1204";
        #endregion

        #region redeem code
        public const string RedeemCode_Count_Used_Up = "1301";
        public const string RedeemCode_Had_Claimed = "1302";
        public const string RedeemCode_Had_Expired = "1303";
        public const string RedeemCode_Not_Exist = "1304";
        public const string RedeemCode_Other_Claimed = "1305";
        #endregion

        #region IAP
        /// <summary>
        /// These two codes are five digits long, unlike the four-digit codes above.
        /// </summary>
        public const string IAP_Verifing = "10011";
        public const string IAP_VerifFailed = "10012";
        #endregion
    }
}
