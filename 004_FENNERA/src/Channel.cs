/*
 * Lists the account channels with fixed integer values, and declares the callbacks for channel
 * login and logout results.
 */
namespace FENNERA
{
    public enum AccountChannel
    {
        facebook = 1,
        google = 2,
        apple = 3,
        taptap = 4,
        wechat = 5,
        douyin = 6,
        biliGame = 7,
        hykb = 8,
        mini_douyin = 9,
        mini_wx = 10,
        mini_kuaishou = 11,
        playstore = 12,
        steam = 13,
        douyinv2 = 14,
    }

    public interface ChannelLoginListener
    {
        void OnChannelLoginSuccess(UserInfo result);

        void OnChannelLoginFail(string errmsg);

        void OnChannelLogoutSuccess(AccountChannel channel);

        void OnChannelLogoutFail(string errmsg);
    }
}
