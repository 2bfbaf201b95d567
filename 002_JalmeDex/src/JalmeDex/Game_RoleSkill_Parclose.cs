/*
 * Runs a held pincer skill. After the start clip, the role moves every frame while mana drains. At
 * intervals a box cast along the pincer bar grabs enemies, which are pinned to anchor objects
 * parented to the pincer effect so they travel with it. checkTarget, bindPosObj and addInTimeDic
 * fill _targetDic and _timeDic, and reflashTargetPosition snaps the held targets to their anchors
 * each frame. releaseTarget unfreezes, re-grounds and damages them. Grabbing waits until createFx
 * has built the pincer effect during the start clip, and a cancel through stopAction releases
 * targets without damage.
 */
using UnityEngine;
using CommonCode;
using System.Collections.Generic;
using System.Collections;
using static CommonCode.Ex;

namespace JalmeDex
{
    /// <summary>
    /// 闭合技能
    /// </summary>
    public class Game_RoleSkill_Parclose : Game_RoleSkill_PressBase
    {
        /// <summary>
        /// Start-effect prefab; createFx instantiates it only when its loaded reference is set, and
        /// the loop moves the instance to the pincer position every frame.
        /// </summary>
        [Header("------")]
        [SerializeField]
        private RefGameObject _startFxPfb;
        /// <summary>
        /// Pincer-bar prefab; its instance is the origin of the box cast and the parent of every
        /// grab anchor.
        /// </summary>
        [SerializeField]
        private RefGameObject _parcloseFxPfb;
        /// <summary>
        /// 触地特效
        /// </summary>
        [SerializeField]
        private RefGameObject _hitGroudFxPfb;
        /// <summary>
        /// 额外伤害系数，命中多个目标后额外伤害乘以该系数
        /// </summary>
        [SerializeField]
        private float _extraDamage_x = 0.2f;
        /// <summary>
        /// 临时目标数据
        /// </summary>
        private Dictionary<Game_Role, Transform> _targetDic = new Dictionary<Game_Role, Transform>();
        /// <summary>
        /// _waitTime value at the moment each target was grabbed, used by calculateForceDamage_x to
        /// scale crush damage by how long the target was held.
        /// </summary>
        private Dictionary<Game_Role, float> _timeDic = new Dictionary<Game_Role, float>();
        /// <summary>
        /// Destroyed in releaseTarget, which also removes the anchor objects parented to it.
        /// </summary>
        private Game_Fx _parcloseFx;
        private Game_Fx _startFx;
        /// <summary>
        /// 钳子特效位置对象
        /// </summary>
        private Transform _parcloseFxTrans;
        /// <summary>
        /// 钳子长度一半
        /// </summary>
        private float _lengthHalf = 2f; // 基础长度的一半
        private const float _baseLengthHalf = 2f;
        /// <summary>
        /// 钳子宽度一半
        /// </summary>
        private const float _widthHalf = 0.15f;

        [Header("-audio-")]
        [SerializeField]
        private Game_RoleAudio _sndGetTarget;

        // 角色钳子方向点
        private const float _disFromRole = 1.3f;
        /// <summary>
        /// 模型移动偏移
        /// </summary>
        private const float _offset = 1f;
        /// <summary>
        /// 强制伤害系数，每秒挤压伤害
        /// </summary>
        private float _forceDamage_x;
        private GameObject checkPosLeft;
        private GameObject checkPosRight;

