/*
 * Runs a two-stage grapple: the start animation fires a chain that flies to the target, and the
 * chain then holds the target for a limited time. `coAction` plays the start clip and, on its
 * "ji_fang" event, calls `shootChain`. It waits until the chain lands or the target dies, then
 * hands off to `coLink` without waiting for it. If the target moves beyond the skill radius while
 * linked, `coLink` turns AI off and tweens the caster onto the target with `roleFly`. `_target`,
 * `_chainFx`, `_targetBuff` and `_flyTweener` hold the live chain state, which `stopAction` (on
 * cancel) and `OnDestroy` tear down.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using DG.Tweening;

namespace JalmeDex
{
    public class Game_RoleSkill_BoundMan : Game_RoleSkill
    {
        [SerializeField]
        private string _clipStart;
        [SerializeField]
        private string _clipPull;
        [SerializeField]
        private string _clipFly;
        [SerializeField]
        private string _clipEnd;

        [SerializeField]
        private float _chainDuration;

        [SerializeField]
        private float _chainFlyTime;

        [SerializeField]
        private float _roleFlyTime;

        [SerializeField]
        private RefGameObject _chainPfb;

        [SerializeField]
        private RefGameObject _targetBuffPfb;

        [SerializeField]
        private RefGameObject _hitTargetFxPfb;

        [SerializeField]
        private Game_RoleAudio _sndHitTarget;

        /// <summary>
        /// Chain line created by `shootChain`. Point 0 follows the caster's "atk" bone and point 1
        /// follows the chain tip or the target.
        /// </summary>
        private LineRenderer _chainFx;
        /// <summary>
        /// Buff put on the target when the chain lands; `coLink`, `stopAction` and `OnDestroy`
        /// remove it by name.
        /// </summary>
        private Game_RoleBuff _targetBuff;
        /// <summary>
        /// Holds either the chain-flight tween or the caster-flight tween. Each tween clears it in
        /// its own OnComplete, so a non-null value means a flight is still running.
        /// </summary>
        private Tweener _flyTweener;
        private const string _boneName = "atk";
        public override bool isActionSkill()
        {
            return true;
        }
        /// <summary>
        /// Set only by the chain tween's OnComplete; `coAction` polls it to know the chain reached
        /// the target.
        /// </summary>
        private bool _hitSomething;
        /// <summary>
        /// Records that `coLink` switched AI off, so a cancel in `stopAction` knows to switch it
        /// back on.
        /// </summary>
        private bool _aiDisabled;
        Game_Role _target;
        /// <summary>
        /// Keeps the chain's start on the "atk" bone every frame, and its end on the target's hit
        /// point while a target is set.
        /// </summary>
        protected void Update()
        {
            updateCd();
            if (_role != null && _chainFx != null)
            {
                _chainFx.SetPosition(0, _role.getBonePos(_boneName, 0f));
                if (_target)
                {
                    _chainFx.SetPosition(1, _target.rHitPos);
                }
            }
        }

        /// <summary>
        /// A non-none form type is treated as passive and is always usable. An active use is
        /// refused when the disableActionSkill prop is above 0.5, while on cooldown, or when mana
        /// is short.
        /// </summary>
        public override bool canUse()
        {
            //被动技能返回true; 
            if (getFormType() != eRoleSkill_FormType.none) 
                return true;

            if (_role.getFData(false).getProp(eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;
            if (!isCdOK())
                return false;
            if (!isManaOk(-1f))
                return false;

            return true;
        }
        /// <summary>
        /// Passive forms start the action with no target. Active use starts only on key down and
        /// takes the AI's current target, or null when the role has no AI.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            //被动技能直接处理吧
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (_role.action(this, null) == false)
                    return false;
                return true;
            }

            if (isKeyDown)
            {
                var target = _role.rAi != null ? _role.rAi.rwTarget : null;
                return _role.action(this, target);
            }

            return false;
        }

        /// <summary>
        /// Resets the skill duration before adding the start clip's length, so the speed
        /// calculation sees only this clip and not time left over from an earlier use.
        /// </summary>
        private void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipStart);
            calculateSkillSpd();
        }

        /// <summary>
        /// Cooldown and mana are spent up front, so a later cancel does not refund them.
        /// </summary>
        public override IEnumerator coAction(Game_Role target)
        {
            cdReset(true);
            costMana();

            setSkillSpd();
            _role.faceTo(target);

            _target = target;
            _hitSomething = false;

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            //播放动画
            var aniTimeStamp = playAniWithEvts(_role, _clipStart, target, (key) =>
            {
                if (key == "ji_fang")
                {
                    shootChain(target);
                }
            });

            //额外的时间, 方便逻辑的控制
            while (aniTimeStamp > 0f || (_hitSomething == false && target != null && target.rIsAlive))
            {
                aniTimeStamp -= Glb.rGameDTime;
                yield return null;
            }
            if (!_hitSomething && _flyTweener != null)
            {
                _flyTweener.Kill();
                _flyTweener = null;
            }

            // Started as a separate coroutine, so `coAction` ends here while the link keeps
            // running.
            StartCoroutine(coLink(target));

        }

        /// <summary>
        /// Holds the link for up to `_chainDuration` seconds and stops early if either side dies.
        /// If the target breaks the radius, `canSprite` is set and the caster dashes to it after
        /// the chain and buff are removed.
        /// </summary>
        private IEnumerator coLink(Game_Role target)
        {
            var timeStamp = 0f;
            var canSprite = false;
            while (timeStamp < _chainDuration)
            {
                timeStamp += Glb.rGameDTime;
                yield return null;

                if (target == null || !target.rIsAlive || !_role.rIsAlive)
                {
                    break;
                }

                if (checkTargetOutRange(target))
                {
                    canSprite = true;
                    break;
                }
            }

            if (_chainFx != null)
                Ex_GameObject.safeDestory(_chainFx.gameObject);
            if(_targetBuff)
                _target.delBuff(_targetBuff.name);

            fireEvts("endAoeFx", _role, _target, this);

            if (canSprite)
            {
                _role.faceTo(target);
                fireEvts("chong", _role, _target, this);  

                // AI is switched off for the dash; `_aiDisabled` lets a cancel in `stopAction`
                // switch it back on.
                _role.rAi.to(false);
                _aiDisabled = true;
                _role.actionStop();
                _role.changeAni(_clipFly, true);

                // The fly clip loops for 0.3s before the tween moves the caster; the coroutine
                // then waits the full `_roleFlyTime` so the end clip starts after the landing.
                yield return new WaitForSeconds(0.3f);
                roleFly(_roleFlyTime, target);
                yield return new WaitForSeconds(_roleFlyTime);

                fireEvts("chongEnd", _role, _target, this);
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipEnd));
                _role.rAi.to(true);
                _aiDisabled = false;
            }
        }
        /// <summary>
        /// Creates the chain at the bone and tweens a 0→1 value linearly over `_chainFlyTime`. Each
        /// step places the tip along the line from the current bone position to the target's
        /// current hit point, so the tip follows a moving target.
        /// </summary>
        private void shootChain(Game_Role target)
        {
            fireEvts("shoot", _role, _target, this);

            var pos = _role.getBonePos(_boneName);

            _chainFx = creatChain(pos);
            _flyTweener =
                DOTween.To(
                    () => { return 0f; },
                    (val) => 
                    {
                        var chainPos = Vector3.Lerp(_role.getBonePos(_boneName), target.rHitPos, val);
                        _chainFx.SetPosition(1, chainPos);
                    },
                    1f, 
                    _chainFlyTime
                )
                .SetEase(Ease.Linear)
                .OnComplete(() => 
                {
                    _flyTweener = null;
                    // Landing sets `_hitSomething`, which releases the wait loop in `coAction`.
                    // The buff is only added if its prefab is loaded.
                    _hitSomething = true;

                    _chainFx.SetPosition(1, target.rHitPos); 

                    if (_targetBuffPfb.loaded)
                    {
                        _targetBuff = _target.addBuff(_targetBuffPfb.loaded, _role, this);
                    }
                    fireEvts("shootEnd", _role, _target, this);
                });
        }
        /// <summary>
        /// Only a cancel snaps the caster back onto the terrain and clears the chain, buff, tween
        /// and AI lock. The "end" event and notify are sent in both cases.
        /// </summary>
        public override void stopAction(bool isCancel)
        {
            if (isCancel)
            {
                _role.rTrans.position = _role.rTrans.position.fitOnTerrain();
                if (_chainFx != null)
                    Ex_GameObject.safeDestory(_chainFx.gameObject);
                if (_targetBuff)
                    _target.delBuff(_targetBuff.name);
                if(_flyTweener != null)
                {
                    _flyTweener.Kill();
                    _flyTweener = null;
                }
                if (_aiDisabled && _role.rAi != null)
                {
                    _role.rAi.to(true);
                    _aiDisabled = false;
                }
            }
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        private LineRenderer creatChain(Vector3 pos)
        {
            // The prefab goes through `getRepFx` and must carry a LineRenderer. Both points start
            // on the bone, so the chain begins with zero length.
            var spc = Instantiate(getRepFx(_chainPfb).loaded, pos, Quaternion.identity).GetComponent<LineRenderer>();
            spc.SetPosition(0, _role.getBonePos(_boneName));
            spc.SetPosition(1, _role.getBonePos(_boneName));

            return spc;
        }

        /// <summary>
        /// Compares horizontal distance only, with y zeroed, against the skill's radius prop. For
        /// example, with the caster at (0,0,0) and the target at (3,5,4), the distance is 5; with a
        /// radius of 4 this returns true.
        /// </summary>
        private bool checkTargetOutRange(Game_Role target)
        {
            var disVec = target.rTrans.position - _role.rTrans.position;
            disVec.y = 0;
            var dir = disVec.magnitude;

            var range = Ex.getProp(rRunData, eRoleSkillPropType.radius, true);

            return (dir > range);
        }

        /// <summary>
        /// Lerps the caster from its start position toward the target's current hit point, updating
        /// the grid each step. On completion it snaps onto the terrain at the target. If the target
        /// is still alive, it spawns the hit fx and calls `onHit` with 0f.
        /// </summary>
        private void roleFly(float time, Game_Role target)
        {
            var startPos = _role.rTrans.position;
            _flyTweener = DOTween.To(
                () => { return 0f; },
                (val) => 
                {
                    var pos = Vector3.Lerp(startPos, target.rHitPos, val);
                    _role.rTrans.position = pos;
                    _role.updateGrid();
                },
                1f, 
                time
            )
            .OnComplete(() => 
            {
                _flyTweener = null;

                _role.rTrans.position = target.rHitPos.fitOnTerrain();

                if (target && target.rIsAlive)
                {
                    if (_hitTargetFxPfb.loaded)
                        Game_ExFunc.instFxHit(_hitTargetFxPfb.loaded, target, null, null);
                    onHit(_role, target, this, 0f, target.rHitPos);
                }
            });
        }

        /// <summary>
        /// Cleans up any live chain, buff and tween, and switches AI back on regardless of
        /// `_aiDisabled`.
        /// </summary>
        private void OnDestroy()
        {
            if (_chainFx)
                Ex_GameObject.safeDestory(_chainFx.gameObject);
            if (_targetBuff)
                _target.delBuff(_targetBuff.name);
            if (_flyTweener != null)
                _flyTweener.Kill();
            _flyTweener = null;
            _role.rAi.to(true);
        }
    }
}
