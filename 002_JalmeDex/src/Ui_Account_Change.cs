/*
 * Shows the account channel panel in two layouts: login, where a channel is picked and logged in
 * or Email is used, and management, where the picked channel can be bound, switched, unbound or
 * have its password changed. onInit collects the child Ui_Account_Channel buttons and routes their
 * clicks to OnChannelClick. OnChannelClick keeps _curType and _curChannel in step and calls
 * refreshUI to choose which buttons show. initUI needs _channels from onInit, since
 * refreshChannels walks it. Most exits report one result to _onEnd and close the panel.
 */
using DataNet;
using JalmeDex;
using BRIVERA;
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

public class Ui_Account_Change : Ui_Generic_ex
{
    Ui_Account_Channel[] _channels;
    ChannelType _curType;
    Ui_Account_Channel _curChannel;

    [SerializeField] GameObject _btnLogin;
    [SerializeField] GameObject _btnSwitch;
    [SerializeField] GameObject _btnBind;
    [SerializeField] GameObject _btnEmail;
    [SerializeField] GameObject _btnChangePSW;
    [SerializeField] GameObject _btnUnbind;

    // Argument1: res， Argument2: ChannelType
    /// <summary>
    /// 登陆或绑定操作的回调。
    /// </summary>
    System.Action<AccountRes, ChannelType> _onEnd;
    [SerializeField] Text _textID;

    /// <summary>
    /// True selects the login layout in refreshUI and false the management layout; refreshChannels
    /// hides the Email channel only when this is true.
    /// </summary>
    bool isLoginUI = true;

    /// <summary>
    /// The first refreshChannels call may auto-select a default channel. After the account list is
    /// fetched again, the second call only updates the login flags.
    /// </summary>
    public void initUI(bool isLogin, System.Action<AccountRes, ChannelType> onEnd)
    {
        isLoginUI = isLogin;
        _onEnd = onEnd;
        refreshUI();

        refreshChannels(true);
        FENNERA_Login.refreshAccountList((res) =>
        {
            refreshChannels(false);
        });
    }

    protected override void onInit()
    {
        // The true argument includes inactive children, so channels hidden in their own Awake are
        // still collected.
        _channels = GetComponentsInChildren<Ui_Account_Channel>(true);
        if (_channels == null || _channels.Length < 1)
        {
            CommonCode.Ex.logError("登录渠道查询异常");
            UnityEngine.Object.Destroy(gameObject);
        }
        foreach (Ui_Account_Channel ch in _channels)
        {
            ch._onClick = OnChannelClick;
        }
    }

    public override void ui_destroy()
    {
        base.ui_destroy();
        // Closing through this override reports Close. The other exits call base.ui_destroy
        // directly, which skips this override, so they send no second result.
        _onEnd?.Invoke(AccountRes.Close, ChannelType.None);
    }

    public void OnChannelClick(ChannelType type)
    {
        // Clicking the selected channel again clears the choice. For example, with Apple selected,
        // clicking Apple gives None, every channel is unhighlighted and _curChannel stays null.
        _curType = _curType == type ? ChannelType.None : type;
        _curChannel = null;
        foreach (Ui_Account_Channel ch in _channels)
        {
            ch.setChoosed(_curType);
            if (ch._rType == _curType)
            {
                _curChannel = ch;
            }
        }
        refreshUI();
    }

    public void onLoginClick()
    {
        CommonCode.Ex.log("onLoginClick");
        LoginAccount(_curType);
    }

    /// <summary>
    /// 登录 账号
    /// </summary>
    /// <param name="type"></param>
    void LoginAccount(ChannelType type)
    {
        // Code 0 refreshes the account list and reports BindSuccess, 5001 reports Switch, and any
        // other code reports BindFail. Each case then closes through base.ui_destroy, so no extra
        // Close follows.
        FENNERA_Login.Login(type, (code) =>
        {
            CommonCode.Ex.log($"登录成功，绑定结果：{code}", Color.blue);
            switch (code)
            {
                case 0:
                    {
                        FENNERA_Login.refreshAccountList((res) =>
                        {
                            refreshChannels(false);
                        });
                        _onEnd?.Invoke(AccountRes.BindSuccess, type);
                        break;
                    }
                case 5001:
                    _onEnd?.Invoke(AccountRes.Switch, type);
                    break;
                default:
                    _onEnd?.Invoke(AccountRes.BindFail, type);
                    break;
            }
            base.ui_destroy();
        }, () =>
        {
            JalmeDex.Ex.showTip(CommonCode.Ex.local("tip_accountLogin_fail"), Color.yellow, true);
            _onEnd?.Invoke(AccountRes.Close, type);
            base.ui_destroy();
        });
    }

