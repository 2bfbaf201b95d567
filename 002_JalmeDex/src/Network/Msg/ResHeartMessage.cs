/*
 * Heartbeat reply, id 102202, carrying one long: the server's time. ServerManager stores it and
 * sets its next heartbeat 15000 above it, so it treats the value as milliseconds.
 */
using System;
using System.Text;
using Network.Msg;

namespace Network.Msg
{
    public class ResHeartMessage : Message
    {
        public const String MSGTYPE = "SC";
        public const int MSGID = 102202;
        /// <summary>
        /// Zero until read fills it; ServerManager's timer stays idle while its copy is not above
        /// zero.
        /// </summary>
        private long serverTime;

        public override bool write(ByteBuffer buf)
        {
            try
            {
                this.writeLong(buf, serverTime);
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
                // This is the only field of the body, so write and read each move exactly one
                // long.
                this.serverTime = this.readLong(buf);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                return false;
            }
            return true;
        }
        public long getServerTime()
        {
            return serverTime;
        }

        public void setServerTime(long serverTime)
        {
            this.serverTime = serverTime;
        }
        public override int getId()
        {
            return MSGID;
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder("[");
            // Prints e.g. "[serverTime:5000,]".
            sb.Append("serverTime:" + serverTime + ",");
            sb.Append("]");
            return sb.ToString();
        }

        public override String getQueue() { return null; }
        public override String getServer() { return "server"; }

    }
}
