/*
 * Re-fires _fireKey on its own skill _delayTime seconds after being fired, passing the original
 * role, target, skill and extra data through unchanged.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 延迟fire,自身承接
    /// </summary>
    public class Game_RoleSkillEvt_DelayFire : Game_RoleSkillEvt
    {
        [SerializeField] float _delayTime = 1f;
        [SerializeField] string _fireKey;

        Game_Role _role;
        Game_RoleSkill _skill;

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            _role.addCell(this);
        }

        public override void fire(string key, Game_Role role, Game_Role target,
            Game_RoleSkill skill, params object[] exData)
        {
            // A missing key, or a delay of zero or less, disables the component rather than making
            // it fire at once.
            if(_fireKey.isNull() || _delayTime <= 0)
            {
                return;
            }
            CommonCode.Ex.delayCall(_delayTime, () =>
            {
                _skill.fireEvts(_fireKey, role, target, skill, exData);
            });
        }
    }
}
