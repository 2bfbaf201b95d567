/*
 * Abstract base for every protocol message: it adds a numeric id, a server name and a queue name
 * to Bean's write/read contract, plus sender, recipient and time fields that stay on the object
 * and are left out of every write and read override in this namespace.
 */
using System;
using System.Collections.Generic;

namespace Network.Msg 
{
    public abstract class Message : Bean
    {
        private long sendId;


        /// <summary>
        /// Starts empty, and getToIds hands out this same list, so callers edit it in place;
        /// setToIds replaces the reference outright.
        /// </summary>
        private List<long> toIds = new List<long>();


        private int sendTime;

        public abstract int getId();

        public abstract String getQueue();

        public abstract String getServer();


        public long getSendId()
        {
            return sendId;
        }

        public void setSendId(long sendId)
        {
            this.sendId = sendId;
        }

        public List<long> getToIds()
        {
            return toIds;
        }

        public void setToIds(List<long> toIds)
        {
            this.toIds = toIds;
        }

        public int getSendTime()
        {
            return sendTime;
        }

        public void setSendTime(int sendTime)
        {
            this.sendTime = sendTime;
        }
    }
}
