/*
 * Teleports the caster next to its AI target. use checks the target and its horizontal range, then
 * hands off to _role.action, which runs coAction. coAction charges cooldown and mana, fixes the
 * arrival point, hides the caster for _disappearTime, moves it and shows it again, and ends by
 * calling stopAction, which raises the "end" event. When the skill has a form type other than
 * none, use and canUse skip their checks and only start the action.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CommonCode;

namespace JalmeDex
{
    public class Game_RoleSkill_SwitchPosition : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField]
        RefGameObject _casterFxPfb;

        [SerializeField]
        RefGameObject _targetFxPfb;

        [SerializeField]
        float _disappearTime = 0;

        protected void Update()
        {
            updateCd();
        }

        public override bool isActionSkill()
        {
            return true;
        }

        /// <summary>
        /// A form type other than none bypasses every check; otherwise the disable property,
        /// cooldown and mana must all pass, in that order.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
                return true;
            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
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

            // Key-up does nothing. The teleport runs through _role.action, and use returns whether
            // it started.
            if (isKeyDown)
            {
                // The target is whatever the role's AI is tracking, and null when the role has no
                // AI.
                Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
				
                if (!checkUseCondition(target))
                    return false;

                if (!checkInRange(target))
                {
                    // Out of range only shows a hint; no cooldown or mana is spent because
                    // coAction never starts.
                    Game_ExFunc.popHintMsg("hint_outofMoveDis", _role.rHitPos, default(Color), default(Vector3), _role);
                    return false;
                }

                return _role.action(this, target);
            }

            return false;
        }

        public override IEnumerator coAction(Game_Role target)
        {
            cdReset();

            costMana();

            fireEvts("run", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "run");

            //瞬移
            var appearPos = getPos(target);
            if (_casterFxPfb.loaded != null)
            {
                GameObject.Instantiate(_casterFxPfb.loaded, Game_ExFunc.fitOnTerrain(_role.rTrans.position), Quaternion.identity);
            }
            _role.disappear(true);

            yield return new WaitForSeconds(_disappearTime);

            _role.rTrans.position = appearPos;
            _role.notify("msg_on_teleportEnd", _role, null, this);

            if (_targetFxPfb.loaded != null)
            {
                GameObject.Instantiate(_targetFxPfb.loaded, appearPos, Quaternion.identity);
            }
            _role.disappear(false);

            _role.changeAni(_role.getBaseAni(eAniTypeBase.stand));

            stopAction();
        }

        public override void stopAction(bool isCancel = false)
        {
            if (isCancel)
            {
                // A cancel mid-teleport could leave the caster hidden at its old spot, so here it
                // is made visible and returned to standing.
                _role.disappear(false);
                _role.changeAni(_role.getBaseAni(eAniTypeBase.stand));

                var pos = Game_ExFunc.fitOnTerrain(_role.rTrans.position);
            }

            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        bool checkInRange(Game_Role target)
        {
            // Compares horizontal distance only. With actionMove 5 and the target 4 units away on
            // the ground plane, 16 < 25 and the cast is allowed; a target exactly 5 units away is
            // rejected.
            var moveDis = Ex.getProp(rRunData, eRoleSkillPropType.actionMove);

            var vecNorm = target.rTrans.position - _role.rTrans.position;

            vecNorm.y = 0;
            if (vecNorm.sqrMagnitude < moveDis * moveDis)
                return true;

            return false;
        }

        Vector3 getPos(Game_Role target)
        {
            var posTarget = target.rTrans.position;
            var posCaster = _role.rTrans.position;

            // The offset points from the target back to the caster with height removed, so the
            // caster lands on its own side of the target.
            var selfToTargetVec = posCaster - posTarget;
            selfToTargetVec.y = 0;

            // Example: a target at the origin and a caster at (4, 0, 3) give direction (0.8, 0,
            // 0.6) and a landing point of (1.2, 0, 0.9) before terrain fitting. If caster and
            // target share the same horizontal spot, the normalized vector is zero and the point
            // is the target's own position.
            var pos = posTarget + selfToTargetVec.normalized * 1.5f;
            pos = Game_ExFunc.fitOnTerrain(pos);
            if (!Game_ExFunc.checkStandPosValid(pos))
            {
                // If the landing spot is not a valid standing spot, findLineBlockedPos checks the
                // line from the target toward it and returns the blocked point on that line.
                pos = Game_ExFunc.findLineBlockedPos(posTarget, pos);
            }

            return Game_ExFunc.fitOnTerrain(pos);
        }
    }
}
