/*
 * Loads season-card settings and handles buying the card's premium tier. On init, the config
 * asset's serialized data is replaced by seasonCardConfig.txt from the hot-fix reader when that
 * JSON is present and parses. Purchase sends the data's platform-adjusted product id to the
 * purchaser. On success, PurchaseSucceed shows a tip, unlocks the high award track in the save,
 * saves, runs the caller's callback and sends an analytics event. The plain classes below are the
 * serializable shape of that JSON: award levels with normal and high items, and daily and weekly
 * task groups.
 */
using System;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
[ConfigPath("Config/SeasonCardConfig")]
[CreateAssetMenu(fileName = "SeasonCardConfig", menuName = "Config/SeasonCardConfig")]
public class SeasonCardConfig : SingletonConfig<SeasonCardConfig>
{
    [SerializeField] SeasonCardData _data;
    public CommonCode.RefGameObject _ui;

    public SeasonCardData rData { get { return _data; } }
    protected override void OnInit()
    {
        HotReadData();
    }

    private void HotReadData()
    {
        var json = SingletonUnity<SG_HotFix>.Instance.SynRead("seasonCardConfig.txt");
        if (json.isNotNull())
        {
            var data = JsonRW.loadStr<SeasonCardData>(json, false);
            // A null parse result leaves the asset's serialized data untouched, as does empty
            // text.
            if(data == null)
            {
                return;
            }
            _data = data;
        }
    }

    public void Purchase(System.Action onSucceed = null)
    {
        Purchaser.Instance.BuyProduct(_data.rIapId, () =>
        {
            PurchaseSucceed(onSucceed);
        }, null);
    }

    public void PurchaseSucceed(System.Action onSucceed = null)
    {
        Ex.showTip("hint_seasonCardIap_purchaseSucceed".local(), Color.green);
        // The flag is set before saving so the save includes it; the callback runs afterwards.
        SeasonCardSave.Data._awardData._isUnlockHigh = true;
        Game_SaveLoad.save(true, null, null);
        onSucceed?.Invoke();
        // The event label joins the server name, real role id and role level with underscores.
        Game_ExFunc.sendGa("IAP", "SeasonPass", $"{Ex_DataNetOp.getServerName()}_{Game_SaveLoad.rwRoleId_real}_{Game_SaveLoad.rwRoleLv}");
    }
}

[Serializable]
public class SeasonCardData
{
    public string rIapId
    {
        get
        {
            // Only the CN_IOS version type rewrites the id's prefix; other builds use _productId
            // as stored.
            if (Vals.Inst._versionType._curVersion == versionType.CN_IOS)
            {
                return _productId.Replace("com.shimmer.", "com.shimmer.cn.");
            }
            return _productId;
        }
    }
    public SeasonCardAwardData _awardData;
    public SeasonCardTaskData _taskData;
    public string _productId;
}

[Serializable]
public class SeasonCardAwardData
{
    public SeasonCardAwardInfo[] _info;
    public string[] _uiBubbleItem;
    public int _maxLv = 70;
    public int _upgradeExp = 1000;
    public int _weekGetExpMax = 7000;
    public int _buyLvGemCost = 200;
}

[Serializable]
public class SeasonCardAwardInfo
{
    public int _lv;
    public SeasonCardAwardItem[] _normalData;
    public SeasonCardAwardItem[] _highData;
}

[Serializable]
public class SeasonCardAwardItem
{
    // Values of _itemType: a choose-one reward and a bundled gift show their own icons.
    public enum ItemType
    {
        Normal = 0,
        Select = 1,
        Gift = 2,
    }

    public CompositeItemData[] _itemData;
    public bool _isHigh;
    public int _itemType;
    public string _itemDataNameLang;
    public string _itemDataLang;
    public int _num;
    public bool _buyViewShow;
}

[Serializable]
public class SeasonCardTaskData
{
    public SeasonCardTaskGroup[] _dayTask;
    public SeasonCardTaskGroup[] _weekTask;
}

[Serializable]
public class SeasonCardTaskGroup
{
    public int _taskId;
    public Vals_Task.eTaskType _taskType;
    public int _taskRequire;
    public SeasonCardTaskInfo[] _taskInfo;
}

[Serializable]
public class SeasonCardTaskInfo
{
    public int _taskAmount;
    public int _taskExp;
}
}
