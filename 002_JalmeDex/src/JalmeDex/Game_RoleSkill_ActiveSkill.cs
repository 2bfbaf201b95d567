/*
 * Implements a channelled skill that, while its coroutine runs, drains mana each frame and fires
 * every key in _key. It fires them either once per computed interval (GetTimeInv) or every frame
 * through Update when _useUpdate is set. use() toggles the coroutine on a key press, unless the
 * skill is always on or has a form type. stopAction is the common exit: it fires "end" events,
 * stops the coroutine and, for an always-on skill whose role is dead, subscribes to the revive
 * event so ReviveResetSkill restarts it. OnDestroy undoes the registrations made in Start and
 * stopAction. SkillSpd and SkillTempFireData are plain field holders.
 */
using System.Collections;
using System.Linq;
using CommonCode;
using FMOD;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalmeDex
{
    /// <summary>
    /// Speed factors with defaults of no wait, unit action time and unit animation scale.
    /// </summary>
    public class SkillSpd
    {
        public float _waitTime = 0;
        public float _actionTime = 1;
        public float _aniTimeScale = 1;
    }

    /// <summary>
    /// Groups the values of a single fire: the check position, the AOE radius, the overlap damage,
    /// and the cast and hit directions.
    /// </summary>
    public class SkillTempFireData
    {
        public float _checkFloat;
        public float _aoeRadius;
        public float _overlapDamege;
        public Vector3 _checkPos;
        public Vector3 _castDir;
        public Vector3 _hitDir;
    }


    public class Game_RoleSkill_ActiveSkill : Game_RoleSkill
    {
        public override bool isActionSkill()
        {
            return false;
        }

        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }

            // The mana check is skipped while a run is active or when the skill costs no mana.
            if (_coProcess == null && (!_noCostMana && !isManaOk())) return false;
            if (!isCdOK()) return false;
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this)) return false;
            }
            else
            {
                if (!isKeyDown) return false;
                // Always-on skills cannot be toggled by key; only stopAction or the revive path
                // controls them.
                if (_alwaysOn) return false;
                if (_coProcess != null)
                {
                    // Toggling off goes through stopAction, so the "end" events and the revive and
                    // temp-skill handling apply here too.
                    stopAction(false);
                }
                else
                {
                    fireEvts("ready", _role, null, this);

                    StartCoroutine(_coProcess = coProcess());
                }
            }

            return true;
        }

        public override bool isActived()
        {
            return _coProcess != null;
        }

        [UnityEngine.HeaderAttribute("------")]
        [UnityEngine.SerializeField]
        float _timeInv = 1f;

        [UnityEngine.SerializeField]
        bool _timeInvUseScale = false;

        [UnityEngine.SerializeField]
        string _key = "";


        [UnityEngine.SerializeField]
        float _ascendTime = 0.1f;

        [UnityEngine.SerializeField]
        float _maxAscendTime = 0.1f;

        [UnityEngine.SerializeField]
        bool _needCalPower = false;

        [UnityEngine.SerializeField]
        bool _firstResetTime = false;

        [UnityEngine.SerializeField]
        bool _alwaysOn = false;

        [UnityEngine.SerializeField]
        bool _destoryStop = false;

        [UnityEngine.SerializeField]
        bool _checkConditionEachTime = false;

        [UnityEngine.SerializeField]
        bool _conditionFailStop = false;

        [UnityEngine.SerializeField]
        float _delayTime = 0;

        [UnityEngine.SerializeField]
        bool _useUpdate = false;

        [UnityEngine.SerializeField]
        bool _onlyTouchStop = false;

        [UnityEngine.SerializeField]
        bool _isStopCalDamage = false;

        [UnityEngine.SerializeField]
        bool _fakeDeadNoFire = false;

        [UnityEngine.SerializeField]
        bool _noCostMana = false;

        [UnityEngine.SerializeField]
        bool _roleAiUnlockSkill = false;

        [UnityEngine.SerializeField]
        bool _useAscend;

        /// <summary>
        /// Built in Start with empty entries removed, so "a  b" yields the two keys "a" and "b".
        /// Start also fills it before starting the always-on coroutine, which iterates it.
        /// </summary>
        string[] _keys;
        /// <summary>
        /// Every component on this object that implements the role condition check; checkCondition
        /// requires all of them to pass.
        /// </summary>
        IGame_ConditionCheck_Role[] _conditionCheckRoleList;

        void Start()
        {
            _conditionCheckRoleList = GetComponents<IGame_ConditionCheck_Role>();
            _keys = _key.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);

            if (_alwaysOn)
            {
                StartCoroutine(_coProcess = coProcess());
            }

            // _spStatus is inherited. When it is non-empty the skill registers with the role, and
            // OnDestroy removes it again.
            if (_spStatus.Length > 0)
            {
                _role.rChangeSpStatus.Add(this);
            }
        }

        IEnumerator _coProcess;
        [UnityEngine.SerializeField] 
        bool clearTempSkillOnStop;

        IEnumerator coProcess()
        {
            // The delay comes before "run", so listeners see "ready" and then, after _delayTime,
            // "run".
            if (_delayTime > 0.0001f)
            {
                yield return new WaitForSeconds(_delayTime);
            }

            fireEvts("run", _role, null, this);

            // Starting at -1 makes the first tick fire right after the first frame. With
            // _firstResetTime the first fire instead waits one full interval.
            float timeStamp = -1;
            if (_firstResetTime)
            {
                timeStamp = GetTimeInv();
            }

            while (true)
            {
                // The yield sits at the top of the loop, so every continue below waits a frame
                // rather than spinning.
                yield return null;

                // While the role's AI component is disabled, the run pauses: no mana is charged
                // and the interval does not advance.
                if (_roleAiUnlockSkill)
                {
                    if (!_role.rAi.enabled)
                    {
                        continue;
                    }
                }

                if (_isStopCalDamage)
                {
                    if (Game_GlbRtData._gStopCalDamage)
                    {
                        continue;
                    }
                }

                // With _onlyTouchStop, neither death nor lack of mana ends the run. Only
                // stopAction, a key toggle or a failed condition with _conditionFailStop can end
                // it.
                if (!_onlyTouchStop && (!_role.rIsAlive || (!_noCostMana && !isManaOk(Glb.rGameDTime))))
                {
                    break;
                }

                if (!_noCostMana)
                {
                    costMana(Glb.rGameDTime);
                }


                if (!_useUpdate)
                {
                    // Interval mode: timeStamp counts down in game delta time and, on reaching
                    // zero or below, is reloaded before the checks run.
                    if (timeStamp > 0)
                    {
                        timeStamp -= Glb.rGameDTime;
                    }
                    else
                    {
                        timeStamp = GetTimeInv();
                        // Because timeStamp is already reloaded, a failed condition that does not
                        // stop the run makes the next check wait one full interval.
                        if (_checkConditionEachTime)
                        {
                            if (!checkCondition())
                            {
                                if (_conditionFailStop)
                                {
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }

                        if (_fakeDeadNoFire)
                        {
                            // A fake-killed role also uses up the interval without firing.
                            if (_role.rwFakeKill) continue;
                        }
                        //// 多个key发送
                        foreach (var key in _keys)
                        {
                            fireEvts(key, _role, null, this);
                        }
                        // The role is notified once per tick, after all keys have fired.
                        _role.notify("msg_on_skillEvt", _role, null, this, "activeSkillFire");
                    }
                }
            }

            // Every break, whether from death, lack of mana or a failed condition, ends here, so
            // self-ended runs send the same end events as a manual stop.
            stopAction(false);
        }

        //计算scale相关系数
        float GetTimeInv()
        {
            // Applies the ascend reduction, then the power increase, then the animation scale. For
            // example, with no ascend, a base of 0.5 and power 2, the interval becomes 0.5 + 0.5*2
            // = 1.5; dividing by an animation scale of 1.5 then gives 1.0.
            float timeInv = _timeInv;

            if (_useAscend)
            {
                timeInv = Ex.max(timeInv - _ascendTime * Ex.getPropInt(rRunData, eRoleSkillPropType.ascend), _maxAscendTime);
            }

            if (_needCalPower)
            {
                var power_lv = Ex.getPropInt(rBaseData, eRoleSkillPropType.power);
                timeInv += timeInv * power_lv;
            }


            float result = timeInv;

            if (_timeInvUseScale)
            {
                // calculateSkillSpd is called just before getAniScale so that the scale reflects
                // current speed values.
                calculateSkillSpd();
                result = timeInv / getAniScale();
            }

            return result;
        }

        void Update()
        {
            // Per-frame mode: the coroutine still handles mana cost and stopping, while Update
            // fires the keys every frame instead of at intervals.
            if (_useUpdate && _coProcess != null)
            {
                if (_checkConditionEachTime)
                {
                    if (!checkCondition())
                    {
                        if (_conditionFailStop)
                        {
                            stopAction(false);
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                //// 多个key发送 
                foreach (string key in _keys)
                {
                    fireEvts(key, _role, null, this);
                }
            }
        }

        /// <summary>
        /// Fires the "end" event and notification even when no coroutine is running, so each call
        /// produces them.
        /// </summary>
        public override void stopAction(bool isCancel)
        {
            //// 发送结束事件，以用于进度条等显示控件的终结
            fireEvts("end", _role, null, this);   
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
            // 关闭协程
            if (_coProcess != null)
            {
                StopCoroutine(_coProcess);
            }

            _coProcess = null;

            if (clearTempSkillOnStop)
            {
                _role.clearTempRepBaseSkill(this);
            }

            // Removing before adding keeps exactly one revive subscription, however many times
            // stopAction runs while the role is dead.
            if (!_role.rIsAlive && _alwaysOn)
            {
                Game_Event.onPlayerReviveCallBack -= ReviveResetSkill;
                Game_Event.onPlayerReviveCallBack += ReviveResetSkill;
            }
        }

        void ReviveResetSkill(bool isRevive)
        {
            // The this != null test uses Unity's destroyed-object check, so a destroyed component
            // does not restart. Any running coroutine is stopped first, so only one is ever
            // running.
            if (isRevive && this != null)
            {
                if (_coProcess != null)
                {
                    StopCoroutine(_coProcess);
                }
                StartCoroutine(_coProcess = coProcess());
            }
        }

        /// <summary>
        /// Unsubscribes from revive only under the same condition that subscribed, and removes the
        /// Start registration from the role's list.
        /// </summary>
        void OnDestroy()
        {
            if (_destoryStop)
            {
                stopAction(false);
            }

            if (clearTempSkillOnStop)
            {
                _role.clearTempRepBaseSkill(this);
            }
            
            if (!_role.rIsAlive && _alwaysOn)
            {
                Game_Event.onPlayerReviveCallBack -= ReviveResetSkill;
            }

            if (_role != null && _role.rChangeSpStatus.Contains(this))
            {
                _role.rChangeSpStatus.Remove(this);   
            }
        }

        /// <summary>
        /// The base use condition must pass, then every condition component; the first failure
        /// returns false. A null list counts as passing.
        /// </summary>
        bool checkCondition()
        {
            if (!checkUseCondition())
            {
                return false;
            }

            if (_conditionCheckRoleList != null)
            {
                foreach (IGame_ConditionCheck_Role conditionCheck in _conditionCheckRoleList)
                {
                    if (!conditionCheck.ICheckRoleCondition(this._role, null))
                    {
                        return false;
                    }
                }
            }

            return true;
        }


    }
}
