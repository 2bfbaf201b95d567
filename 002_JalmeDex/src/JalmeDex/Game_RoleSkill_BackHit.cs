/*
 * Replaces a role's normal attack with a knock-back strike that can chain across several enemies.
 * coAction loops once per hit: it may play a start clip, calls disappear(true), moves the role
 * past the target by a distance looked up from the target's body mass, then shows it again. It
 * then tweens the role between that landing point and the hit point along _fallCurve while the end
 * clip is stretched to the fall time. Between hits reTarget picks a fresh enemy and _targetList
 * records who was hit. stopAction charges cooldown and mana, snaps the role to terrain and, on
 * cancel, restores the start position and kills the tween.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace JalmeDex
{
    /// <summary>
    /// 普攻改成击飞攻击
    /// </summary>
    public class Game_RoleSkill_BackHit : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        private string _clipStart;
        [SerializeField]
        private string _clipEnd;
        /// <summary>
        /// Indexed by the target's body mass: S, M, L, XL and H read entries 0 to 4, so an H target
        /// needs five entries.
        /// </summary>
        [SerializeField]
        InfoDependOnMonster[] _data = null;
        [SerializeField]
        private float _fallDistance;
        [SerializeField]
        private float _fallTime; //在car file中IsRepeat=false才使用
        [SerializeField]
        private AnimationCurve _fallCurve;
        /// <summary>
        /// _repeatEndTime and _repeatFromTime are fractions of the end clip and fall time that
        /// split the fall among chained hits.
        /// </summary>
        [SerializeField]
        private float _repeatEndTime; //在car file中IsRepeat=true才使用
        [SerializeField]
        private float _repeatFromTime; //在car file中IsRepeat=true才使用
        [Header("-audio-")]
        [SerializeField]
        private Game_RoleAudio _sndHit;
        [SerializeField]
        private Game_RoleAudio _sndShout;
        /// <summary>
        /// Holds the running fall tween so a cancel or the role's death can kill it; set back to
        /// null on completion.
        /// </summary>
        private Tweener _backHit;
        /// <summary>
        /// 击中目标列表
        /// </summary>
        private HashSet<Game_Role> _targetList = new HashSet<Game_Role>();
        /// <summary>
        /// Position when coAction starts, put back on cancel.
        /// </summary>
        private Vector3 _finalPosition;
        private bool _aiMode;
        protected void Update()
        {
            updateCd();
        }
        public override bool isActionSkill()
        {
            return true;
        }
        public override bool canUse()
        {
            // While a form type is active the skill is always usable, skipping the disable,
            // cooldown and mana checks.
            if (getFormType()!= eRoleSkill_FormType.none)
                return true;
            if (Ex.getProp(_role.getFData(false), eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;
            if (!isCdOK())
                return false;
            if (!isManaOk())
                return false;
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            // In a form the action starts with no target; otherwise only a key press casts, aimed
            // at the AI's current target (null if the role has no AI), and checkUseCondition must
            // accept it.
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this, null)) return false;
                return true;
            }
            else
            {
                if (isKeyDown)
                {
                    Game_Role enemy = _role.rAi != null ? _role.rAi.rwTarget : null;
                    if (!checkUseCondition(enemy, false, true, true)) return false;

                    if (!_role.action(this, enemy)) return false;
                    return true;
                }
            }
            return false;
        }

        private void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipStart);
            calculateSkillSpd();
        }
        /// <summary>
        /// 开始发动技能
        /// </summary>
        public override IEnumerator coAction(Game_Role target)
        {
            // The repeat property adds extra hits: a value of 2 gives 3 hits. repeat itself stays
            // fixed, so repeatLeft == repeat marks the first hit.
            int repeat = 1 + Ex.getPropInt(rRunData, eRoleSkillPropType.repeat);
            int repeatLeft = repeat;
            _targetList.Clear();
            _finalPosition = _role.transform.position;

            Ex.fmod_play(_sndShout, _role);
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");


            while (repeatLeft > 0)
            {
                Vector3 targetPos = target.rTrans.position;
                _role.faceTo(target);
                //------获取飞行距离和高度
                float backDistance = 0f; //击飞距离 (打飞回去)
                float fallHeight = 0f; //目标以下多高
                getDataBaseMass(target.rMisc._mass, out fallHeight, out backDistance);
                //------

                if (Ex.isNotNull(_clipStart))
                {
                    // playAniWithEvts returns the time to wait; the role may die meanwhile, which
                    // cancels the skill.
                    yield return new WaitForSeconds(playAniWithEvts(_role, _clipStart, target));
                    if (_role == null || !_role.rIsAlive)
                    {
                        stopAction(true);
                        yield break;
                    }
                }

                _role.disappear(true);
                // Keeps the earlier position if the target no longer exists.
                targetPos = target != null ? target.rTrans.position : targetPos;
                //backPosition=全局坐标
                Vector3 backPosition = targetPos + _role.rwDir * backDistance;

                // After faceTo, rwDir points at the target, so backPosition lies backDistance
                // beyond it; findLineBlockedPos cuts the line from the target short where it is
                // blocked.
                backPosition = targetPos.findLineBlockedPos(backPosition.fitOnTerrain(), 1.0f); //根据配置表的距离 修正击飞距离 如果碰到边界或者障碍物就停下来
                Vector3 fallPosition = backPosition + _role.rwDir * _fallDistance;  //落地后再移动一段距离
                // fallHeight replaces y outright as a world height, not an offset from the ground.
                fallPosition.y = fallHeight; //落地高度
                _role.transform.position = fallPosition;
                _role.disappear(false);
                if (target != null)
                {
                    _role.faceTo(target);
                }


                fireEvts("smoke", _role, target, this);
                _role.notify("msg_on_skillEvt", _role, target, this, "smoke");

                // Short fixed pause after the smoke event, followed by another alive check.
                yield return new WaitForSeconds(0.1f);


                if (_role == null || !_role.rIsAlive)
                {
                    stopAction(true);
                    yield break;
                }
                float curFallTime = _fallTime;
                //计算飞行时间
                calculateSkillSpd();
                // E.g. _fallTime 1.0 with an animation scale of 2 gives a 0.5 s fall.
                curFallTime /= getAniScale(); //取实际speed

                float remainWaitTime = 0;
                // Without an end clip there is no tween and no wait, so the loop goes straight to
                // the next hit.
                if (Ex.isNotNull(_clipEnd))
                {
                    var spine = _role.changeAni(_clipEnd,false,true);
                    // Stretches the whole end clip over the fall: a 1.5 s clip over a 0.5 s fall
                    // plays at 3x.
                    spine.TimeScale = spine.Animation.Duration / curFallTime;


                    // The first hit starts the clip from its beginning and waits the full fall for
                    // a single hit, or only up to _repeatEndTime when more follow: 0.5 s × 0.6 =
                    // 0.3 s.
                    if (repeatLeft == repeat)
                    {
                        spine.Event += (trackEntry, e) =>
                        {
                            fireEvts(e.Data.Name, _role, target, this);
                            _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
                        };
                        remainWaitTime = curFallTime;
                        if (repeatLeft > 1)
                        {
                            remainWaitTime *= _repeatEndTime;
                        }
                    }
                    else
                    {
                        //firsthit起始时间
                        float trackTime = _repeatFromTime * spine.Animation.Duration;
                        //下落过程时间
                        float genericCurFallTime = (_repeatEndTime - _repeatFromTime) * curFallTime;
                        //最后落地时间
                        float lastCurFallTime = (1 - _repeatFromTime) * curFallTime;
                        spine.Event += (trackEntry, e) =>
                        {
                            fireEvts(e.Data.Name, _role, target, this);
                            _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
                        };
                        // Later hits jump to _repeatFromTime of the clip; with from 0.2, end 0.6
                        // and a 0.5 s fall, middle hits wait 0.2 s and the last waits 0.4 s to
                        // finish the landing.
                        spine.TrackTime = trackTime;
                        if (repeatLeft == 1)
                        {
                            remainWaitTime = lastCurFallTime;
                        }
                        else
                        {
                            remainWaitTime = genericCurFallTime;
                        }
                    }
                    // Runs 0 to 1 over the wait: curve value 0 puts the role at fallPosition and 1
                    // at backPosition. If the role dies mid-tween, the tween kills itself.
                    var tweener = DOTween.To(() => 0f, val =>
                     {
                         if (_role == null || !_role.rIsAlive)
                         {
                             _backHit.Kill(false);
                             _backHit = null;
                             return;
                         }
                         Vector3 newPos = fallPosition + (backPosition - fallPosition) * _fallCurve.Evaluate(val);
                         _role.transform.position = newPos;
                     }
                     , 1f, remainWaitTime);
                    _backHit = tweener.OnComplete(() => _backHit = null);
                    yield return new WaitForSeconds(remainWaitTime);
                }

                repeatLeft--;
                if (repeatLeft > 0)
                {
                    // reTarget falls back to the current target while it lives, so null means that
                    // target is dead and no fresh enemy is in range; clearing _targetList lets
                    // enemies already hit be chosen again.
                    Game_Role newTarget = reTarget(target);
                    if (newTarget == null)
                    {
                        _targetList.Clear();
                        newTarget = reTarget(target);
                        if (newTarget == null)
                        {
                            // Waits out the landing share cut off by the shortened wait, then ends
                            // the chain early.
                            yield return new WaitForSeconds((1 - _repeatEndTime) * curFallTime);
                            break;
                        }
                    }
                    _targetList.Add(newTarget);
                    target = newTarget;
                }
            }

            yield return null;
            stopAction(false);
        }
        /// <summary>
        /// Looks for enemies within atkDis, skipping nulls, the current target, dead roles, roles
        /// on an invalid stand position and roles already hit; if none qualify it returns the
        /// current target while it lives, else null.
        /// </summary>
        private Game_Role reTarget(Game_Role currTarget)
        {
            eLayer skillPro = _role.gameObject.layer == Ex.toInt(eLayer.team_0) ? eLayer.team_1 : eLayer.team_0;
            float secAtkDis = Ex.getProp(rRunData, eRoleSkillPropType.atkDis);
            foreach (Game_Role role in getRoles_closest(_role.rTrans.position, skillPro, secAtkDis))
            {
                if (role == null)
                    continue;
                if (role == currTarget) continue;
                if (!role.rIsAlive)
                    continue;

                if (!role.rTrans.position.checkStandPosValid())
                    continue;
                if (_targetList.Contains(role))
                    continue;

                return role;
            }
            if (currTarget != null && currTarget.rIsAlive)
            {
                return currTarget;
            }
            return null;
        }

        /// <summary>
        /// An unknown mass gives zero distance and height, so the role lands at the target's
        /// position plus _fallDistance, with y 0.
        /// </summary>
        private void getDataBaseMass(eRoleBodyMass mass, out float fallHeight, out float backDistance)
        {
            switch (mass)
            {
                case eRoleBodyMass.S:
                    fallHeight = _data[0]._fallHeight;
                    backDistance = _data[0]._backDistance;
                    break;
                case eRoleBodyMass.M:
                    fallHeight = _data[1]._fallHeight;
                    backDistance = _data[1]._backDistance;
                    break;
                case eRoleBodyMass.L:
                    fallHeight = _data[2]._fallHeight;
                    backDistance = _data[2]._backDistance;
                    break;
                case eRoleBodyMass.XL:
                    fallHeight = _data[3]._fallHeight;
                    backDistance = _data[3]._backDistance;
                    break;
                case eRoleBodyMass.H:
                    fallHeight = _data[4]._fallHeight;
                    backDistance = _data[4]._backDistance;
                    break;
                default:
                    fallHeight = 0;
                    backDistance = 0;
                    break;
            }
        }

        public override void stopAction(bool isCancel)
        {
            if (isCancel)
            {
                _role.disappear(false);

                // A zero vector is treated as unset, so a skill started exactly at the world
                // origin is not put back there.
                if (_finalPosition != Vector3.zero)
                {
                    _role.rTrans.position = _finalPosition;
                }
                if (_backHit != null)
                {
                    _backHit.Kill();
                }
                _backHit = null;
            }
            // Cooldown and mana are charged here, after a finished or a cancelled cast alike, not
            // when the cast starts.
            cdReset();
            costMana();
            // The landing height comes straight from the data table, so the role is snapped to the
            // terrain surface.
            _role.rTrans.position = _role.rTrans.position.fitOnTerrain();
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
    }
}
