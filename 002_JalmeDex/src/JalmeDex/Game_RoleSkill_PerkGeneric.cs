/*
 * Turns one role event, chosen by _eventType, into fired skill events. init collects the
 * condition, role-check, skill-check and Game_RoleSkillEvt components on the same GameObject and
 * then subscribes one handler to the role's event manager. Each handler maps the event's roles to
 * a caster and a target and runs checkAllConditions: random rate, caster checks, target checks,
 * skill checks and static conditions, in that order. If all pass, actFireEvts applies a
 * every-Nth-call counter and a per-frame cap, then fires "msg" on every event component. unInit
 * unsubscribes through the same switch.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkill_PerkGeneric : Game_RoleSkill
	{
		[SerializeField]
		private eEventType _eventType;

		[SerializeField]
		private float _randRate;

		[SerializeField]
		private float _randRatePerPower;

		[SerializeField]
		private bool _activedBySelf;

		/// <summary>
		/// Fires only on every Nth call that reaches actFireEvts; values below 1 turn the counter
		/// off.
		/// </summary>
		[SerializeField]
		private int _triggerPerCount;

		[SerializeField]
		[Header("--- only for extra information of hit event")]
		private eFatalState _fatalCondition;

		/// <summary>
		/// Role checks whose IChooseRole is caster_is_self. Every other check goes to
		/// _targetConditionList. Either list stays null when it has no entries, and a null list
		/// passes.
		/// </summary>
		private List<IGame_ConditionCheck_Role> _casterConditionList;

		private List<IGame_ConditionCheck_Role> _targetConditionList;

		private IGame_ConditionCheck_Skill[] _skillConditionList;

		private Game_RoleSkillEvt[] _fireEvtList;

		private int _count;

		private int _remainLimitedTimes;

		[SerializeField]
		private int _limitedTimesPerFrame;

		/// <summary>
		/// Starts at -1 so the first call of checkLimitedTimes always counts as a new frame.
		/// </summary>
		private int _lastUpdateFrame = -1;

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
			_role = role;
			_remainLimitedTimes = _limitedTimesPerFrame;
			// Conditions are initialised with the role and this skill before the handler is
			// subscribed, so none is checked before init.
			_conList = GetComponents<IGame_Condition>();
			IGame_Condition[] conList = _conList;
			foreach (IGame_Condition iGame_Condition in conList)
			{
				iGame_Condition.init(role, this);
			}
			initConditions();
			initFireEvts();
			// Subscribing last means a handler can only run once the condition and fire lists are
			// filled.
			eventTo(add: true);
		}

		public override void unInit()
		{
			// Only the handler for the current _eventType is removed, so _eventType must be
			// unchanged since init.
			eventTo(add: false);
		}

		private void initConditions()
		{
			getRoleConditions();
			_skillConditionList = GetComponents<IGame_ConditionCheck_Skill>();
		}

		private void getRoleConditions()
		{
			IGame_ConditionCheck_Role[] components = GetComponents<IGame_ConditionCheck_Role>();
			if (components == null)
			{
				return;
			}
			IGame_ConditionCheck_Role[] array = components;
			foreach (IGame_ConditionCheck_Role iGame_ConditionCheck_Role in array)
			{
				// Each role check is sorted once here by the role it says it inspects; any choice
				// other than caster_is_self is treated as a target check.
				if (iGame_ConditionCheck_Role.IChooseRole() == eRoleCheck.caster_is_self)
				{
					if (_casterConditionList == null)
					{
						_casterConditionList = new List<IGame_ConditionCheck_Role>(3);
					}
					_casterConditionList.Add(iGame_ConditionCheck_Role);
				}
				else
				{
					if (_targetConditionList == null)
					{
						_targetConditionList = new List<IGame_ConditionCheck_Role>(3);
					}
					_targetConditionList.Add(iGame_ConditionCheck_Role);
				}
			}
		}

		private void initFireEvts()
		{
			_fireEvtList = GetComponents<Game_RoleSkillEvt>();
		}

		private void eventTo(bool add)
		{
			// An event type with no case here subscribes nothing, and the skill then never fires.
			switch (_eventType)
			{
			case eEventType.onAtk:
				if (add)
				{
					_role.rEvtManager._onAtk += evtOnAtk;
				}
				else
				{
					_role.rEvtManager._onAtk -= evtOnAtk;
				}
				break;
			case eEventType.byAtk:
				if (add)
				{
					_role.rEvtManager._byAtk += evtByAtk;
				}
				else
				{
					_role.rEvtManager._byAtk -= evtByAtk;
				}
				break;
			case eEventType.onHit:
				if (add)
				{
					_role.rEvtManager._onHit += evtOnHit;
				}
				else
				{
					_role.rEvtManager._onHit -= evtOnHit;
				}
				break;
			case eEventType.byHit:
				if (add)
				{
					_role.rEvtManager._byHit += evtByHit;
				}
				else
				{
					_role.rEvtManager._byHit -= evtByHit;
				}
				break;
			case eEventType.onMiss:
				if (add)
				{
					_role.rEvtManager._onMiss += evtOnMiss;
				}
				else
				{
					_role.rEvtManager._onMiss -= evtOnMiss;
				}
				break;
			case eEventType.byMiss:
				if (add)
				{
					_role.rEvtManager._byMiss += evtByMiss;
				}
				else
				{
					_role.rEvtManager._byMiss -= evtByMiss;
				}
				break;
			case eEventType.onKill:
				if (add)
				{
					_role.rEvtManager._onKill += evtOnKill;
				}
				else
				{
					_role.rEvtManager._onKill -= evtOnKill;
				}
				break;
			case eEventType.onDead:
				if (add)
				{
					_role.rEvtManager._onDead += evtOnDead;
				}
				else
				{
					_role.rEvtManager._onDead -= evtOnDead;
				}
				break;
			case eEventType.onUpdate:
				if (add)
				{
					_role.rEvtManager._onUpdate += evtUpdate;
				}
				else
				{
					_role.rEvtManager._onUpdate -= evtUpdate;
				}
				break;
			}
		}

		/// <summary>
		/// For outgoing events (onAtk, onHit, onMiss, onKill) this role is the caster and the
		/// event's role is the target.
		/// </summary>
		private void evtOnAtk(Game_Role target, Game_RoleSkill skill)
		{
			if (checkAllConditions(_role, target, skill))
			{
				actFireEvts(_role, target, this);
			}
		}

		/// <summary>
		/// For incoming events (byAtk, byHit, onDead) the event's role is the caster and this role
		/// is the target.
		/// </summary>
		private void evtByAtk(Game_Role caster, Game_RoleSkill skill)
		{
			if (checkAllConditions(caster, _role, skill))
			{
				actFireEvts(caster, _role, this);
			}
		}

		private void evtOnHit(Game_Role target, Game_RoleSkill skill, stHitExtraInfo extraInfo)
		{
			// Hit events add the fatal-state check after the general conditions; because of the
			// short-circuit, it only runs when the others pass.
			if (checkAllConditions(_role, target, skill) && checkHitExtraInfo(extraInfo))
			{
				actFireEvts(_role, target, this);
			}
		}

		private void evtByHit(Game_Role caster, Game_RoleSkill skill, stHitExtraInfo extraInfo)
		{
			if (checkAllConditions(caster, _role, skill) && checkHitExtraInfo(extraInfo))
			{
				actFireEvts(caster, _role, this);
			}
		}

		private void evtOnMiss(Game_Role target, Game_RoleSkill skill)
		{
			if (checkAllConditions(_role, target, skill))
			{
				actFireEvts(_role, target, this);
			}
		}

		/// <summary>
		/// This byMiss handler passes its parameter as the caster with _role as the target, the
		/// same way the byAtk handler does.
		/// </summary>
		private void evtByMiss(Game_Role target, Game_RoleSkill skill)
		{
			if (checkAllConditions(target, _role, skill))
			{
				actFireEvts(target, _role, this);
			}
		}

		private void evtOnKill(Game_Role target, Game_RoleSkill skill)
		{
			if (checkAllConditions(_role, target, skill))
			{
				actFireEvts(_role, target, this);
			}
		}

		private void evtOnDead(Game_Role caster, Game_RoleSkill skill)
		{
			if (checkAllConditions(caster, _role, skill))
			{
				actFireEvts(caster, _role, this);
			}
		}

		/// <summary>
		/// The update path checks only the caster conditions, with no second role. It skips the
		/// rate, target, skill and static checks, and passes this role as caster with the update's
		/// role as target.
		/// </summary>
		private void evtUpdate(Game_Role target)
		{
			if (checkCaster(_role, null))
			{
				actFireEvts(_role, target, this);
			}
		}

		private bool checkAllConditions(Game_Role caster, Game_Role target, Game_RoleSkill skill)
		{
			// The random roll comes first, so the later checks run only for events that win it.
			if (!checkRate())
			{
				return false;
			}
			if (!checkCaster(caster, target))
			{
				return false;
			}
			if (!checkTarget(target, caster))
			{
				return false;
			}
			if (!checkSkill(skill))
			{
				return false;
			}
			if (!isStaticConditionOk())
			{
				return false;
			}
			return true;
		}

		private void actFireEvts(Game_Role caster, Game_Role target, Game_RoleSkill skill)
		{
			// The trigger counter advances before the per-frame cap is tested. A call that reaches
			// the Nth count but is then capped still resets the counter to 0.
			if (_fireEvtList == null || !checkTriggerCount() || !checkLimitedTimes())
			{
				return;
			}
			Game_RoleSkillEvt[] fireEvtList = _fireEvtList;
			foreach (Game_RoleSkillEvt game_RoleSkillEvt in fireEvtList)
			{
				// This skill is passed as the source skill, so events it causes can be told apart
				// by checkSkill.
				game_RoleSkillEvt.fire("msg", caster, target, skill);
			}
		}

		private bool checkRate()
		{
			// Worked example: _randRate 0.2, _randRatePerPower 0.01, power 30 gives 0.5, so the
			// event passes when the roll is at most 0.5. A sum of 0 or below skips the roll and
			// always passes.
			float prop = Ex.getProp(rRunData, eRoleSkillPropType.power, true);
			float num = _randRate + _randRatePerPower * prop;
			if (num > 0f && UnityEngine.Random.Range(0f, 1f) > num)
			{
				return false;
			}
			return true;
		}

		private bool checkCaster(Game_Role caster, Game_Role another)
		{
			if (_casterConditionList == null)
			{
				return true;
			}
			foreach (IGame_ConditionCheck_Role casterCondition in _casterConditionList)
			{
				if (!casterCondition.ICheckRoleCondition(caster, another))
				{
					return false;
				}
			}
			return true;
		}

		private bool checkTarget(Game_Role target, Game_Role another)
		{
			if (_targetConditionList == null)
			{
				return true;
			}
			foreach (IGame_ConditionCheck_Role targetCondition in _targetConditionList)
			{
				if (!targetCondition.ICheckRoleCondition(target, another))
				{
					return false;
				}
			}
			return true;
		}

		private bool checkSkill(Game_RoleSkill skill)
		{
			// Unless _activedBySelf is set, events whose source skill is this skill are ignored,
			// so the skill does not trigger itself.
			if (!_activedBySelf && skill == this)
			{
				return false;
			}
			if (_skillConditionList == null)
			{
				return true;
			}
			IGame_ConditionCheck_Skill[] skillConditionList = _skillConditionList;
			foreach (IGame_ConditionCheck_Skill iGame_ConditionCheck_Skill in skillConditionList)
			{
				if (!iGame_ConditionCheck_Skill.ICheckSkillCondition(skill))
				{
					return false;
				}
			}
			return true;
		}

		private bool checkTriggerCount()
		{
			if (_triggerPerCount < 1)
			{
				return true;
			}
			// Example with _triggerPerCount 3: calls one and two raise _count to 1 and 2 and fail.
			// Call three reaches 3, resets _count to 0 and passes, so the skill fires on calls 3,
			// 6, 9 and so on.
			if (++_count != _triggerPerCount)
			{
				return false;
			}
			_count = 0;
			return true;
		}

		private bool checkHitExtraInfo(stHitExtraInfo info)
		{
			if (_fatalCondition == eFatalState.whatever)
			{
				return true;
			}
			// whatever always passes; have requires a fatal hit; any other setting requires a
			// non-fatal hit.
			return (_fatalCondition == eFatalState.have) == info.isFatal;
		}

		private bool checkPassiveActive(Game_RoleSkill skill)
		{
			if (skill == null)
			{
				return true;
			}
			return skill.rSkillType == eRoleSkillType.passvie || rSkillType == eRoleSkillType.cast;
		}

		private bool checkLimitedTimes()
		{
			if (_limitedTimesPerFrame == 0)
			{
				return true;
			}
			// The first call in a new frame passes and leaves limit - 1 uses. With a limit of 3,
			// the first call leaves 2 and the next two calls pass, dropping it to 0. The fourth
			// call in that frame fails.
			if (_lastUpdateFrame != Time.frameCount)
			{
				_lastUpdateFrame = Time.frameCount;
				_remainLimitedTimes = _limitedTimesPerFrame - 1;
				return true;
			}
			return _remainLimitedTimes-- > 0;
		}
	}
}
