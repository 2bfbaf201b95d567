/*
 * Server push, id 101202, whose body is a single short count, gangOnlineNum. ServerManager copies
 * it into an int that it returns from getGangOnlineNum.
 */
using System;
using System.Text;
using Network.Msg;

namespace Network.Msg
{
    public class ResSynGangOnlineMessage : Message
    {
        public const String MSGTYPE = "SC";
        public const int MSGID = 101202;
        /// <summary>
        /// A short holds -32768 to 32767; ServerManager widens it to int without change.
        /// </summary>
        private short gangOnlineNum;

        public override bool write(ByteBuffer buf)
        {
            try
            {
                // Calls the writeShort(short) overload, so no cast happens here.
                this.writeShort(buf, gangOnlineNum);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                return false;
            }
            return true;
        }

        public override bool read(ByteBuffer buf)
        {
            try
            {
                // read replaces the field, so a reused object keeps only the latest count.
                this.gangOnlineNum = this.readShort(buf);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                return false;
            }
            return true;
        }
        public short getGangOnlineNum()
        {
            return gangOnlineNum;
        }

        public void setGangOnlineNum(short gangOnlineNum)
        {
            this.gangOnlineNum = gangOnlineNum;
        }
        public override int getId()
        {
            return MSGID;
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder("[");
            sb.Append("gangOnlineNum:" + gangOnlineNum + ",");
            sb.Append("]");
            return sb.ToString();
        }

        public override String getQueue() { return null; }
        /// <summary>
        /// No queue name; the server name is "chat", although ServerManager is the one that handles
        /// this message.
        /// </summary>
        public override String getServer() { return "chat"; }

    }
}
