/*
 * Connects the game to the FENNERA SDK's account and in-app purchase services for one channel.
 * Login turns the SDK login callback into a simple (success, token, account id) action. The
 * IAPListener callbacks receive product and order events from the SDK store. Product lists go into
 * a static cache that GetProduct reads and also fills when a product is missing. Order ids created
 * in this run are kept in _orderList, so a later validation can tell a new purchase from a
 * redelivered one. Items are handed to Purchaser only in OnOrderValidateSuccess; every other order
 * callback only sends logs.
 */
using System;
using System.Collections.Generic;
using DataNet;
using FENNERA;
using JalmeDex;
using CommonCode;

using UnityEngine;

/// <summary>
/// Lorrofen (云部) channel: signs in with the SDK's own account and listens to its store; items
/// are granted only once the SDK reports an order as validated.
/// </summary>
public class FENNERA_Lorrofen : SingletonUnity<FENNERA_Lorrofen>, IAPListener
{
    /// <summary>
    /// Set once the SDK has been initialised, so a second InitSDK does nothing.
    /// </summary>
    public static bool _isInit;

    /// <summary>
    /// Static product cache shared by all instances. OnUpdateProductsSuccess and the fallback
    /// lookup in GetProduct fill it, and nothing here clears it.
    /// </summary>
    public static List<IAPProduct> _effectiveProducts = new List<IAPProduct>();
    /// <summary>
    /// Order ids created during this run. An id is added when its order is created and removed when
    /// its validation succeeds, so ids of failed or unvalidated orders stay in the list.
    /// </summary>
    private List<string> _orderList = new List<string>();

    private void Start()
    {
        // Keeps the object across scene loads so store callbacks still reach it after a scene
        // change.
        DontDestroyOnLoad(this);
    }

    private void OnDestroy()
    {
        // Unregistering here stops the SDK from calling back into a destroyed object.
        FENNERA.FENNERA.IAP.RemoveListener(this);
    }

    /// <summary>
    /// onFinish gets (success, token, account id) of the SDK account.
    /// </summary>
    public void Login(Action<bool, string, string> onFinish)
    {
        FENNERA.FENNERA.Account.Login(new Callback<LoginResult>
        {
            success = (res) =>
            {
                AccountInfo info = res.accountInfo;
                // A login that succeeds but carries no account data is still reported to the
                // caller as a failure.
                if (info == null)
                {
                    onFinish?.Invoke(false, null, null);
                    return;
                }
                onFinish?.Invoke(true, info.token, info.accountId);
            },
            fail = (err) =>
            {
                CommonCode.Ex.log("Lorrofen login fail:" + err.errMsg, Color.red);
                onFinish?.Invoke(false, null, null);
            }
        });
    }

    public void CheckVerifingOrders()
    {
        FENNERA.FENNERA.IAP.CheckVerifingOrders();
    }

    public void OnUpdateProductsSuccess(IAPProduct[] effectiveProducts, string[] invalidProductIds)
    {
        foreach (var p in effectiveProducts)
        {
            // Removing before adding moves a product that is already cached to the end instead of
            // adding it twice. Contains and Remove use the product type's equality, so an equal
            // entry is replaced by the new instance.
            if (_effectiveProducts.Contains(p))
            {
                _effectiveProducts.Remove(p);
            }
            _effectiveProducts.Add(p);
        }
    }

    public void OnUpdateProductsFail(SGError err)
    {
        // Product refresh is retried 10 seconds after every failure, with no limit on the number
        // of tries.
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
        // The item is granted first, before any analytics or logging for the order.
        Purchaser.Instance.tryProvideWithCallBack(validateEntity.productId);
        // The label joins role id, product id and server name with underscores, then removes
        // "com.studio." wherever it appears.
        string tmp = (Game_SaveLoad.rwRoleId + "_" + validateEntity.productId + "_" + Ex_DataNetOp.getServerName()).Replace("com.studio.", "");
        Game_ExFunc.sendGa("IAP", "validation", "successBuy", tmp);
        // An order not created this session is logged as a redelivery.
        if (_orderList.Contains(validateEntity.orderId) == false)
        {
            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "内购", "尝试补发,ProductID:" + validateEntity.productId, DataNet.LogScene.IAP);
        }
        // Removing an id that is not in the list does nothing, so redelivered orders pass through
        // this line without effect.
        _orderList.Remove(validateEntity.orderId);
        // The amount is the local price in hundredths, truncated, so a price of 6 gives 600.
        // Product ids containing "gems" are reported as gem packs, and the receipt is left empty.
        Game_ExFunc.sendGaBusiness(new ReceiptContents_GP
        {
            amount = (int)(Purchaser.Instance.getPriceOfLocallied(validateEntity.productId) * 100),
            itemId = validateEntity.productId,
            itemType = validateEntity.productId.Contains("gems") ? "gemPack" : "other",
            currency = "CNY",
            receipt = "",
        });
    }

    public void OnOrderValidateFail(IAPOrderValidateEntity validateEntity, SGError err)
    {
        string tmp = (Game_SaveLoad.rwRoleId + "_" + validateEntity.productId + "_" + Ex_DataNetOp.getServerName()).Replace("com.studio.", "");
        Game_ExFunc.sendGa("IAP", "validation", "failBuy", tmp);
        Ex_DataNetOp.SendGameLog(DataNet.LogTag.Action, "内购", "失败,ProductId:" + validateEntity.productId, DataNet.LogScene.IAP);
    }

    public string GetProduct(string itemID)
    {
        // The cache is checked first and the SDK second. A product found through the SDK is cached
        // for later calls, and an unknown id returns an empty string rather than null.
        IAPProduct product = _effectiveProducts.Find(val => val.productId == itemID);
        if (null == product)
        {
            product = FENNERA.FENNERA.IAP.GetProductById(itemID);
            if (null != product)
            {
                _effectiveProducts.Add(product);
            }
        }
        return product != null ? product.formatPrice : string.Empty;
    }
}
