/*
 * Batch of chat entries, id 101203. The body is a short count followed by that many MsgBean bodies
 * back to back. read builds each entry by reflection through readBean and appends it to msgBeans.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Network.Msg;

namespace Network.Msg
{
    public class ResChatMsgsMessage : Message
    {
        public const String MSGTYPE = "SC";
        public const int MSGID = 101203;
        /// <summary>
        /// read appends without clearing, so reading twice into one object doubles the list.
        /// </summary>
        private List<MsgBean> msgBeans = new List<MsgBean>();


        public override bool write(ByteBuffer buf)
        {
            try
            {
                // The count is cast to short, so more than 32767 entries wrap to a negative value,
                // and read then loops zero times.
                this.writeShort(buf, msgBeans.Count);
                for (var i = 0; i < msgBeans.Count; ++i)
                {
                    this.writeBean(buf, msgBeans[i]);
                }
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
                int msgBeans_size = readShort(buf);
                for (int msgBeans_i = 0; msgBeans_i < msgBeans_size; msgBeans_i++)
                {
                    // The class name must resolve through Type.GetType. An unresolved name throws,
                    // which is logged and makes read return false, with earlier entries already
                    // added.
                    msgBeans.Add((MsgBean)this.readBean(buf, "Network.Msg.MsgBean"));
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                return false;
            }
            return true;
        }

        public List<MsgBean> getMsgBeans()
        {
            return msgBeans;
        }

        public void setMsgBeans(List<MsgBean> msgBeans)
        {
            this.msgBeans = msgBeans;
        }

        public override int getId()
        {
            return MSGID;
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder("[");
            sb.Append("msgBeans:{");
            for (int msgBeans_index = 0; msgBeans_index < msgBeans.Count; msgBeans_index++)
            {
                // Each entry prints through MsgBean.ToString, so two entries give
                // "[msgBeans:{[...],[...],},]".
                sb.Append(msgBeans[msgBeans_index].ToString() + ",");
            }
            sb.Append("},");
            sb.Append("]");
            return sb.ToString();
        }

        public override String getQueue() { return null; }
        public override String getServer() { return "chat"; }
    }
}
