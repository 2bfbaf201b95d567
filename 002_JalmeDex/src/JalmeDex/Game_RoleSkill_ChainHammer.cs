/*
 * Throws a chain along the caster's facing, strikes an area, then drags the caster to where the
 * hook stopped and strikes again on landing. coAction drives this: it plays the start clip and
 * launches the chain through shootChain when the clip's ji_cf key fires, or after the clip as a
 * fallback. It then waits for a hit or the flight time, calls hitArea and roleFly, and plays the
 * pull, fly and end clips. The chain's LineRenderer, the running tween and _hitSomething are
 * shared by the coroutine, the tween callbacks and Update, which keeps the chain start on the
 * bone. stopAction kills any tween, destroys the chain and resets the cooldown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_ChainHammer: Game_RoleSkill
    {
        // 开始，等待，拉回，飞行，结束五个动作

        [SerializeField] string _clipStart;
        [SerializeField] string _clipwait;
        [SerializeField] string _clipPull;
        [SerializeField] string _clipFly;
        [SerializeField] string _clipEnd;

        // 铁链飞行速度
        [SerializeField] float _chainFlySpd = 0;
        // 人物拉回速度
        [SerializeField] float _roleFlySpd = 0;
        // 铁钩大小
        [SerializeField] float _checkSize = 0;
        // 落地时对人物的额外攻击力
        [SerializeField] float _exAtkPRoleRate;

        // 铁链预制体，地面击中特效，击中物体特效(包括墙)
        [SerializeField] RefGameObject _chainPfb;
        [SerializeField] RefGameObject _hitGroundFxPfb;
        [SerializeField] RefGameObject _hitTargetFxPfb;

        // 释放出的铁链资源
        LineRenderer _chainFx;

        /// <summary>
        /// Holds whichever tween is running, first the hook flight and then the caster's pull;
        /// stopAction kills it.
        /// </summary>
        Tweener _flyTweener;

        [SerializeField] Game_RoleAudio _sndHitTarget;

        /// <summary>
        /// Bone used as the hook's launch point and as the chain's first point every frame.
        /// </summary>
        const string _boneName = "shou_zuo";
        /// <summary>
        /// Raises the hook's target point above the terrain-fitted landing point.
        /// </summary>
        const float _hammerHookOffset = 0.3f;

        /// <summary>
        /// Set by the hook tween on a hit or when the flight completes; coAction polls it to end
        /// its waits early.
        /// </summary>
        bool _hitSomething = false;

        public override bool isActionSkill()
        {
            return true;
        }

        /// <summary>
        /// Each frame this ticks the cooldown and keeps the chain's first point on the bone while
        /// the chain exists.
        /// </summary>
        protected void Update()
        {
            updateCd();
            if (_role != null && _chainFx != null)
            {
                _chainFx.SetPosition(0,_role.getBonePos(_boneName));
            }
        }

        public override bool canUse()
        {
            // A non-none form type skips every check below.
            if(getFormType()!=eRoleSkill_FormType.none)
            {
                return true;
            }

            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
            {
                return false;
            }

            // 是否处于cd时间内
            if(!isCdOK())
            {
                return false;
            }

            // 是否mp足够
            if(!isManaOk())
            {
                return false;
            }

            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if(getFormType() != eRoleSkill_FormType.none)
            {
                // Form-type skills start the action without a target.
                if(!_role.action(this))
                {
                    return false;
                }

                return true;
            }
            
            // 主角
            if (isKeyDown)
            {
                // The caster's AI target, if it has an AI, becomes the target; a key release
                // starts nothing.
                Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
                return _role.action(this, target);
            }

            return false;
        }

        void setSkillSpd()
        {
            // Skill length is rebuilt from the start, pull and end clips only; the wait and fly
            // clips are not counted.
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipStart);
            addAniDurInSkillDur(_role, _clipPull);
            addAniDurInSkillDur(_role, _clipEnd);
            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            costMana();
            setSkillSpd();
            if (target != null)
            {
                _role.faceTo(target);
            }
            _hitSomething = false;

            // The landing point is atkDis along the facing, cut short at the first blocking point
            // on that line and snapped to terrain.
            Vector3 endPos = _role.rTrans.position + _role.rwDir * Ex.getProp(rRunData, eRoleSkillPropType.atkDis);
            endPos = Game_ExFunc.fitOnTerrain(Game_ExFunc.findLineBlockedPos(_role.rTrans.position, endPos));
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            float shootChainTime = 0;
            float aniTimeStamp = 0;
            // The start clip's length, at least 0.1 s, is the first wait. When ji_cf fires, the
            // remaining clip time is subtracted from the flight time: a 0.8 s flight launched with
            // 0.3 s of clip left leaves 0.5 s to wait afterwards.
            aniTimeStamp = CommonCode.Ex.max(playAniWithEvts(_role, _clipStart, target, (string key) =>
            {
                if (key == "ji_cf")
                {
                    shootChainTime = shootChain(endPos);
                    shootChainTime -= aniTimeStamp;
                }
            }), 0.1f);

            // Waits out the start clip, stopping early once the hook has hit.
            while (aniTimeStamp >= 0 && !_hitSomething)
            {
                yield return null;
                aniTimeStamp -= Glb.rGameDTime;
            }

            // If the key never fired, the chain is launched now, after the start clip.
            if(_chainFx == null)
            {
                shootChainTime = shootChain(endPos);
            }
            if(!_hitSomething)
            {
                _role.changeAni(_clipwait, true);
                // Waits out the rest of the flight, ending early on a hit.
                while (!_hitSomething && shootChainTime > 0)
                {
                    yield return null;
                    shootChainTime -= Glb.rGameDTime;
                }
            }
            fireEvts("ground", _role, null, this);
            // This first area hit is centred on the planned landing point, not on where the hook
            // stopped.
            hitArea(endPos);
            // Trap roles are not pulled: the skill ends after that area hit.
            if (_role.rMisc._roleType == eRoleType.trap)
            {
                stopAction(false);
                yield break;
            }
            // The pull target is the hook's actual position, checked again for blocking and
            // snapped to terrain.
            endPos = _chainFx.transform.GetChild(0).transform.position;
            endPos = Game_ExFunc.fitOnTerrain(Game_ExFunc.findLineBlockedPos(_role.rTrans.position, endPos));
            Vector3 dis = endPos - _role.rTrans.position;
            dis.y = 0;
            // Pull time is flat distance over _roleFlySpd: 6 units at 12 per second gives 0.5 s.
            float time = dis.magnitude / _roleFlySpd;
            roleFly(endPos, time);
            float aniTime = playAniWithEvts(_role, _clipPull);
            yield return new WaitForSeconds(aniTime);

            // Any pull time beyond the pull clip is filled with the fly clip; a 0.5 s pull with a
            // 0.3 s clip leaves 0.2 s.
            time -= aniTime;
            if (time > 0.0001f)
            {
                _role.changeAni(_clipFly, true);
                yield return new WaitForSeconds(time);
            }

            aniTime = playAniWithEvts(_role, _clipEnd);
            yield return new WaitForSeconds(aniTime);

            stopAction(false);
        }

        public override void stopAction(bool isCancel)
        {
            if(isCancel)
            {
                // A cancelled action snaps the caster back onto the terrain, since it may be
                // stopped partway through the pull.
                _role.rTrans.position = Game_ExFunc.fitOnTerrain(_role.rTrans.position);
            }

            if(_flyTweener != null)
            {
                _flyTweener.Kill();
            }
            _flyTweener = null;

            if (_chainFx != null)
            {
               _chainFx.gameObject.safeDestory();
            }
            cdReset(true);

            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        float shootChain(Vector3 endPos)
        {
            endPos.y += _hammerHookOffset;
            Vector3 startPos = _role.getBonePos(_boneName);
            Vector3 dis = endPos - startPos;
            Vector3 dir = dis.normalized;
            // Flight time is distance over _chainFlySpd, so the speed must be positive.
            float time = dis.magnitude / _chainFlySpd;
            int layerMask = Game_ExFunc.getOppositeLayer(_role);
            _chainFx = creatChain(startPos);

            Transform hookTrans = setHookTrans(startPos, dir);
            // The tween value is ignored. Each update moves the hook by speed times frame time,
            // sweeps forward by _checkSize for opposing roles and kills the tween on the first
            // live role struck. Killing it skips OnComplete, so on a hit the hook stays where it
            // struck.
            _flyTweener = DOTween.To(delegate() { return 0f; }, val =>
            {
                float dis = _chainFlySpd * CommonCode.Glb.rGameDTime;
                Vector3 lastPos = hookTrans.position + dir * dis;
                float dis2 = (lastPos - startPos).sqrMagnitude;
                Game_Role[] targetList = getTargetListByForward(Game_ExFunc.getOppositeLayerE(_role), hookTrans.position, _checkSize, dir, dis, true);
                bool hit = makeHit(targetList);
                _chainFx.SetPosition(1, lastPos);
                hookTrans.position = lastPos;
                if (hit)
                {
                    _hitSomething = true;
                    if (_flyTweener != null)
                    {
                        _flyTweener.Kill();
                    }
                    _flyTweener = null;
                }
            }, 1f, time)
            .SetEase(Ease.Linear)
            .OnComplete(delegate ()
            {
                // Reaching the end counts as a hit, which releases coAction's waits.
                _flyTweener = null;
                _hitSomething = true;
                _chainFx.SetPosition(1, endPos);
                hookTrans.position = endPos;
            });

            return time;
        }

        LineRenderer creatChain(Vector3 pos)
        {
            LineRenderer lr = GameObject.Instantiate(getRepFx(_chainPfb).loaded, pos, Quaternion.identity).GetComponent<LineRenderer>();
            // Both line points start on the bone, so the chain begins with zero length.
            lr.SetPosition(0, _role.getBonePos(_boneName));
            lr.SetPosition(1, _role.getBonePos(_boneName));
            return lr;
        }

        Transform setHookTrans(Vector3 pos, Vector3 dir)
        {
            Transform hookTrans = _chainFx.transform.GetChild(0);
            // Aligns the hook's right axis with the throw direction.
            hookTrans.right = dir;
            hookTrans.position = pos;
            // The throw direction is taken into camera space, and the sprite is flipped vertically
            // when it points to the camera's right.
            Vector4 relativeDir = Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix * (Vector4)dir;
            hookTrans.transform.GetChild(0).GetComponent<tk2dSprite>().FlipY = relativeDir.x > 0;
            return hookTrans;
        }

        bool makeHit(Game_Role[] hitList)
        {
            // Hits only the first live role in the list and reports whether there was one.
            foreach (Game_Role one in hitList)
            {
                if (one == null || !one.rIsAlive)
                {
                    continue;
                }
                onHit(_role, one, this, 0, one.rHitPos, _hitTargetFxPfb);
                return true;
            }

            return false;
        }

        void hitArea(Vector3 pos)
        {
            // Plays the hit sound, shows an area effect sized by the radius prop, then hits each
            // role checkArea finds around pos.
            Ex.fmod_play(_sndHitTarget, _role);
            float radius = Ex.getProp(rRunData, eRoleSkillPropType.radius);
            RefGameObject fxAOE = getRepFx(_hitGroundFxPfb);
            if (fxAOE.loaded != null)
            {
                Game_ExFunc.instFxAOE(fxAOE.loaded, radius, Game_ExFunc.fitOnTerrain(pos));
            }

            System.Action<Game_Role, Game_Role[]> funcEvt = delegate (Game_Role hitOne, Game_Role[] hitList)
            {
                // Extra damage depends on how many roles were caught together.
                float exDamage = getOverlapDamage(hitList.Length);

                Vector3 hitDir = hitOne.rTrans.position - pos;
                // A role exactly at the centre is pushed along the caster's facing.
                if (hitDir == Vector3.zero)
                {
                    hitDir = _role.rwDir;
                }
                onHit(_role, hitOne, this, exDamage, hitDir, _hitTargetFxPfb);
            };

            checkArea(_role, radius, pos, null, funcEvt);
        }

        void roleFly(Vector3 endPos, float time)
        {
            Vector3 startPos = _role.rTrans.position;
            // Moves the caster linearly from start to end over time and updates its grid cell on
            // each step.
            _flyTweener = DOTween.To(delegate() { return 0f; }, val =>
            {
                Vector3 lastPos = startPos + (endPos - startPos) * val;
                _role.rTrans.position = lastPos;
                _role.updateGrid();
            }, 1f, time).OnComplete(delegate ()
            {
                _flyTweener = null;
                _role.rTrans.position = endPos;
                // The landing bonus is added to the stored prop for the landing hit only, then
                // restored.
                float baseRate = Ex.getProp(rRunData, eRoleSkillPropType.atkP_roleRate);
                // For example, a base of 1.0 with _exAtkPRoleRate 0.5 makes the landing hit use
                // 1.5, then 1.0 is written back.
                float atkP_roleRate = baseRate + _exAtkPRoleRate;
                Ex.setProp(rRunData, eRoleSkillPropType.atkP_roleRate, atkP_roleRate);
                fireEvts("ground", _role, null, this);
                hitArea(endPos);
                Ex.setProp(rRunData, eRoleSkillPropType.atkP_roleRate, baseRate);
            });
        }


    }
}
