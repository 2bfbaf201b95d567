/*
 * Stores save data for a dice activity and exposes its configuration. The per-run state is one
 * WheelDiscContestSave serialized as JSON under a single sub-key. Pack purchase counts live in a
 * hashtable, and an ad flag has its own entry. The daily refresh clears only that ad flag.
 * CheckRedDot reads the live save and config through GActivity_WheelDiscContest to decide whether
 * a boss reward, a dice-use reward or unused dice are waiting. The remaining types are
 * serializable configuration plus a JSON-facing copy of the activity settings.
 */
using System;
using System.Collections;

using CommonCode;


/// <summary>
/// 节日活动 - 嗨嗨转盘
/// </summary>
namespace JalmeDex
{
	[Serializable]
	public class Game_ActivityWheelDiscContest : Game_Activity
	{
		public WheelDiscContestConfig _cfg;// 活动配置表

		/// <summary>
		/// These shortcuts read through _cfg on every access rather than caching the values.
		/// </summary>
		public WheelDiscContestBattleConfig rBattleCfg => _cfg._battleCfg;// 战斗配置

		public WheelDiscContestBossStageConfig[] rBossStageCfg=> _cfg._bossStageCfg;// 魔王关卡配置

		public WheelDiscContestUseDiceAwardConfig[] rUseDiceAwardCfg => _cfg._useDiceAwardCfg;// 使用骰子累计奖励 配置 

		protected string _keySaveData = "saveData";

		protected string _keyIsShowAD = "isShowAD";

		protected string _keyBuyCount = "buyCount";

		public Game_ActivityWheelDiscContest()
		{
			_saveKey = "_key_WheelDiscContestActivity";
		}

		public WheelDiscContestSave LoadData()
		{
			// Returns null when nothing is saved; otherwise it returns whatever JsonRW.loadStr
			// produces.
			string str = Game_SaveLoad.GetActivitiesData<string>(_saveKey, _keySaveData, string.Empty);
			WheelDiscContestSave res = null;
			if (str.isNotNull())
			{
				res = JsonRW.loadStr<WheelDiscContestSave>(str);
			}
			return res;
		}

		public void SaveData(WheelDiscContestSave value)
		{
			// A null input, or a serialization that yields an empty string, leaves the stored data
			// unchanged.
			if (value == null) { return; }

			string str = JsonRW.saveStr(value);
			if (str.isNull())
			{
				return;
			}
			Game_SaveLoad.SetActivitiesData(_saveKey, _keySaveData, str);
		}
		
		/// <summary>
		/// 获得当前的礼包购买次数
		/// </summary>
		public int GetBuyCount(int packIndex)
		{
			string data = Game_SaveLoad.GetActivitiesData<string>(_saveKey, _keyBuyCount, string.Empty);
			Hashtable buyCountHash = GetHash(data);
			// Packs that have never been bought read as 0.
			if (!buyCountHash.ContainsKey(packIndex.ToString()))
				return 0;
			return (int)buyCountHash[packIndex.ToString()];
		}

		public void AddBuyCount(int packIndex, int addCount = 1)
		{
			string data = Game_SaveLoad.GetActivitiesData<string>(_saveKey, _keyBuyCount, string.Empty);
			Hashtable buyCountHash = GetHash(data);

			int count = 0;
			if (buyCountHash.ContainsKey(packIndex.ToString()))
			{
				count = (int)buyCountHash[packIndex.ToString()];
			}

			count += addCount;

			// Counts are floored at 0. For example, a stored 1 with addCount -3 stores 0, so a
			// negative addCount can reduce a count no lower than zero.
			buyCountHash[packIndex.ToString()] = Ex.max(count, 0);
			Game_SaveLoad.SetActivitiesData(_saveKey, _keyBuyCount, JsonRW.saveStr(buyCountHash));
		}

		public bool rwIsShowAD
		{
			get
			{
				// The unset flag defaults to true. The result is false whenever the activity is
				// not running.
				return Game_SaveLoad.GetActivitiesData(_saveKey, _keyIsShowAD, true) && rIsStartingActivity;
			}
			set
			{
				// Any assigned value stores false. The ad stays hidden until ClearTaskData removes
				// the entry and the default of true applies again.
				Game_SaveLoad.SetActivitiesData(_saveKey, _keyIsShowAD, false);
			}
		}

		public override void CheckRefreshData()
		{
			if (rIsStartingActivity)
			{
				// While the activity runs, the ad flag is cleared and the last time stamped once a
				// day has passed.
				CheckActivityRefresh(_keyLastTime, 1, ClearTaskData);
			}
		}

		public void ClearTaskData()
		{
			Game_SaveLoad.ClearActivityData(_saveKey, _keyIsShowAD);
			SetActivityLastTime(_keyLastTime, Game_SaveLoad.rTimeOnServer);
		}

