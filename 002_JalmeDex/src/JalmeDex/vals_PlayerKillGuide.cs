/*
 * Picks a tip to show after the player is killed, from groups held in _data, which HotFixUpdateCfg
 * can replace with playerKillGuide.txt. GetGuideMsg sorts groups into those whose conditions are
 * all of type none and those whose conditions are all typed, and drops mixed groups. With
 * isConditional true, it returns the first typed group whose every condition passes
 * CheckCondition. Otherwise it draws one none-type group at random by weight. The check methods
 * read player state from Game_SaveLoad.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// 玩家失败提示栏
	/// 规则：
	/// 1. 每条消息都有一个条件组
	/// 2. 同一个组内的条件类型必须相同
	/// 3. 第一层随机概率规则
	///   （1）如果有满足条件的条件组，则只产生条件组内的消息内容，根据概率值进行随机
	///   （2）如果没有满足条件的条件组，则只产生无条件组内的消息内容，根据概率值进行随机
	/// className: Vals_PlayerKillGuide
	/// </summary>
	public class Vals_PlayerKillGuide : MonoBehaviour
	{
		private static Vals_PlayerKillGuide _inst;
		/// <summary>
		/// Loads the component from the Vals_PlayerKillGuide resource on first access.
		/// HotFixUpdateCfg is not called here, so hot-fixed data applies only after it runs.
		/// </summary>
		public static Vals_PlayerKillGuide Inst
		{
			get
			{
				if (_inst == null)
				{
					_inst = ResLoader.Load<Vals_PlayerKillGuide>("Vals_PlayerKillGuide");
				}
				return _inst;
			}
		}

		public PlayerKillGuide _data;

		public PlayerKillGuideCfg[] _cfg
		{
			get { return _data._cfg; }
		}

		/// <summary>
		/// 配置类型
		/// </summary>
		public enum ePlayerKillGuideType
		{
			none, //没有条件
			notRune, //没有镶嵌符文
			notPerks, //没有投入专精
			imbalancePerks, //没有平衡投入所有属性
			notEquips //装备没有镶嵌属性

		}

		/// <summary>
		/// 死亡提示结果
		/// 1. 是否满足条件的结果
		/// 2. 多语言ID
		/// </summary>
		[Serializable]
		public class PlayerKillGuideResult
		{
			public string _langId;
			public bool _isConditional;
		}

		/// <summary>
		/// 死亡提示对象配置
		/// </summary>
		[Serializable]
		public class PlayerKillGuideCfg
		{
			public PlayerKillGuideData[] _data;
			public string _langId;
		}

		/// <summary>
		/// 单条配置数据
		/// 1. 条件类型
		/// 2. 条件参数
		/// 3. 概率
		/// 4. 前置等级
		/// </summary>
		[Serializable]
		public class PlayerKillGuideData
		{
			public ePlayerKillGuideType rType
			{
				get
				{
					return _type.toEnum<ePlayerKillGuideType>();
				}
			}
			public string _type = "";
			public int _value;
			/// <summary>
			/// The checks share this level gate: a value L of 0 or more needs rwReachLevel of at
			/// least L - 1, so L 10 passes at reach level 9, and -1 turns the gate off. _value is a
			/// threshold for typed conditions and a weight for none conditions.
			/// </summary>
			public int _unlockConditions = -1;
		}


		/// <summary>
		/// 玩家失败提示配置
		/// </summary>
		[Serializable]
		public class PlayerKillGuide
		{
			public PlayerKillGuideCfg[] _cfg;
			public bool _switch = true;
		}

		/// <summary>
		/// 更新配置
		/// </summary>
		public void HotFixUpdateCfg()
		{
			// Leaves _data unchanged when Ex.isNotNull rejects the text.
			var str = SingletonUnity<SG_HotFix>.Instance.SynRead("playerKillGuide.txt");
			if (Ex.isNotNull(str))
			{
				_data = JsonRW.loadStr<PlayerKillGuide>(str, false);
			}
		}

		/// <summary>
		/// 获取提示
		/// </summary>
		/// <param name="isConditional"></param>
		/// <returns></returns>
		public PlayerKillGuideResult GetGuideMsg(bool isConditional)
		{
			//读取进度
			List<PlayerKillGuideCfg> cfgUnconditional = new List<PlayerKillGuideCfg>();
			List<PlayerKillGuideCfg> cfgConditional = new List<PlayerKillGuideCfg>();
			bool allCondition;
			bool _isUnconditional;
			//遍历所有cfg组
			foreach (var cfg in _cfg)
			{
				// Each group needs at least one condition, since _data[0] is read below. The first
				// condition's type decides which list the group goes to.
				allCondition = true;
				_isUnconditional = true;
				//遍历单条cfg组的条件列表
				for (int i = 0; i < cfg._data.Length; i++)
				{
					//组内第一条条件类型
					if (i == 0)
					{
						//记录这个消息是否无条件
						_isUnconditional = cfg._data[i].rType == ePlayerKillGuideType.none;
					}
					//判断组内条件类型一致
					else
					{
						if (_isUnconditional && cfg._data[i].rType != ePlayerKillGuideType.none
							|| !_isUnconditional && cfg._data[i].rType == ePlayerKillGuideType.none)
						{
							allCondition = false;
							break;
						}
					}
				}
				if (allCondition)
				{
					var now = _isUnconditional ? cfgUnconditional : cfgConditional;
					// Typed groups are always kept here. Unconditional groups are kept only when
					// their first condition's level gate passes.
					if (!_isUnconditional || (cfg._data[0]._unlockConditions < 0 || Game_SaveLoad.rwReachLevel >= cfg._data[0]._unlockConditions - 1))
					{
						now.Add(cfg);
					}
					
				}
			}

			//是否满足条件组
			if (isConditional)
			{
				//判断每条配置
				foreach (var cfg in cfgConditional)
				{
					//判断一条配置中的每条条件
					bool contain = true;
					// Groups are tried in config order, and the first whose conditions all pass
					// wins. If no group matches, the method returns null.
					foreach (var condition in cfg._data)
					{
						//只要不满足一条不满足组内所有条件
						if (!CheckCondition(condition))
						{
							contain = false;
							break;
						}
					}
					if (contain)
					{
						return new PlayerKillGuideResult()
						{
							_langId = cfg._langId,
							_isConditional = true,
						};
					}
				}
				return null;
			}
			//不满足条件，考虑无条件组
			else
			{
				//根据概率随机值
				int rateTotal = 0;
				foreach (var cfg in cfgUnconditional)
				{
					//第一条数据的概率值
					rateTotal += cfg._data[0]._value;
				}

				// Random.Range with int arguments excludes the upper bound. For example, weights
				// 30, 50 and 20 give rateTotal 100; giveRun 45 passes 30 but not 80, so the second
				// group is selected. With rateTotal 0, giveRun is 0, nothing is picked, and null
				// is returned.
				int giveRun = UnityEngine.Random.Range(0, rateTotal);
				int curRate = 0;
				foreach (var cfg in cfgUnconditional)
				{
					//第一条数据的概率值
					curRate += cfg._data[0]._value;
					if (giveRun < curRate)
					{
						return new PlayerKillGuideResult()
						{
							_langId = cfg._langId,
							_isConditional = false,
						};
					}
				}
				return null;
			}
		}

		/// <summary>
		/// 检查条件与组结构
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool CheckCondition(PlayerKillGuideData data)
		{
			switch (data.rType)
			{
				case ePlayerKillGuideType.none:
					if (data._unlockConditions >= 0 && Game_SaveLoad.rwReachLevel < data._unlockConditions - 1)
					{
						return false;
					}
					return true;
				case ePlayerKillGuideType.notEquips:
					return CheckNotEquips(data);
				case ePlayerKillGuideType.notPerks:
					return CheckNotPerks(data);
				case ePlayerKillGuideType.notRune:
					return CheckNotRune(data);
				case ePlayerKillGuideType.imbalancePerks:
					return CheckImbalancePerks(data);
				default:
					break;
			}
			return false;
		}

		/// <summary>
		/// 是否有足够多的装备槽位没有装备
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool CheckNotEquips(PlayerKillGuideData data)
		{
			// Passes when the number of equip entries that Ex.isNull reports reaches _value. A
			// null equip list fails the check.
			if (data._unlockConditions >= 0 && Game_SaveLoad.rwReachLevel < data._unlockConditions - 1)
			{
				return false;
			}
			var equips = Game_SaveLoad.rEquips;
			if (equips == null)
				return false;

			int num = 0;
			foreach (var item in equips)
			{
				if (Ex.isNull(item as string))
				{
					num++;
				}
			}
			return num >= data._value;
		}

		/// <summary>
		/// 是否投入1个专精
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool CheckNotPerks(PlayerKillGuideData data)
		{
			if (data._unlockConditions >= 0 && Game_SaveLoad.rwReachLevel < data._unlockConditions - 1)
			{
				return false;
			}
			return Game_SaveLoad.rHintPerkPoint >= data._value;
		}

		/// <summary>
		/// 是否有镶嵌装备且镶嵌符文数量
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool CheckNotRune(PlayerKillGuideData data)
		{
			if (data._unlockConditions >= 0 && Game_SaveLoad.rwReachLevel < data._unlockConditions - 1)
			{
				return false;
			}
			// Passes at the first equipped item with fewer filled runes than _value among its
			// unlocked slots; for example, 3 unlocked slots holding 2 runes passes for _value 3.
			// Items without a prefab, non-equipment items and null saves are skipped.
			var equips = Game_SaveLoad.rEquips;
			if (equips == null)
				return false;

			foreach (var item in equips)
			{
				var equipStr = item as string;
				if (!equipStr.isNull())
				{
					//解析装备数据
					var _equipdata = Ex.toItemData(equipStr);
					var equip = Game_Item.getPfb(_equipdata[0]);
					if (equip == null)
					{
						continue;
					}
					var equipTyp = equip as Game_ItemEquip;
					if (equipTyp == null)
					{
						continue;
					}
					//装备存档
					var save = Game_ItemEquip_Save.loadStr(_equipdata[1]);
					if (null != save)
					{
						//玩家符文镶嵌情况
						int curRuneNum = 0;
						//可解锁符文数
						var unlockSlotNum = Check.getUnlockSlotNum(equipTyp, save);
						for (int i = 0; i < unlockSlotNum; i++)
						{
							if (!save._rune[i].isNull())
							{
								curRuneNum++;
							}
						}
						if (curRuneNum < data._value)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 是否存在某一类中的某一个投入满了
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool CheckImbalancePerks(PlayerKillGuideData data)
		{
			// This check is gated on rIsRoleLvFull rather than on reach level, so any
			// _unlockConditions of 0 or more needs a full role level.
			if (data._unlockConditions >= 0 && !Game_SaveLoad.rIsRoleLvFull)
			{
				return false;
			}
			var points = Game_SaveLoad.rTotolNormalPerkPoint;
			var perks = Game_SaveLoad.getPerks(false);
			if (perks == null)
			{
				return false;
			}
			string[] keys = new string[perks.Count];
			perks.Keys.CopyTo(keys, 0);
			string type = "";
			foreach (string key in keys)
			{
				Data_Perk perkData = Vals.Inst.getPerk(key);
				// Among atk and def perks, the first category seen is kept, and any different
				// category fails the check. It therefore passes when all such perks share one
				// category or when there are none.
				if (perkData._category.Equals("atk") || perkData._category.Equals("def"))
				{
					if (Ex.isNull(type))
					{
						type = perkData._category;
					}
					else
					{
						if (!perkData._category.Equals(type))
						{
							return false;
						}
					}
				}
			}
			return true;
		}
	}
}
