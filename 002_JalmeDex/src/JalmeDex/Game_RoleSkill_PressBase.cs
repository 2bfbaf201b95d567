/*
 * Provides the shared base for held skills: a key press validates and starts the role action, and
 * releasing the key clears _keepAction so the subclass loop in coAction ends. While _openInput is
 * set, onMsg turns player stick input into a camera-relative facing. In AI mode, coAIChangeDir
 * instead fires a direction toward the AI target every 0.05 s. move advances the role along its
 * facing each frame, slides along walls, and switches between the move and idle clips. stopAction
 * clears the per-cast state, starts cooldown handling and fires the "end" events, routing them
 * through the summoner's main attack skill when the role is a substitute.
 */
using System.Collections;
using CommonCode;
using Spine;
using UnityEngine;

namespace JalmeDex
{
    public abstract class Game_RoleSkill_PressBase : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        protected float _checkInv = 1;

        [SerializeField]
        protected string _clipStart;

        [SerializeField]
        protected string _clipXh_Move;

        [SerializeField]
        protected string _clipXh_Idle;

        [SerializeField]
        protected string _clipEnd;

        /// <summary>
        /// Loop flag for subclasses: set when the action starts and cleared by use(false) on key
        /// release.
        /// </summary>
        protected bool _keepAction;
        /// <summary>
        /// Gate for onMsg; while it is false, direction input is ignored.
        /// </summary>
        protected bool _openInput;
        /// <summary>
        /// Last animation track started by playMoveAni or playIdleAni; it is compared with the
        /// role's current track so a looping clip is not restarted every frame.
        /// </summary>
        protected TrackEntry _track;
        /// <summary>
        /// Charge-speed bonus computed in use; subclasses add 1 to it to scale how fast _waitTime
        /// grows.
        /// </summary>
        protected float _chargeUpRate;
        protected float _waitTime;
        IEnumerator _coAIChangeDir;

        public override bool isActionSkill()
        {
            return true;
        }

        protected void Update()
        {
            updateCd();
        }

        //----------------------------------------

        public override bool canUse()
        {
            switch (getFormType())
            {
                case eRoleSkill_FormType.none:
                    {
                        //disable
                        if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
                        {
                            return false;
                        }
                        //cd
                        if (isCdOK() == false)
                        {
                            return false;
                        }
                        //mana
                        if (isManaOk() == false)
                        {
                            return false;
                        }
                        break;
                    }
                default:
                    break;
            }
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            switch (getFormType())
            {
                default:
                    {
                        //do action
                        if (_role.action(this) == false)
                        {
                            return false;
                        }
                        break;
                    }
                case eRoleSkill_FormType.none:
                    {
                        if (isKeyDown)
                        {
                            //
                            //options
                            //
                            Game_Role aTarget = _role.rAi != null ? _role.rAi.rwTarget : null;
                            //skill direct control
                            if (rSkillDirCtrl)
                            {
                                //is aimode
                                bool isAIMode = msgData.getVal<string>(0, "") == "AIMode";
                                //use condition, specially for direction skill
                                if (checkUseCondition(aTarget, isAIMode) == false)
                                {
                                    return false;
                                }
                                //not direction ctrl skill
                                if (isAIMode)
                                {
                                    // An AI-mode press needs a target unless the second argument
                                    // is "NoTarget". Any running steering coroutine is stopped
                                    // before a new one starts, so only one steers at a time.
                                    if(msgData.getVal<string>(1, "") != "NoTarget" && aTarget == null)
                                    {
                                        return false;
                                    }
                                    //stop
                                    if (_coAIChangeDir != null)
                                    {
                                        StopCoroutine(_coAIChangeDir);
                                    }
                                    StartCoroutine(_coAIChangeDir = coAIChangeDir(aTarget));
                                }
                            }
                            else
                            {
                                //use condition
                                if (checkUseCondition(aTarget, false) == false)
                                {
                                    return false;
                                }
                            }
                            //
                            // reset rt data
                            //
                            resetRunData();
                            //charge up
                            var chargeUpRate = Ex.getProp(rRunData, eRoleSkillPropType.chargeUpRate);
                            // The raw rate is passed through the property manager, which may
                            // adjust it for this role before it is stored.
                            _chargeUpRate = SingletonUnity<Glb_SkillPropManager>.Instance.getPropChange(_role, eRoleSkillPropType.chargeUpRate, chargeUpRate, new object[] { "msg_on_update", _role, null, this });
                            //
                            // do action
                            //
                            if (_role.action(this, aTarget) == false)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // Key release: clearing _keepAction lets the subclass loop finish on
                            // its next check; the false return means no new action was started.
                            _keepAction = false;
                            return false;
                        }
                        break;
                    }
            }
            return true;
        }

