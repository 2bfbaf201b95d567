/*
 * Runs a passive skill that cannot be triggered, since canUse is false and use returns true
 * without doing anything. Its private helpers each do one job: one removes debuffs by tag, one
 * adds a random buff from a list, one refreshes the timers of tagged buffs by chance, and one
 * copies a buff onto the role's summons on the same team. That last helper loads the buff prefab
 * from a resource path by the buff's name.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkill_Season_AddBuff : Game_RoleSkill
	{
		[Header("------")]
		[SerializeField]
		private string _allowedBuffTag;
		[SerializeField]
		private eAddBuffFunction _functionType;
		[Header("--random buff--")]
		[SerializeField]
		private RefGameObject[] _randomBuffList;
		[Header("--reflash buff--")]
		[SerializeField]
		private float _rate;//刷新buff概率
		[SerializeField]
		private string _refreshBuffTag;//需要更新的buff标签
		private const string _buffPath = "pfb/buff/";

		public override bool canUse()
		{
			return false;
		}

		public override bool isActionSkill()
		{
			return false;
		}

		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			return true;
		}

		private void clearbuff()
		{
			_role.delBuffByTag("debuff");
		}

		private void randomBuff()
		{
			// An empty list adds nothing.
			if(_randomBuffList.Length == 0) return;
			// The integer Range excludes its upper bound, so the index runs from 0 to Length-1.
			int index = UnityEngine.Random.Range(0, _randomBuffList.Length);
			_role.addBuff(_randomBuffList[index].loaded, _role, this);
		}

		/// <summary>
		/// 刷新现有buff存在时间
		/// </summary>
		private void refreshBuff()
		{
			// Refreshing happens with probability _rate. For example, a rate of 0.3 refreshes
			// about 30% of the time, and a rate of 0 almost never does.
			if (UnityEngine.Random.Range(0f, 1f) > _rate)
				return;

			foreach (System.Collections.DictionaryEntry i in _role.getBuffs())
			{
				Game_RoleBuff buffR = i.Value as Game_RoleBuff;
				// Only buffs whose tag matches _refreshBuffTag get their time refreshed.
				if (buffR != null && buffR.rBuffTag.hasMatchWords(_refreshBuffTag))
				{
					buffR.refreshTime();
				}

			}
		}

		/// <summary>
		/// 将buff传递至同阵营中自己的召唤物
		/// </summary>
		private void passBuff(Game_RoleBuff buff)
		{
			// The prefab is looked up as _buffPath plus the buff object's name.
			var _buff = ResLoader.Load<GameObject>(_buffPath + buff.name);
			// The team list is chosen by the role's layer. The team_0 layer uses rTeam_0_temp, and
			// any other layer uses rTeam_1_temp.
			foreach (var item in _role.gameObject.layer == Ex.toInt(eLayer.team_0) ? GameRolesManager.rTeam_0_temp: GameRolesManager.rTeam_1_temp)
			{
				if (item == null || !item.rIsAlive)
					continue;
				// Only living roles that are this role's summons of type summon receive the buff.
				if(_role.mySummon(item, eRoleType.summon))
					item.addBuffWithEffectMul(_buff.gameObject, _role, null);
			}
		}
	}
}
