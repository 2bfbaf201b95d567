/*
 * TapTap login through the FENNERA channel SDK. It follows the same steps as the other channel
 * logins. The SDK user's unionId becomes the account id, and the user goes to OnLoginSwitch or
 * onLoginSuccess, with screen unlocking added to both callbacks.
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
    public class Login_TapTap : Login_Base
    {
        public override void LoginPlatform(Action<int> onOk, Action onFail, bool isSwitch = false)
        {
            Ex.log("Taptap 的 login");
            Game_GlbFunc.screenLock(Ex.local("ui_msg_thirdAccount_check"), true, eScreenLock.msgBlink, string.Empty);

            // The unlock is appended to onFail, so a failure also clears the lock after the
            // caller's own handler.
            onFail += delegate ()
            {
                Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
            };

            FENNERA.FENNERA.ChannelLogin.Login(AccountChannel.taptap, new Callback<FENNERA.UserInfo>
            {
                success = delegate (FENNERA.UserInfo res)
                {
                    Ex.log(res);
                    SDKUserInfo info = new SDKUserInfo();
                    // The id comes from unionId, not uid as in the Facebook and Google logins.
                    info.Id = res.unionId;
                    info.Name = res.name;
                    info.Email = "";
                    // Switching unlocks now because checkSwitchRoles relocks. Binding adds the
                    // unlock to onOk so it clears when the bind result comes back.
                    if (isSwitch)
                    {
                        Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
                        OnLoginSwitch(ChannelType.TapTap, info, onOk);
                    }
                    else
                    {
                        onOk += delegate (int res2)
                        {
                            Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
                        };
                        onLoginSuccess(ChannelType.TapTap, info, onOk);
                    }
                },
                fail = delegate (SGError err)
                {
                    // onFail runs first, then the SDK errMsg is logged.
                    onFail?.Invoke();
                    Ex_DataNetOp.SendGameLog(LogTag.Error, "TapTap登录失败", "非TapException => " + err.errMsg, LogScene.None, LogSourceType.None, null, false);
                }
            });
        }
    }
}
