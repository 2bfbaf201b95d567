/*
 * Keeps a player role idle and decides where its AI goes next. Enter takes the player AI and
 * starts stateAction; when the AI has a locked position the coroutine only hands it to move and
 * ends. Otherwise each frame it first walks the role back onto the closest stand grid if its spot
 * cannot be moved on, then searches for the closest target and switches to Action. Without a
 * target inside a level it switches to Move toward the level's rGogogoPos, or, after repeated stay
 * counts while enemies live, toward a stay-move position from Game_Level. The _stayTimes counter
 * and _stayMovePos are shared with the Action and Move states.
 */
namespace JalmeDex
{
    using CommonCode;
    using System;
    using System.Collections;
    using UnityEngine;

    public class AI_State_Player_Idle : AI_State
    {
        /// <summary>
        /// When false, this state never sends the role toward the level's rGogogoPos.
        /// </summary>
        public bool autoFindPath = true;
        /// <summary>
        /// Time.time of the last stay count, limiting counts to one every 0.1 seconds.
        /// </summary>
        private float lastStayTime;

        public override AI_State_Type _StateType
        {
            get
            {
                return AI_State_Type.Idle;
            }
        }

        public override void Enter(params object[] param)
        {
            this._roleAi = param[0] as Game_RoleAi_Player;
            if (this._roleAi == null)
            {
                Ex.log(string.Format("AI运行失败：{0}:{1}", this.name, this._roleAi), Color.red, "");
            }
            else
            {
                base.StartCoroutine("stateAction");
            }
        }

