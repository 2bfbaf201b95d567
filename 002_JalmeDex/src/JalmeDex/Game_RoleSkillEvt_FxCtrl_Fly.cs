/*
 * Flies a projectile effect from a start point to a bone on the target, then runs arrival actions.
 * fire checks that any required target or living summoner exists and starts coFxFly. coFxFly
 * resolves the start and end points, spawns the effect, and drives it with a DOTween value that
 * goes from 0 to 1 over the flight time. Each step places the effect on the line between the
 * points, plus a height from _flyHeightCurve. On completion the effect is destroyed or ended, an
 * optional end effect spawns at the last end point, and _endFire goes through the skill's events.
 * Live effects and tweens are kept in lists so OnDestroy can remove them.
 */
using UnityEngine;
using CommonCode;
using Rewired;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using DG.Tweening.Core;

namespace JalmeDex
{
    // 特效飞行控制 -> 从特效估操纵
    public class Game_RoleSkillEvt_FxCtrl_Fly : Game_RoleSkillEvt
    {
        /// <summary>
        /// Bone on the start role where the flight begins.
        /// </summary>
        [SerializeField]
        private string _startBone;


        /// <summary>
        /// Picks caster or target as the start role; other values leave no start role.
        /// </summary>
        [SerializeField]
        eChooseTarget _startPos;

        [SerializeField]
        eChooseTarget _targetPos;

        /// <summary>
        /// When set, firing requires the caster to have a living summoner.
        /// </summary>
        [SerializeField]
        bool _targetPosIsSummoner;

        /// <summary>
        /// Uses the target's root position instead of a bone for the start. _endPosIsExPos does the
        /// same for the end, which then also stops following the target bone.
        /// </summary>
        [SerializeField]
        bool _startPosIsExPos;
        [SerializeField]
        bool _endPosIsExPos;

        [SerializeField]
        string _targetBone = "hit";

        //作用目标位置


        [SerializeField]
        bool _flySelfEnd = true;

        /// <summary>
        /// Parents the effect under the start role and moves it in local space.
        /// </summary>
        [SerializeField]
        bool _isLocalFx;

        //飞行特效
        [SerializeField]
        private RefGameObject _flyFxPfb;

        //飞行时间

        [SerializeField]
        private float _flyHeight = 0f;

        /// <summary>
        /// Scales _flyHeight over the flight and is sampled with progress from 0 to 1.
        /// </summary>
        [SerializeField]
        private AnimationCurve _flyHeightCurve;
        
        [SerializeField]
        private float _flyTime;
  

        /// <summary>
        /// Replaces _flyTime with a random value when its minimum is above 0.
        /// </summary>
        [SerializeField]
        private ValMinMax _randFlyTime;

        [SerializeField]
        private RefGameObject _endFxPfb;

        /// <summary>
        /// Key fired into the skill's events on arrival.
        /// </summary>
        [SerializeField]
        private string _endFire;

        /// <summary>
        /// Effects and tweens still alive, kept for cleanup in OnDestroy.
        /// </summary>
        private List<Game_Fx> _flyFx = new List<Game_Fx>();
        private List<Tweener> _flyTeen = new List<Tweener>();



        static System.Collections.IEnumerable _boneList = Const._boneList;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // A target-picked destination with no target fires nothing.
            if (_targetPos == eChooseTarget.pick_target && target == null)
            {
                return;
            }

            if (_targetPosIsSummoner)
            {
                if (role.rwSummoner == null || !role.rwSummoner.rIsAlive)
                {
                    return;
                }
            }

            StartCoroutine(coFxFly(role, target, skill, exData));
        }

