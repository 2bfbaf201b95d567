/*
 * Turns the caster into a summoned body and a floating soul for a limited time, then merges them
 * back. `use` starts the cast on key down when the AI has a target; on key up it clears
 * `_keepAction`, which ends the hold early. `coAction` hides the caster by zero scale, making it
 * immune and stealthed. `coGenerateSummon` spawns the body at the cast point and the soul above
 * it. While the body lives, `Update` pins the caster to it. When the hold ends, the soul may be
 * tweened back to the body, the soul is removed, and the caster's scale and UI are restored.
 * `stopAction` always deletes both summons and clears the caster's immunity and stealth.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_SnailMage : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        string _clipStart;
        [SerializeField]
        string _clipEnd;
        [SerializeField]
        RefGameObject _summonSoulPfb;
        [SerializeField]
        RefGameObject _summonBodyPfb;

        [SerializeField]
        RefGameObject _generateFxPfb;
        [SerializeField]
        RefGameObject _soulEndFxPfb;

        [SerializeField]
        float _soulOffsetHight;

        [SerializeField]
        float _summonDuration;
        [SerializeField]
        string _summonClipStart;
        [SerializeField]
        string _summonClipEnd;

        [SerializeField]
        float _waitBodyTime;
        [SerializeField]
        float _waitSoulTime;

        [SerializeField]
        AnimationCurve _soulBackCurve;
        [SerializeField]
        float _soulBackTime;

        /// <summary>
        /// Set true when the cast begins. Cleared by key release or by the body's fake kill, and
        /// tested both by the hold loop and by the choice to tween the soul home.
        /// </summary>
        bool _keepAction;
        /// <summary>
        /// Caster position when the cast began. Both summons spawn here and move from here.
        /// </summary>
        Vector3 _castPos;
        Game_Role _summonSoul;
        Game_Role _summonBody;
        Tweener _backTween;

        //< 协程，在skill中维持协程的行为
        protected void Update()
        {
            updateCd();

            // Keeps the invisible caster on top of its body each frame, so the caster reappears
            // where the body ended up. The caster's status UI stays hidden meanwhile.
            if (_summonBody && _summonBody.rIsAlive)
            {
                _role.rTrans.position = _summonBody.rTrans.position;
                if (_role.rUiStatus)
                    _role.rUiStatus.gameObject.to(false);
            }
        }

        //< 技能是否是手动可操作技能
        public override bool isActionSkill()
        { return true; }

        //< 检测技能是否能使用
        public override bool canUse()
        {
            //检测冷却
            if (!isCdOK())
                return false;

            //法术不足
            if (!isManaOk())
                return false;

            return true;
        }

        //< 使用技能
        public override bool use(bool isKeyDown = true
            , params object[] msgData
            )
        {
            if (isKeyDown)
            {
                // A role without AI gets a null target here and so cannot start the skill.
                Game_Role target = _role.rAi == null ? null : _role.rAi.rwTarget;

                if (target == null)
                    return false;

                // A refused action reports false; a started cast goes on to report true.
                if (!_role.action(this, target))
                {
                    return false;
                }
            }
            else
            {
                // Releasing the key ends the hold loop in `coAction` on its next check. The
                // release itself reports false.
                _keepAction = false;
                return false;
                
            }

            return true;
        }

        //< 协程的方式持续技能，在few_time_skill中使用
        public override IEnumerator coAction(Game_Role target)
        {
            //重置技能cd
            cdReset();

            //消耗法术
            costMana();
            // The caster cannot be damaged or seen for the whole skill. Only `stopAction` clears
            // these flags.
            _role.rwIgnoreDamage = true;
            _role.rwStealth = true;
            _keepAction = true;

            // Saved so that the caster's original scale can be restored after it was set to zero.
            Vector3 preScale = _role.rTrans.localScale;
            //触发技能事件
            fireEvts("run", _role, target);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            _castPos = _role.rTrans.position;

            float waitTime = playAniWithEvts(_role, _clipStart, null
                    , delegate (string key)
                    {
                        if (key.Equals("ji_bian"))
                        {
                            Debug.LogError(_clipStart);
                        }
                    });

            yield return new WaitForSeconds(waitTime);

            fireEvts("ji_bian", _role, target);

            // Zero scale hides the caster while the body and soul stand in for it.
            _role.rTrans.localScale = Vector3.zero;

            if (_summonBodyPfb.loaded)
            {
                _summonBody = coGenerateSummon(_summonBodyPfb.loaded, _castPos, false);
            }

            yield return new WaitForSeconds(_waitBodyTime);

            if (_summonSoulPfb.loaded)
            {
                _summonSoul = coGenerateSummon(_summonSoulPfb.loaded, _castPos + Vector3.up * _soulOffsetHight, true);
            }

            yield return new WaitForSeconds(_waitBodyTime);

            // _summonBody is read inside this delayed call and is skipped when the body was not
            // made or is already gone.
            CommonCode.Ex.delayCallLite(5, () =>
            {
                if (_summonBody)
                    _summonBody.notify("msg_on_hit", _role, _summonBody,this, Vector3.up);
            });

            //等待最大时间或者时间结束
            float timeLift = 0;
            while(_keepAction && timeLift < _summonDuration)
            {
                // If the caster dies or is gone, the skill is cancelled. `stopAction` then deletes
                // both summons.
                if (_role == null || !_role.rIsAlive)
                {
                    stopAction(true);
                    yield break;
                }

                if (_summonBody && _summonBody.rwFakeKill)
                {
                    _keepAction = false;
                }

                // For example, with `_summonDuration` at 8 the loop runs until the summed frame
                // times reach 8, unless `_keepAction` clears first.
                timeLift += Glb.rGameDTime;

                yield return null;
            }

            // The soul flies home only when the hold ran out its time with both summons still
            // present. A key release or a fake kill skips the return.
            if (_keepAction && _summonBody && _summonSoul)
            {
                //召回在外的部分
                _summonBody.checkDeadSkillTrigger(true, Vector3.up);

                Vector3 startPos = _summonSoul.rTrans.position;
                float startHeight = _summonSoul.rTrans.position.y;
                Vector3 dir = (_summonBody.rTrans.position - _summonSoul.rTrans.position).normalized;
                _summonSoul.rwDir = dir;

                _backTween = DOTween.To(() => 0, (val) =>
                {
                    // Each step lerps toward the body's current position, so the path follows a
                    // moving body. The height is overridden: with a start height of 4 and a curve
                    // value of 0.5 at the halfway point, the soul's y there is 2.
                    Vector3 newPos = Vector3.Lerp(startPos, _summonBody.rTrans.position, val);
                    newPos.y = startHeight * _soulBackCurve.Evaluate(val);

                    _summonSoul.rTrans.position = newPos;

                }, 1, _soulBackTime);

                // Waits 0.35 less than the tween's length, so the steps below begin before the
                // soul fully arrives.
                yield return new WaitForSeconds(_soulBackTime - 0.35f);
            }

            fireEvts("done", _role, target);
            _role.notify("msg_on_skillEvt", _role, target, this, "done");

            if (_summonSoul)
            {
                waitTime = playAniWithEvts(_summonSoul, _summonClipEnd, null);
                yield return new WaitForSeconds(waitTime);
            }
            
            //销毁魂魄
            if (_soulEndFxPfb.loaded && _summonSoul)
            {
                var fx = Game_ExFunc.instFx(_soulEndFxPfb.loaded, _summonSoul.rHitPos).GetComponent<Game_Fx>();
            }
           
            if (_summonSoul)
                _summonSoul.del();

            // The caster becomes visible again here, but it stays immune and stealthed until
            // `stopAction` runs.
            _role.rTrans.localScale = preScale;
            if (_role.rUiStatus)
                _role.rUiStatus.gameObject.to(true);
            
            //动作播放
            if (_clipEnd.isNotNull())
            {
                //还魂并重合生成分身
                waitTime = playAniWithEvts(_role, _clipEnd, target
                    , delegate (string key) 
                    {
                        if (key.Equals("ji_bian"))
                        {
                            // When the caster's end clip reaches "ji_bian", the body plays its own
                            // end clip and deletes itself once that clip finishes.
                            playAniWithEvts(_summonBody, _summonClipEnd, null,null, delegate()
                            { 
                                _summonBody.del();
                            });
                        }
                    });


                yield return new WaitForSeconds(waitTime);
            }

            //完成技能
            stopAction();
        }

        //< 等待召唤物生成
        Game_Role coGenerateSummon(GameObject _summonPfb, Vector3 summonPos, bool disAppear)
        {
            // Used as the move time when no start clip is set. Otherwise it is replaced by that
            // clip's duration.
            float castTime = 1;

            // Every summon is created at the cast point and then moved to `summonPos`, rather than
            // being created there.
            Game_Role summonRole = Game_ExFunc.generateSummon(_summonPfb, _castPos, _role, this);

            if (_generateFxPfb.loaded)
                Game_ExFunc.instFx(_generateFxPfb.loaded, _castPos);

            // The body spawns exactly at the cast point, so it takes the caster's facing. The soul
            // faces from the cast point toward its target spot. The vertical part is then removed.
            Vector3 summonInitDir = summonPos == _castPos ? _role.rwDir : (summonPos - _castPos);
            summonInitDir.y = 0;
            summonRole._evtInit += delegate ()
            {
                if (summonRole.rAi != null)
                {
                    summonRole.rAi.to(false);
                }

                summonRole.rwIgnoreDamage = true;
                summonRole.rwStealth = true;

                summonRole.rwDir = summonInitDir.normalized;
            };

            if (_summonClipStart.isNotNull())
            {
                castTime = summonRole.changeAni(_summonClipStart, false, true).Animation.Duration;
            }

            // After arriving, the summon's AI comes back on. `disAppear` decides whether it keeps
            // immunity and stealth: the soul keeps them and the body loses them.
            summonRole.rTrans.DOMove(summonPos, castTime).SetEase(Ease.Linear).OnComplete(delegate () 
            {
                if (summonRole.rAi != null)
                    summonRole.rAi.to(true);

                summonRole.rwIgnoreDamage = disAppear;
                summonRole.rwStealth = disAppear;
            });

            Game_Level.rwInst.addLevelBuff(summonRole, true);
            Game_Level.rwInst.addLevelSkill(summonRole, true);

            return summonRole;
        }

        //< 停止持续技能
        public override void stopAction(bool isCancel = false)
        {
            // Stopping the return tween first keeps it from moving a soul that is deleted just
            // after.
            if (_backTween != null)
                _backTween.Kill();

            if (_summonSoul)
                _summonSoul.del();

            if (_summonBody)
                _summonBody.del();

            _role.rwIgnoreDamage = false;
            _role.rwStealth = false;

            //触发技能事件
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt",_role, null, this, "end");
        }
    }
}
