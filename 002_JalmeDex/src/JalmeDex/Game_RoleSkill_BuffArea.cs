/*
 * Toggled aura that applies buffs at a fixed interval. A key-down `use` starts `coBuffArea`, or
 * stops it if it is already running; with `_alwaysOn`, `Start` launches `coBuffArea_always`
 * instead, which spends no mana and cannot be toggled. Each interval, `buff_affect` either buffs
 * the caster alone (radius below 0.1) or buffs roles within the radius of this object's transform
 * that pass the freeze and banned-buff filters. The toggled coroutine drains mana every frame and
 * ends itself when mana runs out. `_coBuffArea` holds the running coroutine and also serves as the
 * active flag read by `isActived`.
 */
using CommonCode;
using System;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    //! buff\减益区(左轮特殊指令)
    public class Game_RoleSkill_BuffArea : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField] private RefGameObject[] _addBuffs;
        /// <summary>
        /// The timer starts at 0, so the first application happens on the first loop pass.
        /// </summary>
        [SerializeField] private float _timeInv = 1;       // add_buff操作的时间间隔
        /// <summary>
        /// When false, every buff is added with power 0.
        /// </summary>
        [SerializeField] bool _isUsePower = true;
        [SerializeField] private bool _affectEnemy;
        /// <summary>
        /// Starts the aura from `Start`, after which key-down `use` returns false.
        /// </summary>
        [SerializeField] private bool _alwaysOn;
        /// <summary>
        /// Applies only to the area path; the self-only path below always buffs the caster.
        /// </summary>
        [SerializeField] private bool _skipCaster;
        [SerializeField] private string _clip;     // 瞬间施法动作clip
        /// <summary>
        /// Re-checks the use and static conditions before each application. A failure skips that
        /// application but keeps the timer running.
        /// </summary>
        [SerializeField] private bool _checkConditionEachAdd;
        /// <summary>
        /// A role passes if its freeze status equals any listed type. For the buff type, its freeze
        /// buff subtype must also equal `_freezeBuffType`, and `none` never matches. An empty list
        /// skips the filter.
        /// </summary>
        [SerializeField] private eRoleFreezeType[] _checkFreezeType;    // 冰冻类型 buff=检查buff
        [SerializeField] private eRoleFreezeBuffType _freezeBuffType;    // 冻结buff子类型
        /// <summary>
        /// Matched by resource name; entries that are not loaded are ignored.
        /// </summary>
        [SerializeField] private RefGameObject[] _banBuff;              // 有这些buff就不增加了

        /// <summary>
        /// Null means the aura is not running.
        /// </summary>
        private IEnumerator _coBuffArea;
        private Transform _trans;
        /// <summary>
        /// The first application skips both the cast clip and the run event. This private flag is
        /// only ever set to false, so the skip happens once per component.
        /// </summary>
        private bool _isFirstActive = true;

        // 是否是持续施法技能
        public override bool isActionSkill()
        {
            return false;
        }

        // 是否允许使用
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }
            // Mana is checked only while the aura is stopped, so a running aura can always be
            // toggled off.
            if (_coBuffArea == null && !isManaOk())
            {
                return false;
            }
            return true;
        }

        // 使用技能
        // isKeyDown(true-键盘按下; false-键盘放起)
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                // 隐式数据, 范围无限
                Ex.setProp(rBaseData, eRoleSkillPropType.atkDis, 1000);
                if (!_role.action(this, null, false))
                {
                    return false;
                }
                return true;
            }

            if (!isKeyDown)
            {
                return false;
            }

            if (_alwaysOn)
            {
                return false;
            }

            // 持续施法技能
            if (_coBuffArea != null)
            {
                // The end event is fired here because stopping the coroutine skips its own end
                // path.
                fireEvts("end", _role, null, this);
                StopCoroutine(_coBuffArea);
                _coBuffArea = null;
            }
            else
            {
                // The assignment stores the enumerator so the next key-down can stop the same
                // coroutine.
                StartCoroutine(_coBuffArea = coBuffArea());
            }
            return true;
        }

        // 技能持续中
        public override bool isActived()
        {
            return _coBuffArea != null;
        }

        private void buff_affect()
        {
            if (_checkConditionEachAdd)
            {
                if (!checkUseCondition(null))
                {
                    return;
                }
                if (!isStaticConditionOk())
                {
                    return;
                }
            }

            _role.notify("msg_on_castSkill", _role, _role.rAi != null ? _role.rAi.rwTarget : null, this, _role.rwDir);

            // 施法动作
            if (Ex.isNotNull(_clip) && !_isFirstActive)
            {
                // When the cast clip completes, the role returns to the animation named by an
                // empty string.
                var info = _role.changeAni(_clip, false, true);
                info.Complete += (Spine.TrackEntry e) =>
                {
                    _role.changeAni("", true, true);
                };
            }
            if (_isFirstActive)
            {
                _isFirstActive = false;
            }
            else
            {
                fireEvts("run", _role, null, this);
            }

            float radius = Ex.getProp(rRunData, eRoleSkillPropType.radius);
            // With a radius below 0.1, only the caster is buffed, with no filters.
            if (radius < 0.1f)  // 角色是自己
            {
                int power = 0;
                if (_isUsePower)
                {
                    power = Ex.getPropInt(rRunData, eRoleSkillPropType.power, true);
                }
                float exBuffTime = Ex.getProp(rRunData, eRoleSkillPropType.buff_time, true);
                foreach (var oneBuff in _addBuffs)
                {
                    if (oneBuff.loaded == null)
                    {
                        continue;
                    }
                    if (_role == null)
                    {
                        continue;
                    }
                    _role.addBuff(oneBuff.loaded, _role, this, power, exBuffTime);
                }
            }
            else
            {
                int power = 0;
                if (_isUsePower)
                {
                    power = Ex.getPropInt(rRunData, eRoleSkillPropType.power, true);
                }

                // When positive, each target's power is raised by the hit count. For example,
                // power 3 with 4 roles hit gives each of them 7.
                int overlapPower = Ex.getPropInt(rRunData, eRoleSkillPropType.buff_overlapPower, true);
                float exBuffTime = Ex.getProp(rRunData, eRoleSkillPropType.buff_time, true);

                Func<Game_Role, bool> isEffRoleOp = (Game_Role hitOne) =>
                {
                    if (hitOne == null || !hitOne.rIsAlive)
                    {
                        return false;
                    }
                    if (_skipCaster && hitOne == _role)
                    {
                        return false;
                    }
                    if (_checkFreezeType != null && _checkFreezeType.Length != 0)   // 冰冻名单非空
                    {
                        bool isFind = false;
                        foreach (var oneType in _checkFreezeType)
                        {
                            if (hitOne.rFreezeStatus != oneType)
                            {
                                continue;
                            }
                            if (oneType == eRoleFreezeType.buff)
                            {
                                if (_freezeBuffType == eRoleFreezeBuffType.none || hitOne.rFreezeBuffType != _freezeBuffType)
                                {
                                    continue;
                                }
                                isFind = true;
                                break;
                            }
                            isFind = true;
                            break;
                        }
                        if (!isFind)
                        {
                            return false;
                        }
                    }
                    if (_banBuff != null && _banBuff.Length != 0)
                    {
                        bool isFind = false;
                        foreach (var one in _banBuff)
                        {
                            if (one.loaded == null)
                            {
                                continue;
                            }
                            if (!hitOne.hasBuff(one.rResName))
                            {
                                continue;
                            }
                            isFind = true;
                            break;
                        }
                        if (isFind)
                        {
                            return false;
                        }
                    }
                    return true;
                };

                Action<Game_Role, Game_Role[]> hitOp = (hitOne, hitList) =>
                {
                    foreach (RefGameObject oneBuff in _addBuffs)
                    {
                        if (oneBuff.loaded == null)
                        {
                            continue;
                        }
                        hitOne.addBuff(oneBuff.loaded, _role, this, overlapPower > 0 ? power + hitList.Length : power, exBuffTime);
                    }
                };
                // The area is centred on this component's transform, not on the role.
                checkArea(_role, radius, _trans.position, isEffRoleOp, hitOp, _affectEnemy);
            }
        }

        IEnumerator coBuffArea()
        {
            fireEvts("ready", _role, null, this); // 技能准备
            yield return null;
            float timeStamp = 0;
            while (true)
            {
                if (!_role.rIsAlive)
                {
                    yield break;
                }
                // Mana is checked and spent every frame in proportion to delta time, including
                // frames spent waiting between applications.
                if (!isManaOk(Glb.rGameDTime))
                {
                    fireEvts("end", _role, null, this);
                    _coBuffArea = null;
                    yield break;
                }
                costMana(Glb.rGameDTime);
                if (timeStamp > 0)
                {
                    timeStamp -= Glb.rGameDTime;
                    yield return null;
                    continue;
                }
                // The interval is reset before applying, so with `_timeInv` 1 applications land
                // about 0, 1, 2… seconds after the loop starts.
                timeStamp = _timeInv;   // buffAplly的时间间隔
                buff_affect();
                yield return null;
            }
        }

        /// <summary>
        /// Same loop as `coBuffArea` without any mana check or cost.
        /// </summary>
        IEnumerator coBuffArea_always()
        {
            fireEvts("ready", _role, null, this); // 技能准备
            yield return null;
            float timeStamp = 0;
            while (true)
            {
                if (!_role.rIsAlive)
                {
                    yield break;
                }
                if (timeStamp > 0)
                {
                    timeStamp -= Glb.rGameDTime;
                    yield return null;
                    continue;
                }
                timeStamp = _timeInv;   // buffAplly的时间间隔
                buff_affect();
                yield return null;
            }
        }

        void Awake()
        {
            _trans = transform;
        }

        void Start()
        {
            if (_alwaysOn)
            {
                StartCoroutine(_coBuffArea = coBuffArea_always());
            }
        }
    }
}
