/*
 * Pulls enemy roles that stand in a ring around the caster toward the caster while a skill runs.
 * fire starts the coProcess coroutine on the start key and calls end on the end key. The coroutine
 * places an area effect sized to the outer ring. Each frame it drops targets that died or left the
 * ring and moves the rest one step inward, each with its own effect. Every _checkInv seconds it
 * searches for new targets and freezes them with forceEx. end and OnDestroy stop the coroutine,
 * unfreeze live targets and park or end the effects, which are kept in shared fields between
 * calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using CommonCode;

using UnityEngine;


namespace JalmeDex
{
    /// <summary>
    /// 拉扯
    /// </summary>
    public class Game_RoleSkillEvt_Pull : Game_RoleSkillEvt
    {
        [SerializeField]
        private string _keyOnStart;
        [SerializeField]
        private string _keyOnEnd;
        [SerializeField]
        private RefGameObject _fxPfb;
        [SerializeField]
        private RefGameObject _fxOnTargetPfb;

        private float _offset = 1.0f;

        //牵拽速度
        private float _pullSpeed = 5.0f;
        //检查间隔
        private float _checkInv = 1.0f;

        private List<Game_Role> _targetList = new List<Game_Role>(5);
        private Game_Fx _fxOnCaster = null;
        private List<Game_Fx> _fxOnTargetList = new List<Game_Fx>(5);

        private Transform _casterTrans = null;
        //技能动画协程
        private IEnumerator _coProcess = null;

        private Game_RoleSkill _skill = null;


        /// <summary>
        /// Appends both keys to _onKey, separated by spaces, next to whatever it already holds.
        /// </summary>
        private new void Awake()
        {
            _onKey += " " + _keyOnStart + " " + _keyOnEnd;
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // A skill whose pull property is below 0.01 ignores both keys, end included. The same
            // property later widens the outer ring in coProcess.
            if (skill.rRunData.getProp(eRoleSkillPropType.pull, true) < 0.01f)
                return;

            // The skill is stored so end can pass it to freeze when it releases targets.
            _skill = skill;

            if (key == _keyOnStart)
            {
                // The enumerator is kept so end can stop this exact coroutine.
                StartCoroutine(_coProcess = coProcess(role, skill));
            }
            else if (key == _keyOnEnd)
            {
                end();
            }
        }

        /// <summary>
        /// Ends the pull. It stops the coroutine and ends the caster effect. Each live target is
        /// released by calling freeze with false, and the list is emptied. Target effects are only
        /// moved off screen, so the next pull can reuse them.
        /// </summary>
        private void end()
        {
            if (_coProcess != null)
            {
                StopCoroutine(_coProcess);
                _coProcess = null;
            }

            if (_fxOnCaster != null)
            {
                _fxOnCaster.end();
                _fxOnCaster = null;
            }

            foreach (Game_Role role in _targetList)
            {
                if (role == null)
                    continue;

                // Dead targets are not released, which matches coProcess, where roles that died
                // are dropped without being unfrozen.
                if (!role.rIsAlive)
                    continue;

                role.freeze(_skill, eRoleFreezeType.forceEx, false, this);
            }
            _targetList.Clear();

            hideFx();
        }


        private void OnDestroy()
        {
            end();

            // Only here are the pooled target effects ended; end just hides them.
            foreach (Game_Fx fx in _fxOnTargetList)
            {
                if (fx == null)
                    continue;
                fx.end();
            }
            _fxOnTargetList.Clear();
        }


        /// <summary>
        /// Unused effects are parked at this height rather than disabled.
        /// </summary>
        private static readonly Vector3 _outScreenPos = new Vector3(0, 1000, 0);

        /// <summary>
        /// exec once when fx on caster start
        /// </summary>
        /// <param name="radius"></param>
        private void releaseFxOnCaster(float radius)
        {
            // Needs _casterTrans, which coProcess sets just before calling this. The effect radius
            // is the outer pull range.
            Vector3 pos = Game_ExFunc.fitOnTerrain(_casterTrans.position);
            _fxOnCaster = Game_ExFunc.instFxAOE(_fxPfb.loaded, radius, pos);
        }


        /// <summary>
        /// 协程处理过程
        /// </summary>
        /// <param name="caster"></param>
        /// <param name="skill"></param>
        /// <returns></returns>
        private IEnumerator coProcess(Game_Role caster, Game_RoleSkill skill)
        {
            // Waits one frame before reading the caster and skill data.
            yield return null;

            float timeStamp = -1;
            _casterTrans = caster.rTrans;
            eLayer checkLayer = Game_ExFunc.getOppositeLayerE(caster);
            float innerRange = skill.rRunData.getProp(eRoleSkillPropType.radius, true);
            // Example: radius 4 and pull 0.5 give an outer range of 6, so the squared bounds are
            // 16 and 36.
            float outerRange = innerRange * (1.0f + skill.rRunData.getProp(eRoleSkillPropType.pull, true));
            float sqInnerRange = innerRange * innerRange;
            float sqOuterRange = outerRange * outerRange;
            releaseFxOnCaster(outerRange);

            // The loop runs until the caster transform compares equal to null or end stops the
            // coroutine.
            while (_casterTrans != null)
            {
                _fxOnCaster.transform.position = _casterTrans.position;

                // All target effects are parked first. Pulled targets then claim them by index, so
                // spare effects stay hidden.
                hideFx();


                //job1: 牵拽中目标
                int count = 0;
                // Runs backward so that Remove does not shift entries not yet visited. findTarget
                // never adds a role twice, so Remove takes out this entry.
                for (int i = _targetList.Count - 1; i > -1; --i)
                {
                    Game_Role target = _targetList[i];
                    if (target == null)
                        continue;

                    if (!target.rIsAlive)
                    {
                        _targetList.Remove(target);
                        //由于能量被吸收而死亡，不冻结
                        continue;
                    }
                    else if (!checkDis(target.rTrans.position, sqInnerRange, sqOuterRange))
                    {
                        //解冻并清除
                        target.freeze(skill, eRoleFreezeType.forceEx, false, this);
                        _targetList.Remove(target);
                        continue;
                    }

                    // count gives each remaining target its own effect: the first target gets
                    // index 0, the next gets 1, and so on.
                    pull(target, GetFx(target, count++));
                }


                // timeStamp starts at -1, so the first pass searches at once. A search pass does
                // not yield, so the pull step runs once more in that same frame before the
                // countdown starts.
                if (timeStamp < 0)
                {
                    timeStamp = _checkInv;

                    //job2: 搜索目标[间隔搜索]
                    findTarget(skill, checkLayer, outerRange, sqInnerRange, sqOuterRange);
                }
                else
                {
                    // After a search the countdown runs from _checkInv until it drops below zero,
                    // so the next search comes slightly more than _checkInv later.
                    timeStamp -= Glb.rGameDTime;
                    yield return null;
                }
            }
        }

        /// <summary>
        /// 获取显示特效
        /// </summary>
        /// <param name="target"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private Game_Fx GetFx(Game_Role target, int index)
        {
            // count grows from 0 by one per target, so index is at most Count and a new effect is
            // made only when the pool is too small.
            if (index >= _fxOnTargetList.Count)
            {
                Game_Fx fx = Instantiate(_fxOnTargetPfb.loaded, target.rHitPos, Quaternion.identity).GetComponent<Game_Fx>();
                _fxOnTargetList.Add(fx);
                return fx;
            }

            return _fxOnTargetList[index];
        }

        private void hideFx()
        {
            _fxOnTargetList.ForEach(fx => { fx.transform.position = _outScreenPos; });
        }

        /// <summary>
        /// 搜索目标
        /// </summary>
        /// <param name="skill"></param>
        /// <param name="checkLayer"></param>
        /// <param name="radius"></param>
        /// <param name="sqInnerRange"></param>
        /// <param name="sqOuterRange"></param>
        private void findTarget(Game_RoleSkill skill, eLayer checkLayer, float radius, float sqInnerRange, float sqOuterRange)
        {
            // Candidates are gathered in the full outer circle; checkDis then keeps only those in
            // the ring.
            Game_Role[] targets = skill.getTargetListByArea(checkLayer, radius, _casterTrans.position);
            if (targets == null || targets.Length == 0)
                return;

            foreach (Game_Role target in targets)
            {
                if (target == null)
                    continue;

                if (!target.rIsAlive)
                    continue;

                // This check keeps any role from being tracked twice.
                if (_targetList.Contains(target))
                    continue;

                //已经被击飞或已冻结的目标不受影响
                if (target.rFreezeStatus != eRoleFreezeType.none)
                    continue;

                if (!checkDis(target.rTrans.position, sqInnerRange, sqOuterRange))
                    continue;

                // After freezing, the role is tracked only if its rForceAffector is this
                // component.
                target.freeze(skill, eRoleFreezeType.forceEx, true, this);
                if (target.rForceAffector != (this))
                    continue;

                _targetList.Add(target);
                // Tracked targets play their base hitFly animation for the whole pull.
                target.changeAni(target.getBaseAni(eAniTypeBase.hitFly), true, true);
            }

        }


        /// <summary>
        /// 检测距离
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="sqInnerRange"></param>
        /// <param name="sqOuterRange"></param>
        /// <returns></returns>
        private bool checkDis(Vector3 pos, float sqInnerRange, float sqOuterRange)
        {
            // Distance is measured in the horizontal plane only.
            Vector3 diff = pos - _casterTrans.position;
            diff.y = 0;
            float sqMag = diff.sqrMagnitude;

            // _offset widens the squared bounds, not the radii. With radii 4 and 6 the test passes
            // when the squared distance is between 15 and 37, that is, roughly between 3.87 and
            // 6.08 units. A target pulled inside the inner edge fails this test and coProcess
            // releases it.
            return (sqMag > (sqInnerRange - _offset)) && (sqMag < (sqOuterRange + _offset));
        }

        /// <summary>
        /// 牵拽
        /// </summary>
        /// <param name="target"></param>
        /// <param name="fx"></param>
        private void pull(Game_Role target, Game_Fx fx)
        {
            setFxDir(target.rHitPos, fx);
            move(target);
        }

        /// <summary>
        /// 设置特效朝向
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="fx"></param>
        private void setFxDir(Vector3 pos, Game_Fx fx)
        {
            fx.transform.position = pos;

            // The effect points horizontally away from the caster, toward the target.
            Vector3 diff = pos - _casterTrans.position;
            diff.y = 0;
            fx.setDir(diff.normalized);
        }

        /// <summary>
        /// 单帧移动
        /// </summary>
        /// <param name="target"></param>
        private void move(Game_Role target)
        {
            Vector3 pos = target.transform.position;
            Vector3 dir = _casterTrans.position - pos;
            dir.y = 0;
            dir = dir.normalized;
            // Example: speed 5 and a delta of 0.02 move the target 0.1 units toward the caster.
            float dTime = _pullSpeed * Glb.rGameDTime;
            Vector3 posNew = pos + dir.normalized * dTime;

            // Only roles whose _flyHeight.x is below 0.1 are snapped to terrain and checked
            // against walls. Other roles move flat at their current height.
            if (target.rMisc._flyHeight.x < 0.1f)
            {
                //通过地表高度与位置对齐
                posNew = Game_ExFunc.fitOnTerrain(posNew);

                //通过预寻找回避障碍位置超过当前移动力
                if (!Game_ExFunc.checkStandPosValid(posNew))
                {
                    //只检查路径，如果还有路径则允许在墙体位置贴紧移动
                    Tuple<Vector3, Vector3> tuple = Game_ExFunc.moveWithWall(posNew, dir, dTime);
                    // If moveWithWall returns null, the target stays where it is this frame.
                    if (tuple == null)
                        return;

                    //路径可行则校正整体移动方向,保证角色在允许移动的方位
                    posNew = tuple.Item1;
                }
            }

            target.transform.position = posNew;
        }
    }
}
