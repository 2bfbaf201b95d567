/*
 * On fire, counts the living roles other than the caster that are within the skill radius, on the
 * enemy layer or the caster's own, and that pass the freeze filter. It scales the count by _power
 * and adds the buff to the caster with that result as overlap. A result of 0 adds nothing.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_NearTargetBuff : Game_RoleSkillEvt
    {
        //=================================
        [SerializeField] RefGameObject _buffPfb;
        [SerializeField] bool _isEnemy = true;
        [SerializeField] float _power = 1; // 根据数量算出的倍数
        [SerializeField] bool _isDelBuff = true; // 施加BUFF前先delBuff一次
        [SerializeField][Header("检测控制类型，多条满足一个就行，只有当freezeType为buff时检测freezeBuffType")] eRoleFreezeType[] _checkFreezeTypes;

        [SerializeField] eRoleFreezeBuffType[] _checkFreezeBuffTypes; 
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) {
            // 检测范围内角色数量

            if(role == null || !role.rIsAlive || skill == null)
                return;

            int exOverLap = generateTargetNum(role, skill);
            if(exOverLap == 0)
                return;

            // The caster is both the buff holder and its source.
            addBuff(role, role, skill, exOverLap);
        }

        int generateTargetNum(Game_Role caster, Game_RoleSkill skill) {
            eLayer layerE = _isEnemy ? Game_ExFunc.getOppositeLayerE(caster) : Game_ExFunc.getSelfLayerE(caster);
            float r = skill.rRunData.getProp(eRoleSkillPropType.radius);
            Vector3 o = caster.rTrans.position;
            Game_Role[] roles = skill.getTargetListByArea(layerE, r, o);
            if(roles == null || roles.Length < 1)
                return 0;
            int num = 0;
            foreach(var one in roles) {
                if(one == null || !one.rIsAlive || one == caster)
                    continue;
                // With no freeze types configured, every counted role passes. Otherwise its freeze
                // status must equal one listed, and a buff freeze must also have a listed freeze
                // buff type.
                if(_checkFreezeTypes.Length > 0) {
	                eRoleFreezeType rFreezeStatus = one.rFreezeStatus;
	                eRoleFreezeBuffType rFreezeBuffType = one.rFreezeBuffType;
	                foreach(var _checkFreezeType in _checkFreezeTypes) {
		                if(_checkFreezeType == rFreezeStatus) {
			                if(_checkFreezeType == eRoleFreezeType.buff) {
				                foreach(var _checkFreezeBuffType in _checkFreezeBuffTypes) {
					                if(_checkFreezeBuffType == rFreezeBuffType) {
						                num++;
						                break;
					                }
				                }
			                } else {
				                num++;
			                }
			                // Stops at the first matching freeze type, so each role adds at most
			                // one.
			                break;
		                }
	                }
                } else {
	                num++;
                }
            } // foreach

            // Truncates toward zero. For example, 3 roles with _power 1.5 give 4, while 3 roles
            // with _power 0.3 give 0 and no buff.
            return (int)(num * _power);
        }


        void addBuff(Game_Role role, Game_Role caster, Game_RoleSkill skill, int exOverLap) {
            // The buff is removed only if the role already has it.
            if(_isDelBuff)
                if(role.hasBuff(_buffPfb.rResName)) {
                    role.delBuff(_buffPfb.rResName);
                }
            role.addBuff(_buffPfb.loaded, caster, skill, 0, 0, true, false, exOverLap);
        }

    }
}
