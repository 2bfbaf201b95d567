/*
 * WeChat login through the FENNERA channel SDK. The user's unionId becomes the SDKUserInfo id,
 * which goes to OnLoginSwitch when switching or to onLoginSuccess for binding. The same lock and
 * unlock steps as the other channels are used.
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
    public class Login_WeiXin : Login_Base
    {
        /// <summary>
        /// The empty override keeps the base behaviour of doing nothing at platform init.
        /// </summary>
        public override void InitPlatform()
        {
        }

        public override void LoginPlatform(Action<int> onOk, Action onFail, bool isSwitch = false)
        {
            Ex.log("微信的 login");
            Game_GlbFunc.screenLock(Ex.local("ui_msg_thirdAccount_check"), true, eScreenLock.msgBlink, string.Empty);

            // Appending the unlock to onFail means the SDK fail branch releases the screen after
            // the caller's handler.
            onFail += delegate ()
            {
                Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
            };

            FENNERA.FENNERA.ChannelLogin.Login(AccountChannel.wechat, new Callback<FENNERA.UserInfo>
            {
                success = delegate (FENNERA.UserInfo res)
                {
                    Ex.log(res);
                    SDKUserInfo info = new SDKUserInfo();
                    // unionId is the id, as in Login_TapTap; email is left empty.
                    info.Id = res.unionId;
                    info.Name = res.name;
                    info.Email = "";
                    // Switching unlocks first since checkSwitchRoles relocks. Binding adds the
                    // unlock to onOk, run after the bind result.
                    if (isSwitch)
                    {
                        Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
                        OnLoginSwitch(ChannelType.WeiXin, info, onOk);
                    }
                    else
                    {
                        onOk += delegate (int res2)
                        {
                            Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
                        };
                        onLoginSuccess(ChannelType.WeiXin, info, onOk);
                    }
                },
                fail = delegate (SGError err)
                {
                    onFail?.Invoke();
                    // A null errMsg is logged as an empty string.
                    Ex_DataNetOp.SendGameLog(LogTag.Error, "微信登录失败", err.errMsg ?? "", LogScene.None, LogSourceType.None, null, false);
                }
            });
        }
    }
}
