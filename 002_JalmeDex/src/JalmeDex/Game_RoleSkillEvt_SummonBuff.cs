/*
 * Adds or refreshes a buff from _buffPfb, either on the caster's summons or on the caster itself.
 * Each fire rebuilds the list of living teammates other than the caster that mySummon accepts for
 * _roleType. It then checks the count against _startNum and turns it into an overlap level. That
 * level either becomes a new buff's extra overlap or is written onto an existing buff, whose timer
 * is then refreshed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    // 给召唤物添加buff
    public class Game_RoleSkillEvt_SummonBuff : Game_RoleSkillEvt
    {
        /// <summary>
        /// eRoleType.none skips the mySummon check, so every living teammate except the caster
        /// counts.
        /// </summary>
        [SerializeField] private eRoleType _roleType = eRoleType.summon;
        [SerializeField] private RefGameObject _buffPfb;
        /// <summary>
        /// When true, the buff goes on the caster instead of the summons, still using the summon
        /// count.
        /// </summary>
        [SerializeField] private bool _forSummoner;
        /// <summary>
        /// When set, summons are buffed only while exactly one exists.
        /// </summary>
        [SerializeField] private bool _onlyOneSummonAddBuff = false;
        [SerializeField] private bool _useOverLap = true;
        /// <summary>
        /// Only then is the skill's power passed to the buff; otherwise 0.
        /// </summary>
        [SerializeField] private bool _needCalPower;
        [SerializeField] private int _startNum;
        [SerializeField] private int _numPerOverlap;

        private List<Game_Role> _summonList = new List<Game_Role>(3);

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (null == role || !role.rIsAlive || null == skill) return;
            generateSummonList(role);
            if (_summonList.Count < 1) return;
            if (_startNum > 0 && _summonList.Count < _startNum) return;

            // Without _numPerOverlap the overlap level is simply the summon count.
            var num = _summonList.Count;
            if (_numPerOverlap > 0)
            {
                // The count above _startNum is divided and truncated. With _startNum 2 and
                // _numPerOverlap 2, 6 summons give 2, and 3 summons give 0.5, which truncates to 0
                // and aborts.
                num = (int)((num - _startNum) / (float)_numPerOverlap);
                if (num < 1) return;
            }

            if (_forSummoner)
                addBuff(role, role, skill, num);
            else
                addBuffForSummon(role, skill, num);
        }

        void generateSummonList(Game_Role caster)
        {
            var team = Game_ExFunc.getSelfTeam(caster);

            _summonList.Clear();
            foreach (Game_Role target_one in team)
            {
                if (target_one == caster || null == target_one || !target_one.rIsAlive) continue;
                if (_roleType == eRoleType.none || caster.mySummon(target_one, _roleType))
                {
                    _summonList.Add(target_one);
                }
            }
        }

        void delExistBuff(Game_Role role)
        {
            if (role.hasBuff(_buffPfb.rResName))
                role.delBuff(_buffPfb.rResName);
        }

        private void addBuffForSummon(Game_Role caster, Game_RoleSkill skill, int exOverLap)
        {
            if (_onlyOneSummonAddBuff && _summonList.Count > 1) return;

            foreach (Game_Role target in _summonList)
            {
                addBuff(target, caster, skill, exOverLap);
            }
        }

        void addBuff(Game_Role role, Game_Role caster, Game_RoleSkill skill, int exOverLap)
        {
            int power = 0;
            if (_needCalPower)
                power = skill.rRunData.getPropInt(eRoleSkillPropType.power);

            // With overlap off, a new buff gets no extra overlap and an existing one is not
            // refreshed but added again.
            if (!_useOverLap) exOverLap = 0;
            Game_RoleBuff buff = role.hasBuff(_buffPfb.rResName);
            if (buff != null && _useOverLap)
            {
                // The level is set, not added to, so it tracks the current summon count.
                buff.wOverlapLv = exOverLap;
                buff.refreshTime();

                return;
            }

            role.addBuff(_buffPfb.loaded, caster, skill, power, 0, true, false, exOverLap);
        }
    }
}
