/*
 * Picks a server zone and configures the platform SDK for it; the other interface members are
 * empty or pass straight through. InitSDK sets _isInitDone when initialization either succeeds or
 * fails, and coGetServerZone polls that flag, so it needs InitSDK to have been called. The zone
 * comes from the locally saved value if there is one, otherwise from channel storage, otherwise
 * from the current language. A zone resolved without a local save is then saved locally, and later
 * zone changes are written back to channel storage.
 */
using System.Collections;
using System.Collections.Generic;
using DataNet;
using FENNERA;
using JalmeDex;
using UnityEngine;

public class VersionFun_Steam : MonoBehaviour, IVersionFun
{
    private bool _isInitSuccess;
    private bool _isInitDone;

    public IEnumerator coGetServerZone()
    {
        // 等待 SDK 初始化完成
        while (!_isInitDone)
            yield return null;

        eServerZoneType zone = Game_SaveLoad.GetLastSeverZone();
        // The default enum value means nothing is saved locally; a saved zone returns early and
        // skips the subscription and local save below.
        if (zone != default(eServerZoneType))
        {
            SetSDKSettings(zone);
            yield break;
        }

        bool isWait = true;
        string strServerZone = "";
        // Both callbacks clear isWait, so the loop below always ends once storage answers; on
        // failure strServerZone stays empty and the language fallback applies.
        FENNERA.FENNERA.ChannelStorage.GetStorage("ServerZone", new Callback<string>
        {
            success = msg =>
            {
                isWait = false;
                strServerZone = msg;
            },
            fail = err =>
            {
                isWait = false;
            }
        });

        while (isWait)
            yield return null;

        if (!System.Enum.TryParse(strServerZone, out zone))
        {
            if (CommonCode.LangPack.rwCurLang == "ChineseSimplified")
                zone = eServerZoneType.CN1;
            else
                zone = eServerZoneType.Intl;
        }

        SetSDKSettings(zone);
        // Removing before adding keeps repeated runs from registering ChangeSeverZone twice.
        Game_SaveLoad.onChangeSeverZone -= ChangeSeverZone;
        Game_SaveLoad.onChangeSeverZone += ChangeSeverZone;
        Game_SaveLoad.SetLastSeverZone(zone);
    }

    /// <summary>
    /// Any zone other than Intl gets the non-overseas settings; both paths reinitialize with no
    /// callback.
    /// </summary>
    private void SetSDKSettings(eServerZoneType type)
    {
        if (type == eServerZoneType.Intl)
        {
            FENNERA_Settings.Instance.IsOverseas = true;
            FENNERA_Settings.Instance.AppId = "YOUR_INTL_APP_ID";
            FENNERA_Settings.Instance.AppSecret = "YOUR_INTL_APP_SECRET";
            FENNERA.FENNERA.InitSdk(null);
            return;
        }

        FENNERA_Settings.Instance.IsOverseas = false;
        FENNERA_Settings.Instance.AppId = "YOUR_CN_APP_ID";
        FENNERA_Settings.Instance.AppSecret = "YOUR_CN_APP_SECRET";
        FENNERA.FENNERA.InitSdk(null);
    }

    public void ChangeSeverZone(eServerZoneType type)
    {
        // The default value means no zone, so it is never stored.
        if (type == default(eServerZoneType))
            return;

        // Each retry calls this method again, so it keeps retrying every 10 seconds until the
        // write succeeds.
        FENNERA.FENNERA.ChannelStorage.SetStorage("ServerZone", type.ToString(), new Callback
        {
            success = () => { },
            // 保存失败则10秒后重试
            fail = err => SGTimer.SetTimeout(() => ChangeSeverZone(type), 10000)
        });
    }

    public void InitSDK()
    {
        // Resetting both flags first makes a waiting coroutine block until this attempt finishes.
        _isInitSuccess = false;
        _isInitDone = false;
        FENNERA.FENNERA.InitSdk(new Callback
        {
            success = () =>
            {
                Debug.Log("============ SUCCESS ===========");
                Game_ExFunc.SendBI("Game_Process", new Dictionary<string, object> { { "Process_ID", 1 } });
                _isInitSuccess = true;
                _isInitDone = true;
            },
            fail = err =>
            {
                Debug.Log("============ Fail =========== errMsg:" + err?.ToString());
                // Marking done on failure lets coGetServerZone continue, while _isInitSuccess
                // stays false.
                _isInitDone = true;
            }
        });
    }

    public void SendAdjustEvent(adjustKey key)
    {
    }

    public void SendAdjustIAPEvent(string transactionId, string currency, float price)
    {
    }

    public void SendFireBaseEvent(FireBaseKey key, FireBaseEventData[] data)
    {
    }

    public void Skip2Update(System.Action OnEnd)
    {
        // Completes at once; a null callback is allowed.
        OnEnd?.Invoke();
    }

    public void StartYiDun(versionType type)
    {
        Debug.Log("开始启动");
    }
}
