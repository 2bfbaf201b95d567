/*
 * Drives a player role toward its current target and attacks it once it is in range. Enter takes
 * the player AI from the parameters, shows the control hint on the target and starts the
 * stateAction coroutine. Each frame the coroutine waits while the role cannot act, goes Idle when
 * the target is missing, dead or stealthed, and uses the base skill when getAtkDisToTarget is
 * negative. Otherwise it walks a grid path one waypoint at a time, rebuilding the path on a timer,
 * after a blocked step or after switching to a new closest target. On entry it resets the level's
 * stay-move data, which the Idle and Move states also read and write.
 */
namespace JalmeDex
{
    using CommonCode;
    using System;
    using System.Collections;
    using UnityEngine;

    public class AI_State_Player_Action : AI_State
    {
        public override AI_State_Type _StateType
        {
            get
            {
                return AI_State_Type.Action;
            }
        }

        /// <summary>
        /// The first parameter must be the player AI; any other type leaves _roleAi null, logs an
        /// error and starts no coroutine.
        /// </summary>
        public override void Enter(params object[] param)
        {
            this._roleAi = param[0] as Game_RoleAi_Player;
            if (this._roleAi == null)
            {
                Ex.log(string.Format("AI运行失败：{0}:{1}", this.name, this._roleAi), Color.red, "");
            }
            else
            {
                Game_ExFunc.showCtrlHint(this._target);
                base.StartCoroutine("stateAction");
            }
        }

