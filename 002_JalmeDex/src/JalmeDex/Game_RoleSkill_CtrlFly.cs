/*
 * Runs a held, channelled skill: a start clip plays, and on its cast event a row of shaking
 * projectiles is spawned under one shared pivot object, which dashes out and then keeps drifting
 * toward a point set by a direction and a distance rate. The direction comes from player stick
 * input sent through onMsg once the start clip has finished, or from coAIChangeDir, which re-aims
 * at the AI target every 0.05 s. coAction owns the per-frame loop that drains mana and moves the
 * pivot. That loop ends on a key release through use(false), a failed mana check or an optional AI
 * timeout, and stopAction then sinks the projectiles and resets the cooldown. _ctrlDir, _disRate,
 * _startPos and _flyPosBase are shared across these paths.
 */
using UnityEngine;

#region

using System;
using System.Collections.Generic;
using System.Collections;
using CommonCode;
using Spine;
using DG.Tweening;
using Random = System.Random;

#endregion

namespace JalmeDex
{
    public class Game_RoleSkill_CtrlFly : Game_RoleSkill
    {
        /// <summary>
        /// Fraction of the skill's atkDis that the pivot travels. The AI coroutine keeps it at most
        /// 1; player input sets it from message argument 2, with 0.3 when that argument is absent.
        /// </summary>
        private float _disRate = 1f;

        [SerializeField]
        private string         _evtKeyCast = "da";

        [SerializeField]
        private int _flyNum = 1;

        [SerializeField]
        private float _moveSpd = 9f;

        /// <summary>
        /// Written by onMsg, coAIChangeDir and coAction, and read every frame by the channel loop.
        /// </summary>
        private Vector3 _ctrlDir; //当前方向

        /// <summary>
        /// Holds every projectile spawned by a cast event; stopAction and OnDestroy send each one
        /// sinking and then clear the list.
        /// </summary>
        private List<Game_CastObj> _flyList = new List<Game_CastObj>(16);

        /// <summary>
        /// Delay in seconds after the dash before the skill releases itself; a value of 0 or less
        /// disables it.
        /// </summary>
        private float _aiTimeOut = -1f;

        /// <summary>
        /// Kept so a later use() or stopAction can stop the coroutine. While it is null, coAction
        /// starts with a full distance rate.
        /// </summary>
        private IEnumerator _coAIChangeDir;
        private Vector3 _startPos;

        [Header("------")]
        [SerializeField]
        private string _clipStart = null;

        [SerializeField]
        private string _clipLoop = null;

        /// <summary>
        /// Above 0.0001, this distance (capped at atkDis) replaces atkDis × _disRate for the
        /// opening dash.
        /// </summary>
        [SerializeField]
        private float _firstFlyDis = 0f;

        [SerializeField]
        private RefGameObject _castPfb = null;

        [SerializeField]
        private RefGameObject _fxHitPfb = null;

        [SerializeField]
        private float _heightFix = 0f;

        [SerializeField]
        private Vector3 _shakeVec;

        /// <summary>
        /// Holds one looping shake tween per projectile; each is killed on stop or destroy.
        /// </summary>
        private List<Tweener> _shakeTweenList = new List<Tweener>(16);


        [SerializeField]
        private bool _reTargetOnEnd = false;


        [Header("-audio-")]
        [SerializeField]
        private Game_RoleAudio _sndHit = null;


        #region Method

        public override bool isActionSkill()
        {
            return true;
        }

        protected void Update()
        {
            updateCd();
        }


        /// <summary>
        /// A form type other than none makes the skill usable at once. Otherwise a
        /// disableActionSkill value above 0.5 blocks it, and the cooldown and mana checks must both
        /// pass.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }
            if (Ex.getProp(_role.getFData()   , eRolePropType.disableActionSkill, _role) > 0.5f)
            {
                return false;
            }
            //冷却检查
            if (!isCdOK())
            {
                return false;
            }
            if(!isManaOk())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Pending auto-release delay. It is nulled when killed so that a callback that still fires
        /// does nothing.
        /// </summary>
        private Tweener _aiTween;
        /// <summary>
        /// True while the skill is held; the channel loop in coAction runs until use(false) clears
        /// it.
        /// </summary>
        private bool _keepAction = false;
        /// <summary>
        /// Current world position of the pivot. The dash tween advances it first, and the channel
        /// loop then carries on from where the dash stopped.
        /// </summary>
        private Vector3 _flyPosBase;
        /// <summary>
        /// Non-null while the 0.3 s dash runs; onMsg ignores input and coAction waits until it
        /// clears.
        /// </summary>
        private Tweener _startTween;

