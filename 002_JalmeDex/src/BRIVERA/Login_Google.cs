/*
 * Google login through the FENNERA channel SDK. The returned user becomes an SDKUserInfo, which
 * goes to OnLoginSwitch when switching accounts or to onLoginSuccess for binding. Screen unlocking
 * is added to both callbacks.
 */
using System;
using CommonCode;
using DataNet;
using FENNERA;
using JalmeDex;
using UnityEngine;
using Ex = JalmeDex.Ex;


namespace BRIVERA
{
    public class Login_Google : Login_Base
    {
        public override void LoginPlatform(Action<int> onOk, Action onFail, bool isSwitch = false)
        {
            Ex.log("Google 的 login");
            Game_GlbFunc.screenLock(Ex.local("ui_msg_thirdAccount_check"), true, eScreenLock.msgBlink, string.Empty);

            // Appending the unlock to onFail means any later onFail call, such as the SDK fail
            // branch, also releases the screen after the caller's own handler.
            onFail += delegate ()
            {
                Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
            };

            FENNERA.FENNERA.ChannelLogin.Login(AccountChannel.google, new Callback<FENNERA.UserInfo>
            {
                success = delegate (FENNERA.UserInfo res)
                {
                    Ex.log(res);
                    SDKUserInfo info = new SDKUserInfo();
                    // The SDK uid is used as the account id, with an empty email.
                    info.Id = res.uid;
                    info.Name = res.name;
                    info.Email = "";
                    // When switching, the screen is unlocked first because checkSwitchRoles locks
                    // it again. Otherwise the unlock is added to onOk so it runs once the bind
                    // result arrives.
                    if (isSwitch)
                    {
                        Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
                        OnLoginSwitch(ChannelType.Google, info, onOk);
                    }
                    else
                    {
                        onOk += delegate (int res2)
                        {
                            Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
                        };
                        onLoginSuccess(ChannelType.Google, info, onOk);
                    }
                },
                fail = delegate (SGError err)
                {
                    // The failure calls onFail and then logs the SDK errMsg to the game log.
                    onFail?.Invoke();
                    Ex_DataNetOp.SendGameLog(LogTag.Error, "Google登录失败", "非TapException => " + err.errMsg, LogScene.None, LogSourceType.None, null, false);
                }
            });
        }
    }
}
