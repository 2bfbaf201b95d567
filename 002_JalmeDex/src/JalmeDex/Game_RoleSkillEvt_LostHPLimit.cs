/*
 * Works in one of two modes for the caster or the target, chosen by _roleCheck. By default it
 * removes a share of the role's HP through a reused multiply mod, but only while current HP is at
 * least _limitHPRate of max HP. In keep mode the start key adds (1 - _limitHPRate) to the owning
 * role's rwKeepHp and the end key removes it again. OnDestroy removes the share when a start never
 * got its end.
 */
using CommonCode;
using System;
using UnityEngine;

/// <summary>
/// 角色当前HP小于多少时
/// </summary>
namespace JalmeDex
{
    public class Game_RoleSkillEvt_LostHPLimit : Game_RoleSkillEvt
    {
        [SerializeField]
        private eRoleCheck _roleCheck;
        [SerializeField]
        private float _lostHPRate;
        [SerializeField]
        private float _limitHPRate;

        [SerializeField]
        private bool _isKeepHp = false;

        /// <summary>
        /// Makes fire act at most once per frame. A second key in the same frame is ignored,
        /// including a start and an end key that arrive together.
        /// </summary>
        private int _lastUpdateFrame = -1;
        private Game_Role _role;
        private Game_Role_PropMod _mod = new Game_Role_PropMod();
        private bool _hasEndKeep = true;

        void Start() {
            _role = GetComponent<Game_RoleSkill>().rRole;
        }


        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (_lastUpdateFrame == Time.frameCount) {
                return;
            }
            _lastUpdateFrame = Time.frameCount;
            Game_Role role = _roleCheck == eRoleCheck.caster_is_self ? caster : target;

            if ( role == null || skill == null )
                return;

            if ( ! _isKeepHp ) {
                Game_Role_Property[] roleDatas = role.getFData();
                float myHp = roleDatas.getProp( eRolePropType.rtHp, role ); //当前HP
                float myMaxHp = roleDatas.getProp( eRolePropType.hp, role );//最大HP

                // Threshold example: with max HP 1000 and a limit rate of 0.3, HP is removed only
                // while current HP is 300 or more.
                if (myHp < _limitHPRate * myMaxHp) {
                    return;
                }

                _mod._op = eOp.mul;
                _mod._prop._type = eRolePropType.rtHp;
                // The mod is reused and overwritten on every call; calculate applies it with the
                // skill's power.
                _mod._prop._val = -_lostHPRate;

                _mod.calculate( roleDatas, roleDatas, skill.rRunData.getProp( eRoleSkillPropType.power ), role );
            } else {
                // Keep mode uses the role cached in Start, not the role chosen by _roleCheck.
                if ( key.Equals( _key_start ) ) {
                    _hasEndKeep = false;
                    // Example: a limit rate of 0.2 adds 0.8 to rwKeepHp until the end key or
                    // destruction removes it.
                    _role.rwKeepHp += ( 1 - _limitHPRate );
                } else if ( key.Equals( _key_end ) ) {
                    _hasEndKeep = true;
                    _role.rwKeepHp -= ( 1 - _limitHPRate );
                } 

            }

        }

        private void OnDestroy() {
            // Only an unmatched start is undone, so rwKeepHp doesn't keep a share after the skill
            // is gone.
            if ( _isKeepHp && ! _hasEndKeep && _role ) {
                _role.rwKeepHp -= ( 1 - _limitHPRate );
            }
        }
    }
}