    public void onUnbindClick()
    {
        // This runs only after the confirm box is accepted. The screen stays locked until one of
        // the two callbacks releases it.
        System.Action unbinding = () =>
        {
            // 解绑第三方账号
            Game_GlbFunc.screenLock(CommonCode.Ex.local("ui_msg_account_unbinding"));
            Ex_DataNetOp.unbindThirdAccount(FENNERA_Login.GetAccountID(_curType), _curType.ToString(), () =>
            {
                // 解绑成功的回调
                JalmeDex.Ex.showTip(CommonCode.Ex.local("tip_account_unbind_success"), default(Color), false);
                Game_GlbFunc.screenLock("", false);
                // Local data for the channel is cleared before the list refresh, and the panel
                // closes without calling _onEnd.
                FENNERA_Login.ClearAccountOnUnbind(_curType);
                // 刷新账号状态
                FENNERA_Login.refreshAccountList(null);
                base.ui_destroy();
            }, (resCode) =>
            {
                // 解绑失败的回调
                Game_GlbFunc.screenLock("", false);
                // On failure the screen is unlocked and the panel stays open.
                JalmeDex.Ex.showTip(CommonCode.Ex.local("tip_account_unbind_fail"), default(Color), false);
            });
        };

        Game_ExFunc.popMsgBox("hint", "ui_account_unbind_confirm", "ok", false, () =>
        {
            unbinding();
        });
    }

    public void onBindClick()
    {
        CommonCode.Ex.log("onBindClick");
        base.ui_destroy();
        _onEnd?.Invoke(AccountRes.Bind, _curType);
    }

    public void onSwitchClick()
    {
        CommonCode.Ex.log("onSwitchClick");
        base.ui_destroy();
        _onEnd?.Invoke(AccountRes.Switch, _curType);
    }

    public void onEmailClick()
    {
        CommonCode.Ex.log("onEmailClick");
        LoginAccount(ChannelType.Email);
    }

    public void onChangePswClick()
    {
        CommonCode.Ex.log("onChangePswClick");
        base.ui_destroy();
        _onEnd?.Invoke(AccountRes.ChangePSW, ChannelType.Email);
    }

    void refreshUI()
    {
        _textID.gameObject.SetActive(false);
        if (isLoginUI)
        {
            _btnBind.SetActive(false);
            _btnSwitch.SetActive(false);
            SetEmailBtn();
            _btnLogin.SetActive(_curType != ChannelType.None);
            _btnChangePSW.SetActive(false);
            _btnUnbind.SetActive(false);
        }
        else
        {
            bool active_bind = false;
            // Bind shows only for a selected channel that is not logged in yet, and not in
            // versions limited to third-party login.
            if (_curChannel != null && !_curChannel.isChannelLoggedIn() && !Vals.Inst._versionType.IsOnlyThirdLogin())
            {
                active_bind = true;
            }
            _btnBind.SetActive(active_bind);
            _btnSwitch.SetActive(_curChannel != null);
            _btnLogin.SetActive(false);
            _btnEmail.SetActive(false);

            bool active_changePSW = false;
            if (_curType == ChannelType.Email)
            {
                string account = FENNERA_Login.GetAccountID(ChannelType.Email);
                // An ID of length 0 or 1 counts as no Email account, so Change Password and the ID
                // text stay hidden. An ID of "ab" shows both.
                if (account.Length > 1)
                {
                    active_changePSW = true;
                    _textID.gameObject.SetActive(true);
                    CommonCode.Ex.textSetLocal(_textID, account);
                }
                _btnUnbind.SetActive(false);
                // Bind is hidden for Email even when the check above set it.
                _btnBind.SetActive(false);
            }
            else
            {
                _btnUnbind.SetActive(_curChannel != null && _curChannel.isChannelLoggedIn() && !Vals.Inst._versionType.IsOnlyThirdLogin());
            }
            _btnChangePSW.SetActive(active_changePSW);
        }
    }

    protected void SetEmailBtn()
    {
        // Email is hidden when the version allows only third-party login, or when email login is
        // flagged and both stored system account entries are non-null.
        bool active_email = !Vals.Inst._versionType.IsOnlyThirdLogin();

        if (Ex_DataNetOp._rIsEmailLogin && CommonCode.Ex.isNotNull(Ex_DataNetOp._rwSystemAccount[0]) && CommonCode.Ex.isNotNull(Ex_DataNetOp._rwSystemAccount[1]))
        {
            active_email = false;
        }
        _btnEmail.SetActive(active_email);
    }

    void refreshChannels(bool needActiveDefault)
    {
        // Unity makes a destroyed component compare equal to null, so the delayed
        // refreshAccountList callback does nothing once the panel is gone.
        if (this == null)
        {
            return;
        }
        bool refreshed = false;
        foreach (Ui_Account_Channel ch in _channels)
        {
            // In the login layout, Email receives isLock true, which hides it for good. Other
            // channels update their flag and, when needActiveDefault is true, may select
            // themselves through OnClick.
            refreshed = isLoginUI && ch._rType == ChannelType.Email;
            ch.refreshChannel(refreshed, needActiveDefault, isLoginUI);
        }
    }
}
