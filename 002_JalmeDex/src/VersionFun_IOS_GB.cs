/*
 * Implementation for the IOS version. InitSDK reports a Game_Process BI event and initializes ads
 * once the SDK starts, and StartYiDun logs in with the global account id and registers the iOS
 * purchase listener. Adjust calls forward to ExFun_Adjust, and Firebase parameters are converted
 * to typed values.
 */
using System.Collections;
using System.Collections.Generic;
using DataNet;
using FENNERA;
using UnityEngine;

public class VersionFun_IOS_GB : MonoBehaviour, IVersionFun
{
    public IEnumerator coGetServerZone()
    {
        yield break;
    }

    public void InitSDK()
    {
        FENNERA.FENNERA.InitSdk(new Callback
        {
            success = () =>
            {
                var key = "Game_Process";
                var param = new Dictionary<string, object>();
                param.Add("Process_ID",1);
                // Both steps run only on SDK success; a failed start skips ads and is not
                // reported.
                JalmeDex.Game_ExFunc.SendBI(key, param);
                SingletonUnity<FENNERA_AD>.Instance.Init();//初始化广告
            },
            fail = (err) =>
            {
            }
        });
    }

    public void SendAdjustEvent(adjustKey key)
    {
        ExFun_Adjust.sendAdjustEvent(key);
    }

    public void SendAdjustIAPEvent(string transactionId, string currency, float price)
    {
        ExFun_Adjust.SendAdjustIAPEvent(transactionId, currency, price);
    }

    public void SendFireBaseEvent(FireBaseKey key, FireBaseEventData[] data)
    {
        List<EventData> events = null;
        if (data != null)
        {
            events = new List<EventData>(data.Length);
            for (var i = 0; i < data.Length; i++)
            {
                // Types are tried in this fixed order, and a DInt is sent through its int cast.
                // Other types are sent as text, and a null value throws at ToString.
                if (data[i].value is string)
                {
                    var name = data[i].name;
                    var value = (string)data[i].value;
                    events.Add(new EventData(name, value));
                }
                else if (data[i].value is int)
                {
                    var name = data[i].name;
                    var value = (int)data[i].value;
                    events.Add(new EventData(name, value));
                }
                else if (data[i].value is DInt)
                {
                    var name = data[i].name;
                    var value = (DInt)data[i].value;
                    events.Add(new EventData(name, (int)value));
                }
                else if (data[i].value is long)
                {
                    var name = data[i].name;
                    var value = (long)data[i].value;
                    events.Add(new EventData(name, value));
                }
                else if (data[i].value is double)
                {
                    var name = data[i].name;
                    var value = (double)data[i].value;
                    events.Add(new EventData(name, value));
                }
                else if (data[i].value is float)
                {
                    var name = data[i].name;
                    var value = (float)data[i].value;
                    events.Add(new EventData(name, value));
                }
                else
                {
                    var name = data[i].name;
                    var value = data[i].value.ToString();
                    events.Add(new EventData(name, value));
                }
            }
        }

        // A null data array sends the bare event name; otherwise the converted list is sent, even
        // when it is empty.
        if (events != null)
        {
            FENNERA.FENNERA.Statist.FireBase.Event_Custom(key.ToString(), events.ToArray());
        }
        else
        {
            FENNERA.FENNERA.Statist.FireBase.Event_Custom(key.ToString());
        }
    }

    public void StartYiDun(versionType type)
    {
        
		// The login callbacks only log. On failure the message includes the account id and the
		// serialized error.
		FENNERA.FENNERA.Account.LoginWithGameClientId(DataNetManager.globalAccount,new Callback<LoginResult>
		{
			success = (res) =>
			{
				Debug.LogError("登录成功");
			},
			fail =(err) =>
			{
				Debug.LogError("登录失败,ID["+DataNetManager.globalAccount+"]:"+CommonCode.JsonRW.saveStr(err,false));
			}
		});
        // Runs immediately after the login request, not inside its success callback.
        FENNERA.FENNERA.IAP.RegisterListener(SingletonUnity<FENNERA_IOS>.Instance);
        FENNERA.FENNERA.IAP.UpdateProducts();
    }

    /// <summary>
    /// Empty, so OnEnd passed through ExVersionFunManager.Skip2Update is never invoked on this
    /// version.
    /// </summary>
    public void Skip2Update(System.Action OnEnd)
    {
    }
}
