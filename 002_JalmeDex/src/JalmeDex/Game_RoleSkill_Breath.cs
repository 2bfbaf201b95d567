/*
 * Runs a held, channelled breath attack that the role drives as an action. A key-down `use` starts
 * `coAction`, and a key-up `use` clears `_keepAction` so the channel loop ends. `coAction` plays
 * the start clip and spawns the effect at the first cast bone the role has. On each loop pass it
 * re-aims the beam, and at intervals scaled by animation speed it spends mana and damages living
 * roles inside a cone in front of the shoot position. Direction input arrives through `onMsg` only
 * while `_openInput` is set, and an AI timeout can end the channel automatically. `stopAction`
 * ends the effect, resets cooldown, fires the end events and kills the timeout tween.
 */
using CommonCode;
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    // 欧皇射线
    public class Game_RoleSkill_Breath : Game_RoleSkill
    {
        [Header("------")]
        private static IEnumerable _boneList = Const._boneList;
        /// <summary>
        /// The tick length is later divided by `getAniScale` and floored at 0.1 seconds.
        /// </summary>
        [SerializeField] private float _checkInv = 1f;      // 造成伤害的时间间隔
        /// <summary>
        /// Degrees of yaw the beam turns per loop pass while `_chaseTarget` steering is active.
        /// </summary>
        [SerializeField] private float _chaseSpd = 0.5f;
        /// <summary>
        /// Half-angle in degrees of the hit cone around `_shootDir`. Chase steering starts once the
        /// target is beyond 80% of it, e.g. 30 gives a turn when the target is more than 24 degrees
        /// off.
        /// </summary>
        [SerializeField] private float _breathAngle = 30;
        /// <summary>
        /// Bone names tried in order. The first one the role has sets the shoot position; if none
        /// match, the position keeps its last value, which starts at the role centre.
        /// </summary>
        [SerializeField] private string[] _castBone;
        [SerializeField] private string _clipStart;
        [SerializeField] private string _clipName;
        [SerializeField] private string _clipStop;
        /// <summary>
        /// Extra wait after the effect spawns and before the first damage tick. Values of 0.01 or
        /// less skip the wait.
        /// </summary>
        [SerializeField] private float _checkDelay;
        /// <summary>
        /// When set, the beam steers itself toward the target and direction messages from `onMsg`
        /// are ignored.
        /// </summary>
        [SerializeField] private bool _chaseTarget;
        [SerializeField] private RefGameObject _breathPfb;
        [SerializeField] protected bool _reTargetOnEnd;

        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndHit;

        /// <summary>
        /// True from the start of `coAction` until `stopAction`; direction messages steer the beam
        /// only in that window.
        /// </summary>
        private bool _openInput;
        private Vector3 _shootPos;

        Vector3 _shootDir;
        Game_Fx _fx;
        private Tweener _aiTween;
        private float _aiTimeOut = -1;    // ai释放时间限制(timeout后释放 <0无限制)
        /// <summary>
        /// The channel loop runs while this is true. A key-up `use`, including the AI timeout path,
        /// clears it.
        /// </summary>
        private bool _keepAction;

        // 是否是持续施法技能 
        public override bool isActionSkill()
        {
            return true;
        }

        protected void Update()
        {
            updateCd();
        }

        // 是否允许使用
        public override bool canUse()
        {
            // Form-type skills bypass every other check.
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }
            // A `disableActionSkill` value above 0.5 is treated as on.
            if (Ex.getProp(_role.getFData(false), eRolePropType.disableActionSkill, _role) > 0.5f)    // 禁用动作型技能
            {
                return false;
            }
            if (!isCdOK())
            {
                return false;
            }
            if (!isManaOk())
            {
                return false;
            }
            return true;
        }

        // 使用技能
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            // In a form state the action starts with no target and no use-condition check.
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this, null, false))
                {
                    return false;
                }
                return true;
            }
            if (isKeyDown)
            {
                // An AI-controlled role aims at its AI target; otherwise the condition check gets
                // null.
                Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
                if (!checkUseCondition(target))
                {
                    return false;
                }
                if (!_role.action(this, target, false))
                {
                    return false;
                }
                return true;
            }
            else
            {
                // Releasing only clears the flag. The loop sees it on its next pass and runs the
                // stop sequence, so this call returns false.
                _keepAction = false;
            }
            return false;
        }

        // is setting skill dir
        public override object onMsg(params object[] rawData)
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // late messages are dropped here.
            if (this == null)
            {
                return null;
            }

            // ai 目标信息
            if (!_chaseTarget && Ex.getVal(rawData, 0, "").Equals("msg_setSkillData"))
            {
                if (_openInput)
                {
                    // The 2D input is mapped onto the camera: x along the camera's right, y along
                    // its flattened forward. For example, (1,1) normalizes to about (0.71,0.71),
                    // blending right and forward equally.
                    Vector2 dir = Ex.getVal(rawData, 1, Vector2.zero);
                    dir.Normalize();
                    Game_CamMgr cam = Glb<Game_CamMgr>.Inst;
                    Vector3 rightDir = cam.rTrans.right * dir.x;
                    Vector3 downDir = cam.rCamDirWithoutY * dir.y;
                    Vector3 totalDir = rightDir + downDir;
                    // A zero vector keeps the previous direction, but the event below still
                    // forwards the zero vector.
                    if (totalDir != Vector3.zero)
                    {
                        totalDir.Normalize();
                        _shootDir = totalDir;
                        _role.showHintDir(true, _shootDir);
                    }
                    fireEvts("msg_setSkillData", null, null, this, new object[] { totalDir });
                }
            }

            // ai释放时间限制
            if (Ex.getVal(rawData, 0, "").Equals(this.name))
            {
                // A message whose first entry equals this object's name sets the AI time limit; a
                // missing value gives -1, meaning no limit.
                _aiTimeOut = Ex.getVal(rawData, 1, -1f);
            }
            return null;
        }

        void aiTimeOutStop()
        {
            // Follows the same path as a key release.
            use(false);
        }

        private void setSkillSpd()
        {
            // 技能施法速度计算
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipStart);
            addAniDurInSkillDur(_role, _clipStop);
            calculateSkillSpd();
        }

        /// <summary>
        /// Kills a pending timeout tween so its delayed call does not run after this component is
        /// gone.
        /// </summary>
        void OnDestroy()
        {
            if (_aiTween != null)
            {
                _aiTween.Kill(false);
                _aiTween = null;
            }
        }

        public override IEnumerator coAction(Game_Role target)
        {
            // The beam starts along the role's current facing.
            _shootDir = _role.rwDir;
            _keepAction = true;
            _openInput = true;
            setSkillSpd();
            if (Ex.isNotNull(_clipStart))
            {
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipStart));
            }
            // 如果ai释放 则超时后自动释放
            if (_aiTimeOut > 0)
            {
                // The timeout starts only after the start clip has finished. The callback checks
                // `_aiTween` because `stopAction` clears it.
                _aiTween = Ex.delayCall(_aiTimeOut, () =>
                {
                    if (_aiTween == null)
                    {
                        return;
                    }
                    aiTimeOutStop();
                });
            }
            _role.changeAni(_clipName, true, true);
            yield return null;

            fireEvts("run", _role, target, this);                    // 通过事件方式  输出伤害
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            // The same radius sets both the hit range and the effect scale.
            float radius = Ex.getProp(rRunData, eRoleSkillPropType.radius, true);
            _shootPos = _role.rCenterPos;       // 攻击点

            yield return null;
            refreshShootPos();

            // 创建特效
            RefGameObject fxRes = getRepFx(_breathPfb);
            if (fxRes.loaded != null)
            {
                // The effect is parented to the role, but its position and direction are still set
                // again on every loop pass.
                _fx = GameObject.Instantiate(fxRes.loaded, _shootPos, Quaternion.identity).GetComponent<Game_Fx>();
                _fx.rTrans.parent = _role.rTrans;
                _fx.setDir(_shootDir);
                _fx.setScale(null, null, radius);
            }
            if (_checkDelay > 0.01f)
            {
                yield return new WaitForSeconds(_checkDelay);
            }
            Game_ExFunc.getOppositeLayer(_role);
            // Starting at 0 makes the first loop pass deal damage at once.
            float checkStamp = 0;

            while (_keepAction)
            {
                _role.rwDir = _shootDir;
                refreshShootPos();
                if (_fx != null)
                {
                    _fx.setDir(_shootDir);
                    _fx.rTrans.position = _shootPos;
                }
                if (_chaseTarget && target != null && target.rIsAlive)
                {
                    // The target offset is measured horizontally from the role's position, while
                    // the hit cone is measured from `_shootPos`.
                    Vector3 shootPos2Target = target.rTrans.position - _role.rTrans.position;
                    shootPos2Target.y = 0;
                    float angle = Vector3.Angle(shootPos2Target, _shootDir);
                    if (angle > _breathAngle * 0.8f)
                    {
                        // A positive y on the cross product means the target lies to the beam's
                        // right, so a positive yaw turns toward it. The turn is a fixed step per
                        // pass, so the turn rate follows frame rate.
                        Vector3 corss = Vector3.Cross(_shootDir, shootPos2Target);
                        if (corss.y > 0)
                        {
                            _shootDir = Quaternion.Euler(new Vector3(0, _chaseSpd, 0)) * _shootDir;
                        }
                        else
                        {
                            _shootDir = Quaternion.Euler(new Vector3(0, -_chaseSpd, 0)) * _shootDir;
                        }
                        if (_fx != null)
                        {
                            _fx.setDir(_shootDir);
                        }
                        _role.rwDir = _shootDir;
                    }
                }
                // Between ticks, the timer counts down by game delta time, one frame per pass.
                if (checkStamp > 0)
                {
                    checkStamp -= Glb.rGameDTime;
                    yield return null;
                }
                else
                {
                    calculateSkillSpd();
                    // For example, `_checkInv` 1 with an animation scale of 2 gives 0.5 s; a scale
                    // of 20 gives 0.05 s, which the next line raises to 0.1 s.
                    checkStamp = _checkInv / getAniScale();                // 两次伤害间隔时间
                    checkStamp = Ex.max(checkStamp, 0.1f);

                    // Mana is checked and spent once per tick. Running short breaks the loop and
                    // runs the same ending as a release.
                    if (!isManaOk())
                    {
                        break;
                    }
                    costMana();

                    _role.notify("msg_on_castSkill", _role, _role.rAi != null ? _role.rAi.rwTarget : null, this, _role.rwDir);

                    // 圆形空间搜索
                    Func<Game_Role, bool> checkDisFunc = (Game_Role hitOne) =>
                    {
                        if (hitOne == null || !hitOne.rIsAlive)
                        {
                            return false;
                        }
                        Vector3 newPos = hitOne.rTrans.position - _shootPos;
                        newPos.y = 0;
                        // Only the horizontal direction matters, so a role's height does not
                        // affect the cone test.
                        newPos.Normalize();

                        float angle = Vector3.Angle(newPos, _shootDir);
                        if (angle > _breathAngle)
                        {
                            return false;
                        }
                        return true;
                    };
                    // `hitList.Length` feeds `getOverlapDamage`, so the damage each role takes
                    // depends on how many roles were hit in the same tick.
                    Action<Game_Role, Game_Role[]> afterHitFunc = (hitOne, hitList) =>
                    {
                        Ex.fmod_play(_sndHit, _role);
                        float power = getOverlapDamage(hitList.Length);
                        Vector3 hitForce = hitOne.rTrans.position - _shootPos;
                        onHit(_role, hitOne, this, power, hitForce);
                    };
                    checkArea(_role, radius, _shootPos, checkDisFunc, afterHitFunc, true);
                    yield return null;
                }
            }
            // 取消战技的动作中断不触发效果
            if (_fx != null)
            {
                // The effect ends before the stop clip plays. `stopAction` checks `_fx` again, so
                // it does not end it twice.
                _fx.end();
                _fx = null;
            }

            if (Ex.isNotNull(_clipStop))
            {
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipStop));
            }
            // Passing false marks a normal finish, as opposed to a cancel.
            stopAction(false);
            if (_reTargetOnEnd && _role.rAi != null)
            {
                _role.rAi.reTarget();
            }
        }

        void refreshShootPos()
        {
            for (int i = 0; i < _castBone.Length; ++i)
            {
                if (_role.hasBone(_castBone[i]))
                {
                    _shootPos = _role.getBonePos(_castBone[i]);
                    break;
                }
            }
        }

        // 取消动作
        public override void stopAction(bool isCancel)
        {
            if (_fx != null)
            {
                _fx.end();
                _fx = null;
            }
            _openInput = false;
            cdReset(true);
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");

            if (_aiTween != null)
            {
                _aiTween.Kill(false);
                _aiTween = null;
            }
        }
    }
}
