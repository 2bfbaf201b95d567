/*
 * Registers itself on the owning role with addCell in Start and removes itself in OnDestroy. Start
 * also maps the resource names of four configured buffs to the push, fly, force and faint
 * resistance properties. fire does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using System.Runtime.CompilerServices;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_SimilarControl : Game_RoleSkillEvt
    {
        [SerializeField]
        float _val = -0.5f;

        // 负面状态抗性
        [SerializeField]
        RefGameObject _pushBuff;
        [SerializeField]
        RefGameObject _flyBuff;
        [SerializeField]
        RefGameObject _forceBuff;
        [SerializeField]
        RefGameObject _faintBuff;

        Game_Role _role;
        Game_RoleSkill _skill;
        Game_Role_PropMod mod = new Game_Role_PropMod();
        Dictionary<string, eRolePropType> _buffDict;

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;

            _role.addCell(this);
            // Each buff needs its own resource name, because the dictionary initializer adds
            // entries one by one and throws on a repeated key.
            _buffDict = new Dictionary<string, eRolePropType>() 
            {
                { _pushBuff.rResName, eRolePropType.resistHitPush },
                { _flyBuff.rResName, eRolePropType.resistHitFly },
                { _forceBuff.rResName, eRolePropType.resistForce },
                { _faintBuff.rResName, eRolePropType.resistFaint },
            };
        }


        void OnDestroy()
        {
            // _role is only set in Start, so a component destroyed before Start has nothing to
            // remove.
            if (_role != null)
            {
                _role.removeCell(this);
            }
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
        }
    }
}