        public override bool use(bool isKeyDown = true,params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                {
                    return(false);
                }
                return(true);
            }

            if (isKeyDown)
            {
                // A key press needs a living AI target reference; without one nothing starts.
                Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
                if (target == null)
                {
                    return false;
                }
                string cmd = CommonCode.Ex.getVal<string>(msgData, 0, "");
                // Coroutine steering is used when the caller passes "AIMode" or an auto-release
                // delay is set. Any earlier steering coroutine is stopped first, so only one of
                // them writes _ctrlDir.
                if (cmd == "AIMode" || _aiTimeOut > 0f)
                {
                    if (_coAIChangeDir != null)
                    {
                        StopCoroutine(_coAIChangeDir);
                    }
                    StartCoroutine(_coAIChangeDir = coAIChangeDir(target));
                }
                return _role.action(this, target);
            }
            else
            {
                // A release ends coAction's channel loop on its next frame, and coAction then
                // calls stopAction.
                _keepAction = false;
                return(false);
            }
        }

        /// <summary>
        /// Becomes true when the start clip completes. Until then, stick input is dropped so the
        /// cast direction stays as aimed.
        /// </summary>
        private bool _openInput = false;
        /// <summary>
        /// Empty pivot that parents every projectile, so moving or turning it moves the whole row.
        /// </summary>
        private GameObject _point;
        private Vector3 _pointDir;

        public override object onMsg( params object[] rawData)
        {
            if(this == null) return null; //for warning
            string head = CommonCode.Ex.getVal<string>(rawData, 0, "");


            if (head.Equals("msg_setSkillData") )
            {
                if (_startTween != null)
                {
                    return null;
                }
                if(!_openInput) return null;

                Vector2 idir = CommonCode.Ex.getVal<Vector2>(rawData, 1, Vector2.zero);
                // Stick x maps to the camera's right and stick y to rCamDirWithoutY. For example,
                // input (1, 1) normalises to about (0.71, 0.71) and mixes the two axes equally.
                idir.Normalize();

                var c = Glb<Game_CamMgr>.Inst;
                Vector3 xDir = c.rTrans.right * idir.x;
                Vector3 yDir = c.rCamDirWithoutY * idir.y;

                Vector3 dir = (xDir + yDir);
                _ctrlDir = dir;
                _disRate = CommonCode.Ex.getVal<float>(rawData, 2, 0.3f);


            }
            else if (head.Equals(name) )
            {
                // A message whose head equals this component's name sets the auto-release delay; a
                // missing value gives -1, which disables it.
                _aiTimeOut = CommonCode.Ex.getVal<float>(rawData, 1, -1);
            }

            return null;
        }

        private IEnumerator coAIChangeDir(Game_Role target = null)
        {
            // coAction later overwrites _startPos at the cast event. The loop reads the field on
            // every pass, so it follows that change.
            _startPos = _role.rTrans.position;
            while (true)
            {
                if (this == null || _role == null || !_role.rIsAlive)
                {
                    yield break;
                }
                // When the target has died, the AI is asked for a new one. If there is still no
                // living target, the coroutine polls again after 0.2 s.
                if (target == null || !target.rIsAlive)
                {
                    if (_role.rAi != null)
                    {
                        _role.rAi.reTarget();
                        target = _role.rAi.rwTarget;
                    }
                    if (target == null || !target.rIsAlive)
                    {
                        yield return new WaitForSeconds(0.2f);
                        continue;
                    }
                }
                float fly_dis = Ex.getProp(rRunData, eRoleSkillPropType.atkDis);
                Vector3 ctrlDir = target.rTrans.position - _startPos;
                ctrlDir.y  = 0f;
                // Example: a target 6 units away horizontally with atkDis 10 gives a rate of 0.6;
                // a target 15 units away caps it at 1.
                _disRate = CommonCode.Ex.min(ctrlDir.magnitude / fly_dis, 1f);
                _ctrlDir = ctrlDir.normalized;
                yield return new WaitForSeconds(0.05f);
            }
        }

