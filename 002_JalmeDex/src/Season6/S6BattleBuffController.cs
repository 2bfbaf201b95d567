/*
 * Collects buff objects taken from affixes and applies them to the player, monsters, ore, tower,
 * friendly and goblin roles. AddBattleBuff or ApplyAffix files each object under one or more role
 * groups and adds up its multiplier. The Add*Buff methods then apply a group to a role and refresh
 * that role's properties. Init empties every list and the count map, and ClearBuffs undoes the
 * player's share when the component is destroyed.
 */
using System.Collections.Generic;
using Season2;
using JalmeDex;
using UnityEngine;

namespace Season6
{
	public class S6BattleBuffController : MonoBehaviour
	{
		// 5. 玩家buff
		private List<GameObject> _playerBuffs = new List<GameObject>();

		// 6. 友方buff
		private List<GameObject> _friendBuffs = new List<GameObject>();

		// 3. 矿石buff
		private List<GameObject> _oreBuffs = new List<GameObject>();

		// 4. 火炮buff
		private List<GameObject> _towerBuffs = new List<GameObject>();

		// 2. 怪物buff
		private List<GameObject> _monBuffs = new List<GameObject>();

		// 7. 地精buff
		private List<GameObject> _goblinBuffs = new List<GameObject>();

		/// <summary>
		/// Multiplier total per buff object, summed over every AddBattleBuff call for that object.
		/// It is shared by all groups the object was filed under.
		/// </summary>
		private Dictionary<GameObject, int> _buffCountMap = new Dictionary<GameObject, int>();

		/// <summary>
		/// Prefix given to skill keys added here, so ClearBuffs can find them again by prefix
		/// alone.
		/// </summary>
		private const string SKILL_KEY_PRE = "s6_skill_";

		[System.NonSerialized]
		public Game_Level_S6 s6Lv;

		/// <summary>
		/// Only empties the bookkeeping; buffs already on roles stay there until ClearBuffs or each
		/// role's own removal.
		/// </summary>
		public void Init()
		{
			_monBuffs.Clear();
			_playerBuffs.Clear();
			_friendBuffs.Clear();
			_buffCountMap.Clear();
			_oreBuffs.Clear();
			_towerBuffs.Clear();
			_goblinBuffs.Clear();
		}

		/// <summary>
		/// A type with several flags files the object in several lists. Adding the same object
		/// twice, with multipliers 1 and 2, makes its count 3 and lists it twice. Each of the two
		/// applications then uses the total of 3.
		/// </summary>
		public void AddBattleBuff(GameObject buff, S6AffixBuffType buffType, int buffMul = 1)
		{
			if (buff == null || buffMul <= 0)
			{
				return;
			}

			if (_buffCountMap.ContainsKey(buff))
			{
				_buffCountMap[buff] += buffMul;
			}
			else
			{
				_buffCountMap[buff] = buffMul;
			}

			if (buffType.HasFlag(S6AffixBuffType.Mon))
			{
				_monBuffs.Add(buff);
			}

			if (buffType.HasFlag(S6AffixBuffType.Friend))
			{
				_friendBuffs.Add(buff);
			}

			if (buffType.HasFlag(S6AffixBuffType.Player))
			{
				_playerBuffs.Add(buff);
			}

			if (buffType.HasFlag(S6AffixBuffType.Ore))
			{
				_oreBuffs.Add(buff);
			}

			if (buffType.HasFlag(S6AffixBuffType.Tower))
			{
				_towerBuffs.Add(buff);
			}

			if (buffType.HasFlag(S6AffixBuffType.Goblin))
			{
				_goblinBuffs.Add(buff);
			}
		}

		public void ApplyAffix(AS6Affix affix)
		{
			S6BattleMapData data = S6BattleManager.instance.data;
			S6AffixBuffType buffType;
			int buffMul = 0;
			// The affix is evaluated at the current battle's grid position; a null object or a
			// multiplier of 0 or below is dropped by AddBattleBuff.
			GameObject battleBuff = affix.GetBattleBuff(data.pos, out buffType, out buffMul);
			AddBattleBuff(battleBuff, buffType, buffMul);
		}

		private List<string> _tempList = new List<string>();

