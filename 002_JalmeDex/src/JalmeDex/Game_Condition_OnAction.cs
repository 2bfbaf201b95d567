/*
 * Decides whether a role message, such as a cast, hit or buff event, should trigger this skill. It
 * compares the message's caster, target, cast skill and extra data against many optional
 * serialized filters, plus any sibling check components collected in Start. The checks that read
 * no state run first. The random roll and the counters (trigger count, count before acting, use
 * limit) come last, so a message that fails a filter never uses up a counter. When a message
 * passes, it records the frame and cooldown and can fire an event on a skill, either at once or
 * after a delay. Start and init must both run before isOk.
 */
using CommonCode; using System.Collections; using System.Collections.Generic; using UnityEngine; using System;
namespace JalmeDex {
	/** 基于检测role的行为属性 */
	public class Game_Condition_OnAction : IGame_Condition
	{
		[SerializeField] eRoleMsgType _timePt; //检测时刻
		[SerializeField] eRoleCheck _roleCheck; //检测的role
		[SerializeField] float _randRate; //随机判定
		[SerializeField] float _randRatePerPower; //随机判定Rt
		[SerializeField] string _skillRuneType; //检测技能符文类型
		[SerializeField] bool _checkMainSkill; //只检测主技能
		[SerializeField] bool _mustBaseSkill;//必须是基础技能(角色自带的)
		[SerializeField] bool _skillHasDmg; //检测技能拥有伤害
		[SerializeField] string _aniEvtKey; //检测技能的动画MsgKey
		[SerializeField] int _triggerPerCount; //触发频率(N次以上出发，0/1为立刻触发)
		[SerializeField] float _triggerTimeInv; //触发间隔时间(以这间隔为触发激活间隔)
		[SerializeField] float _delayTime; //延迟N秒触发
		[SerializeField] bool _casterNotBoss;//施者不是boss
		[SerializeField] bool _targetNotBoss;//受者不是boss
		/// <summary>
		/// A negative value turns this distance limit off. Zero or more sets the limit in metres
		/// between caster and target.
		/// </summary>
		[SerializeField] float _disFarThan=-1; //距离target大于N米
		[SerializeField] float _disLessThan=-1; //距离target小于N米
		[SerializeField] Game_RoleCheckProp[] _casterPropCheck; //属性检测	
		[SerializeField] Game_RoleCheckProp[] _targetPropCheck; //属性检测	
		[SerializeField] Game_RoleCmpProp[] _rolePropCmp; //role属性比较	
		[SerializeField] RefGameObject[] _casterHasBuff; //施者role得有这状态
		[SerializeField] RefGameObject[] _targetHasBuff; //目标role得有这状态
		[SerializeField] int _checkBuffOverLap; //检测目标BuffLevel
		[SerializeField] bool _checkBuffMaxOverLap; //检测目标BuffLevel满级	
		[SerializeField] string _casterHasBuffWithTag; //施者role得有带这tag状态
		[SerializeField] string _targetHasBuffWithTag; //目标role得有带这tag状态
		[SerializeField] eRoleFreezeType _casterFreeze; //冰冻状态	
		[SerializeField] bool _allFreezeCaster; //是否右冰冻状态
		[SerializeField] eRoleFreezeType _targetFreeze; //冰冻状态	
		[SerializeField] bool _allFreezeTarget; //是否右冰冻状态
		[SerializeField] string _casterSkin; //施者必须是这皮肤
		[SerializeField] string _targetSkin; //受者必须是这皮肤		
		[SerializeField] eRoleDropType[] _casterDropTypeAllowed; //施者允许附身的掉落物类型
		[SerializeField] eRoleDropType[] _targetDropTypeAllowed; //受者允许附身的掉落物类型
		[SerializeField] eRoleTypeAllowed[] _roleTypeAllowed; //允许的Role类型	
		[SerializeField] eRoleType[] _checkRoleTypes; //检测Role类型
		[SerializeField] int _allowedTime; //最大允许触发次数
		[SerializeField] int _numBeforeAct; //第N次后清0
		[SerializeField] bool _banSameFrame; //拒绝同帧触发
		[SerializeField] string _checkAddBuffTag; // 包含特定的Buff
		[SerializeField] string _checkSkillEvt;// 检测技能事件
		Game_Role _role;	
		Game_RoleSkill _skill;
		string[] _aniEvtKeys;
		/// <summary>
		/// _count counts down to the next trigger. _allowedTimeUsed holds the uses left.
		/// </summary>
		int _count;	int _allowedTimeUsed; //已经使用计数		
    	int _numBeforeActAlready; //触发处理结束
		[SerializeField] bool _farThanUsePower; // 技能判定范围值大于了半径

