/*
 * Drives a plain monster through idle, move and action state components registered in onInit, and
 * shares targets with nearby allies. When searchTarget_closest gains a first target, notityAlly
 * sweeps a sphere over same-layer roles and calls their onNotify. Each of those adopts the target
 * only if it has none, then passes it on. isTargetOutAtkRange returns the usable skill that
 * reaches the target.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    // impl mon's behaviour
    public class Game_RoleAi_Mon : IGame_RoleAi
    {
        public bool _cantMove = false;
        // is fly unit
        public bool _floatFly = false;

        new static IProduct create(object[] msg)
        {
            GameObject org = CommonCode.Ex.getVal<GameObject>(msg, 0);
            if (org == null) return null;

            return org.AddComponent<Game_RoleAi_Mon>();
        }

        protected override void onInit()
        {
            base.onInit();

            // Each state is a component added to this GameObject and stored under its state type.
            _roleStateDic[AI_State_Type.Idle] = gameObject.AddComponent<AI_State_Mon_Idle>();
            _roleStateDic[AI_State_Type.Move] = gameObject.AddComponent<AI_State_Mon_Move>();
            _roleStateDic[AI_State_Type.Action] = gameObject.AddComponent<AI_State_Mon_Action>();

            // Without a runtime skill list the unit is left with no state started.
            if (_role.rRtSkills == null)
                return;

            startState(AI_State_Type.Idle);
        }

        public override void to(bool bActive)
        {
            this.enabled = bActive;
            if (bActive)
            {
                startState(AI_State_Type.Idle);
            }
            else
            {
                if (_curState != null) _curState.Exit();
                _role.changeAni(string.Empty, true, true);
            }
        }

        /// <summary>
        /// Returns a usable skill that reaches the target, or null. Range is the role's atkDis
        /// prop, replaced by the skill's own atkDis when positive, plus both collision sizes, at
        /// least 1. Example: atkDis 2 and sizes 0.5 and 0.5 give 3, so a skill is returned while
        /// the squared distance is at most 9.
        /// </summary>
        public override Game_RoleSkill isTargetOutAtkRange(Game_Role target, bool skipCd = false)
        {
            if (target == null) return null;

            // ignore y
            Vector3 distV3 = (target.rTrans.position - _role.rTrans.position);
            // Flying units keep the height difference in the distance.
            if( !_floatFly )
            {
                distV3.y = 0.0f;
            }
            float dist = distV3.sqrMagnitude;

            var cacheSkills = _role.rRtSkills;

            if (cacheSkills == null)
                return null;

            // try execute skill to see if can cast
            int imax = cacheSkills.Count - 1;
            for (var i = imax; i > -1; i--)
            {
                var skill = cacheSkills[i];
                // Slot 0 of the runtime list is replaced by the base skill, so the base attack is
                // tried last.
                if (i == 0)
                    skill = _role.rBaseSkill;

                if (skipCd || skill.canUse())
                {
                    float atkDis = Ex.getProp(_role.getFData(false), eRolePropType.atkDis, _role);

                    if ( skill.getAtkDis() > 0.0f )
                        atkDis = skill.getAtkDis();

                    atkDis += _role.rMisc._colSize + target.rMisc._colSize;
                    atkDis = Mathf.Max(1f, atkDis);
                    if (dist <= atkDis * atkDis)
                    {
                        return skill;
                    }
                }
            }
            return null;
        }

        public override void searchTarget_closest()
        {
            var newTarget = glbSearchTarget();
            // Allies are told only when this unit goes from no target to a target; a failed search
            // keeps the old target.
            if (_target == null && newTarget != null)
            {
                notityAlly(newTarget);
            }

            if (newTarget != null)
            {
                _target = newTarget;
            }
        }

        protected override void notityAlly(Game_Role target, float radius = 9f)
        {
            var pos = _role.rTrans.position;
            // The cast starts 2×radius above the unit and sweeps 4×radius down. With the default
            // 9, the sphere centre moves from 18 above to 18 below, hitting only this unit's own
            // layer.
            pos.y += radius * 2f;

            int layer = 1 << _role.gameObject.layer;
            var cols = Physics.SphereCastAll(pos, radius, Vector3.down, radius * 4f, layer);
            if (cols.Length == 0) return;

            foreach (var item in cols)
            {
                var role = item.collider.GetComponent<Game_Role>();
                if (role == _role) continue;
                if (role == null) continue;
                if (!role.rIsAlive) continue;
                if (role.rAi == null) continue;

                role.rAi.onNotify(target, _role);
            }
        }

        public override void onNotify(Game_Role target, Game_Role sender)
        {
            // Returning when a target is already held ends the relay: each role passes the target
            // on once, and the sender already has one.
            if (_target != null) return;

            _target = target;
            if (_target == null) return;
            notityAlly(target);
        }

        protected override void onLockTarget(Game_Role target)
        {
            _target = target;
            changeState(AI_State_Type.Action);
        }

        public override void move(Vector3 targetPos, bool isLockPos = false)
        {
            if (!enabled) return;

            // While a lock target still has time left, move requests are refused and only a hint
            // is shown.
            if (rwLockTarget != null && _lockTargetTimeOut > 0f)
            {
                // monster cant change target, ex. lick
                Game_ExFunc.popHintMsg("hint_angry", _role.rHitPos, default(Color), default(Vector3), _role);
                return;
            }

            if (isLockPos)
                _lockPos = targetPos;

            var standGrid = Game_TileMap.getStandGrid(targetPos);
            // A cell is refused when it is missing, has no tile and is not a bridge, or holds an
            // object that is not a role.
            if (standGrid == null || (standGrid.rwTile == null && !standGrid.rIsBridge) || standGrid.rwObj != null && !(standGrid.rwObj is Game_Role))
            {
                // the porpose of this is check whether we need unlock cur pos
                if (isLockPos)
                    freePosLock();
                return;
            }

            // any change will override cur action
            {
                // canAction(true) decides whether the running action is stopped before the Move
                // state takes over.
                if (_role.canAction(true))
                    _role.actionStop();
                changeState(AI_State_Type.Move, targetPos);
            }
        }
    }
}
