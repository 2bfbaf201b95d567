/*
 * Facebook login through the FENNERA channel SDK. The SDK user is turned into an SDKUserInfo and
 * passed either to OnLoginSwitch (isSwitch) or to onLoginSuccess for binding. Screen-unlock
 * handlers are added to both callbacks.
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
    public class Login_Facebook : BRIVERA.Login_Base
    {
        public override void LoginPlatform(Action<int> onOk, Action onFail, bool isSwitch = false)
        {
            Ex.log("facebook 的 login");
            Game_GlbFunc.screenLock(Ex.local("ui_msg_thirdAccount_check"), true, eScreenLock.msgBlink, string.Empty);

            // The unlock is appended to onFail, so it runs after the caller's handler whenever
            // onFail fires, including from the SDK fail branch.
            onFail += delegate ()
            {
                Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
            };

            FENNERA.FENNERA.ChannelLogin.Login(AccountChannel.facebook, new Callback<FENNERA.UserInfo>
            {
                success = delegate (FENNERA.UserInfo res)
                {
                    Ex.log(res);
                    SDKUserInfo info = new SDKUserInfo();
                    // The SDK uid is the id; email is left empty.
                    info.Id = res.uid;
                    info.Name = res.name;
                    info.Email = "";
                    // The switch path unlocks at once, because checkSwitchRoles takes its own
                    // lock. The bind path adds the unlock to onOk so it runs after the bind
                    // result; onLoginSuccess unlocks for result 4 itself.
                    if (isSwitch)
                    {
                        Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
                        OnLoginSwitch(ChannelType.Facebook, info, onOk);
                    }
                    else
                    {
                        onOk += delegate (int res2)
                        {
                            Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
                        };
                        onLoginSuccess(ChannelType.Facebook, info, onOk);
                    }
                },
                fail = delegate (SGError err)
                {
                    // The failure is logged to the game log with the SDK's errMsg.
                    onFail?.Invoke();
                    Ex_DataNetOp.SendGameLog(LogTag.Error, "Facebook登录失败", "非TapException => " + err.errMsg, LogScene.None, LogSourceType.None, null, false);
                }
            });
        }
    }
}
