/*
 * Action skill that kills every eligible role of one team at a trigger event inside its animation.
 * use builds _targetList from the enemy or own team and hands the skill to _role.action. coAction
 * spends the costs and plays the clip, and when the event key _triggerEvt arrives it kills each
 * listed role through killTarget. killTarget zeroes HP, routes death through processDead and
 * starts coPlayFx. Afterwards an optional buff on the caster carries the target count in its
 * overlap, and stopAction fires end.
 */
namespace JalmeDex
{
    using UnityEngine;
    using System.Collections.Generic;
    using System.Collections;
    using CommonCode;
    using DG.Tweening;

    public class Game_RoleSkill_KillAllTarget : Game_RoleSkill
    {
        [HeaderAttribute("------")]
        [SerializeField]
        private string _clipName;

        [SerializeField]
        private string _triggerEvt;

        [SerializeField]
        private bool _affectEnemy;

        [SerializeField]
        private RefGameObject _buffPfb;

        [SerializeField]
        private RefGameObject _fxExplode;

        [SerializeField]
        private RefGameObject _flyFxPfb;

        [SerializeField]
        private RefGameObject _getFxPfb;

        [SerializeField]
        private AnimationCurve _flySpeedCurve;
        [SerializeField]
        private float _flyEndVal = 1;

        [SerializeField]
        private float _flyHeight;

        [SerializeField]
        private AnimationCurve _flyHeightCurve;

        [SerializeField]
        private float _flyTime;

        [HeaderAttribute("-audio-")]
        [SerializeField]
        private Game_RoleAudio _sndHit;

        /// <summary>
        /// When set, checkUseCondition runs in canUse and an empty target list is tolerated; when
        /// clear, use runs the check and refuses with a hint if no target is found.
        /// </summary>
        [SerializeField]
        bool _isMonAiCheckCondition;

        [SerializeField]
        private eRoleType[] _killRoleType;

