/*
 * Two static counters each return their next value on every call, so the first ID from each is 1.
 */
namespace Shimmer
{
    public class GlobalClientID
    {
        private static long _id;
        public static long GetID()
        {
            return ++_id;
        }
    }

    public class GlobalServerMsgID
    {
        static uint _id;
        public static uint GetID()
        {
            return ++_id;
        }
    }
}
