/*
 * Registers one login handler per channel and holds the login, binding and account-switch steps
 * that all channels share. initPlateforms creates a Login_Base subclass for each matching
 * ChannelType, runs its InitPlatform, and stores its LoginPlatform in FENNERA_Login.LoginEventList
 * and RegisterLoginType. A subclass's LoginPlatform gets the SDK user and then calls
 * onLoginSuccess to bind it to the game account, or OnLoginSwitch to move to another account. A
 * switch goes checkSwitchRoles, then the role-picker UI, then ChangeAccountLogin (logout), then
 * loginNewAccount, and ends in reloadGame. Each network step locks the screen, and its callbacks
 * unlock it.
 */
using System;
using CommonCode;
using DataNet;
using FENNERA;
using JalmeDex;
using UnityEngine;
using Sirenix.OdinInspector;
using Ex = JalmeDex.Ex;

namespace BRIVERA
{
    /// <summary>
    /// 登入基类
    /// </summary>
    public class Login_Base : BRIVERA.Login_Platform
    {
        //初始化平台
        public static void initPlateforms()
        {
            // Every ChannelType value is tried; a platform takes part only if a class named
            // "BRIVERA.Login_" plus the enum name exists in this assembly and derives from
            // Login_Base, otherwise CreateInstance or the cast yields null and the value is
            // skipped.
            foreach (ChannelType value in Enum.GetValues(typeof(ChannelType)))
            {
                var typeStr = Enum.GetName(typeof(ChannelType), value);
                var obj = System.Reflection.Assembly.GetExecutingAssembly().CreateInstance("BRIVERA.Login_" + typeStr) as Login_Base;
                Ex.log($"初始化平台：{typeStr} =>{obj}");
                if (obj != null)
                {
                    //初始化平台
                    var login = obj;
                    // InitPlatform runs before the delegate is stored, so a subclass's own SDK
                    // setup is done before any login event can reach its LoginPlatform.
                    login.InitPlatform();
                    //各平台实现Login_Base，并以平台名_ChannelType（类型）注册LoginEvent
                    login.initPlatformLogin(value);
                    //设置登录事件 
                    FENNERA_Login.RegisterLoginType(value, login);
                }
            }
        }

        //初始化平台登录
        protected void initPlatformLogin(ChannelType type)
        {
            Ex.log($"添加平台登陆事件{type}");
            // Replacing an existing entry instead of calling Add means a second registration for
            // the same type does not throw on a duplicate key; the newest instance's handler wins.
            if (FENNERA_Login.LoginEventList.ContainsKey(type))
            {
                // The delegate is bound to this instance's virtual LoginPlatform, so calls through
                // the event list reach the subclass override.
                FENNERA_Login.LoginEventList[type] = new FENNERA_Login.OnLoginPlatform(LoginPlatform);
            }
            else
            {
                FENNERA_Login.LoginEventList.Add(type, new FENNERA_Login.OnLoginPlatform(LoginPlatform));
            }
        }

        //登入
        //各平台实现自身登录方法关联
        public virtual void LoginPlatform(Action<int> onOk, Action onFail, bool isSwitch = false)
        {
            // This is the default for a channel that does not override: it fails at once and never
            // calls onOk.
            onFail?.Invoke();
        }

        //因各平台插件初始化方法不一
        //为了向下兼容，可实现的父类方法
        //子类需要时重写，保证整个框架兼容
        public virtual void InitPlatform()
        {
        }

        //登陆成功
        protected void onLoginSuccess(ChannelType type, SDKUserInfo info, Action<int> onOk)
        {
            // Binds the SDK id to the current game account; the second argument joins name and
            // email with an underscore, e.g. Name "Ann" and Email "" give "Ann_".
            Ex_DataNetOp.BindThirdPartyAccount(info.Id, info.Name + "_" + info.Email, type.ToString(), delegate(int res)
            {
                Ex.log($"绑定结果{res}");
                switch (res)
                {
                    // Result 4 unlocks the screen and shows the account-exists box. Confirming it
                    // starts the role check for this SDK id. onOk is not called on this path.
                    case 4:
                        Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink);
                        Game_ExFunc.popMsgBox("hint", "ui_desc_login_accountExist", "ok", false, 
                            delegate
                            {
                                this.checkSwitchRoles(info.Id, type.ToString(), null);
                            }, null, 0, TextAnchor.UpperLeft, 1, null);
                        return;
                    case 0:
                        // Result 0 stores the pair [id, channel name], the same two-element layout
                        // that loginNewAccount stores and reads as strs[0] and strs[1].
                        Ex_DataNetOp._rwSystemAccount = new string[]
                        {
                            info.Id,
                            type.ToString()
                        };
                        break;
                }
                // Every result except 4 reaches onOk with its raw code, failures included, so
                // callers must check the value.
                onOk?.Invoke(res);
            });
        }

        protected void OnLoginSwitch(ChannelType type, SDKUserInfo info, Action<int> onOk)
        {
            // If the SDK account is already the current one, only a tip is shown. onOk is not
            // called by this method on either path.
            if (FENNERA_Login.IsCurAccount(type, info.Id))
            {
                Ex.showTip(Ex.local("tip_accountSwitch_sameAccount"), Color.yellow, true, false, default(Color));
                return;
            }
            checkSwitchRoles(info.Id, type.ToString(), null);
        }

