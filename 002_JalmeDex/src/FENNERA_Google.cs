/*
 * Handles in-app purchase callbacks from the FENNERA IAP SDK for the Google channel and provides
 * Google account logout. Product lists reported by the SDK are merged into a static cache;
 * GetProduct and GetCurrency read that cache first and fall back to a direct SDK lookup. Order ids
 * created during this run are tracked so a validated order can be told apart from one delivered
 * for an older order. On successful validation, the item is granted through Purchaser and then
 * analytics and a business purchase event are sent.
 */
using CommonCode;
using DG.Tweening;
using FENNERA;
using JalmeDex;
using System.Collections.Generic;
using UnityEngine;

public class FENNERA_Google : SingletonUnity<FENNERA_Google>, IAPListener
{
    /// <summary>
    /// Static, so the cache is shared with any other instance and outlives this one.
    /// </summary>
    public static List<IAPProduct> _effectiveProducts = new List<IAPProduct>();
    /// <summary>
    /// Order ids created since start; an id is removed once its validation succeeds.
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
        FENNERA.FENNERA.ChannelLogin.Logout(AccountChannel.google);
    }

    public void CheckVerifingOrders()
    {
        FENNERA.FENNERA.IAP.CheckVerifingOrders();
    }

    public void OnUpdateProductsSuccess(IAPProduct[] effectiveProducts, string[] invalidProductIds)
    {
        // Any entry equal to p, by the type's Equals, is removed before p is appended, so a
        // refresh replaces that entry with the newest object instead of adding a duplicate.
        foreach (var p in effectiveProducts)
        {
            if (_effectiveProducts.Contains(p))
            {
                _effectiveProducts.Remove(p);
            }
            _effectiveProducts.Add(p);
        }
    }

    public void OnUpdateProductsFail(SGError err)
    {
        // Retries the product refresh after 10 seconds; each new failure schedules another retry,
        // with no limit.
        CommonCode.Ex.delayCallAbs(10f, () =>
        {
            FENNERA.FENNERA.IAP.UpdateProducts();
        });
    }

    public void OnCreateOrderSuccess(IAPOrderEntity orderEntity)
    {
        // Recorded so that OnOrderValidateSuccess can tell this order was created during this run.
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
        // The item is granted first, before any logging or analytics for the order.
        Purchaser.Instance.tryProvideWithCallBack(validateEntity.productId);

        // Tag is the role id, product id and server name joined by underscores, with a fixed
        // package prefix removed.
        string tmp = (Game_SaveLoad.rwRoleId + "_" + validateEntity.productId + "_" + Ex_DataNetOp.getServerName()).Replace("com.shimmer.", "");
        Game_ExFunc.sendGa("IAP", "validation", "successBuy", tmp);

        // An id missing from the list was not created by this instance since start, so it is
        // logged as a re-delivery; the item is granted either way.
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

        // Item type is gemPack for any product id containing "gems" and other for everything else.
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
        // Checks the cache first; on a miss, a product found by the SDK is cached so later calls
        // skip the lookup. An unknown id returns an empty string.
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
        // Same lookup and caching as GetProduct, but returns the currency code.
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
