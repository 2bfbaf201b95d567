/*
 * Client for a separate identity-verification service reached at
 * DataNetConfig.Instance.idVerifyUrl through the four-argument SendMsg overload. Login, Logout and
 * Check only forward the result code. IsBan and GetData also parse the reply body when the code is
 * 0 and fall back to false or null otherwise. Login and Logout send the same three fields:
 * account, this device's identifier and the visitor flag.
 */
using System;

namespace DataNet
{
    public class IdVerifyNetDao
    {
        const string CHECK = "/idverify/check";//实名验证
        const string LOGIN = "/idverify/login";
        const string LOGOUT = "/idverify/logout";
        const string GET_CONFIG = "/idverify/getConfig";
        const string GET_VERIFY_DATA = "/idverify/getIdVerifyData"; 


        /// <summary>
        /// Read on every access, so a change to idVerifyUrl applies from the next call on.
        /// </summary>
        private static string verifyServerAddress => DataNetConfig.Instance.idVerifyUrl;

        /// <summary>
        /// Sends GET_CONFIG with no form and reads the body with bool.Parse. That accepts "true" or
        /// "false" in any letter case and throws on anything else. A failure code reports false.
        /// </summary>
        public static void IsBan(Action<int, bool> onFinish)
        {
            DataNetManager.SendMsg(verifyServerAddress, GET_CONFIG, null, (result, msg) =>
            {
                if (onFinish != null)
                {
                    if (result == 0)
                    {
                        bool isBan = bool.Parse(msg);
                        onFinish.Invoke(result, isBan);
                    }
                    else
                    {
                        onFinish.Invoke(result, false);
                    }
                }
            });
        }

        public static void Login(string account, bool visitor, Action<int> onFinish)
        {
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("account", account);
            // Unity's per-device identifier, so the service sees which device the account is on.
            wf.AddField("deviceId", UnityEngine.SystemInfo.deviceUniqueIdentifier);
            // bool.ToString yields "True" or "False" with a capital first letter.
            wf.AddField("visitor", visitor.ToString());

            // This overload's callback takes only the result code, so any reply body is not seen
            // here.
            DataNetManager.SendMsg(verifyServerAddress, LOGIN, wf, (result)=>
            {
                onFinish?.Invoke(result);
            });
        }

        public static void Logout(string account, bool visitor, Action<int> onFinish)
        {
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("account", account);
            wf.AddField("deviceId", UnityEngine.SystemInfo.deviceUniqueIdentifier);
            wf.AddField("visitor", visitor.ToString());

            DataNetManager.SendMsg(verifyServerAddress, LOGOUT, wf, (result) =>
            {
                onFinish?.Invoke(result);
            });
        }

        /// <summary>
        /// Submits a real name and ID number for an account. The outcome is carried entirely by the
        /// result code.
        /// </summary>
        public static void Check(string name, string idNum, string account, Action<int> onFinish)
        {
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("name", name);
            wf.AddField("idNum", idNum);
            wf.AddField("account", account);

            DataNetManager.SendMsg(verifyServerAddress, CHECK, wf, (result) =>
            {
                onFinish?.Invoke(result);
            });
        }

        public static void GetData(string idNum, bool visitor, Action<int, IdVerifyDataEntity> onFinish)
        {
            MyWWWForm wf = new MyWWWForm();
            // A null idNum becomes an empty string, so the idNum field is still sent, just with an
            // empty value.
            if (idNum == null)
            {
                idNum = "";
            }
            wf.AddField("idNum",idNum);
            wf.AddField("visitor",visitor.ToString());


            DataNetManager.SendMsg(verifyServerAddress, GET_VERIFY_DATA, wf, (result,msg) =>
            {
                if (onFinish != null)
                {
                    if (result == 0)
                    {
                        var data = UnityEngine.JsonUtility.FromJson<IdVerifyDataEntity>(msg);
                        onFinish.Invoke(result,data);
                    }
                    else
                    {
                        onFinish.Invoke(result, null);
                    }
                }
            }); 
        }

    }
}
