/*
 * Buff extension that removes its own buff, by name, from the role as soon as the casting skill is
 * null or no longer active.
 */
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleBuffEx_DelOnActiveSkill : Game_RoleBuff_Sp
    {
        private Game_RoleBuff _buff;
        private Game_Role _caster;
        private Game_Role _role;
        private Game_RoleSkill _skill;

        public override void init(Game_RoleBuff baseBuff, params object[] exData)
        {
             // Reads from the Game_RoleBuff on this object rather than from the baseBuff argument.
             _buff = GetComponent<Game_RoleBuff>();
            _caster = _buff.rCaster;
            _role = _buff.rRole;
            _skill = _buff.rCastSkill;
        }

        public override void onAffect(Game_RoleBuff baseBuff, bool bActive){}

        void Update()
        {
            if (_skill == null)
            {
                if (_role != null)
                    _role.delBuff(_buff.name);
            }
            else
            {
                if (!_skill.isActived())
                {
                    _role.delBuff(_buff.name);
                }
            }
        }
    }
}
