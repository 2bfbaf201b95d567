/*
 * Posts a tag and content log entry through the SendMsg overload that takes no server address, and
 * passes the result code to onFinish.
 */
using System;
using UnityEngine;

namespace DataNet
{
    public class GameLogDao
    {

        private const string SEND = "/game/log/send";

        public static void Send(string tag, string content, Action<int> onFinish)
        {
            MyWWWForm form = new MyWWWForm();
            form.AddField("tag", tag);
            form.AddField("content", content);
            DataNetManager.SendMsg(SEND, form, onFinish);
        }
    }
}
