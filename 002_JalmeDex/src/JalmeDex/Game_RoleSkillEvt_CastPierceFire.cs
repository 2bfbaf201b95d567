/*
 * Watches the owning role's cast-hit events and fires the skill's _fireKey events once a
 * projectile has pierced enough targets. Listening runs between the _startKey and _endKey events
 * passed to fire, or from Start when no start key is set, and OnDestroy stops it. For each
 * projectile, the dictionary stores an rwCurPierce value as a baseline, compares it with the
 * current value on every hit, and moves the baseline after each trigger.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_CastPierceFire : Game_RoleSkillEvt
    {
        [SerializeField]
        protected string _startKey;
        [SerializeField]
        protected string _endKey;
        [SerializeField]
        protected int _pierceCount;
        [SerializeField]
        string _fireKey;

        Game_RoleSkill _skill;
        Game_Role _role;

        void Awake()
        {
            // Both keys are joined with a space into the inherited _onKey.
            _onKey = string.Format("{0} {1}", _startKey, _endKey);
        }

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            // With no start key there is no start event to wait for, so listening begins as soon
            // as the skill and role are known.
            if (CommonCode.Ex.isNull(_startKey))
            {
                RegisterCastHitEvent();
            }

        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (key == _startKey)
            {
                RegisterCastHitEvent();
            }
            else if (key == _endKey)
            {
                UnRegisterCastHitEvent();
            }
        }

        protected void RegisterCastHitEvent()
        {
            // Registration and removal are both skipped silently when the role is missing, dead or
            // has no event manager.
            if (_role == null || !_role.rIsAlive || _role.rEvtManager == null)
            {
                return;
            }
            _role.rEvtManager._onCastHitState += OnCastHitState;
        }
        protected void UnRegisterCastHitEvent()
        {
            if (_role == null || !_role.rIsAlive || _role.rEvtManager == null)
            {
                return;
            }
            _role.rEvtManager._onCastHitState -= OnCastHitState;
            // Clearing drops every baseline, so a projectile seen before stopping starts over from
            // its current rwCurPierce.
            _dicCastPierce.Clear();
        }

        Dictionary<Game_CastObj, int> _dicCastPierce = new Dictionary<Game_CastObj, int>();
        protected void OnCastHitState(Game_CastObj castObj, HitState hitState)
        {
            if (castObj == null)
            {
                return;
            }
            // Every condition component on this object must accept the projectile's skill; one
            // refusal ignores the hit without touching the baselines.
            foreach (var conditionCheck in GetComponents<IGame_ConditionCheck_Skill>())
            {
                if (!conditionCheck.ICheckSkillCondition(castObj.rSkill))
                {
                    return;
                }
            }
            //删去销毁的castObj
            var newDic = new Dictionary<Game_CastObj, int>();
            // Destroyed castObjs compare equal to null through Unity's overloaded operator, so
            // rebuilding the dictionary drops them.
            foreach (var item in _dicCastPierce)
            {
                if (item.Key != null)
                {
                    newDic.Add(item.Key, item.Value);
                }
            }
            _dicCastPierce = newDic;
            if (!_dicCastPierce.ContainsKey(castObj))
            {
                // A new projectile's baseline is its current value, so its first hit gives a
                // difference of 1 and fires only when _pierceCount is 1 or less.
                _dicCastPierce.Add(castObj, castObj.rwCurPierce);
            }
            // Example with _pierceCount 2: baseline 5 and rwCurPierce 4 give 5 - 3 = 2, so it
            // fires and the baseline becomes 3.
            if (_dicCastPierce[castObj] - (castObj.rwCurPierce - 1) >= _pierceCount)
            {
                _skill.fireEvts(_fireKey, _role, hitState.target, _skill);
                _dicCastPierce[castObj] = (castObj.rwCurPierce - 1);
            }
        }



        void OnDestroy()
        {
            UnRegisterCastHitEvent();
        }

    }

}
