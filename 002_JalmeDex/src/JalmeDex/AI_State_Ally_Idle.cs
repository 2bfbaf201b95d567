/*
 * Keeps an idle ally busy. A ground role standing where checkPosCanMove refuses is first walked
 * onto the nearest usable map, and then the closest target is searched for, which switches the
 * role to Action when found. Without a target the role may be sent to the last loaded map's exit
 * grid, at most once per map name recorded in _passMaps, or made to follow its summoner through
 * the Move state. Otherwise it checks again every 0.25 s.
 */
using CommonCode;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace JalmeDex
{
    public class AI_State_Ally_Idle : AI_State
    {
        /// <summary>
        /// Names of loaded maps the role has already been sent across. Entries stay until
        /// clearCache, so each name triggers the exit walk at most once.
        /// </summary>
        private List<string> _passMaps = new List<string>();

        public override AI_State_Type _StateType
        {
            get
            {
                return AI_State_Type.Idle;
            }
        }
        public override void Enter(params object[] param)
        {
            // Same contract as the other ally states: param[0] must be the Game_RoleAi_Ally, or
            // nothing starts. A valid entry also clears the animation first.
            _roleAi = param[0] as Game_RoleAi_Ally;
            if (_roleAi == null)
            {
                CommonCode.Ex.log($"AI运行失败：{name}:{_roleAi}", Color.red);
                return;
            }
            _role.changeAni("");
            StartCoroutine(nameof(stateAction));
        }
        public override void clearCache()
        {
            _passMaps.Clear();
        }
        public override IEnumerator stateAction()
        {
            yield return null;

            while (true)
            {
                if (!_role.canAction())
                {
                    yield return null;
                    continue;
                }

                // Only ground roles are moved back this way, and the test uses the terrain-fitted
                // position.
                if (this._role.rMisc._flyHeight.x < 0.1f && !Game_ExFunc.checkPosCanMove(_role.rTrans.position.fitOnTerrain()))
                {
                    yield return null;
                    Game_TileMap map = null;
                    Game_TileMap_Grid curGrid = Game_TileMap.getStandGrid(_role.rTrans.position.fitOnTerrain());
                    // With no grid, or with a grid on an invisible map, the closest map is used. A
                    // blocked grid not held by _objTemp uses its own map. Any other case leaves
                    // map null, which logs and retries after 0.1 s.
                    if (curGrid == null || curGrid.rMap != null && !curGrid.rMap.rIsVisible)
                    {
                        map = Game_TileMap.getCloseMap(_role.rTrans.position);
                    }
                    else if(curGrid.isBlocked() && curGrid.rwObj != Const._objTemp)
                    {
                        map = curGrid.rMap;
                    }
                    if (map == null)
                    {
                        _role.changeAni("");
                        CommonCode.Ex.log($"map 为空？ @{Time.time}", Color.red);
                        yield return new WaitForSeconds(0.1f);
                        continue;
                    }
                    // The role walks straight to that map's nearest stand grid without
                    // pathfinding, snaps onto it once within one step, and pauses 0.1 s.
                    Vector3 targetPos = map.getClosetStandGrid(_role.rTrans.position).rCenterPos;
                    while (true)
                    {
                        float moveSpd = this._role.getMoveSpd() * Glb.rGameDTime;
                        Vector3 dirb = targetPos - _role.rTrans.position;
                        dirb.y = 0f;
                        _role.rwDir = dirb.normalized;
                        if (dirb.sqrMagnitude > moveSpd * moveSpd)
                        {
                            Vector3 newPos = _role.rTrans.position + _role.rwDir * moveSpd;
                            newPos = newPos.fitOnTerrain();
                            _role.rTrans.position = newPos;
                            _role.changeAni(_role.getBaseAni(eAniTypeBase.move));
                        }
                        else
                        {
                            Vector3 newPos = targetPos.fitOnTerrain();
                            _role.rTrans.position = newPos;
                            _role.changeAni("");
                            yield return new WaitForSeconds(0.1f);
                            break;
                        }
                        yield return null;
                    }
                }
                _roleAi.searchTarget_closest();
                if (_target != null)
                {
                    _roleAi.changeState(AI_State_Type.Action);
                    yield break;
                }
                else
                {
                    // The exit walk needs all four conditions: being in a level, a last loaded
                    // map, a map name not yet in _passMaps, and rIsOutFight.
                    if (Game_Level.rIsInLevel && Game_TileMap.rLastLoad != null && !_passMaps.Contains(Game_TileMap.rLastLoad.name) && this._roleAi.rIsOutFight)
                    {
                        Game_TileMap_Grid curGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
                        Game_TileMap_Grid trainExitGrid;
                        // The exit bridge's rSrc grid is preferred. Without a bridge a random
                        // ground grid is drawn, anew on each check.
                        if (Game_TileMap.rLastLoad.rwExitBridge != null)
                        {
                            trainExitGrid = Game_TileMap.rLastLoad.rwExitBridge.rSrc;
                        }
                        else
                        {
                            trainExitGrid = Game_TileMap.rLastLoad.randGetGroundGrid();
                        }
                        // Standing on the exit grid already issues no move and doesn't record the
                        // map, so the check repeats on the next pass.
                        if (curGrid != trainExitGrid)
                        {
                            _roleAi.changeState(AI_State_Type.Move, trainExitGrid.rCenterPos, true);
                            _passMaps.Add(Game_TileMap.rLastLoad.name);
                            yield break;
                        }
                    }
                    if (_role.rwSummoner != null)
                    { //跟随主人
                        // With rwBeenAttached set, the level's rGogogoPos takes precedence over
                        // following the summoner.
                        if (_roleAi.rwBeenAttached)
                        {
                            _roleAi.changeState(AI_State_Type.Move, Game_Level.rwInst.rGogogoPos, true);
                            yield break;
                        }
                        if (_roleAi.rIsOutFight)
                        {
                            // Out of fight, the role heads for a random point up to 5 units from
                            // the summoner on x and z.
                            Vector3 summonerPos = _role.rwSummoner.rTrans.position;
                            summonerPos += new Vector3(CommonCode.Ex.rand(-5f, 5f), 0, CommonCode.Ex.rand(-5f, 5f));
                            _roleAi.changeState(AI_State_Type.Move, summonerPos, false);
                            yield break;
                        }
                    }
                    yield return new WaitForSeconds(0.25f);
                }
            }

        }
    }
}
