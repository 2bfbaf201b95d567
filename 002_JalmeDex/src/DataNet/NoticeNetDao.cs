/*
 * Fetches the login notice with no form data and hands onFinish a NoticeEntity decoded by
 * JsonUtility, or null when the call fails or a successful reply has a null body; with a null
 * onFinish the reply is dropped.
 */
using System;

namespace DataNet
{
    public class NoticeNetDao
    {
        private const string GET_NOTICE = "/game/login/getNotice";

        public static void GetNotice(Action<int, NoticeEntity> onFinish)
        {
            DataNetManager.SendMsg(GET_NOTICE, null, (int result, string msg) =>
            {
                if (onFinish != null)
                {
                    if (result == 0)
                    {
                        if (msg != null)
                        {
                            NoticeEntity entity = UnityEngine.JsonUtility.FromJson<NoticeEntity>(msg);
                            onFinish(result, entity);
                        }
                        else
                        {
                            onFinish(result, null);
                        }
                    }
                    else
                    {
                        onFinish(result, null);
                    }
                }
            });


        }
    }
}
