/*
 * Runs a held shield stance. Events of the start clip create the start and pincer effects and show
 * a bone-attached shield, and then the role idles while mana drains each frame. The hold ends on
 * key release, when mana runs out or, in AI mode, when _aiTime elapses; then "run" fires, the end
 * clip plays and stopAction tears everything down. In AI mode, use starts coAIChangeDir, which
 * keeps sending the direction to the AI target. A non-null _coAIChangeDir is also what the hold
 * loop reads as AI mode, so stopAction stops and clears it.
 */
using System.Collections;
using CommonCode;
using Spine.Unity;
using UnityEngine;
using static CommonCode.Ex;

namespace JalmeDex
{
    /// <summary>
    /// 闭合技能
    /// </summary>
    public class Game_RoleSkill_ParcloseFrom : Game_RoleSkill
    {
        /// <summary>
        /// Its duration counts toward skill speed, and every event of this clip calls createFx,
        /// whatever its key.
        /// </summary>
        [Header("------")]
        [SerializeField]
        private string _clipStart;
        [SerializeField]
        private string _clipMove;
        [SerializeField]
        private string _clipIdle;
        [SerializeField]
        private string _clipEnd;
        [SerializeField]
        private RefGameObject _startFxPfb;
        [SerializeField]
        private RefGameObject _parcloseFxPfb;



        /// <summary>
        /// 检测间隔
        /// </summary>
        [SerializeField]
        private float _checkInv = 0.1f;
        /// <summary>
        /// AI模式存续时间
        /// </summary>
        [SerializeField]
        private float _aiTime;

        /// <summary>
        /// Set in coAction and cleared by use(false) on key release, which ends the hold loop.
        /// </summary>
        private bool _keepAction;

        private Game_Fx _parcloseFx;
        private Game_Fx _startFx;
        /// <summary>
        /// Found once in init and toggled visible in createFx and hidden in endFx.
        /// </summary>
        private BoneFollower _boneShield;
        /// <summary>
        /// The running direction coroutine in AI mode; it stays null in player mode, which leaves
        /// the hold loop without a time limit.
        /// </summary>
        IEnumerator _coAIChangeDir;

        /// <summary>
        /// 钳子长度一半
        /// </summary>
        private float _lengthHalf = 2f; // 基础长度的一半
        private const float _baseLengthHalf = 2f;
        /// <summary>
        /// 钳子特效位置对象
        /// </summary>
        private Transform _parcloseFxTrans;
        /// <summary>
        /// 钳子宽度一半
        /// </summary>
        private const float _widthHalf = 0.15f;

        /// <summary>
        /// 模型移动偏移
        /// </summary>
        private const float _offset = 1f;
        /// <summary>
        /// Effects are placed _disFromRole + _widthHalf = 1.95 units ahead of the role.
        /// </summary>
        [SerializeField]
        /// <summary>
        /// 角色钳子方向点
        /// </summary>
        private float _disFromRole = 1.8f;

        /// <summary>
        /// Tracks whether the move clip is playing; playIdleAni acts only while this is true.
        /// </summary>
        private bool _isMove;
        private bool _openInput;

        public override void init(Game_Role role)
        {
            base.init(role);
            // Passing true includes inactive children, so a shield that starts hidden is still
            // found.
            _boneShield = _role.rAni.GetComponentInChildren<BoneFollower>(true);
        }

        public override bool isActionSkill()
        {
            return true;
        }

        protected void Update()
        {
            updateCd();
        }

        /// <summary>
        /// Form-type skills bypass every check. Otherwise the disable property, cooldown and mana
        /// are tested in that order.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }

            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
            {
                return false;
            }

            if (!isCdOK())
            {
                return false;
            }

            if (!isManaOk(-1f))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// On key down, form-type skills act without a target; otherwise AI mode is chosen when
        /// msgData[0] equals "AIMode". A key release only clears _keepAction and returns false.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                // 检测换型技能执行
                if (!_role.action(this))
                {
                    return false;
                }

                return true;
            }

            if (isKeyDown)
            {
                var target = _role.rAi != null ? _role.rAi.rwTarget : null;
                bool aiMode = CommonCode.Ex.getVal(msgData, 0, "") == "AIMode";
                if (!checkUseCondition(target, aiMode))
                {
                    return false;
                }
                // AI mode needs a target, and the direction coroutine is restarted so only one
                // instance runs.
                if (aiMode)
                {
                    if (target == null)
                    {
                        return false;
                    }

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
                _keepAction = false;
                return false;
            }
        }

