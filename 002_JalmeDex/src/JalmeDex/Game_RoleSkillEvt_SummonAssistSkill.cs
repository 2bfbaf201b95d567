/*
 * Gives the caster's living summons a skill built from _skillPfb and removes it again later. On
 * the start key, each living teammate that role.mySummon accepts for _checkType gets the skill. On
 * the msg key, a single target gets it. The skill either temporarily replaces the summon's base
 * attack or is added as a passive. It is then filled with the mother skill's run-data props plus
 * power-scaled _usePowerProp values. Every summon that received it is kept in _summonList, so the
 * end key, _key_end or destruction can undo it with the matching call.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    // 召唤物辅助技能:召唤物获得辅助技能，并传递给勾魂怪
    public class Game_RoleSkillEvt_SummonAssistSkill : Game_RoleSkillEvt
    {
        /// <summary>
        /// Trigger keys compared in fire: start gives the skill to all current summons, end takes
        /// it back, msg gives it to the single target passed in.
        /// </summary>
        [SerializeField] private string _keyOnStart, _keyOnEnd, _keyOnMsg;
        [SerializeField] private bool _useParentSkillProp, _useParentSkillRune = true;            // 是否使用父技能属性。
        [SerializeField] private RefGameObject _skillPfb;                                       //对象技能预制
        [SerializeField] private bool _changeBaseAtk;
        /// <summary>
        /// The multiplier is power plus one, so power 2 turns a value of 0.1 into 0.3.
        /// </summary>
        [Tooltip("这个属性乘以power后赋值给新添加的技能（随机属性用）")]
        [SerializeField] private Game_RoleSkill_Property[] _usePowerProp;
        [SerializeField] eRoleType _checkType = eRoleType.summon;
        [SerializeField] bool _skipIgnoreDamage;

        /// <summary>
        /// Mother skill whose props are copied; taken from this GameObject in Start, or from the
        /// fire argument if still null.
        /// </summary>
        private Game_RoleSkill _skill;
        /// <summary>
        /// Summons that received the skill, so removeSkill can undo it; entries are added without a
        /// duplicate check.
        /// </summary>
        private List<Game_Role> _summonList = new List<Game_Role>(3);
        /// <summary>
        /// When true, end keys leave the skill on the summons; OnDestroy still removes it.
        /// </summary>
        [SerializeField] private bool _keepInEnd;

        void Awake()
        {
            // The trigger keys joined into one space-separated string, including the fixed
            // "msg_setSkillData" key.
            _onKey = string.Format("{0} {1} {2} {3} {4}", _keyOnStart, _keyOnEnd, _keyOnMsg,
                _key_end, "msg_setSkillData");
        }

        void OnDestroy()
        {
            removeSkill();
        }

        private void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // A missing or dead caster ignores every key, end keys included, so removal then waits
            // for OnDestroy.
            if (null == role || !role.rIsAlive) return;
            if (null == _skill) _skill = skill;

            if (key == _keyOnStart)
            {
                var team = Game_ExFunc.getSelfTeam(role);

                foreach (Game_Role target_one in team)
                {
                    if (target_one == role || null == target_one || !target_one.rIsAlive) continue;
                    // With _skipIgnoreDamage set, summons flagged rwIgnoreDamage are passed over.
                    if (_skipIgnoreDamage && target_one.rwIgnoreDamage) continue;
                    if (role.mySummon(target_one, _checkType))
                    {
                        assistSkill(target_one);
                        _summonList.Add(target_one);
                    }
                }
            }
            else if (key == _keyOnEnd || key == _key_end)
            {
                if (_keepInEnd) return;
                removeSkill();
            }
            else if (key == _keyOnMsg && target != null)
            {
                // The msg path needs a non-null target and does not check that it is a summon.
                assistSkill(target);
                _summonList.Add(target);
            }
        }

        private void assistSkill(Game_Role target)
        {
            Game_RoleSkill skill = null;
            if (_changeBaseAtk)
            {
                // Passing true swaps in the temporary base attack; removeSkill passes false with
                // the same prefab.
                skill = target.setTempBaseSkill(_skillPfb.loaded, true);
                // Copies every prop whose enum value lies between target_zigzag_low and
                // target_onlyHighest from element 0 of the summon's rRtSkills into the new skill.
                // This relies on those targeting types being contiguous in the enum.
                if (target != null && target.rRtSkills != null && target.rRtSkills.Count > 0)
                {
                    // 让召唤物的基础攻击可以攻击到通天塔的塔身
                    foreach (var propData in target.rRtSkills[0].rRunData)
                    {
                        if (propData._type >= eRoleSkillPropType.target_zigzag_low
                            && propData._type <= eRoleSkillPropType.target_onlyHighest)
                        {
                            skill.rStartData.setProp(propData._type, propData._val);
                        }
                    }
                }

                // The swapped base attack costs nothing to use.
                skill._skillNoCost = true;
            }
            else
            {
                // The prefab's resource name serves as both arguments; removal passes null as the
                // second one.
                skill = target.setPassiveSkill(_skillPfb.rResName, _skillPfb.rResName);
            }
            if (null == skill) return;

            skill.rwMotherSkill = _skill;

            // Inheriting skips mana cost and the same targeting range, so only the summon's own
            // targeting copied above stays in effect.
            foreach (var propData in _skill.rRunData)
            {
                if (propData._type == eRoleSkillPropType.manaCost) continue; // 魔物不继承灵魂消耗属性
                if (propData._type >= eRoleSkillPropType.target_zigzag_low
                    && propData._type <= eRoleSkillPropType.target_onlyHighest)
                    continue;                            // “一字穿通先锋”给召唤物赋予“风刃”时不继承“一字穿通”的属性，以免风刃发生一字穿通
                skill.rStartData.setProp(propData._type, propData._val);
            }

            // Plus one keeps the _usePowerProp values at full size when power is zero.
            int power = _skill.rRunData.getPropInt(eRoleSkillPropType.power, true) + 1;
            foreach (var prop in _usePowerProp)
            {
                skill.rStartData.setProp(prop._type, prop._val * power);
            }

            // Recalculated once, after all start-data props are set.
            skill.recalRunData();
        }

        private void removeSkill()
        {
            if (_summonList.Count > 0)
            {
                foreach (Game_Role target in _summonList)
                {
                    if (null == target) continue;

                    // Undo mirrors the add path, so changing _changeBaseAtk between add and remove
                    // would call the wrong removal.
                    if (_changeBaseAtk)
                        target.setTempBaseSkill(_skillPfb.loaded, false);
                    else
                        target.setPassiveSkill(_skillPfb.rResName, null);
                }
            }

            _summonList.Clear();
        }
    }
}