        /// <summary>
        /// The steps run in this order: start clip, grab-and-move loop, end clip, release, stop.
        /// </summary>
        public override IEnumerator coAction(Game_Role target)
        {
            openInput();

            // The loop below runs while this stays true, and it also ends when a frame's mana
            // cannot be paid.
            _keepAction = true;
            // Half the bar length; it sets the sweep span in checkTarget and the effect scale in
            // createFx.
            _lengthHalf = Ex.getProp(rRunData, eRoleSkillPropType.radius, true);
            // Crush coefficient per second held; values below 0.001 give no crush bonus.
            _forceDamage_x = Ex.getProp(rRunData, eRoleSkillPropType.forceDamage_x, true);
            setSkillSpeed();

            //触发技能开始事件
            fireEvts("press", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "press");

            // 播放开始动作
            if (CommonCode.Ex.isNotNull(_clipStart))
            {
                // Only the "ji_fang" key creates the pincer effect, so a start clip without that
                // key leaves _parcloseFxTrans null and nothing is grabbed.
                float clip_dur = playAniWithEvts(_role, _clipStart, null, (key) =>
                {
                    if (key == "ji_fang")
                    {
                        createFx();
                    }
                });
                yield return new WaitForSeconds(clip_dur);
            }

            // releaseTarget clears _targetDic but not _timeDic, so both are emptied here before a
            // new grab phase.
            _targetDic.Clear();
            _timeDic.Clear();

            // 播放移动动作
            playMoveAni();

            // 检测法术间隔
            float checkStamp = -1f;
            // Time base for grab stamps and crush damage, counted in game delta time from the
            // start of the loop.
            _waitTime = 0f;
            // 执行法术
            while (_keepAction) // 执行动作保持下去
            {
                // checkStamp starts at -1, so the first frame checks at once and later checks come
                // every _checkInv seconds. For example, with _checkInv 0.1 and 0.016 s frames, 0.1
                // goes below zero after seven decrements, so a check runs every seventh frame.
                if (checkStamp < 0f)
                {
                    checkStamp = _checkInv;
                    checkTarget();
                }

                // Mana for this frame's duration is tested before it is paid; a failed test ends
                // the hold, but the end clip and release still follow.
                if (!isManaOk(Glb.rGameDTime))
                {
                    break;
                }

                costMana(Glb.rGameDTime);

                move();

                // 获取特效位置信息
                if (_parcloseFxTrans != null)
                {
                    // The bar sits _disFromRole + _widthHalf = 1.45 units ahead of the role along
                    // its current facing.
                    _parcloseFxTrans.position = getParclosePos(_role.rTrans.position, _role.rwDir);
                    if (_startFx)
                    {
                        _startFx.rTrans.position = _parcloseFxTrans.position;
                    }
                    // The effect's local x axis is kept along the facing, and checkTarget uses
                    // this rotation for its box cast.
                    _parcloseFxTrans.right = _role.rwDir;


                    // Anchors moved with their parent effect, so this snap drags the pinned
                    // targets along.
                    reflashTargetPosition();
                }

                _waitTime += Glb.rGameDTime;
                checkStamp -= Glb.rGameDTime;
                yield return null;
            }

            // 播放扫地技能
            if (CommonCode.Ex.isNotNull(_clipEnd))
            {
                // The "ji_cf" key of the end clip spawns the ground-hit effect at the
                // terrain-fitted pincer point.
                float clip_dur = playAniWithEvts(_role, _clipEnd, null, (key) =>
                {
                    if (key == "ji_cf")
                    {
                        GameObject hitGround = Game_ExFunc.instFx(getRepFx(_hitGroudFxPfb).loaded, Game_ExFunc.fitOnTerrain(getParclosePos(_role.rTrans.position, _role.rwDir)),  1f, null);
                        // Release happens on the end clip's event key; a missing key or end
                        // clip leaves targets held until the release below.
                        releaseTarget(false);
                    }
                });
                yield return new WaitForSeconds(clip_dur);
            }

            // When "ji_cf" already released the targets, _targetDic is empty here and no target is
            // hit twice.
            releaseTarget(false);

            // A normal stop passes false, so stopAction does not release again.
            stopAction(false);
        }
        /// <summary>
        /// Runs every frame while the effect exists; dead or destroyed targets are skipped rather
        /// than removed.
        /// </summary>
        private void reflashTargetPosition()
        {
            foreach (var target in _targetDic.Keys)
            {
                if (target == null)
                    continue;
                if (!target.rIsAlive)
                    continue;
                target.rTrans.position = _targetDic[target].position;
            }
        }
        /// <summary>
        /// 检测钳子位置是否合法
        /// </summary>
        /// <param name="moveLen"></param>
        /// <returns>0-不可移动；1-不需要处理墙面；2-处理墙面可移动；</returns>
        private int checkParclosePosValid(float moveLen, out Vector3 dir)
        {
            dir = Vector3.zero;
            Vector3 orgPos = _role.rTrans.position; // 原始位置
            Vector3 parclosePos = getParclosePos(orgPos); // 钳子的位置点
            Vector3 corner_left = getLeftCornerPoint(parclosePos); // 过钳子长度的一半
            Vector3 corner_right = getRightCornerPoint(parclosePos); // 过钳子长度的一半

            Vector3 targetPos_left = corner_left + _role.rwDir * moveLen; // 假设移动后点
            Vector3 targetPos_right = corner_right + _role.rwDir * moveLen; // 假设移动后点
            bool isleftValid = Game_ExFunc.checkStandPosValid(Game_ExFunc.fitOnTerrain(targetPos_left));
            bool isRightValid = Game_ExFunc.checkStandPosValid(Game_ExFunc.fitOnTerrain(targetPos_right));
            if (!isleftValid && !isRightValid)
            {
                // 左侧和右侧都不合法，直接终止移动
                return 0;
            }
            else if (isleftValid && isRightValid)
            {
                // 均合法，直接移动
                return 1;
            }
            else
            {
                // 检测墙壁
                var ituple = Game_ExFunc.moveWithWall(isleftValid ? corner_right : corner_left, _role.rwDir, moveLen);
                if (ituple == null)
                {
                    return 0;
                }

                dir = ituple.Item2;
                orgPos = V3_add(_role.rTrans.position, dir * moveLen);
                parclosePos = getParclosePos(orgPos);
                // 合法性检查
                if (!Game_ExFunc.checkStandPosValid(Game_ExFunc.fitOnTerrain(isleftValid ? getLeftCornerPoint(parclosePos) : getRightCornerPoint(parclosePos))))
                {
                    return 0;
                }
                return 2;
            }
        }
        /// <summary>
        /// 获取钳子的位置点
        /// </summary>
        /// <param name="resPos"></param>
        /// <returns></returns>
        private Vector3 getParclosePos(Vector3 resPos)
        {
            return V3_add(resPos, V3_multi(_role.rwDir, _disFromRole + _widthHalf));
        }
        /// <summary>
        /// 获取钳子的位置点
        /// </summary>
        /// <param name="resPos"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        private Vector3 getParclosePos(Vector3 resPos, Vector3 dir)
        {
            // Example: a role at (0,0,0) facing (1,0,0) gives a pincer point of (1.45,0,0).
            return V3_add(resPos, V3_multi(dir, _disFromRole + _widthHalf));
        }
        /// <summary>
        /// 获取左角点
        /// </summary>
        /// <param name="parclosePos"></param>
        /// <returns></returns>
        private Vector3 getLeftCornerPoint(Vector3 parclosePos)
        {
            Vector3 leftDir = CommonCode.Ex.rotateY(_role.rwDir, 90); // 垂直
            return V3_add(parclosePos, V3_multi(_role.rwDir, _widthHalf + _offset), V3_multi(leftDir, _lengthHalf));
        }
        /// <summary>
        /// 获取右角点
        /// </summary>
        /// <param name="parclosePos"></param>
        /// <returns></returns>
        private Vector3 getRightCornerPoint(Vector3 parclosePos)
        {
            Vector3 rightDir = -CommonCode.Ex.rotateY(_role.rwDir, 90); // 垂直
            return V3_add(parclosePos, V3_multi(_role.rwDir, _widthHalf + _offset), V3_multi(rightDir, _lengthHalf));
        }