		public bool CheckRedDot()
		{
			var save = GActivity_WheelDiscContest.instance.GetSaveData();
			var bossStageConfig = GActivity_WheelDiscContest.rInfo.rBossStageCfg;
			for (int i = 0; i < bossStageConfig.Length; i++)
			{
				var bossStage = bossStageConfig[i];
				// Stages without reward items are never flagged.
				if(bossStage._items==null|| bossStage._items.Length <= 0)continue;
				
				// 根据单局血量显示 红点
				var bossHp = bossStage._bossHp;
				// A negative stage HP is replaced with the current boss HP. That stage's HP check
				// then always passes, and only the claimed list decides.
				if(bossStage._bossHp < 0)
				{
					bossHp = save.rwBossHp;
				}

				// Stage i is flagged when it is unclaimed and its HP threshold is at least the
				// current boss HP. For example, a threshold of 500 with boss HP 300 is flagged,
				// and with boss HP 600 it is not.
				if (!save._bossAwardIndex.Contains(i) && (bossHp >= save.rwBossHp))
				{
					return true;
				}
			}
			
			var useDiceConfig = GActivity_WheelDiscContest.rInfo.rUseDiceAwardCfg;
			for (int i = 0; i < useDiceConfig.Length; i++)
			{
				var useDice = useDiceConfig[i];
				if (useDice == null || useDice._item == null) continue;//配置
				if (!save._useDiceAwardIndex.Contains(i))
				{
					// A dice-use reward is flagged once cumulative uses reach its _num and its
					// index is not in _useDiceAwardIndex. For example, 10 uses against thresholds
					// 5 and 20 flag only the first.
					if (save._cumulativeUseDiceNum >= useDice._num)
					{
						return true;
					}
				}
			}

			// Holding any normal or high dice also shows the red dot.
			if (save._diceNum > 0)
			{
				return true;
			}

			if (save._highDiceNum > 0)
			{
				return true;
			}
			
			return false;
		}
	}
	
	[Serializable]
	public class WheelDiscContestCommPropData
	{
		public eWheelDiscContestPropType _type;

		public int _id;
	}
	
	[Serializable]
	public class WheelDiscContestConfig
	{
		public WheelDiscContestPropConfig _propCfg;// 道具配置

		public WheelDiscContestBossStageConfig[] _bossStageCfg;// 魔王关卡配置

		public WheelDiscContestBattleConfig _battleCfg;// 战斗配置

		public WheelDiscContestUseDiceAwardConfig[] _useDiceAwardCfg;// 使用骰子累计奖励 配置 array

		public eWheelDiscContestUiSkin _uiSkin;// 界面皮肤
	}

	[Serializable]//道具配置
	public class WheelDiscContestPropConfig
	{
		public WheelDiscContestPropAwardDataConfig[] _awardPool;// 奖励池

		public WheelDiscContestPropDataConfig[] _propPool;// 道具池
	}
	
	[Serializable]// 道奖励置
	public class WheelDiscContestPropAwardDataConfig
	{
		public int _id;// 奖励道具Id

		public CompositeItemData _item;// 奖励道具
	}
	
	[Serializable]//道具配置
	public class WheelDiscContestPropDataConfig
	{
		public int _id;// 道具Id
		
		public eWheelDiscContestPropBuffType _propType;// Buff类型

		public float _val;// 参数

		public int _round;// 如果有计时器，就是回合记数，否则就是分配到的道具数量

		public string _langNameDesc;// 词条名称 array

		public string _langMsgDesc;// 词条描述 array

		public eWheelDiscContestRoundType _roundType;// 回合记数方式

		public bool _isOnly;// 当前局游戏内是否只能捡到一次当前道具

		public bool _isGain = true;// 是否有词条
	}
	
	[Serializable]//战斗配置
	public class WheelDiscContestBattleConfig
	{
		public int _atk;// 累计造成伤害 增加攻击力 且永久更改

		public int _fatalRate;// 暴击几率

		public int _bossHp;// 魔王血量

		public float _fatalPower = 1.5f;// 暴击伤害倍率
	}
	
	[Serializable]//魔王关卡配置
	public class WheelDiscContestBossStageConfig
	{
		public int _bossHp;// 魔王血量 -1为取游戏进度的攻击力 根据关卡显示 1060149

		public CompositeItemData[] _items;// 击杀奖励 array

		public WheelDiscContestMapDesignatedConfig[] _mapDesignatedCfg;// 指定地图随机道具 array

		public WheelDiscContestMapRandomConfig[] _mapRandomCfg;// 预览地图中的随机道具 array
	}
	
	[Serializable]// 指定地图随机道具
	public class WheelDiscContestMapDesignatedConfig
	{
		public int _mapIndex;// 地图索引

		public WheelDiscContestMapPropData[] _propData;// 随机道具ids
	}
	
	[Serializable]// 预览地图中的随机道具
	public class WheelDiscContestMapRandomConfig
	{
		public WheelDiscContestMapPropData _propData;// 道具Id
		
		public int _num;// 地图上显示的数量
	}
	
	[Serializable]
	public class WheelDiscContestMapPropData : WheelDiscContestCommPropData
	{
		public int _rate = 1;// 几率值	
	}
	
	[Serializable]// 使用骰子累计奖励
	public class WheelDiscContestUseDiceAwardConfig
	{
		public int _num;// 使用骰子数量

		public CompositeItemData _item;// 奖励
	}
	
	public class Game_ActivityWheelDiscContestJson
	{
		public bool _activitySwitch;//活动开关

		public int _code = 1;

		public string _startTime = "";

		public string _endTime = "";

		public WheelDiscContestConfig _cfg;

		/// <summary>
		/// Copies the switch, code, time window and config into a plain object. _cfg is assigned by
		/// reference, so both objects share the same config instance.
		/// </summary>
		public Game_ActivityWheelDiscContestJson(Game_ActivityWheelDiscContest cfg)
		{
			this._activitySwitch	= cfg._activitySwitch;
			this._code			= cfg._code;
			this._startTime		= cfg._startTime;
			this._endTime		= cfg._endTime;
			
			
			this._cfg			= cfg._cfg;
		}
		
	}
}
