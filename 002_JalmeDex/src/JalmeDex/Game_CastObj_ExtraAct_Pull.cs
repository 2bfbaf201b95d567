/*
 * When the skill has a pull value, a coroutine shows a range effect sized to the outer range that
 * follows this object. On each check interval it grabs opposing roles in the ring between the
 * skill radius and radius × (1 + pull) by force-freezing them into hitFly. Every frame, each held
 * role that is dead or outside the ring is dropped, and the rest are moved toward the centre and
 * get an on-target effect taken from a growing pool. Roles stop once they are inside the inner
 * radius and are then released. On destroy, end stops all effects and unfreezes every living held
 * role.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 投掷时拉向动作（当起始位置离释放者极近时会导致位置偏差，目前无可解）
    /// </summary>
    public class Game_CastObj_ExtraAct_Pull : MonoBehaviour, ICastObjExtraAction
    {
        /// <summary>
        /// Pooled target effects that are not in use are parked at this point.
        /// </summary>
        private readonly static Vector3 _outScreenPos = new Vector3(0, 1000, 0);
        
        /// <summary>
        /// Tolerance applied to the squared ranges in checkDis, not to the distance itself.
        /// </summary>
        private float _offset = 1f;  // 怪物向收缩范围再缩小一点的检查范围
        private float _pullSpeed = 5f;
        private float _checkInv = 1f;   // 对怪物的检查间隔
        [SerializeField] private RefGameObject _fxPfb;  // 扩散范围特效

        [SerializeField] private RefGameObject _fxOnTargetPfb;  // 命中在目标特效
        private List<Game_Role> _targetList = new List<Game_Role>(5);
        private List<Game_Fx> _fxOnTargetList = new List<Game_Fx>(5);
        private Game_Fx _fxOnCaster;        // 特效会随着投放者消失
        private Transform _casterTrans;
        /// <summary>
        /// Effect scale equals radius / 8, so an outer range of 4 gives 0.5.
        /// </summary>
        private const float _baseFxRadius = 8; // 特效缩放比为1时的基础半径

        private IEnumerator _coProcess;

        private Game_RoleSkill _skill;
        
        public eCastObjExtraAction IType()
        {
            return eCastObjExtraAction.init;
        }

        public void IExtraAction(Game_CastObj castObj, Game_Role target)
        {
            // Without a pull value, no coroutine starts.
            if(castObj.rSkill.rRunData.getProp(eRoleSkillPropType.pull) < 0.01f) return;
            StartCoroutine(_coProcess = coProcess(castObj.rCaster, castObj.rSkill));
        }

        private void end()
        {
            if (_fxOnCaster != null)
            {
                _fxOnCaster.end();
                _fxOnCaster = null;
            }

            foreach (Game_Fx fx in _fxOnTargetList)
            {
                if(fx == null) continue;
                fx.end();
            }

            foreach (Game_Role target in _targetList)
            {
                if(target == null || !target.rIsAlive) continue;
                target.freeze(_skill, eRoleFreezeType.forceEx, false, this);
            }
            
            _targetList.Clear();
            _fxOnTargetList.Clear();
        }

        private void OnDestroy()
        {
            end();
        }

        private void releaseFxOnCaster(float raidus)    //释放在释放者周围的扩散范围特效
        {
            Vector3 targetPos = Game_ExFunc.fitOnTerrain(_casterTrans.position);
            _fxOnCaster = Instantiate(_fxPfb.loaded, targetPos, Quaternion.identity).GetComponent<Game_Fx>();
            _fxOnCaster.transform.localScale = Vector3.one * raidus / _baseFxRadius;
        }

        private IEnumerator coProcess(Game_Role caster, Game_RoleSkill skill)
        {
            yield return null;

            float timeStamp = -1;
            // The pull centre is this object's transform, not the caster's.
            _casterTrans = transform;
            eLayer checkLayer = Game_ExFunc.getOppositeLayerE(caster);

            float radius = skill.rRunData.getProp(eRoleSkillPropType.radius);   // 受影响原范围
            // Example: radius 2 with pull 0.5 gives an outer range of 3.
            float outerRange = radius * (1 + skill.rRunData.getProp(eRoleSkillPropType.pull)); // 受影响范围扩大
            
            float sqInnerRange = radius * radius;
            float sqOuterRange = outerRange * outerRange;

            releaseFxOnCaster(outerRange); // 释放范围大小特效
            while (_casterTrans != null)
            {
                _fxOnCaster.transform.position = _casterTrans.position;  // 特效位置跟随释放者
                // All pooled effects are hidden first, and only the ones assigned below are moved
                // back onto targets.
                hideFx();   //隐藏目标身上特效
                int fxIndex = 0;
                // Reverse iteration keeps indices valid while entries are removed; null entries
                // are skipped but stay in the list.
                for(int i = _targetList.Count - 1; i > -1; i--)   // 将在怪物再推动，推动的同时进行先决条件检查
                {
                    Game_Role target = _targetList[i];
                    if(target == null) continue;
                    if(!target.rIsAlive)    //超标问题
                    {
                        _targetList.Remove(target);
                        continue;
                    }

                    if (!checkDis(target.rTrans.position, sqInnerRange, sqOuterRange))   //超出牵引范围
                    {
                        target.freeze(skill, eRoleFreezeType.forceEx, false, this);
                        _targetList.Remove(target);
                        continue;
                    }
                    
                    // fxIndex increases only for roles actually pulled, so effects 0 to n-1 are in
                    // use and the rest stay hidden.
                    pull(target, GetFx(target, fxIndex++));
                }

                // On a scan pass the loop does not yield, so the pull step above runs once more in
                // the same frame.
                if (timeStamp < 0)
                {
                    timeStamp = _checkInv;
                    findTarget(skill, checkLayer, outerRange, sqInnerRange, sqOuterRange);
                }
                else
                {
                    timeStamp -= Glb.rGameDTime;
                    yield return null;
                }
            }
        }

        private Game_Fx GetFx(Game_Role target, int index)
        {
            // The pool grows by one instance whenever more roles are held than effects exist.
            if(index >= _fxOnTargetList.Count)
            {
                Game_Fx fx = Instantiate(_fxOnTargetPfb.loaded, target.rHitPos, Quaternion.identity).GetComponent<Game_Fx>();
                _fxOnTargetList.Add(fx);
                return fx;
            }

            return _fxOnTargetList[index];
        }

        private void hideFx()
        {
            _fxOnTargetList.ForEach(fx => fx.transform.position = _outScreenPos);
        }

        private void findTarget(Game_RoleSkill skill, eLayer checkLayer, float radius, float sqInnerRange, float sqOuterRange)
        {
            Game_Role[] _list = skill.getTargetListByArea(checkLayer, radius, _casterTrans.position);
            if(_list == null || _list.Length == 0) return;

            foreach (Game_Role target in _list)
            {
                // Roles that are frozen by anything or already held are skipped.
                if(target == null || !target.rIsAlive || target.rFreezeStatus != eRoleFreezeType.none || _targetList.Contains(target)) continue;

                if (!checkDis(target.rTrans.position, sqInnerRange, sqOuterRange))    // 距离不够
                {
                    continue;
                }
                
                target.freeze(skill, eRoleFreezeType.forceEx, true, this);
                // The role is kept only if the freeze made this object its force affector.
                if (target.rForceAffector == this)  // 击飞认证
                {
                    _targetList.Add(target);
                    target.changeAni(target.getBaseAni(eAniTypeBase.hitFly), true);    // 进入hitfly
                }
            }
        }

        private bool checkDis(Vector3 pos, float sqInnerRange, float sqOuterRange)
        {
            Vector3 v = pos - _casterTrans.position;
            v.y = 0;
            float mag = v.sqrMagnitude;
            // The squared distance must lie between the squared ranges, widened by _offset. With
            // radius 2 and outer range 3, the bounds are 3 and 10, roughly 1.73 to 3.16 units.
            return mag > sqInnerRange - _offset && mag < sqOuterRange + _offset;
        }

        /// <summary>
        /// 1.设置特效位置 2.设置怪物朝向 3.移动怪物
        /// </summary>
        private void pull(Game_Role target, Game_Fx fx)
        {
            setFxDir(target.rHitPos, fx);
            move(target);
        }
        
        private void setFxDir(Vector3 pos, Game_Fx fx)
        {
            fx.transform.position = pos;
            // The effect points from the centre toward the role, on the horizontal plane.
            Vector3 toVecNor = pos - _casterTrans.position;
            toVecNor.y = 0;
            fx.setDir(toVecNor.normalized);
        }

        private void move(Game_Role target)
        {
            Vector3 targetPos = target.transform.position;
            Vector3 toVecNor = _casterTrans.position - targetPos;
            toVecNor.y = 0;
            toVecNor = toVecNor.normalized;

            float speed = _pullSpeed * Glb.rGameDTime;
            Vector3 resPos = targetPos + toVecNor.normalized * speed;
            // Roles whose fly height x is below 0.1 are treated as ground units and get terrain
            // and wall handling.
            if (target.rMisc._flyHeight.x < 0.1f) // 非飞行单位必须添加coll检查
            {
                resPos = Game_ExFunc.fitOnTerrain(resPos);
                if (!Game_ExFunc.checkStandPosValid(resPos))   //碰壁，退出本次移动
                {
                    // A blocked step slides along the wall from the blocked position; a null
                    // result skips this frame's move.
                    Tuple<Vector3, Vector3> info = Game_ExFunc.moveWithWall(resPos, toVecNor, speed);
                    if (info == null)
                    {
                        return;
                    }

                    resPos = info.Item1;
                }
            }

            target.transform.position = resPos;
        }
    }
}
