/*
 * Keeps game-wide runtime modifiers in static dictionaries keyed by the string constants below. It
 * stores plain float values, string values, and sets of float-returning callbacks that are summed
 * on every read. A second callback table is scoped per role by prefixing keys with the role's
 * instance id. rGlbRtData folds the current player's scoped callbacks into each global read. Those
 * prefixed key strings are built and cached by GetConditionDataKey, and Update must be called
 * regularly so cached strings unused for ten seconds are evicted. clearAllData and restGVal wipe
 * the float and callback tables.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using CommonCode;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Unity.Mathematics;
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// Most members are extension methods on string keys or on Game_Role, so calls read as
	/// key.rGlbRtData() or role.addGlbRoleConditionData(...).
	/// </summary>
	public static class Game_GlbRtData
	{
		#region 变量管理key

		/// <summary>
		/// Keys are plain strings. A lookup with a misspelled literal reads back its defVal instead
		/// of failing.
		/// </summary>
		public const string _wp2Summon = "wp2Summon";
		public const string _armor2Summon = "armor2Summon";
		public const string _boot2Summon = "boot2Summon";

		public const string _misc2Summon = "misc2Summon";

		// ReSharper disable once InconsistentNaming
		public const string _helm2Summon = "helm2Summon";
		public const string _hitRateToSummon = "hitRateToSummon"; // 暴击几率转化为召唤物
		public const string _atkSpdToGenSummon = "atkSpdToGenSummon"; // 攻速提升召唤物产生速度倍率
		public const string _sumSameSacrificial = "sumSameSacrificial"; // 召唤物存续时间随机在一定倍数时减半同名召唤物存续时间
		public const string _itemProp_x = "itemProp_x"; // 道具属性增幅
		public const string _subRate = "subRate"; // 弱点击破技能效果增幅
		public const string _addDropLv = "addDropLv"; // 额外掉落物品等级
		public const string _lastDropName = "lastDropName";
		public const string _lastDropModeId = "lastDropModeId";
		public const string _lastDropFeatureId = "lastDropFeatureId";
		public const string _lastDropRoomId = "lastDropRoomId";
		public const string _lastDropAwardId = "lastDropAwardId";
		public const string _baseDropRate = "baseDropRate"; // 基础掉落概率
		public const string _baseDropGold = "baseDropGold"; // 基础掉落金币
		public const string _baseDropGoldRate = "baseDropGoldRate"; // 基础金币掉落概率
		public const string _baseDropRoleExp = "baseDropRoleExp"; // 基础角色经验掉落
		public const string _baseDropItemExp = "baseDropItemExp"; // 基础装得经验掉落
		public const string _addDropRate = "addDropRate"; // 额外掉落概率加成
		public const string _addDropGold = "addDropGold"; // 额外掉落金币
		public const string _addDropGoldRate = "addDropGoldRate"; // 额外金币掉落概率加成
		public const string _addRoleExp = "addRoleExp"; // 额外角色经验
		public const string _addItemExp = "addItemExp"; // 额外物品经验
		public const string _buffExplodeRange_x = "buffExplodeRange_x"; // 爆炸范围增幅
		public const string _buffOverlapChangeAcc = "buffOverlapChangeAcc"; // 赌徒
		public const string _buffOverlapLvEx = "buffOverlapLvEx"; // 提升增幅状态等级上限
		public const string _buffPassOnRadius = "buffPassOnRadius"; // 状态传播范围
		public const string _buffLvMaxQuickInv = "buffLvMaxQuickInv"; // 快速积满增幅状态
		public const string _trapDamage_x = "trapDamage_x"; // 陷阱伤害
		public const string _trapNumAdd = "trapNumAdd"; // 陷阱生成总数
		public const string _trapPerAdd = "trapPerAdd"; // 陷阱生成速度
		public const string _trapTriggerRadius = "trapTriggerRadius"; // 陷阱触发范围
		public const string _trapSingleToArea = "trapSingleToArea"; // 陷阱单体转区域
		public const string _trapGenMaxRate = "trapGenMaxRate"; // 提升陷阱生成上限
		public const string _trapTrigAgainRate = "trapTrigAgainRate"; // 陷阱再次触发当前陷阱
		public const string _trapToTarget = "trapToTarget"; // 目标出现时陷阱自动触发
		public const string _totemDamage_x = "totemDamage_x"; // 图腾伤害
		public const string _totemManaMaxAdd = "totemManaMaxAdd"; // 提升召唤上限
		public const string _totemNumAdd = "totemNumAdd"; // 图腾产出增加
		public const string _totemHpUp = "totemHpUp"; // 图腾血量
		public const string _totemDefUp = "totemDefUp"; // 图腾防御
		public const string _totemPerAdd = "totemPerAdd"; // 图腾频率增加
		public const string _totemAtkDis = "totemAtkDis"; // 图腾生成提升
		public const string _totemHitManaRestore = "totemHitManaRestore"; // 命中能量恢复
		public const string _totemGenMaxRate = "totemGenMaxRate"; // 最大生成图腾数倍率
		public const string _playerHpToTotem = "playerHpToTotem"; // 角色生命恢复转为图腾生命值
		public const string _totemNoManaCost = "totemNoManaCost"; // 图腾无能量消耗
		public const string _soulLink = "soulLink"; // 灵魂链接
		public const string _soulLinkGoblin = "soulLinkGoblin"; // 灵魂链接-哥布林
		public const string _byGoblinDmgToPlayer = "byGoblinDmgToPlayer"; // 受到哥布林伤害转为给玩家
		/// <summary>
		/// The stored key text is slotMaxUp, so code that writes the key by hand must match that
		/// text rather than the field name.
		/// </summary>
		public const string _slotsMaxUp = "slotMaxUp"; // 技能槽基础上限增加
		public const string _slotsUnlockEarly = "slotsUnlockEarly"; // 提前解锁技能槽
		public const string _waitSkillDamage_xAdd = "waitSkillDamage_xAdd"; // 预备技能伤害增幅
		public const string _pressSkillMove = "pressSkillMove"; // 长按技能自动移动
		public const string _skillNoCost = "skillNoCost"; // 技能不消耗能量
		public const string _skillPercentCostMana = "skillPercentCostMana"; // 技能消耗能量比例改变
		public const string _skillOtherNoFire = "skillOtherNoFire"; // 其他技能不消耗能量生成
		public const string _skillRadiusToDmgX = "skillRadiusToDmgX";
		public const string _flyLenthFatalUp = "flyLenthFatalUp";
		public const string _flyLenthFatalPowerUp = "flyLenthFatalPowerUp";
		public const string _endlessLevel = "endlessLevel";
		public const string _wp2SummonRetain = "wp2SummonRetain"; // 持有随机武器生成对应武器概率

		#endregion

		/// <summary>
		/// Global on/off switches. restGVal puts all three back to false.
		/// </summary>
		public static bool _gStopManaCost = false;
		public static bool _gStopLootTimeCost = false;
		public static bool _gStopCalDamage = false;


		/// <summary>
		/// String values per key. clearAllData and restGVal leave this table untouched. The 128 is
		/// only an initial capacity, not a limit.
		/// </summary>
		private static Dictionary<string, string> _dataStr = new Dictionary<string, string>(128);
		/// <summary>
		/// Stored float per key. It is the base value that condition callbacks are added to on
		/// read.
		/// </summary>
		private static Dictionary<string, float> _data = new Dictionary<string, float>(128);
		/// <summary>
		/// Callbacks per global key. A HashSet ignores a second add of an equal delegate, so each
		/// distinct delegate counts once in the sum. Removal needs a delegate equal to the one
		/// added (same method and target).
		/// </summary>
		private static Dictionary<string, HashSet<Func<float>>> _conditionData = 
			new Dictionary<string, HashSet<Func<float>>>(128);
		
		/// <summary>
		/// Same shape as _conditionData, but keyed by the role-prefixed strings from
		/// GetConditionDataKey, e.g. "12345_totemDamage_x" or "12345_totemDamage_x_fire".
		/// </summary>
		private static Dictionary<string, HashSet<Func<float>>> _roleConditionData = 
			new Dictionary<string, HashSet<Func<float>>>(128);
		
		
		public static Dictionary<eExShowUIStatus, List<Game_RoleSkill>> rwUIShowDict = 
			new Dictionary<eExShowUIStatus, List<Game_RoleSkill>>();

		
		
		/// <summary>
		/// Scratch builder reused across calls so no new builder is made per key. It is cleared
		/// before each use.
		/// </summary>
		static StringBuilder _sbString = new StringBuilder();
		/// <summary>
		/// Built key strings per (instance id, key, subKey), each stamped with its last use time
		/// for the eviction sweep in Update.
		/// </summary>
		static ConcurrentDictionary<(int, string, string), StringCache> _cacheDict = new ConcurrentDictionary<(int, string, string), StringCache>();
		/// <summary>
		/// Time.time of the last eviction sweep.
		/// </summary>
		static float _timer = 0;
		/// <summary>
		/// Returns the cached string when present and refreshes its use time; otherwise it builds
		/// the string once and caches it. A null subKey gives "id_key" and a real subKey gives
		/// "id_key_subKey", so the two never share an entry.
		/// </summary>
		public static string GetConditionDataKey(Game_Role role, string key, string subKey = null)
		{
			(int, string, string) find = (role.GetInstanceID(), key, subKey);
			if (_cacheDict.TryGetValue(find, out var x) == true)
			{
				x.LastUseTime = Time.time;
				return x.Value;
			}

			_sbString.Clear();
			if (subKey.isNotNull() == true)
			{
				_sbString.AppendFormat("{0}_{1}_{2}", role.GetInstanceID(), key, subKey);
			}
			else
			{
				_sbString.AppendFormat("{0}_{1}", role.GetInstanceID(), key);
			}
			
			var r = _sbString.ToString();

			// TryAdd keeps any entry already stored for the same tuple. The string returned here
			// has the same content either way.
			_cacheDict.TryAdd(find, new StringCache {Value = r, LastUseTime = Time.time });
			return r;
		}
		#region 功能函数
		
		/// <summary>
		/// Sweeps at most once per ten seconds of Time.time, removing strings not requested in the
		/// last ten seconds. An evicted string is simply rebuilt on its next request.
		/// </summary>
		public static void Update()
		{
			if (Time.time >= _timer + 10)
			{
				if (_cacheDict.Count > 0)
				{
					// ConcurrentDictionary allows TryRemove while it is being enumerated; a plain
					// Dictionary would throw here.
					foreach (var i in _cacheDict)
					{
						if (Time.time >= i.Value.LastUseTime + 10)
						{
							_cacheDict.TryRemove(i.Key, out var outDict);
						}
					}

					// _timer only moves when the cache is non-empty. With an empty cache the time
					// check passes again on the next call, and that sweep does nothing.
					_timer = Time.time;
				}
			}
		}

		/// <summary>
		/// Starts at defVal and adds every callback registered under this role's key. With none
		/// registered it returns defVal unchanged. Callbacks run on every read, so their current
		/// values are used.
		/// </summary>
		public static float rGlbRoleConditionData(this Game_Role role, string key, string subKey = null,
			float defVal = 0)
		{
			var condKey = GetConditionDataKey(role, key, subKey);
			var outVal = defVal;
			
			if (_roleConditionData.TryGetValue(condKey, out var dictVal))
			{
				foreach (var i in dictVal)
				{
					outVal += i();
				}
			}

			return outVal;
		}

		/// <summary>
		/// Adds a callback under the role-scoped key, creating the set on first use.
		/// </summary>
		public static void addGlbRoleConditionData(this Game_Role role, Func<float> condition, string key, string subKey = null)
		{
			var condKey = GetConditionDataKey(role, key, subKey);
			if (_roleConditionData.TryGetValue(condKey, out var val))
			{
				val.Add(condition);
			}
			else
			{
				val = new HashSet<Func<float>>();
				val.Add(condition);
				_roleConditionData[condKey] = val;
			}
		}
		
		
		/// <summary>
		/// Replaces any callbacks under this role-scoped key with only the given one.
		/// </summary>
		public static void setGlbRoleConditionData(this Game_Role role, Func<float> condition, string key, string subKey = null)
		{
			var condKey = GetConditionDataKey(role, key, subKey);
			var val = new HashSet<Func<float>>();
			val.Add(condition);
			_roleConditionData[condKey] = val;
		}

		/// <summary>
		/// An emptied set stays in the table and simply sums to zero.
		/// </summary>
		public static void removeGlbRoleConditionData(this Game_Role role, Func<float> condition, string key, string subKey = null)
		{
			var condKey = GetConditionDataKey(role, key, subKey);
			if (_roleConditionData.TryGetValue(condKey, out var val))
			{
				val.Remove(condition);
			}
		}

		/// <summary>
		/// Prefix match on the instance id followed by "_", so only this role's keys are removed.
		/// </summary>
		public static void clearRoleConditionData(this Game_Role role)
		{
			// ToList takes a snapshot so entries can be removed while looping. The role's cached
			// key strings stay in _cacheDict until Update evicts them.
			foreach (var keyValuePair in _roleConditionData.ToList())
			{
				if (keyValuePair.Key.StartsWith(role.GetInstanceID().ToString() + "_"))
				{
					_roleConditionData.Remove(keyValuePair.Key);
				}
			}
		}

		
		/// <summary>
		/// Result = stored value (or defVal when the key is absent) + all global callbacks + the
		/// player's role-scoped callbacks for the same key. Example: stored 2, callbacks returning
		/// 1 and 0.5, and a player callback of 3 give 6.5. A stored value replaces defVal rather
		/// than adding to it.
		/// </summary>
		public static float rGlbRtData(this string key,float defVal = 0f)
		{
			float outVal = defVal;
			if (_data.ContainsKey(key))
			{
				_data.TryGetValue(key,out outVal);
			}

			if ( _conditionData.TryGetValue(key, out var dictVal))
			{
				foreach (var i in dictVal)
				{
					outVal += i();
				}
			}

			// The player term is skipped when rwPlayer tests false.
			if (GameRolesManager.rwPlayer)
			{
				outVal += rGlbRoleConditionData(GameRolesManager.rwPlayer, key);
			}

			return outVal;
		}

		/// <summary>
		/// Returns defVal when the key was never set or has been removed.
		/// </summary>
		public static string rGlbRtDataStr(this string key,string defVal)
		{
			if (_dataStr.ContainsKey(key))
			{
				return _dataStr[key];
			}
			return defVal;
		}

		/// <summary>
		/// For an existing key, a value that passes isNotNull overwrites it and any other value
		/// deletes the key. A new key is added with the given value as is.
		/// </summary>
		public static void sGlbRtDataStr(this string key,string defVal)
		{
			if (_dataStr.ContainsKey(key))
			{
				if (defVal.isNotNull())
				{
					_dataStr[key] = defVal;
				}
				else
				{
					_dataStr.Remove(key);
				}
			}
			else
			{
				_dataStr.Add(key,defVal);
			}
		}
		
		
		/// <summary>
		/// Accumulates from 0 for a missing key, so adds of 0.2 and 0.3 leave 0.5.
		/// </summary>
		public static void addGlbRtData(this string key,float addVal)
		{
			if (_data.TryGetValue(key, out var val))
			{
				_data[key] = val + addVal;
			}
			else
			{
				_data[key] = addVal;
			}
		}

		/// <summary>
		/// Overwrites the stored value and discards earlier adds. Condition callbacks are kept and
		/// still add on read.
		/// </summary>
		public static void setGlbRtData(this string key, float val)
		{
			_data[key] = val;
		}
		
		
		/// <summary>
		/// The callback is summed into every rGlbRtData read of this key until it is removed.
		/// </summary>
		public static void addGlbConditionData(this string key,Func<float> condition)
		{
			if (_conditionData.TryGetValue(key, out var val))
			{
				val.Add(condition);
			}
			else
			{
				val = new HashSet<Func<float>>();
				val.Add(condition);
				_conditionData[key] = val;
			}
		}

		/// <summary>
		/// Removes only the stored float; callbacks under the key remain.
		/// </summary>
		public static void removeGlbRtData(this string key)
		{
			_data.Remove(key);
		}
		
		public static void removeGlbConditionData(this string key,Func<float> condition)
		{
			if (_conditionData.TryGetValue(key, out var val))
			{
				val.Remove(condition);
			}
		}

		/// <summary>
		/// Reads the composite key "key_subKey", e.g. trapDamage_x with subKey fire reads
		/// "trapDamage_x_fire". Unlike the single-key overload, it does not add the player's
		/// role-scoped callbacks.
		/// </summary>
		public static float rGlbRtData(this string key,string subKey,float defVal = 0f)
		{
			
			var tempKey = string.Format("{0}_{1}", key, subKey);
			float outVal = defVal;
			if (_data.ContainsKey(tempKey))
			{
				_data.TryGetValue(tempKey,out outVal);
			}

			if ( _conditionData.TryGetValue(tempKey, out var dictVal))
			{
				foreach (var i in dictVal)
				{
					outVal += i();
				}
			}
			return outVal;
		}
		
		/// <summary>
		/// TryGetValue yields 0 for a missing key, so the first add stores addVal itself.
		/// </summary>
		public static void addGlbRtData(this string key,string subKey,float addVal)
		{
			var tempKey = string.Format("{0}_{1}", key, subKey);
			_data.TryGetValue(tempKey,out var val);
			_data[tempKey] = val + addVal;
		}

		/// <summary>
		/// Composite-key form of addGlbConditionData. The subKey overload of rGlbRtData reads what
		/// it registers.
		/// </summary>
		public static void addGlbConditionData(this string key,string subKey,Func<float> condition)
		{
			var tempKey = string.Format("{0}_{1}", key, subKey);
			if (_conditionData.TryGetValue(tempKey, out var val))
			{
				val.Add(condition);
			}
			else
			{
				val = new HashSet<Func<float>>();
				val.Add(condition);
				_conditionData[tempKey] = val;
			}
		}
		
		public static void removeGlbRtData(this string key,string subKey)
		{
			var tempKey = string.Format("{0}_{1}", key, subKey);
			_data.Remove(tempKey);
		}
		
		
		public static void removeGlbConditionData(this string key,string subKey,Func<float> condition)
		{
			var tempKey = string.Format("{0}_{1}", key, subKey);
			if (_conditionData.TryGetValue(tempKey, out var val))
			{
				val.Remove(condition);
			}
		}

		/// <summary>
		/// Empties the float, global callback and role callback tables. _dataStr, the key string
		/// cache and rwUIShowDict are left as they are.
		/// </summary>
		public static void clearAllData()
		{
			_data.Clear();
			_conditionData.Clear();
			_roleConditionData.Clear();
		}
 		
		/// <summary>
		/// Lists each stored float, adding the callback count when the key has any. Keys that have
		/// callbacks but no stored float are not listed.
		/// </summary>
		public static void logAllData()
		{
			var sb = new StringBuilder();

			foreach (var keyValuePair in _data)
			{
				if (_conditionData.TryGetValue(keyValuePair.Key, out var val))
				{
					sb.Append(string.Format("{0} = {1} condition({2})\n", keyValuePair.Key, keyValuePair.Value, val.Count));
				}
				else
				{
					sb.Append(string.Format("{0} = {1}\n", keyValuePair.Key, keyValuePair.Value));
				}
			}
			
			Ex.log(sb.ToString(),Color.yellow);

		}

		public static void restGVal()
		{
			_gStopManaCost = false;
			_gStopLootTimeCost = false;
			_gStopCalDamage = false;
			clearAllData();
		}
		
		
		#endregion
		

		/// <summary>
		/// Odin Inspector dropdown source for choosing a modifier key in the editor. The
		/// _lastDrop*, _baseDrop* and _endlessLevel keys are not in it.
		/// </summary>
		public static IEnumerable _keyList = new ValueDropdownList<string>
		{
			{ _wp2Summon },
			{ _armor2Summon },
			{ _boot2Summon },
			{ _misc2Summon },
			{ _helm2Summon },
			{ _hitRateToSummon },
			{ _atkSpdToGenSummon },
			{ _sumSameSacrificial },
			{ _itemProp_x },
			{ _subRate },
			{ _addDropLv }, 
			{ _addDropRate }, 
			{ _addDropGold }, 
			{ _addDropGoldRate }, 
			{ _addRoleExp }, 
			{ _addItemExp },
			{ _buffExplodeRange_x },
			{ _buffOverlapChangeAcc },
			{ _buffOverlapLvEx },
			{ _buffPassOnRadius },
			{ _buffLvMaxQuickInv },
			{ _trapDamage_x },
			{ _trapNumAdd },
			{ _trapPerAdd },
			{ _trapTriggerRadius },
			{ _trapSingleToArea },
			{ _trapGenMaxRate },
			{ _trapTrigAgainRate },
			{ _trapToTarget },
			{ _totemDamage_x },
			{ _totemNumAdd },
			{ _totemHpUp },
			{ _totemDefUp },
			{ _totemPerAdd },
			{ _totemAtkDis },
			{ _totemHitManaRestore },
			{ _totemGenMaxRate},
			{ _playerHpToTotem },
			{ _soulLink },
			{ _soulLinkGoblin },
			{ _byGoblinDmgToPlayer },
			{ _slotsMaxUp },
			{ _slotsUnlockEarly },
			{ _totemManaMaxAdd },
			{ _waitSkillDamage_xAdd },
			{ _pressSkillMove },
			{ _skillNoCost },
			{ _skillPercentCostMana },
			{ _skillOtherNoFire },
			{ _skillRadiusToDmgX },
			{ _flyLenthFatalUp },
			{ _flyLenthFatalPowerUp },
			{ _totemNoManaCost },
			{ _wp2SummonRetain },
		}; 
	}

	/// <summary>
	/// Serializable record of one key, an optional subKey and an amount, matching the arguments of
	/// addGlbRtData(key, subKey, addVal). Its private _keyList points at the shared dropdown list.
	/// </summary>
	[Serializable]
	public class Game_GlbRtData_Op
	{
		public string _key = null;
		public string _subKey = null;
		public float _addVal = 0;

		private static IEnumerable _keyList = Game_GlbRtData._keyList;
	}
}
