/*
 * Raises the caster by _floatHeight over _changeDuration when _keyOnStart fires, and lowers it
 * back to the terrain on _keyOnEnd or the skill's _key_end.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_Float : Game_RoleSkillEvt
    {
        [SerializeField] private float _floatHeight = 4.5f;
        [SerializeField] private float _changeDuration = 1;
        [SerializeField] private string _keyOnStart;
        [SerializeField] private string _keyOnEnd;

        private Game_Role _role;

        private void Awake()
        {
            // Lists the keys this event reacts to; msg_setSkillData is listed but matches neither
            // branch in fire.
            _onKey = $"{_keyOnStart} {_keyOnEnd} {_key_end} msg_setSkillData";
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (role == null
            || !role.rIsAlive)
            {
                return;
            }

            if (_role == null)
            {
                // The first living role seen is kept and used for every later tween.
                _role = role;
            }

            if (key == _keyOnStart)
            {
                var pos = _role.rTrans.position.fitOnTerrain();
                // The height is measured from the terrain under the role: ground at 2 and
                // _floatHeight 4.5 give a target Y of 6.5.
                pos.y += _floatHeight;
                _role.rTrans.DOMoveY(pos.y, _changeDuration).SetEase(Ease.OutCirc);
            }
            else if (key == _keyOnEnd || key == _key_end)
            {
                var pos = _role.rTrans.position.fitOnTerrain();
                _role.rTrans.DOMoveY(pos.y, _changeDuration).SetEase(Ease.InCirc);
            }
        }
    }
}
