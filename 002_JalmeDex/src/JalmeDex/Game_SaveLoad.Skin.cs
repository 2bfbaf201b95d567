/*
 * Stores skin data. The equipped skins are a four-slot array, and the skin bag is a Hashtable
 * under _key_item_skins whose keys are skin strings, with its capacity set by _skinSlot. The file
 * also holds reward keys and scores, shop sales and refresh data, the head icon, function-unlock
 * flags, BD recommendation state and the novices reward records. rSkins, GetSkinPackItems and
 * rShopSkinSales create and store an empty container on first read, so callers never get null from
 * them. Received novices ids are kept as comma-separated strings and cleaned up when they are
 * read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace JalmeDex {
public static partial class Game_SaveLoad {
    public static object[] rSkins {
        get {
            // On the first read, an empty four-slot array is created and stored, and later reads
            // return the stored array.
            var _arr = Inst.getData("rSkins", (object[])null);
            if (_arr == null) {
                _arr = new object[4];
                Inst.setData("rSkins", _arr);
            }
            return _arr;
        }
    }

    public static bool rwIsShowSuitSkins {
        get{
            return Inst.getData("rwIsShowSuitSkins", true);
        }
        set {
            Inst.setData("rwIsShowSuitSkins", value);
        }
    }

    public static void ClearSkinEquip() {
        Inst.delData("rSkins");
    }

    // 判断 itemStr 的皮肤是否被装备
    public static Int32 isSkinEquiped(string itemStr) {
        var _arr = rSkins;
        for (int i = 0; i < _arr.Length; i++) {
            // Slots that are empty or do not hold strings compare as null, so a null itemStr
            // matches the first empty slot.
            if (itemStr == _arr[i] as string) {
                return i;
            }
        }
        return -1;
    }


    // 返回装备皮肤包背包结构
    public static Hashtable GetSkinPackItems() {
        var _ht = Inst.getData(_key_item_skins, (Hashtable)null);
        if (_ht == null) {
            // Starts with an initial capacity of 128 and is stored immediately, so later reads
            // return this same table.
            _ht = Ex.sync(new Hashtable(128));
            Inst.setData(_key_item_skins, _ht);
        }
        return _ht;
    }

    public static bool rIsSkinpackFull(Int32 _addNumber = 0) {
		// The bag counts as full when the current count plus the pending additions reaches
		// capacity. For example, 98 items plus 2 more with a capacity of 100 returns true.
		if(GetSkinPackItems().Keys.Count + _addNumber >=  (Int32)Vals.Inst._exVals._skinSlot)
		{
      return true;
		}
        return false;
    }
    // 皮肤表
    public static void addSkinItemByName(string itemName) {
        // The generated skin string, not itemName, becomes the bag key.
        addSkinItem(Game_ItemSkin.genNewSkin(itemName));
    }
    public static void addSkinItem(string itemName) {
        // The skin string is the key, so adding the same string twice overwrites the entry instead
        // of adding a second one.
        Inst.setData(_key_item_skins, itemName, 1);
    }
	
	public static void clearSkinItem() {
        Inst.delData(_key_item_skins);
    }




    public static void delSkinItem(string _name) {
        Inst.delData(_key_item_skins, _name);
    }




	/// <summary>
	///   获取皮肤奖励钥匙数量(关卡开奖励的)
	/// </summary>
	/// <returns>The skin reward keys.</returns>
	public static int  GetSkinRewardKeys ()
	{
		return  Inst.getData(_key_glbData, _key_skin_rewardkey, 0);
	}

	/// <summary>
	///   设置皮肤奖励钥匙
	/// </summary>
	/// <param name="_number">Number.</param>
	public static void AddSkinRewardKeys(int _number , bool isAddCheckCheat=true)
	{
        if(isAddCheckCheat)
		    CheckManager.instance.AddCount(CheckManager.eCheckType.item, _number, "voucher_skin_normal");
		
		var _newnum = GetSkinRewardKeys() + _number;
		// Clamped to the range 0–9999999, so a negative _number can subtract but never push the
		// count below 0.
		_newnum = Mathf.Clamp(_newnum, 0, 9999999);
       Inst.setData(_key_glbData,_key_skin_rewardkey, _newnum);
    }

	/// <summary>
	///   获取皮肤商店的商品积分
	/// </summary>
    public static Int32 GetSkinRewardScores()
	{
		return Inst.getData(_key_glbData, _key_skin_rewardscore, 0);
	}
	
	/// <summary>
	///    设置皮肤商店的积分
	/// </summary>
	public static void SetSkinRewardScores(int _number) {
        Inst.setData(_key_glbData, _key_skin_rewardscore, _number);
	}
	
    public static Hashtable rShopSkinSales {
        get {
			var _ht = Inst.getData("rShopSkinSales", (Hashtable)null);
			if (_ht == null) {
				_ht = Ex.sync(new Hashtable());
				Inst.setData("rShopSkinSales", _ht);
			}
			return _ht;
        }
    }


#region 皮肤精灵----2017.9.20

	/// <summary>
	///  最后刷新皮肤时间
	/// </summary>
    static public long rwLastShopSkinRefresh {
        get {
            return Inst.getData(_key_glbData, "rwLastShopSkinRefresh",-1L);
        }
        set {
			Inst.setData(_key_glbData, "rwLastShopSkinRefresh", value);
        }
    }

    // 只有当灵犀次数不为0时  为true  无论窗口打开关闭打开关闭。 关闭后保持true状态
    static public Int32 rwLootSkinTimeRefreshShop {
        get {
            return Inst.getData(_key_glbData, "rwLootSkinTimeRefreshShop", 0);
        }
        set {
			Inst.setData(_key_glbData, "rwLootSkinTimeRefreshShop", value);
        }
    }
#endregion



	/// <summary>
	///  头像id 策划决定下架了，所以保留存档，但展示上不显示
	/// </summary>
    static public string rwHeadIconId {
        get { return Inst.getData("rwHeadIconId", "");}
        set { 
            Inst.setData("rwHeadIconId", value);
            // Saves right after each assignment, unlike most setters in this class.
            save();
        }
    }

    #region -------------------------------------------功能解锁状态----------------

    /// <summary>
	///  获取功能解锁状态
	/// </summary>
    static public bool GetFunctionNewUnlockState(string functionType) {
        // Defaults to true until a value of false is stored for that function type.
        return Inst.getData(_key_functionNewUnlock,functionType, true);
    }

    /// <summary>
	///   设置功能解锁状态
	/// </summary>
    static public void SetFunctionNewUnlockState(string functionType, bool value)
    {
        Inst.setData(_key_functionNewUnlock, functionType, value);
    }
    #endregion

    #region BD推荐
    public static string rwCurBDRecommendation {
        get {
            string _id = Inst.getData(_key_BDRecommendation, _key_BDRecommendationId, string.Empty);

            // An id that Vals_BDRecommendation does not recognise is reset to empty and written
            // back, so this getter can modify the save.
            if (_id.isNotNull() && !Vals_BDRecommendation.Inst.hasBDRecommendationID(_id))
            {
                _id = string.Empty;
                rwCurBDRecommendation = _id;
                return _id;
            }

            return _id;
        }
        set {
			Inst.setData(_key_BDRecommendation, _key_BDRecommendationId, value);
        }
    }

    /// <summary>
	///  BD推荐仿宝石第一次打开的 tip
	/// </summary>
    public static bool rwBDRecommendationFirstOpen {
        get {
			return Inst.getData(_key_BDRecommendation, _key_BDRecommendationFirstOpen , false);
        }
        set {
			Inst.setData(_key_BDRecommendation, _key_BDRecommendationFirstOpen, value);
        }
    }

    /// <summary>
	///  是否使用过BD推荐的相关功能
	/// </summary>
    public static bool rwBDRecommendationFirstUse {
        get {
			return Inst.getData(_key_BDRecommendation, _key_BDRecommendationFirstUse, false);
        }
        set {
			Inst.setData(_key_BDRecommendation, _key_BDRecommendationFirstUse, value);
        }
    }
    #endregion

    #region 叔叔馈赠
    /// <summary>
    /// 叔叔馈赠是否付款
    /// </summary>
    public static bool rwIsPayNovicesReward {
        get {
            return Inst.getData(_key_novices, _isPayNovicesReward, false);
        }
        set {
            Inst.setData(_key_novices, _isPayNovicesReward, value);
        }
    }

    /// <summary>
    /// 叔叔馈赠给付款奖励时选择的结果
    /// </summary>
    public static int rwNovicesRewardPaySelect {
        get {
            return Inst.getData(_key_novices, _novicesRewardPaySelect, 0);
        }
        set {
            Inst.setData(_key_novices, _novicesRewardPaySelect, value);
        }
    }

    /// <summary>
    /// 设置领取ID
    /// </summary>
    public static void SetPayNovicesReceivedID(int id)
    {
        // Appends the id to a comma-separated list without a duplicate check. For example, "3,5"
        // plus 7 becomes "3,5,7". Negative ids are logged and not stored.
        if(id >= 0)
        {
            string _id = Inst.getData(_key_novices, _novicesReward_payReceivedID,"");
            if (_id.isNotNull())
            {
                _id = _id + "," + id.ToString();
            }
            else
            {
                _id = id.ToString();
            }

            Inst.setData(_key_novices, _novicesReward_payReceivedID, _id);
        }
        else
        {
            Debug.LogError("叔叔馈赠 领取ID异常,ID为：" + id.ToString());
        }
    }

    /// <summary>
    /// 获取付费免费奖励
    /// </summary>
    public static int[] GetPayNovicesReceivedID()
    {
        // Parses the list and drops any piece that is not a number or is negative. If something
        // was dropped and valid ids remain, the cleaned list is written back; for example,
        // "3,x,-1,5" returns [3,5] and stores "3,5". Returns null when no valid id remains.
        string _ids = Inst.getData(_key_novices, _novicesReward_payReceivedID,"");
        if (_ids.isNull())
            return null;
        string[] _idStrs = _ids.Split(',');
        List<int> _idList = new List<int>();
        bool _setFixData = false;
        for (int i = 0; i < _idStrs.Length; i++)
        {
            int _id = -1;
            if (int.TryParse(_idStrs[i], out _id))
            {
                if(_id >= 0)
                {
                    _idList.Add(_id);
                }
                else
                {
                    _setFixData = true;
                }
            }
            else
            {
                _setFixData = true;
            }
        }

        if (_setFixData && _idList.Count > 0)
        {
            string _id = _idList[0].ToString();
            for (int i = 1; i < _idList.Count; i++)
            {
                _id = _id + "," + _idList[i].ToString();
            }
            Inst.setData(_key_novices, _novicesReward_payReceivedID, _id);
        }
        
        if(_idList.Count > 0)
        {
            return _idList.ToArray();
        }
        return null;
    }

    /// <summary>
    /// 叔叔馈赠上次领取时选择ID,主要用于判断是否有未领取奖励
    /// </summary>
    public static int rwNovicesRewardSelect {
        get {
            // Negative stored values read as 0.
            return Inst.getData(_key_novices, _novicesRewardSelect, 0).max(/*最小值*/0);
        }
        set {
            Inst.setData(_key_novices, _novicesRewardSelect, value);
        }
    }

    public static bool isHaveNovicesReceived {
        get {
            // Defaults to true until a value is stored.
            return Inst.getData(_key_novices, _isHaveNovicesReceived, true);
        }
        set {
            Inst.setData(_key_novices, _isHaveNovicesReceived, value);
        }
    }

    /// <summary>
    /// 设置领取ID
    /// </summary>
    public static void SetNovicesReceivedID(int id)
    {
        if (id >= 0)
        {
            string _id = Inst.getData(_key_novices, _novicesReward_receivedID, "");
            if (_id.isNotNull())
            {
                _id = _id + "," + id.ToString();
            }
            else
            {
                _id = id.ToString();
            }

            Inst.setData(_key_novices, _novicesReward_receivedID, _id);
        }
        else
        {
            Debug.LogError("叔叔馈赠 领取ID异常,ID为：" + id.ToString());
        }
    }

    /// <summary>
    /// 获取付费免费奖励
    /// </summary>
    public static int[] GetNovicesReceivedID()
    {
        // Same parsing and clean-up as GetPayNovicesReceivedID, but for the list kept under
        // _novicesReward_receivedID.
        string _ids = Inst.getData(_key_novices, _novicesReward_receivedID, "");
        if (_ids.isNull())
            return null;
        string[] _idStrs = _ids.Split(',');
        List<int> _idList = new List<int>();
        bool _setFixData = false;
        for (int i = 0; i < _idStrs.Length; i++)
        {
            int _id = -1;
            if (int.TryParse(_idStrs[i], out _id))
            {
                if (_id >= 0)
                {
                    _idList.Add(_id);
                }
                else
                {
                    _setFixData = true;
                }
            }
            else
            {
                _setFixData = true;
            }
        }

        if (_setFixData && _idList.Count > 0)
        {
            string _id = _idList[0].ToString();
            for (int i = 1; i < _idList.Count; i++)
            {
                _id = _id + "," + _idList[i].ToString();
            }
            Inst.setData(_key_novices, _novicesReward_receivedID, _id);
        }

        if (_idList.Count > 0)
        {
            return _idList.ToArray();
        }
        return null;
    }
    #endregion
}
}
