/*
 * On update messages, counts nearby roles that pass a chain of filters and compares the count with
 * _countStart through checkNum. It can also write count - 1 into the skill's base power. The scan
 * runs through Game_RoleSkill.checkArea, centred on its own role and limited to enemies or allies
 * by _checkEnemy. Results are cached for _checkInv seconds.
 */
using CommonCode; using System.Collections; using System.Collections.Generic; using UnityEngine; using System;
namespace JalmeDex {
	/** 基于检测角色附近是否有角色存在 */
	public class Game_Condition_OnRoleNear : IGame_Condition
	{
		[SerializeField] bool _checkEnemy; 
		[SerializeField] float _checkRadius;
		[SerializeField] bool _useSelfRadius; //使用技能自身半径	
		[SerializeField] bool _countPowerToSkill; //能量合体增加技能强度
		[SerializeField] int _countStart;
		[SerializeField] float _checkInv = 0.5f; //检测间隔
		[SerializeField] eElemType[] _allyElemTypes; //检测能量	
		[SerializeField] bool _reverseCheck; //逆向检测
		[SerializeField] bool _equalToCheck; //逆向检测相等
		[SerializeField] bool _banSelf; //拒绝自己
		[SerializeField] bool _checkSame; //检测角色名相同
		[SerializeField] bool _isInOtherMap; //必须在不同地图
		[SerializeField] bool _isInSameMap; //必须在同一地图
		[SerializeField] Game_RoleCheckProp[] _rolePropCheck; //检测属性
		[SerializeField] RefGameObject[] _roleHasBuff; //Role身上必须有这状态之一		
		
		/// <summary>
		/// The integer value of each element type picks an entry here by index: 0 to 3 give fire,
		/// ice, poison and thunder attack.
		/// </summary>
		eRoleSkillPropType[] elemTypes = new eRoleSkillPropType[]{
			eRoleSkillPropType.atkFire,eRoleSkillPropType.atkIce,
			eRoleSkillPropType.atkPoison,eRoleSkillPropType.atkThunder};
		Game_Role _role;
		Game_RoleSkill _skill;
		float _lastCheckTime; bool _lastCheckRes; //间隔检测逻辑
		public override bool isRt() {return true;}
		public override void init(params object[] data) {
			_role = Ex.getVal<Game_Role>(data,0);
			_skill = this.GetComponent<Game_RoleSkill>();
		}
		public override bool isOk(params object[] data) {
			var msgKey = Ex.getVal<string>(data,0,"msg_generic");
			if(msgKey!="msg_on_update") return false;

			// Inside the interval, the cached result is returned without rescanning or changing
			// the power.
			if(Time.realtimeSinceStartup - _lastCheckTime<_checkInv) //间隔检测
				return _lastCheckRes;
			_lastCheckTime = Time.realtimeSinceStartup;
			
			int roleCount = 0;
			var radius = _checkRadius;
			if(_useSelfRadius) 
				radius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius, false);
			// The callback runs once per role found. A plain return skips that role, and reaching
			// the end counts it.
			_skill.checkArea(_role, radius, _role.rTrans.position, null, (checkRole,checkList)=>{
				if(_allyElemTypes.Length>0) {
					var bHasElemVal = false;
					foreach(var type in _allyElemTypes) { //属性检测
						var ePropType = elemTypes[(int)type];
						// A role with no base skill counts as having 0 for every element.
						var data = checkRole.rBaseSkill ? Ex.getProp(checkRole.rBaseSkill.rRunData, ePropType, true) : 0;
						if(data>0) {
							bHasElemVal = true;
							break;
						}
					}
					if(!bHasElemVal) return ;
				}
				if(!Game_ExFunc.checkProp(checkRole, _rolePropCheck)) return;
				// One matching buff is enough. The goto skips the return that rejects the role.
				if(_roleHasBuff.Length > 0) { //Role身上必须有这状态之一	
					foreach(var v in _roleHasBuff) {
						if( checkRole.hasBuff(v.rResName) != null ) {
							goto a;
						}
					}
					return ;
				}
					a:
				if(_banSelf && checkRole==_role) return ;
				if(_checkSame && checkRole.name!=_role.name) return ; //检测角色名相同
				// The map check is skipped when either role has no stand grid or map.
				if( _isInOtherMap ) //逻辑层级检测				
				{
					var self_stand = Game_TileMap.getStandGrid(_role.rTrans.position);
					var target_stand = Game_TileMap.getStandGrid(checkRole.rTrans.position);
					var self_map = self_stand==null?null:self_stand.rMap;
					var target_map = target_stand==null?null:target_stand.rMap;
					if( self_map && target_map && self_map==target_map) return ;
				}
				if( _isInSameMap ) //逻辑层级检测
				{
					var self_stand = Game_TileMap.getStandGrid(_role.rTrans.position);
					var target_stand = Game_TileMap.getStandGrid(checkRole.rTrans.position);
					var self_map = self_stand==null?null:self_stand.rMap;
					var target_map = target_stand==null?null:target_stand.rMap;
					if( self_map && target_map && self_map!=target_map) return ;
				}
				roleCount++;
			}, _checkEnemy);
			// When the count check fails, the power is reset to 0 and the cached result is set to
			// false.
			if(!checkNum(roleCount)) { //合体
				if(_countPowerToSkill) { //能量合体增加技能强度
					_skill.rBaseData.setProp(eRoleSkillPropType.power, 0);
				}	
				_lastCheckRes = false;
				return false;
			}

			if(_countPowerToSkill) { //能量合体增加技能强度
				// For example, 3 roles counted sets power to 2.
				_skill.rBaseData.setProp(eRoleSkillPropType.power, (--roleCount));
			}	
			_lastCheckRes = true;

			return true;
		}
		/// <summary>
		/// The normal check needs more than _countStart roles. The reversed check needs fewer, or
		/// exactly _countStart when _equalToCheck is set. For example, with _countStart 1, a count
		/// of 2 passes only the normal check.
		/// </summary>
		bool checkNum(int roleCount) {
			if(!_reverseCheck)
				return roleCount > _countStart;
			if(_equalToCheck) 
				return roleCount==_countStart;
			return roleCount < _countStart;
		}
	}
}
