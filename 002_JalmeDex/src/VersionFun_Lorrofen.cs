/*
 * Starts the FENNERA SDK and in-app purchase listening for this build, with no server-zone lookup
 * and no update step.
 */
using System.Collections;
using System.Collections.Generic;
using FENNERA;
using JalmeDex;
using UnityEngine;

public class VersionFun_Lorrofen : MonoBehaviour, IVersionFun
{
    public IEnumerator coGetServerZone()
    {
        yield break;
    }

    public void InitSDK()
    {
        // The static flag is set only in the success callback. A later call after a failed init
        // tries again, and calls after a success return at once.
        if (FENNERA_Lorrofen._isInit)
            return;

        FENNERA.FENNERA.InitSdk(new Callback
        {
            success = () =>
            {
                Game_ExFunc.SendBI("Game_Process", new Dictionary<string, object> { { "Process_ID", 1 } });
                FENNERA_Lorrofen._isInit = true;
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
    }

    public void StartYiDun(versionType type)
    {
        // 先移除再注册，避免重复监听
        FENNERA.FENNERA.IAP.RemoveListener(SingletonUnity<FENNERA_Lorrofen>.Instance);
        // Removing before registering keeps the FENNERA_Lorrofen instance listed once however
        // often this runs; the product list is then refreshed.
        FENNERA.FENNERA.IAP.RegisterListener(SingletonUnity<FENNERA_Lorrofen>.Instance);
        FENNERA.FENNERA.IAP.UpdateProducts();
    }
}
