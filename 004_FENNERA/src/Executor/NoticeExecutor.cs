/*
 * Fetches the announcement list for the current app version. It first waits for the account info
 * promise to get a user token, then posts the version to the notice endpoint with that token in a
 * header. It returns only the notices that have content.
 */
using System.Collections.Generic;
using System.Linq;
using FENNERA.LitJson;

namespace FENNERA.Executor
{
    /**
     * 公告接口
     * */
    public class NoticeExecutor : SGSingleton<NoticeExecutor>
    {

        public static SGPromise<NoticeItem[]> GetNotices()
        {
            // Chaining on AccountInfoPromise delays the request until an account token exists.
            return AccountExecutor.AccountInfoPromise.Then(res =>
        {
            Dictionary<string, object> requestParams = new Dictionary<string, object>();
            requestParams.Add("version", SystemExecutor.AppVersion);

            return SGHttp.Post_Promise<JsonData>(
                    new SGHttpRequest<JsonData>.Builder()
                    .Url(SettingExecutor.ServerUrl + "/notice/user/list")
                    .AddHeader("X-User-Token", res.token)
                    .Body(JsonMapper.ToJson(requestParams))
                    .Build()
                    );
        }, true).Then(res =>
        {
            SGLog.Info("NoticeExecutor", res.ToJson());

            // A missing "notices" key yields an empty array. Items whose contents are null or
            // empty are dropped, so callers never get blank notices.
            return SGTools.GetValue<NoticeItem[]>(res, "notices", new NoticeItem[0]).Where(item => item.contents != null && item.contents.Length > 0).ToArray();
        }, true);
        }
    }
}
