/*
 * Client for the player mail service. PlayerLoginMail has to succeed first. It registers the role
 * with the mail server and, if the account still has that role, stores a PlayerInfo in current and
 * starts a repeating sync that refreshes the new-mail count. Every other Player* call goes through
 * GetCurrentLoginInfo, which rejects the call unless current belongs to the account's current
 * role. Those calls send the stored playerID and serverID together with the account token. An
 * account change clears current and stops the timer, so mail must be logged into again. Changes to
 * the count are broadcast to IMailListener instances.
 */
using System;
using System.Collections.Generic;
using FENNERA.LitJson;
using UnityEngine;
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    class MailExecutor : SGSingleton<MailExecutor>, AccountExecutor.Listener, Priority
    {
        private static readonly string TAG = "MailExecutor";

        /// <summary>
        /// The mail session for one role. newMailCount holds the last count received from a sync.
        /// </summary>
        private class PlayerInfo
        {
            public string playerID;
            public string serverID;
            public Language lang;
            public int newMailCount;
        }

        /// <summary>
        /// Holds the id returned by SGTimer.SetInterval, or null when no sync is running; the id is
        /// needed to clear the interval.
        /// </summary>
        private string timer;

        /// <summary>
        /// A null value means no role is logged into mail. NewMailCount then reads 0 and ignores
        /// writes.
        /// </summary>
        private PlayerInfo current;

        /// <summary>
        /// Preserve keeps this method from being stripped by Unity's code stripping. Init
        /// subscribes to account changes, which is what lets OnAccountDidChange reset the session.
        /// </summary>
        [Preserve]
        protected override void Init()
        {
            AccountExecutor.RegisterListener(this);
        }

        public string ModuleName => "MailExecutor";


        public int Priority => 1;

        /// <summary>
        /// Drops the session and stops polling, so a sync cannot run for the old role. Listeners
        /// are not told that the count now reads 0.
        /// </summary>
        public void OnAccountDidChange(AccountInfo newInfo, AccountInfo oldInfo)
        {
            current = null;
            if (timer != null)
            {
                SGTimer.ClearTimer(timer);
                timer = null;
            }
        }


        /// <summary>
        /// Clears any running interval first, so repeated logins do not stack several polling
        /// timers.
        /// </summary>
        private void SyncMail(Dictionary<string, ulong> intMatcher, Dictionary<string, string> strMatcher)
        {
            if (timer != null)
            {
                SGTimer.ClearTimer(timer);
                timer = null;
            }

            timer = SGTimer.SetInterval(key =>
            {
                // A failed sync is only logged, and the count keeps its previous value. The
                // matchers captured here are null when the sync is started from PlayerLoginMail,
                // so they are left out of the request body.
                PlayerSyncMail(intMatcher, strMatcher).WhenComplete((res, err) =>
                {
                    if (err != null)
                    {
                        SGLog.Warning(TAG, "PlayerSyncMail err:" + err);                        
                    }
                    else
                    {
                        NewMailCount = res;
                        SGLog.Info(TAG, "PlayerSyncMail num:" + NewMailCount);
                    }
                });
            }, 0, 60000);
        }


        /// <summary>
        /// The setter does nothing without a session and does not notify when the value is
        /// unchanged. For example, with a count of 3, a sync returning 3 fires no event, while a
        /// sync returning 5 stores 5 and calls OnNewMailCount(5) on every listener.
        /// </summary>
        public static int NewMailCount
        {
            get { return Instance.current?.newMailCount ?? 0; }
            set
            {
                if (Instance.current != null)
                {
                    if (Instance.current.newMailCount == value)
                        return;

                    Instance.current.newMailCount = value;
                    Instance.ListenerExecutor.ExecuteConcurrencyAll(item => item.OnNewMailCount(value));
                }
            }
        }

        private ListenerExecutor<IMailListener> ListenerExecutor = new ListenerExecutor<IMailListener>();


        public static void RegisterListener(IMailListener mailListener)
        {
            Instance.ListenerExecutor.Register(mailListener);
        }

        public static void RemoveListener(IMailListener mailListener)
        {
            Instance.ListenerExecutor.UnRegister(mailListener);
        }


        /// <summary>
        /// lang is sent as its enum name through ToString.
        /// </summary>
        public static SGPromise<string> PlayerLoginMail(string serverID, Language lang)
        {
            return AccountExecutor.AccountInfoPromise.Then(account =>
            {
                var playerID = account.roleInfo.roleId;
                var body = new Dictionary<string, object>()
                {
                    { "appID", SettingExecutor.AppId },
                    { "playerID", playerID },
                    { "serverID", serverID },
                    { "lang", lang.ToString() },
                };


                return SGHttp.Post_Promise(new SGHttpRequest<string>.Builder()
                        .Url(SettingExecutor.ServerUrl + "/mail/player/login")
                        .AddHeader("X-User-Token", account.token)
                        .Body(JsonMapper.ToJson(body))
                        .Build())
                    .WhenSuccess(res =>
                    {
                        // The account may have switched roles while the request was in flight. If
                        // it has, the reply does not open a session, which keeps current tied to
                        // the role that is signed in now.
                        if (AccountExecutor.AccountInfo?.roleInfo?.roleId == playerID)
                        {
                            Instance.current = new PlayerInfo()
                            {
                                playerID = playerID,
                                serverID = serverID,
                                lang = lang,
                                newMailCount = 0
                            };

                            // Starts polling with no matchers, so each sync sends only appID,
                            // playerID and serverID.
                            Instance.SyncMail(null, null);
                        }
                    });
            });
        }


        /// <summary>
        /// In the result, x carries the account token and y carries the stored session, as built
        /// below. A role mismatch, or a missing session, throws SGException instead of sending any
        /// request.
        /// </summary>
        private static SGPromise<Tuple<string, PlayerInfo>> GetCurrentLoginInfo()
        {
            return AccountExecutor.AccountInfoPromise.Then(account =>
            {
                var roleId = account.roleInfo.roleId;
                if (Instance.current?.playerID != roleId)
                {
                    throw new SGException("the current character is not logged into the email system");
                }


                return new Tuple<string, PlayerInfo>(account.token,Instance.current);
            });
        }

        /// <summary>
        /// Resolves to the reply's newMailCount value, read with SGTools.GetIntValue; the SyncMail
        /// timer then stores it in NewMailCount.
        /// </summary>
        private static SGPromise<int> PlayerSyncMail(
            Dictionary<string, ulong> intMatcher = null,
            Dictionary<string, string> strMatcher = null)
        {
            return GetCurrentLoginInfo().Then(res =>
            {
                var body = new Dictionary<string, object>()
                {
                    { "appID", SettingExecutor.AppId },
                    { "playerID", res.y.playerID },
                    { "serverID", res.y.serverID },
                };

                if (intMatcher != null)
                    body.Add("intMatcher", intMatcher);
                if (strMatcher != null)
                    body.Add("strMatcher", strMatcher);


                return SGHttp.Post_Promise(new SGHttpRequest<JsonData>.Builder()
                    .Url(SettingExecutor.ServerUrl + "/mail/player/sync")
                    .AddHeader("X-User-Token", res.x)
                    .Body(JsonMapper.ToJson(body))
                    .Build());
            }).Then(res => SGTools.GetIntValue(res, "newMailCount"));
        }

        /// <summary>
        /// latestMailID and limit are sent as given to select the page. Headers missing from the
        /// reply are replaced with an empty array.
        /// </summary>
        public static SGPromise<ListMailReply> PlayerListMail(long latestMailID, int limit)
        {
            return GetCurrentLoginInfo().Then(res =>
            {
                var body = new Dictionary<string, object>()
                {
                    { "appID", SettingExecutor.AppId },
                    { "playerID", res.y.playerID },
                    { "serverID", res.y.serverID },
                    { "latestMailID", latestMailID },
                    { "limit", limit },
                };
                return SGHttp.Post_Promise(new SGHttpRequest<ListMailReply>.Builder()
                    .Url(SettingExecutor.ServerUrl + "/mail/player/list")
                    .AddHeader("X-User-Token", res.x)
                    .Body(JsonMapper.ToJson(body))
                    .Build());
            }).Then(res =>
            {
                res.headers = res.headers ?? new MailHeader[] { };
                return res;
            });
        }

        /// <summary>
        /// The mailIDs are sent exactly as given. There is no all fallback here, unlike the read,
        /// remove and claim calls.
        /// </summary>
        public static SGPromise<GetMailReply> PlayerGetMail(long[] mailIDs)
        {
            return GetCurrentLoginInfo().Then(res =>
            {
                var body = new Dictionary<string, object>()
                {
                    { "appID", SettingExecutor.AppId },
                    { "playerID", res.y.playerID },
                    { "serverID", res.y.serverID },
                    { "mailIDs", mailIDs },
                };
                return SGHttp.Post_Promise(new SGHttpRequest<GetMailReply>.Builder()
                    .Url(SettingExecutor.ServerUrl + "/mail/player/get")
                    .AddHeader("X-User-Token", res.x)
                    .Body(JsonMapper.ToJson(body))
                    .Build());
            });
        }

        public static SGPromise<ReadMailReply> PlayerReadMail(long[] mailIDs = null)
        {
            return GetCurrentLoginInfo().Then(res =>
            {
                var body = new Dictionary<string, object>()
                {
                    { "appID", SettingExecutor.AppId },
                    { "playerID", res.y.playerID },
                    { "serverID", res.y.serverID },
                };

                // A null or empty array sends all: true instead of a list. Calling with new
                // long[0] therefore marks every mail as read, not none.
                if (mailIDs == null || mailIDs.Length == 0)
                {
                    body.Add("all", true);
                }
                else
                {
                    body.Add("mailIDs", mailIDs);
                }


                return SGHttp.Post_Promise(new SGHttpRequest<ReadMailReply>.Builder()
                    .Url(SettingExecutor.ServerUrl + "/mail/player/read")
                    .AddHeader("X-User-Token", res.x)
                    .Body(JsonMapper.ToJson(body))
                    .Build());
            });
        }

        public static SGPromise<RemoveMailReply> PlayerRemoveMail(long[] mailIDs = null)
        {
            return GetCurrentLoginInfo().Then(res =>
            {
                var body = new Dictionary<string, object>()
                {
                    { "appID", SettingExecutor.AppId },
                    { "playerID", res.y.playerID },
                    { "serverID", res.y.serverID },
                };

                // The same rule applies here: null or empty mailIDs sends all: true and asks the
                // server to remove every mail.
                if (mailIDs == null || mailIDs.Length == 0)
                {
                    body.Add("all", true);
                }
                else
                {
                    body.Add("mailIDs", mailIDs);
                }


                return SGHttp.Post_Promise(new SGHttpRequest<RemoveMailReply>.Builder()
                    .Url(SettingExecutor.ServerUrl + "/mail/player/remove")
                    .AddHeader("X-User-Token", res.x)
                    .Body(JsonMapper.ToJson(body))
                    .Build());
            });
        }

        public static SGPromise<ClaimMailReply> PlayerClaimMail(long[] mailIDs = null)
        {
            return GetCurrentLoginInfo().Then(res =>
            {
                var body = new Dictionary<string, object>()
                {
                    { "appID", SettingExecutor.AppId },
                    { "playerID", res.y.playerID },
                    { "serverID", res.y.serverID },
                };

                // Null or empty mailIDs sends all: true, so the claim covers all mail rather than
                // none.
                if (mailIDs == null || mailIDs.Length == 0)
                {
                    body.Add("all", true);
                }
                else
                {
                    body.Add("mailIDs", mailIDs);
                }


                return SGHttp.Post_Promise(new SGHttpRequest<ClaimMailReply>.Builder()
                    .Url(SettingExecutor.ServerUrl + "/mail/player/claim")
                    .AddHeader("X-User-Token", res.x)
                    .Body(JsonMapper.ToJson(body))
                    .Build());
            });
        }
    }
}
