/*
 * Steam login in two forms. AutoLoginThird logs in through the FENNERA account SDK and stores the
 * FENNERA and Steam-bound ids. It then logs into or creates the game account with the token, and
 * only after that registers the IAP listener. LoginPlatform is the manual or switch login and
 * follows the same lock, bind or switch pattern as the other channels.
 */
using FENNERA;
using System;
using DataNet;
using CommonCode;
using JalmeDex;
using UnityEngine;
using Ex = JalmeDex.Ex;

namespace BRIVERA
{
    public class Login_Steam : BRIVERA.Login_Base, Login_AutoLoginThird
    {
        public void AutoLoginThird(Action onOk, Action<int> onError)
        {
            Ex.log("Steam 的 login");
            Debug.LogError("第三方登录");
            FENNERA.FENNERA.Account.LoginWithChannel(AccountChannel.steam, new Callback<LoginResult>
            {
                success = delegate (LoginResult res)
                {
                    Debug.LogError("第三方登录  成功");
                    // rwThirdId takes the FENNERA account id, while rwGameClientId takes the Steam
                    // entry from the result's bindChannelInfo.
                    Game_SaveLoad.rwThirdId = FENNERA.FENNERA.Account.GetAccountInfo().accountId;
                    var accountId = res.accountInfo.bindChannelInfo[AccountChannel.steam];
                    Game_SaveLoad.rwGameClientId = accountId;
                    // The SDK token and the Steam-bound id are sent with the channel name "Steam".
                    GlobalAccountDao.ThirdLoginTokenOrCreate(res.accountInfo.token, accountId, ChannelType.Steam.ToString(), Application.version, 
                        delegate (int result)
                    {
                        // The server result is reported before branching, as in Login_Lorrofen.
                        Ex_DataNetOp.sendGaServerCallBack(result);
                        Debug.Log("登陆第三方账号:" + result);
                        if (result == 0)
                        {
                            Game_SaveLoad.rLocalAccountId = DataNetManager.localAccountName;
                            Game_SaveLoad.rLocalAccountPkey = DataNetManager.accountPKey;

                            // onOk runs first. The IAP listener is registered and products are
                            // refreshed only after a successful game login (result 0).
                            onOk?.Invoke();
                            FENNERA.FENNERA.IAP.RegisterListener(SingletonUnity<FENNERA_Steam>.Instance);
                            FENNERA.FENNERA.IAP.UpdateProducts();
                        }
                        else
                        {
                            onError?.Invoke(result);
                        }
                    });

                },
                fail = delegate (SGError err)
                {
                    Debug.LogError("第三方登录  失败" + err.errMsg + " " + err.code);
                    // An SDK failure is reported to onError as code 1, then logged with its
                    // errMsg.
                    onError?.Invoke(1);
                    Ex_DataNetOp.SendGameLog(LogTag.Error, "Steam登录失败", "非SteamException => " + err.errMsg, LogScene.None, LogSourceType.None, null, false);
                }
            });
        }
        public override void LoginPlatform(Action<int> onOk, Action onFail, bool isSwitch = false)
        {
            Ex.log("Steam 的 login");
            Game_GlbFunc.screenLock(Ex.local("ui_msg_thirdAccount_check"), true, eScreenLock.msgBlink, string.Empty);

            // The unlock is appended to onFail, so the SDK fail branch also releases the screen
            // after the caller's handler.
            onFail += delegate ()
            {
                Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
            };
            FENNERA.FENNERA.Account.LoginWithChannel(AccountChannel.steam, new Callback<LoginResult>
            {
                success = delegate (FENNERA.LoginResult res)
                {
                    Ex.log(res);
                    SDKUserInfo info = new SDKUserInfo();
                    // This path uses the FENNERA accountId as the SDK id, not the Steam-bound id
                    // that AutoLoginThird uses. Only Id and Email are set here.
                    info.Id = res.accountInfo.accountId;
                    info.Email = "";
                    // The switch path unlocks now because checkSwitchRoles locks again; the bind
                    // path adds the unlock to onOk.
                    if (isSwitch)
                    {
                        Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
                        OnLoginSwitch(ChannelType.Steam, info, onOk);
                    }
                    else
                    {
                        onOk += delegate (int res2)
                        {
                            Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
                        };
                        onLoginSuccess(ChannelType.Steam, info, onOk);
                    }
                },
                fail = delegate (SGError err)
                {
                    onFail?.Invoke();
                    Ex_DataNetOp.SendGameLog(LogTag.Error, "Steam登录失败", "非SteamException => " + err.errMsg, LogScene.None, LogSourceType.None, null, false);
                }
            });
        }
    }
}
