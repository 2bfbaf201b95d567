/*
 * Drives one login channel button inside the account panel. In Awake, a per-version whitelist in
 * isChannelOpen decides whether the button shows at all, and the result is kept in isOpen. The
 * owning panel sets _onClick and calls refreshChannel and setChoosed. refreshChannel shows the
 * login flag from FENNERA_Login and can auto-select the channel that isChannelDefault picks, which
 * reaches the owner again through OnClick.
 */
using JalmeDex;
using BRIVERA;
using System;
using UnityEngine;

public class Ui_Account_Channel : MonoBehaviour
{
    [SerializeField] ChannelType _type;
    public ChannelType _rType { get { return _type; } }
    /// <summary>
    /// This is set once in Awake. A channel closed for this version stays hidden and never updates
    /// its flag.
    /// </summary>
    bool isOpen;
    bool isChoose;
    [SerializeField] GameObject _loginFlag;
    ui_tool_groupChange _uiTool;

    public Action<ChannelType> _onClick;
    /// <summary>
    /// This is only ever set to true, so once locked the channel stays hidden and stops updating
    /// its flag.
    /// </summary>
    bool _lock;

    void Awake()
    {
        isOpen = isChannelOpen();
        gameObject.SetActive(isOpen);
        _uiTool = GetComponent<ui_tool_groupChange>();
        // The default arguments mean Awake only updates the login flag and selects nothing.
        refreshChannel();
    }

    public void refreshChannel(bool isLock = false, bool needActiveDefault=false, bool isLoginUI=false)
    {
        // Locking returns before the default check, so a locked channel is never auto-selected.
        // For example, in app_only_phone the login layout treats Email as default, but Email is
        // locked there, so nothing gets selected.
        if (isLock)
        {
            _lock = isLock;
            gameObject.SetActive(false);
            return;
        }

        if (isOpen && !_lock)
        {
            _loginFlag.SetActive(isChannelLoggedIn());
        }

        // Each default channel fires OnClick in child order. Because the owner's handler toggles,
        // the last one stays selected, and a channel that is already selected gets cleared. In
        // app_asix_cn management mode both Email and WeiXin qualify.
        if (needActiveDefault && isChannelDefault(isLoginUI))
        {
            OnClick();
        }
    }

    public void setChoosed(ChannelType choose)
    {
        isChoose = _type == choose;
        // ID 1 marks the selected channel and 0 the rest. A ui_tool_groupChange is needed on the
        // same object.
        _uiTool.changeToID(isChoose ? 1 : 0);
    }

    public bool isChannelLoggedIn()
    {
        return FENNERA_Login.IsChannelLogin(_type);
    }

    public void OnClick()
    {
        _onClick?.Invoke(_type);
    }

    /// <summary>
    /// 是否是当前会默认选择的登录渠道
    /// </summary>
    /// <returns></returns>
    bool isChannelDefault(bool isLoginUI = false)
    {
        // 电话登录不做渠道判断 直接默认选择
        if (!isLoginUI && isChannelOpen() && _type == ChannelType.Email)
        {
            return true;
        }

        // Outside the login layout, an open Email channel is the default in every version.
        // Otherwise each listed version names one default, and unlisted versions such as
        // app_lorrofen have none. These version cases do not check isChannelOpen.
        switch (Vals.Inst._versionType._curVersion)
        {
            // 亚服体系
            case versionType.app_asix:
            case versionType.debug_asix:
                {
                    if (_type == ChannelType.Apple)
                        return true;
                    break;
                }
            // 亚服-国服体系
            case versionType.app_asix_cn:
                {
                    if (_type == ChannelType.WeiXin)
                        return true;
                    break;
                }
            case versionType.app_asix_hw:
                {
                    if (_type == ChannelType.HuaWei)
                        return true;
                    break;
                }
            // 海外TapTap包
            case versionType.app_tap_tap:
                {
                    if (_type == ChannelType.TapTap)
                        return true;
                    break;
                }
            // 谷歌包
            case versionType.app_google:
                {
                    if (_type == ChannelType.Google)
                        return true;
                    break;
                }
            // 只有电话登录
            case versionType.app_only_phone:
                if (_type == ChannelType.Email)
                    return true;
                break;
            // 咪咕国服账号
            case versionType.app_cmcc:
                {
                    if (_type == ChannelType.Migu)
                        return true;
                    break;
                }
        }
        return false;
    }

    bool isChannelOpen()
    {
        // Types and versions not listed return false, which hides the channel in Awake. For
        // example, app_google opens only Email, Google and QQ.
        switch (Vals.Inst._versionType._curVersion)
        {
            // 亚服体系
            case versionType.app_asix:
                {
                    switch (_type)
                    {
                        case ChannelType.Email:
                        case ChannelType.QQ:
                        case ChannelType.Apple:
                            return true;
                    }
                    break;
                }
            case versionType.debug_asix:
                {
                    switch (_type)
                    {
                        case ChannelType.Email:
                        case ChannelType.Apple:
                            return true;
                        case ChannelType.WeiXin:
                            // WeiXin is open unless rForceBanWeChatLogin is set when Awake runs.
                            return !Ex_DataNetOp.rForceBanWeChatLogin;
                    }
                    break;
                }

            // 亚服-国服体系
            case versionType.app_asix_cn:
                {
                    switch (_type)
                    {
                        case ChannelType.Email:
                        case ChannelType.TapTap:
                            return true;
                        case ChannelType.WeiXin:
                            return !Ex_DataNetOp.rForceBanWeChatLogin;
                    }
                    break;
                }
            case versionType.app_asix_hw:
                {
                    if (_type == ChannelType.Email || _type == ChannelType.HuaWei)
                        return true;
                    break;
                }
            // 海外TapTap包
            case versionType.app_tap_tap:
                {
                    if (_type == ChannelType.Email || _type == ChannelType.TapTap)
                        return true;
                    break;
                }
            // 谷歌包
            case versionType.app_google:
                {
                    switch (_type)
                    {
                        case ChannelType.Email:
                        case ChannelType.Google:
                        case ChannelType.QQ:
                            return true;
                    }
                    break;
                }
            // 只有电话登录
            case versionType.app_only_phone:
                {
                    switch (_type)
                    {
                        case ChannelType.Email:
                        case ChannelType.QQ:
                            return true;
                    }
                    break;
                }
            // 咪咕国服账号
            case versionType.app_cmcc:
                {
                    // app_cmcc has no Email entry, so only Migu shows.
                    if (_type == ChannelType.Migu)
                        return true;
                    break;
                }
            // 台湾约布测试平台
            case versionType.app_lorrofen:
                {
                    if (_type == ChannelType.Lorrofen)
                        return true;
                    break;
                }


        }
        return false;
    }
}
