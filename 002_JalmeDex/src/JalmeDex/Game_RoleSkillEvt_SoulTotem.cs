/*
 * Forces the role's main attack skill to summon totems on the fire key and deletes them on the end
 * keys. Summoned totems are kept in _soulTotems, and each totem's AI gets _existTime and an id
 * counted up from 1. Each summon round is bracketed by AddSoulTotemSkill and RemoveSoulTotemSkill
 * on the main attack skill. Disabling the component unregisters it, and destroying it deletes the
 * totems.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using System.Runtime.CompilerServices;

namespace JalmeDex
{
    // 强制全部技能召唤浮尘
    public class Game_RoleSkillEvt_SoulTotem : Game_RoleSkillEvt,IRoleSkill_SoulTotem
    {
        [SerializeField]
        float _existTime = 10;

        [SerializeField]
        string _keyOnFire;
        [SerializeField]
        string _keyOnEnd;
        [SerializeField]
        int _forceNum;

        List<Game_Role> _soulTotems = new List<Game_Role>();

        Game_Role _role;
        int _id;

        void Awake()
        {
            // The fire key, end key, base end key and msg_setSkillData are joined into _onKey with
            // spaces.
            _onKey = string.Format("{0} {1} {2} {3}",_keyOnFire,_keyOnEnd,_key_end,"msg_setSkillData");
        }

        void Start()
        {
            _role = GetComponent<Game_RoleSkill>().rRole;
        }

		void OnDisable()
		{
            if (_role != null && _role.rMainAttckSkill)
                _role.rMainAttckSkill.RemoveSoulTotemSkill(this);
		}

        void OnDestroy()
        {
            DelTotem();
        }

        // eat_
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (key == _keyOnFire)
            {
                if (_forceNum == 0)
                {
                    // When _forceNum is 0, the cap is one totem plus the main skill's
                    // specialSummon plus the rounded global totemNumAdd. Example: specialSummon 1
                    // and totemNumAdd 1 allow 3.
                    int rune_count = 1 + _role.rMainAttckSkill.rRunData.getPropInt(eRoleSkillPropType.specialSummon);
                    rune_count += CommonCode.Ex.round(
                        Game_GlbRtData.rGlbRoleConditionData(_role, "totemNumAdd", null, 0)
                    );
                    // Destroyed totems are dropped first so they don't count toward the cap. At
                    // the cap nothing is summoned, and nothing has been registered yet.
                    _soulTotems.removeNull();
                    if (_soulTotems.Count >= rune_count)
                        return;
                    _role.rMainAttckSkill.AddSoulTotemSkill(this);
                    _role.rMainAttckSkill.forceSummon(default, (totem) =>
                    {
                        _soulTotems.Add(totem);
                        var ai = totem.GetComponent<Game_RoleAi_SoulTotem>();
                        _id += 1;
                        if (ai)
                        {
                            ai.rwExistTime = _existTime;
                            ai.rwRoleID = _id;
                        }
                    });
                }
                else
                {
                    // Fixed-count mode only runs for main skills whose rRuneTypeAllowed passes
                    // containWords for these words and whose start mul is at least 1.
                    if (!_role.rMainAttckSkill.rRuneTypeAllowed.containWords("range hurt cast"))//只有远程和持续伤害允许
                        return;

                    if (_role.rMainAttckSkill.rStartData.getProp(eRoleSkillPropType.mul) < 1)
                        return;

                    _role.rMainAttckSkill.AddSoulTotemSkill(this);

                    // The loop stops early once _forceNum live totems exist. These totems cast
                    // without cost.
                    for (int i = 0; i < _forceNum; i++)
                    {
                        _soulTotems.removeNull();
                        if (_soulTotems.Count >= _forceNum)
                            break;
                        _role.rMainAttckSkill.forceSummon(default, (totem) =>
                        {
                            _soulTotems.Add(totem);
                            var ai = totem.GetComponent<Game_RoleAi_SoulTotem>();
                            _id += 1;
                            if (ai)
                            {
                                ai.rwSkillNoCost = true;
                                ai.rwExistTime = _existTime;
                                ai.rwRoleID = _id;
                            }
                        }, true, eRoleSkill_FormType.totem, true);
                    }
                }

                _role.rMainAttckSkill.RemoveSoulTotemSkill(this);
            }
            else if (key == _keyOnEnd || key == _key_end)
            {
                // Either end key unregisters the event and deletes every totem that is still
                // alive.
                _role.rMainAttckSkill.RemoveSoulTotemSkill(this);
                DelTotem();
            }
        }

        void DelTotem()
        {
            foreach (var e in _soulTotems)
            {
                if (e)
                {
                    e.del();
                }
            }
        }


        public void onSumTrap(Game_Role totem)
        {
        }

        public string GetTotemPath()
        {
            return null;
        }
    }
}
