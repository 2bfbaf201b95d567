/*
 * Runs a monster's Idle state: after a random start delay of up to 0.25 seconds, it polls for a
 * target every 0.25 seconds. A grounded monster standing on an invalid spot first walks straight
 * to the closest standable grid on a nearby map or its own map. It then calls searchTarget_closest
 * and switches to Action if a target is found, or to Move toward the level's rGogogoPos if the
 * monster is attached.
 */
using CommonCode;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    public class AI_State_Mon_Idle : AI_State
    {
        public override AI_State_Type _StateType => AI_State_Type.Idle;

        public override void Enter(params object[] param)
        {
            _roleAi = param[0] as Game_RoleAi_Mon;
            if (_roleAi == null)
            {
                Ex.log($"AI运行失败：{name}:{_roleAi}", Color.red);
                return;
            }
            // The animation is reset on entry, before the first poll.
            _role.changeAni("", true);
            StartCoroutine("stateAction");
        }

        public override IEnumerator stateAction()
        {
            // The random delay spreads out monsters that enter Idle on the same frame, so they do
            // not all poll together.
            yield return new WaitForSeconds(Random.Range(0f, 0.25f));
            while (true)
            {
                if (!_role.canAction())
                { yield return null; continue; }

                // Only grounded roles, whose lower flight height is under 0.1, check whether they
                // are standing somewhere valid.
                if (_role.rMisc._flyHeight.x < 0.1f)
                {
                    if (!Game_ExFunc.checkStandPosValid(Game_ExFunc.fitOnTerrain(_role.rTrans.position, float.MinValue)))
                    {
                        yield return null;
                        Vector3 targetPos = Vector3.zero;
                        Game_TileMap tiemMap = null;
                        Game_TileMap_Grid curGrid = Game_TileMap.getStandGrid(Game_ExFunc.fitOnTerrain(_role.rTrans.position, float.MinValue));
                        // With no grid, or a grid on a hidden map, the map closest to the role is
                        // used. On a blocked grid that is not the temporary marker, the grid's own
                        // map is used. Otherwise there is no map and the monster waits 0.1 seconds
                        // before trying again.
                        if (curGrid == null || curGrid.rMap != null && !curGrid.rMap.rIsVisible)
                            tiemMap = Game_TileMap.getCloseMap(_role.rTrans.position);
                        else if (Ex.isBlocked(curGrid) && curGrid.rwObj != Const._objTemp)
                            tiemMap = curGrid.rMap;

                        if (tiemMap == null)
                        {
                            _role.changeAni("", true);
                            yield return new WaitForSeconds(0.1f);
                            continue;
                        }

                        targetPos = tiemMap.getClosetStandGrid(_role.rTrans.position).rCenterPos;
                        // The monster walks straight to that grid's center, with no blocking
                        // checks, until it arrives or its AI is flagged _cantMove.
                        while (!(_roleAi as Game_RoleAi_Mon)._cantMove)
                        {
                            float dis = _role.getMoveSpd(true) * Glb.rGameDTime;
                            Vector3 dir = (targetPos - _role.rTrans.position);
                            dir.y = 0;
                            _role.rwDir = dir.normalized;
                            if (dir.sqrMagnitude > dis * dis)
                            {
                                Vector3 tempP = _role.rTrans.position + _role.rwDir * dis;
                                tempP = Game_ExFunc.fitOnTerrain(tempP, float.MinValue);
                                _role.rTrans.position = tempP;
                                _role.changeAni(_role.getBaseAni(eAniTypeBase.move), true);
                            }
                            else
                            {
                                Vector3 tempP = Game_ExFunc.fitOnTerrain(targetPos, float.MinValue);
                                _role.rTrans.position = tempP;
                                _role.changeAni("", true);
                                break;
                            }
                            yield return null;
                        }
                    }
                }
                _roleAi.searchTarget_closest();
                // A found target hands control to Action, and this coroutine ends.
                if (_target != null) { _roleAi.changeState(AI_State_Type.Action); yield break; }
                // An attached monster with no target is sent by Move toward the level's
                // rGogogoPos.
                if (_roleAi.rwBeenAttached) { _roleAi.changeState(AI_State_Type.Move, Game_Level.rwInst.rGogogoPos, true, false); yield break; }
                yield return new WaitForSeconds(0.25f);
            }
        }
    }
}