        /// <summary>
        /// Every 0.05 s this sends the flat unit direction to the target. For example, a role at
        /// (0,0,0) and a target at (3,2,4) give (3,0,4), which normalizes to (0.6,0,0.8).
        /// </summary>
        private IEnumerator coAIChangeDir(Game_Role target = null)
        {
            Vector3 lastDir = _role != null && _role.rIsAlive ? _role.rwDir : Vector3.zero;
            while (true)
            {
                // The coroutine stops itself once the skill object is destroyed or the role is
                // missing or dead.
                if (this == null || _role == null || !_role.rIsAlive)
                {
                    yield break;
                }
                
                // When the target is lost, the AI retargets; if there is still no live target, it
                // retries every 0.2 s without sending a direction.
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

                lastDir = target.rTrans.position - _role.rTrans.position;
                lastDir.y = 0f;
                lastDir = lastDir.normalized;
                
                fireEvts("msg_setSkillData", null, null, this, lastDir);
                yield return new WaitForSeconds(0.05f);
            }
        }

        private void aiTimeOutStop()
        {
            use(false);
        }

        /// <summary>
        /// Only the start and end clip durations enter the skill duration; the idle hold is not
        /// counted.
        /// </summary>
        private void setSkillSpeed()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipStart);
            addAniDurInSkillDur(_role, _clipEnd);
            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            // Paired with removeCell in stopAction, which runs on both a normal end and a cancel.
            _role.addCell(this);
            _keepAction = true;
            _lengthHalf = Ex.getProp(rRunData, eRoleSkillPropType.radius, true);
            setSkillSpeed();

            //触发技能开始事件
            fireEvts("press", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "press");

            _openInput = true;

            // 播放开始动作
            if (CommonCode.Ex.isNotNull(_clipStart))
            {
                float clip_dur = playAniWithEvts(_role, _clipStart, null, (key) =>
                {
                    createFx();
                });
                yield return new WaitForSeconds(clip_dur);
            }

            // _isMove is set first so playIdleAni switches to _clipIdle and then clears it.
            _isMove = true;
            // 播放待机动作
            playIdleAni();

            // 检测法术间隔
            float checkStamp = -1f;

            // 执行法术
            float timeLeft = _aiTime;
            // The hold ends on key release, when _aiTime runs out (AI mode only), or when mana
            // runs out. In AI mode with _aiTime at 0 or less the loop body never runs.
            while (_keepAction && (_coAIChangeDir == null || timeLeft > 0f)) // 执行动作保持下去
            {
                if (checkStamp < 0f)
                {
                    checkStamp = _checkInv;
                }

                // A failed mana test ends the hold, but "run" and the end clip still follow.
                if (!isManaOk(Glb.rGameDTime))
                {
                    break;
                }

                costMana(Glb.rGameDTime);

                checkStamp -= Glb.rGameDTime;
                // timeLeft falls in player mode too, but the loop condition ignores it there.
                timeLeft -= Glb.rGameDTime;

                yield return null;
            }

            // 触发技能执行事件
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            // 播放扫地技能
            if (CommonCode.Ex.isNotNull(_clipEnd))
            {
                float clip_dur = playAniWithEvts(_role, _clipEnd, null, (key) =>
                {
                });
                yield return new WaitForSeconds(clip_dur);
            }

            stopAction(false);
        }

        private void playMoveAni()
        {
            if (_isMove)
            {
                return;
            }

            float skillSpd = _role.getMoveSpd(false);
            float curSpd = CommonCode.Ex.max(_role.rCurMoveSpd, 0.1f);
            float scale = skillSpd / curSpd;
            _role.changeAni(_clipMove,true).TimeScale = scale;
            _isMove = true;
        }

        private void playIdleAni()
        {
            if (!_isMove)
            {
                return;
            }

            _role.changeAni(_clipIdle, true);
            _isMove = false;
        }

        /// <summary>
        /// 检测钳子位置是否合法
        /// </summary>
        /// <param name="moveLen"></param>
        /// <returns>0-不可移动；1-不需要处理墙面；2-处理墙面可移动；</returns>
        private int checkParclosePosValid(float moveLen, out Vector3 dir)
        {
            dir = Vector3.zero;
            Vector3 orgPos = _role.rTrans.position; // 原始位置
            Vector3 parclosePos = getParclosePos(orgPos); // 钳子的位置点
            Vector3 corner_left = getLeftCornerPoint(parclosePos); // 过钳子长度的一半
            Vector3 corner_right = getRightCornerPoint(parclosePos); // 过钳子长度的一半

            Vector3 targetPos_left = corner_left + _role.rwDir * moveLen; // 假设移动后点
            Vector3 targetPos_right = corner_right + _role.rwDir * moveLen; // 假设移动后点
            bool isleftValid = Game_ExFunc.checkStandPosValid(Game_ExFunc.fitOnTerrain(targetPos_left));
            bool isRightValid = Game_ExFunc.checkStandPosValid(Game_ExFunc.fitOnTerrain(targetPos_right));
            if (!isleftValid && !isRightValid)
            {
                // 左侧和右侧都不合法，直接终止移动
                return 0;
            }
            else if (isleftValid && isRightValid)
            {
                // 均合法，直接移动
                return 1;
            }
            else
            {
                // 检测墙壁
                var ituple = Game_ExFunc.moveWithWall(isleftValid ? corner_right : corner_left, _role.rwDir, moveLen);
                if (ituple == null)
                {
                    return 0;
                }

                dir = ituple.Item2;
                orgPos = V3_add(_role.rTrans.position, dir * moveLen);
                parclosePos = getParclosePos(orgPos);
                // 合法性检查
                if (!Game_ExFunc.checkStandPosValid(Game_ExFunc.fitOnTerrain(isleftValid ? getLeftCornerPoint(parclosePos) : getRightCornerPoint(parclosePos))))
                {
                    return 0;
                }
                return 2;
            }
        }
        /// <summary>
        /// 获取钳子的位置点
        /// </summary>
        /// <param name="resPos"></param>
        /// <returns></returns>
        private Vector3 getParclosePos(Vector3 resPos)
        {
            return V3_add(resPos, V3_multi(_role.rwDir, _disFromRole + _widthHalf));
        }
        /// <summary>
        /// 获取钳子的位置点
        /// </summary>
        /// <param name="resPos"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        private Vector3 getParclosePos(Vector3 resPos, Vector3 dir)
        {
            return V3_add(resPos, V3_multi(dir, _disFromRole + _widthHalf));
        }
        /// <summary>
        /// 获取左角点
        /// </summary>
        /// <param name="parclosePos"></param>
        /// <returns></returns>
        private Vector3 getLeftCornerPoint(Vector3 parclosePos)
        {
            Vector3 leftDir = CommonCode.Ex.rotateY(_role.rwDir, 90); // 垂直
            return V3_add(parclosePos, V3_multi(_role.rwDir, _widthHalf + _offset), V3_multi(leftDir, _lengthHalf));
        }
        /// <summary>
        /// 获取右角点
        /// </summary>
        /// <param name="parclosePos"></param>
        /// <returns></returns>
        private Vector3 getRightCornerPoint(Vector3 parclosePos)
        {
            Vector3 rightDir = -CommonCode.Ex.rotateY(_role.rwDir, 90); // 垂直
            return V3_add(parclosePos, V3_multi(_role.rwDir, _widthHalf + _offset), V3_multi(rightDir, _lengthHalf));
        }

        /// <summary>
        /// 创建收钳子的特效
        /// </summary>
        private void createFx()
        {
            // 触发收钳子特效
            Vector3 parclosePos = V3_add(_role.rTrans.position, V3_multi(_role.rwDir, _disFromRole + _widthHalf));
            // The start effect is spawned through instFx. The pincer effect is created only when
            // its prefab is loaded, and its right axis is turned to the facing.
            if (_startFxPfb.loaded)
            {
                _startFx = Game_ExFunc.instFx(getRepFx(_startFxPfb).loaded, parclosePos, 1f).GetComponent<Game_Fx>();
            }

            if (_boneShield)
            {
                _boneShield.gameObject.to(true);
            }

            if (_parcloseFxPfb.loaded)
            {
                GameObject holder = Instantiate(getRepFx(_parcloseFxPfb).loaded, parclosePos, Quaternion.identity);
                _parcloseFxTrans = holder.transform;
                _parcloseFxTrans.right = _role.rwDir;
                _parcloseFx = holder.GetComponent<Game_Fx>();
            }
        }

        /// <summary>
        /// Each effect ends itself through selfEnd; effects that were never created or are already
        /// destroyed evaluate false and are skipped.
        /// </summary>
        private void endFx()
        {
            if (_startFx)
            {
                _startFx.selfEnd();
            }
            
            if (_parcloseFx)
            {
                _parcloseFx.selfEnd();
            }
            
            if (_boneShield)
            {
                _boneShield.gameObject.to(false);
            }
        }

        /// <summary>
        /// Runs on both a normal end and a cancel. It undoes coAction's setup, resets the cooldown,
        /// fires "end" with the cancel flag, and stops the AI coroutine so a later player use has
        /// no time limit.
        /// </summary>
        public override void stopAction(bool isCancel)
        {
            _role.removeCell(this);
            _openInput = false;
            _role.showHintDir(false);
            cdReset(true);
            _role.clearImmuneRole();
            endFx();

            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");

            if (_coAIChangeDir != null)
            {
                StopCoroutine(_coAIChangeDir);
                _coAIChangeDir = null;
            }
        }
    }
}
