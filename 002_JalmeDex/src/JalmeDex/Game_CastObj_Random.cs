/*
 * A cast object that wanders: it flies straight for a random distance, turns by a random angle
 * clamped to ±60°, and repeats until _flyTime runs out, then shrinks to zero over 0.5 s and
 * destroys itself. onInit works out the split, size and pierce settings and starts coRandomMove.
 * It passes a hit callback that the coroutine calls once per step with the step length, heading
 * and elapsed time. Blocked steps slide along walls or turn back. _hitList stores when each role
 * was last hit, so a role is struck again only after _checkTime seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using Random = System.Random;


#region 被弃用

namespace JalmeDex
{
    public class Game_CastObj_Random : Game_CastObj
    {
        //发射器判断时间
        [SerializeField] private float _checkTime = 1;
        
        [SerializeField] private float _flyTime;

        [SerializeField] private float _flySpeed;
        
        [SerializeField] private ValMinMax _moveDisInv;
        
        [SerializeField] private ValMinMax _angleInv;

        [SerializeField] private float _checkSize = 0.2f;

        /// <summary>
        /// Blocked tries allowed in a row; the counter resets after every step that moves.
        /// </summary>
        private const int _limitCountMeetWall = 5;
        
        /// <summary>
        /// Role instance ID mapped to the elapsed fly time of its last hit.
        /// </summary>
        private Dictionary<int, float> _hitList = new(8);

        /// <summary>
        /// Speed multiplier, 1 + the skill's speed_x prop.
        /// </summary>
        private float _speedX = 1f;

        public override void onInit()
        {
            // Initial heading comes from exData slot 0 (default up); slot 1 is a role that is
            // never hit.
            rTrans.right = _exData.getVal(0, Vector3.up);
            Game_Role skipRole = _exData.getVal<Game_Role>(1, null);
            float speed_x = Ex.getProp(_skill.rRunData, eRoleSkillPropType.speed_x);
            
            bool divide = false;
            if (Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.divide) > 0 && skipRole != null)
            {
                divide = true;
            }

            float size = Ex.getProp(_skill.rRunData, eRoleSkillPropType.size);
            float checkSize = _checkSize * (1 + size);
            // A split copy (divide prop plus a skipRole) gets a scaled hit size and scale, and
            // pierce 0, so its first hit that lowers pierce ends it.
            if (divide)
            {
                checkSize *= Vals.Inst._exVals._divideCheckSize;
            }
            float scale = 1 + size;
            if (divide)
            {
                scale *= Vals.Inst._exVals._divideScale;
            }

            _trans.localScale *= scale;
            
            rwCurPierce = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.pierce);
            
            if (divide)
            {
                rwCurPierce = 0;
            }
            int targetLayer;
            if (_caster.gameObject.layer != Ex.toInt(eLayer.team_0))
            {
                targetLayer = Ex.toFlag(eLayer.team_0);
            }
            else
            {
                targetLayer = Ex.toFlag(eLayer.team_1);
            }

            CommonCode.Ex.toBit(eLayer.scene);
            
            //速度X
            _speedX = 1 + Ex.getProp(rSkill.rRunData, eRoleSkillPropType.speed_x);
            
            eLayer layer = Game_ExFunc.getOppositeLayerE(_caster);

            // Declared before it is assigned so the callback can stop its own coroutine.
            IEnumerator tempRandomMove = null;
            tempRandomMove = coRandomMove((flyLen, dir, moveTime) =>
            {
                Game_Role[] arr = _skill.getTargetListByForward(layer, _trans.position, checkSize, dir, flyLen);
                if (arr.Length == 0)
                {
                    return;
                }
                foreach (Game_Role hitOne in arr)
                {
                    if (hitOne == null || !hitOne.rIsAlive) continue;
                    //剔除自身
                    if (hitOne == skipRole) continue;
                    int hitOneId = hitOne.GetInstanceID();
                    float hitTime = _hitList.getVal(hitOneId, -1);
                    // Example with _checkTime 1: after a hit at 0.4 s, a contact at 1.2 s is
                    // skipped (0.8 < 1) and one at 1.5 s hits. A first hit at exactly 0 is stored
                    // but does not block, since only times above 0 count.
                    if (hitTime > 0 && moveTime - hitTime < _checkTime) continue;
                    _hitList[hitOneId] = moveTime;
                    onHit(this, rTrans.position, hitOne);
                    if (rIsNewHitFrame)
                    {
                        rwCurPierce--;
                        lastHitFrame = Time.frameCount;
                    }
                    if (rwCurPierce < 0)
                    {
                        // When pierce is spent, movement stops at once and onEnd runs without the
                        // shrink-out.
                        if(tempRandomMove != null)
                        {
                            StopCoroutine(tempRandomMove);
                        }
                        onEnd(this, _trans.position);
                        return;
                    }
                }
            });
            
            StartCoroutine(tempRandomMove);
        }

        private IEnumerator coRandomMove(Action<float, Vector3, float> attackFun)
        {
            float time = _flyTime;
            // Starting height is kept and re-applied to every step.
            float flyHeight = _trans.position.y;
            int countMeetWall = 0;
            float moveDis = _moveDisInv.RandVal;
            float flyLen;
            Vector3 nextPos = Vector3.zero;
            Tuple<Vector3, Vector3> movePos = null;
            while (time > 0)
            {
                moveDis = _moveDisInv.RandVal;
                // Each frame takes flyLen off the remaining distance, so the last step may
                // overshoot the rolled distance.
                while (moveDis > 0)
                {
                    flyLen = _flySpeed * Glb.rGameDTime * _speedX;
                    nextPos = _trans.position + rTrans.right * flyLen;
                    if (!Game_ExFunc.checkStandPosValid(nextPos))
                    {
                        // moveWithWall returns a slid position and heading, or null when no slide
                        // exists. In that case the heading reverses and the loop retries in the
                        // same frame without yielding. After five failures in a row the object is
                        // destroyed.
                        movePos = Game_ExFunc.moveWithWall(_trans.position, rTrans.right, flyLen);
                        if (movePos == null)
                        {
                            //控制尝试次数，避免堵塞卡死
                            if (++countMeetWall == _limitCountMeetWall)
                            {
                                Game_ExFunc.tryDestroyFx(gameObject);
                                yield break;
                            }
                            rTrans.right = -rTrans.right;
                            continue;
                        }
                        nextPos = movePos.Item1;
                        rTrans.right = movePos.Item2;
                    }
                    attackFun(flyLen, rTrans.right, _flyTime - time);
                    nextPos.y = flyHeight;
                    _trans.position = nextPos;
                    moveDis -= flyLen;
                    time -= Glb.rGameDTime;
                    countMeetWall = 0;
                    yield return null;
                }
                float angle = _angleInv.RandVal;
                // Example: a roll of -80 becomes -60, and 45 is kept.
                angle = angle < 0 ? CommonCode.Ex.max(angle, -60) : CommonCode.Ex.min(angle, 60);
                rTrans.right = CommonCode.Ex.rotateY(rTrans.right, angle);
            }
            _trans.DOScale(Vector3.zero, 0.5f).OnComplete(() =>
            {
                Game_ExFunc.tryDestroyFx(gameObject);
            });
        }

        /// <summary>
        /// Clears the hit times, coroutines and transform tweens when the object is disabled.
        /// </summary>
        private void OnDisable()
        {
            _hitList.Clear();
            StopAllCoroutines();
            transform.DOKill();
        }
    }
}
#endregion
