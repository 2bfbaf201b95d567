/*
 * Picks one of two configured event keys at random and re-fires it through the owning
 * Game_RoleSkill, passing on the caller's roles, skill and extra data. If the chosen key is empty,
 * nothing fires.
 */
using System;
using Rewired;
using CommonCode;
using UnityEngine;


namespace JalmeDex
{
    public class Game_RoleSkillEvt_RandomFireEvt2 : Game_RoleSkillEvt
    {
        
        [SerializeField]
        protected string _fireKey1;
        [SerializeField]
        protected string _fireKey2;
        [SerializeField]
        protected float _rate;
        protected Game_Role _role;
        protected Game_RoleSkill _skill;


        protected virtual void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role  = _skill.rRole;
        }


        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            float rate = _rate;
            string fireKey = _fireKey1;

            // Example: _rate 0.25 chooses _fireKey2 on about a quarter of calls, and a _rate of 0
            // or below always keeps _fireKey1.
            if (rate > 0 && UnityEngine.Random.Range(0f, 1f) < rate)
            {
                fireKey = _fireKey2;
            }

            if ( CommonCode.Ex.isNotNull(fireKey))
                _skill.fireEvts(fireKey, role, target, skill, exData);

            return;
        }
    }
}
