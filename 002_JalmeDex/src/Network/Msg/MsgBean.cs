/*
 * One chat entry carried inside ResChatMsgsMessage. write puts the sender id, the text and the
 * creation time into the buffer in that order, and read takes them back in the same order, so both
 * must change together. Any exception is logged and turned into a false result.
 */
using System;
using System.Text;
using Network.Msg;

namespace Network.Msg
{
    public class MsgBean : Bean
    {
        private String sendUserId;
        private String msgContent;
        private long createTime;

        public override bool write(ByteBuffer buf)
        {
            try
            {
                // writeString sends a null string as length 0.
                this.writeString(buf, sendUserId);
                this.writeString(buf, msgContent);
                this.writeLong(buf, createTime);
            }
            catch (Exception e)
            {
                // Bytes written before the failing step stay in the buffer; the caller only sees
                // false.
                UnityEngine.Debug.LogError(e);
                return false;
            }
            return true;
        }

        public override bool read(ByteBuffer buf)
        {
            try
            {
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


        public override String ToString()
        {
            // Null strings are left out and every field ends with a comma, e.g.
            // "[sendUserId:u1,msgContent:hi,createTime:5,]".
            StringBuilder sb = new StringBuilder("[");
            if (sendUserId != null) sb.Append("sendUserId:" + sendUserId + ",");
            if (msgContent != null) sb.Append("msgContent:" + msgContent + ",");
            sb.Append("createTime:" + createTime + ",");
            sb.Append("]");
            return sb.ToString();
        }

    }
}
