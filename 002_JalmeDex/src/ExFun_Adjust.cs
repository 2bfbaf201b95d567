using UnityEngine;
using FENNERA;
using DataNet;
using CommonCode;


/// <summary>
/// adjust广告
/// </summary>
public class ExFun_Adjust
{
    static void sendAdjustEvent(string eventID)
    {
        FENNERA.FENNERA.Statist.Adjust.Event_Custom(eventID);
    }

    /// <summary>
    /// 发送
    /// </summary>
    /// <param name="eventKey"></param>
    public static void sendAdjustEvent(adjustKey eventKey)
    {
        // Keys without a configured event id are dropped without sending anything.
        var eventId = ExFun_Adjust_Data.instance.getEventId(eventKey);
        if (string.IsNullOrEmpty(eventId)) return;
        sendAdjustEvent(eventId);
    }
    /// <summary>
    /// 发送iap
    /// </summary>
    /// <param name="transactionId"></param>
    /// <param name="currency"></param>
    /// <param name="price"></param>
    public static void SendAdjustIAPEvent(string transactionId, string currency, float price)
    {
         

    }

}
