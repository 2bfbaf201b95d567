/*
 * Lets the role's main attack skill summon soul totems configured here. Once triggered by fire, or
 * at Start when _alwaysOn is set, it registers itself with the main skill and subscribes
 * onSumTrap. onSumTrap records each summoned totem and gives it _existTime and a rising id.
 * OnDestroy deletes the recorded totems and unsubscribes.
 */
using CommonCode;
using UnityEngine;
using System.Collections.Generic;
namespace JalmeDex
{
    //魂图腾设置
    public class Game_RoleSkillEvt_MainSkillChangeSoulTotem : Game_RoleSkillEvt, IRoleSkill_SoulTotem
    {
        [SerializeField] float _existTime = 10;
        [SerializeField] string soulPath = "";
        List<Game_Role> _soulTotems = new List<Game_Role>();
        Game_Role _role;
        [SerializeField]
        bool _alwaysOn = false;
        int _id=0;

        void Start()
        {
            _role = GetComponent<Game_RoleSkill>().rRole;
            if (_alwaysOn)
            {
                OnTrigger();
            }
        }

        void OnDisable()
        {
            // An always-on registration survives disabling; only OnDestroy removes it.
            if (_role != null && null != _role.rMainAttckSkill&&!_alwaysOn)
            {
                _role.rMainAttckSkill.RemoveSoulTotemSkill(this);
            }
        }

        void OnDestroy()
        {
            foreach (var v in _soulTotems)
            {
                if (v)
                {
                    v.del();
                }
            }
            if (_role != null && null != _role.rMainAttckSkill)
            {
                _role.rMainAttckSkill.RemoveSoulTotemSkill(this);
                _role.rMainAttckSkill._onSumTrap -= onSumTrap;
            }
        }
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            this.OnTrigger();
        }
        protected void OnTrigger()
        {
            if (_role.rMainAttckSkill != null)
            {
                // Does nothing unless the main skill's allowed rune types pass containWords for
                // "range hurt cast".
                if (!_role.rMainAttckSkill.rRuneTypeAllowed.containWords("range hurt cast")) {
                    return;
                }
                    
                _role.rMainAttckSkill.AddSoulTotemSkill(this);
                // Removing before adding keeps a single subscription even if fire runs many times.
                _role.rMainAttckSkill._onSumTrap -= onSumTrap;
                _role.rMainAttckSkill._onSumTrap += onSumTrap;
            }
        }

        public void onSumTrap(Game_Role totem)
        {
            // Destroyed totems are pruned first, so the list tracks only live ones.
            _soulTotems.removeNull();
            _soulTotems.Add(totem);
            Game_RoleAi_SoulTotem _aiSoul = totem.GetComponent<Game_RoleAi_SoulTotem>();
            // The id rises even when the totem has no soul-totem AI, so ids run 1, 2, 3 across
            // summons.
            _id++;
            if (_aiSoul)
            {
                _aiSoul.rwExistTime = _existTime;
                _aiSoul.rwRoleID = _id;
            }
        }
        public string GetTotemPath()
        {
            return soulPath;
        }
    }
}
