/*
 * Registers the player with the server. write sends the user id as a length-prefixed UTF-8 string
 * followed by the gang id as an int, and read takes them back in that order.
 * ServerManager.registMyData builds this message after rejecting a null or empty user id or a zero
 * gang id. The answer arrives as a ResCurrencyCodeMessage whose msgId is 102101.
 */
using System;
using System.Text;
using Network.Msg;

namespace Network.Msg
{
    public class ReqRegistPlayerMessage : Message
    {
        public const String MSGTYPE = "CS";
        /// <summary>
        /// ServerManager compares ResCurrencyCodeMessage.getMsgId against this value to pick out
        /// the registration reply.
        /// </summary>
        public const int MSGID = 102101;
        private String userId;
        private int gangId;

        public override bool write(ByteBuffer buf)
        {
            try
            {
                this.writeString(buf, userId);
                // Written after the string, so read must take the string first.
                this.writeInt(buf, gangId);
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
                this.userId = this.readString(buf);
                this.gangId = this.readInt(buf);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                return false;
            }
            return true;
        }
        public String getUserId()
        {
            return userId;
        }

        public void setUserId(String userId)
        {
            this.userId = userId;
        }
        public int getGangId()
        {
            return gangId;
        }

        public void setGangId(int gangId)
        {
            this.gangId = gangId;
        }
        public override int getId()
        {
            return MSGID;
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder("[");
            if (userId != null) sb.Append("userId:" + userId + ",");
            sb.Append("gangId:" + gangId + ",");
            sb.Append("]");
            return sb.ToString();
        }

        public override String getQueue() { return null; }
        public override String getServer() { return "server"; }

    }
}
