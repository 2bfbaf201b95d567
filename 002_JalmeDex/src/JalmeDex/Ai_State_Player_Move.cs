/*
 * Walks a role along a grid path to the position given in an AI_Data_Move. Enter copies the AI,
 * the destination and the _needRetarget and _endStay flags, then starts stateAction. The coroutine
 * plans a path, first respecting objects and then ignoring them; with no path it either switches
 * to a stay-move position from Game_Level or returns to Idle. It then steps toward each waypoint,
 * optionally retargeting once per second, and goes Idle on a blocked step. On arrival it releases
 * a matching position lock, clears the stay-move position once reached and returns to Idle.
 */
namespace JalmeDex
{
    using CommonCode;
    using System;
    using System.Collections;
    using UnityEngine;

    public class AI_State_Player_Move : AI_State
    {
        /// <summary>
        /// When true, the role stands with an empty animation for 0.5 seconds after arriving before
        /// going Idle.
        /// </summary>
        private bool _endStay = true;
        /// <summary>
        /// When true, reTarget is called about once per second during the walk and the coroutine
        /// ends as soon as a target appears.
        /// </summary>
        private bool _needRetarget;
        /// <summary>
        /// Destination; replaced by the level's stay-move position when no path can be found.
        /// </summary>
        private Vector3 targetPos;
        /// <summary>
        /// Time.time of the last stay count, limiting counts to one every 0.2 seconds.
        /// </summary>
        private float lastStayTime;

        public override AI_State_Type _StateType
        {
            get
            {
                return AI_State_Type.Move;
            }
        }

        public override void Enter(params object[] param)
        {
            // The first parameter must be an AI_Data_Move carrying the AI; otherwise an error is
            // logged and no coroutine starts.
            AI_Data_Move aiData = param[0] as AI_Data_Move;
            if (aiData == null)
            {
                Ex.log(string.Format("AI运行失败：{0}:{1}", this.name, this._roleAi), Color.red, "");
            }
            else
            {
                this._roleAi = aiData._roleAi;
                if (this._roleAi == null)
                {
                    Ex.log(string.Format("AI运行失败：{0}:{1}", this.name, this._roleAi), Color.red, "");
                }
                else
                {
                    this._needRetarget = aiData._needRetarget;
                    this._endStay = aiData._endStay;
                    this.targetPos = aiData._pos;
                    base.StartCoroutine("stateAction");
                }
            }
        }

