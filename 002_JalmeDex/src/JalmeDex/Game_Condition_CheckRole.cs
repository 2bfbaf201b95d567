/*
 * Each member of this class is a serialized check on the skill's owning role, and isOk runs them
 * in a fixed order, returning false at the first one that fails. When _isRt is set, the synced
 * message must first pass checkRtCondition. Start must run before isOk, because it looks up the
 * sibling Game_RoleSkill and its role, registers with that role and fills the use counter. The
 * trigger counter and the use counter change only once every earlier check has passed.
 */
using CommonCode; using System.Collections; using System.Collections.Generic; using UnityEngine; using System;
namespace JalmeDex {
	/** 检测role其他脚本 */
	public class Game_Condition_CheckRole : IGame_Condition
	{
		[SerializeField] bool _isRt; //响应消息
		[SerializeField] eRoleMsgType _msgType;
		[SerializeField] eRoleCheck _roleCheck;
		[SerializeField] bool _bothOfThem; //双方都检测
		[SerializeField] float _randRate; //随机判定
		[SerializeField] float _randRatePerPower; //每点强度增加随机判定
		[SerializeField] int _triggerPerCount; //第N次触发
		[SerializeField] Game_RoleCheckProp[] _propCheck; //属性检测	
		[SerializeField] RefGameObject[] _buff; //目标role得有这状态		
		[SerializeField] string _buffWithTag; //目标role得有这状态		
		[SerializeField] bool _allFreeze; //冰冻类型为全部
		[SerializeField] eRoleFreezeType _freezeType; //冰冻状态
		[SerializeField] int _allowedTime; //最大允许触发次数		
		Game_Role _role;	
		Game_RoleSkill _skill;		
    	int _count,_allowedTimeUsed;
		public override bool isRt() { return _isRt; }
		void Start() {
			// The remaining-use counter starts at the configured limit and only goes down, so the
			// limit covers the whole life of the component.
			_allowedTimeUsed = _allowedTime;
			_skill = this.GetComponent<Game_RoleSkill>();
			_role = _skill.rRole;
			_role.addCell(this);
		}
		public override bool isOk(params object[] data) {
			if( _isRt ) { //网络同步
				if( ! checkRtCondition(data) ) //同步结果
					return false;
			}

			if( _skill == null ) return false;
			// Trigger chance is _randRate plus _randRatePerPower per point of skill power. For
			// example, 0.1 + 0.05 × 4 = 0.3, so a roll above 0.3 fails. A rate of zero or less
			// skips the roll entirely.
			var data0 = Ex.getProp(_skill.rRunData,eRoleSkillPropType.power,true);
			var rate = _randRate + _randRatePerPower*data0;
			if( rate > 0 && UnityEngine.Random.Range(0f,1f) > rate )
				return false;

			if(_propCheck.Length>0) { //属性检测
				if( !Game_ExFunc.checkProp(_role, _propCheck) )
					return false;
			}

			// Any one of the listed buffs is enough. The goto jumps past the failing return as
			// soon as one is found.
			if( _buff.Length > 0 ) { //目标role得有这个状态
				foreach(var v in _buff) {
					if( _role.hasBuff(v.rResName) != null ) {
						goto a;
					}
				}
				return false;
			}
				a:
			if( _buffWithTag.isNotNull() ) { //目标role得有带这tag状态
				if( !_role.hasBuffWithTag(_buffWithTag) )
					return false;
			}

			// With _allFreeze the role must be frozen in some way. Otherwise an unfrozen role
			// passes, and a frozen one passes only when its freeze matches _freezeType.
			if(_allFreeze) { //冰冻类型为全部
				if(_role.rFreezeStatus==eRoleFreezeType.none)
					return false;
			} else {
				if( _role.rFreezeStatus!=eRoleFreezeType.none && _role.rFreezeStatus!=_freezeType) 
					return false;
			}

			// Counts only the calls that got this far. With 3, the first two fail and the third
			// passes and resets the count to 0.
			if(_triggerPerCount>1) {
				_count++;
				if(_count != _triggerPerCount)
					return false;
				_count = 0;
			}

			// A limit of 0 means unlimited. Otherwise each pass uses one, and once none are left
			// every later call fails.
			if(_allowedTime>0) { 
				if(_allowedTimeUsed>0) 
					_allowedTimeUsed--;
				else 
					return false;
			}
			return true;
		}

		/// <summary>
		/// The synced message must be the one named by _msgType, and its caster (index 1) and
		/// target (index 2) must stand as _roleCheck says; with _bothOfThem it must carry both.
		/// </summary>
		bool checkRtCondition(object[] data) {
			if( Ex.getVal<string>(data, 0, "") != Const.GeteRoleMsgTypeString(_msgType) )
				return false;
			var caster = Ex.getVal<Game_Role>(data, 1, null);
			var target = Ex.getVal<Game_Role>(data, 2, null);
			if( _bothOfThem && (caster == null || target == null) )
				return false;
			switch(_roleCheck) {
				case eRoleCheck.caster_is_self: return caster == _role;
				case eRoleCheck.target_is_self: return target == _role;
				case eRoleCheck.target_is_enemy: return isEnemy(target);
				case eRoleCheck.casterIsSelf_targetIsEnemy: return caster == _role && isEnemy(target);
				case eRoleCheck.casterIsEnemy_targetIsSelf: return isEnemy(caster) && target == _role;
			}
			// Any other _roleCheck value does not restrict the caster or target.
			return true;
		}

		/// <summary>
		/// False when either role is null. Otherwise two roles are enemies when GameRolesManager
		/// puts them on different sides of the player team.
		/// </summary>
		bool isEnemy(Game_Role one) {
			return one != null && _role != null && GameRolesManager.rIsPlayerTeam(one) != GameRolesManager.rIsPlayerTeam(_role);
		}
	}
}
