/*
 * Drives a pooled Spine puppet that drops in behind a target from a height, strikes it on the
 * clip's "ting" event, and can chain on to further enemies. getPuppet hands out puppets and resets
 * each one's hit set in _targetSetDic. coAtk places every fall with calculatePos and times the
 * fall against the stretched attack clip. On repeats it asks findNewTarget for a role not yet hit.
 * That search adds each chosen role to the set, and clears the set once when only already-hit
 * enemies remain nearby, so a chain can loop back to earlier targets.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using Sirenix.OdinInspector;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_PuppetAtk_backHit : Game_RoleSkillEvt_PuppetAtk
    {
        /// <summary>
        /// Per-mass fall settings read by getDataBaseMass, indexed S=0, M=1, L=2, XL=3, H=4, so the
        /// array needs at least five entries.
        /// </summary>
        [SerializeField] private InfoDependOnMonster[] _data;
        /// <summary>
        /// Horizontal distance beyond the back point where the fall starts; _fallTime is the full
        /// fall in seconds and also the span the attack clip is stretched to.
        /// </summary>
        [SerializeField] private float _fallDistance;
        [SerializeField] private float _fallTime;
        /// <summary>
        /// Maps fall progress 0..1 to a blend from the fall point (value 0) to the back point
        /// (value 1).
        /// </summary>
        [SerializeField] private AnimationCurve _fallCurve;

        /// <summary>
        /// Instance IDs each puppet has already hit in its current attack; an entry is made when a
        /// puppet is instantiated and cleared when it is reused.
        /// </summary>
        private Dictionary<GameObject, HashSet<int>> _targetSetDic = new Dictionary<GameObject, HashSet<int>>();

        protected override GameObject getPuppet()
        {
            GameObject retObj = null;
            // Skips pool entries that compare equal to null, such as destroyed objects, until a
            // live one turns up or the pool is empty.
            while (retObj == null && _puppetPool.Count > 0)
            {
                retObj = _puppetPool.Pop();
            }

            if (retObj != null)
            {
                retObj.SetActive(true);
                // Every pooled puppet came from the instantiate path below, which created its
                // entry; the Dictionary indexer would throw if the key were absent.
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
            var ani = puppet.GetComponent<SkeletonAnimation>();
            // The repeat property counts extra hits: a value of 2 gives three falls.
            var repeat = 1 + _skill.rRunData.getPropInt(eRoleSkillPropType.repeat);
            var repeatLeft = repeat;
            // Marks the first target as hit so findNewTarget does not pick it again.
            _targetSetDic[puppet].Add(target.GetInstanceID());


            while (repeatLeft > 0)
            {
                var backPosition = Vector3.zero;
                var fallPosition = Vector3.zero;
                // Positions are recomputed on every pass, so each repeat comes from a new random
                // angle behind the current target.
                calculatePos(target, out backPosition, out fallPosition);
                puppet.transform.position = fallPosition;
                setDir(ani,fallPosition,target.rTrans.position);

                SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(_pfbFxSmoke, fallPosition);
                yield return new WaitForSeconds(0.1f);

                float resFallTime = 0f;
                var atkEntry = playAtkAni(puppet, ani, _clipAtk,target);
                // Stretches the clip to last exactly _fallTime: a 1.0 s clip with _fallTime 0.5
                // plays at scale 2.
                atkEntry.TimeScale = atkEntry.Animation.Duration / _fallTime;

                // One stretched clip is split over the hits: the first plays from 0 to
                // _repeatEndTime, middle ones replay _repeatFromTime to _repeatEndTime, and the
                // last plays from _repeatFromTime to the end. With _fallTime 0.5, from 0.3 and end
                // 0.7, three hits take 0.35, 0.2 and 0.35 s, while a single hit takes the whole
                // 0.5 s.
                if (repeatLeft == repeat)//首次
                {
                    resFallTime = _fallTime;
                    if (repeatLeft > 1)
                    {
                        resFallTime *= _repeatEndTime;
                    }
                }
                else//重复时
                {
                    var newAnimeStartTime = _repeatFromTime * atkEntry.Animation.Duration;
                    var middleFallTime = (_repeatEndTime - _repeatFromTime) * _fallTime;
                    var lastFallTime = (1 - _repeatFromTime) * _fallTime;

                    // TrackTime is in clip time, so the fraction is taken of the clip's Duration,
                    // not of _fallTime.
                    atkEntry.TrackTime = newAnimeStartTime;//设置动作时间点

                    if (repeatLeft == 1)
                    {
                        resFallTime = lastFallTime;
                    }
                    else
                    {
                        resFallTime = middleFallTime;
                    }
                }

                //下落timeDelay
                float resFallTimeStamp = 0f;
                // Moves along the curve every frame by game delta time; if resFallTime is zero the
                // loop is skipped.
                while (resFallTimeStamp<resFallTime)
                {
                    var percent = resFallTimeStamp / resFallTime; 
                    var moveDelta = fallPosition + (backPosition - fallPosition) * _fallCurve.Evaluate(percent);
                    puppet.transform.position = moveDelta;
                    resFallTimeStamp += Glb.rGameDTime;
                    yield return null;
                }
                //等待动作播放完毕
                
                if (--repeatLeft==0)
                {
                    // Waits an extra (1 - _repeatEndTime) * _fallTime before the end clip, which
                    // is 0.15 s in the example above.
                    yield return new WaitForSeconds((1-_repeatEndTime)*_fallTime);
                    break;
                }
                
                // Returns null when no fresh living role is found; the chain then ends with the
                // same tail wait.
                target = findNewTarget(puppet,target);

                if (target == null)
                {
                    yield return new WaitForSeconds((1-_repeatEndTime)*_fallTime);
                    break;
                }
            }
            
            yield return new WaitForSeconds(playNormalAni(ani, _clipEnd));
            finishAtk(puppet);
        }
        
        private void calculatePos(Game_Role target, out Vector3 backPosition,out Vector3 fallPosition)
        { 
            float fallHeight=0f;
            float backDistance = 0f;
            var targetPosition = target.rTrans.position;
            getDataBaseMass(target.rMisc._mass,out fallHeight,out backDistance);
            // The offset is within ±90° of the target's facing and is then negated, so the puppet
            // lands somewhere in the half behind the target.
            var randomAngle = Random.Range(-90f, 90);
            var backDir = -CommonCode.Ex.rotateY(target.rwDir, randomAngle);
            // Flattened before normalising so that slopes do not shorten the horizontal offsets.
            backDir.y = 0;
            backDir = backDir.normalized;
            backPosition = targetPosition + backDir * backDistance;
            // The fall point lies _fallDistance further out on the same line, and its height is
            // set to the absolute fallHeight rather than added to the target's height.
            fallPosition = backPosition + backDir * _fallDistance;
            fallPosition.y = fallHeight;
        }
        
        protected override TrackEntry playAtkAni(GameObject puppet, SkeletonAnimation ani, string clipName, Game_Role target)
        {
            var atkEntry = ani.state.SetAnimation(0, clipName, false);
            // Each call subscribes on the new track entry. Only events whose name before any '#'
            // is "ting" deal a hit, so a clip with several ting events hits several times.
            atkEntry.Event += (trackEntry, e) =>
            {
                if (e.Data.Name.Split('#')[0].Equals("ting"))
                {
                    atkTarget(puppet, target);
                }
            };
            return atkEntry;
        }
        
        private void getDataBaseMass(eRoleBodyMass mass,out float fallHeight, out float backDistance)
        {
            // Unlisted mass values give zero height and zero back distance, so the back point is
            // the target's own position and the fall starts at y 0.
            switch (mass)
            {
                case eRoleBodyMass.S:
                    fallHeight = _data[0]._fallHeight;
                    backDistance = _data[0]._backDistance;
                    break;
                case eRoleBodyMass.M:
                    fallHeight = _data[1]._fallHeight;
                    backDistance = _data[1]._backDistance;
                    break;
                case eRoleBodyMass.L:
                    fallHeight = _data[2]._fallHeight;
                    backDistance = _data[2]._backDistance;
                    break;
                case eRoleBodyMass.XL:
                    fallHeight = _data[3]._fallHeight;
                    backDistance = _data[3]._backDistance;
                    break;
                case eRoleBodyMass.H:
                    fallHeight = _data[4]._fallHeight;
                    backDistance = _data[4]._backDistance;
                    break;
                default:
                    fallHeight = 0;
                    backDistance = 0;
                    break;
            }
        }
        private Game_Role findNewTarget(GameObject puppet,Game_Role target)
        {
            var targetIDSet = _targetSetDic[puppet];
            Vector3 puppetPos = puppet.transform.position;
            // Rejects null, dead and already-hit roles.
            System.Func<Game_Role,bool> roleFilter = (hitOne) => {
                if (hitOne == null || !hitOne.rIsAlive){
                    return false;
                }
                if (targetIDSet.Contains(hitOne.GetInstanceID())) {
                    return false;
                }
                return true;
            };
            // Compares squared distances from the puppet, which avoids square roots and keeps the
            // same order.
            System.Func<Game_Role, Game_Role, bool> roleComparer = (left, right) =>
            {
                float disL = (left.transform.position - puppetPos).sqrMagnitude;
                float disR = (right.transform.position - puppetPos).sqrMagnitude;
                return disL > disR;
            };

            float atkDis = _skill.rRunData.getProp(eRoleSkillPropType.atkDis);
            // At most two searches: if the first finds nothing but living enemies still stand
            // within atkDis of the puppet, the hit set is cleared and the search runs again over
            // all of them.
            for (int i = 0; i < 2; i++)
            {
                // The search is centred on the caster's position with radius atkDis, while the
                // comparer measures distance from the puppet.
                Game_Role newTarget = _skill.getRole_closest(_role.rTrans.position, _checkLayer, atkDis, roleFilter,roleComparer);
                if (newTarget != null) {
                    targetIDSet.Add(newTarget.GetInstanceID());
                    return newTarget;
                }
                // No living enemy near the puppet means clearing the set cannot help, so the chain
                // stops.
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
            // A null or empty result means no target; otherwise one living entry is enough.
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