        /// <summary>
        /// Filled by use and read by coAction, so it holds the list from the most recent use.
        /// </summary>
        List<Game_Role> _targetList = new List<Game_Role>();//要杀死的目标保存在列表中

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
            if(getFormType() != eRoleSkill_FormType.none)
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
            if (!isManaOk())
            {
                return false;
            }
            if (_isMonAiCheckCondition)
            {
                if (!checkUseCondition(null,false,showHit:true))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this, null, false)) {
                    return false;
                }
                return true;
            }
            if (!isKeyDown)
            {
                return false;
            }
            if (!_isMonAiCheckCondition)
            {
                if (!checkUseCondition(null, false, showHit: true))
                {
                    return false;
                }
            }

            // _affectEnemy picks the opposite team, otherwise the caster's own team.
            HashSet<Game_Role> rtList = _affectEnemy ?
                Game_ExFunc.getOppositeTeam(_role) : Game_ExFunc.getSelfTeam(_role);
            _targetList.Clear();
            foreach (var role in rtList)
            {
                // The caster and roles ignoring damage are skipped; a role joins once per matching
                // entry in _killRoleType, so a type listed twice adds it twice.
                if (role == _role) { continue; }//本身不算
                if(role.rwIgnoreDamage) { continue; }//过滤不收攻击的角色
                foreach (var type in _killRoleType)
                {
                    if (role.rMisc._roleType == type)
                    {
                        _targetList.Add(role);
                    }
                }
            }
            if (!_isMonAiCheckCondition)
            {
                if (_targetList.Count == 0)
                {
                    string msg = "hint_noTarget";
                    // The hint pops at the caster's hit position, and no cost is spent.
                    Game_ExFunc.popHintMsg(msg, _role.rHitPos, default(Color), Vector3.zero, _role);
                    return false;
                }
            }

            if (!_role.action(this, null, false)) {
                return false;
            }

            return true;
        }

        private void setSkillSpd()
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, _clipName);

            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            cdReset(true);
            costMana();
            setSkillSpd();
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            float ainDuration = playAniWithEvts(_role, _clipName, target, key =>
            {
                if (key == _triggerEvt)
                {
                    // Targets are processed from the end; each gets killTarget and then the
                    // trigger event, whether or not the kill succeeded.
                    for (int i = _targetList.Count - 1; i >= 0; i--)
                    {
                        killTarget(_targetList[i]);
                        fireEvts(_triggerEvt, _role, _targetList[i], this);
                    }
                }
            });
            yield return new WaitForSeconds(ainDuration);

            if (_buffPfb.loaded != null)
            {
                // The overlap is the list size minus one, for example 3 targets give 2, counting
                // every listed target even if killTarget skipped it; coAction's target goes along
                // as extra data.
                _role.addBuff(_buffPfb.loaded, _role, this, 0, 0, exOverLap: _targetList.Count - 1, exData: new object[] { target });
            }
            stopAction(false);
        }

        private bool killTarget(Game_Role target)
        {
            // Nothing happens while the global stop-damage flag is set, or for a null or dead
            // target; the return value reports whether the kill ran.
            if (Game_GlbRtData._gStopCalDamage) {
            	return false;
            }
            if (target == null || !target.rIsAlive) { 
                return false; 
            }
            _sndHit.fmod_play(_role);

            var fData = target.getFData();
            float hp = Ex.getProp(fData, eRolePropType.rtHp, target);
            float mp = Ex.getProp(fData, eRolePropType.rtMana, target);
            // HP is set straight to 0 rather than dealt as damage, before the global kill notify
            // and processDead run.
            Ex.setProp(fData, eRolePropType.rtHp, 0);

            StartCoroutine(coPlayFx(_role, target));

            Game_Event.glbNotify(new { msgEvt = "glbMsg_on_kill", self = _role, target = target, skill = this });

            Game_Event.processDead(_role, target, this);//处理死亡

            // The explode effect is spawned last, as a hit effect on the target.
            if (_fxExplode.loaded)
            {
                Game_ExFunc.instFxHit(_fxExplode.loaded, target, _role);
            }

            return true;
        }
        private IEnumerator coPlayFx(Game_Role role, Game_Role target)
        {
            if (_flyFxPfb.loaded)
            {
                // The flying effect starts at the target's position, captured once.
                Vector3 startPos = target.transform.position;
                var fx = GameObject.Instantiate(_flyFxPfb.loaded, startPos, Quaternion.identity).GetComponent<Game_Fx>();

                Vector3 backPos = role.rCenterPos;

                //飞行的特效飞向角色中心点
                DOTween.To(() => 0, val =>
                {
                    if (role != null)
                    {
                        backPos = role.rCenterPos;
                    }
                    // The tween drives val linearly from 0 to _flyEndVal over _flyTime; each step
                    // re-reads the caster's centre while the caster exists, places the effect
                    // along the line by _flySpeedCurve and sets its height absolutely from
                    // _flyHeightCurve. For example, a speed curve value of 0.5 puts it halfway,
                    // and a height curve value of 1 with _flyHeight 2 puts it at y 2.
                    Vector3 pos = startPos + (backPos - startPos) * _flySpeedCurve.Evaluate(val);
                    pos.y = _flyHeight * _flyHeightCurve.Evaluate(val);
                    fx.transform.position = pos;
                }, _flyEndVal, _flyTime).SetEase(Ease.Linear).OnComplete(() =>
                {
                    // The effect is destroyed when the tween completes, if it still exists.
                    if (fx != null)
                    {
                        fx.gameObject.safeDestory();
                    }
                });
            }
            // The pickup effect waits for the flight time whether or not a flying effect was
            // spawned.
            yield return new WaitForSeconds(_flyTime);

            if (_getFxPfb.loaded)
            {
                var fxTemp = GameObject.Instantiate(_getFxPfb.loaded, role.rTrans.position, Quaternion.identity);
                // A tween keeps the pickup effect on the caster's position for 0.5 seconds; the
                // effect is not destroyed here.
                DOTween.To(() => 0, val =>
                {
                    fxTemp.transform.position = role.rTrans.position;
                }, 1, .5f);
            }
        }

        /// <summary>
        /// Fires end with isCancel; kills and effects already started are not undone.
        /// </summary>
        public override void stopAction(bool isCancel)
        {
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
    }
}
