/*
 * Changes a role's element charges for one element type, in two ways that can work together. When
 * fired with its key, it adds or spends runtime charges. It can also take one charge from the
 * target for each charge added, or fire a follow-up event for each charge spent. Separately,
 * chargesMod applies or removes a set of modifiers on that element: duration, minimum and maximum
 * charge count, and property mods. With _isRt off, the modifiers are applied in Start and removed
 * in OnDestroy; with _isRt on, a trigger applies them and a coroutine removes them two frames
 * later. _inChargesMod records whether they are currently applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// 获取元素充能恢复次数事件
    /// </summary>
    public class Game_RoleSkillEvt_CtrlElemCharges : Game_RoleSkillEvt
    {
        /// <summary>
        /// 是否是获取元素充能次数，否则就改变回复属性
        /// </summary>
        [SerializeField] bool _isRt;
        /// <summary>
        /// 更改元素类型
        /// </summary>
        [SerializeField] eElemType _changeType;
        /// <summary>
        /// 获取元素充能次数（任何属性都更改）
        /// </summary>
        [Range(-1f, 1f)]
        [SerializeField] int _changeRtCharges;
        /// <summary>
        /// 保底充能次数更改
        /// </summary>
        [SerializeField] int _changeMinCharges;
        /// <summary>
        /// 最大充能次数更改
        /// </summary>
        [SerializeField] int _changeMaxCharges;
        /// <summary>
        /// 时间更改(负数为延长)
        /// </summary>
        [SerializeField] float _changeDurationRate;
        /// <summary>
        /// 装配类属性组
        /// </summary>
        [SerializeField] Game_Role_PropMod[] _propMods = null;
        /// <summary>
        /// 强制装备上限时的装备上限
        /// </summary>
        [SerializeField] int _forceMaxCharges = -1;
        /// <summary>
        /// 偷取充能
        /// </summary>
        [SerializeField] bool _isSteal = false;
        /// <summary>
        /// 消耗所有充能
        /// </summary>
        [SerializeField] bool _useAll;
        /// <summary>
        /// 开火事件
        /// </summary>
        [SerializeField] string _fireEvt;

        Game_Role _role;
        Game_RoleSkill _skill;
        /// <summary>
        /// True while chargesMod(true) is in effect; OnDestroy and the coroutine read it to decide
        /// whether there is anything to undo.
        /// </summary>
        bool _inChargesMod;
        /// <summary>
        /// Set in OnDestroy so that a fire arriving during teardown does nothing.
        /// </summary>
        bool _inDestory;
        /// <summary>
        /// The amount passed to setMaxECWithNum when a forced maximum was applied, kept so that
        /// removal can pass its negative.
        /// </summary>
        int _forceChangeMax;
        /// <summary>
        /// Frame of the last trigger that reached the window step; -1 until the first one.
        /// </summary>
        int _lastUpdateFrame = -1;
        /// <summary>
        /// Handle to the running window coroutine, null when none is running.
        /// </summary>
        IEnumerator _coNededReciveMsg;
        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
            // Permanent mode: the modifiers apply for the component's whole life and are undone
            // only in OnDestroy.
            if (!_isRt)
            {
                chargesMod(true);
            }
            _inDestory = false;
        }

        private void OnDestroy()
        {
            _inDestory = true;
            // _skill is null if Start never ran, in which case nothing was applied and nothing is
            // undone.
            if (_skill == null)
            {
                return;
            }
            if (_inChargesMod)
            {
                chargesMod(false);
            }
        }

        void chargesMod(bool isChargesMod)
        {
            if (_skill == null)
            {
                return;
            }
            // One step per power level plus one: power 0 gives 1 and power 2 gives 3 repetitions
            // of each min, max and prop change. The removal pass reads the power prop again and
            // undoes that many steps.
            int count = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.power) + 1;
            if (_changeDurationRate != 0)
            {
                // The duration change is scaled by count and negated on removal. For example, a
                // rate of 0.2 at count 3 passes 0.6, then -0.6.
                _role.rRoleElemChargesMgr.setElemChargesDuration(_changeType, (isChargesMod ? 1 : -1) * _changeDurationRate * count);
            }
            if (isChargesMod)
            {
                // A forced maximum takes precedence over _changeMaxCharges and is not scaled by
                // count. For example, forced 5 with a current max of 3 stores and passes 2, and
                // removal later passes -2.
                if (_forceMaxCharges >= 0)
                {
                    int maxCharges = _role.rRoleElemChargesMgr.getRunElemCharges(_changeType)._maxCharges;
                    _forceChangeMax = _forceMaxCharges - maxCharges;
                    _role.rRoleElemChargesMgr.setMaxECWithNum(_changeType, _forceChangeMax);
                }
                else if (_changeMaxCharges != 0)
                {
                    for (int j = 0; j < count; j++)
                    {
                        _role.rRoleElemChargesMgr.setMaxECWithNum(_changeType, _changeMaxCharges);
                    }
                }
                if (_changeMinCharges != 0)
                {
                    for (int j = 0; j < count; j++)
                    {
                        _role.rRoleElemChargesMgr.setMinECWithNum(_changeType, _changeMinCharges);
                    }

                }
            }
            else
            {
                // Removal runs in the reverse order of application: minimum first, then maximum.
                if (_changeMinCharges != 0)
                {
                    for (int j = 0; j < count; j++)
                    {
                        _role.rRoleElemChargesMgr.setMinECWithNum(_changeType, -_changeMinCharges);
                    }

                }
                if (_forceMaxCharges >= 0)
                {
                    _role.rRoleElemChargesMgr.setMaxECWithNum(_changeType, -_forceChangeMax);
                }
                else if (_changeMaxCharges != 0)
                {
                    for (int j = 0; j < count; j++)
                    {
                        _role.rRoleElemChargesMgr.setMaxECWithNum(_changeType, -_changeMaxCharges);
                    }
                }
            }
            // Each prop mod is applied or removed count times, and isChargesMod tells
            // setElemChargesProp which.
            if (_propMods.Length != 0)
            {
                foreach (var e in _propMods)
                {
                    for (int i = 0; i < count; i++)
                    {
                        _role.rRoleElemChargesMgr.setElemChargesProp(_changeType, e, isChargesMod);
                    }
                }
            }
            _inChargesMod = isChargesMod;
        }

        /// <summary>
        /// 来自事件分发的触发
        /// </summary>
        /// <param name="key">key值</param>
        /// <param name="role">所有者</param>
        /// <param name="target">目标</param>
        /// <param name="skill">技能对象</param>
        /// <param name="exData">额外数据</param>
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if(_inDestory)
            {
                return;
            }
            // _onKey comes from the base class; any other key is ignored.
            if (key.Equals(_onKey))
            {
                // _changeRtCharges is limited to -1..1 in the inspector. Positive adds charges,
                // negative spends them, and zero changes none but still reaches the window step
                // below.
                if (_changeRtCharges > 0)
                {
                    int count = 1;
                    if(_useAll)
                    {
                        // With _useAll the loop runs once per slot of the maximum, not once per
                        // charge currently held.
                        count = role.rRoleElemChargesMgr.getRunElemCharges(_changeType)._maxCharges;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        role.rRoleElemChargesMgr.addRtElemCharges(_changeType);
                        if (_isSteal)
                        {
                            // Steal takes one charge from the target for each charge added, with
                            // useAll false on every call.
                            target.rRoleElemChargesMgr.useRtElemCharges(_changeType, false);
                        }
                    }

                }
                else if (_changeRtCharges < 0)
                {
                    // Spends one charge, or all of them with _useAll. The follow-up event fires
                    // once per charge the manager reports as spent, so 3 charges spent fire
                    // _fireEvt three times.
                    int count = role.rRoleElemChargesMgr.useRtElemCharges(_changeType, _useAll);
                    for (int i = 0; i < count; i++)
                    {
                        if (_fireEvt.isNotNull())
                        {
                            _skill.fireEvts(_fireEvt, role, target, skill, exData);
                        }
                    }
                }
                // The charge change above runs on every trigger, but the modifier window is
                // started at most once per frame.
                if(_lastUpdateFrame == Time.frameCount)
                {
                    return;
                }
                _lastUpdateFrame = Time.frameCount;
                if (_isRt)
                {
                    // A second trigger while the window is open restarts it, so the mod is
                    // removed two frames after the last trigger.
                    if (_coNededReciveMsg != null)
                    {
                        StopCoroutine(_coNededReciveMsg);
                        _coNededReciveMsg = null;
                    }
                    // StartCoroutine runs the body up to its first yield immediately, so the
                    // modifiers are in place before fire returns.
                    StartCoroutine(_coNededReciveMsg = coNededReciveMsg());
                }
            }
        }

        /// <summary>
        /// Applies the modifiers unless they are already on (as when a restarted window replaced an
        /// earlier one), waits two frames, then removes them.
        /// </summary>
        IEnumerator coNededReciveMsg()
        {
            if(!_inChargesMod)
            {
                chargesMod(true);
            }
            yield return null;
            yield return null;
            if(_inChargesMod)
            {
                chargesMod(false);
            }
            _coNededReciveMsg = null;
        }
    }
}