        public override IEnumerator stateAction()
        {
            yield return null;
            if (this._roleAi.rwLockPos != Vector3.zero)
            {
                // A locked position of Vector3.zero counts as no lock, so a lock at the world
                // origin is treated as none.
                this._roleAi.move(this._roleAi.rwLockPos, true);
            }
            else
            {
                bool isFirstFrame = true;
                while (true)
                {
                    if (!this._role.canAction(false))
                    {
                        yield return null;
                        continue;
                    }
                    Vector3 rolePos = Game_ExFunc.fitOnTerrain(this._role.rTrans.position, float.MinValue);
                    // An unmovable spot picks a map to recover on: the closest map when there is
                    // no grid or its map is hidden, or the grid's own map when the grid is blocked
                    // by something other than _objTemp.
                    if (!Game_ExFunc.checkPosCanMove(rolePos))
                    {
                        yield return null;
                        Vector3 targetPos = Vector3.zero;
                        Game_TileMap map = null;
                        Game_TileMap_Grid grid = Game_TileMap.getStandGrid(rolePos);
                        if ((grid == null) || ((grid.rMap != null) && !grid.rMap.rIsVisible))
                        {
                            map = Game_TileMap.getCloseMap(this._role.rTrans.position);
                        }
                        else if (grid.isBlocked() && (grid.rwObj != Const._objTemp))
                        {
                            map = grid.rMap;
                        }
                        // With no map to recover on, the role stops its animation and retries
                        // every 0.1 seconds.
                        if (map == null)
                        {
                            this._role.changeAni("", true, true);
                            yield return new WaitForSeconds(0.1f);
                            continue;
                        }
                        else
                        {
                            targetPos = map.getClosetStandGrid(this._role.rTrans.position).rCenterPos;
                            // Walks straight to the closest stand grid's center without
                            // pathfinding, snaps onto it when within one step, pauses 0.1 seconds
                            // and goes on to the target search.
                            while (true)
                            {
                                float dist = this._role.getMoveSpd(true) * Glb.rGameDTime;
                                Vector3 diff = targetPos - this._role.rTrans.position;
                                diff.y = 0f;
                                this._role.rwDir = diff.normalized;
                                if (diff.sqrMagnitude > (dist * dist))
                                {
                                    Vector3 pos = this._role.rTrans.position + (this._role.rwDir * dist);
                                    pos = Game_ExFunc.fitOnTerrain(pos, float.MinValue);
                                    this._role.rTrans.position = pos;
                                    this._role.changeAni(this._role.getBaseAni(eAniTypeBase.move), true, true);
                                }
                                else
                                {
                                    Vector3 curpos = Game_ExFunc.fitOnTerrain(targetPos, float.MinValue);
                                    this._role.rTrans.position = curpos;
                                    this._role.changeAni("", true, true);
                                    yield return new WaitForSeconds(0.1f);
                                    break;
                                }
                                yield return null;
                            }
                        }
                    }
                    // The first pass leaves the current animation alone; later passes reset it to
                    // idle.
                    if (!isFirstFrame)
                    {
                        this._role.changeAni("", true, true);
                    }
                    else
                    {
                        isFirstFrame = false;
                    }
                    this._roleAi.searchTarget_closest();
                    if (this._target != null)
                    {
                        // The same distance rule as in Action, but a far unselected target makes
                        // this state wait instead of attacking.
                        if ((this._roleAi.rwSelectTarget != this._target) && !Game_RoleAi_Player.CanAutoPath())
                        {
                            Vector3 offset = this._target.transform.position - base.transform.position;
                            float autoPathDis = Vals.Inst._exVals._autoPathDis;
                            if ((offset.sqrMagnitude > (autoPathDis * autoPathDis)) && (this._roleAi.getAtkDisToTarget(this._target) >= 0f))
                            {
                                yield return null;
                                continue;
                            }
                        }
                        this._roleAi.changeState(AI_State_Type.Action);
                        yield break;
                    }
                    else
                    {
                        if (Game_Level.rIsInLevel)
                        {
                            Game_TileMap_Grid gridCur = Game_TileMap.getStandGrid(this._role.rTrans.position);
                            Game_TileMap_Grid gridGogo = Game_TileMap.getStandGrid(Game_Level.rwInst.rGogogoPos);
                            if ((gridCur == null) || (gridGogo == null))
                            {
                                yield return null;
                                continue;
                            }
                            // The role walks to rGogogoPos only when it is not already on that
                            // grid, no boss has rwFakeKill set, autoFindPath is true and auto-path
                            // is allowed; otherwise it waits a frame.
                            if (gridCur != gridGogo)
                            {
                                Game_Role boss = RoleHelpFun.findBoss(false);
                                if ((boss != null) && boss.rwFakeKill)
                                {
                                    yield return null;
                                    continue;
                                }
                                if (!this.autoFindPath)
                                {
                                    yield return null;
                                    continue;
                                }
                                if (!Game_RoleAi_Player.CanAutoPath())
                                {
                                    yield return null;
                                    continue;
                                }
                                Game_ExFunc.showCtrlHint(null);
                                this._roleAi.changeState(AI_State_Type.Move, Game_Level.rwInst.rGogogoPos, true, false);
                                yield break;
                            }
                        }
                        // With no target while enemies live, _stayTimes rises at most every 0.1
                        // seconds; from the third count (about 0.3 seconds) the level is asked for
                        // a stay-move position, and a nonzero one starts Move.
                        if ((this._target == null) && GameRolesManager.hasEnemyAlive(true))
                        {
                            if ((Time.time - this.lastStayTime) > 0.1f)
                            {
                                this.lastStayTime = Time.time;
                                this._roleAi._stayTimes++;
                                if (this._roleAi._stayTimes > 2)
                                {
                                    Game_Level.rwInst.findStayMovePos();
                                    Vector3 stayPos = Game_Level.rwInst._stayMovePos;
                                    if (stayPos != Vector3.zero)
                                    {
                                        this._roleAi.changeState(AI_State_Type.Move, stayPos, true, false);
                                        yield break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without living enemies, or with a target, the stay-move position is
                            // cleared.
                            Game_Level.rwInst._stayMovePos = Vector3.zero;
                        }
                        yield return null;
                    }
                }
            }
        }
    }
}
