/*
 * Hands one or more buffs to roles when a skill event fires, choosing from serialized options who
 * gives them and who receives them. fire picks the acting caster and receiver and tracks a stack
 * bonus for repeated triggers. It reads power, radius and bonus buff time from the skill's run
 * data. It then sends the buffs to the caster alone, the target alone, one role when the radius is
 * near zero, or every role found in an area. Each branch checks CheckNotAddBuff before adding, and
 * the buff list comes from rAddBuffs, which can swap in a PvP list.
 */
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 增加buff事件
    /// </summary>
    public partial class Game_RoleSkillEvt_AddBuff : Game_RoleSkillEvt
    {
        /// <summary>
        /// 是否执行方的召唤者
        /// </summary>
        [SerializeField] bool _factCasterIsSummoner;

        /// <summary>
        /// pick_caster keeps the event's caster as the one applying the buff; any other value swaps
        /// caster and target.
        /// </summary>
        [SerializeField] eChooseTarget _chooseFactCaster;

        [SerializeField] bool _targetSameTeamWithCaster;

        [SerializeField] eChooseTarget _choosePos;

        [SerializeField] RefGameObject[] _addBuffs;
        [SerializeField] RefGameObject[] _banBuffs;

        [TooltipAttribute("只有同时勾选onlySelf时才生效")]
        [SerializeField] bool _delBuffOnDestory;

        [SerializeField] bool _skipSelf;

        [SerializeField] bool _onlySelf;

        [SerializeField] bool _onlyTarget;

        [SerializeField] bool _allTeam;

        [SerializeField] bool _isInitAdd;

        [SerializeField] RefGameObject _castFx;

        /// <summary>
        /// 是否播放受击方特效
        /// </summary>
        [SerializeField] bool _isTargetFx;

        /// <summary>
        /// Above zero, the area branch gives buffs to at most this many randomly picked roles
        /// instead of every role in range.
        /// </summary>
        [SerializeField] int _limitedNum;

        /// <summary>
        /// 开始加了多少层
        /// </summary>
        [SerializeField]
        int _exOverlap;

        /// <summary>
        /// Window in seconds for stacking repeated triggers; zero or less leaves _exOverlap at its
        /// serialized value.
        /// </summary>
        [SerializeField] float _overLapInv;

        [SerializeField] bool _targetCannotBeBoss;

        [SerializeField] bool _skipIgnoreDamage;

        [SerializeField] eRoleType[] _banRoleType;

        [SerializeField] bool _banThisRoleName;
        [SerializeField] bool _targetOnlyPlayer;

        [SerializeField] bool _isUsePower = true;

        /// <summary>
        /// Reused buffer for getLimiteNumList; it is cleared on each call and then replaced by the
        /// random subset.
        /// </summary>
        List<Game_Role> _limitedTargetList = new List<Game_Role>(5);
        [TooltipAttribute("是否传递exData？")]
        [SerializeField] bool _passExData;

        RefGameObject[] rAddBuffs
        {
            get
            {
                // The PvP list is used only when it has entries and the running level is a
                // Game_Level_S7; otherwise the normal list is used. OnDestroy therefore removes
                // whichever list is current at that moment.
                if (_addPvPBuffs.Length != 0 &&
                    Game_Level.rwInst != null &&
                    Game_Level.rwInst is Season7.Game_Level_S7)
                    return _addPvPBuffs;
                return _addBuffs;
            }
        }

        [SerializeField]
        RefGameObject[] _addPvPBuffs;

        Tweener _invDelay;

        Game_Role _role;

        Game_RoleSkill _skill;

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;

            // The initial add runs only with _onlySelf, firing with an empty key and no target so
            // the buffs land on the owning role. It gets past fire's null check only when
            // _chooseFactCaster picks the caster.
            if (_isInitAdd)
            {
                if (_onlySelf)
                {
                    fire("", _role, null, _skill);
                }
            }
        }

        void OnDestroy()
        {
            // Buffs are removed by resource name from the owning role, and only if that role still
            // exists.
            if (_delBuffOnDestory)
            {
                foreach (var buff in rAddBuffs)
                {
                    if (_role)
                    {
                        _role.delBuff(buff.rResName);
                    }
                }
            }
        }
        #region Elem
        [Header("————使用元素球相关配置————")]
        [SerializeField]
        bool _isUseElem;
        [SerializeField]
        eElemType _elemType;
        [SerializeField]
        float _addBuffTime;
        #endregion

        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            // Both roles are swapped together, so with pick_target the event target applies the
            // buff and the event caster receives it in the single-role branch.
            Game_Role factCaster = _chooseFactCaster == eChooseTarget.pick_caster ? caster : target;
            Game_Role factTarget = _chooseFactCaster == eChooseTarget.pick_caster ? target : caster;
            if (factCaster == null)
            {
                return;
            }

            //施法者是召唤物
            if (_factCasterIsSummoner && factCaster.rwSummoner)
            {
                // Buffs are then credited to the summoner of a summoned caster.
                factCaster = factCaster.rwSummoner;
            }

            #region 角色buff覆盖流程控制！永久搬运

            //间隔内重复触发时叠层
            if (_overLapInv > 0)
            {
                //每次进入 overlap+1
                _exOverlap++;
                // Each trigger restarts the reset timer. With a 2 second window and three fires
                // half a second apart, _exOverlap goes 1, 2, 3 and falls back to 0 two seconds
                // after the last fire.
                _invDelay?.Kill();
                _invDelay = CommonCode.Ex.delayCall(_overLapInv, () =>
                {
                    _exOverlap = 0;
                });
            }

            #endregion
            float radius = skill.rRunData.getProp(eRoleSkillPropType.radius, !_allTeam);

            #region 覆盖伤害来源：持有层数

            // Power stays 0 when _isUsePower is off, so the added buffs get no power from the
            // skill.
            int power = 0;
            if (_isUsePower)
            {
                power = skill.rRunData.getPropInt(eRoleSkillPropType.power);
            }

            #endregion

            #region 技能额外时间属性

            // Bonus buff time starts from the skill's buff_time. Each element charge then adds
            // _addBuffTime, so 3 charges at 1.5 give 4.5 more seconds.
            float exBuffTime = skill.rRunData.getProp(eRoleSkillPropType.buff_time);

            if (_isUseElem)
            {
                int num = factCaster.rRoleElemChargesMgr.useRtElemCharges(_elemType);
                exBuffTime += num * _addBuffTime;
            }
            #endregion
            // With _isTargetFx off, the cast effect spawns once at the acting caster's position,
            // before any branch can return.
            if (!_isTargetFx)
            {
                releaseFx(factCaster);
            }


            // The branches are exclusive and checked in this order: _onlySelf, then _onlyTarget,
            // then a radius under 0.001, then the area search.
            if (_onlySelf)
            {
                // This branch gives buffs to the event caster, not the acting caster; the acting
                // caster is still passed as the source.
                if (CheckNotAddBuff(caster))
                {
                    return;
                }

                if (_skipIgnoreDamage)
                {
                    if (caster.rwIgnoreDamage || caster.isSkillImmue(skill))
                    {
                        return;
                    }
                }
                foreach (var buff in rAddBuffs)
                {
                    if (_passExData)
                    {
                        caster.addBuff(buff.loaded, factCaster, skill, power, exBuffTime, true, exOverLap: _exOverlap, exData: exData);
                    }
                    else
                    {
                        caster.addBuff(buff.loaded, factCaster, skill, power, exBuffTime, exOverLap: _exOverlap);
                    }
                }
            }
            else if (_onlyTarget)
            {
                // _skipSelf compares against the skill's owner cached in Start, not against the
                // event caster.
                if (_skipSelf && target == _role)
                {
                    return;
                }

                if (CheckNotAddBuff(target))
                {
                    return;
                }
                if (_skipIgnoreDamage)
                {
                    if (target.rwIgnoreDamage || target.isSkillImmue(skill))
                        return;
                }

                foreach (var buff in rAddBuffs)
                {
                    if (_passExData)
                    {
                        target.addBuff(buff.loaded, factCaster, skill, power, exBuffTime, true, exOverLap: _exOverlap, exData: exData);
                    }
                    else
                    {
                        target.addBuff(buff.loaded, factCaster, skill, power, exBuffTime, exOverLap: _exOverlap);
                    }
                }
            }
            else if (radius < 0.001f)
            {
                // The boss check looks at the event target, even when the receiver below is the
                // acting caster.
                if (_targetCannotBeBoss)
                {
                    if (target == null || target.rMisc._roleType == eRoleType.boss)
                    {
                        return;
                    }
                }

                // The receiver is the acting target by default, or the acting caster itself when
                // the buff should stay on the caster's side.
                Game_Role hit = factTarget;
                if (_targetSameTeamWithCaster)
                {
                    hit = factCaster;
                }

                if (CheckNotAddBuff(hit))
                {
                    return;
                }

                if (_skipIgnoreDamage)
                {
                    if (hit.rwIgnoreDamage || hit.isSkillImmue(skill))
                    {
                        return;
                    }
                }

                foreach (var buff in rAddBuffs)
                {
                    if (_passExData)
                    {
                        hit.addBuff(buff.loaded, factCaster, skill, power, exBuffTime, true, exOverLap: _exOverlap, exData: exData);
                    }
                    else
                    {
                        hit.addBuff(buff.loaded, factCaster, skill, power, exBuffTime, exOverLap: _exOverlap);
                    }
                }
            }
            else
            {
                // The layer mask is used only by the limited search; checkArea gets the team
                // choice through its last argument.
                eLayer eCheckMask = _targetSameTeamWithCaster
                    ? Game_ExFunc.getSelfLayerE(factCaster)
                    : Game_ExFunc.getOppositeLayerE(factCaster);


                // The area centre follows _choosePos on the raw event roles, independent of the
                // caster swap above.
                Game_Role posTarget = _choosePos == eChooseTarget.pick_caster ? caster : target;

                if (posTarget == null)
                {
                    return;
                }

                Vector3 center = posTarget.rTrans.position;

                if (_limitedNum > 0)
                {
                    getLimiteNumList(eCheckMask, skill, radius, center, factCaster);

                    // Each randomly kept role goes through addBuff, which still applies the
                    // ban-buff check.
                    _limitedTargetList.ForEach(delegate (Game_Role hitOne)
                    {
                        addBuff(factCaster, hitOne, skill, power, exBuffTime, exData);
                    });
                }
                else
                {
                    skill.checkArea(factCaster, radius,
                        center, delegate (Game_Role hitOne)
                        {
                            // With _skipIgnoreDamage, roles that ignore damage or are immune to
                            // this skill are rejected before the hit callback runs.
                            if (_skipIgnoreDamage)
                            {
                                if (hitOne.rwIgnoreDamage)
                                    return false;

                                if (hitOne.isSkillImmue(skill))
                                    return false;
                            }

                            return true;
                        }, delegate (Game_Role hitOne, Game_Role[] targetList)
                        {
                            addBuff(factCaster, hitOne, skill, power, exBuffTime, exData);
                        }, !_targetSameTeamWithCaster);
                }
            }
        }

        /// <summary>
        /// Gives every listed buff to one role found in the area, unless a ban buff on it stops
        /// that.
        /// </summary>
        void addBuff(Game_Role factCaster, Game_Role hitOne, Game_RoleSkill skill, int power, float exBuffTime, object[] exData)
        {
            // A null role is dropped here as well, since CheckNotAddBuff returns false for null.
            if (hitOne == null || CheckNotAddBuff(hitOne))
            {
                return;
            }

            foreach (var buff in rAddBuffs)
            {
                if (_passExData)
                {
                    hitOne.addBuff(buff.loaded, factCaster, skill, power, exBuffTime, true, exOverLap: _exOverlap, exData: exData);
                }
                else
                {
                    hitOne.addBuff(buff.loaded, factCaster, skill, power, exBuffTime, exOverLap: _exOverlap);
                }
            }
        }

        /// <summary>
        /// Returns true when the role carries any ban buff whose prefab is loaded. A null role, a
        /// null or empty ban list, or unloaded entries all give false.
        /// </summary>
        bool CheckNotAddBuff(Game_Role target)
        {
            if (target != null)
            {
                if (_banBuffs != null && _banBuffs.Length > 0)
                {
                    foreach (RefGameObject buff in _banBuffs)
                    {
                        if (buff.loaded == null)
                        {
                            continue;
                        }
                        if (target.hasBuff(buff.rResName))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// 增加 Buff 时创建特效
        /// </summary>
        void releaseFx(Game_Role caster)
        {
            if (_castFx.loaded == null)
            {
                return;
            }

            GameObject.Instantiate(_castFx.loaded, caster.rTrans.position, Quaternion.identity);
        }



        /// <summary>
        /// Collects living roles of the given layer within the radius around pos, leaving out the
        /// acting caster when _skipSelf is set. It then keeps a random selection of _limitedNum of
        /// them.
        /// </summary>
        void getLimiteNumList(eLayer teamLayer, Game_RoleSkill skill, float radius, Vector3 pos, Game_Role caster)
        {
            _limitedTargetList.Clear();

            var targetList = skill.getTargetListByArea(teamLayer, radius, pos);

            foreach (var one in targetList)
            {
                if (one == null || !one.rIsAlive)
                {
                    continue;
                }

                if (_skipSelf && one == caster)
                {
                    continue;
                }

                _limitedTargetList.Add(one);
            }

            // The field is replaced by the returned list, so the next call clears that list
            // instead of the original buffer.
            _limitedTargetList = Game_ExFunc.getRandItems(_limitedTargetList, _limitedNum);
        }
    }
}
