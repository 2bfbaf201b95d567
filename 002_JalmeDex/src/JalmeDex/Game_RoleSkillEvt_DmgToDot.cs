/*
 * Turns incoming hit damage into damage that the skill's own role takes over time. fire adds the
 * scaled damage to the role's rwBufferDamage and recomputes a per-second share. It starts a single
 * coroutine that removes one share each second. The coroutine passes that share through the
 * hp-shield, shield and HP calculations, shows it, and handles death. The buffer lives on the
 * role, so other components reading rwBufferDamage see the same value. Start must run before fire,
 * since fire reads _role and _duration.
 */
using System.Collections;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    //增加当前技能的子弹伤害为危害
    public class Game_RoleSkillEvt_DmgToDot : Game_RoleSkillEvt
    {
        [SerializeField] private float _time = 3;
        [SerializeField] private float _perAscendAddTime = 0.5f;
        private float _secDamage;
        private float _totalDamage { get { return _role.rwBufferDamage; } set { _role.rwBufferDamage = value; } }
        private float _calDamage;
        private float _duration;

        private Game_Role _role;

        private Game_RoleSkill _skill;
        private IEnumerator _coBufferDamage;
        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;

            var ascend = Ex.getProp(_skill.rRunData, eRoleSkillPropType.ascend);
            // For example, with _time 3, ascend 2 and _perAscendAddTime 0.5, the buffer drains
            // over 4 seconds.
            _duration = _time + ascend * _perAscendAddTime;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // The damage amount is taken from exData at index 1.
            var damage = CommonCode.Ex.getVal<float>(exData, 1);
            var damageBuffer = Ex.getProp(_role.getFData(false), eRolePropType.damageBuffer, target);
            _totalDamage += damage * damageBuffer;
            // The rate is recomputed from the whole buffer, so added damage also speeds up
            // draining. For example, a buffer of 120 over 4 seconds gives 30 per second.
            _secDamage = _totalDamage / _duration;
            // Only one drain coroutine runs at a time, and the reference is cleared when it ends
            // so a later fire can start another.
            if(_coBufferDamage == null && _totalDamage > 0)
                Glb.startCo(_coBufferDamage = coBufferDamage());
        }

        IEnumerator coBufferDamage() 
        {
            while (_totalDamage > 0) 
            {
                yield return new WaitForSeconds(1);
                // The tick is held back, frame by frame, while the global stop-damage flag is set.
                while (Game_GlbRtData._gStopCalDamage)
                    yield return null;
                // With 50 left and 30 per second, one tick leaves 20. The next tick takes the
                // final 20 and ends the loop. A remainder below 1 is dropped without being dealt.
                if (_totalDamage > _secDamage)
                    _totalDamage -= _secDamage;
                else 
                {
                    if (_totalDamage < 1) 
                    {
                        _totalDamage = 0;
                        _secDamage = 0;
                        break;
                    }
                    _secDamage = _totalDamage;
                    _totalDamage = 0;
                }
                _calDamage = _secDamage;
                _calDamage = Game_Event.calHpShieldAffect(_calDamage, _role.getFData(false), _role);
                _calDamage = Game_Event.calShieldAffect(_calDamage, _role.getFData(false), _role);
                Game_Event.calHPAffect(_calDamage, _role.getFData(false), _role);
                // The shown number is the share before the shield calculations reduce it.
                Game_Event.showDamage(eDamageType.phy, _secDamage, _role, Vector3.up, false);
                if (_role.rIsAlive == false) 
                {
                    Game_Event.processDead(_role, _role, _skill, eDamageType.phy);
                }
            }
            _coBufferDamage = null;
        }
    }
}
