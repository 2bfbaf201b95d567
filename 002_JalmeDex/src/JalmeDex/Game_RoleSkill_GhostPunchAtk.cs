/*
 * Ghost punch action skill: using it starts an action whose coroutine circles the role around the
 * level's player, rising and falling between the role's fly heights. canUse and use gate the
 * action on form type, the disabling property, cooldown, mana and use conditions. coAction charges
 * cooldown and mana, fires the run events, runs the orbit and then fires the end events.
 * stopAction fires the end events when the action is stopped or cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_GhostPunchAtk:Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        private string _clipName;
        [SerializeField]
        private float _radius = 1.5f;
        [SerializeField]
        private float _aroundSpeed=180f;
        [SerializeField]
        private float _actionTime;
        [SerializeField]
        private float _backTime;
        [SerializeField]
        private ValMinMax _targetOffset;
        [SerializeField]
        private ValMinMax _backHeight;
        [SerializeField]
        private ValMinMax _backDis;
        [SerializeField]
        private AnimationCurve _actionCurve;
        [SerializeField]
        private AnimationCurve _backCurve;
        [Header("-audio-")]
        [SerializeField]
        private Game_RoleAudio _sndShout;

        private bool _aiMode;
        [SerializeField]
        private float _angle;
        /// <summary>
        /// Ticks the cooldown every frame.
        /// </summary>
        protected void Update()
        {
            updateCd();
        }

        public override bool isActionSkill()
        {
            return true;
        }

        /// <summary>
        /// A non-zero form type always allows use. Otherwise the skill is blocked when it is not
        /// the role's base skill and disableActionSkill exceeds 0.5, or when the cooldown or mana
        /// is not ready.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType() != 0)
            {
                return true;
            }

            if ((_role.rBaseSkill != this) && (_role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5f))
            {
                return false;
            }


            if (!isCdOK())
            {
                return false;
            }

            if (!isManaOk(-1))
            {
                return false;
            }

            return true;
        }

     
        /// <summary>
        /// In form mode, starts the action with no target. Otherwise only key-down presses count
        /// and the AI's current target is used, and a first message argument of "AIMode" switches
        /// the use checks to AI mode.
        /// </summary>
        public override bool use(bool isKeyDown=true, params object[] msgData)
        {
            if (getFormType() != 0)
            {
                if (!_role.action(this, null))
                {
                    return false;
                }
                return true;
            }
            if (!isKeyDown)
            {
                return false;
            }

            var target = _role.rAi!=null? _role.rAi.rwTarget:null;
            var aiMode = msgData.getVal<string>(0, "");

            if (aiMode == "AIMode")
            {
                _aiMode = true;
            }
            else
            {
                _aiMode = false;
            }

            if (!checkUseCondition(target, _aiMode))
            {
                return false;
            }
            if (!_role.action(this, target, false))
            {
                return false;
            }
            return true;
        }

      
        public override IEnumerator coAction(Game_Role target)
        {
            // Cooldown and mana are charged before the orbit starts, so a cancelled action has
            // already paid them.
            cdReset();
            costMana();

            _role.faceTo(target);
            Ex.fmod_play(_sndShout, _role);


            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");
            yield return coAroundRole();
            fireEvts("end", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "end");
        }

        /// <summary>
        /// The orbit radius comes from the role's starting offset from the player, not from
        /// _radius: that offset is rotated around Y by _angle and added to the player's position.
        /// Heights are absolute values from _flyHeight and change in the same way as the ghost
        /// orbit. Example: fly heights 1 to 3 with end 3 give a next end between 1 and 2.
        /// </summary>
        IEnumerator coAroundRole()
        {
            var target = Game_Level.rwInst.rPlayer;
            yield return null;
            var changeAngleInv = UnityEngine.Random.Range(160f, 220f);
            float changeAngleStamp = 0f;
            float checkStamp = 0f;
            var startHeight = _role.rTrans.position.y;
            var minHeight = _role.rMisc._flyHeight.x;
            var maxHeight = _role.rMisc._flyHeight.y;
            var endHeight = maxHeight;

            Vector3 startDir = _role.rTrans.position-target.rTrans.position;
            _angle = 0f;
           
            // Loops while the player object exists, and nothing else inside the loop ends it.
            while (target)
            {
                if (changeAngleStamp > changeAngleInv)
                {
                    changeAngleStamp = 0f;
                    changeAngleInv = UnityEngine.Random.Range(60f, 180f);
                    var offset = 0f;

                    if (endHeight > maxHeight - 0.1f)
                    {
                        offset = UnityEngine.Random.Range(minHeight - endHeight, (minHeight - endHeight) / 2f);
                    }
                    else if (endHeight < minHeight + 0.1f)
                    {
                        offset = UnityEngine.Random.Range((maxHeight - endHeight) / 2f, maxHeight - endHeight);
                    }
                    else if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
                    {
                        offset = UnityEngine.Random.Range((maxHeight - endHeight) / 2f, maxHeight - endHeight);
                    }
                    else
                    {
                        offset = UnityEngine.Random.Range(minHeight - endHeight, (minHeight - endHeight) / 2f);
                    }

                    startHeight = endHeight;
                    endHeight = startHeight + offset;
                }

                var tarPos = Ex.rotateY(startDir, _angle) +target.rTrans.position;
                tarPos.y = startHeight + (endHeight - startHeight) * changeAngleStamp / changeAngleInv;

                _role.faceTo(target);
                _role.rTrans.position = tarPos;
                _angle += _aroundSpeed * Glb.rGameDTime;
                changeAngleStamp += _aroundSpeed * Glb.rGameDTime;
                checkStamp -= Glb.rGameDTime;
                yield return null;
            }
        }

        /// <summary>
        /// Fires the end events with the cancel flag and no target.
        /// </summary>
        public override void stopAction(bool isCancel)
        {
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

    }
}