        private void aiTimeOutStop()
        {
            use(false);
        }

        /// <summary>
        /// 计算技能倍率(主要是动作速度与技能自身持续时间的关系)
        /// </summary>
        private void setSkillSpd()
        {
            // This runs at the start of coAction, before getAniScale is read for the start clip.
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipStart);
            calculateSkillSpd();
        }


        public override IEnumerator coAction(Game_Role target)
        {
            _keepAction = true;
            _openInput = false;
            setSkillSpd();
            float fly_dis = Ex.getProp(rRunData, eRoleSkillPropType.atkDis);
            _role.faceTo(target);
            // The first direction is the facing after turning to the target; steering or stick
            // input replaces it later.
            _ctrlDir = _role.rwDir;
            if (_coAIChangeDir == null)
            {
                _disRate = 1;
            }
            // Shared hit callback for all projectiles. A null victim is ignored; otherwise damage
            // is applied along the projectile's right axis. The hit prefab is then spawned as a
            // pooled effect, or, when tagged cast_obj, as a cast object initialised with the
            // action's target rather than the victim.
            Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc = delegate(Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, RefGameObject stackPfb, float exDamage)
            {
                if (hitOne == null) return;
                Ex.fmod_play(_sndHit, _role);
                onHit(_role, hitOne, this, exDamage, fly.rTrans.right);

                if (_fxHitPfb.loaded == null || _fxHitPfb.loaded.tag != eTag.cast_obj.ToString())
                {
                    if (_fxHitPfb.loaded != null)
                    {
                        RefGameObject refGo = getRepFx(_fxHitPfb);
                        GameObject fxPfb = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(refGo, hitOne.rHitPos);
                        Game_Fx hitFx = fxPfb.GetComponent<Game_Fx>();
                        hitFx.setDir(fly.rTrans.right);

                        hitFx.setScale(_role, hitOne, 1f);
                    }
                }
                else
                {
                    GameObject castFx = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(_fxHitPfb, hitOne.rHitPos);
                    Game_CastObj hitCast = castFx.GetComponent< Game_CastObj>();
                    hitCast.init(_role, target, this);
                }
            };

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            // Provisional start point, recomputed from rAtkPos when the cast event fires. The
            // lambda and the channel loop below share this captured local, so the loop's limitPos
            // uses the recomputed value.
            var myStartPos = _role.rTrans.position;
            myStartPos.y += _heightFix;
            _startPos = myStartPos;
            var aniEntry = _role.changeAni(_clipStart, false, false);
            aniEntry.TimeScale = getAniScale();
            // Only the _evtKeyCast event spawns projectiles, but every event, that one included,
            // is forwarded to fireEvts and notify.
            aniEntry.Event += (TrackEntry trackEntry, Spine.Event e) =>
                {
                    if (e.Data.Name == _evtKeyCast)
                    {
                        float ss = Ex.getProp(rRunData, eRoleSkillPropType.radius);
                        // Example: with _flyNum 3 and radius 1, the integer 3/2 is 1, so
                        // totalWidth is 1×1 + 0.5 = 1.5. startPos is offset 1.5 along perp, and
                        // the loop places projectiles at +1.5, 0 and −1.5.
                        float totalWidth = _flyNum / 2 * ss + (_flyNum % 2 == 0 ? 0 : ss / 2f );
                        myStartPos = _role.rAtkPos;
                        myStartPos.y = _role.rTrans.position.y + _heightFix;
                        _startPos = myStartPos;
                        // _ctrlDir turned 90° about the vertical axis, giving the row's sideways
                        // axis.
                        Vector3 perp = Quaternion.Euler(0, 90, 0) * _ctrlDir;

                        Vector3 disDir = -perp;

                        Vector3 startPos = myStartPos + perp * (_flyNum / 2 * totalWidth);

                        _point = new GameObject();
                        _point.transform.position = myStartPos;
                        _point.transform.right = _ctrlDir;

                        for (int i = 0; i < _flyNum; ++i)
                        {
                            Vector3 setPos = startPos + disDir * (i * totalWidth);

                            // Each projectile is created under the pivot and then placed in world
                            // space; hitFunc is attached before init runs.
                            Game_CastObj fly = UnityEngine.Object.Instantiate(getRepFx(_castPfb).loaded, _point.transform).  GetComponent< Game_CastObj>();
                            fly.transform.position = setPos;
                            fly._evtHit += hitFunc;
                            fly.init(_role, target, this, _role.rwDir);
                            _flyList.Add(fly);

                            //创建抖动
                            Transform sprite = fly.transform.GetChild(0);
                            // Shakes the first child's local position for 5 s per loop (vibrato 8,
                            // randomness 90, no fade) and repeats 1000 times, so in practice the
                            // wobble lasts until the tween is killed.
                            var tween = DOTween.Shake(
                                () => { return sprite.transform.localPosition; },
                                (val) => { sprite.transform.localPosition = val; },
                                5f, 
                                _shakeVec, 8, 90, false)
                                .SetLoops(1000);
                            _shakeTweenList.Add(tween);
                        }
                        // Example: with fly_dis 10 and _disRate 1, a target 4 units away cuts the
                        // dash to 4.
                        float tempFlyDis = _firstFlyDis > 0.0001f
                            ? CommonCode.Ex.min(_firstFlyDis, fly_dis)
                            : fly_dis * _disRate;
                        if (target)
                        {
                            float dis = Vector3.Distance(myStartPos, target.rTrans.position.fitOnTerrain());
                            tempFlyDis = CommonCode.Ex.min(tempFlyDis, dis);
                        }

	                    Vector3 endPos = myStartPos + _ctrlDir * tempFlyDis;
	                    // The getter returns a constant, so the tween drives val from 0 to 1 over
	                    // 0.3 s with OutCirc easing. Each step moves the pivot along the line from
	                    // the start point to endPos and stores the position in _flyPosBase.
	                    _startTween = DOTween.To(
		                    () => {
			                    return 0;
		                    },
		                    (val) => {
			                    _flyPosBase = myStartPos + (endPos - myStartPos) * val;
			                    _point.transform.right = _role.rwDir;
			                    _point.transform.position = _flyPosBase;
		                    },
		                    1f, 0.3f
	                    ).SetEase(Ease.OutCirc)
		                    .OnComplete(() =>
		                                {
			                                // Clearing this releases coAction's wait and lets
			                                // onMsg accept stick input again.
			                                _startTween = null;
		                                });
                    }
	                fireEvts(e.Data.Name, _role, target, this);
	                _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
                };
            aniEntry.Complete += (TrackEntry e) =>
                {
                    _openInput = true;
                    _role.changeAni(_clipLoop, true, true);

                };



            // Waits out the start clip at its scaled speed, then waits for the dash to finish.
            yield return new WaitForSeconds(aniEntry.Animation.Duration / aniEntry.TimeScale);
            while(_startTween!=null)
            {
	            yield return null;
            }

            if (_aiTimeOut > 0f)
            {
                _aiTween = CommonCode.Ex.delayCall(_aiTimeOut, () =>
                                                        {
                                                            // stopAction nulls _aiTween after killing it, so a
                                                            // callback arriving afterwards does nothing.
                                                            if (_aiTween == null)
                                                            {
                                                                return;
                                                            }
                                                            aiTimeOutStop();
                                                        });
            }


            while (_keepAction)
            {
                // The channel ends when the mana check fails. Otherwise, mana is spent each frame
                // in proportion to smoothDeltaTime.
                if (!isManaOk(-1f))
                {
                    break;
                }
                costMana(Time.smoothDeltaTime);


                // Recomputed every frame, so changes to the direction or rate from input or
                // steering move the goal.
                Vector3 limitPos = myStartPos + _ctrlDir * fly_dis * _disRate;

                Vector3 toDis = limitPos - _flyPosBase;
                toDis.y = 0f;
                // Within 0.5 units horizontally (0.25 squared) the pivot snaps to the limit.
                // Otherwise it steps toward it at _moveSpd; for example, 9 × 0.016 s moves it
                // about 0.14 per frame.
                if (toDis.sqrMagnitude < 0.25f)
                {
                    _flyPosBase = limitPos;
                }
                else
                {
                    toDis = toDis.normalized;
                    Vector3 moveStep = toDis * _moveSpd * Time.smoothDeltaTime;
                    _flyPosBase += moveStep;
                }

                if (_point != null)
                {
                    _point.transform.position = _flyPosBase;
                    // Points the pivot's right axis horizontally from the role toward the pivot,
                    // so the row faces away from the caster as it moves.
                    _pointDir = _point.transform.position - _role.rTrans.position;
                    _pointDir.y = 0f;
                    _point.transform.right = _pointDir;
                }
                yield return null;
            }
            stopAction(false);
            if (_reTargetOnEnd && _role.rAi != null)
            {
                _role.rAi.reTarget();
            }
        }

        /// <summary>
        /// Kills the shakes, sinks each remaining projectile 4 units over 1 s before destroying it,
        /// and cancels the auto-release. Unlike stopAction, it does not touch the pivot, cooldown,
        /// events or steering coroutine.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var tween in _shakeTweenList)
            {
                if (tween != null)
                {
                    tween.Kill();
                }
            }
            _shakeTweenList.Clear();
            foreach (var fly in _flyList)
            {
                if (fly != null)
                {
                    var flyPos = fly.rTrans.position;
                    flyPos.y -= 4f;
                    fly.rTrans.DOMove(flyPos, 1f).SetEase(Ease.InCirc).OnComplete(() =>
                    {
                        if (fly != null)
                        {
                            fly.gameObject.safeDestory();
                        }
                    });
                }
            }
            _flyList.Clear();
            if (_aiTween != null)
            {
                _aiTween.Kill();
                _aiTween = null;
            }
        }

        /// <summary>
        /// 调用这里，那么表示外部不在需要这个技能控制器了
        /// </summary>
        /// <param name="isCancel"></param>
        public override void stopAction(bool isCancel)
        {
            // The pivot is detached first so the channel loop's null check stops moving it. It is
            // destroyed after 1.2 s, which is longer than the 1 s sink of its projectiles.
            var tempPoint = _point;
            _point = null;
            if (_startTween != null)
            {
                _startTween.Kill();
                _startTween = null;
            }
            CommonCode.Ex.delayCall(this, 1.2f, () => { tempPoint.safeDestory(); });
            foreach (var tween in _shakeTweenList)
            {
                if (tween != null)
                {
                    tween.Kill();
                }
            }
            _shakeTweenList.Clear();
            foreach (var fly in _flyList)
            {
                if (fly != null)
                {
                    // The shaking first child is removed at once; the projectile body then sinks 4
                    // units over 1 s with InCirc easing and destroys itself.
                    fly.transform.GetChild(0).gameObject.safeDestory();
                    var flyPos = fly.rTrans.position;
                    flyPos.y -= 4f;
                    fly.rTrans.DOMove(flyPos, 1f).SetEase(Ease.InCirc).OnComplete(() =>
                    {
                        if (fly != null)
                        {
                            fly.gameObject.safeDestory();
                        }
                    });
                }
            }
            _flyList.Clear();
            cdReset();
            fireEvts("end", _role, null, this, isCancel);

            _role.notify("msg_on_skillEvt", _role, null, this, "end");

            // Stopping steering here keeps it from writing _ctrlDir and _disRate later. Nulling
            // the field makes the next coAction begin with a full rate.
            if (_coAIChangeDir != null)
            {
                StopCoroutine(_coAIChangeDir);
                _coAIChangeDir = null;
            }
            if (_aiTween != null)
            {
                _aiTween.Kill();
                _aiTween = null;
            }
        }

        #endregion

    }
}
