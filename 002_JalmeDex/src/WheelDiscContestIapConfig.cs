/*
 * Holds the wheel-disc contest purchase packs in a lazily loaded asset that a SG_HotFix JSON file
 * can override on first access. Purchase stops when GActivity_WheelDiscContest's buy count for the
 * pack has reached its _count; otherwise it asks Purchaser to buy the pack's rIapId. On success,
 * PurchaseSucceed grants the items, increments the count, saves, raises OnPurchaseSucceed and
 * reports the current boss stage to analytics. RetroactiveIap finds a pack by store id and grants
 * and counts it with no store call, event or analytics.
 */
using System;
using CommonCode;
using JalmeDex;
using Shimmer;
using UnityEngine;

[CreateAssetMenu(fileName = "WheelDiscContestIapConfig", menuName = "Iap/WheelDiscContestIapConfig")]
public class WheelDiscContestIapConfig : ScriptableObject
{
    private static WheelDiscContestIapConfig _instance;

    /// <summary>
    /// One pack: store product id, the items each purchase grants, and _count, the purchase limit.
    /// </summary>
    [Serializable]
    public class WheelDiscContestPackageData
    {
        public string _productId;
        public CompositeItemData[] _items;

        /// <summary>
        /// Test version ids get a prefix substitution; other versions return _productId unchanged.
        /// Store calls, lookups and analytics all use this value.
        /// </summary>
        public string rIapId => Vals.Inst._versionType._curVersion == versionType.Test
            ? _productId.Replace("com.shimmer.", "com.shimmer.cn.")
            : _productId;
        public int _count = 10;
    }

    [SerializeField]
    private WheelDiscContestPackageData[] _data;

    public System.Action OnPurchaseSucceed;

    public static WheelDiscContestIapConfig instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = ResLoader.Load<WheelDiscContestIapConfig>("Config/Iap/WheelDiscContestIapConfig");
                _instance.Init();
            }

            return _instance;
        }
    }

    private void Init()
    {
        try
        {
            // Exceptions here are swallowed, so a failed read keeps the serialized packs.
            HotReadData();
        }
        catch
        {
        }
    }

    private void HotReadData()
    {
        string str = SG_HotFix.Instance.SynRead("wheelDiscContestIap.txt");
        if (CommonCode.Ex.isNotNull(str))
        {
            WheelDiscContestPackageData[] temp = JsonRW.loadStr<WheelDiscContestPackageData[]>(str, false);
            if (temp == null)
            {
                return;
            }

            _data = temp;
        }
    }

    public static WheelDiscContestPackageData[] Data => instance._data;

    public void Purchase(int packIndex, System.Action onSucceed = null)
    {
        if (GActivity_WheelDiscContest.rInfo.GetBuyCount(packIndex) >= _data[packIndex]._count)
        {
            JalmeDex.Ex.showTip(CommonCode.Ex.local("hint_capsuletoysPackageIap_noCount"), Color.red, true);
            return;
        }

        Purchaser.Instance.BuyProduct(_data[packIndex].rIapId, () => PurchaseSucceed(packIndex, onSucceed), null);
    }

    public void PurchaseSucceed(int packIndex, System.Action onSucceed = null, bool isShowHint = true)
    {
        if (isShowHint)
        {
            JalmeDex.Ex.showTip(CommonCode.Ex.local("hint_wheelDiscContestIap_purchaseSucceed" + (packIndex + 1)),
                Color.green, true);
        }

        foreach (CompositeItemData d in _data[packIndex]._items)
        {
            Game_CompositeItem.AddItem(d);
        }

        GActivity_WheelDiscContest.rInfo.AddBuyCount(packIndex);
        Game_SaveLoad.save();
        OnPurchaseSucceed?.Invoke();

        // The stage is found from the saved lowest boss HP. An index equal to the number of stage
        // configs is reported as "last": with 4 configs, index 4 gives "process_last" and index 2
        // gives "process_2".
        int stageIndex = GActivity_WheelDiscContest.instance.GetBossStageCfgIndex(GActivity_WheelDiscContest.instance.GetSaveData()._bossMinHp);
        string stageStr = GActivity_WheelDiscContest.rInfo.rBossStageCfg.Length == stageIndex ? "last" : stageIndex.ToString();
        Game_ExFunc.sendGa("gameActivity", "monopoly", "process_" + stageStr, "iap", _data[packIndex].rIapId);
    }

    public bool IsIapId(string iapId)
    {
        return CommonCode.Ex.findIndex(_data, val => val.rIapId == iapId) >= 0;
    }

    /// <summary>
    /// Unlike PurchaseSucceed, this saves after showing the hint and skips the limit check,
    /// OnPurchaseSucceed and analytics; an unknown id does nothing.
    /// </summary>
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

        GActivity_WheelDiscContest.rInfo.AddBuyCount(index);
        JalmeDex.Ex.showTip(CommonCode.Ex.local("hint_wheelDiscContestIap_purchaseSucceed" + (index + 1)),
            Color.green);
        Game_SaveLoad.save();
    }
}
