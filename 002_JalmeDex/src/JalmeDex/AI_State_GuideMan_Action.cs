/*
 * Drives a guide-man role's Action state as a per-frame coroutine that chases its current target
 * and attacks it. Enter takes the AI from the first parameter and starts stateAction. Flying roles
 * steer straight at the target on the horizontal plane and ease toward a random flight height.
 * Ground roles follow a tile-grid path from Ai_Generic.findPath and re-plan around occupied grids.
 * Both branches wait while the player's AI is missing or disabled or the role cannot act, use any
 * skill returned for the target through _roleAi.SkillUse, and leave for Idle, or Move toward the
 * summoner, when the target is lost or unreachable.
 */
using CommonCode;
using System;
using System.Collections;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 向导人（GuideMan）Action状态。
    ///
    /// 与 AI_State_Mon_Action 的区别：
    ///   使用 _roleAi.SkillUse(skill) 代替直接调用 skill.use()。
    /// </summary>
    public class AI_State_GuideMan_Action : AI_State
    {
        public override AI_State_Type _StateType => AI_State_Type.Action;

        public override void Enter(params object[] param)
        {
            // The first parameter must be a Game_RoleAi_GuideMan; anything else leaves _roleAi
            // null, logs the failure and starts no coroutine.
            _roleAi = param[0] as Game_RoleAi_GuideMan;
            if (_roleAi == null)
            {
                Ex.log($"AI运行失败：{name}:{_roleAi}", Color.red);
                return;
            }
            StartCoroutine("stateAction");
        }

        public override IEnumerator stateAction()
        {
            // Waits one frame, so the first decision happens on the frame after Enter.
            yield return null;

            // The player is captured once for the whole coroutine; the guards below re-check its
            // AI every frame but never fetch the player again.
            Game_Role player = Game_Level.rwInst.rPlayer;

            // ── 飞行模式 ──
            if (_role.rMisc._flyHeight.x > 0.1f)
            {
                // The flight height is picked once per entry, at random between the x and y of
                // _flyHeight; limits of (2, 4) could give 3.1.
                float flyHeight = Ex.rand(_role.rMisc._flyHeight.x, _role.rMisc._flyHeight.y);
                while (true)
                {
                    if (player == null || player.rAi == null || !player.rAi.enabled)
                    { yield return null; continue; }
                    if (!_role.canAction())
                    { yield return null; continue; }

                    // A missing, dead or stealthed target ends the state; the yield break after
                    // changeState stops this coroutine from moving the role any further.
                    if (_target == null || !_target.rIsAlive || _target.rwStealth)
                    { _roleAi.changeState(AI_State_Type.Idle); yield break; }

                    // A non-null skill means the target can be hit now, so the role uses it and
                    // skips movement for this frame.
                    var tSkill = _roleAi.isTargetOutAtkRange(_target);
                    if (tSkill != null)
                    { _roleAi.SkillUse(tSkill); yield return null; continue; }

                    Vector3 targetPos = _target.rTrans.position;
                    Vector3 rolePos   = _role.rTrans.position;
                    // moveSpd is this frame's travel distance, speed times the game delta time.
                    float   moveSpd   = _role.getMoveSpd(true) * Glb.rGameDTime;
                    // y is zeroed so the direction and the distance test are horizontal only.
                    Vector3 dir       = (targetPos - rolePos); dir.y = 0;
                    _role.rwDir = dir.normalized;

                    // Squared lengths avoid a square root: with moveSpd 0.5, a gap of 0.6 (0.36 >
                    // 0.25) takes a step, while a gap of 0.4 snaps onto the target.
                    if (dir.sqrMagnitude > moveSpd * moveSpd)
                    {
                        Vector3 tempP = _role.rTrans.position + _role.rwDir * moveSpd;
                        tempP = Game_ExFunc.fitOnTerrain(tempP, float.MinValue);
                        // Terrain fitting sets a ground height, but y is then replaced so each
                        // frame closes a smoothDeltaTime fraction of the gap to flyHeight: from 1
                        // toward 3 with a delta of 0.02, y becomes 1.04.
                        tempP.y = _role.rTrans.position.y + (flyHeight - _role.rTrans.position.y) * Time.smoothDeltaTime;
                        _role.rTrans.position = tempP;
                        _role.changeAni(_role.getBaseAni(eAniTypeBase.move), true);
                    }
                    else
                    {
                        // Within one step the role is placed horizontally on the target while its
                        // height keeps easing; no move animation is set in this case.
                        Vector3 tempP = Game_ExFunc.fitOnTerrain(targetPos, float.MinValue);
                        tempP.y = _role.rTrans.position.y + (flyHeight - _role.rTrans.position.y) * Time.smoothDeltaTime;
                        _role.rTrans.position = tempP;
                    }
                    yield return null;
                }
            }

            // ── 地面模式（寻路）──
            Vector3 randPosOff = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f));

            while (true)
            {
                if (player == null || player.rAi == null || !player.rAi.enabled)
                { yield return null; continue; }
                if (!_role.canAction())
                { yield return null; continue; }

                if (_target == null || !_target.rIsAlive || _target.rwStealth)
                { _roleAi.changeState(AI_State_Type.Idle); yield break; }

                var tSkill = _roleAi.isTargetOutAtkRange(_target);
                if (tSkill != null)
                { _roleAi.SkillUse(tSkill); yield return null; continue; }

                // The second query, with true, is made only when the first found nothing; a skill
                // from it makes the role stand still for 0.3 seconds and check again instead of
                // pathing.
                tSkill = _roleAi.isTargetOutAtkRange(_target, true);
                if (tSkill != null)
                { _role.changeAni("", true); yield return new WaitForSeconds(0.3f); continue; }

                // 寻路
                bool isCanPath = true;
                Game_TileMap_Grid myGrid     = Game_TileMap.getStandGrid(_role.rTrans.position);
                Game_TileMap_Grid targetGrid = Game_TileMap.getStandGrid(_target.rTrans.position);
                // The path avoids static blocking only and is capped at 496 steps; its first node
                // is always the next grid to walk to.
                var path = Ai_Generic.findPath(myGrid, targetGrid,
                    Game_TileMap_Grid.isBlocked, stepLimit: 496, tryStep: true);

                if (path == null || path.Count == 0)
                {
                    isCanPath = false;
                    // With no path, a summoned role takes its summoner's target and tries one more
                    // search, but only if _target is non-null afterwards.
                    if (_role.rwSummoner != null)
                    {
                        if (_role.rwSummoner.rAi != null)
                            _roleAi.rwTarget = _role.rwSummoner.rAi.rwTarget;
                        if (_target != null)
                        {
                            myGrid     = Game_TileMap.getStandGrid(_role.rTrans.position);
                            targetGrid = Game_TileMap.getStandGrid(_target.rTrans.position);
                            path = Ai_Generic.findPath(myGrid, targetGrid,
                                Game_TileMap_Grid.isBlocked, stepLimit: 496, tryStep: true);
                            if (path != null && path.Count > 0) isCanPath = true;
                        }
                    }
                }

                // If the target is still unreachable, a summoned role moves toward its summoner
                // and any other role idles 0.1 seconds and then goes to Idle; either way this
                // coroutine ends.
                if (!isCanPath)
                {
                    if (_role.rwSummoner != null)
                        _roleAi.changeState(AI_State_Type.Move, _role.rwSummoner.rTrans.position, false, false);
                    else
                    {
                        _role.changeAni("", true);
                        yield return new WaitForSeconds(0.1f);
                        _roleAi.changeState(AI_State_Type.Idle);
                    }
                    yield break;
                }

                // flyTime limits one path to 3 seconds of game time before the outer loop plans
                // again; reSearchCd limits global target searches to one every 0.25 seconds.
                float flyTime = 3f;
                float reSearchCd = 0.25f;

                while (flyTime > 0 && path.Count > 0)
                {
                    if (player == null || player.rAi == null || !player.rAi.enabled)
                    { yield return null; continue; }
                    if (!_role.canAction())
                    { yield return null; continue; }

                    // The role only moves when rCanStep is set; on other frames the move animation
                    // still plays and flyTime still counts down.
                    if (_role.rCanStep)
                    {
                        if (_target == null || !_target.rIsAlive)
                        { _roleAi.changeState(AI_State_Type.Idle); yield break; }

                        if (reSearchCd > 0) { reSearchCd -= Glb.rGameDTime; }
                        else
                        {
                            reSearchCd = 0.25f;
                            // If the global search returns a different target, that target
                            // replaces the old one and the loop breaks so a new path is built
                            // toward it.
                            Game_Role newTarget = _roleAi.glbSearchTarget(true);
                            if (newTarget != _target)
                            { _roleAi.rwTarget = newTarget; break; }
                        }

                        Game_TileMap_Grid nextGrid = path.First.Value as Game_TileMap_Grid;
                        Vector3 tempP;

                        tSkill = _roleAi.isTargetOutAtkRange(_target);
                        // After a skill is used mid-path the inner loop is left, so the outer loop
                        // checks the target again and plans afresh.
                        if (tSkill != null) { _roleAi.SkillUse(tSkill); yield return null; break; }

                        tSkill = _roleAi.isTargetOutAtkRange(_target, true);
                        if (tSkill != null)
                        { _role.changeAni("", true); yield return new WaitForSeconds(0.3f); continue; }

                        float moveSpd  = _role.getMoveSpd(true) * Glb.rGameDTime;
                        Vector3 nextP  = nextGrid.rCenterPos + randPosOff;
                        Vector3 diff   = (nextP - _role.rTrans.position); diff.y = 0;
                        _role.rwDir = diff.normalized;

                        if (diff.sqrMagnitude > moveSpd * moveSpd)
                        {
                            tempP = _role.rTrans.position + _role.rwDir * moveSpd;
                            var stepGrid = Game_TileMap.getStandGrid(tempP);
                            var occupant = (stepGrid != null) ? stepGrid.rwObj as Game_Role : null;
                            // A step counts as blocked when it leaves the map or lands on the
                            // empty or temporary marker. Without passObjBlock, it is also blocked
                            // by a grid held by a role that is not this role or the target and
                            // sits on a different layer.
                            if (stepGrid == null || stepGrid.rwObj == Const._objEmpty || stepGrid.rwObj == Const._objTemp ||
                                (!Ex.getPropBool(_role.getFData(), eRolePropType.passObjBlock) &&
                                 occupant != null && occupant != _role && occupant != _target &&
                                 occupant.gameObject.layer != _role.gameObject.layer))
                            {
                                // A blocked step only forces a new path when the blocked grid is
                                // the next waypoint, or that waypoint is held by something other
                                // than the target; otherwise the step goes ahead. The new path
                                // uses isBlocked_withObj so it routes around occupied grids.
                                if (nextGrid == stepGrid || (nextGrid.rwObj != null && nextGrid.rwObj != _target))
                                {
                                    myGrid     = Game_TileMap.getStandGrid(_role.rTrans.position);
                                    targetGrid = Game_TileMap.getStandGrid(_target.rTrans.position);
                                    path = Ai_Generic.findPath(myGrid, targetGrid,
                                        Game_TileMap_Grid.isBlocked_withObj, stepLimit: 496, tryStep: true);
                                    if (path == null || path.Count == 0)
                                    { _role.changeAni("", true); yield return new WaitForSeconds(0.1f); break; }
                                    yield return null;
                                    continue;
                                }
                            }
                            tempP = Game_ExFunc.fitOnTerrain(tempP, float.MinValue);
                        }
                        else
                        {
                            // When the waypoint is reached it is dropped and the loop continues in
                            // the same frame without moving the role.
                            tempP = nextP;
                            tempP = Game_ExFunc.fitOnTerrain(tempP, float.MinValue);
                            path.RemoveFirst();
                            continue;
                        }

                        _role.rTrans.position = tempP;
                        // updateGrid runs after every move so the role's grid follows its new
                        // position.
                        _role.updateGrid();
                    }
                    _role.changeAni(_role.getBaseAni(eAniTypeBase.move), true);
                    flyTime -= Glb.rGameDTime;
                    yield return null;
                }

                // If the path ran out while a skill is in range, the animation is reset before the
                // outer loop runs again next frame.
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
