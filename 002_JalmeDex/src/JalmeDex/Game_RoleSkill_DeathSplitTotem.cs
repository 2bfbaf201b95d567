/*
 * Runs a toggled or always-on channel that drains mana every frame and periodically fires the
 * event names listed in _key. For the none form, use switches coProcess on and off; other forms
 * hand the skill to the role's action queue. coProcess owns the channel's life: it ends when the
 * role dies or mana runs short, and either fires the events on a timer itself or, with _useUpdate,
 * leaves firing to Update every frame while it keeps draining mana. _coProcess doubles as the
 * running flag read by isActived, canUse and use.
 */
using System.Collections;
using UnityEngine;
using CommonCode;
using static JalmeDex.Game_ExFunc;
using static CommonCode.Ex;

namespace JalmeDex
{
    public class Game_RoleSkill_DeathSplitTotem : Game_RoleSkill
    {
        [HeaderAttribute("------")]
        [SerializeField] float _timeInv = 1;

        /// <summary>
        /// Space-separated event names, each fired on every tick.
        /// </summary>
        [SerializeField] string _key;
        /// <summary>
        /// Starts the channel in Start and makes use refuse to toggle it.
        /// </summary>
        [SerializeField] bool _alwaysOn;
        [SerializeField]
        bool _destoryStop;
        [SerializeField] bool _checkConditionEachTime;
        [SerializeField] bool _conditionFailStop;
        [SerializeField]
        float _delayTime;
        [SerializeField]
        bool _useUpdate;

        IGame_ConditionCheck_Role[] _conditionCheckRoleList;

        public override bool isActionSkill() { return false; }
        public override bool canUse()
        {
            // isManaOk(-1) is skipped while the channel runs, so a press that toggles it off is
            // not blocked by low mana.
            if (getFormType() == eRoleSkill_FormType.none)
            {
                // 使用状态不消耗魔法
                if (_coProcess == null && !isManaOk(-1))
                    return false;
                // 上一操做的技能cd完成
                if (!isCdOK())
                    return false;
                return true;
            }
            else
            {
                return true;
            }
        }
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            CommonCode.Ex.log(" 图腾衣技能启动 ", Color.yellow);
            if (getFormType() == eRoleSkill_FormType.none)
            {
                if (!isKeyDown)
                    return false;
                if (_alwaysOn)
                    return false;
                // A second key press while running turns the channel off.
                if (_coProcess != null)
                {
                    CommonCode.Ex.log(" 图腾衣技能关闭 0", Color.yellow);
                    stopAction(false);
                }
                else
                {
                    CommonCode.Ex.log(" 图腾衣技能启动 2", Color.yellow);
                    fireEvts("ready", _role, null, this);
                    StartCoroutine(_coProcess = coProcess());
                }
                return true;
            }
            else // 加入执行队列
            {
                if (!_role.action(this, null, false))
                    return false;
                return true;
            }
        }
        public override bool isActived() { return _coProcess != null; }

        void Start()
        {
            if (_alwaysOn)
                StartCoroutine(_coProcess = coProcess());

            // Assigned after the coroutine starts, but coProcess reaches no condition check before
            // its first yield, so the list is set in time.
            _conditionCheckRoleList = GetComponents<IGame_ConditionCheck_Role>();
        }

        IEnumerator _coProcess;
        IEnumerator coProcess()
        {
            if (_delayTime > 0.0001f)
                yield return new WaitForSeconds(_delayTime);
            // 开始
            fireEvts("run", _role, null, this);
            float timeStamp = -1;
            while (true)
            {
                yield return null;
                // 角色活着
                if (!_role.rIsAlive)
                    break;
                // 角色有足够法力值
                if (!isManaOk(Glb.rGameDTime))
                    break;
                // 角色的法力值被消耗
                costMana(Glb.rGameDTime);
                if (!_useUpdate)
                {
                    if (timeStamp > 0)
                    {
                        timeStamp -= Glb.rGameDTime;
                    }
                    else
                    {
                        calculateSkillSpd();
                        // Recomputing speed first lets the interval follow the current animation
                        // scale.
                        timeStamp = _timeInv / getAniScale();

                        if (_checkConditionEachTime && !checkCondition())
                        {
                            // continue skips only this tick's events; timeStamp is already reset,
                            // so the next try waits a full interval.
                            if (_conditionFailStop)
                                break;
                            else
                                continue;
                        }

                        // 通知 事件
                        if (CommonCode.Ex.isNotNull(_key))
                        {
                            var keys = _key.Split(' ');
                            foreach (var val in keys)
                                fireEvts(val, _role, null, this);
                        }
                    }
                }
            }
            // Reached only after a break; it fires "end" and clears _coProcess.
            stopAction(false);
        }

        void Update()
        {
            if (_useUpdate)
            {
                if (_coProcess != null)
                {
                    // In update mode conditions and events run every frame; a failing check calls
                    // stopAction when _conditionFailStop is set, otherwise returns before firing.
                    if (_checkConditionEachTime && !checkCondition())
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

                    // 通知 事件
                    if (CommonCode.Ex.isNotNull(_key))
                    {
                        var keys = _key.Split(' ');
                        foreach (var val in keys)
                            fireEvts(val, _role, null, this);
                    }
                }
            }
        }

        public override void stopAction(bool isCancel)
        {
            fireEvts("end", _role, null, this);
            if (_coProcess != null)
                StopCoroutine(_coProcess);
            _coProcess = null;
            if (clearTempSkillOnStop)
                _role.clearTempRepBaseSkill(this);
            CommonCode.Ex.log(" 图腾衣技能关闭 ", Color.yellow);
        }

        [SerializeField] bool clearTempSkillOnStop = false;
        void OnDestroy()
        {
            if (_destoryStop)
                stopAction(false);

            if (clearTempSkillOnStop)
                _role.clearTempRepBaseSkill(this);
        }

        bool checkCondition()
        {
            if (!checkUseCondition(null, false))
                return false;

            // With no condition components attached, checkUseCondition alone decides.
            if (_conditionCheckRoleList != null)
                foreach (var condition in _conditionCheckRoleList)
                    if (!condition.ICheckRoleCondition(_role, null))
                        return false;

            return true;
        }
    }
}
