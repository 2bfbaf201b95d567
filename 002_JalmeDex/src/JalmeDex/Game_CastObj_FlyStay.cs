/*
 * Launches a projectile that eases outward along a direction, then rests at its far point and
 * keeps hitting opposite-layer roles inside its check radius until Back or del is called. init
 * stores the caster, target, skill and extra data and must run before the first Update, because
 * Update reads the skill and caster it sets. onInit sizes the object, starts the outbound tween
 * and prepares a return tween that only Back starts. Update runs in every phase (outbound, resting
 * and returning) and limits how often each role is hit through a shared timestamp table.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// 飞行物滞留
    /// 飞行物在指定距离内，检测有效目标
    /// </summary>
    public class Game_CastObj_FlyStay : MonoBehaviour
    {
        [SerializeField] float _flyLen = 15f;
        [SerializeField] float _flyTime = 3f;
        [SerializeField] float _checkSize = 0.5f;
        [SerializeField] float _checkTime = 1f;

        [SerializeField] AnimationCurve _startCurve;
        [SerializeField] AnimationCurve _backCurve;

        Action _backFunc;
        /// <summary>
        /// Keyed by Unity instance ID. The value is _alreadyFlyTime at that role's last hit, so
        /// repeat hits are timed in game time since launch.
        /// </summary>
        private Dictionary<int, float> _hitList = new Dictionary<int, float>(8); // <ID, 上次检测时间戳>
        Tweener lifeTween = null;
        float checkSize;
        Vector3 dir, resPos;
        protected Game_Role _caster, _target;
        protected Game_RoleSkill _skill;
        protected Vector3 _dir;
        protected object[] _exData;
        protected Transform _trans;

        // 已经飞行的时间
        float _alreadyFlyTime = 0;

        public event Action<Game_CastObj_FlyStay, Vector3, Game_Role> _evtHit;
        public event Action<Game_CastObj_FlyStay, Vector3, Game_Role> _evtEnd;
        public Game_CastObj_FlyStay init(Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            _caster = caster;
            _target = target;
            _skill = skill;
            _exData = exData;
            _trans = transform;

            onInit();
            return this;
        }
        public void onInit()
        {
            float size = _skill.rRunData.getProp(eRoleSkillPropType.size);
            float speedFac = _skill.rRunData.getProp(eRoleSkillPropType.speed_x);
            Game_Role skipRole = _exData.getVal<Game_Role>(1, null);
            bool divide = false;
            // Divide applies only when the divide property is positive and a role was passed at
            // extra-data index 1. Both the check radius and the visual scale then get the shared
            // divide factors.
            if (_skill.rRunData.getPropInt(eRoleSkillPropType.divide) > 0 && skipRole != null)
            {
                divide = true;
            }
            checkSize = _checkSize * (1 + size);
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

            // The direction is not normalised, so the outbound distance is its length times
            // _flyLen. The facing uses a flattened, normalised copy so the object stays level.
            dir = _exData.getVal<Vector3>(0, Vector3.up);
            Vector3 backDir = dir;
            backDir.y = 0;
            backDir.Normalize();
            _trans.right = backDir;

            Vector3 startPos = _trans.position;
            Vector3 endPos = startPos + dir * _flyLen;
            Vector3 disVec = endPos - startPos;
            // Base time of each leg. With _flyTime 3 and speed_x 0.2 this gives 3 × 0.8 × 0.5 =
            // 1.2 s outbound, and the return takes a third of that, 0.4 s.
            float flyTimeHalf = _flyTime * (1 - speedFac) * 0.5f;
            lifeTween = null;

            // The getter always returns 0, so the tween drives val from 0 to 1 along _startCurve.
            // resPos records each written position, which Update compares against. The empty
            // completion leaves the object resting at the far point.
            lifeTween = DOTween.To(() => { return 0f; }, (val) =>
            {
                resPos = startPos + disVec * val;
                _trans.position = resPos;
            }, 1f, flyTimeHalf)
                .SetEase(_startCurve)
                .OnComplete(() =>
                {
                });
            // Only Back runs this. It interpolates from the caster's centre to the point where the
            // object was when Back was called, going from 1 down to 0. It re-reads the centre each
            // step so the return follows a moving caster. If the caster is gone, the object is
            // destroyed at once.
            _backFunc = () =>
            {
                if (_caster == null)
                {
                    if (this != null)
                    {
                        Ex_GameObject.safeDestory(gameObject);
                    }
                    return;
                }
                Vector3 backPos = _caster.rCenterPos;
                Vector3 _endPos = transform.position;
                lifeTween = DOTween.To(() => { return 1f; }, (val) =>
                {
                    if (_caster != null)
                    {
                        backPos = _caster.rCenterPos;
                    }
                    resPos = backPos + (_endPos - backPos) * val;
                    _trans.position = resPos;
                }, 0f, flyTimeHalf / 3f)
                    .SetEase(_backCurve)
                    .OnComplete(() =>
                    {
                        if (this != null)
                        {
                            Ex_GameObject.safeDestory(gameObject);
                        }
                    });
            };
        }
        protected void onHit(Game_CastObj_FlyStay fly, Vector3 hitPos, Game_Role hitOne)
        {
            if (_evtHit != null)
            {
                _evtHit(fly, hitPos, hitOne);
            }
        }
        void Update()
        {
            // The sweep length is the gap between the last tween-written position and the current
            // one. While only the tweens move the object, these match and the sweep is zero long.
            float deltaLen = (resPos - _trans.position).magnitude;
            Game_Role[] targets = _skill.getTargetListByForward(
                Game_ExFunc.getOppositeLayerE(_caster),
                _trans.position,
                checkSize,
                dir,
                deltaLen,
                true);

            _alreadyFlyTime += Glb.rGameDTime;
            if (targets.Length != 0)
            {
                for (int i = 0; i < targets.Length; i++)
                {
                    Game_Role target = targets[i];
                    int id = target.GetInstanceID();
                    float preStamp = _hitList.getVal(id, -1);
                    // 检测频率
                    if (preStamp > 0 && _alreadyFlyTime - preStamp < _checkTime)
                    {
                        continue;
                    }
                    _hitList[id] = _alreadyFlyTime;

                    onHit(this, target.rHitPos, target);
                }
            }
        }
        /// <summary>
        /// Kills whichever tween is running first, so the return does not compete with the outbound
        /// tween. Calling this mid-flight turns the object around from its current position.
        /// </summary>
        public void Back()
        {
            if (lifeTween != null)
            {
                lifeTween.Kill();
            }
            if (this != null)
            {
                if (_backFunc != null)
                {
                    _backFunc();
                }
            }
        }

        /// <summary>
        /// Removes the object at once with no return flight. The tween is killed first so it stops
        /// driving this transform.
        /// </summary>
        public void del()
        {
            if (lifeTween != null)
            {
                lifeTween.Kill();
            }
            Destroy(gameObject);
        }
    }
}