		/// <summary>
		/// Role buffs are deleted by name before being added, so reapplying replaces rather than
		/// stacks. Other objects become a prefixed passive/SP skill, called once with null
		/// arguments for the key, then set with level buffMul - 1 (multiplier 3 gives 2).
		/// </summary>
		private MonoBehaviour AddSkillOrBuff(Game_Role role, GameObject buffObj, int buffMul)
		{
			if (buffObj.GetComponent<Game_RoleBuff>() != null)
			{
				role.delBuff(buffObj.name);
				return role.addBuff(buffObj, role, null, 0, 0f, true, false, buffMul);
			}
			else
			{
				string skillMark = buffObj.name;
				string keyName = SKILL_KEY_PRE + skillMark;
				{
					role.SetPassiveOrSPSkill(keyName, null, null, 0);
					return role.SetPassiveOrSPSkill(keyName, skillMark, null, buffMul - 1);
				}
			}
		}

		/// <summary>
		/// Looks up the multiplier AddBattleBuff accumulated for this object.
		/// </summary>
		private MonoBehaviour AddSkillOrBuff(Game_Role role, GameObject buffObj)
		{
			int buffMul = 1;
			_buffCountMap.TryGetValue(buffObj, out buffMul);
			return AddSkillOrBuff(role, buffObj, buffMul);
		}

		public void AddPlayerBuffs()
		{
			Game_Role player = Game_Level.rwInst.rPlayer;
			if (player != null)
			{
				foreach (var buff in _playerBuffs)
				{
					AddSkillOrBuff(player, buff);
				}

				player.DelayRefeshProperty();
			}
		}

		public void AddOreBuff(Game_Role role)
		{
			foreach (var buff in _oreBuffs)
			{
				AddSkillOrBuff(role, buff);
			}

			role.DelayRefeshProperty();
		}

		public void AddTowerBuff(Game_Role role)
		{
			foreach (var buff in _towerBuffs)
			{
				AddSkillOrBuff(role, buff);
			}

			role.DelayRefeshProperty();
		}

		public void AddFiendBuff(Game_Role role)
		{
			foreach (var buff in _friendBuffs)
			{
				AddSkillOrBuff(role, buff);
			}

			role.DelayRefeshProperty();
		}

		public void AddMonBuff(Game_Role mon)
		{
			foreach (var buff in _monBuffs)
			{
				AddSkillOrBuff(mon, buff);
			}

			mon.DelayRefeshProperty();
		}

		public void AddGoblinBuff(Game_Role goblin)
		{
			foreach (var buff in _goblinBuffs)
			{
				AddSkillOrBuff(goblin, buff);
			}

			goblin.DelayRefeshProperty();
		}

		void OnDestroy()
		{
			ClearBuffs();
		}

		/// <summary>
		/// Only the player is cleaned up here; other roles keep what they received. The lists and
		/// count map are left intact.
		/// </summary>
		public void ClearBuffs()
		{
			if (Game_Level.rwInst != null)
			{
				Game_Role player = Game_Level.rwInst.rPlayer;
				if (player != null)
				{
					foreach (var buff in _playerBuffs)
					{
						if (buff != null)
						{
							player.delBuff(buff.name);
						}
					}

					// Matching keys are gathered first, so enumerating Keys finishes before
					// setSpSkill or setPassiveSkill runs.
					_tempList.Clear();
					if (player.rRtSpSkills != null)
					{
						foreach (var key in player.rRtSpSkills.Keys)
						{
							if (key.StartsWith(SKILL_KEY_PRE))
							{
								_tempList.Add(key);
							}
						}

						foreach (var key in _tempList)
						{
							player.setSpSkill(key);
						}

						_tempList.Clear();
					}

					if (player.rRtPassiveSkills != null)
					{
						foreach (var key in player.rRtPassiveSkills.Keys)
						{
							if (key.StartsWith(SKILL_KEY_PRE))
							{
								_tempList.Add(key);
							}
						}

						foreach (var key in _tempList)
						{
							player.setPassiveSkill(key);
						}

						_tempList.Clear();
					}

					player.DelayRefeshProperty();
				}
			}
		}
	}
}
