/*
 * Fires one of two event keys on the owning skill, choosing _fireKey2 with a chance scaled by the
 * skill's power.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 根据增幅来进行概率型事件
    /// </summary>
    public class Game_RoleSkillEvt_PowerRandomFire : Game_RoleSkillEvt
    {
        [SerializeField] protected string _fireKey1;
        [SerializeField] protected string _fireKey2;
        [SerializeField] protected float _rate;
        protected Game_Role _role;      //源
        protected Game_RoleSkill _skill;    //源技能
        protected virtual void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            //根据增幅来选择同名词条方向
            float standByRate = (Ex.getProp(_skill.rRunData, eRoleSkillPropType.power) + 1) * _rate;
            string sendKey = _fireKey1;
            // The chance is (power + 1) * _rate: power 0.5 with rate 0.2 gives 0.3. At 1 or more
            // _fireKey2 always wins; at 0 or below it never does.
            if (standByRate > 0 && UnityEngine.Random.Range(0f, 1f) < standByRate)
            {
                sendKey = _fireKey2;
            }
            // An empty key sends nothing.
            if(sendKey.isNotNull())
                _skill.fireEvts(sendKey, role, target, skill, exData);
        }
    }
}
