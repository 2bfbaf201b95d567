/*
 * Generic result reply, id 102201. It holds a byte code, the int id of the request it reports on,
 * and an error text, read and written in that order. ServerManager treats code 0 as success and
 * acts only when msgId is 102101, passing the code to its registration callback.
 */
using System;
using System.Text;
using Network.Msg;

namespace Network.Msg
{
    public class ResCurrencyCodeMessage : Message
    {
        public const String MSGTYPE = "SC";
        public const int MSGID = 102201;
        /// <summary>
        /// A single byte, so values run 0 to 255; ServerManager counts 0 as success and any other
        /// value as failure.
        /// </summary>
        private byte code;
        /// <summary>
        /// Distinct from getId: this is the id of the request being answered, e.g. 102101 for
        /// ReqRegistPlayerMessage.
        /// </summary>
        private int msgId;
        private String errorContent;

        public override bool write(ByteBuffer buf)
        {
            try
            {
                this.writeByte(buf, code);
                this.writeInt(buf, msgId);
                this.writeString(buf, errorContent);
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
                this.code = this.readByte(buf);
                this.msgId = this.readInt(buf);
                this.errorContent = this.readString(buf);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                return false;
            }
            return true;
        }
        public byte getCode()
        {
            return code;
        }

        public void setCode(byte code)
        {
            this.code = code;
        }
        public int getMsgId()
        {
            return msgId;
        }

        public void setMsgId(int msgId)
        {
            this.msgId = msgId;
        }
        public String getErrorContent()
        {
            return errorContent;
        }

        public void setErrorContent(String errorContent)
        {
            this.errorContent = errorContent;
        }
        public override int getId()
        {
            return MSGID;
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder("[");
            sb.Append("code:" + code + ",");
            sb.Append("msgId:" + msgId + ",");
            // errorContent is omitted from the text when null, e.g. "[code:0,msgId:102101,]".
            if (errorContent != null) sb.Append("errorContent:" + errorContent + ",");
            sb.Append("]");
            return sb.ToString();
        }

        public override String getQueue() { return null; }
        /// <summary>
        /// The server name is "server", the same as for the registration request.
        /// </summary>
        public override String getServer() { return "server"; }

    }
}
