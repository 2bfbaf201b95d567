/*
 * Marks the target's position with an area effect, waits _fireDelay, then fires _fireEvt with the
 * role and skill cached in Start, not with fire's role argument. When _isFireCastFxPos is set, the
 * marked position is passed along as well. It stays Vector3.zero if no cast effect prefab is
 * loaded.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_FireDelay : Game_RoleSkillEvt
    {
        [SerializeField] private RefGameObject _castFxPfb;
        [SerializeField] private string _fireEvt;
        [SerializeField] private float _fireDelay;
        [SerializeField] private bool _isFireCastFxPos;

        private Game_Role _role;
        private Game_RoleSkill _skill;

        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            if (target == null)
            {
                return;
            }

            StartCoroutine(coFall(target));
        }

        private IEnumerator coFall(Game_Role target)
        {
            var castFxPos = Vector3.zero;
            if (_castFxPfb.loaded)
            {
                // getRepFx may swap in a replacement prefab; the effect is sized by the skill
                // radius.
                var samplePfb = _skill.getRepFx(_castFxPfb);
                var radius = _skill.rRunData.getProp(eRoleSkillPropType.radius);
                Game_ExFunc.instFxAOE(samplePfb.loaded, radius, target.rTrans.position);
                castFxPos = target.rTrans.position;
            }

            yield return new WaitForSeconds(_fireDelay);
            if (_isFireCastFxPos)
            {
                _skill.fireEvts(_fireEvt, _role, target, _skill, castFxPos);
            }
            else
            {
                _skill.fireEvts(_fireEvt, _role, target, _skill);
            }
        }
    }
}
