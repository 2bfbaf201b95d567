/*
 * Runs a monster's Action state as a coroutine that chases the current target and uses skills on
 * it. A flying monster that is not attached flies straight at the target, stops rRoleAtkDis short
 * of it, and may bob between its height limits. Every other monster walks a tile-grid path from
 * Ai_Generic.findPath and re-plans around occupied grids. Both branches call skill.use(true)
 * whenever a skill is returned, use _changeTargetTime to switch to the closest target after 3
 * seconds without an attack, and fall back to Idle when the target is lost or no path exists.
 */
using CommonCode;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    public class AI_State_Mon_Action : AI_State
    {
        public override AI_State_Type _StateType => AI_State_Type.Action;
        /// <summary>
        /// The height the flying branch eases toward; it is chosen on entry and switched between
        /// the limits when _floatFly is set.
        /// </summary>
        float flyHeight;
        /// <summary>
        /// Copied from the Game_RoleAi_Mon on entry; when true the monster moves up and down
        /// between its height limits.
        /// </summary>
        bool _floatFly;

        public override void Enter(params object[] param)
        {
            // Only a Game_RoleAi_Mon is accepted; anything else logs the failure and starts no
            // coroutine.
            _roleAi = param[0] as Game_RoleAi_Mon;
            if (_roleAi == null)
            {
                Ex.log($"AI运行失败：{name}:{_roleAi}", Color.red);
                return;
            }
            StartCoroutine("stateAction");
        }

        /// <summary>
        /// Seconds left before a forced closest-target search; using a skill resets it to 3, so a
        /// monster that keeps attacking keeps its target. It is not reset in Enter, so leftover
        /// time carries into the next entry.
        /// </summary>
        float _changeTargetTime = 3;
        public override IEnumerator stateAction()
        {
            yield return null;
            Ex.setProp(_role.rRunData, eRolePropType.aiDis, 1000f);
            // Attached monsters take the ground branch even when they have a flight height.
            if (_role.rMisc._flyHeight.x > 0.1f && !_roleAi.rwBeenAttached)
            {
                _floatFly = (_roleAi as Game_RoleAi_Mon)._floatFly;
                flyHeight = Ex.rand(_role.rMisc._flyHeight.x, _role.rMisc._flyHeight.y);
                while (true)
                {
                    if (_floatFly)
                    {
                        // At or below the lower limit the goal becomes 1 above the upper limit,
                        // and at or above the upper limit it becomes 1 below the lower one. With
                        // limits (2, 5), y heads for 6 and then 1, turning each time it crosses 5
                        // or 2.
                        if (_role.rTrans.position.y <= _role.rMisc._flyHeight.x)
                            flyHeight = _role.rMisc._flyHeight.y + 1f;
                        if (_role.rTrans.position.y >= _role.rMisc._flyHeight.y)
                            flyHeight = _role.rMisc._flyHeight.x - 1f;
                    }

                    // While it cannot act, the monster still closes a Glb.rGameDTime fraction of
                    // the height gap each frame, so it keeps floating.
                    if (!_role.canAction())
                    {
                        Vector3 pos = _role.rTrans.position;
                        pos.y = _role.rTrans.position.y + (flyHeight - _role.rTrans.position.y) * Glb.rGameDTime;
                        _role.rTrans.position = pos;
                        yield return null;
                        continue;
                    }

                    if (_target == null || !_target.rIsAlive || _target.rwStealth)
                    {
                        _roleAi.changeState(AI_State_Type.Idle);
                        yield break;
                    }

                    var tSkill = _roleAi.isTargetOutAtkRange(_target);
                    if (tSkill != null)
                    {
                        // Using a skill resets the retarget timer and skips movement for this
                        // frame.
                        tSkill.use(true);
                        _changeTargetTime = 3f;
                        yield return null;
                        continue;
                    }

                    // After 3 seconds without an attack the target is re-chosen through
                    // searchTarget_closest.
                    if (_changeTargetTime > 0)
                        _changeTargetTime -= Glb.rGameDTime;
                    else
                    {
                        _changeTargetTime = 3;
                        _roleAi.searchTarget_closest();
                    }

                    Vector3 targetPos = _target.rTrans.position;
                    Vector3 rolePos = _role.rTrans.position;
                    float dis = _role.getMoveSpd(true) * Glb.rGameDTime;
                    Vector3 dir = (targetPos - rolePos);
                    dir.y = 0;
                    _role.rwDir = dir.normalized;

                    // Outside attack distance the monster advances one frame's step. Inside it,
                    // the monster is placed exactly rRoleAtkDis from the target along its current
                    // direction: a target at x=10 with distance 2, approached from the left, puts
                    // the monster at x=8.
                    if (dir.magnitude > _role.rRoleAtkDis)
                    {
                        Vector3 tempP = _role.rTrans.position + _role.rwDir * dis;
                        tempP = Game_ExFunc.fitOnTerrain(tempP, float.MinValue);
                        tempP.y = _role.rTrans.position.y + (flyHeight - _role.rTrans.position.y) * Glb.rGameDTime;
                        _role.rTrans.position = tempP;
                        _role.changeAni(_role.getBaseAni(eAniTypeBase.move), true);
                    }
                    else
                    {
                        Vector3 tempP = Game_ExFunc.fitOnTerrain(_target.rTrans.position - _role.rwDir * _role.rRoleAtkDis, float.MinValue);
                        tempP.y = _role.rTrans.position.y + (flyHeight - _role.rTrans.position.y) * Glb.rGameDTime;
                        _role.rTrans.position = tempP;
                    }
                    yield return null;
                }
            }
            else
            {
                // A random x/z offset in [-1, 1], chosen once per entry, spreads monsters that
                // share a path.
                Vector3 randPosOff = new(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f));
                while (true)
                {
                    if (!_role.canAction())
                    { yield return null; continue; }

                    if (_target == null || !_target.rIsAlive || _target.rwStealth)
                    {
                        _role.changeAni("", true);
                        _roleAi.changeState(AI_State_Type.Idle);
                        yield break;
                    }

                    var tSkill = _roleAi.isTargetOutAtkRange(_target);
                    if (tSkill != null)
                    {
                        tSkill.use(true);
                        _changeTargetTime = 3f;
                        yield return null;
                        continue;
                    }

                    // If only the second query, with true, returns a skill, the monster stands
                    // still for 0.1 seconds and checks again instead of pathing.
                    tSkill = _roleAi.isTargetOutAtkRange(_target, true);
                    if (tSkill != null)
                    {
                        _role.changeAni("", true);
                        yield return new WaitForSeconds(0.1f);
                        continue;
                    }

                    // A monster flagged _cantMove never paths; it only waits and keeps the
                    // 3-second closest-target search running.
                    if ((_roleAi as Game_RoleAi_Mon)._cantMove)
                    {
                        if (_changeTargetTime > 0)
                            _changeTargetTime -= Glb.rGameDTime;
                        else
                        {
                            _changeTargetTime = 3;
                            _roleAi.searchTarget_closest();
                        }
                        yield return null;
                        continue;
                    }

                    Game_TileMap_Grid myGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
                    Game_TileMap_Grid targetGrid = Game_TileMap.getStandGrid(_target.rTrans.position);
                    var path = Ai_Generic.findPath(myGrid, targetGrid,
                        Game_TileMap_Grid.isBlocked, stepLimit: 496, tryStep: true);
                    // If there is no path to the target, the animation is reset and the monster
                    // waits 0.2 seconds, then returns to Idle.
                    if (path == null || path.Count == 0)
                    {
                        _role.changeAni("", true);
                        yield return new WaitForSeconds(0.2f);
                        _roleAi.changeState(AI_State_Type.Idle);
                        yield break;
                    }

                    // pathTimeOut allows at most 3 seconds of game time on one path before
                    // planning again; reSearchCd limits the global search to once every 0.25
                    // seconds.
                    float pathTimeOut = 3f;
                    float reSearchCd = 0.25f;

                    while (pathTimeOut > 0 && path.Count > 0)
                    {
                        if (!_role.canAction())
                        { yield return null; continue; }

                        if (_role.rCanStep)
                        {
                            if (_target == null || !_target.rIsAlive || _target.rwStealth)
                            {
                                _roleAi.changeState(AI_State_Type.Idle);
                                yield break;
                            }

                            if (reSearchCd > 0) reSearchCd -= Glb.rGameDTime;
                            else
                            {
                                reSearchCd = 0.25f;
                                Game_Role target1 = _roleAi.glbSearchTarget(true);
                                // A different search result becomes the target, and the break
                                // forces a new path toward it.
                                if (target1 != _target)
                                { _roleAi.rwTarget = target1; break; }
                            }

                            Game_TileMap_Grid nextGrid = path.First.Value as Game_TileMap_Grid;
                            Vector3 tempP;

                            tSkill = _roleAi.isTargetOutAtkRange(_target);
                            if (tSkill != null)
                            {
                                tSkill.use(true);
                                _changeTargetTime = 3;
                                yield return null;
                                // Leaving the path loop after an attack makes the outer loop check
                                // the target and plan again next time.
                                break;
                            }

                            tSkill = _roleAi.isTargetOutAtkRange(_target, true);
                            if (tSkill != null)
                            {
                                _role.changeAni("", true);
                                yield return new WaitForSeconds(0.1f);
                                continue;
                            }

                            // Here the timer only counts down on frames where the monster can
                            // step; when it runs out and searchTarget_closest changes the target,
                            // the current path is abandoned.
                            if (_changeTargetTime > 0)
                                _changeTargetTime -= Glb.rGameDTime;
                            else
                            {
                                Game_Role lastTarget = _target;
                                _roleAi.searchTarget_closest();
                                _changeTargetTime = 3;
                                if (_target != lastTarget) break;
                            }

                            float moveSpd = _role.getMoveSpd(true) * Glb.rGameDTime;
                            Vector3 nextP = nextGrid.rCenterPos + randPosOff;
                            Vector3 diff = (nextP - _role.rTrans.position);
                            diff.y = 0;
                            _role.rwDir = diff.normalized;

                            if (diff.sqrMagnitude > moveSpd * moveSpd)
                            {
                                tempP = _role.rTrans.position + _role.rwDir * moveSpd;
                                var stepGrid = Game_TileMap.getStandGrid(tempP);
                                var stepRole = (stepGrid != null) ? stepGrid.rwObj as Game_Role : null;
                                // A step is blocked when it leaves the map, lands on the empty or
                                // temporary marker, or, without passObjBlock, lands on a grid held
                                // by any role other than this one or the target. Layer is not
                                // checked, so roles on the same layer also block.
                                if (stepGrid == null || stepGrid.rwObj == Const._objEmpty || stepGrid.rwObj == Const._objTemp ||
                                    (!Ex.getPropBool(_role.getFData(), eRolePropType.passObjBlock) &&
                                     stepRole != null && stepRole != _role && stepRole != _target))
                                {
                                    // A new path is only needed when the blocked grid is the next
                                    // waypoint or that waypoint is held by something other than
                                    // the target; isBlocked_withObj then routes around occupied
                                    // grids.
                                    if (nextGrid == stepGrid || (nextGrid.rwObj != null && nextGrid.rwObj != _target))
                                    {
                                        myGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
                                        targetGrid = Game_TileMap.getStandGrid(_target.rTrans.position);
                                        path = Ai_Generic.findPath(myGrid, targetGrid,
                                            Game_TileMap_Grid.isBlocked_withObj, stepLimit: 496, tryStep: true);
                                        if (path == null || path.Count == 0)
                                        { _role.changeAni("", true); yield return new WaitForSeconds(0.2f); break; }
                                        yield return null;
                                        continue;
                                    }
                                }
                                tempP = Game_ExFunc.fitOnTerrain(tempP, float.MinValue);
                            }
                            else
                            {
                                // When the waypoint is reached it is dropped and the next one is
                                // handled in the same frame, without moving the monster.
                                tempP = nextP;
                                tempP = Game_ExFunc.fitOnTerrain(tempP, float.MinValue);
                                path.RemoveFirst();
                                continue;
                            }
                            _role.rTrans.position = tempP;
                            // updateGrid keeps the role's grid in step with its new position.
                            _role.updateGrid();
                        }
                        _role.changeAni(_role.getBaseAni(eAniTypeBase.move), true);
                        // The timeout counts down on every frame that reaches this line, including
                        // frames where rCanStep is false.
                        pathTimeOut -= Glb.rGameDTime;
                        yield return null;
                    }

                    // If the path ran out while a skill is in range, the animation is reset before
                    // the next pass of the outer loop.
                    if (path == null || path.Count < 1)
                    {
                        if (_roleAi.isTargetOutAtkRange(_target) != null)
                            _role.changeAni("", true);
                    }
                    yield return null;
                }
            }
        }
    }
}