        /// <summary>
        /// 检测目标
        /// </summary>
        private void checkTarget()
        {
            // Nothing can be grabbed before createFx has run.
            if (_parcloseFxTrans == null)
            {
                return;
            }
            // 根据旋转角度计算外围角
            Vector3 pos = _parcloseFxTrans.position;
            // rightDir is the facing turned 90° about Y. The cast starts _lengthHalf along it and
            // sweeps 2×_lengthHalf back the other way, so with _lengthHalf 2 it covers 4 units end
            // to end.
            Vector3 rightDir = CommonCode.Ex.rotateY(_role.rwDir, 90);
            Vector3 dirLeft = V3_add(pos, V3_multi(rightDir, _lengthHalf));
            LayerMask oppoLayer = Game_ExFunc.getOppositeLayer(_role);
            // The half extents (0.075, 8, 0.075) make a thin box that reaches 8 units above and
            // below the bar, and only layers opposite to the role are hit.
            var hitRes = Physics.BoxCastAll(dirLeft, new Vector3(_widthHalf * 0.5f, 8f, _widthHalf * 0.5f), -rightDir, _parcloseFxTrans.rotation, _lengthHalf * 2f, oppoLayer);
            if (hitRes.Length < 0)
            {
                return;
            }

            // BoxCastAll returns an empty array when nothing is hit, and then this loop does
            // nothing.
            foreach (var item in hitRes)
            {
                Game_Role hitOne = item.collider.GetComponent<Game_Role>();
                // The base check runs first. checkCondition then freezes the target as a side
                // effect and rejects targets already held, so each role is grabbed at most once
                // per release.
                if (defCheckCondition(hitOne) && checkCondition(hitOne))
                {
                    Ex.fmod_play(_sndGetTarget, _role);
                    bindPosObj(hitOne);
                    addInTimeDic(hitOne);
                }
            }
        }
        /// <summary>
        /// 绑定位置对象
        /// </summary>
        /// <param name="hitOne"></param>
        private void bindPosObj(Game_Role hitOne)
        {
            // The anchor is placed at the target's current spot and parented to _parcloseFx, so
            // the target keeps its offset from the bar while the bar moves.
            hitOne.changeAni(hitOne.getBaseAni(eAniTypeBase.hitFly),  true, true);
            GameObject posObj = new GameObject();
            posObj.transform.position = hitOne.transform.position;
            posObj.transform.parent = _parcloseFx.gameObject.transform;
            _targetDic[hitOne] = posObj.transform;
        }
        /// <summary>
        /// 添加到时间列表
        /// </summary>
        /// <param name="target"></param>
        private void addInTimeDic(Game_Role target)
        {
            // Stores the grab time; an existing entry is overwritten with the newer time.
            float curTime = _waitTime;
            float stamp = 0;
            if (_timeDic.TryGetValue(target, out stamp))
            {
                _timeDic[target] = curTime;
                return;
            }

            _timeDic.Add(target, curTime);
        }
        /// <summary>
        /// 根据时间序列
        /// </summary>
        /// <param name="target"></param>
        /// <param name="startTime"></param>
        /// <returns></returns>
        private float calculateForceDamage_x(Game_Role target, float startTime)
        {
            // The result is coefficient × seconds held, capped by the global maximum. For example,
            // 0.5 per second, grabbed at 1.0 and released at 3.0, gives 1.0 before the cap.
            if (_forceDamage_x < 0.001f)
            {
                return 0f;
            }

            float curTime = _waitTime;
            float offset_time = curTime - startTime;

            float res = CommonCode.Ex.min(_forceDamage_x * offset_time, Vals.Inst._exVals._forceDamage_xMax);
            return res;
        }
        /// <summary>
        /// 检测钳子碰到的目标是否合法
        /// </summary>
        /// <param name="hitOne"></param>
        /// <returns></returns>
        private bool checkCondition(Game_Role hitOne)
        {
            // The freeze is attempted first, and the target counts as grabbed only if this skill
            // then is its force affector; a role held by another affector is refused.
            if (hitOne == null)
                return false;
            if (!hitOne.rIsAlive)
                return false;
            if (_targetDic.ContainsKey(hitOne))
                return false;

            hitOne.freeze(this, eRoleFreezeType.forceEx, true, this);
            if (hitOne.rForceAffector != this)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 创建收钳子的特效
        /// </summary>
        private void createFx()
        {
            // 触发收钳子特效
            Vector3 parclosePos = V3_add(_role.rTrans.position, V3_multi(_role.rwDir, _disFromRole + _widthHalf));
            // parclosePos matches getParclosePos with the current facing.
            if (_startFxPfb.loaded)
            {
                _startFx = Instantiate(getRepFx(_startFxPfb).loaded, parclosePos, Quaternion.identity).GetComponent<Game_Fx>();
            }

            GameObject holder = Instantiate(getRepFx(_parcloseFxPfb).loaded, parclosePos, Quaternion.identity);
            _parcloseFxTrans = holder.transform;
            _parcloseFxTrans.right = _role.rwDir;
            var localScale = holder.transform.localScale;
            // The bar's scale grows linearly with _lengthHalf. For example, a prefab z scale of 1
            // with _lengthHalf 2 gives len 1 and a scale of (0.5, y, 1), and _lengthHalf 4 gives
            // (1, y, 2).
            var len = localScale.z * _lengthHalf / 2;
            _parcloseFxTrans.localScale = new Vector3(len / 2, localScale.y, len);
            _parcloseFx = holder.GetComponent<Game_Fx>();
        }

        /// <summary>
        /// 释放绑定的所有目标
        /// </summary>
        private void releaseTarget(bool isCancel)
        {
            // damage_x depends only on how many targets are held. The bonus is 0.2 for each target
            // beyond the first, so three targets give 0.4 and a single target gives 0.
            float damage_x = getOverlapDamage(_targetDic.Count);
            float extarDmage = (_targetDic.Count - 1) * _extraDamage_x;
            foreach (var target in _targetDic.Keys)
            {
                if (target == null)
                    continue;
                if (!target.rIsAlive)
                    continue;

                // Unfreezing comes before repositioning and damage so each target is no longer
                // pinned when hit.
                target.freeze(this, eRoleFreezeType.forceEx, false, this);

                // A target dragged onto ground that is not standable is moved to the blocked point
                // on the line from the role to it, and then its grid cell is refreshed.
                Vector3 valedPos1 = Game_ExFunc.fitOnTerrain(target.rTrans.position);
                if (!Game_ExFunc.checkStandPosValid(valedPos1))
                {
                    Vector3 pos_block = Game_ExFunc.findLineBlockedPos(_role.rTrans.position, target.rTrans.position, 1f);

                    target.rTrans.position = pos_block;
                    target.updateGrid();
                }

                // A cancel still unfreezes and repositions targets but deals no damage.
                if (!isCancel)
                {
                    float forceDamage_x = calculateForceDamage_x(target, _timeDic[target]);
                    // Each target's crush bonus is added only to its own damage.
                    float targetDmage = extarDmage + forceDamage_x;
                    // 释放技能
                    clearDynamicVal();
                    addDynamicVal(eRoleSkillPropType.damage_x, targetDmage);
                    Game_RoleSkill.onHit(_role, target, this, damage_x);
                }
            }

            // Destroying the pincer effect also removes every anchor child.
            _targetDic.Clear();
            if (_parcloseFxTrans != null)
            {
                Ex_GameObject.safeDestory(_parcloseFx.gameObject);
            }
        }
        /// <summary>
        /// Only a cancel releases the targets here, with no damage; on a normal end the coroutine
        /// has already released them.
        /// </summary>
        public override void stopAction(bool isCancel)
        {
            if (isCancel)
            {
                releaseTarget(isCancel);
            }

            base.stopAction(isCancel);
        }
    }
}
