/*
 * Walks an ally to the position given in AI_Data_Move and returns to Idle on arrival, when no path
 * exists, or when a step is refused. Flying roles move in a straight line. Ground roles follow a
 * grid path from Ai_Generic.findPath, aiming at grid centres and at the exact target position on
 * the final grid. When the move data asks for retargeting, the closest-target search runs every
 * _reTargetDelay seconds, and a hit switches to Action.
 */
using CommonCode;
using System;
using System.Collections;
using UnityEngine;
namespace JalmeDex
{
    public class AI_State_Ally_Move : AI_State
    {
        /// <summary>
        /// _needRetarget and targetPos are copied from the move data on each Enter.
        /// </summary>
        private bool _needRetarget;
        private Vector3 targetPos;
        /// <summary>
        /// Time.time of the last closest-target search. With _reTargetDelay at 2, searches happen
        /// about every 2 seconds of Time.time.
        /// </summary>
        private float _lastTargetTime;
        private float _reTargetDelay = 2;
        public override AI_State_Type _StateType
        {
            get
            {
                return AI_State_Type.Move;
            }
        }
        public override void Enter(params object[] param)
        {
            // param[0] must be an AI_Data_Move with _roleAi set. Otherwise an error is logged and
            // no coroutine starts.
            AI_Data_Move moveData = param[0] as AI_Data_Move;
            if (moveData == null)
            {
                CommonCode.Ex.log($"AI运行失败：{name}:{_roleAi}", Color.red);
                return;
            }
            _roleAi = moveData._roleAi;
            if (_roleAi == null)
            {
                CommonCode.Ex.log($"AI运行失败：{name}:{_roleAi}", Color.red);
                return;
            }
            _needRetarget = moveData._needRetarget;
            targetPos = moveData._pos;
            StartCoroutine(nameof(stateAction));
        }

        public override IEnumerator stateAction()
        {
            if (_needRetarget)
            {
                // Stamped before the first yield, so the first search waits a full delay.
                _lastTargetTime = Time.time;
            }
            yield return null;
            // Without a level instance there is no player to read, so the state falls back to
            // Idle.
            if (Game_Level.rwInst == null)
            {
                _roleAi.changeState(AI_State_Type.Idle);
                yield break;
            }
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (this._role.rMisc._flyHeight.x > 0.1f)
            {
                while (true)
                {
                    if (player == null || player.rAi == null || !player.rAi.enabled)
                    {
                        yield return null;
                        continue;
                    }
                    if (!_role.canAction(true))
                    {
                        yield return null;
                        continue;
                    }
                    Vector3 curPos = _role.rTrans.position;
                    float moveSpd = _role.getMoveSpd() * Glb.rGameDTime;
                    //move
                    Vector3 dirb = targetPos - curPos;
                    dirb.y = 0;
                    _role.rwDir = dirb.normalized;
                    // A flying role arrives by coming within one step. It isn't snapped onto
                    // targetPos before going Idle, and this branch runs no target search.
                    if (dirb.sqrMagnitude > moveSpd * moveSpd)
                    {
                        Vector3 newPos = _role.rTrans.position + _role.rwDir * moveSpd;
                        _role.rTrans.position = newPos.fitOnTerrain();
                        _role.changeAni(_role.getBaseAni(eAniTypeBase.move));
                    }
                    else
                    {
                        _roleAi.changeState(AI_State_Type.Idle);
                        yield break;
                    }
                    yield return null;
                }
            }

            //find path
            Game_TileMap_Grid srcGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
            Game_TileMap_Grid targetGrid = Game_TileMap.getStandGrid(targetPos);

            // The path is planned once. A refused step ends the move instead of planning again.
            RecycleLinkedList<Ai_Node> path = Ai_Generic.findPath(srcGrid, targetGrid, IsBlocked);

            if (path == null || path.Count == 0)//找不到路径
            {
                _role.changeAni("");
                yield return new WaitForSeconds(0.1f);
                _roleAi.changeState(AI_State_Type.Idle);
                yield break;
            }

            Game_TileMap_Grid dest = path.First.Value as Game_TileMap_Grid;
            while (dest != null)
            {
                // The retarget test sits before the waits, so it keeps running while the player's
                // AI is off or the role can't act.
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
                {
                    yield return null;
                    continue;
                }
                if (!_role.canAction(true))
                {
                    yield return null;
                    continue;
                }
                //move
                Vector3 dirb = dest == targetGrid ? targetPos - _role.rTrans.position : dest.rCenterPos - _role.rTrans.position;
                dirb.y = 0;
                Vector3 dir = dirb.normalized;
                _role.rwDir = dir;
                float moveSpd = _role.getMoveSpd() * Glb.rGameDTime;
                if (dirb.sqrMagnitude > moveSpd * moveSpd)
                {
                    Vector3 newPos = _role.rTrans.position + dir * moveSpd;
                    Game_TileMap_Grid tempGrid = Game_TileMap.getStandGrid(newPos);
                    Game_Role curBlock = tempGrid?.rwObj as Game_Role;
                    if (_roleAi.ignorePathBlock)
                    {
                        curBlock = null;
                    }
                    // Same refusal rule as in the Action state, except that no target is exempt.
                    // Any refusal sends the role to Idle at once.
                    if (tempGrid == null || tempGrid.rwObj == Const._objEmpty || tempGrid.rwObj == Const._objTemp ||
                        !Ex.getPropBool(_role.getFData(), eRolePropType.passObjBlock) && curBlock != null && curBlock != _role && curBlock.gameObject.layer != _role.gameObject.layer)
                    {
                        _roleAi.changeState(AI_State_Type.Idle);
                        yield break;
                    }
                    newPos = newPos.fitOnTerrain();
                    _role.rTrans.position = newPos;
                    _role.changeAni(_role.getBaseAni(eAniTypeBase.move));
                }
                else
                {
                    // Reaching a waypoint pops it and moves on without yielding, so several close
                    // waypoints can be used up in one frame. dest becomes null when the path is
                    // empty, which ends the loop.
                    path.RemoveFirst();
                    if (path.Count > 0)
                    {
                        dest = path.First.Value as Game_TileMap_Grid;
                    }
                    else
                    {
                        dest = null;
                    }
                    continue;
                }
                yield return null;
            }
            // Reached only after the last waypoint has been consumed.
            _roleAi.changeState(AI_State_Type.Idle);
        }
    }
}
