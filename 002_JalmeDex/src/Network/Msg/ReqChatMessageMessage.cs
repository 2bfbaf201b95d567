/*
 * Outgoing chat line for the chat server. Its body is one length-prefixed UTF-8 string holding the
 * text, written by write and read back by read.
 */
using System;
using System.Text;
using Network.Msg;

namespace Network.Msg
{
    public class ReqChatMessageMessage : Message
    {
        /// <summary>
        /// Request classes here carry "CS" and response classes "SC"; nothing in these classes
        /// reads the value.
        /// </summary>
        public const String MSGTYPE = "CS";
        /// <summary>
        /// This id is not registered in MessageManager, so createMessage returns null for it.
        /// </summary>
        public const int MSGID = 101101;
        private String msgContent;

        public override bool write(ByteBuffer buf)
        {
            try
            {
                // A null text is sent as length 0.
                this.writeString(buf, msgContent);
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
                this.msgContent = this.readString(buf);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                return false;
            }
            return true;
        }
        public String getMsgContent()
        {
            return msgContent;
        }

        public void setMsgContent(String msgContent)
        {
            this.msgContent = msgContent;
        }
        public override int getId()
        {
            return MSGID;
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder("[");
            if (msgContent != null) sb.Append("msgContent:" + msgContent + ",");
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// No queue name; getServer names "chat".
        /// </summary>
        public override String getQueue() { return null; }
        public override String getServer() { return "chat"; }

    }
}