        IEnumerator coFxFly(Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            Game_Role resRole = null;
            // Without a loaded fly prefab nothing happens.
            if (_flyFxPfb.loaded != null)
            {
                switch (_startPos)
                {
                    case eChooseTarget.pick_caster:
                        resRole = role;
                        break;
                    case eChooseTarget.pick_target:
                        resRole = target;
                        break;
                }

                // With no start role the flight starts at the target's root position.
                Vector3 startPos = resRole == null ? target.rTrans.position : resRole.getBonePos(_startBone);
                if(_startPosIsExPos)
                {
                    startPos = target.rTrans.position;
                }

                Vector3 endPos = target.getBonePos(_targetBone);
                if(_endPosIsExPos)
                {
                    endPos = target.rTrans.position;
                }

                float time = _flyTime;
                // For example, with _min 0 the fixed _flyTime is kept.
                if (_randFlyTime != null && _randFlyTime._min > 0)
                {
                    time = _randFlyTime.RandVal;
                }
                float rdy = UnityEngine.Random.Range(0, _flyHeight);

                //生成飞行特效
                GameObject go = skill.getRepFx(_flyFxPfb).loaded;
                // Local effects are parented to the start role's transform.
                Game_Fx fx = Game_ExFunc.instFx(go, Vector3.zero, 1, _isLocalFx?resRole.rTrans : null).GetComponent<Game_Fx>();

                _flyFx.Add(fx);


                //设置特效方向
                fx.setDir((target.getBonePos(_targetBone) - startPos).normalized);

                // A local effect starts at its parent's origin unless the start is the target
                // position.
                if (!_startPosIsExPos && _isLocalFx)
                {
                    startPos = Vector3.zero;
                }

                //设置特效初始位置 结束飞行会destroy object
                if (_isLocalFx)
                {
                    fx.transform.localPosition = startPos;
                }
                else
                {
                    fx.transform.position = startPos;
                }

                // The getter only supplies the starting value; the setter below receives the
                // tweened progress.
                DOGetter<float> getter = () => 0f;

                var teener = DOTween.To(getter, (val) => {
                                         // The end point is re-read from the target every
                                         // step, so it follows a moving bone.
                                         if (!_endPosIsExPos && target != null)
                                         {
                                             endPos = target.getBonePos(_targetBone);
                                         }
                                          // Example: start (0,0,0), end (10,0,0) and progress 0.5
                                          // give (5,0,0). With _flyHeight 2 and a curve value of
                                          // 1, y becomes 2.
                                          Vector3 offsetPos = startPos + (endPos - startPos) * val;
                                         offsetPos.y += _flyHeight * _flyHeightCurve.Evaluate(val);
                                         if(!_isLocalFx)
                                         {
                                            fx.transform.position = offsetPos;
                                         }else
                                         {
                                              fx.transform.localPosition = offsetPos;
                                         }
                                     }, 1, time).OnComplete(
                                     () => {


                                         // fx reads null once its object is destroyed, so arrival
                                         // skips an effect that is already gone.
                                         if (fx != null)
                                         {
                                             // _flySelfEnd destroys the object at once; otherwise
                                             // end is called on it.
                                             if(_flySelfEnd)
                                             {
                                                  Ex_GameObject.safeDestory(fx.gameObject);
                                             }else
                                             {
                                                 fx.end();
                                             }
                                             _flyFx.Remove(fx);
                                         }

                                         //结束特效
                                         if (_endFxPfb.loaded && skill)
                                         {
                                             Game_ExFunc.instFx(skill.getRepFx(_endFxPfb).loaded, endPos);
                                         }

                                         if (Ex.isNotNull(_endFire) && skill)
                                         {
                                             // The start role is passed in the target slot.
                                             skill.fireEvts(_endFire, role, resRole, skill, exData);
                                         }
                                     });
                // Finished tweens stay in this list until OnDestroy.
                _flyTeen.Add(teener);
                // The coroutine ends after at most one second; the tween keeps running on its own.
                yield return new WaitForSeconds(Mathf.Min(time, 1));

            }
        }

        /// <summary>
        /// Destroys the remaining flying effects and kills their tweens so no arrival callback runs
        /// afterward.
        /// </summary>
        void OnDestroy()
        {

            foreach (var t in _flyFx)
            {
                if(t!= null)
                {
                    Ex_GameObject.safeDestory(t.gameObject);
                }
            }
            foreach (var t in _flyTeen)
            {
                if(t != null)
                {
                    t.Kill();
                }
            }
        }
    }
}
