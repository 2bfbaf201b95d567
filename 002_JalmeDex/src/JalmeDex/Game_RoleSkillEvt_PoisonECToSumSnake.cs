/*
 * Turns consumed poison charges into a summon count stored in the skill's summon_num property. It
 * then fires _fireEvt through the owning skill, so the follow-up event can use that count.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 毒能消耗转换为黑蛇召唤数量
    /// </summary>
    public class Game_RoleSkillEvt_PoisonECToSumSnake : Game_RoleSkillEvt
    {
        [SerializeField] string _fireEvt;
        [SerializeField] float _perChargeSum = 1;    //每层毒能充能 可提供多少的召唤
        Game_Role _role;      //源
        Game_RoleSkill _skill;    //源技能
        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (!key.Equals(_onKey))
                return;

            int chargeLv = role.rRoleElemChargesMgr.useRtElemCharges(eElemType.poison);

            if (chargeLv == 0)
                return;
            
            //添加召唤数量
            int sumBase = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.summon);
            // Multiplies charges by _perChargeSum, caps the result at the summon property,
            // truncates it, subtracts one and floors it at zero. For example, 3 charges at 1 per
            // charge with a cap of 5 gives 2.
            chargeLv = (int)(CommonCode.Ex.min(chargeLv * _perChargeSum, sumBase)) - 1;
            chargeLv = CommonCode.Ex.max(chargeLv, 0);
            Ex.setProp(skill.rRunData, eRoleSkillPropType.summon_num, chargeLv);
            
            // Fired through the cached sibling skill, not the skill argument.
            _skill.fireEvts(_fireEvt, role, target, skill, exData);
        }
    }
}
