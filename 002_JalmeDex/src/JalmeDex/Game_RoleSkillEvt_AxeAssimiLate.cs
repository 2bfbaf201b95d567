/*
 * On each hit event it registers itself as a cell on the owning role, then after two frames resets
 * _totalDamage and removes itself. A new hit ends any running window and starts a fresh one, while
 * repeated calls within a single frame count only once.
 */
using System.Collections;
using CommonCode;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_AxeAssimiLate : Game_RoleSkillEvt
    {
        [SerializeField]
        float _damageRate = 0.2f;
        [SerializeField]
        float _maxRate = 1.0f;

        [SerializeField]
        RefGameObject _hitFxPfb;

        int _lastUpdateFrame = -1;
        float _totalDamage = 0f;

        Game_Role _role;
        Game_RoleSkill _skill;


        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_lastUpdateFrame == Time.frameCount)
            {
                return;
            }

            _lastUpdateFrame = Time.frameCount;

            if (null != _coAssimiLate)
            {
                // Ending the old coroutine skips its removeCell, so the new coroutine adds the
                // cell again and removes it when its own two frames have passed.
                Glb.endCo(_coAssimiLate);
                _coAssimiLate = null;
            }
            Glb.startCo(_coAssimiLate = coAssimiLate());
        }

        IEnumerator _coAssimiLate;
        IEnumerator coAssimiLate()
        {
            _role.addCell(this);

            // 等2 帧留出被击动画
            yield return null;
            yield return null;

            _totalDamage = 0f;
            _role.removeCell(this);
        }
    }
}