		//不可见阻止触发脚本
		[SerializeField] [Header("该通知不检测其他条件脚本，谨慎使用，建议不用")] string _fireEvent;//通知触发阶段
		[SerializeField] bool _isFireSelfSkill; //通知触发技能

		List<IGame_ConditionCheck_Role> _casterConditionList;
		List<IGame_ConditionCheck_Role> _targetConditionList;
		IGame_ConditionCheck_Skill[] _skillConditionList;
		IGame_ConditionCheck_ExMsg[] _exMsgConditionList;

		/// <summary>
		/// Always true, so this condition is always driven by messages.
		/// </summary>
		public override bool isRt() {return true;}
		void Start() {
			_allowedTimeUsed = _allowedTime;
			initConditions();
		}
		/// <summary>
		/// data[0] is the owning role and is required. data[1] is an optional skill, which isOk
		/// uses for power, radius and firing events.
		/// </summary>
		public override void init(params object[] data) {
			_role = Ex.getVal<Game_Role>(data,0);
			_skill = Ex.getVal<Game_RoleSkill>(data,1,null);
			// With _triggerPerCount 3, isOk counts 3→2 and 2→1 (both fail), then 1→0 passes, and
			// onTriggerEvt sets the count back to 3.
			_count = _triggerPerCount;
		}
		/// <summary>
		/// Starting at -100 lets the first message pass the cooldown check. Starting at -1 means no
		/// frame has triggered yet.
		/// </summary>
		float _nextTriggerTime = -100; int _lastUpdateFrame = -1; //下一次触发时间
		/// <summary>
		/// Runs only after a message has passed. It starts the cooldown and refills the trigger
		/// count.
		/// </summary>
		void onTriggerEvt() {
			if( _triggerTimeInv>0.01f ) //触发间隔时间(间隔时间没到、拒绝)
				_nextTriggerTime = Time.time + _triggerTimeInv;
			if(_triggerPerCount>1) //触发频率
				_count = _triggerPerCount;
		}
		/// <summary>
		/// Every entry must hold, and an empty list passes. Each side's value is that role's
		/// property times its rate. Equal and not_equal compare the floored values, so 3.2 and 3.9
		/// count as equal. The ordering operators compare the raw values.
		/// </summary>
		bool rolePropCmp(Game_RoleCmpProp[] checkList, Game_Role caster, Game_Role target) {
			foreach(var v in checkList) {
				var cVal = caster.getFData(false).getProp(v._casterPropType,caster) * v._casterRate;
				var tVal = target.getFData(false).getProp(v._targetPropType,target) * v._targetRate;
				switch(v._checkOp) {
				case eCheckOp.equal: //等于
					if( cVal.floor() != tVal.floor() )	
						return false;
					break;
				case eCheckOp.not_equal: //不等于
					if( cVal.floor() == tVal.floor() )					
						return false;
					break;
				case eCheckOp.over: //大于
					if(cVal <= tVal)
						return false;
					break;
				case eCheckOp.over_equal: //大等于
					if(cVal < tVal)
						return false;
					break;
				case eCheckOp.below: //小于
					if(cVal >= tVal)
						return false;
					break;
				case eCheckOp.below_equal: //小等于
					if(cVal > tVal)
						return false;
					break;
				}
			}
			return true;
		}
		/// <summary>
		/// Runs the sibling role checks collected by getRoleConditions. Caster checks come first,
		/// then target checks, each given the other role as context.
		/// </summary>
		bool checkAllConditions(Game_Role caster, Game_Role target) {
			if( !checkCaster(caster, target) )
				return false;
			if( !checkTarget(target, caster) )
				return false;
			return true;			
		}

