/*
 * Sends one element charge to each other living player within the skill radius of the caster. Each
 * charge is carried by an effect that flies from the caster to the receiver, and the charge and
 * target effect arrive only when the flight tween completes. Tweens and flying effects are kept in
 * lists so OnDestroy can kill the flights and destroy any effects still in the air.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_AllyGetElementCharges : Game_RoleSkillEvt
    {
        [SerializeField] eElemType _changeType;

        [SerializeField] RefGameObject _targetFxPfb;

        [SerializeField] RefGameObject _fxPfb;

        [SerializeField] float _flyHeight;

        [SerializeField] AnimationCurve _flyHeightCurve;

        [SerializeField] float _flyTime;

        List<Tweener> _flyTweeners = new List<Tweener>();

        List<Game_Fx> _flyFxList = new List<Game_Fx>();

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            // Runs only when the key equals the whole _onKey string.
            if (!key.Equals(_onKey))
                return;
            _flyFxList.Clear();
            float radius = skill.rRunData.getProp(eRoleSkillPropType.radius, true);

            var eventFuncCheckCan = new Func<Game_Role, bool>(delegate (Game_Role hitOne)
            {
                if (hitOne == null || !hitOne.rIsAlive)
                {
                    return false;
                }

                if (hitOne == role)
                {
                    return false;
                }

                if (hitOne.rMisc._roleType != eRoleType.player)
                    return false;

                return true;
            });

            var eventFuncHit = new Action<Game_Role, Game_Role[]>(delegate (Game_Role hitOne, Game_Role[] hitList)
            {
                //开始创建给予特效

                var startPos = role.rCenterPos;
                var fx = Game_ExFunc.instFx(_fxPfb.loaded, startPos).GetComponent<Game_Fx>();
                _flyFxList.Add(fx);
                var backPos = hitOne.rCenterPos;

                // The receiver's position is tracked on each step while the receiver still exists.
                // The horizontal path is a straight lerp, while height is set absolutely from the
                // curve: val 0.5 with a curve value of 1 and height 2 puts the effect at y 2.
                var tween = DOTween.To(() => 0.0f, (val) =>
                {
                    if (hitOne != null)
                        backPos = hitOne.rCenterPos;
                    var pos = startPos + (backPos - startPos) * val;
                    pos.y = _flyHeight * _flyHeightCurve.Evaluate(val);
                    fx.transform.position = pos;
                }, 1.0f, _flyTime).SetEase(Ease.Linear).OnComplete(delegate
                {
                    if (fx != null)
                    {
                        Ex_GameObject.safeDestory(fx.gameObject);
                    }

                    if (hitOne != null)
                    {
                        if (_targetFxPfb.loaded)
                        {
                            Game_ExFunc.instFx(_targetFxPfb.loaded, hitOne.rTrans.position);
                        }

                        hitOne.rRoleElemChargesMgr.addRtElemCharges(_changeType);
                    }
                });
                _flyTweeners.Add(tween);
            });
            // Both lists are cleared on each fire, so OnDestroy only handles flights started by
            // the latest fire.
            _flyTweeners.Clear();
            skill.checkArea(role,
                radius, role.rTrans.position, eventFuncCheckCan,
                eventFuncHit, false);
        }

        void OnDestroy()
        {
            foreach (var tween in _flyTweeners)
            {
                tween?.Kill();
            }

            foreach (var fx in _flyFxList)
            {
                if (fx)
                {
                    Ex_GameObject.safeDestory(fx.gameObject);
                }
            }
        }
    }
}
