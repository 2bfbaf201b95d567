/*
 * Gathers save-data accessors for activities, ads, seasons and server zone into one slice of the
 * static Game_SaveLoad partial class. Nearly every member reads or writes a (group key, sub-key)
 * pair through Inst.getData and Inst.setData, passing a default that comes back when the pair is
 * missing. Group-wide resets go through Inst.delData on the whole key. Currency-like counters are
 * stored scrambled with Sec_Bit.encode under _secKey or _secKey_s and decoded on every read.
 * Structured records are kept as JSON strings via JsonRW and rebuilt on each access, while the
 * server zone, bind-code cache and test-save wipe use PlayerPrefs directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DataNet;
using CommonCode;
using CodeStage.AntiCheat.ObscuredTypes;
using SeasonProperty;
using UnityEngine;
using static JalmeDex.Game_ExFunc;
using static JalmeDex.Ex_DataNetOp;
using JalmeDex.Ads;

namespace JalmeDex
{
	public static partial class Game_SaveLoad
	{
		/******************************************的通用接口******************************************/
		static             char[] _randChars      = 
		{
			'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M',
			'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z',
			'0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
		};

		/// <summary>
		/// Uppercase letters only, 26 entries, whereas the array above also has the ten digits for
		/// 36 entries.
		/// </summary>
		static             char[] _randLetters    = 
		{
			'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M',
			'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z',
		};

		static             int    _frameCount     = -1;
		static             bool   isCheckOldSeasonPerks = true;
		static             System.Collections.Hashtable _perksBackup   = Ex.sync(new Hashtable(512));
		static             System.Collections.Hashtable _weaponPerksBackup = Ex.sync(new Hashtable(512));
		//
		public static int      _maxShardNum       = 200;
		public static int      rwRoleExpOffset = 0;
		static string         _handBook         = "handBook";
		static string         _handBookBuyEqNum = "buyEqNum";

        public static bool    _rtIsFirstGameStart = true;//JalmeDex.Update.cs初始化的时候初始化
		public static bool    _rtIsFirstPopWindows = true;
		static int            _lastSpdLv          = -1;
		static int            _curSpdLv           = -1;
		static bool           _isTimeInit         = false;
		static long           _timeOnServer       = -1L;
		static float          _timeLocalOnServerTimeGet = -1;
		static float          _syncTimeStamp            = 0f;
		static long      _rtZoneOffset = -1;
		/// <summary>
		/// Held as an ObscuredInt from the anti-cheat library rather than a plain int, and starts
		/// at 1.
		/// </summary>
		static ObscuredInt _endlessMultipleNum = 1;
		public static Hashtable        _endlessMultipleAward = Ex.sync(new Hashtable());
		public static DayOfWeek _weekResetType = DayOfWeek.Monday;
		//
		public static string  _key_reviewGuide = "_key_reviewGuide";
		//
		public delegate void   SaveDataToServerDelegate(Action onOk, Action onFail);
		//【赛季通行证任务重置】出赛季版本时这个设置成新值，之前就是成老值（任务数据的重置）赛季奖励
		static string[]       _season_key_endAward = new string[]{"_key_s1Award"};//期数名称用来判定倒计时的，时间到了为0，够时间了就执行
		/// <summary>
		/// Like _season_key_endAward, each of these arrays holds a single key.
		/// </summary>
		static string[]       _seasonAllRank = new string[] {"_s1AllRank"};
		static string[]       _seasonNewPlayRank = new string[] { "_s1SeasonRank" };
		//
		public enum eEndlessMultipleAwardType{
			currency = 0,
			item = 1,
			dungeonShard,
			s2Ghost,
			s3Ticket,
			s1Mat,
			s6Ore,
		};
		/// <summary>
		/// gem and coin follow gold, giving 1 and 2.
		/// </summary>
		public enum eEndlessMultipleCurrencyType{
			gold = 0,
			gem,
			coin,
		};

		
        public static void ClearNovicesReceivedData()
        {
            // Removes every sub-key stored under the novices group in one call.
            Inst.delData(_key_novices);
        }

		/******************************************叛军宝箱******************************************/
		public static void     AddRebelGiftCount(int count){
			// The default is itself encoded, so a missing entry goes through the same decode as a
			// stored one; count may be negative to spend.
			int cnt = Sec_Bit.decode(Inst.getData<int>(_key_rebelGift, _rebelGiftCount, Sec_Bit.encode(0, _secKey)), _secKey);
			cnt += count;
			// The sum is clamped to the range 0 to _rebelGiftMaxCount before encoding. For
			// example, a stored 3 with count -5 gives -2, and 0 is written.
			Inst.setData(_key_rebelGift, _rebelGiftCount, Sec_Bit.encode(cnt.max(0).min(_rebelGiftMaxCount), _secKey));
			Ex_DataNetOp.SendGameLog(DataNet.LogTag.Resource, "叛军宝箱", string.Format("{0}->{1}", cnt - count, cnt), DataNet.LogScene.None, DataNet.LogSourceType.RebelGift);
		}
		/// <summary>
		/// Reads the same encoded entry that AddRebelGiftCount writes. There is no setter, so every
		/// change goes through AddRebelGiftCount.
		/// </summary>
		public static int      rRebelGiftCount { get { return Sec_Bit.decode(Inst.getData<int>(_key_rebelGift, _rebelGiftCount, Sec_Bit.encode(0, _secKey)), _secKey); } }

		/******************************************玩家技能******************************************/
		public static void     SetSkillData(string name, string data){
			// The save is written first. Only when a level is running with a live player is the
			// same data also pushed to that player.
			Inst.setData(_key_player_skill, name, data);
			if(Game_Level.rIsInLevel && Game_Level.rwInst.rPlayer != null)
				Game_Level.rwInst.rPlayer.setSkillExData(name, data);
        }
		/// <summary>
		/// Returns an empty string when the skill has no stored data.
		/// </summary>
		public static string   GetSkillData(string name){ return Inst.getData<string>(_key_player_skill, name, ""); }

		/******************************************自动冒险******************************************/
		public static void AddAutoAgentia(string agentiaID)
		{
			// Writes only when the flag is not already true.
			if (Inst.getData<bool>(_key_AutoAgentia, agentiaID, false) == false)
			{
				Inst.setData(_key_AutoAgentia, agentiaID, true);
			}
		}

		public static void RemoveAutoAgentia(string agentiaID)
		{
			// Presence is checked first so delData is only called for an existing sub-key.
			if (Inst.hasData(_key_AutoAgentia, agentiaID) == true)
			{
				Inst.delData(_key_AutoAgentia, agentiaID);
			}
		}

		public static bool HasAutoAgentia(string agentiaID)
		{
			// Tests presence rather than the stored bool; AddAutoAgentia only ever writes true.
			return Inst.hasData(_key_AutoAgentia, agentiaID);
		}

        //添加自动养成功能
        public static Hashtable GetAutoAgentia
        {
            get
            {
                // Null is the default, so callers get null rather than an empty table when nothing
                // has been added.
                Hashtable hashtable = Inst.getData<Hashtable>(_key_AutoAgentia, null);
                return hashtable;
            }
        }

        /******************************************新年活动******************************************/
		public static bool   rwNewYearGemHongBao { get { checkDailyReset(); return Inst.getData<bool>(_key_newYear, "rwNewYearGemHongBao", true); } set { Inst.setData(_key_newYear, "rwNewYearGemHongBao", value); } }
		/// <summary>
		/// There is no checkDailyReset call here, unlike rwNewYearGemHongBao, which runs that check
		/// before every read.
		/// </summary>
		public static bool   rwNewYearExGemHongBao { get { return Inst.getData<bool>(_key_newYear, "rwNewYearExGemHongBao", true); } set { Inst.setData(_key_newYear, "rwNewYearExGemHongBao", value); } }
		/// <summary>
		/// The index is appended to the sub-key, so index 2 reads rNewYearGoldHongBao2. Any index
		/// never written reads as true.
		/// </summary>
		public static bool   rNewYearGoldHongBao(int index) { return Inst.getData<bool>(_key_newYear, "rNewYearGoldHongBao" + index, true); }
		/// <summary>
		/// Builds the same sub-key as the reader above, including its r prefix, so both sides
		/// address one entry.
		/// </summary>
		public static void   wNewYearGoldHongBao(int index, bool value) { Inst.setData(_key_newYear, "rNewYearGoldHongBao" + index, value); }
		public static int    rwNewYearEvent { get { checkDailyReset(); return Inst.getData<int>(_key_newYear, "rwNewYearEvent", 0); } set { Inst.setData(_key_newYear, "rwNewYearEvent", value); } }//今日不再看了活动下次登陆的时候是不是还上线(0标识可以添加、-1今日不提醒、-2已经领取了奖励)
		/// <summary>
		/// Defaults to -2 when unset, whereas rwNewYearEvent defaults to 0. Both run
		/// checkDailyReset before reading.
		/// </summary>
		public static int    rwIsReceivedNewYearEvent { get { checkDailyReset(); return Inst.getData<int>(_key_newYear, "rwIsReceivedNewYearEvent", -2); } set { Inst.setData(_key_newYear, "rwIsReceivedNewYearEvent", value); } }//今日不再看了活动下次登陆的时候是不是还上线(0标识可以添加、-1今日不提醒、-2已经领取了奖励)
		/// <summary>
		/// A fresh empty array is the default, so a missing entry never reads as null.
		/// </summary>
		public static int[] rwAllNewYearEvent { get { return Inst.getData<int[]>(_key_newYear, "rwAllNewYearEvent", new int[0]); } set { Inst.setData(_key_newYear, "rwAllNewYearEvent", value); } }//当天是否提醒列表
		/// <summary>
		/// Wipes the whole New Year group, including every indexed gold key.
		/// </summary>
		public static void   delNewYear(){ Inst.delData(_key_newYear); }

		/******************************************新年商城******************************************/
		public static void delNewYearIap() { Inst.delData(_key_newYearIap); }
		//
		public static void SetNewYearIapWeekAddCount(string type, bool value)
		{
			// The type string is appended to the sub-key, so each type keeps its own flag.
			Game_SaveLoad.Inst.setData(_key_newYearIap, "isNewYearIapWeekAddCount_" + type, value);
		}
		public static bool GetNewYearIapWeekAddCount(string type)
		{
			// A type that was never set reads as true.
			bool isNewYearIapWeekAddCount = Game_SaveLoad.Inst.getData<bool>(_key_newYearIap, "isNewYearIapWeekAddCount_" + type, true);
			return isNewYearIapWeekAddCount;
		}

        /******************************************挑战活动play******************************************/
        public static bool   rwChallengeActivitiesGem { get { return Inst.getData<bool>(_key_challengeActivities, "rwChallengeActivitiesGem", true); } set { Inst.setData(_key_challengeActivities, "rwChallengeActivitiesGem", value); } }
		public static bool	 rwChallengeActivitiesShard { get { return Inst.getData<bool>(_key_challengeActivities, "rwChallengeActivitiesShard", true); } set { Inst.setData(_key_challengeActivities, "rwChallengeActivitiesShard", value); } }
		/// <summary>
		/// Defaults to -2 when nothing is stored, while rwChallengeAwardNum below defaults to 2.
		/// </summary>
		public static int    rwChallengeActivitiesEndLess { get { return Inst.getData<int>(_key_challengeActivities, "rwChallengeActivitiesEndLess", -2); } set { Inst.setData(_key_challengeActivities, "rwChallengeActivitiesEndLess", value); } }
		public static int    rwChallengeMaxRoomNum { get { return Inst.getData<int>(_key_challengeActivities, "rwChallengeMaxRoomNum", 0); } set { Inst.setData(_key_challengeActivities, "rwChallengeMaxRoomNum", value); } }
		public static int    rwChallengeAwardNum { get { return Inst.getData<int>(_key_challengeActivities, "rwChallengeAwardNum", 2); } set { Inst.setData(_key_challengeActivities, "rwChallengeAwardNum", value); } }

		public static bool   rwCurExistsChallengeEvent { get { return Inst.getData<bool>(_key_challengeActivities, "rwCurExistsChallengeEvent", false); } set { Inst.setData(_key_challengeActivities, "rwCurExistsChallengeEvent", value); } }

		/// <summary>
		/// The caller chooses both the group key and the sub-key, so any activity can keep an int
		/// code without its own property. Missing codes read as 0.
		/// </summary>
		public static int GetActivitiesCode(string key, string subKey)
		{
			return Inst.getData<int>(key, subKey, 0);
		}

		public static void SetActivitiesCode(string key, string subKey, int code)
		{
			Inst.setData(key, subKey, code);
		}

		/// <summary>
		/// Deletes the whole group, unlike ClearActivityData, which removes a single sub-key.
		/// </summary>
		public static void ClearAllActivityData(string key)
		{
			Inst.delData(key);
		}

        public static void ClearActivityData(string key, string subKey)
		{
			Inst.delData(key, subKey);
		}

		/// <summary>
		/// Reads 0 when no time is stored. The value is whatever long the caller wrote with
		/// SetActivityLastTime.
		/// </summary>
		public static long GetActivityLastTime(string key, string subKey)
		{
			return Inst.getData<long>(key, subKey, 0);
		}

		

		public static void SetActivityLastTime(string key, string subKey, long time)
		{
			Inst.setData(key, subKey, time);
		}

        /// <summary>
        /// Typed form of the accessors above; defVal comes back when the pair is missing.
        /// </summary>
        public static T GetActivitiesData<T>(string key, string subKey, T defVal)
        {
			T obj = Inst.getData<T>(key, subKey, defVal);
			return obj;
		}
		
		public static void SetActivitiesData<T>(string key, string subKey, T value)
		{
			Inst.setData(key, subKey, value);
		}
		
		/******************************************灵体套装******************************************/
		public static int      rwGhostCost { get { return Inst.getData<int>(_key_ghostPack, _key_ghostCost, 0); } set { Inst.setData(_key_ghostPack, _key_ghostCost, value); } }

		#region [清空服测档]
		public static void ClearSaveInTestMod()
		{
			// Returns at once outside the test server, so the wipe below only runs there.
			if (NetGateWhiteList.Inst.isInTestServer() == false)
				return;

			// Deletes the local Saves folder recursively, including any subfolders.
			var dir_test = Application.persistentDataPath + "/Saves/";
			if (Directory.Exists(dir_test))
				Directory.Delete(dir_test, true);

			PlayerPrefs.DeleteKey("_userSystemAccountID");
			// Points the active slot back to 0 after the account id is removed.
			PlayerPrefs.SetInt("saveSlot", 0);

			// Clears slots 0 to 9, ten in all, each with its save blob and five arena keys.
			for (int slot = 0; slot < 10; ++slot)
			{
				PlayerPrefs.DeleteKey("saveData" + slot);
				PlayerPrefs.DeleteKey("rwArenaLv" + slot);
				PlayerPrefs.DeleteKey("rwArenaScore" + slot);
				PlayerPrefs.DeleteKey("rwArenaTag" + slot);
				PlayerPrefs.DeleteKey("rwArenaMapStay" + slot);
				PlayerPrefs.DeleteKey("rwArenaMapData" + slot);
			}

			// Writes the PlayerPrefs changes to disk now instead of waiting for the application to
			// quit.
			PlayerPrefs.Save();
		}
		#endregion

		#region  [广告]

		public static RewardedAdSaveData GetRewardedAdData(eAdsRewardedIdType type)
		{
			// Each ad type keeps its own JSON string under _keyAds, keyed by the enum name.
			var _string = Inst.getData(_keyAds, type.ToString(), "");
			RewardedAdSaveData saveData = null;
			if (_string.isNotNull())
			{
				saveData = JsonRW.loadStr<RewardedAdSaveData>(_string, false);
			}
			// Covers both an empty entry and JSON that fails to parse, so the result is never null
			// and a fresh record carries its _type.
			if (saveData == null)
			{
				saveData = new RewardedAdSaveData();
				saveData._type = type.ToString();
			}
			return saveData;
		}

		public static void SetRewardedAdData(eAdsRewardedIdType type, RewardedAdSaveData data)
		{
			string _string = "";
			// A null record is stored as an empty string. GetRewardedAdData treats that as missing
			// and returns a fresh record.
			if (data != null)
			{
				_string = JsonRW.saveStr(data, false);
			}

			Inst.setData(_keyAds, type.ToString(), _string);
		}
		public static void DelRewardedAdData(eAdsRewardedIdType type)
		{
			Inst.delData(_keyAds, type.ToString());
		}

		public static void ClearRewardedAdData()
		{
			// Clears both the plain ad group and the cooldown group. The cooldown group also holds
			// the total price and count properties below.
			Inst.delData(_keyAds);
			Inst.delData(_keyAdsCd);
		}
		// 有冷却的广告
		public static void SetRewardedAdBuffData(eAdsRewardedIdType type, RewardedAdBuffSaveData data)
		{
			string _string = "";
			if (data != null)
			{
				_string = JsonRW.saveStr(data, false);
			}

			// Same encoding as SetRewardedAdData, but under _keyAdsCd.
			Inst.setData(_keyAdsCd, type.ToString(), _string);
		}
		public static RewardedAdBuffSaveData GetRewardedAdBuffData(eAdsRewardedIdType type)
		{
			var _string = Inst.getData(_keyAdsCd, type.ToString(), "");
			RewardedAdBuffSaveData saveData = null;
			if (_string.isNotNull())
			{
				saveData = JsonRW.loadStr<RewardedAdBuffSaveData>(_string, false);
			}
			else
			{
				saveData = new RewardedAdBuffSaveData();
				saveData._type = type.ToString();
			}
			return saveData;
		}
		#endregion

		#region 广告限免

		public static bool rwAdsGemRefreshHint { get { return Inst.getData<bool>(_key_glbData, _key_adsGemRefresh_hint, true); } set { Inst.setData(_key_glbData, _key_adsGemRefresh_hint, value); } }

		/// <summary>
		/// These three totals share _keyAdsCd with the per-type cooldown records, so
		/// ClearRewardedAdData resets them too.
		/// </summary>
		public static float rwRewardedAdTotalPrice { get { return Inst.getData<float>(_keyAdsCd, _keyRewardedAdTotalPrice, 0); } set { Inst.setData(_keyAdsCd, _keyRewardedAdTotalPrice, value); } }
		public static float rwRewardedAdAccumulatedPrice { get { return Inst.getData<float>(_keyAdsCd, _keyRewardedAdAccumulatedPrice, 0); } set { Inst.setData(_keyAdsCd, _keyRewardedAdAccumulatedPrice, value); } }
		public static int rwRewardedAdTotalCount { get { return Inst.getData<int>(_keyAdsCd, _keyRewardedAdTotalCount, 0); } set { Inst.setData(_keyAdsCd, _keyRewardedAdTotalCount, value); } }

		#endregion

		#region 新春活动eventlogging 打点
		static string _key_GameActivity_publicWelfard = "_key_GameActivity_PublicWelfard";		//是否获得了福利补偿

		public static bool GetFireBaseDotEventState(string fireBaseKey)
		{
			// Every flag lives in the fireBaseDotEventState group under the caller's key, and
			// reads false until SetFireBaseDotEventState writes it.
			return Inst.getData<bool>("fireBaseDotEventState", fireBaseKey, false);
		}

		public static void SetFireBaseDotEventState(string fireBaseKey, bool value)
		{
			Inst.setData("fireBaseDotEventState", fireBaseKey, value);
		}
		#endregion

		#region [赛季相关]

		/// <summary>
		/// 重置赛季存档
		/// </summary>
		public static void ResetSeasonSaveData()
		{
			// Drops the season property, wildpark battle, boss-damage and rank-reward groups.
			// _keySWAllRankAward and the participated-season list are left in place.
			Inst.delData(_keySeasonProperty);
			Inst.delData(_keySeasonWildparkBattle);
			Inst.delData(_keySWBattleDamageRecord);          //BOSS伤害记录
			Inst.delData(_keySWRankAward);                   //赛季排行榜奖励领取缓存
			Season3.Season3Data.Data.ResetShopSeason();          //赛季3商店刷新次数重置

			//清除本地的物品缓存仅S1的物品
			foreach (var item in SingletonConfig<SPConfig>.instance._seasonResetItem)
			{
				// Entries are skipped when null or when no prefab exists for them, and only items
				// of type other are cleared.
				if (item.isNull())
					continue;
				Game_Item item_itemConfig = Game_Item.getPfb(item);
				if (item_itemConfig == null)
					continue;
				if (item_itemConfig.rType == eItemType.other)
				{
					// Adds the negative of the count held across groups, so 7 held becomes
					// addItem(-7) and reaches zero. The warehouse record is then dropped as well.
					addItem(item, -getItemNumInAnyGroup(item), true, false);
					WarehouseSave.instance.RemoveItem(item, ItemGroup.None);
				}
			}

			// Runs once, after all configured items are processed.
			WarehouseSave.Recycle();
		}

        public static void CloseLastUI() {
		    Inst.closeLastUI();
        }
        
		/// <summary>
		/// Uses the single-key overloads, so the whole season property is one string that defaults
		/// to empty.
		/// </summary>
		public static string rwSeasonProperty { get { return Inst.getData<string>(_keySeasonProperty, ""); } set { Inst.setData(_keySeasonProperty, value); } }//赛季数据

		/// <summary>
		/// 今日挑战次数
		/// </summary>
		public static int rSWDailyChallengeCount => SeasonWildpark.SWBattleManager.Instance._challengesCount;
		/// <summary>
		/// Stored encoded under _secKey_s. The setter reads the old value, writes, then reads back
		/// through the getter, so going from 40 to 55 logs 40, 15 and 55.
		/// </summary>
		public static int rwSWCoin
		{
			get { int a = (Inst.getData<int>(_keySeasonWildparkBattle, _subShopCoin, Sec_Bit.encode(0, _secKey_s))); return Sec_Bit.decode(a, _secKey_s); }
			set { int old = rwSWCoin; Inst.setData(_keySeasonWildparkBattle, _subShopCoin, Sec_Bit.encode(value, _secKey_s));
				  Ex_DataNetOp.SendGameLog(DataNet.LogTag.Resource, "赛季狩猎积分", string.Format("老:{0},变量:{1},新:{2}",old, rwSWCoin - old, rwSWCoin), DataNet.LogScene.SeasonWildpark ,DataNet.LogSourceType.None);
			}
		}
		//
		private static SeasonWildpark.SWShopSaveData GetSWShopSaveData(string itemId)
		{
			// The whole shop history is one JSON array under _subShopChange. Nothing stored, or a
			// failed parse, yields null.
			string iStr = Inst.getData<string>(_keySeasonWildparkBattle, _subShopChange, "");
			if (iStr.isNull())
				return null;
			var sd = JsonRW.loadStr<SeasonWildpark.SWShopSaveData[]>(iStr, false);
			if (sd == null)
				return null;
			// Null when no record matches itemId.
			return sd.find((val) => { return val._itemId == itemId; });
		}
		
		public static int GetSWShopChangeCount(string itemId)
		{
			var saveData = GetSWShopSaveData(itemId);
			// Missing data counts as zero exchanges.
			if (saveData == null)
				return 0;
			return saveData._count;
		}

		public static void AddSWShopChangeCount(string itemId)
		{
			// Each call reads, edits and rewrites the whole array.
			string iStr = Inst.getData<string>(_keySeasonWildparkBattle, _subShopChange, "");
			List<SeasonWildpark.SWShopSaveData> ls = null;
			if (iStr.isNotNull()){
				 ls = new List<SeasonWildpark.SWShopSaveData>(JsonRW.loadStr<SeasonWildpark.SWShopSaveData[]>(iStr, false));
			}
			if (ls == null){
				ls = new List<SeasonWildpark.SWShopSaveData>();
			}
			var savedata = ls.Find((val) => { return val._itemId == itemId; });
			// A first exchange appends a record at 0, which the increment below takes to 1. For
			// example, stored [{a,2}] plus item b gives [{a,2},{b,1}].
			if (savedata == null)
			{
				 savedata = new SeasonWildpark.SWShopSaveData();
				savedata._itemId = itemId;
				savedata._count = 0;
				ls.Add(savedata);
			}

			savedata._count++;
			iStr = JsonRW.saveStr(ls.ToArray(), false);
			Inst.setData(_keySeasonWildparkBattle, _subShopChange, iStr);
		}

		/// <summary>
		/// Boss ids, type names and the allDamageRecord label all share _keySWBattleDamageRecord as
		/// sub-keys. ResetSeasonSaveData drops all of them together.
		/// </summary>
		public static long GetSWBossDamageRecord(int bossId)	{ return Inst.getData<long>(_keySWBattleDamageRecord, bossId.ToString(), 0); }
		public static void SetSWBossDamageRecord(int bossId,long damage) { Inst.setData(_keySWBattleDamageRecord, bossId.ToString(), damage); }
		//获取和设置单次最高伤害
		public static void SetSWTypeDamageRecord(SeasonWildpark.eSWType type, long damage) { Inst.setData(_keySWBattleDamageRecord, type.ToString(), damage); }
		public static long GetSWTypeDamageRecord(SeasonWildpark.eSWType type) { return Inst.getData<long>(_keySWBattleDamageRecord, type.ToString(), 0); }
		//获取或者设置全部伤害的记录
		public static void SetSWAllDamageRecord( long damage) { Inst.setData(_keySWBattleDamageRecord, "allDamageRecord", damage); }
		public static long GetSWAlleDamageRecord() { return Inst.getData<long>(_keySWBattleDamageRecord, "allDamageRecord", 0); }

		/// <summary>
		/// Flags are only ever set to true here. They are cleared by deleting _keySWRankAward in
		/// ResetSeasonSaveData.
		/// </summary>
		public static bool    GetSWRankAwardState(string type) { return Inst.getData<bool>(_keySWRankAward, type, false); }
		public static void    SetSWRankAwardState(string type) { Inst.setData(_keySWRankAward, type, true); }

		/// <summary>
		/// Keyed by season id and not cleared by ResetSeasonSaveData, so these flags persist across
		/// seasons.
		/// </summary>
		public static bool    GetSWAllRankAwardState(int seasonId) { return Inst.getData<bool>(_keySWAllRankAward, seasonId.ToString(), false); }
		public static void    SetSWAllRankAwardState(int seasonId) { Inst.setData(_keySWAllRankAward, seasonId.ToString(), true); }
		//做系统调整（基金调整，赛季狩猎卡等导致的玩家数据异常）的时候提示
		public static int[] GetSWParticipatedSeasonId() { return Inst.getData<int[]>(_keySWParticipatedSeasonId, null); }
		/// <summary>
		/// Keeps the list free of duplicates, in order of first call. [1,2] plus 2 stays [1,2], and
		/// plus 3 becomes [1,2,3]. A null stored array starts an empty list.
		/// </summary>
		public static void  SetSWParticipatedSeasonId(int seasonId)
		{
			var ls = GetSWParticipatedSeasonId();
			List<int> ls1 = new List<int>();
			if (ls != null)
				ls1 = new List<int>(ls);

			if (!ls1.Contains(seasonId))
				ls1.Add(seasonId);
			Inst.setData(_keySWParticipatedSeasonId, ls1.ToArray());
		}

		//默认0级（0代表没开）
		public static      int    rwPrivilegePackageSeasonLevelLv {
			// Same encoded-default pattern as rwSWCoin, but without logging.
			get { int a = Inst.getData<int>(_keyPrivilegePackage, _keyPPSeasonLevel, Sec_Bit.encode(0, _secKey_s)); return Sec_Bit.decode(a, _secKey_s); }
			set { Inst.setData(_keyPrivilegePackage, _keyPPSeasonLevel, Sec_Bit.encode(value, _secKey_s)); }
		}
		//
		public static      int    rwPrivilegePackageDungeonLv {
			get { int  a = Inst.getData<int>(_keyPrivilegePackage, _keyPPDungeon, Sec_Bit.encode(0, _secKey_s)); return Sec_Bit.decode(a, _secKey_s); }
			set { Inst.setData(_keyPrivilegePackage, _keyPPDungeon, Sec_Bit.encode(value, _secKey_s)); }
		}

		#region 仓库
		public static string rwWarehouse { get { return Inst.getData<string>(_keyWarehouse, ""); } set { Inst.setData(_keyWarehouse, value); } }
		#endregion
		#region 赛季通行证
		public static string rwSeasonCard { get { return Inst.getData<string>(_keyNewSeasonCard, ""); } set { Inst.setData(_keyNewSeasonCard, value); } }
		#endregion
		#region 传说道具合成点
		public static string rwLegendPropForge { get { return Inst.getData<string>(_keyLegendPropForge, ""); } set { Inst.setData(_keyLegendPropForge, value); } }
		#endregion
		#region 切换区服
		public static eServerZoneType GetLastSeverZone()
		{
			// Kept in PlayerPrefs rather than Inst. An empty value, or a name Enum.TryParse
			// rejects, gives None.
			var zone = PlayerPrefs.GetString(STEAMLASTSEVERZONE,null);
			if(zone.isNull())
				return eServerZoneType.None;

			eServerZoneType returnZone = eServerZoneType.None;
			if(Enum.TryParse(zone,out returnZone))
			{
				return returnZone;
			}

			return eServerZoneType.None;
		}

		public static void SetLastSeverZone(eServerZoneType type)
		{
			// Saves before invoking onChangeSeverZone, so a listener calling GetLastSeverZone
			// already sees the new zone.
			PlayerPrefs.SetString(STEAMLASTSEVERZONE, type.ToString());
			PlayerPrefs.Save();
			onChangeSeverZone?.Invoke(type);
		}

		public static string rwBindAccountCodeCache { get { return PlayerPrefs.GetString(BINDACCOUNTCODECACHE, ""); } set { PlayerPrefs.SetString(BINDACCOUNTCODECACHE, value); } }
		#endregion
		#endregion//赛季相关
		static string _resetPerkCodeKey = "_resetPerkCode";
		static string _resetRandPropKey = "_resetRandProp";
		public static bool    rwIsRunePutBack { get; set; } = false;
		public static List<string> rwOldSmeltReset { get; set; } = new List<string>();

		public static int     rwDungeonShardResetCount = 0;
		static         string _dungeonResetS5          = "_hasDungeonResetS5";//如果迷宫碎片数量比较多，重置一下迷宫的碎片

		public static int _addreBuildCount = 0; // 添加词条次数
		public static int _reBuildEquipCount = 0; // 重置装备次数
		public static int _reBuildCount = 0; // 重置次数
		static string _patchCode = "_patchCode";

		//无尽残梦
		static string _endlessEventModes = "_s_endlessEventModes";
		public static bool IsUseEndlessEventModes = false;
		static string _endlessDayCount = "_endlessDayCount";
		static string _fireEndlessDayCount = "_fireEndlessDayCount";

		public static          float  rwFirstEnemyDelayInit { get; set; } =  2.6f;
		/// <summary>
		/// Static initializers in one file run in text order, so this starts at 2.6, the value of
		/// rwFirstEnemyDelayInit above.
		/// </summary>
		public static          float  rwFirstEnemyDelay     { get; set; } = rwFirstEnemyDelayInit;
		#region  锁定
		static             string           keyLockItem = "lockItems";
		#endregion

		#region 新手引导助理小人
		static string _key_guideMan = "_key_guideManIsEnter";        //上阵、出走和突破三个适用
		static string _key_guideManSkillIndex = "_key_guideManSkillIndex";   //技能升级和进阶
		#endregion

		#region 赛季代码调整

		/// <summary>
		/// Four slots, all zero until written.
		/// </summary>
		static             int[]     randPropClearAddItems = new int[4];

		static             int       keepDays    = 30;
		static             string    endTail     = "_endDate";
		static             string    endTail_Int = "_endGiftDays";
		//
		static             string    IOSPurchaseReciptKey = "IOSPurchaseRecipts";
		#endregion

		#region 装备
		public static      int       _removeLegendProp = 0;

		static             string   _equipPackKey       = "_equipPackItems";
		static             string   _equipPackBandKey   = "_equipPackBands";
		static             string   _equipPackDateKey   = "_keepDate";
		static             string   _equipPackLevelKey  = "_equipPackItemCounts";
		static             string   _equipPackVoucher   = "_equipPackVoucher";
		static             int      _itemCount          = 4;

		#endregion

		#region 突破赛季礼包
		static             string           _breakupScoreKey          = "rwBreakupScores";
		static             List<string>     _breakupItemList          = new List<string>();

		#endregion

		static             UserInfoEntity   _curSlotRoleInfo = null;
		
		#region 清理技能消息
		static             StringBuilder _tempSb = new StringBuilder();
		#endregion
	}
}
