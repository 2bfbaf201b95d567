/*
 * Produces a check string for the running build, and SCodeTool.crcCode picks which way by
 * platform. On Android, CheckFileUtil calls a Java helper's static findLibrary method with the
 * current Unity activity and a library name, and returns its answer. IosCrc instead derives a hash
 * from Application.version. The Java class handle and the activity object are each looked up once
 * and kept in static fields for later calls.
 */
using System.Security.Cryptography;
using UnityEngine;

namespace FENNERA
{
    public class CheckFileUtil
    {
        static AndroidJavaClass _checkC;
        static AndroidJavaClass checkObj
        {
            get
            {
                if (_checkC == null)
                {
                    _checkC = new AndroidJavaClass("com.gm.util.FileCheck");
                }
                return _checkC;
            }
        }
        static AndroidJavaObject _activityObj;
        static AndroidJavaObject activeObj
        {
            get
            {
                if (_activityObj == null)
                {
                    AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    _activityObj = up.GetStatic<AndroidJavaObject>("currentActivity");
                }
                return _activityObj;
            }
        }

        public static string ReadFile(string fileName)
        {
            // Any exception ends in the empty-string return, whether it comes from building the
            // Java handles in the getters or from the call itself. Callers therefore get a string
            // and never an exception.
            try
            {
                string str = checkObj.CallStatic<string>("findLibrary", activeObj, fileName);
                return str;
            }
            catch
            {
                return "";
            }
        }
        public static string Readil2cpp() { return ReadFile("il2cpp"); }
    }
    public class IosCrc
    {
        public static string v()
        {
            return dv(Application.version);
        }

        /// <summary>
        /// Appends a fixed suffix to the version, DES-encrypts it to Base64, then takes the
        /// uppercase MD5 hex. The result changes only when the version text changes.
        /// </summary>
        private static string dv(string v)
        {
            var ip = "IPhonePlayer";
            return SecurityUtil.MD5Encrypt32(SecurityUtil.Encrypt(v + ip, "skbacbrf"));
        }
    }
}