		/// <summary>
		/// Called from Start. It caches sibling check components and splits _aniEvtKey on spaces
		/// into the list of allowed keys.
		/// </summary>
		void initConditions() {
			getRoleConditions();
			_skillConditionList = this.GetComponents<IGame_ConditionCheck_Skill>();
			_exMsgConditionList = this.GetComponents<IGame_ConditionCheck_ExMsg>();
			_aniEvtKeys = _aniEvtKey.isNotNull() ? _aniEvtKey.Split(' ') : null;
		}

		/// <summary>
		/// The message (msg, caster, target, skill, ...) must be the one named by _timePt and pass
		/// every configured check; counters, cooldown and use limits are spent only when all the
		/// rest holds.
		/// </summary>
		public override bool isOk(params object[] data) {
			// data[0] is the message name and must match the message type chosen in _timePt.
			if( Ex.getVal<string>(data, 0, "") != Const.GeteRoleMsgTypeString(_timePt) )
				return false;
			var caster = Ex.getVal<Game_Role>(data, 1, null);
			var target = Ex.getVal<Game_Role>(data, 2, null);
			// Index 3 is read as the cast skill only when it holds a Game_RoleSkill. Otherwise
			// castSkill is null.
			var castSkill = data.Length > 3 ? data[3] as Game_RoleSkill : null;
			if( caster == null || _role == null )
				return false;
			// A message without a target is checked as if the caster targeted itself.
			if( target == null )
				target = caster;
			switch(_roleCheck) {
				case eRoleCheck.caster_is_self: if( caster != _role ) return false; break;
				case eRoleCheck.target_is_self: if( target != _role ) return false; break;
				case eRoleCheck.target_is_enemy: if( !isEnemy(target) ) return false; break;
				case eRoleCheck.casterIsSelf_targetIsEnemy: if( caster != _role || !isEnemy(target) ) return false; break;
				case eRoleCheck.casterIsEnemy_targetIsSelf: if( !isEnemy(caster) || target != _role ) return false; break;
			}
			// _lastUpdateFrame is set only when a message passes, so this blocks a second pass in
			// the same frame.
			if( _banSameFrame && _lastUpdateFrame == Time.frameCount )
				return false;
			if( _triggerTimeInv > 0.01f && Time.time < _nextTriggerTime )
				return false;

			// Skill filters need a cast skill. When the message has none but any skill filter is
			// configured, the else branch fails it.
			if( castSkill != null ) {
				if( _skillRuneType.isNotNull() && !castSkill.rRuneTypeAllowed.hasMatchWords(_skillRuneType) )
					return false;
				if( _checkMainSkill && castSkill != caster.rMainAttckSkill )
					return false;
				if( _mustBaseSkill && castSkill != caster.rBaseSkill )
					return false;
				if( _skillHasDmg && !castSkill.IsDamageSkill )
					return false;
				if( _skillConditionList != null ) {
					foreach( var check in _skillConditionList ) {
						if( !check.ICheckSkillCondition(castSkill) )
							return false;
					}
				}
			} else if( _skillRuneType.isNotNull() || _checkMainSkill || _mustBaseSkill || _skillHasDmg ) {
				return false;
			}
			// Index 4 is read as the event key string. The buff tag check below reads the same
			// index as a Game_RoleBuff, so which one applies depends on the message.
			if( _aniEvtKeys != null || _checkSkillEvt.isNotNull() ) {
				var evtKey = Ex.getVal<string>(data, 4, "");
				if( _aniEvtKeys != null && !CommonCode.Ex.containWord(_aniEvtKeys, evtKey) )
					return false;
				if( _checkSkillEvt.isNotNull() && !_checkSkillEvt.hasMatchWords(evtKey) )
					return false;
			}
			if( _checkAddBuffTag.isNotNull() ) {
				var buff = data.Length > 4 ? data[4] as Game_RoleBuff : null;
				if( buff == null || !buff.rBuffTag.hasMatchWords(_checkAddBuffTag) )
					return false;
			}
			// Sibling components can veto using the whole raw message.
			if( _exMsgConditionList != null ) {
				foreach( var check in _exMsgConditionList ) {
					if( !check.ICheckExMsgCondition(data) )
						return false;
				}
			}

			if( _casterNotBoss && caster.rMisc._roleType == eRoleType.boss )
				return false;
			if( _targetNotBoss && target.rMisc._roleType == eRoleType.boss )
				return false;
			float dis = Vector3.Distance(caster.rTrans.position, target.rTrans.position);
			// With _farThanUsePower and an own skill, the skill's radius replaces _disFarThan as
			// the minimum distance. The caster must then be farther away than that radius.
			float farThan = _farThanUsePower && _skill != null ? Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius, true) : _disFarThan;
			if( farThan >= 0 && dis <= farThan )
				return false;
			if( _disLessThan >= 0 && dis >= _disLessThan )
				return false;
			if( _casterPropCheck != null && _casterPropCheck.Length > 0 && !caster.checkProp(_casterPropCheck) )
				return false;
			if( _targetPropCheck != null && _targetPropCheck.Length > 0 && !target.checkProp(_targetPropCheck) )
				return false;
			if( _rolePropCmp != null && _rolePropCmp.Length > 0 && !rolePropCmp(_rolePropCmp, caster, target) )
				return false;
			// Only the target's buff must also pass the overlap-level checks.
			if( !hasAnyBuff(caster, _casterHasBuff, false) || !hasAnyBuff(target, _targetHasBuff, true) )
				return false;
			if( _casterHasBuffWithTag.isNotNull() && !caster.hasBuffWithTag(_casterHasBuffWithTag) )
				return false;
			if( _targetHasBuffWithTag.isNotNull() && !target.hasBuffWithTag(_targetHasBuffWithTag) )
				return false;
			if( !isFreezeOk(caster, _allFreezeCaster, _casterFreeze) || !isFreezeOk(target, _allFreezeTarget, _targetFreeze) )
				return false;
			if( _casterSkin.isNotNull() && !isSkin(caster, _casterSkin) )
				return false;
			if( _targetSkin.isNotNull() && !isSkin(target, _targetSkin) )
				return false;
			if( _casterDropTypeAllowed != null && _casterDropTypeAllowed.Length > 0 && System.Array.IndexOf(_casterDropTypeAllowed, caster.rwDropTpye) < 0 )
				return false;
			if( _targetDropTypeAllowed != null && _targetDropTypeAllowed.Length > 0 && System.Array.IndexOf(_targetDropTypeAllowed, target.rwDropTpye) < 0 )
				return false;
			if( _roleTypeAllowed != null && _roleTypeAllowed.Length > 0 ) {
				// Bosses are matched by name as Boss. Any other role is matched by the name of its
				// rwMonType, compared against the names of the allowed values.
				string monType = target.rMisc._roleType == eRoleType.boss ? eRoleTypeAllowed.Boss.ToString() : target.rwMonType.ToString();
				if( !System.Array.Exists(_roleTypeAllowed, val => val.ToString() == monType) )
					return false;
			}
			if( _checkRoleTypes != null && _checkRoleTypes.Length > 0 && System.Array.IndexOf(_checkRoleTypes, target.rMisc._roleType) < 0 )
				return false;
			// The sibling role checks run last among the filters.
			if( !checkAllConditions(caster, target) )
				return false;

