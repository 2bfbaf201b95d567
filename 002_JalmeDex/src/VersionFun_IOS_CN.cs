/*
 * Implementation for the CN_IOS version. It matches the Google Play one in Adjust forwarding and
 * Firebase conversion, with two differences: InitSDK does not initialize ads after success, and
 * StartYiDun registers the iOS purchase listener. A failed SDK start is ignored, and Skip2Update
 * does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using DataNet;
using FENNERA;
using UnityEngine;

public class VersionFun_IOS_CN : MonoBehaviour, IVersionFun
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
                // Sent only from the success callback, so a failed SDK start reports no
                // Game_Process event.
                var key = "Game_Process";
                var param = new Dictionary<string, object>();
                param.Add("Process_ID",1);
                JalmeDex.Game_ExFunc.SendBI(key, param);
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
                // Checked in order: string, int, DInt (cast to int), long, double, float. Anything
                // else becomes its ToString text, and a null value throws there.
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

        // With data null only the event name is sent; an empty array sends an empty parameter
        // list.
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
        
        // The result is only logged. Using LogError keeps both messages past the Warning filter
        // that InitLogType sets for CN_IOS.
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
        // Does not wait for login to finish before registering the listener and refreshing
        // products.
        FENNERA.FENNERA.IAP.RegisterListener(SingletonUnity<FENNERA_IOS>.Instance);
        FENNERA.FENNERA.IAP.UpdateProducts();
    }

    /// <summary>
    /// Never invokes OnEnd, so a callback passed through ExVersionFunManager.Skip2Update is dropped
    /// on this version.
    /// </summary>
    public void Skip2Update(System.Action OnEnd)
    {
    }
}
