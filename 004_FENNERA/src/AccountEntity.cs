/*
 * Holds an account's uid and channel as two public string fields.
 */
namespace FENNERA
{
    public class AccountEntity
    {
        public string uid;
        public string channel;
    }
}