			// Chance scales with skill power, as in the other conditions.
			float power = _skill != null ? Ex.getProp(_skill.rRunData, eRoleSkillPropType.power, true) : 0f;
			// For example, _randRate 0 with 0.1 per power and power 5 gives 0.5. Without an own
			// skill, power counts as 0.
			float rate = _randRate + _randRatePerPower * power;
			if( rate > 0 && UnityEngine.Random.Range(0f, 1f) > rate )
				return false;
			// Counts down from _triggerPerCount; the event that reaches zero triggers.
			if( _triggerPerCount > 1 && --_count > 0 )
				return false;
			// This count stacks with the trigger count. With 2, every second message that gets
			// past the trigger count passes, and the count then resets to 0.
			if( _numBeforeAct > 0 ) {
				if( ++_numBeforeActAlready < _numBeforeAct )
					return false;
				_numBeforeActAlready = 0;
			}
			// Uses are counted from the value set in Start, and a limit of 0 means unlimited.
			if( _allowedTime > 0 ) {
				if( _allowedTimeUsed <= 0 )
					return false;
				_allowedTimeUsed--;
			}
			// These are reached only on success, so failed messages never start the cooldown or
			// block the frame.
			_lastUpdateFrame = Time.frameCount;
			onTriggerEvt();
			// The event fires on the own skill when _isFireSelfSkill is set or the message had no
			// skill; otherwise it fires on the cast skill. The delayed call captures the caster
			// and target from this message.
			if( _fireEvent.isNotNull() && _skill != null ) {
				var fireSkill = _isFireSelfSkill || castSkill == null ? _skill : castSkill;
				if( _delayTime > 0.01f )
					CommonCode.Ex.delayCallLite(_delayTime, () => fireSkill.fireEvts(_fireEvent, caster, target, fireSkill));
				else
					fireSkill.fireEvts(_fireEvent, caster, target, fireSkill);
			}
			return true;
		}

