/*
 * Redeems a gift code for the current account and notifies listeners on success. An empty code is
 * rejected at once. Otherwise the flow waits for account info, builds a request carrying the user
 * token, and posts it. The server's numeric result is then mapped to a reward string or to a
 * localized SGException with a fixed error code. Only on success are all registered listeners
 * called with the code.
 */
using System.Collections.Generic;
using FENNERA.LitJson;

namespace FENNERA.Executor
{
    /**
     * 兑换码接口
     * */
    public class RedeemCodeExecutor : SingletonExecutor<RedeemCodeExecutor, RedeemCodeExecutor.Listener>
    {
        /**
         * 兑换码监听回调
         * */
        public interface Listener : Priority
        {
            void OnRedeemCodeSuccess(string code);
        }

        public static void RegisterListener(Listener listener)
        {
            SGSingleton<RedeemCodeExecutor>.Instance.Register(listener);
        }

        public static void RemoveListener(Listener listener)
        {
            SGSingleton<RedeemCodeExecutor>.Instance.UnRegister(listener);
        }

        //////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////

        public static SGPromise<string> Redeem(string redeemCode)
        {
            // Rejects before any network work, so listeners are never told about a null or empty
            // code.
            if (string.IsNullOrEmpty(redeemCode)) { return SGPromise<string>.Reject(new SGException("redeem code is null or empty")); }
            // The first step only builds the request. The next Then passes it to
            // SGHttp.Post_Promise, which performs the post.
            return AccountExecutor.AccountInfoPromise.Then(account =>
        {
            Dictionary<string, object> requestParams = new Dictionary<string, object>();
            requestParams.Add("code", redeemCode);

            SGHttpRequest<JsonData> argparams = new SGHttpRequest<JsonData>.Builder()
                        .Url(SettingExecutor.ServerUrl + "/redeemcode/user/code/redeem")
                        .AddHeader("X-User-Token", account.token)
                        .Body(JsonMapper.ToJson(requestParams))
                        .Build();
            return argparams;
        }, true).Then(SGHttp.Post_Promise, true)
         .Then(res =>
         {
             // Result codes map as follows: 0 means success, and 1 to 5 mean not found, already
             // claimed by this user, claimed by someone else, expired, and use count exhausted.
             // Each failure carries its own 13xx code for the caller.
             int result = SGTools.GetIntValue(res, "result");

             if (result == 0)// OK
             {
                 // The reward is read from the nested "code" object and falls back to an empty
                 // string when missing.
                 return SGTools.GetStringValue(SGTools.GetObjJsonData(res, "code"), "reward", "");
             }
             else if (result == 1)
             {
                 throw new SGException("1304", LanguageExecutor.GetString("RedeemCode_Not_Exist"));
             }
             else if (result == 2)
             {
                 throw new SGException("1302", LanguageExecutor.GetString("RedeemCode_Had_Claimed"));
             }
             else if (result == 3)
             {
                 throw new SGException("1305", LanguageExecutor.GetString("RedeemCode_Other_Claimed"));
             }
             else if (result == 4)
             {
                 throw new SGException("1303", LanguageExecutor.GetString("RedeemCode_Had_Expired"));
             }
             else if (result == 5)
             {
                 throw new SGException("1301", LanguageExecutor.GetString("RedeemCode_Count_Used_Up"));
             }
             else
             {
                 // Unknown result values still fail, with the raw number in the message.
                 throw new SGException("result == " + result);
             }
         }, true).WhenSuccess((res) =>
         {
             // Runs only after the result has been checked. Every listener receives the code that
             // was submitted, not the reward string.
             SGSingleton<RedeemCodeExecutor>.Instance.ExecuteConcurrencyAll((listener)=> {
                 listener.OnRedeemCodeSuccess(redeemCode);
             });
         }, true);
        }
    }
}
