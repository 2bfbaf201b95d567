/*
 * Holds version settings on an object that is loaded once through ResLoader. On that first load, a
 * JSON switch file read through SG_HotFix replaces the serialized VersionSwitch values when the
 * file text is present. CurVersionType turns the current version type from VersionConfigs into
 * feature flags. It re-reads that type on every access, because _curVersion is a computed
 * property.
 */
using System;
using UnityEngine;
using CommonCode;

public class Vals_Version : MonoBehaviour
{
    static Vals_Version _buf;

    public static Vals_Version Inst
    {
        get
        {
            if (_buf == null)
            {
                _buf = ResLoader.Load<Vals_Version>("Vals_Version");
                // The switch file is applied here only, on the first access to Inst. A later
                // change to the file therefore needs a direct call to HotFixBreakUpCfg.
                _buf.HotFixBreakUpCfg();
            }
            return _buf;
        }
    }

    public void Init()
    {

    }

    /// <summary>
    /// 更改HotUpdate Bundle加持目录的开关文件
    /// </summary>
    public void HotFixBreakUpCfg()
    {
        string jsonArea = SingletonUnity<SG_HotFix>.Instance.SynRead("versionSwitch.txt");
        // When the file text is missing, _versionSwitch keeps the values set in the asset.
        if (jsonArea.isNotNull())
        {
            VersionSwitch vals = JsonRW.loadStr<VersionSwitch>(jsonArea);
            _versionSwitch = vals;
        }
    }
    //热更新开关
    public bool _useHotUpdate;

    public string _ForumURL = "https://www.studio.example/forum";

    /// <summary>
    /// 是否在客户端封此Arena
    /// </summary>
    public bool _isBanArena = true;

    public VersionSwitch _versionSwitch;

    /// <summary>
    /// Created by the field initializer. It stores no version of its own and reads the current one
    /// on demand.
    /// </summary>
    public CurVersionType _versionType = new CurVersionType();

    //9.主文件中JavaNativeManager.java applyDownloadUrl_wwz 
    public DInt _gameVersionCode = 259;

    //发布的时候这个值累加
    //xlsx打表的excel 内'检测最新补丁号'的单元格内的值
    public int _patchCode = 5;
}

[Serializable]
public class VersionSwitch
{
    //表示是否屏蔽服务器字段  isDev_status
    public bool _iapBanServerVerify;
    public bool _iapBanIOSServerVerify;
    public bool _banGetAccountCode;
}

[Serializable]
public class CurVersionType
{
    public versionType _curVersion => VersionConfigs.Instance.curVersion;

    /// <summary>
    /// 根据外界条件是否需要提示玩家
    /// </summary>
    public bool isNeedReal;

    /// <summary>
    /// 是否提示相关Real Value
    /// </summary>
    public bool rIsWarningShow
    {
        get
        {
            switch (_curVersion)
            {
                case versionType.noTx:
                case versionType.Japan:
                case versionType.ChinaApple_NeedVerified:
                case versionType.ChinaApple_NeedVerified_notDownloadExtraRes:
                    return true;
                default:
                    return false;
            }
        }
    }

    public bool rIsNeedReal
    {
        get
        {
            // The isNeedReal field overrides the version check, so setting it makes this true for
            // every version type.
            if (isNeedReal)
                return true;

            // This list matches rIsWarningShow except for Japan, which shows the warning without
            // requiring this.
            switch (_curVersion)
            {
                case versionType.noTx:
                case versionType.ChinaApple_NeedVerified:
                case versionType.ChinaApple_NeedVerified_notDownloadExtraRes:
                    return true;
                default:
                    return false;
            }
        }
    }

    public bool IsCNVersionType()
    {
        // Five version types count as CN here, including the Japan type.
        if (_curVersion == versionType.Japan
               || _curVersion == versionType.noTx
               || _curVersion == versionType.ChinaApple_NeedVerified
               || _curVersion == versionType.ChinaApple_NeedVerified_notDownloadExtraRes
               || _curVersion == versionType.Aliyun)
        {
            return true;
        }
        return false;
    }

    public bool IsOnlyThirdLogin()
    {
        if (_curVersion == versionType.Aliyun)
        {
            return true;
        }
        return false;
    }

    public ChannelType GetAutoThirdLoginType()
    {
        // Three version types map to a login channel; every other type gets ChannelType.None.
        switch (_curVersion)
        {
            case versionType.Aliyun:
                return ChannelType.Migu;
            case versionType.Steam_CN:
                return ChannelType.Steam;
            case versionType.Japan:
                return ChannelType.Lorrofen;
            default:
                return ChannelType.None;
        }
    }
}
