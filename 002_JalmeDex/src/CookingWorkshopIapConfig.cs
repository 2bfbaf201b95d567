/*
 * Defines the cooking-workshop purchase packs, loaded once from a resource asset and optionally
 * overridden by JSON read through SG_HotFix. Purchase refuses a pack whose
 * GActivity_CookingWorkshop buy count has reached its limit and otherwise asks Purchaser to buy
 * it. The success callback, PurchaseSucceed, grants the pack's items, increments the count, saves,
 * raises OnPurchaseSucceed and sends analytics with the endless record level. RetroactiveIap finds
 * a pack by store id and grants it and counts it without a store call. It does not fire the event
 * or send analytics.
 */
using System;
using CommonCode;
using JalmeDex;
using Shimmer;
using UnityEngine;

[CreateAssetMenu(fileName = "CookingWorkshopIapConfig", menuName = "Iap/CookingWorkshopIapConfig")]
public class CookingWorkshopIapConfig : ScriptableObject
{
    private static CookingWorkshopIapConfig _instance;

    /// <summary>
    /// One pack: store product id, the items granted per purchase, and _count, the most purchases
    /// Purchase allows.
    /// </summary>
    [Serializable]
    public class CookingWorkshopPackageData
    {
        public string _productId;
        public CompositeItemData[] _items;

        /// <summary>
        /// The Test version substitutes the id prefix; all other versions use _productId as is.
        /// Store calls and lookups by id all go through this value.
        /// </summary>
        public string rIapId => Vals.Inst._versionType._curVersion == versionType.Test
            ? _productId.Replace("com.shimmer.", "com.shimmer.cn.")
            : _productId;
        public int _count = 10;
    }

    [SerializeField]
    private CookingWorkshopPackageData[] _data;

    public System.Action OnPurchaseSucceed;

    public static CookingWorkshopIapConfig instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = ResLoader.Load<CookingWorkshopIapConfig>("Config/Iap/CookingWorkshopIapConfig");
                _instance.Init();
            }

            return _instance;
        }
    }

    private void Init()
    {
        try
        {
            HotReadData();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Replaces _data only when the read yields text that parses to a non-null array; otherwise the
    /// data serialized in the asset remains.
    /// </summary>
    private void HotReadData()
    {
        string str = SG_HotFix.Instance.SynRead("cookingWorkshopIap.txt");
        if (CommonCode.Ex.isNotNull(str))
        {
            CookingWorkshopPackageData[] temp = JsonRW.loadStr<CookingWorkshopPackageData[]>(str, false);
            if (temp == null)
            {
                return;
            }

            _data = temp;
        }
    }

    public static CookingWorkshopPackageData[] Data => instance._data;

    public void Purchase(int packIndex, System.Action onSucceed = null)
    {
        if (GActivity_CookingWorkshop.rInfo.GetBuyCount(packIndex) >= _data[packIndex]._count)
        {
            JalmeDex.Ex.showTip(CommonCode.Ex.local("hint_capsuletoysPackageIap_noCount"), Color.red);
            return;
        }

        Purchaser.Instance.BuyProduct(_data[packIndex].rIapId, () => PurchaseSucceed(packIndex, onSucceed), null);
    }

    /// <summary>
    /// The order is grant items, raise the buy count, save, then notify and report. The hint key
    /// gets packIndex + 1 appended, so pack 0 shows the text for "...purchaseSucceed1".
    /// </summary>
    public void PurchaseSucceed(int packIndex, System.Action onSucceed = null, bool isShowHint = true)
    {
        if (isShowHint)
        {
            JalmeDex.Ex.showTip(CommonCode.Ex.local("hint_cookingWorkshopIap_purchaseSucceed" + (packIndex + 1)),
                Color.green);
        }

        foreach (CompositeItemData d in _data[packIndex]._items)
        {
            Game_CompositeItem.AddItem(d);
        }

        GActivity_CookingWorkshop.rInfo.AddBuyCount(packIndex);
        Game_SaveLoad.save();
        OnPurchaseSucceed?.Invoke();
        Game_ExFunc.sendGa("IAP", "WorkshopPack", _data[packIndex].rIapId,
            Game_SaveLoad.rwEndlessRecordLevel.ToString(),
            $"{Ex_DataNetOp.getServerName()}_{Game_SaveLoad.rwRoleId}_{Game_SaveLoad.rwRoleLv}");
    }

    public bool IsIapId(string iapId)
    {
        return CommonCode.Ex.findIndex(_data, val => val.rIapId == iapId) >= 0;
    }

    public void RetroactiveIap(string iapId)
    {
        int index = CommonCode.Ex.findIndex(_data, val => val.rIapId == iapId);
        if (index <= -1)
        {
            return;
        }

        foreach (CompositeItemData d in _data[index]._items)
        {
            Game_CompositeItem.AddItem(d);
        }

        GActivity_CookingWorkshop.rInfo.AddBuyCount(index);
        JalmeDex.Ex.showTip(CommonCode.Ex.local("hint_cookingWorkshopIap_purchaseSucceed" + (index + 1)),
            Color.green);
        Game_SaveLoad.save();
    }
}