        private void checkSwitchRoles(string accountId, string plateform, Action onQuit)
        {
            // The lock covers the server check; the callback clears it first, whatever the result.
            Game_GlbFunc.screenLock(Ex.local("ui_msg_account_check"), true, eScreenLock.msgBlink, string.Empty, null);
            Ex_DataNetOp.CheckThirdAccount(accountId, plateform, delegate (int res, JalmeDex.UserInfo[] list)
            {
                Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty, null);
                switch (res)
                {
                    case 0:
                        // Result 0 opens the role-switch UI with the returned list. Picking a role
                        // id calls ChangeAccountLogin with [accountId, plateform], the layout
                        // loginNewAccount expects. onQuit is passed to the UI as its third
                        // callback.
                        Glb.glbInst(Vals.Inst._ui_refs._uiAccountSwitch.loaded).GetComponent<Ui_Settings_AccountSwitch>().InitUI(list, delegate (int id)
                        {
                            ChangeAccountLogin(new string[]
                            {
                                accountId,
                                plateform
                            }, id);
                        }, onQuit);
                        break;
                    // Result 5 shows the account-not-found tip; any other non-zero result shows
                    // the generic check-failure tip.
                    case 5:
                        Ex.showTip(Ex.local("tip_login_fail_accountNotExist"), default(Color), false, false, default(Color));
                        break;
                    default:
                        Ex.showTip(Ex.local("tip_account_check_fail"), default(Color), false, false, default(Color));
                        break;
                }
            });
        }

        protected void ChangeAccountLogin(string[] strs, int id)
        {
            // The new login starts only after logout succeeds. Before that, cheat checking is
            // stopped and auto-save is turned off. If logout fails, the screen is unlocked, a
            // network tip is shown, and the current account stays.
            Game_GlbFunc.screenLock(Ex.local("ui_msg_account_change"), true, eScreenLock.msgBlink, string.Empty, null);
            Ex_DataNetOp.logOut(delegate
            {
                Ex_CheatCheck.Inst.stopCheck();
                SaveLoad._allowAutoSave = false;
                this.loginNewAccount(strs, id);
            }, delegate (int result)
            {
                Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty, null);
                Ex.showTip(Ex.local("tip_net_failed"), default(Color), false, false, default(Color));
            });
        }

        /// <summary>
        /// Virtual so a channel can use another login call (Login_Email overrides it). strs needs
        /// at least two entries: [0] account id and [1] platform name, as built by
        /// checkSwitchRoles.
        /// </summary>
        protected virtual void loginNewAccount(string[] strs, int id)
        {
            Ex_DataNetOp.ThirdPartyLogin(strs[0], strs[1], delegate
            {
                Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty, null);
                // On success the net save slot and player prefs are wiped and the new pair is
                // stored. The account name and key are copied from DataNetManager as they stand
                // after the login reports success. The game then reloads into the chosen role id,
                // with auto-save still off.
                Game_SaveLoad.clearSave(Game_SaveLoad.rwNetSaveSlot, null, null);
                Ex_CheatCheck.Inst.playerPrefsDeleteAll();
                Ex_DataNetOp._rwSystemAccount = strs;
                Game_SaveLoad.rLocalAccountId = DataNetManager.localAccountName;
                Game_SaveLoad.rLocalAccountPkey = DataNetManager.accountPKey;
                SaveLoad._allowAutoSave = false;
                Game_GlbFunc.reloadGame(id);
            }, delegate (int result)
            {
                Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty, null);
                switch (result)
                {
                    // Result 9 offers a retry that starts again from logout through
                    // ChangeAccountLogin; declining reloads the net save slot.
                    case 9:
                        Game_GlbFunc.errorCodeMsgBox(result, "retry", false, delegate
                        {
                            ChangeAccountLogin(strs, id);
                        }, delegate
                        {
                            Game_GlbFunc.reloadGame(Game_SaveLoad.rwNetSaveSlot);
                        });
                        return;
                    // Results 1, 2 and 6 show a tip and reload the net save slot. Result 8 hands
                    // off to the ban tip and does not reload here. Any other result shows the
                    // generic change-failure tip and reloads.
                    case 1:
                    case 2:
                        Ex.showTip(Ex.local("tip_net_fail_reload"), default(Color), false, false, default(Color));
                        Game_GlbFunc.reloadGame(Game_SaveLoad.rwNetSaveSlot);
                        return;
                    case 6:
                        Ex.showTip(Ex.local("tip_error_psw"), default(Color), false, false, default(Color));
                        Game_GlbFunc.reloadGame(Game_SaveLoad.rwNetSaveSlot);
                        return;
                    case 8:
                        Ex_DataNetOp.ShowAccountBanTip(strs[0], strs[1], id);
                        return;
                    default:
                        Ex.showTip(Ex.local("tip_account_change_fail"), default(Color), false, false, default(Color));
                        Game_GlbFunc.reloadGame(Game_SaveLoad.rwNetSaveSlot);
                        return;
                }
            });
        }
    }
}
