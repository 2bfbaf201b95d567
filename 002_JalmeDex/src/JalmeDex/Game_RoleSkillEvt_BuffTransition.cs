/*
 * Skill events that move buffs between stacked states on roles. The first turns stacks of one buff
 * into a replacement buff: fire picks a caster and a recipient, then either handles that one
 * recipient when the skill radius is near zero or collects living roles around caster or target
 * through GetTargets, and runs BuffTransition for every BuffData entry on each role. The second
 * switches a role between a running buff and an ending buff. It counts opposite-layer roles within
 * the skill's move distance and within its attack distance, and keeps _isAtk between calls to
 * remember whether the ending buff was already given.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkillEvt_BuffTransition : Game_RoleSkillEvt
	{
		/// <summary>
		/// One conversion rule: _maxOverLap caps how many stacks of _targetBuff are used up, and
		/// _exAddOverLap adds extra stacks to the _changeBuff that is granted.
		/// </summary>
		[Serializable]
		public class BuffData{
			public RefGameObject _targetBuff;
			public RefGameObject _changeBuff;
			public int _maxOverLap;
			public int _exAddOverLap;
		}
		[SerializeField]
		private BuffData[] _buffData;
		[SerializeField] private bool _isSelfTheCaster = true;
		[SerializeField] private bool _isSelfTheTarget;
		[SerializeField] private eChooseTarget _choosePos;
		[SerializeField] private bool _isSkipSelf;
		[SerializeField] private bool _skipIgnoreDamage;
		[SerializeField] private bool _isUsePower;

		//--------------------
		public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
		{
			if (skill == null)
			{
				return;
			}

			// Caster and recipient are chosen separately, so one role can be both or they can be
			// swapped.
			Game_Role caster = _isSelfTheCaster ? role : target;
			Game_Role toBuffTarget = _isSelfTheTarget ? role : target;
			var radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius, true);
			var buffTime = Ex.getProp(skill.rRunData, eRoleSkillPropType.buff_time, true);
			var power = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.power, true);
			// When _isUsePower is off, 0 is passed as power to addBuff.
			if (!_isUsePower)
			{
				power = 0;
			}

			// A radius under 0.001 means no area search: only toBuffTarget is converted.
			if (radius < 0.001f)
			{
				foreach (var _buffDatum in _buffData)
				{
					BuffTransition(caster, toBuffTarget, skill, _buffDatum, power, buffTime);
				}
				return;
			}
			// A null result, from a missing or dead target, skips the whole event.
			var affeceList = GetTargets(caster, target, role, skill, radius);
			if (affeceList == null)
			{
				return;
			}
			foreach (var item in affeceList)
			{
				foreach (var _buffDatum in _buffData)
				{
					BuffTransition(caster, item, skill, _buffDatum, power, buffTime);
				}
			}
			
		}

		public List<Game_Role> GetTargets(Game_Role caster, Game_Role target, Game_Role self, Game_RoleSkill skill,float radius)
		{
			if (target == null || !target.rIsAlive)
			{
				return null;
			}
			// The search layer comes from target through getSelfLayerE, so the area query looks on
			// the target's own layer.
			eLayer casterLayer = Game_ExFunc.getSelfLayerE(target);

			// Only pick_caster centers the area on the caster; every other choice centers it on
			// target.
			var radiusOriginPos = _choosePos == eChooseTarget.pick_caster ? caster : target;
			if (radiusOriginPos == null)
			{
				return null;
			}
			Vector3 radiusOriginPosition = radiusOriginPos.rTrans.position;
			var rets = skill.getTargetListByArea(casterLayer, radius, radiusOriginPosition, null); //作用目标
			List<Game_Role> roles = new List<Game_Role>();//作用目标都有谁
			foreach (var role in rets)
			{
				if (role == null || !role.rIsAlive)
				{
					continue;
				}
				// 计算Skill忽略免疫
				if (_skipIgnoreDamage && (role.rwIgnoreDamage || role.isSkillImmue(skill)))
				{
					continue;
				}

				if (_isSkipSelf && role == self)
				{
					continue;
				}
				roles.Add(role);
			}

			return roles;
		}


		protected void BuffTransition(Game_Role caster, Game_Role target, Game_RoleSkill skill, BuffData buffData,int power, float exBuffTime){
			if (target == null || !target.rIsAlive )
			{
				return;
			}
			Game_RoleBuff buff = target.hasBuff(buffData._targetBuff.rResName);
			if (buff == null)
			{
				return;
			}
			// Example: 5 stacks with _maxOverLap 3 and _exAddOverLap 1 gives count 4, and 2 stacks
			// stay on the old buff. With 2 stacks, count is 3 and the old buff is removed.
			int count = CommonCode.Ex.min(buff.rOverlapLv, buffData._maxOverLap);
			count += buffData._exAddOverLap;
			if (buff.rOverlapLv <= buffData._maxOverLap)
			{
				target.delBuff(buffData._targetBuff.rResName);
			}
			else
			{
				buff.wOverlapLv = buff.rOverlapLv - buffData._maxOverLap;
			}

			// If the replacement prefab is not loaded, the old stacks are still used up.
			if (buffData._changeBuff.loaded != null)
			{
				target.addBuff(buffData._changeBuff.loaded, caster, skill, power, exBuffTime, true, false, count);
			}
			
		}
	}
	public class Game_RoleSkillEvt_BuffWithDis : Game_RoleSkillEvt
	{
		[SerializeField]
		private RefGameObject _runBuffPfb;
		[SerializeField]
		private RefGameObject _endBuffPfb;

		/// <summary>
		/// Per-instance flag that persists across fire calls and starts false, so the ending buff
		/// is applied once each time a role enters attack range.
		/// </summary>
		private bool _isAtk;
		
		public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
		{
			if (role == null || !role.rIsAlive || skill == null)
			{
				return;
			}

			int actionMoveTargetNum = generateTargetNum(role, skill, Ex.getProp(skill.rRunData, eRoleSkillPropType.actionMove, true));
			int atkDisTargetNum = generateTargetNum(role, skill, Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis, true));

			// Enemies are within move range but none within attack range: apply the running buff
			// and clear _isAtk so the ending buff can trigger again.
			if (actionMoveTargetNum > 0 && atkDisTargetNum == 0)
			{
				addBuff(role, role, skill, _runBuffPfb);
				_isAtk = false;
			}

			if (atkDisTargetNum > 0 && _isAtk == false)
			{
				_isAtk = true;
				delBuff(role, _runBuffPfb);
				addBuff(role, role, skill, _endBuffPfb);
			}
		}

		private int generateTargetNum(Game_Role caster, Game_RoleSkill skill, float distance)
		{
			eLayer oppositeLayer = Game_ExFunc.getOppositeLayerE(caster);
			float radius = distance;
			Vector3 position = caster.rTrans.position;
			Game_Role[] targets = skill.getTargetListByArea(oppositeLayer, radius, position, null); //作用目标
			
			// Null and empty results both count as 0.
			if (targets == null || targets.Length < 1)
			{
				return 0;
			}

			return targets.Length;
		}

		private void addBuff(Game_Role role, Game_Role caster, Game_RoleSkill skill, RefGameObject buffPfb)
		{
			role.addBuff(buffPfb.loaded, caster, skill);
		}

		private void delBuff(Game_Role role, RefGameObject buffPfb)
		{
			if(role.hasBuff(buffPfb.rResName))
			{
				role.delBuff(buffPfb.rResName);
			}
		}
	}
}
