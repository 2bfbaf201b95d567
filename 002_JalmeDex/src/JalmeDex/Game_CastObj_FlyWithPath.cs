/*
 * Flies a straight projectile that hits opposite-layer roles along its path, spends pierce per hit
 * and leaves path objects behind it at fixed spacing. onInit sets direction, size, pierce and
 * duration, starts coMakePath, then runs a linear tween used as a per-frame timer for flyTime
 * seconds. coMakePath runs alongside the flight and drops path objects whose hit and end events
 * give roles the path buff. Running out of pierce kills the tween and destroys the object without
 * the end notice. Finishing the full flight stops path making, notifies the caster and destroys
 * the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using CommonCode;
namespace JalmeDex
{
    /// <summary>
    /// 带路径的飞行物
    /// 支持穿透
    /// 支持检测目标并修饰角色BUFF
    /// 支持在一定移动距离后生成路径对象
    /// </summary>
    public class Game_CastObj_FlyWithPath : Game_CastObj
    {
        [SerializeField] float _flySpeed = 100f;
        [SerializeField] float _checkSize = 0.2f;
        [SerializeField] float _checkTime = 1f;
        [SerializeField, HeaderAttribute("以下路径子弹专用配置")]
        float randomDirOffset = 0;
        [SerializeField]
        RefGameObject _pathPfb;
        [SerializeField]
        float _pathInv;
        [SerializeField]
        float _pathDelay;
        [SerializeField]
        RefGameObject _pathBuff;
        [SerializeField]
        RefGameObject _stackPfb;

        Dictionary<int, float> _hitList = new Dictionary<int, float>(8); // <ID, 上次检测时间戳>

        public override void onInit()
        {
            Vector3 dir = _exData.getVal<Vector3>(0, Vector3.up);
            // Applies a random yaw of up to randomDirOffset degrees either way around the vertical
            // axis; 0 keeps the aimed direction.
            if (randomDirOffset > 0.0001f)
            {
                float ranOff = UnityEngine.Random.Range(-randomDirOffset, randomDirOffset);
                dir = Quaternion.Euler(0, ranOff, 0) * dir;
            }

            rTrans.right = dir;
            Game_Role skipRole = _exData.getVal<Game_Role>(1, null);
            bool divide = false;
            if (_skill.rRunData.getPropInt(eRoleSkillPropType.divide) > 0 && skipRole != null)
            {
                divide = true;
            }
            float size = _skill.rRunData.getProp(eRoleSkillPropType.size);
            float speedFac = _skill.rRunData.getProp(eRoleSkillPropType.speed_x);
            int reflectCount = _skill.rRunData.getPropInt(eRoleSkillPropType.reflect);
            float flyLen = _skill.getFlyDis();
            // Divided copies get zero pierce, so a single hit ends them.
            rwCurPierce = _skill.rRunData.getPropInt(eRoleSkillPropType.pierce);
            if (divide)
            {
                rwCurPierce = 0;
            }
            float checkSize = _checkSize * (1 + size);
            if (divide)
            {
                checkSize *= Vals.Inst._exVals._divideCheckSize;
            }
            float speedFactor = 1 + speedFac;
            float scale = 1 + size;
            if (divide)
            {
                scale *= Vals.Inst._exVals._divideScale;
            }
            _trans.localScale *= scale;
            // flyLen 40 with _flySpeed 100 and speed_x 0.25 gives 40 / 125 = 0.32 s. Steps of
            // speed times frame time cover about flyLen in that time.
            float flyTime = flyLen / (_flySpeed * (1 + speedFac));
            Tweener lifeTween = null;
            eLayer checkLayer = Game_ExFunc.getOppositeLayerE(_caster);

            IEnumerator makePath = null;
            // The coroutine is kept in makePath so the completion handler can stop it.
            makePath = coMakePath(); StartCoroutine(makePath);

            float moveTime = 0;
            lifeTween = DOTween.To(() => { return 0f; }, (val) =>
            {
                moveTime += Glb.rGameDTime;
                float deltaLen = _flySpeed * speedFactor * Glb.rGameDTime;
                Vector3 deltaOff = dir * deltaLen;

                Vector3 movePos = _trans.position + deltaOff;

                // 不会检测被穿过的目标
                Game_Role[] targets = _skill.getTargetListByForward(
                    checkLayer,
                    _trans.position,
                    checkSize,
                    dir,
                    deltaLen,
                    true);

                if (targets.Length != 0)
                {
                    for (int i = 0; i < targets.Length; i++)
                    {
                        // Once pierce is spent, no further roles in the same sweep are hit.
                        if (rwCurPierce < 0)
                        {
                            break;
                        }

                        Game_Role target = targets[i];
                        // This copy never hits the role given at extra-data index 1.
                        if (target == skipRole || target == null || target.rIsAlive == false)
                        {
                            continue;
                        }

                        int id = target.GetInstanceID();
                        float preStamp = _hitList.getVal(id, -1);
                        // 检测频率
                        if (preStamp > 0 && moveTime - preStamp < _checkTime)
                        {
                            continue;
                        }
                        _hitList[id] = moveTime;

                        onHit(this, rTrans.position, target, _stackPfb, 0);
                        // Pierce drops at most once per frame. With pierce 2, the projectile
                        // survives two hits on separate frames and ends on the third.
                        if (rIsNewHitFrame)
                        {
                            rwCurPierce--;
                            lastHitFrame = Time.frameCount;
                        }
                        if (rwCurPierce < 0)
                        {
                            // Kill does not run OnComplete, so a projectile ended by pierce sends
                            // no msg_on_flyEnd.
                            if (lifeTween != null)
                            {
                                lifeTween.Kill();
                            }
                            Ex_GameObject.safeDestory(gameObject);
                        }
                    }
                }

                _trans.position = movePos;
            }, 1f, flyTime)
                .SetEase(Ease.Linear)
                .OnComplete(() =>
                {
                    // 停止路径生成
                    if (makePath != null)
                    {
                        StopCoroutine(makePath);
                    }
                    _caster.notify("msg_on_flyEnd", _caster, _target, _skill, this);
                    Ex_GameObject.safeDestory(gameObject);
                });
            rLifeTweenList.Add(lifeTween);
        }

        IEnumerator coMakePath()
        {
            // Handler given to each path object. Any living role it reports gets the path buff
            // from this caster and skill, provided the buff is loaded.
            Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc = (fly, hitPos, hitOne, stackPfb, exDamage) =>
            {
                if (hitOne != null && hitOne.rIsAlive && _pathBuff.loaded != null && _skill != null)
                {
                    hitOne.addBuff(_pathBuff.loaded, _caster, _skill);
                }
            };
            // WaitForSeconds waits in scaled time before the first drop point is taken.
            if (_pathDelay > 0.000001f)
            {
                yield return new WaitForSeconds(_pathDelay);
            }
            Vector3 lastPosition = transform.position;
            while (true)
            {
                // Once the projectile has moved _pathInv from the previous drop point, a path
                // object is placed at that point, fitted to the terrain. With _pathInv 2 and
                // 2-unit steps, one drops each frame, one step behind. An invalid stand position
                // skips the drop but still resets the spacing.
                if ((lastPosition - transform.position).magnitude >= _pathInv)
                {
                    Vector3 putPos = lastPosition.fitOnTerrain();
                    if (Game_ExFunc.checkStandPosValid(putPos))
                    {
                        Game_CastObj co = Instantiate(_pathPfb.loaded,
                            putPos, Quaternion.identity).GetComponent<Game_CastObj>();
                        // The hit handler is attached before init, so any hit raised during init
                        // also reaches it; the end handler is attached after init.
                        co._evtHit += hitFunc;
                        co.init(_caster, _target, _skill);
                        co._evtEnd += hitFunc;
                    }
                    lastPosition = transform.position;
                }
                yield return null;
            }
        }
    }
}
