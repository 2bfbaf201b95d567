/*
 * Sends an iOS in-app purchase receipt, with user, bundle and product ids, to the shared server
 * address from NetGateDao and hands back only the result code.
 */
using System;
using UnityEngine;

namespace DataNet
{
    public class IosVerifyDao
    {
        const string CHECK = "/ios/verify/check";//Ios内购验证

        /// <summary>
        /// Needs NetGateDao.GetAllServers to have succeeded first, since that is where the model
        /// behind serverUrlsModel is set.
        /// </summary>
        static string verifyServerAddress => NetGateDao.serverUrlsModel.shareServerAddress;

        public static void Check(string userId,string bundleId , string pId, string receipt , Action<int> onFinish)
        {
            // With no userId, the device identifier is sent in its place.
            if (userId == null)
            {
                userId = SystemInfo.deviceUniqueIdentifier;
            }

            MyWWWForm wf = new MyWWWForm();
            wf.AddField("userId", userId);
            wf.AddField("bundleId", bundleId);
            wf.AddField("pId", pId);
            wf.AddField("receipt", receipt);

            DataNetManager.SendMsg(verifyServerAddress, CHECK, wf, result => {
                onFinish?.Invoke(result);
            });
        }
    }
}
