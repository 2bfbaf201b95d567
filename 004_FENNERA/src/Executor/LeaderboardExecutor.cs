/*
 * Wraps the leaderboard server endpoints as promise chains that keep no state between calls. Each
 * public method waits for AccountExecutor.AccountInfoPromise, builds a JSON body that always
 * carries SettingExecutor.AppId plus call-specific fields, sends the account token in the
 * X-User-Token header, and posts to a path under serverUrl. Some methods reshape the reply before
 * returning it. Two pull a nested object out of raw JsonData and resolve to null when it is
 * absent. Two replace a missing array with an empty one so callers can iterate without null
 * checks.
 */
using System.Collections.Generic;
using FENNERA;
using FENNERA.LitJson;
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    public class LeaderboardExecutor : SGSingleton<NoticeExecutor>
    {
        static readonly string TAG = "LeaderboardExecutor";

        /// <summary>
        /// Rebuilt on every access, so a change to SettingExecutor.ServerUrl applies to the next
        /// request. Every endpoint below is this base plus a fixed suffix, such as "/leaderboard"
        /// followed by "/ban/get".
        /// </summary>
        private static string serverUrl
        {
            get { return SettingExecutor.ServerUrl + "/leaderboard"; }
        }

        /// <summary>
        /// Asks about the ban state of the signed-in role only; no uid parameter is accepted.
        /// </summary>
        public static SGPromise<LBBanDetail> GetBanState()
        {
            return AccountExecutor.AccountInfoPromise
                .Then(account =>
                {
                    var body = new Dictionary<string, object>()
                    {
                        { "appID", SettingExecutor.AppId },
                        { "uid", account.roleInfo.roleId },
                    };
                    // The reply is read as raw JsonData because only its "detail" member is
                    // wanted, not the whole envelope.
                    return new SGHttpRequest<JsonData>.Builder()
                        .Url(serverUrl + "/ban/get")
                        .AddHeader("X-User-Token", account.token)
                        .Body(JsonMapper.ToJson(body))
                        .Build();
                })
                .Then(SGHttp.Post_Promise<JsonData>)
                .Then(jsonData =>
                {
                    // If "detail" is missing, the promise resolves to null rather than failing.
                    // Otherwise the subtree is serialized back to a string and parsed again, which
                    // is how it is mapped onto LBBanDetail.
                    var json = SGTools.GetObjJsonData(jsonData, "detail");
                    return json == null ? null : JsonMapper.ToObject<LBBanDetail>(JsonMapper.ToJson(json));
                });
        }

        /// <summary>
        /// Unlike the ban and report-limit calls, the reply maps directly onto LBDetail with no
        /// unwrapping step.
        /// </summary>
        public static SGPromise<LBDetail> GetLeaderboardDetail(string lbId)
        {
            return AccountExecutor.AccountInfoPromise
                .Then(account =>
                {
                    var body = new Dictionary<string, object>()
                    {
                        { "appID", SettingExecutor.AppId },
                        { "id", lbId },
                    };
                    return new SGHttpRequest<LBDetail>.Builder()
                        .Url(serverUrl + "/ask")
                        .AddHeader("X-User-Token", account.token)
                        .Body(JsonMapper.ToJson(body))
                        .Build();
                })
                .Then(SGHttp.Post_Promise<LBDetail>);
        }

        public static SGPromise<LBDetail[]> GetAllLeaderboardDetail()
        {
            return AccountExecutor.AccountInfoPromise
                .Then(account =>
                {
                    var body = new Dictionary<string, object>()
                    {
                        { "appID", SettingExecutor.AppId },
                    };
                    // The server wraps the array under a "list" key. The last step returns an
                    // empty array when that key is missing or holds null, so this promise never
                    // yields a null array.
                    return new SGHttpRequest<Dictionary<string, LBDetail[]>>.Builder()
                        .Url(serverUrl + "/app/all")
                        .AddHeader("X-User-Token", account.token)
                        .Body(JsonMapper.ToJson(body))
                        .Build();
                })
                .Then(SGHttp.Post_Promise)
                .Then(result => result.ContainsKey("list") ? (result["list"] ?? new LBDetail[0]) : new LBDetail[0]);
        }

        /// <summary>
        /// Reads one page of a ranking: offset is where the page starts and limit is how many
        /// entries it holds. subId goes with lbId to pick the board.
        /// </summary>
        public static SGPromise<LBListReply> GetRankMembers(string lbId, long subId, uint offset, uint limit,
            bool queryCaller)
        {
            return AccountExecutor.AccountInfoPromise
                .Then(account =>
                {
                    var body = new Dictionary<string, object>()
                    {
                        { "appID", SettingExecutor.AppId },
                        { "id", lbId },
                        { "subId", subId },
                        { "offset", offset },
                        { "limit", limit },
                    };
                    // callerUid is added only when queryCaller is true; otherwise the key is
                    // absent from the body, not sent as null.
                    if (queryCaller)
                    {
                        body.Add("callerUid", account.roleInfo.roleId);
                    }

                    return new SGHttpRequest<LBListReply>.Builder()
                        .Url(serverUrl + "/list")
                        .AddHeader("X-User-Token", account.token)
                        .Body(JsonMapper.ToJson(body))
                        .Build();
                })
                .Then(SGHttp.Post_Promise)
                .Then(res =>
                {
                    // A reply without members gets an empty array, so callers can loop over
                    // res.members directly.
                    res.members = res.members ?? new LBMember[] { };
                    return res;
                });
        }

        public static SGPromise<LBMemberReply> GetMember(string lbId, long subId, string uid)
        {
            return AccountExecutor.AccountInfoPromise
                .Then(account =>
                {
                    // A null uid falls back to the signed-in role's id, so GetMember(lb, sub,
                    // null) reads the caller's own entry.
                    var body = new Dictionary<string, object>()
                    {
                        { "appID", SettingExecutor.AppId },
                        { "id", lbId },
                        { "subId", subId },
                        { "uid", uid ?? account.roleInfo.roleId },
                    };
                    return new SGHttpRequest<LBMemberReply>.Builder()
                        .Url(serverUrl + "/score/get")
                        .AddHeader("X-User-Token", account.token)
                        .Body(JsonMapper.ToJson(body))
                        .Build();
                })
                .Then(SGHttp.Post_Promise);
        }

        /// <summary>
        /// Posts to the member-info endpoint but keeps only its "reportLimit" object. It resolves
        /// to null when that object is missing, using the same re-serialize step as GetBanState.
        /// </summary>
        public static SGPromise<LBReportLimit> GetReportLimit(string lbId)
        {
            return AccountExecutor.AccountInfoPromise
                .Then(account =>
                {
                    var body = new Dictionary<string, object>()
                    {
                        { "appID", SettingExecutor.AppId },
                        { "id", lbId },
                        { "uid", account.roleInfo.roleId },
                    };
                    return new SGHttpRequest<JsonData>.Builder()
                        .Url(serverUrl + "/member/info")
                        .AddHeader("X-User-Token", account.token)
                        .Body(JsonMapper.ToJson(body))
                        .Build();
                })
                .Then(SGHttp.Post_Promise)
                .Then(jsonData =>
                {
                    var json = SGTools.GetObjJsonData(jsonData, "reportLimit");
                    return json == null ? null : JsonMapper.ToObject<LBReportLimit>(JsonMapper.ToJson(json));
                });
        }

        /// <summary>
        /// Sends an absolute score for the signed-in role. The attachment key is always present,
        /// even when attachment is null, unlike UpdateMember.
        /// </summary>
        public static SGPromise<LBMemberReply> SetMember(string lbId, long subId, long score, string attachment)
        {
            return AccountExecutor.AccountInfoPromise
                .Then(account =>
                {
                    var body = new Dictionary<string, object>()
                    {
                        { "appID", SettingExecutor.AppId },
                        { "id", lbId },
                        { "subId", subId },
                        { "uid", account.roleInfo.roleId },
                        { "score", score },
                        { "attachment", attachment },
                    };
                    return new SGHttpRequest<LBMemberReply>.Builder()
                        .Url(serverUrl + "/score/set")
                        .AddHeader("X-User-Token", account.token)
                        .Body(JsonMapper.ToJson(body))
                        .Build();
                })
                .Then(SGHttp.Post_Promise);
        }

        /// <summary>
        /// Sends a delta in incr, not a final score, for the signed-in role. The attachment key is
        /// left out entirely when attachment is null.
        /// </summary>
        public static SGPromise<LBMemberReply> UpdateMember(string lbId, long subId, long incr, string attachment)
        {
            return AccountExecutor.AccountInfoPromise
                .Then(account =>
                {
                    var body = new Dictionary<string, object>()
                    {
                        { "appID", SettingExecutor.AppId },
                        { "id", lbId },
                        { "subId", subId },
                        { "uid", account.roleInfo.roleId },
                        { "incr", incr },
                    };
                    if (attachment != null)
                        body.Add("attachment", attachment);

                    // Logs the exact body about to be sent; the same dictionary is serialized
                    // again for the request.
                    SGLog.Info(TAG, "GetMember.UpdateMember:" + JsonMapper.ToJson(body));
                    return new SGHttpRequest<LBMemberReply>.Builder()
                        .Url(serverUrl + "/score/incr")
                        .AddHeader("X-User-Token", account.token)
                        .Body(JsonMapper.ToJson(body))
                        .Build();
                })
                .Then(SGHttp.Post_Promise);
        }
    }
}
