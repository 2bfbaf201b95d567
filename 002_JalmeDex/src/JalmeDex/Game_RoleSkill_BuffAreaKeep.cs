/*
 * Channelled aura that buffs roles around the spot where casting began. A key-down `use` asks the
 * role to run the action, which drives `coAction`; a key-up `use` clears `_keepAction`. `coAction`
 * plays the start clip, spawns an unparented effect, and then, while `_keepAction` holds, drains
 * mana every frame and buffs roles within the radius at each interval. The loop also ends on an AI
 * timeout, on `_maxKeepTime`, or when mana runs short. After that the effect ends, the stop clip
 * plays, and `stopAction` resets cooldown, fires end events and kills the timeout tween.
 */
using CommonCode;
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    //! buff\减益区, 施法期间持续生效
    public class Game_RoleSkill_BuffAreaKeep : Game_RoleSkill
    {
        [Header("------")]
        private static IEnumerable _boneList = Const._boneList;
        [SerializeField] private RefGameObject[] _addBuffs;
        /// <summary>
        /// Raised to at least 0.1 when the channel starts, and the raised value is written back to
        /// this field.
        /// </summary>
        [SerializeField] private float _affectInv = 1;       // 施加buff的时间间隔
        [SerializeField] private string[] _castBone;        // 施法骨骼点名称
        [SerializeField] private string _clipStart;         // 施法开始
        [SerializeField] private string _clipName;         // 施法循环
        [SerializeField] private string _clipStop;         // 施法完毕
        [SerializeField] private bool _affectEnemy;
        /// <summary>
        /// Checked inside the hit callback, so the caster is dropped only when the buffs are handed
        /// out.
        /// </summary>
        [SerializeField] private bool _skipSelf;
        //! 最大施法时间(0-不限制; 并放出任意键就停止)
        [SerializeField] private float _maxKeepTime = 10;
        [SerializeField] private RefGameObject _fxPfb;
        [SerializeField] protected bool _reTargetOnEnd;

        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndShout;

        Game_Fx _fx;

        private Tweener _aiTween;
        private float _aiTimeOut = -1;    // ai释放时间限制(timeout后释放 <0无限制)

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
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
            }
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
            // Unlike the breath skill, this also checks the use condition, with no target.
            if (!checkUseCondition(null))
            {
                return false;
            }
            return true;
        }

        // 使用技能
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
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
                if (!_role.action(this, null, false))
                {
                    return false;
                }
                return true;
            }
            else
            {
                // Only clears the flag; the loop exits on its next pass.
                _keepAction = false;
            }
            return false;
        }

        // ai释放时间限制 
        public override object onMsg(params object[] rawData)
        {
            if (this == null)
            {
                return null;
            }

            // ai设置释放时间限制, 超时后自动释放
            if (Ex.getVal(rawData, 0, "").Equals(this.name))
            {
                // A missing value gives -1, meaning no limit.
                _aiTimeOut = Ex.getVal(rawData, 1, -1f);
            }
            return null;
        }

        void aiTimeOutStop()
        {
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
            _keepAction = true;
            setSkillSpd();
            if (Ex.isNotNull(_clipStart))
            {
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipStart));
            }
            // 如果ai释放 则超时后自动释放
            if (_aiTimeOut > 0)
            {
                // The timer starts after the start clip, and the callback skips work once
                // `stopAction` has cleared the tween.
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

            Ex.fmod_play(_sndShout, _role);

            _affectInv = Ex.max(_affectInv, 0.1f);

            fireEvts("run", _role, target, this);                    // 通过事件方式  输出伤害
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            // The cast position is fixed at this moment. The effect is not parented to the role,
            // so moving the role moves neither the area nor the effect.
            Vector3 castPos = _role.rTrans.position;
            float radius = Ex.getProp(rRunData, eRoleSkillPropType.radius, true);
            // The configured prefab and its replacement from `getRepFx` must both be loaded before
            // an effect is spawned.
            if (_fxPfb.loaded)
            {
                // 特效组装
                RefGameObject fxRes = getRepFx(_fxPfb);
                if (fxRes.loaded != null)
                {
                    _fx = GameObject.Instantiate(fxRes.loaded, castPos, Quaternion.identity).GetComponent<Game_Fx>();
                    _fx.setScale(_role, target, radius);
                }
            }
            float checkStamp = 0;
            // Accumulates elapsed seconds, compared against `_maxKeepTime`.
            float keepLeft = 0;
            while (_keepAction)
            {
                if (_maxKeepTime > 0)
                {
                    keepLeft += Glb.rGameDTime;
                    if (keepLeft > _maxKeepTime)
                    {
                        break;
                    }
                }
                // Mana is scaled by delta time and checked every frame; running short ends the
                // channel like a release.
                if (!isManaOk(Glb.rGameDTime))
                {
                    break;
                }
                costMana(Glb.rGameDTime);
                if (checkStamp > 0)
                {
                    checkStamp -= Glb.rGameDTime;
                    yield return null;
                    continue;
                }
                checkStamp = _affectInv;
                _role.notify("msg_on_castSkill", _role, _role.rAi != null ? _role.rAi.rwTarget : null, this, _role.rwDir);

                // 圆形空间搜索
                int power = Ex.getPropInt(rRunData, eRoleSkillPropType.power, true);
                int overlapPower = Ex.getPropInt(rRunData, eRoleSkillPropType.buff_overlapPower, true);
                float exBuffTime = Ex.getProp(rRunData, eRoleSkillPropType.buff_time, true);

                Action<Game_Role, Game_Role[]> hitOp = (hitOne, hitList) =>
                {
                    if (_skipSelf && hitOne == _role)   // 不作用于自己
                    {
                        return;
                    }
                    foreach (RefGameObject oneBuff in _addBuffs)
                    {
                        if (oneBuff.loaded == null)
                        {
                            continue;
                        }
                        hitOne.addBuff(oneBuff.loaded, _role, this, overlapPower > 0 ? power + hitList.Length : power, exBuffTime);
                    }
                };
                // With no filter, every role `checkArea` returns reaches the callback.
                checkArea(_role, radius, castPos, null, hitOp, _affectEnemy);
                yield return null;
            }

            // 取消战技的动作中断不触发效果
            if (_fx != null)
            {
                _fx.end();
                _fx = null;
            }

            if (Ex.isNotNull(_clipStop))
            {
                yield return new WaitForSeconds(playAniWithEvts(_role, _clipStop));
            }
            // Passing false marks a normal finish, not a cancel.
            stopAction(false);
            if (_reTargetOnEnd && _role.rAi != null)
            {
                _role.rAi.reTarget();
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
