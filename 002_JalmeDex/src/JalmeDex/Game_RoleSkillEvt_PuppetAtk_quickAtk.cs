/*
 * Puppet attack that dashes through a target again and again, striking as it passes, then moves on
 * to another unhit enemy each time. coAtk sets the hit count first. For each hit it builds a line
 * through the target, times the dash with playAtkAni, and deals the hit when the puppet's progress
 * reaches the target's share of that line. findNewTarget and getPuppet share the per-puppet hit
 * set in _targetSetDic; the set is cleared when a puppet is reused, and once more when only
 * already-hit enemies remain.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_PuppetAtk_quickAtk : Game_RoleSkillEvt_PuppetAtk
    {
        /// <summary>
        /// Base number of hits; the repeat property scales it up but never lowers it.
        /// </summary>
        [SerializeField] private int _maxHitNum;
        [SerializeField] private float _moveSpeed = 100f;
        [SerializeField] private Game_RoleSkillEvt_ClipList[] _clipList;
        /// <summary>
        /// Hit count of the current attack, set in coAtk and read by playAtkAni to spot the first
        /// hit and the single-hit case.
        /// </summary>
        private int _hitNum = 0;
        /// <summary>
        /// Distance from the target where the puppet first appears, and how far past the target
        /// each dash ends.
        /// </summary>
        private const float _moveDistance=4f;
        /// <summary>
        /// Floor, in seconds, on the time of very short dashes.
        /// </summary>
        private const float _moveMinTime = 0.01f;
        private const float _hitStopTime = 0.1f;
        /// <summary>
        /// Instance IDs each puppet has hit in its current attack; an entry is made on
        /// instantiation and cleared on reuse.
        /// </summary>
        private Dictionary<GameObject, HashSet<int>> _targetSetDic = new Dictionary<GameObject, HashSet<int>>();
        
        protected override void searchTarget()
        {
            base.searchTarget();
            
            // Walks backwards so that RemoveAt does not skip entries.
            for (int i = _targetList.Count-1; i >=0; i--)
            {
                if (!Game_ExFunc.checkStandPosValid(_targetList[i].rTrans.position))
                {
                    _targetList.RemoveAt(i);
                }
            }
        }
        protected override GameObject getPuppet()
        {
            GameObject retObj = null;
            while (retObj == null && _puppetPool.Count > 0)
            {
                retObj = _puppetPool.Pop();
            }

            if (retObj != null)
            {
                retObj.SetActive(true);
                _targetSetDic[retObj].Clear();
                return retObj;
            }

            retObj = Object.Instantiate(_pfbPuppt.loaded, Vector3.zero, Quaternion.identity);
            _puppetList.Add(retObj);
            _targetSetDic.Add(retObj,new HashSet<int>());
            return retObj;
        }

        protected override IEnumerator coAtk(GameObject puppet, Game_Role target)
        {
            // Example: _maxHitNum 3 with repeat 0.5 gives (int)4.5 = 4 hits; a negative repeat
            // would give fewer, so the count is raised back to 3.
            _hitNum = (int)(_maxHitNum * (1 + _skill.rRunData.getProp(eRoleSkillPropType.repeat)));
            if (_hitNum < _maxHitNum)
            {
                _hitNum = _maxHitNum;
            }
            var puppetPos = setPos(target);
            puppet.transform.position = puppetPos;
            _targetSetDic[puppet].Add(target.GetInstanceID());
            var ani = puppet.GetComponent<SkeletonAnimation>();
            SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(_pfbFxSmoke, puppetPos);
            yield return new WaitForSeconds(playNormalAni(ani,_clipStart));
            
            int hitNumStamp = _hitNum;
            while (hitNumStamp>0 && target != null)
            {
                //更新目标攻击方向
                reCalDir(puppet.transform.position,target.rTrans.position);

                //预移动终点，根据攻击方向预移动终点
                var startPos = puppet.transform.position;
                var targetPos = target.rTrans.position;
                // The end point lies _moveDistance past the target along the attack direction, so
                // the puppet dashes right through it.
                var endPos = getEndPosition(targetPos, _puppetDir);
                // Horizontal length of the whole dash; at the default _moveSpeed of 100, an 8-unit
                // dash gives 0.08 s below, never less than _moveMinTime.
                var moveDis = getDis(startPos, endPos);

                //移动时间限制下限
                var moveMinTime = (moveDis / _moveSpeed).max(_moveMinTime);

                //播放移动动画
                var moveTime = playAtkAni(ani,target,hitNumStamp,moveMinTime);
                
                //真实移动距离
                var realMoveDis = getDis(startPos, targetPos);

                //计算与目标接近时机
                var disRate = (realMoveDis / moveDis).min(0.9f);

                //打击特效检测
                bool completeHit = false;
                
                //移动计时
                float stampTime = 0f;
                // The hit fires once percent passes disRate, the target's share of the dash.
                // Starting 4 units before the target with the end 4 units beyond gives 4 / 8 =
                // 0.5; the cap of 0.9 keeps the hit before the dash ends.
                while (stampTime < moveTime)
                {
                    //位置插值
                    var percent = stampTime / moveTime;
                    // Straight interpolation by time, then fitted to the terrain so height follows
                    // the ground.
                    puppet.transform.position = startPos+(endPos-startPos) * percent;
                    puppet.transform.position = Game_ExFunc.fitOnTerrain(puppet.transform.position);

                    if (!completeHit && percent > disRate)
                    {
                        if (target != null)
                        {
                            SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(_skill.getRepFx(_pfbFxHit), target.rHitPos);
                        }

                        // The damage argument is 0.0f and the direction passed is the dash
                        // direction _puppetDir.
                        Game_RoleSkill.onHit(_role, target, _skill, 0.0f, _puppetDir);
                        completeHit = true;
                    }
                    
                    stampTime += Glb.rGameDTime;
                    yield return null;
                }
                //移动结束后等待
                yield return new WaitForSeconds(moveTime);

                //当前攻击结束
                if (--hitNumStamp == 0)
                {
                    // After the last hit the break skips the search and the pause, so only the end
                    // clip follows.
                    break;
                }
                
                //搜索下一个攻击目标
                target = findNewTarget(puppet,target);
                // Null when no fresh, living, standable enemy is found; the combo then ends.
                if (target == null)
                {
                    break;
                }
                
                yield return new WaitForSeconds(_hitStopTime);
            }
            yield return new WaitForSeconds(playNormalAni(ani, _clipEnd));
            finishAtk(puppet);
        } 
        
        protected override Vector3 setPos(Game_Role target)
        {
            var randomAngle = Random.Range(-90f, 90f);
            var puppetRandomDir = Quaternion.Euler(0, randomAngle, 0) * target.rwDir;
            puppetRandomDir.y = 0;
            puppetRandomDir = puppetRandomDir.normalized;
            // Spawns _moveDistance from the target, in a random direction within ±90° of its
            // facing.
            return target.rTrans.position + puppetRandomDir * _moveDistance;
        }

        private Vector3 getEndPosition(Vector3 pos,Vector3 dir)
        {
            var endPos = pos + dir * _moveDistance;
            endPos = Game_ExFunc.findLineBlockedPos(pos, endPos, 1f);
            return Game_ExFunc.fitOnTerrain(endPos);
        }

        private float getDis(Vector3 startPos, Vector3 endPos)
        {
            // y is zeroed so that height differences do not lengthen the distance or the dash
            // time.
            var disVec = endPos - startPos;
            disVec.y = 0;
            return disVec.magnitude;
        }

        private float playAtkAni(SkeletonAnimation ani, Game_Role target,int hitNum, float totalTime)
        {
            // A random clip is chosen for each hit; its _repeatFromTime and _repeatEndTime are
            // fractions of totalTime.
            var clip = _clipList.randGet();
            var clipName = clip._clipName;
            var newAnimeStartTime = clip._repeatFromTime * totalTime;
            var newAnimeEndTime = clip._repeatEndTime * totalTime;
            var animeLength = newAnimeEndTime - newAnimeStartTime;
            
            var atkEntry = ani.state.SetAnimation(0, clipName, false);
            // Stretches the clip to totalTime. Example with totalTime 0.08, from 0.2 and end 0.8:
            // the first hit returns 0.064, middle hits 0.048 from the 0.2 point, and the last
            // 0.064 from there; a single-hit attack returns all 0.08.
            atkEntry.TimeScale = atkEntry.Animation.Duration / totalTime;
            if (_hitNum == 1)//只攻击一次
            {
                return totalTime;
            }
            // hitNum counts down from _hitNum, so equality marks the first hit, which plays from
            // the clip start.
            if (hitNum == _hitNum)//首次
            {
                return newAnimeEndTime;
            }
            if (hitNum == 1)//最后一次
            {
                // TrackTime is in animation time, so the start fraction is taken of the clip's duration.
                atkEntry.TrackTime = clip._repeatFromTime * atkEntry.Animation.Duration;
                return totalTime - newAnimeStartTime;
            }
            // Middle hits start at the same point as the last hit but stop at the end fraction.
            atkEntry.TrackTime = clip._repeatFromTime * atkEntry.Animation.Duration;
            return animeLength;
        }
        
        private Game_Role findNewTarget(GameObject puppet,Game_Role target)
        {
            var targetIDSet = _targetSetDic[puppet];
            Vector3 puppetPos = puppet.transform.position;
            System.Func<Game_Role,bool> roleFilter = (hitOne) => {
                if (hitOne == null || !hitOne.rIsAlive){
                    return false;
                }
                if (targetIDSet.Contains(hitOne.GetInstanceID())) {
                    return false;
                }
                // Also rejects roles standing where the puppet could not stand, matching the
                // filter in searchTarget.
                if (!Game_ExFunc.checkStandPosValid(hitOne.rTrans.position))
                {
                    return false;
                }
                return true;
            };
            System.Func<Game_Role, Game_Role, bool> roleComparer = (left, right) =>
            {
                float disL = (left.transform.position - puppetPos).sqrMagnitude;
                float disR = (right.transform.position - puppetPos).sqrMagnitude;
                return disL > disR;
            };

            float atkDis = _skill.rRunData.getProp(eRoleSkillPropType.atkDis);
            // Up to two searches: when nothing fresh is found but living enemies remain within
            // atkDis of the puppet, the hit set is cleared and the search repeated, so the combo
            // may return to earlier targets.
            for (int i = 0; i < 2; i++)
            {
                // The search is centred on the caster's position, while the comparer measures
                // squared distance from the puppet.
                Game_Role newTarget = _skill.getRole_closest(_role.rTrans.position, _checkLayer, atkDis, roleFilter,roleComparer);
                if (newTarget != null) {
                    targetIDSet.Add(newTarget.GetInstanceID());
                    return newTarget;
                }
                if (!checkHasTarget(puppetPos, atkDis)) {
                    return null;
                }
                targetIDSet.Clear();
            }
            return null;
        }       
        private bool checkHasTarget(Vector3 pos,float radius)
        {
            var oppsiteLayer = Game_ExFunc.getOppositeLayerE(_role);
            // Returns true as soon as any returned role is non-null and alive.
            var list = _skill.getTargetListByArea(oppsiteLayer, radius, pos, null);
            if (list == null || list.Length == 0)
            {
                return false;
            }

            foreach (var role in list)
            {
                if (role != null && role.rIsAlive)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
