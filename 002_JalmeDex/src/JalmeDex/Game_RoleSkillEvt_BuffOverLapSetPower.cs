/*
 * Reads the overlap level of a buff on the caster or the target, stores that level minus one as
 * the skill's power, and fires the _fireKey events. Without the buff nothing happens.
 */
using CommonCode;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_BuffOverLapSetPower : Game_RoleSkillEvt
    {
        [SerializeField]
        bool _checkCaster = true;

        [SerializeField]
        RefGameObject _targetBuff;

        [SerializeField]
        string _fireKey;

        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {

            Game_RoleBuff _buff = (_checkCaster ? caster : target).hasBuff(_targetBuff.rResName);
            if (null == _buff)
            {
                return;
            }

            // Example: a buff at overlap level 3 sets power to 2.
            int maxOverLap = _buff.rOverlapLv-1;
            skill.rRunData.setProp(eRoleSkillPropType.power,maxOverLap);

            skill.fireEvts(_fireKey, caster,target,skill,exData);
        }
    }
}
