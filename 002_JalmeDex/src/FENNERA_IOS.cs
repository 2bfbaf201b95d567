/*
 * Handles in-app purchase callbacks from the FENNERA IAP SDK for the Apple channel and provides
 * Apple account logout. SDK product updates fill a static cache, and price and currency lookups
 * read it before asking the SDK directly. Orders created during this run are remembered so a
 * validated order from an earlier run can be logged as a re-delivery. When validation succeeds,
 * Purchaser grants the product, and then analytics and a business event using the validated price
 * and currency are sent.
 */
using System.Collections.Generic;
using CommonCode;
using FENNERA;
using JalmeDex;
using UnityEngine;


public class FENNERA_IOS : SingletonUnity<FENNERA_IOS>, IAPListener
{
    /// <summary>
    /// Static list shared by all instances; it keeps its contents when this object is destroyed.
    /// </summary>
    public static List<IAPProduct> _effectiveProducts = new List<IAPProduct>();
    /// <summary>
    /// Ids of orders created during this run; an id is removed when its validation succeeds.
    /// </summary>
    private List<string> _orderList = new List<string>();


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
        FENNERA.FENNERA.ChannelLogin.Logout(AccountChannel.apple);
    }

    public void CheckVerifingOrders()
    {
        FENNERA.FENNERA.IAP.CheckVerifingOrders();
    }

    public void OnUpdateProductsSuccess(IAPProduct[] effectiveProducts, string[] invalidProductIds)
    {
        foreach (var p in effectiveProducts)
        {
            // Removing the equal entry before appending keeps a single entry per product, holding
            // the latest data from the SDK.
            if (_effectiveProducts.Contains(p))
            {
                _effectiveProducts.Remove(p);
            }
            _effectiveProducts.Add(p);
        }
    }

    public void OnUpdateProductsFail(SGError err)
    {
        // Schedules another refresh 10 seconds after each failure; repeated failures keep
        // rescheduling.
        CommonCode.Ex.delayCallAbs(10f, () => { FENNERA.FENNERA.IAP.UpdateProducts(); });
    }

    public void OnCreateOrderSuccess(IAPOrderEntity orderEntity)
    {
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
        // The product is granted before the re-delivery check, so orders from earlier runs are
        // granted too.
        Purchaser.Instance.tryProvideWithCallBack(validateEntity.productId);
        // Analytics tag: role id, product id and server name, with a fixed package prefix
        // stripped.
        string tmp = (Game_SaveLoad.rwRoleId + "_" + validateEntity.productId + "_" + Ex_DataNetOp.getServerName()).Replace("com.shimmer.", "");
        Game_ExFunc.sendGa("IAP", "validation", "successBuy", tmp);

        // Not created in this run, so the validation is logged as a re-delivery attempt.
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

        // Business event: the price is multiplied by 100 and truncated, so 3.5 becomes 350; the
        // type is gemPack when the id contains "gems".
        Game_ExFunc.sendGaBusiness(new ReceiptContents_GP
        {
            amount = (int)(validateEntity.price * 100),
            itemId = itemID,
            itemType = itemID.Contains("gems") ? "gemPack" : "other",
            currency = validateEntity.currencyCode,
            receipt = "",
        });
    }

    public string GetProduct(string itemID)
    {
        // Looks in the cache first, then asks the SDK and caches any product found; returns an
        // empty string if neither has the id.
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

    public string GetCurrency(string itemID)
    {
        // Same cache-then-SDK lookup as GetProduct, returning the currency code.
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
            return product.currencyCode;
        }
        return string.Empty;
    }



}
