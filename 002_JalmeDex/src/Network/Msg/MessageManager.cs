/*
 * Maps numeric message ids to class names and builds empty message objects by reflection, so that
 * read can then fill them. For example, id 102202 creates a ResHeartMessage. One shared instance
 * is created when the class loads, with five ids registered.
 */
using System;
using System.Collections;

namespace Network.Msg
{
    public class MessageManager
    {
        private Hashtable id2message = new Hashtable();

        private static MessageManager instance = new MessageManager();

        public static MessageManager getInstance()
        {
            return instance;
        }

        private MessageManager()
        {
            this.register(101201, "Network.Msg.ResChatMessageMessage");
            this.register(101203, "Network.Msg.ResChatMsgsMessage");
            this.register(101202, "Network.Msg.ResSynGangOnlineMessage");
            this.register(102201, "Network.Msg.ResCurrencyCodeMessage");
            this.register(102202, "Network.Msg.ResHeartMessage");


        }

        public void register(int id, string messageClass)
        {
            // Hashtable.Add throws ArgumentException if the id is already registered.
            this.id2message.Add(id, messageClass);
        }

        public Message createMessage(int id)
        {
            // The Hashtable indexer yields null for an unknown id, so such ids return null here.
            String className = (String)this.id2message[id];
            if (className == null)
            {
                return null;
            }

            Message msg = null;
            try
            {
                // Type.GetType looks in the calling assembly and needs the namespace-qualified
                // name. An unresolved name gives null, CreateInstance then throws, and the error
                // is logged before null is returned.
                msg = (Message)Activator.CreateInstance(Type.GetType(className));
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e);
            }
            return msg;
        }
    }
}