        public override IEnumerator stateAction()
        {
            // Having a target means no wandering is needed, so the level's stay-move position is
            // cleared.
            if (this._target != null)
            {
                Game_Level.rwInst._stayMovePos = Vector3.zero;
            }
            Game_TileMap_Grid gridTarget = null;
            RecycleLinkedList<Ai_Node> pathlist = null;
            while (true)
            {
                yield return null;
                Game_TileMap_Grid gridRole = Game_TileMap.getStandGrid(this._role.rTrans.position);
                gridTarget = Game_TileMap.getStandGrid(this.targetPos);
                // Without passObjBlock the first path also avoids grids holding objects
                // (isBlocked_withObj); if that fails, the next try ignores objects and passes the
                // other limit value.
                pathlist = this._role.getFData(false).getPropBool(eRolePropType.passObjBlock) ? Ai_Generic.findPath(gridRole, gridTarget, new Func<Ai_Node, bool>(Game_TileMap_Grid.isBlocked), 0x200, true) : Ai_Generic.findPath(gridRole, gridTarget, new Func<Ai_Node, bool>(Game_TileMap_Grid.isBlocked_withObj), 0x200, true);
                if ((pathlist == null) || (pathlist.Count == 0))
                {
                    pathlist = Ai_Generic.findPath(gridRole, gridTarget, new Func<Ai_Node, bool>(Game_TileMap_Grid.isBlocked), 0x400, true);
                }
                if ((pathlist != null) && (pathlist.Count != 0))
                {
                    break;
                }
                // With no path, no target and enemies alive, _stayTimes rises at most every 0.2
                // seconds; from the third count a nonzero stay-move position becomes the new
                // destination with _endStay off and _needRetarget on, and planning is retried
                // after the yield at the loop's top.
                if ((this._target == null) && GameRolesManager.hasEnemyAlive(true))
                {
                    bool retry = false;
                    if ((Time.time - this.lastStayTime) > 0.2f)
                    {
                        this.lastStayTime = Time.time;
                        this._roleAi._stayTimes++;
                        if (this._roleAi._stayTimes > 2)
                        {
                            Game_Level.rwInst.findStayMovePos();
                            Vector3 stayPos = Game_Level.rwInst._stayMovePos;
                            if (stayPos != Vector3.zero)
                            {
                                this.targetPos = stayPos;
                                this._endStay = false;
                                this._needRetarget = true;
                                retry = true;
                            }
                        }
                    }
                    if (retry)
                    {
                        continue;
                    }
                }
                else
                {
                    Game_Level.rwInst._stayMovePos = Vector3.zero;
                }
                // Otherwise the role stops, waits 0.1 seconds and goes Idle.
                this._role.changeAni("", true, true);
                yield return new WaitForSeconds(0.1f);
                this._roleAi.changeState(AI_State_Type.Idle);
                yield break;
            }
            Game_TileMap_Grid nextGrid = pathlist.First.Value as Game_TileMap_Grid;
            float researchDelay = 1f;
            float lastSearchTime = Time.time;
            while (nextGrid != null)
            {
                // Unlike the other states, losing the ability to act here sends the role to Idle
                // instead of waiting.
                if (!this._role.canAction(true))
                {
                    this._roleAi.changeState(AI_State_Type.Idle);
                    yield break;
                }
                if (this._needRetarget && ((Time.time - lastSearchTime) > researchDelay))
                {
                    this._roleAi.reTarget(null);
                    if (this._target != null)
                    {
                        // Once reTarget yields a target, the walk ends without requesting another
                        // state here.
                        yield break;
                    }
                    lastSearchTime = Time.time;
                }
                if (this._role == null)
                {
                    yield return null;
                    continue;
                }
                // The final waypoint aims at the exact destination rather than its grid center, so
                // the role ends on the requested point.
                Vector3 gridCenter = this.targetPos;
                if ((gridTarget == null) || (nextGrid != gridTarget))
                {
                    gridCenter = nextGrid.rCenterPos;
                }
                Vector3 diff = gridCenter - this._role.rTrans.position;
                diff.y = 0f;
                Vector3 oldDir = diff.normalized;
                this._role.rwDir = oldDir;
                float dist = this._role.getMoveSpd(true) * Glb.rGameDTime;
                float distSqr = dist * dist;
                // Same last-step rule as in Action: within one step of the final waypoint the step
                // becomes max(distance - 1, 1), which usually counts the waypoint as reached.
                if ((diff.sqrMagnitude < distSqr) && (pathlist.Count <= 1))
                {
                    dist = Ex.max(diff.magnitude - 1f, 1f);
                }
                if (diff.sqrMagnitude > (dist * dist))
                {
                    Vector3 pos = this._role.rTrans.position + (oldDir * dist);
                    Game_TileMap_Grid gridNext = Game_TileMap.getStandGrid(pos);
                    Game_Role roleOther = (gridNext == null) ? null : (gridNext.rwObj as Game_Role);
                    // A blocked step never replans here: a missing, _objEmpty or _objTemp grid
                    // ends in Idle when it is the next waypoint or that waypoint holds an object,
                    // and a role on another layer ends in Idle unless passObjBlock is set.
                    if ((gridNext == null) || (gridNext.rwObj == Const._objEmpty) || (gridNext.rwObj == Const._objTemp))
                    {
                        if (nextGrid == gridNext)
                        {
                            this._roleAi.changeState(AI_State_Type.Idle);
                            yield break;
                        }
                        if (nextGrid.rwObj != null)
                        {
                            this._roleAi.changeState(AI_State_Type.Idle);
                            yield break;
                        }
                    }
                    else if (!this._role.getFData(false).getPropBool(eRolePropType.passObjBlock) && (roleOther != null) && (roleOther != this._role) && (roleOther.gameObject.layer != this._role.gameObject.layer))
                    {
                        this._roleAi.changeState(AI_State_Type.Idle);
                        yield break;
                    }
                    pos = Game_ExFunc.fitOnTerrain(pos, float.MinValue);
                    this._role.rTrans.position = pos;
                    this._role.changeAni(this._role.getBaseAni(eAniTypeBase.move), true, true);
                }
                else
                {
                    // Within one step the waypoint is consumed without moving this frame; a null
                    // nextGrid ends the walk.
                    pathlist.RemoveFirst();
                    if (pathlist.Count > 0)
                    {
                        nextGrid = pathlist.First.Value as Game_TileMap_Grid;
                    }
                    else
                    {
                        nextGrid = null;
                    }
                }
                yield return null;
            }
            if (Game_Level.rwInst != null)
            {
                // Reaching a locked destination releases the lock; otherwise, standing on the
                // stay-move or rGogogoPos grid clears the stay-move position, and a stay-move
                // position still set elsewhere is logged as an error.
                if (this._roleAi.rwLockPos == this.targetPos)
                {
                    this._roleAi.freePosLock();
                }
                else
                {
                    Game_TileMap_Grid gridCur = Game_TileMap.getStandGrid(this._role.rTrans.position);
                    if ((gridCur == Game_TileMap.getStandGrid(Game_Level.rwInst._stayMovePos)) || (gridCur == Game_TileMap.getStandGrid(Game_Level.rwInst.rGogogoPos)))
                    {
                        Game_Level.rwInst._stayMovePos = Vector3.zero;
                    }
                    else if (Game_Level.rwInst._stayMovePos != Vector3.zero)
                    {
                        Ex.log("非自动走或没走到？", Color.red, "");
                    }
                }
            }
            if (this._endStay)
            {
                this._role.changeAni("", true, true);
                yield return new WaitForSeconds(0.5f);
            }
            // The control hint is hidden before returning to Idle on every normal arrival.
            Game_ExFunc.showCtrlHint(null);
            this._roleAi.changeState(AI_State_Type.Idle);
        }
    }
}
