/*
 * Gives one buff to a role, or to its team, with a stack level computed from game state or event
 * data. fire picks the caster or the target. It then either counts tagged buffs on each receiver
 * through addBuffWithBuffTagList, or computes one level with getOverlapLv and applies it to every
 * receiver through addBuffWithLv. An existing copy of the buff is refreshed and its level
 * overwritten, rather than a second copy being added.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 根据成数相同的buff加buff
    ///监听被召唤技能的key获得等级ex
    /// </summary>
    public partial class Game_RoleSkillEvt_AddBuffWithData : Game_RoleSkillEvt
    {
        [SerializeField]
        eChooseTarget _withRole;

        [SerializeField]
        eAddBuffWithDateType _eAddBuffWithDateType;

        [SerializeField]
        RefGameObject _buffPfb;

        [SerializeField]
        RefGameObject _hitFxPfb;

        [SerializeField]
        string _withBuffTag;

        [SerializeField]
        bool _allTeam;

        [SerializeField]
        bool _overLapSetTargetNum;

        Game_Role _role;
        Game_RoleSkill _skill;

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }


        /// <summary>
        /// The buff goes to the caster or the target as _withRole says (or to that role's whole
        /// team with _allTeam); its stack level comes from the data the mode names.
        /// </summary>
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            Game_Role withRole = _withRole == eChooseTarget.pick_caster ? role : target;
            // Nothing happens without a role or a loaded buff prefab.
            if (withRole == null || _buffPfb.loaded == null)
            {
                return;
            }
            // Tag mode counts per receiver, so each team member can end up with a different level.
            if (_eAddBuffWithDateType == eAddBuffWithDateType.addBuffWithBuffTagList)
            {
                foreach (var one in getRoles(withRole))
                {
                    addBuffWithBuffTagList(one);
                }
                return;
            }
            // The level is computed once from withRole and shared by all receivers.
            int overlapLv = getOverlapLv(withRole, exData);
            foreach (var one in getRoles(withRole))
            {
                addBuffWithLv(one, overlapLv);
            }
        }

        System.Collections.Generic.IEnumerable<Game_Role> getRoles(Game_Role withRole)
        {
            if (!_allTeam)
            {
                return new[] { withRole };
            }
            // A fresh list of living team members; dead or destroyed entries are skipped.
            var team = new System.Collections.Generic.List<Game_Role>();
            foreach (var one in withRole.getSelfTeam())
            {
                if (one != null && one.rIsAlive)
                {
                    team.Add(one);
                }
            }
            return team;
        }

        /// <summary>
        /// old: the level passed in the event data; ex target list: the number of targets in the
        /// data (or 1 each without _overLapSetTargetNum); stack arrow: the arrows stuck in the
        /// role; summon type: the role's living summons; caster hp rate: one level per percent
        /// of hp lost; goblins: the goblins within the skill radius.
        /// </summary>
        int getOverlapLv(Game_Role withRole, object[] exData)
        {
            switch (_eAddBuffWithDateType)
            {
                case eAddBuffWithDateType.addBuffWithExTargetList:
                    {
                        // Targets are read as a collection from the first event argument; anything
                        // else counts as zero.
                        var list = exData != null && exData.Length > 0 ? exData[0] as ICollection : null;
                        int num = list == null ? 0 : list.Count;
                        // Four targets give level 4 with _overLapSetTargetNum, otherwise level 1.
                        // An empty list gives 0, which adds no buff.
                        return _overLapSetTargetNum ? num : (num > 0 ? 1 : 0);
                    }
                case eAddBuffWithDateType.addBuffWithTargetStackArrow:
                    return withRole.wArrowInStack == null ? 0 : withRole.wArrowInStack.Count;
                case eAddBuffWithDateType.addBuffWithSummonType:
                    {
                        int num = 0;
                        foreach (var one in withRole.getSelfTeam())
                        {
                            // Counts living team members that withRole reports as its own summons.
                            if (one != null && one.rIsAlive && withRole.mySummon(one))
                            {
                                num++;
                            }
                        }
                        return num;
                    }
                case eAddBuffWithDateType.addBuffWithCasterHpRate:
                    {
                        var fData = withRole.getFData(false);
                        float hp = fData.getProp(eRolePropType.hp, withRole);
                        // Example: max hp 200 and current hp 150 give rate 0.75 and level 25. A
                        // max hp of 0 counts as full health, giving level 0.
                        float rate = hp > 0f ? fData.getProp(eRolePropType.rtHp, withRole) / hp : 1f;
                        return Mathf.Clamp((int)((1f - rate) * 100f), 0, 100);
                    }
                case eAddBuffWithDateType.addGoblinWithRadius:
                    {
                        // Without a cached skill the radius is 0, so only goblins at exactly the
                        // same position count.
                        float radius = _skill != null ? _skill.rRunData.getProp(eRoleSkillPropType.radius) : 0f;
                        int num = 0;
                        // Only team 1 is searched, whatever team withRole is on.
                        foreach (var one in GameRolesManager.rTeam_1)
                        {
                            if (one != null && one.rIsAlive && one.rMisc._roleType == eRoleType.s6Goblin
                                && Vector3.Distance(one.rTrans.position, withRole.rTrans.position) <= radius)
                            {
                                num++;
                            }
                        }
                        return num;
                    }
                default:
                    // A null exData is replaced by an empty array before the read, with 1 given as
                    // the fallback value.
                    return CommonCode.Ex.getVal<int>(exData ?? new object[0], 0, 1);
            }
        }

        /// <summary>
        /// A level of 0 adds nothing; an existing buff is refreshed and set to the level.
        /// </summary>
        void addBuffWithLv(Game_Role one, int overlapLv)
        {
            if (overlapLv <= 0)
            {
                return;
            }
            // The existing buff is looked up by resource name.
            Game_RoleBuff buff = one.hasBuff(_buffPfb.rResName);
            if (buff)
            {
                buff.refreshTime();
                buff.wOverlapLv = overlapLv;
            }
            else
            {
                // The skill's owner is the source when it is known; otherwise the receiver itself
                // is the source.
                one.addBuff(_buffPfb.loaded, _role != null ? _role : one, _skill, exOverLap: overlapLv);
            }
            // The hit effect plays on each receiver that got a positive level, whether the buff
            // was new or refreshed.
            if (_hitFxPfb.loaded != null)
            {
                Game_ExFunc.instFxHit(_hitFxPfb.loaded, one);
            }
        }

        void addBuffWithBuffTagList(Game_Role role)
        {
            int overlapLv = 0;

            foreach (DictionaryEntry dr in role.getBuffs())
            {
                Game_RoleBuff buff = dr.Value as Game_RoleBuff;

                // A buff counts once when hasMatchWords finds _withBuffTag in its tag, with space
                // as the separator; three matching buffs give level 3.
                if (buff && buff.rBuffTag.hasMatchWords(_withBuffTag, ' '))
                {
                    overlapLv += 1;
                }
            }

            if (overlapLv > 0)
            {
                //如果有本buff则刷新这个buff
                Game_RoleBuff buff = role.hasBuff(_buffPfb.rResName);
                if (buff)
                {
                    buff.refreshTime();
                    buff.wOverlapLv = overlapLv;
                    return;
                }

                // In this mode the receiver is its own buff source, and no hit effect is played.
                role.addBuff(_buffPfb.loaded, role, _skill, exOverLap: overlapLv);
            }
        }
    }
}
