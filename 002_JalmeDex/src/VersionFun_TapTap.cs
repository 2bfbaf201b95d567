/*
 * Initialises the FENNERA SDK for the TapTap channel and triggers TapTap's update check. When
 * started, it logs in and begins in-app purchase listening.
 */
using System.Collections;
using System.Collections.Generic;
using DataNet;
using FENNERA;
using JalmeDex;
using UnityEngine;

public class VersionFun_TapTap : MonoBehaviour, IVersionFun
{
    public void InitSDK()
    {
        // Nothing stops repeated calls here: each call initialises the SDK again, and the BI
        // process event is sent only on success.
        FENNERA.FENNERA.InitSdk(new Callback
        {
            success = () =>
            {
                Game_ExFunc.SendBI("Game_Process", new Dictionary<string, object> { { "Process_ID", 1 } });
                Debug.Log("============ SUCCESS ===========");
            },
            fail = err =>
            {
                Debug.Log("============ Fail =========== errMsg:" + err?.ToString());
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
        // The update check is started without a callback, and OnEnd runs straight away without
        // waiting for it.
        FENNERA.FENNERA.Channel.Android.Taptap.TapUpdate(null);
        OnEnd?.Invoke();
    }

    public void StartYiDun(versionType type)
    {
        // Login uses the global account id from DataNetManager; the IAP listener is registered
        // afterwards and products are refreshed.
        FENNERA.FENNERA.Account.LoginWithGameClientId(DataNetManager.globalAccount, null);
        FENNERA.FENNERA.IAP.RegisterListener(SingletonUnity<FENNERA_TapTap>.Instance);
        FENNERA.FENNERA.IAP.UpdateProducts();
    }

    public IEnumerator coGetServerZone()
    {
        yield break;
    }
}
