/*
 * Email-account login. LoginPlatform opens the mail-change UI and acts on the AccountBindState it
 * reports. TrySignIn checks the two strings from that UI on the server and opens the role picker.
 * The loginNewAccount override uses SystemLogin, so the shared ChangeAccountLogin flow in
 * Login_Base ends in an email login for this channel.
 */
using System;
using CommonCode;
using DataNet;
using JalmeDex;
using UnityEngine;
using Ex = JalmeDex.Ex;

namespace BRIVERA
{
    /// <summary>
    /// 邮箱账号登录
    /// </summary>
    public class Login_Email : Login_Base
    {
        /// <summary>
        /// isSwitch is not read; the whole flow is driven by the mail UI's callback.
        /// </summary>
        public override void LoginPlatform(Action<int> onOk, Action onFail, bool isSwitch = false)
        {
            Ex.log("mail 的 login（切换）");

            Glb.glbInst(Vals.Inst._ui_refs._uiAccountChangeMail.loaded).GetComponent<Ui_Settings_Mail_Change>().InitUI(delegate (AccountBindState state, string[] strs)
            {
                switch (state)
                {
                    // Success reports 0 to onOk, TrySignIn forwards the UI's strings, and MultBind
                    // only shows a tip and calls neither callback. Any other state calls onFail.
                    case AccountBindState.Success:
                        onOk?.Invoke(0);
                        return;
                    case AccountBindState.TrySignIn:
                        TrySignIn(strs, onFail);
                        return;
                    case AccountBindState.MultBind:
                        Ex.showTip(Ex.local("tip_bind_multBind"), default(Color), false, false, default(Color));
                        return;
                    default:
                        onFail?.Invoke();
                        break;
                }
            });
        }

        private void TrySignIn(string[] strs, Action onFail)
        {
            // The screen is locked for the server check and unlocked first thing in its callback.
            Game_GlbFunc.screenLock(Ex.local("ui_msg_account_check"), true, eScreenLock.msgBlink, string.Empty);
            Ex_DataNetOp.CheckAccount(strs[0], strs[1], delegate (int result, JalmeDex.UserInfo[] levels)
            {
                Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
                switch (result)
                {
                    // Result 0 lists the roles. A pick goes through the base ChangeAccountLogin,
                    // which logs out and then calls this class's loginNewAccount override. onFail
                    // is passed to the UI as its third callback.
                    case 0:
                        Glb.glbInst(Vals.Inst._ui_refs._uiAccountSwitch.loaded).GetComponent<Ui_Settings_AccountSwitch>().InitUI(levels, delegate (int id)
                        {
                            this.ChangeAccountLogin(strs, id);
                        }, onFail);
                        return;
                    // Unlike MultBind, results 6, 5 and any other failure each show their tip and
                    // then call onFail, so the caller learns of the failure.
                    case 6:
                        Ex.showTip(Ex.local("tip_error_psw"), default(Color), false, false, default(Color));
                        onFail?.Invoke();
                        return;
                    case 5:
                        Ex.showTip(Ex.local("tip_login_fail_accountNotExist"), default(Color), false, false, default(Color));
                        onFail?.Invoke();
                        return;
                    default:
                        Ex.showTip(Ex.local("tip_account_check_fail"), default(Color), false, false, default(Color));
                        onFail?.Invoke();
                        break;
                }
            });
        }

        /// <summary>
        /// The steps match the base method, but the strings go to SystemLogin instead of
        /// ThirdPartyLogin. Because ChangeAccountLogin is shared, the retry on result 9 also comes
        /// back here and runs SystemLogin again.
        /// </summary>
        protected override void loginNewAccount(string[] strs, int id)
        {
            Ex_DataNetOp.SystemLogin(strs[0], strs[1], delegate
            {
                Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
                Game_SaveLoad.clearSave(Game_SaveLoad.rwNetSaveSlot, null, null);
                Ex_CheatCheck.Inst.playerPrefsDeleteAll();
                Ex_DataNetOp._rwSystemAccount = strs;
                Game_SaveLoad.rLocalAccountId = DataNetManager.localAccountName;
                Game_SaveLoad.rLocalAccountPkey = DataNetManager.accountPKey;
                SaveLoad._allowAutoSave = false;
                Game_GlbFunc.reloadGame(id);
            }, delegate (int result)
            {
                Game_GlbFunc.screenLock(string.Empty, false, eScreenLock.msgBlink, string.Empty);
                // The result codes are handled exactly as in Login_Base.loginNewAccount.
                switch (result)
                {
                    case 9:
                        Game_GlbFunc.errorCodeMsgBox(result, "retry", false, delegate
                        {
                            ChangeAccountLogin(strs, id);
                        }, delegate
                        {
                            Game_GlbFunc.reloadGame(Game_SaveLoad.rwNetSaveSlot);
                        });
                        return;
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
