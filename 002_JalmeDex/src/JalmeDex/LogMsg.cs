/*
 * Holds one queued log entry and decides whether another entry may fold into it. Two entries merge
 * only when title, tag, scene, source type and send-now flag all match and this entry's server
 * name and user ID still equal the current ones.
 */
using System;
using DataNet;

namespace JalmeDex
{
    public class LogMsg
    {
        public DataNet.LogTag logTag = DataNet.LogTag.Error;
        public LogScene logScene;
        public LogSourceType logSourceType;
        public string serverName = "";
        public int userID;
        public string title = "";
        public string info = "";
        public Action<int> onFinish;
        public bool sendNow;

        public bool addMsg(LogMsg msg)
        {
            if (canMerge(msg))
            {
                // Appending keeps every merged info, separated by an underscore, so "a" followed
                // by "b" gives "a_b".
                info += "_" + msg.info;
                if (msg.onFinish != null)
                {
                    onFinish += msg.onFinish;
                }

                return true;
            }

            return false;
        }

        private bool canMerge(LogMsg msg)
        {
            return title == msg.title
                   && logTag == msg.logTag
                   && logScene == msg.logScene
                   && logSourceType == msg.logSourceType
                   && sendNow == msg.sendNow
                   && serverName == Ex_DataNetOp.getServerName()
                   && userID == Game_SaveLoad.rwRoleId_real;
        }

        public bool updateMsg(LogMsg msg)
        {
            if (canMerge(msg))
            {
                // Unlike addMsg, the newer info and callback replace the old ones here.
                info = msg.info;
                if (msg.onFinish != null)
                {
                    onFinish = msg.onFinish;
                }

                return true;
            }

            return false;
        }

        public string getLog()
        {
            return title + ":" + info;
        }
    }
}
