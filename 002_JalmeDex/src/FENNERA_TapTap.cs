/*
 * Handles in-app purchase callbacks from the FENNERA IAP SDK for the TapTap channel, along with
 * TapTap logout, the moment page and an update link. Purchase handling follows the same pattern as
 * the other channel handlers: a static product cache filled from SDK updates, session order ids
 * used to spot re-deliveries, and a Purchaser grant followed by analytics on validation.
 * OpenMoment installs a one-time callback that mutes background music while the moment page is
 * open and restores it when the page closes. The business event here takes its price from
 * Purchaser and always reports CNY.
 */
using System.Collections.Generic;
using DataNet;
using FENNERA;
using JalmeDex;
using CommonCode;

using UnityEngine;

public class FENNERA_TapTap : SingletonUnity<FENNERA_TapTap>, IAPListener
{
    /// <summary>
    /// Static, so the cache is shared across instances and survives this object.
    /// </summary>
    public static List<IAPProduct> _effectiveProducts = new List<IAPProduct>();

    /// <summary>
    /// Public field, so a value set in the Unity inspector replaces this default; rUpdateUrl only
    /// returns it.
    /// </summary>
    public string _UpdateUrl = "taptap://taptap.com/app?app_id=YOUR_TAPTAP_APP_ID&source=outer|update";

    /// <summary>
    /// Guards SetCallBack so the moment callback is registered only once per instance.
    /// </summary>
    private bool isSetMomentCallBack;
    private List<string> _orderList = new List<string>();
    public string rUpdateUrl { get { return _UpdateUrl; } }

    private void Start()
    {
        DontDestroyOnLoad(this);
    }

    private void OnDestroy()
    {
        FENNERA.FENNERA.IAP.RemoveListener(this);
    }

    public void Logout()
    {
        FENNERA.FENNERA.ChannelLogin.Logout(AccountChannel.taptap);
    }

    public void SetCallBack()
    {
        if (isSetMomentCallBack == false)
        {
            FENNERA.FENNERA.Channel.Android.Taptap.SetMomentCallback((int code, string msg) =>
            {
                // Code 30000 mutes the bgm bus when the page opens, and 30100 sets it back to 0.5
                // when the page closes; any other code is ignored.
                switch (code)
                {
                    case 30000:
                        CommonCode.Ex.log("打开动态页面", Color.red);
                        JalmeDex.Ex.fmod_volume("bgm", 0);
                        break;
                    case 30100:
                        CommonCode.Ex.log("关闭动态页面", Color.red);

                        JalmeDex.Ex.fmod_volume("bgm", 0.5f);
                        break;
                }
            });

            isSetMomentCallBack = true;
        }
    }

    public void OpenMoment()
    {
        // The callback is registered before the page opens, so the open event already mutes the
        // music.
        SetCallBack();

        FENNERA.FENNERA.Channel.Android.Taptap.OpenMoment();
    }

    public void CheckVerifingOrders()
    {
        FENNERA.FENNERA.IAP.CheckVerifingOrders();
    }

    public void OnUpdateProductsSuccess(IAPProduct[] effectiveProducts, string[] invalidProductIds)
    {
        foreach (var p in effectiveProducts)
        {
            // Replacing an equal entry rather than adding keeps one cached object per product.
            if (_effectiveProducts.Contains(p))
            {
                _effectiveProducts.Remove(p);
            }
            _effectiveProducts.Add(p);
        }
    }

    public void OnUpdateProductsFail(SGError err)
    {
        // Retries the product refresh after 10 seconds, and again after every later failure.
        CommonCode.Ex.delayCallAbs(10f, () => { FENNERA.FENNERA.IAP.UpdateProducts(); });
    }

    public void OnCreateOrderSuccess(IAPOrderEntity orderEntity)
    {
        // Lets validation tell orders from this run apart from re-deliveries.
        _orderList.Add(orderEntity.orderId);
        Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "内购", "创建订单成功:" + orderEntity.orderId, DataNet.LogScene.IAP);
    }

    public void OnCreateOrderFail(IAPOrderFailEntity failEntity)
    {
        Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "内购", "创建订单失败", DataNet.LogScene.IAP);
    }

    public void OnOrderPaySuccess(IAPOrderValidateEntity validateEntity)
    {
        Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "内购", "支付成功:" + validateEntity.orderId, DataNet.LogScene.IAP);
    }

    public void OnOrderPayFail(IAPOrderEntity orderEntity, SGError err)
    {
        Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "内购", "支付失败:" + orderEntity.orderId + ",Error:" + err.errMsg, DataNet.LogScene.IAP);
    }

    public void OnOrderValidateSuccess(IAPOrderValidateEntity validateEntity)
    {
        // The grant happens before the re-delivery check, so older orders are granted too.
        Purchaser.Instance.tryProvideWithCallBack(validateEntity.productId);
        string tmp = (Game_SaveLoad.rwRoleId + "_" + validateEntity.productId + "_" + Ex_DataNetOp.getServerName()).Replace("com.shimmer.", "");
        Game_ExFunc.sendGa("IAP", "validation", "successBuy",tmp);

        // An order id not seen since start is logged as a re-delivery attempt.
        if (_orderList.Contains(validateEntity.orderId) == false)
        {
            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "内购", "尝试补发,ProductID:" + validateEntity.productId, DataNet.LogScene.IAP);
        }
        _orderList.Remove(validateEntity.orderId);
        SendEvent(validateEntity);
    }

    public void OnOrderValidateFail(IAPOrderValidateEntity validateEntity, SGError err)
    {
        var v = validateEntity.productId;
        string tmp = (Game_SaveLoad.rwRoleId + "_" + v + "_" + Ex_DataNetOp.getServerName()).Replace("com.shimmer.", "");
        Game_ExFunc.sendGa("IAP", "validation", "failBuy", tmp);
        Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "内购", "失败,ProductId:" + v, DataNet.LogScene.IAP);
    }

    /// <summary>
    /// 发送业务购买事件
    /// </summary>
    /// <param name="validateEntity">验证实体</param>
    private void SendEvent(IAPOrderValidateEntity validateEntity)
    {
        var itemID = validateEntity.productId;

        Game_ExFunc.sendGaBusiness(new ReceiptContents_GP
        {

            amount = (int)(Purchaser.Instance.getPriceOfLocallied(itemID) * 100),
            itemId = itemID,
            itemType = itemID.Contains("gems") ? "gemPack" : "other",
            currency = "CNY",
            receipt = "",
        });
    }

    public string GetProduct(string itemID)
    {
        // Checks the cache first, then the SDK, caching any product found; this class has no
        // currency lookup, so it only returns the formatted price, or an empty string for an
        // unknown id.
        IAPProduct product = _effectiveProducts.Find((IAPProduct val) =>
        {
            return val.productId == itemID;
        });
        if (null == product)
        {
            product = FENNERA.FENNERA.IAP.GetProductById(itemID);
            if (null != product)
            {
                _effectiveProducts.Add(product);
            }
        }
        if (null != product)
        {
            return product.formatPrice;
        }
        return string.Empty;
    }
}
