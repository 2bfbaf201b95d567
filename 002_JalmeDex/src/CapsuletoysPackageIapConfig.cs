/*
 * Holds the capsule-toy purchase packs as a lazily loaded asset, whose serialized array may be
 * replaced by JSON read through SG_HotFix on first access. Purchase compares the activity's buy
 * count for a pack with that pack's limit, then asks Purchaser to buy it. On success,
 * PurchaseSucceed grants the items, raises the count, saves, fires OnPurchaseSucceed and sends
 * analytics. RetroactiveIap grants a pack found by store id without the store call, the event or
 * analytics. Every store call and id lookup uses rIapId rather than the raw _productId.
 */
using System;
using CommonCode;
using JalmeDex;
using Shimmer;
using UnityEngine;

[CreateAssetMenu(fileName = "CapsuletoysPackageIapConfig", menuName = "Iap/CapsuletoysPackageIapConfig")]
public class CapsuletoysPackageIapConfig : ScriptableObject
{
    private static CapsuletoysPackageIapConfig _instance;

    /// <summary>
    /// One pack: its store product id, the items each purchase grants, and _count, the purchase
    /// limit that Purchase checks against the activity's buy count.
    /// </summary>
    [Serializable]
    public class CapsuletoysPackageData
    {
        public string _productId;
        public CompositeItemData[] _items;

        /// <summary>
        /// In the Test version the product id gets a prefix substitution; otherwise it is returned
        /// unchanged. IsIapId and RetroactiveIap compare against this form, so ids passed in must
        /// match it.
        /// </summary>
        public string rIapId => Vals.Inst._versionType._curVersion == versionType.Test
            ? _productId.Replace("com.shimmer.", "com.shimmer.cn.")
            : _productId;
        public int _count = 10;
    }

    [SerializeField]
    private CapsuletoysPackageData[] _data;

    public System.Action OnPurchaseSucceed;

    public static CapsuletoysPackageIapConfig instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = ResLoader.Load<CapsuletoysPackageIapConfig>("Config/Iap/CapsuletoysPackageIapConfig");
                _instance.Init();
            }

            return _instance;
        }
    }

    private void Init()
    {
        // Any exception from the hot-fix read is swallowed, so the serialized _data stays in use.
        try
        {
            HotReadData();
        }
        catch
        {
        }
    }

    private void HotReadData()
    {
        string str = SG_HotFix.Instance.SynRead("capsuletoysPackageIap.txt");
        if (CommonCode.Ex.isNotNull(str))
        {
            CapsuletoysPackageData[] temp = JsonRW.loadStr<CapsuletoysPackageData[]>(str, false);
            if (temp == null)
            {
                return;
            }

            _data = temp;
        }
    }

    public static CapsuletoysPackageData[] Data => instance._data;

    public void Purchase(int packIndex, System.Action onSucceed = null)
    {
        if (GActivity_CapsuleToysConfig.rInfo.GetBuyCount(packIndex) >= _data[packIndex]._count)
        {
            JalmeDex.Ex.showTip(CommonCode.Ex.local("hint_capsuletoysPackageIap_noCount"), Color.red);
            return;
        }

        Purchaser.Instance.BuyProduct(_data[packIndex].rIapId, () => PurchaseSucceed(packIndex, onSucceed), null);
    }

    public void PurchaseSucceed(int packIndex, System.Action onSucceed = null, bool isShowHint = true)
    {
        if (isShowHint)
        {
            JalmeDex.Ex.showTip(CommonCode.Ex.local("hint_capsuletoysPackageIap_purchaseSucceed" + (packIndex + 1)),
                Color.green);
        }

        foreach (CompositeItemData d in _data[packIndex]._items)
        {
            Game_CompositeItem.AddItem(d);
        }

        GActivity_CapsuleToysConfig.rInfo.AddBuyCount(packIndex);
        Game_SaveLoad.save();
        OnPurchaseSucceed?.Invoke();
        // VIP level is reported divided by ten, e.g. 35 gives "3"; a level of zero or lower gives
        // "-1".
        Game_ExFunc.sendGa("IAP", "BuyGachaPack", _data[packIndex].rIapId,
            Game_SaveLoad.rwVipLv > 0 ? ((int)(Game_SaveLoad.rwVipLv / 10)).ToString() : "-1",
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

        GActivity_CapsuleToysConfig.rInfo.AddBuyCount(index);
        JalmeDex.Ex.showTip(CommonCode.Ex.local("hint_capsuletoysPackageIap_purchaseSucceed" + (index + 1)),
            Color.green);
        Game_SaveLoad.save();
    }
}
