/*
 * Casts a delayed area attack on the player. It turns to the target and marks the target's ground
 * position with an area effect sized by the radius property. It then plays the start and main
 * clips, spawns _castObj at the marked spot and lets that object's hit event deal damage. The spot
 * is taken before the wind-up, so a target that moves away can escape. The AIMode flag passed
 * through use changes how the use condition is checked.
 */
using System.Collections;
using UnityEngine;
using JalmeDex;
using CommonCode;
using DG.Tweening;

namespace JalmeDex
{
    public class Game_RoleSkill_TheVoidCastArea : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        string _clipStart;

        [SerializeField]
        string _clipName;

        [SerializeField]
        RefGameObject _startFxPfb;

        [SerializeField]
        float _startTime;

        [SerializeField]
        RefGameObject _castObj;

        [Header("-audio-")]
        [SerializeField]
        Game_RoleAudio _sndShout;

        bool _aiMode;

        Game_Fx _startFx;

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
            if (getFormType() != eRoleSkill_FormType.none)
                return true;
			// The disable property blocks this skill only when it is not the role's base skill.
			if(_role.rBaseSkill != this && Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
                return false;
            if (!isCdOK())
                return false;
            if (!isManaOk())
                return false;
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                    return false;
                return true;
            }

            if (!isKeyDown)
                return false;

            Game_Role target = Game_Level.rwInst.rPlayer;
            if (target == null)
                return false;

            // msgData[0] equal to "AIMode" sets _aiMode; any other or missing value clears it, so
            // the flag never carries over from an earlier cast.
            if (Ex.getVal<string>(msgData, 0, "") == "AIMode")
            {
                _aiMode = true;
            }
            else _aiMode = false;

            if (!checkUseCondition(target, _aiMode))
                return false;

            if (!_role.action(this, target))
                return false;

            return true;
        }

        void setSkillSpd(string baseAin)
        {
            resetSkillDuration();
            addAniDurInSkillDur(_role, baseAin);
            calculateSkillSpd();
        }

        public override IEnumerator coAction(Game_Role target)
        {
            cdReset();

            costMana();

            _role.faceTo(target);

            fireEvts("ready", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            var pos = Game_ExFunc.fitOnTerrain(target.rTrans.position);
            // If there is no start clip, the wait falls back to _startTime.
            float time = _startTime;
            if (_startFxPfb.loaded)
            {
                var radius = Ex.getProp(rRunData, eRoleSkillPropType.radius);
                _startFx = Game_ExFunc.instFxAOE(_startFxPfb.loaded, radius, pos);
            }
            if (Ex.isNotNull(_clipStart))
            {
                time = playAniWithEvts(_role, _clipStart);
            }
            yield return new WaitForSeconds(time);

            Ex.fmod_play(_sndShout, _role);

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            if (Ex.isNotNull(_clipName))
            {
                time = playAniWithEvts(_role, _clipName, target);
            }
            // Without _clipName, this second wait reuses the previous time: with _startTime 0.8
            // and no clips, 1.6 s pass before the object spawns.
            yield return new WaitForSeconds(time);

            if (_startFx)
            {
                _startFx.selfEnd();
            }

            System.Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> evt = (fly, hitPos, hitOne, stackPfb, exDamageX) =>
            {
                if (hitOne != null)
                {
                    // The hit direction is the cast object's right axis, not the line from the
                    // caster to the victim.
                    onHit(_role, hitOne, this, 0f, fly.rTrans.right);
                }
            };

            var caster = GameObject.Instantiate(_castObj.loaded, pos, Quaternion.identity).GetComponent<Game_CastObj>();
            // The handler is attached before init, so hits the object reports from its first
            // moment reach onHit.
            caster._evtHit += evt;
            caster.init(_role, target, this, Vector3.zero);
            _role.notify("msg_on_castObj", _role, target, this, caster);

            fireEvts("done", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "done");

            // Facing is set again at the end, since the target may have moved during the wind-up.
            _role.faceTo(target);
            stopAction();
        }

        public override void stopAction(bool isCancel = false)
        {
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }
    }
}
