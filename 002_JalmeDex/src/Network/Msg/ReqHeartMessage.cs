/*
 * Heartbeat request with an empty body: write and read touch no bytes and always return true, so
 * only the id 102102 identifies it. ServerManager sends one once 15000 ms have passed after each
 * heartbeat reply.
 */
using System;
using System.Text;
using Network.Msg;

namespace Network.Msg
{
    public class ReqHeartMessage : Message
    {
        public const String MSGTYPE = "CS";
        public const int MSGID = 102102;

        public override bool write(ByteBuffer buf)
        {
            return true;
        }

        public override bool read(ByteBuffer buf)
        {
            return true;
        }

        public override int getId()
        {
            return MSGID;
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder("[");
            sb.Append("]");
            return sb.ToString();
        }

        public override String getQueue() { return null; }
        public override String getServer() { return "server"; }

    }
}
