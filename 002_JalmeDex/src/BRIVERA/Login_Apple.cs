/*
 * Signs the player in through the Apple channel of the FENNERA SDK and shows a screen lock with a
 * check message while the request runs. On success, the SDK's uid and name are packed into an
 * SDKUserInfo with an empty email. That info goes to the base class's switch path or its normal
 * login path. On failure, the caller's handler runs, the lock is released, and an error log is
 * sent.
 */
using System;
using CommonCode;
using FENNERA;
using JalmeDex;


namespace BRIVERA {
    public class Login_Apple : Login_Base {
        public override void LoginPlatform(Action<int> onOk,
            Action onFail, bool isSwitch = false) {
                
            CommonCode.Ex.log("Apple 的 login");
            Game_GlbFunc.screenLock(CommonCode.Ex.local("ui_msg_thirdAccount_check"), true);
            // Delegates are immutable, so += builds a new combined delegate in the captured local.
            // The unlock runs after the caller's own failure handler.
            onFail += () => { Game_GlbFunc.screenLock("", false); };
            FENNERA.FENNERA.ChannelLogin.Login(AccountChannel.apple,
                new Callback<FENNERA.UserInfo>() {
                    success = res => {
                        CommonCode.Ex.log(res);
                        SDKUserInfo info =
                            new SDKUserInfo() {
                                Id = res.uid,
                                Name = res.name,
                                Email = ""
                            };
                        if (isSwitch) {
                            // The switch path drops the lock before handing over to OnLoginSwitch,
                            // so onOk is passed on unchanged.
                            Game_GlbFunc.screenLock("", false);
                            this.OnLoginSwitch(ChannelType.Apple, info, onOk);
                        } else {
                            // In the normal path the unlock is appended to onOk, so the lock stays
                            // up until onLoginSuccess invokes it.
                            onOk += (int res2) => { Game_GlbFunc.screenLock("", false); };
                            this.onLoginSuccess(ChannelType.Apple, info, onOk);
                        }
                    },
                    fail = err => {
                        onFail?.Invoke();
                        JalmeDex.Ex_DataNetOp.SendGameLog(DataNet.LogTag.Error, "Apple登录失败",
                            "SGError => " + err.errMsg);
                    }
                });
        }
    }
}
