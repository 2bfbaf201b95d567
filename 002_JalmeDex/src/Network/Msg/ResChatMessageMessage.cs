/*
 * One chat line pushed by the server, id 101201, which MessageManager maps to this class. read
 * takes the sender id, the text and a long creation time in that order, the same layout MsgBean
 * uses, and write mirrors it. An exception is logged and reported as false.
 */
using System;
using System.Text;
using Network.Msg;

namespace Network.Msg
{
    public class ResChatMessageMessage : Message
    {
        public const String MSGTYPE = "SC";
        public const int MSGID = 101201;
        private String sendUserId;
        private String msgContent;
        /// <summary>
        /// Carried as a long; this class sets no unit for it.
        /// </summary>
        private long createTime;

        public override bool write(ByteBuffer buf)
        {
            try
            {
                this.writeString(buf, sendUserId);
                this.writeString(buf, msgContent);
                this.writeLong(buf, createTime);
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
                // The field order must match write. Swapping the two strings would still decode,
                // but it would put the sender id into the text.
                this.sendUserId = this.readString(buf);
                this.msgContent = this.readString(buf);
                this.createTime = this.readLong(buf);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                return false;
            }
            return true;
        }
        public String getSendUserId()
        {
            return sendUserId;
        }

        public void setSendUserId(String sendUserId)
        {
            this.sendUserId = sendUserId;
        }
        public String getMsgContent()
        {
            return msgContent;
        }

        public void setMsgContent(String msgContent)
        {
            this.msgContent = msgContent;
        }
        public long getCreateTime()
        {
            return createTime;
        }

        public void setCreateTime(long createTime)
        {
            this.createTime = createTime;
        }

        public override int getId()
        {
            return MSGID;
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder("[");
            // Null strings are skipped, so a line with no sender prints as
            // "[msgContent:hi,createTime:7,]".
            if (sendUserId != null) sb.Append("sendUserId:" + sendUserId + ",");
            if (msgContent != null) sb.Append("msgContent:" + msgContent + ",");
            sb.Append("createTime:" + createTime + ",");
            sb.Append("]");
            return sb.ToString();
        }

        public override String getQueue() { return null; }
        /// <summary>
        /// No queue name; the server name is "chat", as in ReqChatMessageMessage.
        /// </summary>
        public override String getServer() { return "chat"; }

    }
}
