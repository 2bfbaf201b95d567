/*
 * Drains a share of the caster's or target's hp, shows the amount as a hit popup, and processes
 * death if the role no longer lives.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_SuckHp : Game_RoleSkillEvt
    {
        /// <summary>
        /// 吸的是哪一方的值
        /// </summary>
        [SerializeField] 
        private eChooseTarget _fromRole;
        /// <summary>
        /// 吸取的百分比
        /// </summary>
        [SerializeField]
        private float _suckHpRate = 0.1f;
        
        private Game_Role _role;
        private Game_RoleSkill _skill;

        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // Any value other than pick_caster selects the target.
            var fromRole = _fromRole == eChooseTarget.pick_caster ? role : target;

            if (fromRole == null)
            {
                return;
            }
            
            // The hp prop from getFData times the rate, at least 1: 250 hp at 0.1 drains 25, while
            // 5 hp gives 0.5, raised to 1.
            var val = (Ex.getProp(fromRole.getFData(),eRolePropType.hp) * _suckHpRate).max(1);
            fromRole.addRtHP(-val);
                
            Game_ExFunc.popHitMsg(val.floor().ToString(), fromRole.rHitPos, Vals.Inst._damageColor.getVal(0, Color.white), -fromRole.rwDir, fromRole);
            
            // The drained role is passed as both victim and killer.
            if (!fromRole.rIsAlive)
                Game_Event.processDead(fromRole, fromRole, _skill);
        }
    }
}