        protected void openInput()
        {
            //set pos
            if (rSkillDirCtrl)
            {
                // Only skills with direction control accept steering input.
                _openInput = true;
            }
        }

        public override object onMsg(params object[] rawData)
        {
            if (rawData.getVal<string>(0, "").Equals("msg_setSkillData"))
            {
                // Input that arrives before openInput or after stopAction is dropped.
                if (_openInput == false)
                {
                    return null;
                }
                //input dir
                Vector2 inputDir = rawData.getVal<Vector2>(1, Vector2.zero);
                inputDir.Normalize();
                //camera space
                Game_CamMgr camMgr = Glb<Game_CamMgr>.Inst;
                // The stick's x maps to the camera's right and its y to the camera's flattened
                // forward, so pushing up always means away from the camera.
                Vector3 rightDir = camMgr.rTrans.right * inputDir.x;
                Vector3 forwardDir = camMgr.rCamDirWithoutY * inputDir.y;
                Vector3 desDir = rightDir + forwardDir;
                if (desDir != Vector3.zero)
                {
                    desDir = desDir.normalized;
                    Vector3 curDir = _role.rwDir;
                    // Already facing the target direction: the method returns before firing the
                    // event.
                    if (_role.rwDir == desDir)
                    {
                        return null;
                    }
                    //rotate
                    if (Vector3.Angle(curDir, desDir) > 0.1f)
                    {
                        // Turns at most 12.56 radians per second of game time. Example: a 0.02 s
                        // frame allows about 0.25 rad (about 14°). Gaps under 0.1° snap directly
                        // to the target direction.
                        curDir = Vector3.RotateTowards(curDir, desDir, 12.56f * Glb.rGameDTime, 10000f);
                    }
                    else
                    {
                        curDir = desDir;
                    }
                    _role.rwDir = curDir;
                    _role.showHintDir(true, curDir);
                }
                // Also fires with a zero vector when the stick is centred, since desDir is only
                // checked for rotation.
                fireEvts("msg_setSkillData", null, null, this, new object[] { desDir });
            }
            return null;
        }

        /// <summary>
        /// Steering loop for AI-controlled presses; runs until the component is destroyed or the
        /// role dies, or until stopAction stops it.
        /// </summary>
        IEnumerator coAIChangeDir(Game_Role target = null)
        {
            Vector3 desPos = _role != null && _role.rIsAlive ? _role.rwDir : new Vector3(0, 0, 0);
            while (true)
            {
                //destroy
                if (this == null || _role == null || _role.rIsAlive == false)
                {
                    yield break;
                }
                //
                if (target == null || target.rIsAlive == false)
                {
                    //if summon not init rwDir , only expend summoner's rwDir
                    if (_role.name.StartsWith("substitute")) _role.rwDir = _role.rwSummoner.rwDir;
                    if (_role.rAi != null)
                    {
                        _role.rAi.reTarget();
                        target = _role.rAi.rwTarget;
                    }
                    if (target == null || target.rIsAlive == false)
                    {
                        // With no live target after retargeting, it retries every 0.2 s instead of
                        // every frame.
                        yield return new WaitForSeconds(0.2f);
                        continue;
                    }
                }
                // The direction is flattened to the ground plane before normalising, so height
                // differences do not tilt it.
                desPos = target.rTrans.position - _role.rTrans.position;
                desPos.y = 0;
                desPos.Normalize();
                //
                fireEvts("msg_setSkillData", null, null, this, new object[] { desPos });
                //
                yield return new WaitForSeconds(0.05f);
            }
        }

