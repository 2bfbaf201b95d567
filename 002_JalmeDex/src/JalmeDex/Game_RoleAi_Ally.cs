/*
 * Drives an ally role through three state components, Idle, Move and Action, added at init. It
 * starts in Idle only when the role has runtime skills. Targets come from a global closest search,
 * from a notification when none is held, or from a lock that switches to Action. Attacks use only
 * the base skill, which must be off cooldown and in range. Leaving combat depends on team 1 being
 * empty or on time passed since the last fight.
 */
using System;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	//不可攻击的跟随玩家角色AI
	public class Game_RoleAi_Ally : IGame_RoleAi
	{
		/// <summary>
		/// Reads a GameObject from msg[0] and attaches this AI to it, returning null when none is
		/// given.
		/// </summary>
		private static IProduct create(params object[] msg)
		{
			GameObject go = Ex.getVal(msg, 0, (GameObject)null);
			if (go == null) return null;
			Game_RoleAi_Ally ai = go.AddComponent<Game_RoleAi_Ally>();
			return ai;
		}

		protected override void onInit()
		{
			base.onInit();
			_roleStateDic[AI_State_Type.Idle] = gameObject.AddComponent<AI_State_Ally_Idle>();
			_roleStateDic[AI_State_Type.Move] = gameObject.AddComponent<AI_State_Ally_Move>();
			_roleStateDic[AI_State_Type.Action] = gameObject.AddComponent<AI_State_Ally_Action>();

			if (_role.rRtSkills == null) return;
			startState(AI_State_Type.Idle);
		}

		public override void to(bool bActive)
		{
			if (this == null) return;
			enabled = bActive;

			if (bActive)
			{
				startState(AI_State_Type.Idle);
			}
			else
			{
				// Turning the AI off exits the current state and clears the animation by passing
				// an empty name.
				if(_curState != null)
					_curState.Exit();
				_role.changeAni("", true, true);
			}
		}

		//技能攻击距离检测
		public override Game_RoleSkill isTargetOutAtkRange(Game_Role target, bool skipCd = false)
		{
			if (target == null) return null;
			Vector3 dir = target.rTrans.position - _role.rTrans.position;
			dir.y = 0;
			float dis = dir.sqrMagnitude;

			Game_RoleSkill baseSkill = _role.rBaseSkill;
			if (!skipCd && !baseSkill.canUse()) return null;

			float skillDis = baseSkill.getAtkDis();
			// Range is the skill's own distance when positive, otherwise the role's atkDis
			// property, plus both collision sizes, clamped to at least 1. Squared values are
			// compared to avoid a square root. For example, a distance of 2 with sizes 0.5 and 0.5
			// gives 3, so a target 3.2 away on the ground plane (10.24 > 9) is out of range.
			float atkDis = skillDis > 0 ? skillDis : Ex.getProp(_role.getFData(false), eRolePropType.atkDis, _role);
			atkDis += _role.rMisc._colSize + target.rMisc._colSize;
			atkDis = Mathf.Max(1.0f, atkDis);
			if (dis > atkDis * atkDis) return null;
			return baseSkill;
		}

		//查找最近的
		public override void searchTarget_closest()
		{
			Game_Role target = glbSearchTarget(true);
			_target = target;
		}

		public override void onNotify(Game_Role target, Game_Role sender)
		{
			// A notification sets the target only when none is held, so the current target is not
			// replaced.
			if (_target != null) return;
			_target = target;
		}

		protected override void onLockTarget(Game_Role target)
		{
			_target = target;
			changeState(AI_State_Type.Action);
		}

		public override void clearCache()
		{
			_roleStateDic[AI_State_Type.Idle].clearCache();
		}

		//脱战判断
		public override bool rIsOutFight =>
			(GameRolesManager.rTeam_1_Count <= 0 || Time.time - lastFightTime > _fightStayTime);
	}
}
