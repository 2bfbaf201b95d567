/*
 * Moves the role along its facing while the key is held, draining mana every frame, and forwards
 * each press and release to the role's main attack skill so that skill charges during the move.
 * use starts coMove once per press and caches the main skill; coMove loops until release or mana
 * runs short, then calls stopAction. stopAction stops every coroutine on this component and clears
 * the cached references, so the next press starts fresh. Unlike the base press skills, move here
 * plays no animation and applies no press-movement slow factor.
 */
using System;
using System.Collections;
using CommonCode;
using Spine;
using UnityEngine;

namespace JalmeDex
{
    //换位
    public class Game_RoleSkill_PressMove : Game_RoleSkill
    {
        bool _keepAction;
        bool _openInput;
        IEnumerator _coAIChangeDir;
        /// <summary>
        /// Main attack skill captured at press time; OnDestroy uses it to stop that skill's action
        /// on the role.
        /// </summary>
        Game_RoleSkill _curPressSkill;
        /// <summary>
        /// Handle to the running move loop; it is non-null only while a press is active, which
        /// stops repeated presses from starting a second loop.
        /// </summary>
        IEnumerator _coMove;

        public override void init(Game_Role role)
        {
            _role = role;
            // The role's layer is captured when the skill is attached.
            rwRoleLayer = _role.gameObject.layer;
            //regist
            _role.addCell(this);
        }

        public override void unInit()
        {
            //unregist
            _role.removeCell(this);
        }

        public override bool isActionSkill()
        {
            return false;
        }

        public override bool canUse()
        {
            // The move only works on top of an eligible main attack skill, and there must be mana
            // for the channel.
            if (checkMainAttckSkill() == false)
            {
                return false;
            }
            if (isManaOk() == false)
            {
                return false;
            }
            return true;
        }
        bool checkMainAttckSkill()
        {
            if (_role.rMainAttckSkill == null)
            {
                return false;
            }
            // The main skill must list "cast_wait" among its space-separated allowed rune types.
            if (_role.rMainAttckSkill.rRuneTypeAllowed.hasMatchWords("cast_wait", ' ') == false)
            {
                return false;
            }
            if (_role.rMainAttckSkill.canUse() == false)
            {
                return false;
            }
            // ban skill
            if (_role.rMainAttckSkill.name.StartsWith("skill_equip_hammerParclose"))
            {
                return false;
            }
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (isKeyDown)
            {
                //
                //options
                //
                Game_Role aTarget = _role.rAi != null ? _role.rAi.rwTarget : null;
                //
                if (msgData.getVal<string>(0, "") == "AIMode")
                {
                    // In AI mode a press with no AI target is refused, and the main skill is not
                    // called.
                    if (aTarget == null)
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
                //move coro
                if (_coMove == null)
                {
                    // The loop starts only if none is running; stopAction nulls the handle, so the
                    // next press can start it again.
                    StartCoroutine(_coMove = coMove(aTarget));
                }
                // cache pressSkill
                _curPressSkill = _role.rMainAttckSkill;
            }
            else
            {
                _keepAction = false;
            }
            // Both press and release are passed on, and the main skill's result becomes this
            // skill's result.
            return _role.rMainAttckSkill.use(isKeyDown);
        }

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
                    if (_role.rAi != null)
                    {
                        _role.rAi.reTarget();
                        target = _role.rAi.rwTarget;
                    }
                    if (target == null || target.rIsAlive == false)
                    {
                        // Without a live target after retargeting, it retries every 0.2 s.
                        yield return new WaitForSeconds(0.2f);
                        continue;
                    }
                }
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
            use(false);
        }
        //-----
        void setSkillSpeed()
        {
            resetSkillDuration();
            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            // Does nothing itself; the work happens in coMove, which use starts directly.
            yield return null;
        }

        public IEnumerator coMove(Game_Role target)
        {
            _keepAction = true;
            _openInput = true;
            //msg on skillEvt
            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            // logic
            while (_keepAction)
            {
                // consume mana
                if (isManaOk(Glb.rGameDTime) == false)
                {
                    break;
                }
                costMana(Glb.rGameDTime);
                // movement
                move();
                // wait
                yield return null;
            }
            // stopAction stops all coroutines including this one, which is safe here because it is
            // the loop's last step.
            stopAction(false);
        }

        void move()
        {
            if (_role == null || _role.rIsAlive == false)
            {
                return;
            }
            //speed
            float mSpd = Ex.getProp(_role.rwInitData, eRolePropType.moveSpd, (Game_Role)null);
            //disable
            if (Ex.getPropBool(_role.getFData(), eRolePropType.moveStop))
            {
                return;
            }

            //move
            float offset = mSpd * Glb.rGameDTime;
            //check move able 
            var pos = _role.rTrans.position + _role.rwDir * offset;
            pos = Game_ExFunc.fitOnTerrain(pos);
            // An unstandable target position falls back to a wall slide, and a null result skips
            // the step.
            if (Game_ExFunc.checkStandPosValid(pos) == false)
            {
                var checkMoveRes = Game_ExFunc.moveWithWall(_role.rTrans.position, _role.rwDir, offset);
                if (checkMoveRes == null)
                {
                    return;
                }
                pos = checkMoveRes.Item1;
            }
            _role.rTrans.position = pos;
            //grid
            _role.updateGrid();
        }

        public override void stopAction(bool isCancel)
        {
            _openInput = false;
            _role.showHintDir(false, new Vector3());
            //off skillEvt
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
            //stop
            StopAllCoroutines();
            _coAIChangeDir = null;
            _coMove = null;
            _curPressSkill = null;
        }

        void OnDestroy()
        {
            // If the component is destroyed mid-press, the main skill's action is stopped before
            // the regular cancel.
            if (_role && _curPressSkill)
            {
                _role.actionStop(_curPressSkill);
            }
            stopAction(true);
        }
    }
}
