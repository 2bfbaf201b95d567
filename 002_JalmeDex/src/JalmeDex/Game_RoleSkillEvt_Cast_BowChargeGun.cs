/*
 * Runs a charge-and-release skill. The start key registers this component as a cell on the role
 * and starts updateFire, which polls at a rate set by getCastInv and, once _curCharge reaches
 * _chargeMax, calls fire with triggerFire on itself. triggerFire computes the shot multiplier and
 * starts coAround, a per-frame burst that spreads volleys of fanned projectiles over
 * _curDurationFrame frames, while the end key stops both coroutines and hides the effects. For the
 * player's role only, Update attaches an extra UI to the skill button, whose images reset hides,
 * and the divide key fans out extra projectiles apart from the burst.
 */
using System;
using System.Collections;
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// 短期硬念力炸弹：艾洛斯 - 皇：弓蓄能枪
    /// </summary>
    public class Game_RoleSkillEvt_Cast_BowChargeGun : Game_RoleSkillEvt_Cast
    {
        [SerializeField]
        private string _keyOnStart; // 发射开始
        [SerializeField]
        private string _keyOnEnd; // 发射结束
        /// <summary>
        /// Distance along the aim from the cast position where the firing effect sits and the first
        /// shot of each volley starts; later shots start a random distance up to it.
        /// </summary>
        [SerializeField]
        private float _castDisToRole = 1.5f;
        /// <summary>
        /// Turns per second of the circle effect, since coAround rotates it by 360 × frame time ×
        /// this value every frame.
        /// </summary>
        [SerializeField]
        private float _rotDuration = 1;
        [SerializeField]
        // 一次持续多少帧
        private int _durationFrame = 90;
        /// <summary>
        /// After animation scaling this is both the tick rate per second of updateFire and the
        /// number of frames in each firing window of coAround.
        /// </summary>
        [SerializeField]
        // 发射间隔
        private int _castInv = 30;
        [SerializeField]
        private int _killAddDuration = 60;
        [SerializeField]
        // 最大持续一次持续最终时长
        private int _maxAddDuration = 240;
        /// <summary>
        /// The charge updateFire waits for before triggering a burst.
        /// </summary>
        [SerializeField]
        // 弹药上限
        private int _chargeMax;
        [SerializeField]
        private RefGameObject _uiPfb;
        [SerializeField]
        private RefGameObject _castRootFxPfb; // 发射时的法阵特效
        [SerializeField]
        private RefGameObject _glowFxPfb; // 蓄能发光特效
        [SerializeField]
        private RefGameObject _flowLightFxPfb; // 蓄能时的流光
        [SerializeField]
        private RefGameObject _castFireFxPfb; // 发射时的特效

        [SerializeField]
        private string _chargeFire; // 蓄能完成，可以发射
        /// <summary>
        /// The skill button the extra UI hangs under; a change of button rebuilds the UI.
        /// </summary>
        private Ui_Battle_SkillBtn _parent;
        private Ui_Skill_ExBtn _ui;
        private Image[] _chargeImages;
        private Game_Fx _castRootFx; // 发射法阵
        private Game_Fx _flowLightFx;
        private Game_Fx _castFireFx;
        /// <summary>
        /// Frames left in the current burst; coAround counts it down, and Start and updateFire
        /// refill it from _durationFrame.
        /// </summary>
        private int _curDurationFrame;
        private int _curCharge;
        /// <summary>
        /// Holds the running coAround; while it is non-null, triggerFire starts no second burst.
        /// </summary>
        private IEnumerator _coAround;

        private int getCastInv()
        {
            if (_skill == null)
            {
                return _castInv;
            }
            // Scales the interval by animation speed and truncates: _castInv 30 with scale 1.5
            // gives 20, and with 0.8 gives 37.
            return (int)(_castInv / _skill.getAniScale());
        }

        private bool isPlayer()
        {
            if (_role == null)
            {
                return false;
            }
            // A role counts as the player when it is the registered player or when no player is
            // registered at all; a missing role never does.
            if (GameRolesManager.rwPlayer && GameRolesManager.rwPlayer != _role)
            {
                return false;
            }
            return true;
        }

        protected override void Start()
        {
            base.Start();
            _curCharge = 0;
            // Start fills the burst length so the first trigger gets a full duration.
            _curDurationFrame = _durationFrame;
        }

        private void Update()
        {
            // The extra UI exists only for the player's role.
            if (!isPlayer())
            {
                return;
            }
            if (_role && _uiPfb.loaded && Glb<Ui_Battle_Skills>.Inst)
            {
                var parent = Glb<Ui_Battle_Skills>.Inst.getSkillBtn(_skill);
                // When the skill's button changes, the old UI is destroyed so a fresh one is built
                // under the new button below.
                if (parent && _parent != parent)
                {
                    _parent = parent;
                    if (_ui)
                    {
                        _ui.gameObject.safeDestory();
                    }
                }
                if (_ui == null && _parent)
                {
                    initElementUI();
                }
            }
        }

        private void initElementUI()
        {
            // An extra button already under the parent is reused instead of instantiating a second
            // one.
            var ui = _parent.GetComponentInChildren<Ui_Skill_ExBtn>();
            if (ui == null)
            {
                _ui = GameObject.Instantiate(_uiPfb.loaded, _parent.transform).GetComponent<Ui_Skill_ExBtn>();
            }
            else
            {
                _ui = ui;
            }
            // GetComponentsInChildren puts the mask's own Image first when the mask has one.
            _chargeImages = _ui._mask.transform.GetComponentsInChildren<Image>();
            // Counter-rotating by the button's parent rotation keeps the extra UI upright.
            _ui.transform.localEulerAngles = -_parent.transform.parent.localEulerAngles;
            reset();
        }

        private void OnDestroy()
        {
            if (_role)
            {
                _role.removeCell(this);
            }
            if (_coAround != null)
            {
                _coAround = null;
            }
            if (_castRootFx)
            {
                // Tweens on the circle are killed before it is ended so none keeps running on it.
                _castRootFx.rTrans.DOKill();
                _castRootFx.end();
            }
            if (_castFireFx)
            {
                _castFireFx.end();
            }
            if (_flowLightFx)
            {
                _flowLightFx.end();
            }
            if (_ui)
            {
                _ui.gameObject.safeDestory();
            }
        }

        private void reset()
        {
            // Charge is cleared for every role, while the visuals below are touched only for the
            // player.
            _curCharge = 0;
            if (!isPlayer())
            {
                return;
            }
            if (_flowLightFx)
            {
                _flowLightFx.gameObject.to(false);
            }
            // Starting at index 1 leaves the first image shown and hides the rest.
            for (int i = 1; _chargeImages != null && i < _chargeImages.Length; i++)
            {
                _chargeImages[i].gameObject.to(false);
            }
        }

        public override void fire(string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            Vector3 castPos;
            // Every branch runs inside one try, so an error in any key is logged instead of
            // reaching the caller.
            try
            {
                if (key == _keyOnStart)
                {
                    _role.addCell(this);
                    // The start key adds this as a cell on the role and starts the charge polling.
                    StartCoroutine(updateFire());
                }
                else if (key == _keyOnEnd)
                {
                    if (_role)
                    {
                        _role.removeCell(this);
                    }
                    // StopAllCoroutines halts a running coAround before its own cleanup, so this
                    // branch shrinks the circle, hides the firing effect and clears _coAround
                    // itself.
                    StopAllCoroutines();
                    reset();
                    if (_castRootFx)
                    {
                        _castRootFx.rTrans.DOScale(0, 0.2f);
                    }
                    if (_castFireFx)
                    {
                        _castFireFx.gameObject.to(false);
                    }
                    _coAround = null;
                }
                else if (key == "triggerFire")
                {
                    // 蓄能完成，点放开技能
                    reset();
                    _skill.fireEvts("appear", caster, target, skill, exData);
                    int mulPower = skill.rRunData.getPropInt(eRoleSkillPropType.mul, true);
                    float mulX = skill.rRunData.getProp(eRoleSkillPropType.mul_x, true);
                    // Example: mul 3 and mul_x 0.5 give 4.5, truncated to 4.
                    mulPower = (int)(mulPower * (1 + mulX));
                    if (_role == null)
                    {
                        _role = caster ?? skill.rRole;
                    }
                    if (_skill == null)
                    {
                        _skill = skill;
                    }
                    _castObjReplace = skill.getRepFx(_pfbCastObj);
                    if (_coAround == null)
                    {
                        // The enumerator is stored in _coAround in the same statement that starts
                        // it, so the guard sees the burst at once.
                        StartCoroutine(_coAround = coAround(target, exData, mulPower));
                    }
                }
                else if (key == "divide")
                {
                    // 分灵术
                    int _divide = _skill.rRunData.getPropInt(eRoleSkillPropType.divide, true);
                    // The cast position is index 0 of exData, with Vector3.one passed as the
                    // fallback.
                    castPos = exData.getVal(0, Vector3.one);
                    int castNum = _divide;
                    Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc = null;
                    Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> endFunc = null;
                    hitFunc = delegate (Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, RefGameObject stackPfb, float exDamageX)
                    {
                        // _castDir is a field read when the hit happens, so a later volley that
                        // turns it changes what these callbacks pass on.
                        makeHit(key, fly, hitPos, hitOne, stackPfb, exDamageX, castPos, _castDir);
                    };
                    endFunc = delegate (Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, RefGameObject stackPfb, float exDamageX)
                    {
                        flyEnd(key, fly, hitPos, hitOne, stackPfb, exDamageX, castPos, _castDir);
                    };
                    // This branch sends _divide projectiles through fanCast and leaves charge and
                    // burst state untouched.
                    fanCast(key, target, exData, castPos, castNum, hitFunc, endFunc);
                }
            }
            catch (Exception e)
            {
                CommonCode.Ex.logError(e.ToString());
            }
        }

        private IEnumerator updateFire()
        {
            while (true)
            {
                // 引导时间一定
                yield return new WaitForSeconds((float)1 / getCastInv());
                // The wait above is 1/getCastInv seconds, about 0.033 with an interval of 30;
                // ticks are skipped, not ended, while the skill is inactive or the role or its AI
                // is missing.
                if (_skill == null)
                {
                    continue;
                }
                if (!_skill.isActived())
                {
                    continue;
                }
                if (_role == null)
                {
                    continue;
                }
                if (_role.rAi == null)
                {
                    continue;
                }
                // logic
                float atkDis = _skill.rRunData.getProp(eRoleSkillPropType.atkDis, true);
                Game_Role target = _role.rAi.rwTarget;
                // The AI's target is kept only within attack distance; otherwise the closest
                // opposing role in range is used, which may be null.
                if (target == null || Vector3.Distance(target.rTrans.position, _role.rTrans.position) > atkDis)
                {
                    target = _skill.getRole_closest(_role.rTrans.position, _role.getOppositeLayerE(), atkDis, null);
                }
                // Reaching _chargeMax clears charge, refills the burst length and, unless a burst
                // is already running, triggers one through fire.
                if (_curCharge >= _chargeMax)
                {
                    reset();
                    _curDurationFrame = _durationFrame;
                    if (_coAround == null)
                    {
                        fire("triggerFire", _role, target, _skill);
                    }
                }
            }
        }

        private IEnumerator coAround(Game_Role target, object[] exData, int mulPower)
        {
            float scaleTime = 0.2f;
            if (_castRootFxPfb.loaded)
            {
                if (_castRootFx == null)
                {
                    // The circle is created once under the role's transform and lifted so its
                    // world height matches the role's hit position.
                    _castRootFx = Game_ExFunc.instFx(_skill.getRepFx(_castRootFxPfb).loaded, Vector3.zero, 0f, _role.rTrans).GetComponent<Game_Fx>();
                    _castRootFx.rTrans.localPosition = new Vector3(0, _role.rHitPos.y - _castRootFx.rTrans.position.y, 0);
                }
                if (_castRootFx)
                {
                    _castRootFx.rTrans.DOScale(1, scaleTime);
                    // The volley loop starts only after the circle has grown to full size.
                    yield return new WaitForSeconds(scaleTime);
                }
            }

            Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc = null;
            Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> endFunc = null;
            // Both counters start at -1, so the first frame opens a firing window and the next
            // frame fires a volley at once.
            int mulInv = -1;
            int castInv = -1;
            while (_curDurationFrame > 0)
            {
                // One iteration per frame, so _curDurationFrame counts frames.
                yield return null;
                // Spins the circle only when it exists.
                if (_castRootFx)
                {
                    _castRootFx.rTrans.Rotate(new Vector3(0, 360f * Glb.rGameDTime * _rotDuration, 0));
                }
                // A missing, dead or fake-killed role ends the burst early, going straight to the
                // cleanup after the loop.
                if (_role == null || !_role.rIsAlive || _role.rwFakeKill)
                {
                    break;
                }
                _curDurationFrame--;
                // castInv counts down the frames of a window; mulInv counts frames until the next
                // volley within it.
                if (castInv > 0)
                {
                    castInv--;
                    mulInv--;
                    if (mulInv <= 0)
                    {
                        // The gap to the next volley starts at getCastInv / mulPower, at least one
                        // frame.
                        mulInv = CommonCode.Ex.max(getCastInv() / mulPower, 1);
                        // 散射数
                        int castNum = 1;
                        // mulPower/getCastInv() 含小数时增加资源额
                        if (getCastInv() < mulPower)
                        {
                            // More shots than window frames: a volley every frame with 1 +
                            // mulPower / getCastInv shots; an interval of 20 with mulPower 50
                            // gives 3.
                            if (mulPower / getCastInv() >= 1)
                            {
                                castNum += (mulPower / getCastInv());
                            }
                            int extraNum = mulPower % getCastInv();
                            // 这个阶段需要额外多增加castNum
                            if (getCastInv() - castInv < extraNum)
                            {
                                // Frames elapsed in the window are getCastInv - castInv; while
                                // fewer than mulPower % getCastInv have passed one shot is added,
                                // so with 20 and 50 the first nine volleys carry 4.
                                castNum++;
                            }
                        }
                        else
                        {
                            // castInv/mulPower 含小数是增加时间
                            if ((getCastInv() / mulPower) >= 1)
                            {
                                // Fewer shots than frames: one shot per volley and the gap grows
                                // by getCastInv / mulPower again; an interval of 30 with mulPower
                                // 4 gives 7 + 7.
                                mulInv += (getCastInv() / mulPower);
                            }
                            int extraNum = getCastInv() % mulPower;
                            // 这个阶段需要额外多等mul_inv
                            if (castInv - getCastInv() < extraNum)
                            {
                                // castInv - getCastInv is negative after the decrement while the
                                // interval holds steady, so this frame is added too: 30 and 4 end
                                // with a gap of 15.
                                mulInv++;
                            }
                        }
                        // The target is replaced only when it is gone, dead or fake-killed, by the
                        // closest opposing role within attack distance.
                        if (target == null || !target.rIsAlive || target.rwFakeKill)
                        {
                            float atkDis = _skill.rRunData.getProp(eRoleSkillPropType.atkDis, true);
                            target = _skill.getRole_closest(_role.rTrans.position, _role.getOppositeLayerE(), atkDis, null);
                        }
                        (Vector3, Vector3) calRes = calPosAndDisVec(target, exData);
                        // calPosAndDisVec supplies the cast position and the vector toward the
                        // target, whose direction becomes the base aim.
                        Vector3 castPos = calRes.Item1;
                        Vector3 disVec = calRes.Item2;
                        _castDir = disVec.normalized;
                        if (_castFireFxPfb.loaded)
                        {
                            // The firing effect is created once, then reshown, moved and turned to
                            // the new aim on every volley.
                            if (_castFireFx == null)
                            {
                                _castFireFx = Game_ExFunc.instFx(_skill.getRepFx(_castFireFxPfb).loaded,
                                    castPos + _castDir * _castDisToRole, 1, null).GetComponent<Game_Fx>();
                            }
                            _castFireFx.gameObject.to(true);
                            _castFireFx.rTrans.position = castPos + _castDir * _castDisToRole;
                            _castFireFx.setDir(_castDir);
                        }
                        // castPos and disVec are declared per volley, so each volley's callbacks
                        // keep that volley's values.
                        hitFunc = delegate (Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, RefGameObject stackPfb, float exDamageX)
                        {
                            makeHit("", fly, hitPos, hitOne, stackPfb, exDamageX, castPos, disVec);
                        };
                        endFunc = delegate (Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, RefGameObject stackPfb, float exDamageX)
                        {
                            flyEnd("", fly, hitPos, hitOne, stackPfb, exDamageX, castPos, disVec);
                        };
                        // The fan spans _fanAngleInv per gap, capped at _fanAngle: with 10, 30 and
                        // 5 shots it spans 30 degrees with shots 7.5 apart.
                        float castAngle = (_fanAngleInv * (castNum - 1)) > _fanAngle ? _fanAngle : (_fanAngleInv * (castNum - 1));
                        float castAngleInv = castNum > 1 ? (castAngle / (castNum - 1)) : _fanAngleInv;
                        // Turning by half the span first centres the fan on the aim.
                        _castDir = castNum > 1 ? CommonCode.Ex.rotateY(_castDir, castAngle * 0.5f) : _castDir;
                        for (int i = 0; i < castNum; i++)
                        {
                            Vector3 useCastPos = castPos;
                            if (i != 0)
                            {
                                _castDir = CommonCode.Ex.rotateY(_castDir, -castAngleInv);
                                // Later shots step one gap each and start a random distance up to
                                // _castDisToRole out.
                                useCastPos = castPos + _castDir * CommonCode.Ex.rand(0, _castDisToRole);
                            }
                            else
                            {
                                // 第一枚随机偏移
                                _castDir = CommonCode.Ex.rotateY(_castDir, CommonCode.Ex.rand(-1, 2) * castAngleInv);
                                // The random turn above carries over to the later shots, shifting
                                // the whole fan; this first shot starts the full _castDisToRole
                                // out.
                                useCastPos = castPos + _castDir * _castDisToRole;
                            }
                            // Each shot is spawned through defaultCast with this volley's
                            // callbacks.
                            defaultCast(target, useCastPos, hitFunc, endFunc);
                        }
                    }
                }
                else
                {
                    // Opening a window uses one frame with no volley and replays the cast and
                    // shout sounds, once per window.
                    castInv = getCastInv();
                    _sndCast.fmod_play(_role);
                    _sndShout.fmod_play(_role);
                }
            }
            // On a normal exit the circle shrinks, the firing effect hides and _coAround is
            // cleared so the next trigger can start a burst; a stop by the end key skips this.
            if (_castRootFx)
            {
                _castRootFx.rTrans.DOScale(0f, scaleTime);
            }
            if (_castFireFx)
            {
                _castFireFx.gameObject.to(false);
            }
            _coAround = null;
        }
    }
}
