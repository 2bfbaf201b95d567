/*
 * Adds a buff to the caster or the target, as _choose selects. While the original buff is missing
 * or below maximum stacks, the original buff is added. Once it is full, the extra buff is added
 * instead, and the original can optionally be removed and added again.
 */
using CommonCode;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_BuffCondition : Game_RoleSkillEvt
    {
        [SerializeField]
        eChooseTarget _choose;

        [SerializeField]
        RefGameObject _oriBuff;

        [SerializeField]
        RefGameObject _exbuffPfb;

        [SerializeField]
        bool _restartOriBuff;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // Any choice other than pick_caster uses the target, and a null choice does nothing.
            Game_Role _role = _choose == eChooseTarget.pick_caster ? role : target;
            if (null == _role)
            {
                return;
            }

            Game_RoleBuff _curBuff = _role.hasBuff(_oriBuff.rResName);
            if (null == _curBuff || !_curBuff.rIsOverlapMax)
            {// 无原始buff或原始buff未叠满
                _role.addBuff(_oriBuff.loaded, role, skill);
            }
            else
            {
                _role.addBuff(_exbuffPfb.loaded, role, skill);
                if (_restartOriBuff)
                {
                    _role.delBuff(_curBuff.name);
                    _role.addBuff(_oriBuff.loaded,role,skill);
                }
            }


        }
    }
}
