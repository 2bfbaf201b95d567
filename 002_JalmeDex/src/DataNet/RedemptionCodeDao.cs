/*
 * Checks or redeems a code for a given user order through two endpoints, each sending order and
 * code with DataNetManager.SendMsg. CheckOrReceive picks the endpoint from its check flag and
 * adapts both to one Action<int, string> callback.
 */
using System;

namespace DataNet
{
    public class RedemptionCodeDao
    {
        private const string CHECK = "/game/redemption/check";
        private const string RECEIVE = "/game/redemption/receive";

        /// <summary>
        /// In check mode the second callback argument is always null; only receive mode forwards
        /// the server's reply text.
        /// </summary>
        public static void CheckOrReceive(bool check, int userOrder, string code, Action<int, string> onFinish)
        {
            if (check)
            {
                Check(userOrder, code, (int result) =>
                {
                    if (onFinish != null)
                    {
                        onFinish(result, null);
                    }
                });
            }
            else
            {
                Receive(userOrder, code, (int result, string msg) =>
                {
                    if (onFinish != null)
                    {
                        onFinish(result, msg);
                    }
                });
            }


        }

        /// <summary>
        /// Reports only the result code and discards the reply body.
        /// </summary>
        private static void Check(int userOrder, string code, Action<int> onFinish)
        {
            MyWWWForm postForm = new MyWWWForm();
            postForm.AddField("order", userOrder);
            postForm.AddField("code", code);

            DataNetManager.SendMsg(CHECK, postForm, (int result, string msg) =>
            {
                if (onFinish != null)
                {
                    onFinish(result);
                }
            }, 0);
        }

        /// <summary>
        /// Same form as Check; differs only in endpoint and in passing the reply text through
        /// unchanged.
        /// </summary>
        private static void Receive(int userOrder, string code, Action<int, string> onFinish)
        {
            MyWWWForm postForm = new MyWWWForm();
            postForm.AddField("order", userOrder);
            postForm.AddField("code", code);

            DataNetManager.SendMsg(RECEIVE, postForm, (int result, string msg) =>
            {
                if (onFinish != null)
                {
                    onFinish(result, msg);
                }
            }, 0);
        }
    }
}
