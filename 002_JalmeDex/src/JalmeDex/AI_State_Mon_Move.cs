/*
 * Runs a monster's Move state: it walks the monster to a position given in an AI_Data_Move, then
 * returns to Idle. Enter copies the AI, the destination and _needRetarget from that data and
 * starts the coroutine. A flying monster that is not attached moves in a straight line. Any other
 * monster follows a grid path from Ai_Generic.findPath and gives up to Idle as soon as its next
 * step is off the map, on the empty or temporary marker, or on another role's grid on a different
 * layer. With _needRetarget set, the walking branch searches for the closest target every 2
 * seconds and switches to Action once one is found.
 */
using CommonCode;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    public class AI_State_Mon_Move : AI_State
    {
        public override AI_State_Type _StateType => AI_State_Type.Move;
        bool _needRetarget;
        Vector3 targetPos;
        /// <summary>
        /// _reTargetDelay is the number of seconds between closest-target searches; _lastTargetTime
        /// holds the Time.time of the last search.
        /// </summary>
        float _reTargetDelay = 2;
        float _lastTargetTime;

        public override void Enter(params object[] param)
        {
            // Move needs an AI_Data_Move as its first parameter; if it is missing, or it carries
            // no AI, the failure is logged and no coroutine runs.
            var data = param[0] as AI_Data_Move;
            if (data == null)
            {
                Ex.log($"AI运行失败：{name}:{_roleAi}", Color.red);
                return;
            }
            _roleAi = data._roleAi;
            if (_roleAi == null)
            {
                Ex.log($"AI运行失败：{name}:{_roleAi}", Color.red);
                return;
            }
            _needRetarget = data._needRetarget;
            targetPos = data._pos;
            StartCoroutine("stateAction");
        }

        public override IEnumerator stateAction()
        {
            // The timer starts when the coroutine starts, so the first search comes about 2
            // seconds later.
            if (_needRetarget) _lastTargetTime = Time.time;
            yield return null;
            // Without a level instance there is no player to check, so the move ends at once.
            if (Game_Level.rwInst == null) { _roleAi.changeState(AI_State_Type.Idle); yield break; }
            Game_Role player = Game_Level.rwInst.rPlayer;

            if (_role.rMisc._flyHeight.x > 0.1f && !_roleAi.rwBeenAttached)
            {
                while (true)
                {
                    if (player == null || player.rAi == null || !player.rAi.enabled)
                    { yield return null; continue; }
                    if (!_role.canAction(true))
                    { yield return null; continue; }

                    Vector3 rolePos = _role.rTrans.position;
                    float dis = _role.getMoveSpd(true) * Glb.rGameDTime;
                    Vector3 dir = (targetPos - rolePos);
                    dir.y = 0;
                    _role.rwDir = dir.normalized;

                    // Getting within one frame's step ends the move in Idle; this flying branch
                    // never searches for targets, even with _needRetarget set.
                    if (dir.sqrMagnitude > dis * dis)
                    {
                        Vector3 tempP = _role.rTrans.position + _role.rwDir * dis;
                        _role.rTrans.position = Game_ExFunc.fitOnTerrain(tempP, float.MinValue);
                        _role.changeAni(_role.getBaseAni(eAniTypeBase.move), true);
                    }
                    else
                    {
                        _roleAi.changeState(AI_State_Type.Idle);
                        yield break;
                    }
                    yield return null;
                }
            }
            else
            {
                Game_TileMap_Grid myGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
                Game_TileMap_Grid targetGrid = Game_TileMap.getStandGrid(targetPos);
                var path = Ai_Generic.findPath(myGrid, targetGrid,
                    Game_TileMap_Grid.isBlocked, stepLimit: 496, tryStep: true);
                // If no path exists, the monster idles 0.1 seconds and returns to Idle.
                if (path == null || path.Count == 0)
                {
                    _role.changeAni("", true);
                    yield return new WaitForSeconds(0.1f);
                    _roleAi.changeState(AI_State_Type.Idle);
                    yield break;
                }

                Game_TileMap_Grid nextGrid = path.First.Value as Game_TileMap_Grid;
                while (nextGrid != null)
                {
                    // The retarget check runs before the player and canAction guards, so it keeps
                    // running while the monster is paused.
                    if (_needRetarget && Time.time - _lastTargetTime > _reTargetDelay)
                    {
                        _roleAi.searchTarget_closest();
                        if (_target != null)
                        {
                            _roleAi.changeState(AI_State_Type.Action);
                            yield break;
                        }
                        _lastTargetTime = Time.time;
                    }

                    if (player == null || player.rAi == null || !player.rAi.enabled)
                    { yield return null; continue; }
                    if (!_role.canAction(true))
                    { yield return null; continue; }

                    // The grid equal to targetGrid is aimed at the exact targetPos instead of its
                    // center; every other grid is aimed at its center.
                    Vector3 diff = (nextGrid != targetGrid) ? (nextGrid.rCenterPos - _role.rTrans.position) : (targetPos - _role.rTrans.position);
                    diff.y = 0;
                    Vector3 dir = diff.normalized;
                    _role.rwDir = dir;
                    float dis = _role.getMoveSpd(true) * Glb.rGameDTime;

                    if (diff.sqrMagnitude > dis * dis)
                    {
                        Vector3 tempP = _role.rTrans.position + dir * dis;
                        Game_TileMap_Grid checkGrid = Game_TileMap.getStandGrid(tempP);
                        Game_Role checkRole = checkGrid != null ? checkGrid.rwObj as Game_Role : null;
                        // Unlike the chase states, there is no new path: any blocked step ends the
                        // move in Idle.
                        if (checkGrid == null || checkGrid.rwObj == Const._objEmpty || checkGrid.rwObj == Const._objTemp)
                        {
                            _roleAi.changeState(AI_State_Type.Idle);
                            yield break;
                        }
                        if (!Ex.getPropBool(_role.getFData(), eRolePropType.passObjBlock) &&
                            checkRole != null && checkRole != _role && checkRole.gameObject.layer != _role.gameObject.layer)
                        {
                            _roleAi.changeState(AI_State_Type.Idle);
                            yield break;
                        }
                        tempP = Game_ExFunc.fitOnTerrain(tempP, float.MinValue);
                        _role.rTrans.position = tempP;
                        _role.changeAni(_role.getBaseAni(eAniTypeBase.move), true);
                    }
                    else
                    {
                        // When the grid is reached, the next one is taken in the same frame; an
                        // empty path sets nextGrid to null, which ends the loop and leads to Idle.
                        path.RemoveFirst();
                        nextGrid = (path.Count > 0) ? path.First.Value as Game_TileMap_Grid : null;
                        continue;
                    }
                    yield return null;
                }
                _roleAi.changeState(AI_State_Type.Idle);
            }
        }
    }
}