        void aiTimeOutStop()
        {
            // Acts as a key release.
            use(false);
        }
        //-----
        protected void setSkillSpeed(params string[] clips)
        {
            // Order matters: the duration is cleared, each clip's animation length is added, and
            // only then is the skill speed computed from the total.
            resetSkillDuration();
            foreach (var clip in clips)
            {
                addAniDurInSkillDur(_role, clip);
            }
            calculateSkillSpd();
        }
        public bool rIsFinishCharge
        {
            // True once the accumulated charge reaches this cast's pressTime.
            get { return _waitTime >= Ex.getProp(rRunData, eRoleSkillPropType.pressTime); }
        }
        protected void playMoveAni()
        {
            //already play
            if (_role.rCurAniTrack == _track && _track != null && _track.Animation.Name == _clipXh_Move)
            {
                return;
            }
            _track = _role.changeAni(_clipXh_Move, true);
            //
            float mSpd = _role.getMoveSpd(false);
            // The playback rate scales with the ratio of speeds, and the divisor is floored at 0.1
            // to avoid dividing by zero. Example: a move speed of 3 against a current move speed
            // of 6 gives a time scale of 0.5.
            float aSpd = Ex.max(_role.rCurMoveSpd, 0.1f);
            float spdRate = mSpd / aSpd;
            _track.TimeScale = spdRate;
        }

        protected void playIdleAni()
        {
            if (_role.rCurAniTrack == _track && _track != null && _track.Animation.Name == _clipXh_Idle)
            {
                return;
            }
            _track = _role.changeAni(_clipXh_Idle, true);
        }

        protected void move(bool isSelfMove = false)
        {
            if (_role == null || _role.rIsAlive == false)
            {
                return;
            }
            //move
            float moveSpd = 0;
            if (isSelfMove)
            {
                //move spd
                moveSpd = _role.getMoveSpd(true);
            }
            else
            {
                //move spd
                float slow = Game_GlbRtData.rGlbRoleConditionData(_role, "pressSkillMove");
                // Held movement uses the role's initial move speed times the "pressSkillMove"
                // condition factor. Example: 5 × 0.4 = 2 units per second; the moveStop flag
                // forces it to 0.
                moveSpd = Ex.getProp(_role.rwInitData, eRolePropType.moveSpd, (Game_Role)null) * slow;
                //disable
                if (Ex.getPropBool(_role.getFData(), eRolePropType.moveStop))
                {
                    moveSpd = 0;
                }
            }
            // Speeds below 0.01 count as standing still, so the idle clip plays and the position
            // is left unchanged.
            if (moveSpd < 0.01f)
            {
                playIdleAni();
                return;
            }
            float offset = moveSpd * Glb.rGameDTime;
            //check move able 
            var pos = _role.rTrans.position + _role.rwDir * offset;
            // The step target is snapped to the terrain. If nobody can stand there, moveWithWall
            // tries a slide along the obstacle, and a null result means the role stays put and
            // idles.
            pos = Game_ExFunc.fitOnTerrain(pos);
            if (Game_ExFunc.checkStandPosValid(pos) == false)
            {
                var checkMoveRes = Game_ExFunc.moveWithWall(_role.rTrans.position, _role.rwDir, offset);
                if (checkMoveRes == null)
                {
                    playIdleAni();
                    return;
                }
                pos = checkMoveRes.Item1;
            }

            _role.rTrans.position = pos;
            // The grid is refreshed after every position change.
            _role.updateGrid(); 

            //animation
            playMoveAni();
        }

        public override void stopAction(bool isCancel)
        {
            _openInput = false;
            _role.showHintDir(false, new Vector3());
            _track = null;
            _waitTime = 0;
            // Cooldown is handled on every stop, whether released, out of mana or cancelled.
            cdReset(true);
            // A substitute's end event is fired on its summoner's main attack skill, so listeners
            // on the summoner see the skill end.
            if (_role._misc.IsSubstitute) {
                Game_Role role = _role.rwSummoner;
                Game_RoleSkill mainSkill = role.rMainAttckSkill;
                mainSkill.fireEvts("end", role, null, mainSkill, isCancel);
                role.notify("msg_on_skillEvt", role, null, this, "end");
            }
            else {
                fireEvts("end", _role, null, this, isCancel);
                _role.notify("msg_on_skillEvt", _role, null, this, "end");
            }
            // The AI steering coroutine is stopped so it cannot keep firing direction events after
            // the skill ends.
            if (_coAIChangeDir != null)
            {
                StopCoroutine(_coAIChangeDir);
                _coAIChangeDir = null;
            }
        }
    }
}