		/// <summary>
		/// isOk has already returned false when _role is null, so only the other role needs a null
		/// check here.
		/// </summary>
		bool isEnemy(Game_Role one) {
			return one != null && GameRolesManager.rIsPlayerTeam(one) != GameRolesManager.rIsPlayerTeam(_role);
		}

		/// <summary>
		/// An empty list passes; otherwise one listed buff must be on the role, and on the target
		/// it must also reach the overlap level asked for.
		/// </summary>
		bool hasAnyBuff(Game_Role role, RefGameObject[] buffs, bool checkOverlap) {
			if( buffs == null || buffs.Length == 0 )
				return true;
			foreach( var v in buffs ) {
				var buff = role.hasBuff(v.rResName);
				if( buff == null )
					continue;
				// Overlap checks apply only when checkOverlap is set, which isOk does for the
				// target. A buff that fails them is skipped, and a later listed buff can still
				// match.
				if( checkOverlap && _checkBuffMaxOverLap && !buff.rIsOverlapMax )
					continue;
				if( checkOverlap && _checkBuffOverLap > 0 && buff.rOverlapLv < _checkBuffOverLap )
					continue;
				return true;
			}
			return false;
		}

		/// <summary>
		/// With allFreeze any freeze passes and an unfrozen role fails; otherwise an unfrozen role
		/// passes and a frozen one must match the freeze type.
		/// </summary>
		static bool isFreezeOk(Game_Role role, bool allFreeze, eRoleFreezeType freezeType) {
			if( allFreeze )
				return role.rFreezeStatus != eRoleFreezeType.none;
			return role.rFreezeStatus == eRoleFreezeType.none || role.rFreezeStatus == freezeType;
		}

		/// <summary>
		/// Compares the name of the role's current skeleton skin. Any missing link in the chain
		/// counts as no match.
		/// </summary>
		static bool isSkin(Game_Role role, string skin) {
			var ani = role.rAni;
			return ani != null && ani.Skeleton != null && ani.Skeleton.Skin != null && ani.Skeleton.Skin.Name == skin;
		}

		/// <summary>
		/// Splits sibling role checks by the role each one chooses: caster_is_self goes to the
		/// caster list and every other choice goes to the target list. A list stays null when
		/// nothing is added, and checkCaster and checkTarget treat null as a pass.
		/// </summary>
		void getRoleConditions() {
			var comps = this.GetComponents<IGame_ConditionCheck_Role>();
			if(comps == null) return;
			foreach (var t in comps) {
				if (t.IChooseRole() == eRoleCheck.caster_is_self) {
					if (_casterConditionList == null)
						_casterConditionList = new List<IGame_ConditionCheck_Role>(3);
					_casterConditionList.Add(t);
				}
				else {
					if (_targetConditionList == null)
						_targetConditionList = new List<IGame_ConditionCheck_Role>(3);
					_targetConditionList.Add(t);
				}
			}
		}
		
		bool checkCaster(Game_Role caster, Game_Role another) {
			if (_casterConditionList == null) return true;
			foreach (var record in _casterConditionList) {
				if (!record.ICheckRoleCondition(caster, another))
					return false;
			}
			return true;
		}
		
		bool checkTarget(Game_Role target, Game_Role another) {
			if (_targetConditionList == null) return true;
			foreach (var record in _targetConditionList) {
				if (!record.ICheckRoleCondition(target, another))
					return false;
			}
			return true;
		}
	}
}
