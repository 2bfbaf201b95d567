/*
 * Gives a skill prefab to this role's summons. On setRuneData it walks the role's own team and
 * picks every other living member whose role type matches _roleType, whose summoner is this role
 * and whose GameObject name is not in _banRole. Each one gets the prefab in its sp or passive slot
 * at _exPower, and is then recorded in _summonList. On unInit the same slot is cleared on every
 * recorded summon and the list is emptied. The skill can never be used directly: canUse and
 * isActionSkill always return false.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkill_PassiveSummonProp : Game_RoleSkill
	{
		[Header("------")]
		[SerializeField]
		private RefGameObject _skillPfb;

		[SerializeField]
		private eRoleType _roleType;

		[SerializeField]
		private RefGameObject[] _banRole;

		/// <summary>
		/// Chosen in init from the prefab's own skill type. True routes the prefab through the sp
		/// slot and false through the passive slot, both when granting and when taking it back.
		/// </summary>
		private bool isSp;

		/// <summary>
		/// Holds the summons that were granted the skill, so unaffectSummon clears exactly those
		/// roles. It is created on the first grant with capacity 10.
		/// </summary>
		private List<Game_Role> _summonList;

		private int _exPower;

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

		public override void init(Game_Role role)
		{
			_conList = GetComponents<IGame_Condition>();
			_role = role;
			_role.addCell(this);
			if (_skillPfb.loaded == null)
			{
				CommonCode.Ex.logError("\u6280\u80fd\u9884\u8bbe\u4e3a\u7a7a@" + rGameName);
			}
			// If getPfb finds no prefab, isSp stays false and the passive slot is used.
			Game_RoleSkill pfb = getPfb(_skillPfb.rResName);
			if (pfb != null)
			{
				isSp = pfb.rSkillType == eRoleSkillType.sp;
			}
		}

		public override void unInit()
		{
			_role.removeCell(this);
			unaffectSummon();
		}

		public override void setRuneData(object[] runeData, int exPower = 0)
		{
			base.setRuneData(runeData, exPower);
			// Stored before affectSummon runs, because setSkill hands it to each summon as the
			// granted skill's extra power.
			_exPower = exPower;
			affectSummon();
		}

		private void unaffectSummon()
		{
			if (_summonList != null && _summonList.Count != 0)
			{
				foreach (Game_Role summon in _summonList)
				{
					if (summon != null)
					{
						if (isSp)
						{
							summon.setSpSkill(_skillPfb.rResName, null);
						}
						else
						{
							summon.setPassiveSkill(_skillPfb.rResName, null);
						}
						// Role data is recalculated after the slot is cleared so the removed skill
						// no longer counts in the summon's stats.
						summon.reCalRoleData(false);
					}
				}
				_summonList.Clear();
			}
		}

		private void affectSummon()
		{
			foreach (Game_Role selfTeam in _role.getSelfTeam())
			{
				// The role itself is skipped; only members that pass checkSummon and are not
				// banned get the skill.
				if (selfTeam != _role && checkSummon(selfTeam) && !CheckBanRole(selfTeam))
				{
					setSkill(selfTeam);
					if (_summonList == null)
					{
						_summonList = new List<Game_Role>(10);
					}
					_summonList.Add(selfTeam);
				}
			}
		}

		private bool checkSummon(Game_Role summon)
		{
			if (summon == null)
			{
				return false;
			}
			if (!summon.rIsAlive)
			{
				return false;
			}
			if (summon.rMisc._roleType != _roleType)
			{
				return false;
			}
			if (summon.rwSummoner != _role)
			{
				return false;
			}
			return true;
		}

		private void setSkill(Game_Role target)
		{
			if (isSp)
			{
				target.setSpSkill(_skillPfb.rResName, _skillPfb.rResName, null, _exPower);
			}
			else
			{
				target.setPassiveSkill(_skillPfb.rResName, _skillPfb.rResName, null, _exPower);
			}
			// Role data is recalculated so the newly set skill and its power take effect at once.
			target.reCalRoleData(false);
		}

		private bool CheckBanRole(Game_Role role)
		{
			if (_banRole != null)
			{
				RefGameObject[] banRole = _banRole;
				foreach (RefGameObject refGameObject in banRole)
				{
					// A role is banned when its GameObject name equals a ban entry's resource
					// name; a null ban array bans nobody.
					if (role.name == refGameObject.rResName)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