        public override IEnumerator stateAction()
        {
            // Yields one frame first, so nothing moves in the frame Enter runs.
            yield return null;
            // One random offset of up to 1 unit on x and z is drawn per entry and added to every
            // waypoint center; for example (0.4, 0, -0.7) shifts each target point by that amount.
            Vector3 randPosOff = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f));
            // Entering Action clears the level's stay-move position and its counters, which Idle
            // and Move use to wander when no target is found.
            Game_Level.rwInst._stayMovePos = Vector3.zero;
            Game_Level.rwInst._posStayMoveTimes.Clear();
            while (true)
            {
                if (!this._role.canAction(false))
                {
                    yield return null;
                    continue;
                }
                if (((this._target == null) || !this._target.rIsAlive) || this._target.rwStealth)
                {
                    this._roleAi.changeState(AI_State_Type.Idle);
                    yield break;
                }
                // A negative attack distance means the target is within reach: the base skill is
                // used and the loop retries next frame without moving.
                if (this._roleAi.getAtkDisToTarget(this._target) < 0f)
                {
                    this._role.rBaseSkill.use(true, new object[0]);
                    yield return null;
                    continue;
                }
                // A target other than the player's selected one is dropped when auto-path is off,
                // it is farther than _autoPathDis (compared squared, so 8 becomes 64) and it is
                // out of attack range.
                if ((this._roleAi.rwSelectTarget != this._target) && !Game_RoleAi_Player.CanAutoPath())
                {
                    Vector3 offset = this._target.transform.position - base.transform.position;
                    float autoPathDis = Vals.Inst._exVals._autoPathDis;
                    if ((offset.sqrMagnitude > (autoPathDis * autoPathDis)) && (this._roleAi.getAtkDisToTarget(this._target) >= 0f))
                    {
                        this._roleAi.changeState(AI_State_Type.Idle);
                        yield break;
                    }
                }
                while (true)
                {
                    Game_TileMap_Grid grid = Game_TileMap.getStandGrid(this._role.rTrans.position);
                    Game_TileMap_Grid targetGrid = Game_TileMap.getStandGrid(this._target.rTrans.position);
                    // The first path treats only grid blocking as an obstacle (isBlocked), so
                    // other objects do not cut it off; replanning after a blocked step uses
                    // isBlocked_withObj unless the role has passObjBlock.
                    RecycleLinkedList<Ai_Node> pathlist = Ai_Generic.findPath(grid, targetGrid, new Func<Ai_Node, bool>(Game_TileMap_Grid.isBlocked), 0x400, true);
                    if ((pathlist == null) || (pathlist.Count == 0))
                    {
                        this._roleAi.changeState(AI_State_Type.Idle);
                        yield break;
                    }
                    // Both timers drop by Time.fixedDeltaTime on each frame the role can step: the
                    // path is rebuilt after 3 seconds, and the retarget check starts after 1.5
                    // seconds and then repeats every 1 second.
                    float targetResearchOfftime = 3f;
                    float reTargetDelay = 1.5f;
                    bool repath = false;
                    while (pathlist.Count > 0)
                    {
                        // Leaving with repath false ends the path loop, so control returns to the
                        // main loop, which waits until the role can act and then plans a fresh
                        // path.
                        if (!this._role.canAction(false))
                        {
                            yield return null;
                            break;
                        }
                        // When rCanStep is false the role stays in place but still plays its move
                        // animation this frame.
                        if (this._role.rCanStep)
                        {
                            if (((this._target == null) || !this._target.rIsAlive) || this._target.rwStealth)
                            {
                                this._roleAi.changeState(AI_State_Type.Idle);
                                yield break;
                            }
                            Game_TileMap_Grid nextGrid = pathlist.First.Value as Game_TileMap_Grid;
                            float curDist = this._roleAi.getAtkDisToTarget(this._target);
                            if (curDist < 0f)
                            {
                                this._role.rBaseSkill.use(true, new object[0]);
                                yield return null;
                                // After the skill, repath stays false, so the main loop re-checks
                                // the target and range before any further walking.
                                break;
                            }
                            // Only a target farther than 9 can be swapped, and only when no live
                            // selected target exists; a different closest target gets the control
                            // hint and a new path.
                            if (curDist > 9f)
                            {
                                reTargetDelay -= Time.fixedDeltaTime;
                                if (reTargetDelay < 0f)
                                {
                                    if ((this._roleAi.rwSelectTarget == null) || !this._roleAi.rwSelectTarget.rIsAlive)
                                    {
                                        Game_Role oldR = this._target;
                                        this._roleAi.searchTarget_closest();
                                        reTargetDelay = 1f;
                                        if ((this._target != null) && (this._target != oldR))
                                        {
                                            Game_ExFunc.showCtrlHint(this._target);
                                            repath = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            // Forces a new path every 3 seconds so the route follows a moving
                            // target.
                            targetResearchOfftime -= Time.fixedDeltaTime;
                            if ((targetResearchOfftime < 0f) && (this._target != null))
                            {
                                repath = true;
                                break;
                            }
                            // Step length is move speed times rGameDTime; for example speed 6 and
                            // 0.02 give 0.12.
                            float dist = this._role.getMoveSpd(true) * Glb.rGameDTime;
                            Vector3 targetPos = nextGrid.rCenterPos + randPosOff;
                            Vector3 diff = targetPos - this._role.rTrans.position;
                            diff.y = 0f;
                            this._role.rwDir = diff.normalized;
                            float distSqr = dist * dist;
                            // On the last waypoint within one step, the step becomes max(distance
                            // - 1, 1): at distance 0.1 it is 1, so the waypoint counts as reached
                            // below; at 1.5 with a step of 2 it is 1, so the role moves 1 unit.
                            if ((diff.sqrMagnitude < distSqr) && (pathlist.Count <= 1))
                            {
                                dist = Ex.max(diff.magnitude - 1f, 1f);
                            }
                            Vector3 pos = Vector3.zero;
                            if (diff.sqrMagnitude > (dist * dist))
                            {
                                pos = this._role.rTrans.position + (this._role.rwDir * dist);
                                Game_TileMap_Grid gridNext = Game_TileMap.getStandGrid(pos);
                                Game_Role roleOther = (gridNext == null) ? null : (gridNext.rwObj as Game_Role);
                                // The predicted grid counts as blocked when it is missing, marked
                                // _objEmpty or _objTemp, or, without passObjBlock, holds a role
                                // other than this one or the target on a different layer.
                                if ((gridNext == null) || (gridNext.rwObj == Const._objEmpty) || (gridNext.rwObj == Const._objTemp) || (!this._role.getFData(false).getPropBool(eRolePropType.passObjBlock) && (roleOther != null) && (roleOther != this._role) && (roleOther != this._target) && (roleOther.gameObject.layer != this._role.gameObject.layer)))
                                {
                                    // A new path is planned only when the blocked grid is the next
                                    // waypoint or that waypoint holds something other than the
                                    // target; in any other case the step still goes ahead.
                                    if ((nextGrid == gridNext) || ((nextGrid.rwObj != null) && ((nextGrid.rwObj as Game_Role) != this._target)))
                                    {
                                        grid = Game_TileMap.getStandGrid(this._role.rTrans.position);
                                        targetGrid = Game_TileMap.getStandGrid(this._target.rTrans.position);
                                        pathlist = this._role.getFData(false).getPropBool(eRolePropType.passObjBlock) ? Ai_Generic.findPath(grid, targetGrid, new Func<Ai_Node, bool>(Game_TileMap_Grid.isBlocked), 0x200, true) : Ai_Generic.findPath(grid, targetGrid, new Func<Ai_Node, bool>(Game_TileMap_Grid.isBlocked_withObj), 0x200, true);
                                        if ((pathlist == null) || (pathlist.Count == 0))
                                        {
                                            // With no way around, the AI's lock target and target
                                            // are cleared before asking for Idle.
                                            this._roleAi.rwLockTarget = null;
                                            this._roleAi.rwTarget = null;
                                            this._roleAi.changeState(AI_State_Type.Idle);
                                            break;
                                        }
                                        // The new path is used from the next pass, whose first
                                        // node becomes the next waypoint.
                                        yield return null;
                                        continue;
                                    }
                                }
                                pos = Game_ExFunc.fitOnTerrain(pos, float.MinValue);
                            }
                            else
                            {
                                // A reached waypoint is dropped and the loop goes on without
                                // yielding, so the next waypoint is handled in the same frame; an
                                // emptied path ends the loop and returns to the main loop.
                                pos = targetPos;
                                pos = Game_ExFunc.fitOnTerrain(pos, float.MinValue);
                                pathlist.RemoveFirst();
                                continue;
                            }
                            this._role.rTrans.position = pos;
                            // updateGrid keeps the role's grid in step with the position just set.
                            this._role.updateGrid();
                        }
                        this._role.changeAni(this._role.getBaseAni(eAniTypeBase.move), true, true);
                        yield return null;
                    }
                    // A repath builds a new path from the current positions at once; otherwise the
                    // main loop resumes after one frame.
                    if (repath)
                    {
                        continue;
                    }
                    break;
                }
                yield return null;
            }
        }
    }
}
