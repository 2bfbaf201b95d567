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

		public override bool isRt() {return true;}
		void Start() {
			_allowedTimeUsed = _allowedTime;
			initConditions();
		}
		public override void init(params object[] data) {
			_role = Ex.getVal<Game_Role>(data,0);
			_skill = Ex.getVal<Game_RoleSkill>(data,1,null);
			// Starting the counter at _triggerPerCount lets the first event count as a trigger
			// rather than waiting N events.
			_count = _triggerPerCount;
		}
		float _nextTriggerTime = -100; int _lastUpdateFrame = -1; //下一次触发时间
		/// <summary>
		/// Called after a trigger: sets the cooldown end and refills the per-count counter.
		/// Intervals of 0.01s or less are treated as no cooldown.
		/// </summary>
		void onTriggerEvt() {
			if( _triggerTimeInv>0.01f ) //触发间隔时间(间隔时间没到、拒绝)
				_nextTriggerTime = Time.time + _triggerTimeInv;
			if(_triggerPerCount>1) //触发频率
				_count = _triggerPerCount;
		}
		/// <summary>
		/// All comparisons must hold. Equality tests compare floored values, so 3.2 and 3.9 count
		/// as equal; ordering tests use the raw scaled values. An unlisted operator passes.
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
		/// Caster checks run before target checks and the first failure stops the rest.
		/// </summary>
		bool checkAllConditions(Game_Role caster, Game_Role target) {
			if( !checkCaster(caster, target) )
				return false;
			if( !checkTarget(target, caster) )
				return false;
			return true;			
		}

		void initConditions() {
			getRoleConditions();
		}

		/// <summary>
		/// Splits sibling role checks by IChooseRole: anything not marked as caster is treated as a
		/// target check. The lists stay null when no check of that side exists.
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
		
		/// <summary>
		/// A null list means no caster checks, which passes.
		/// </summary>
		bool checkCaster(Game_Role caster, Game_Role another) {
			if (_casterConditionList == null) return true;
			foreach (var record in _casterConditionList) {
				if (!record.ICheckRoleCondition(caster, another))
					return false;
			}
			return true;
		}
		
		/// <summary>
		/// A null list means no target checks, which passes.
		/// </summary>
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
