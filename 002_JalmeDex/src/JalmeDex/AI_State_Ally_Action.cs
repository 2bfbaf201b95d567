/*
 * Drives an ally role toward its current target every frame. It attacks when a skill is usable and
 * leaves for Idle, or for Move back near its summoner, when the target is lost, reached or
 * unreachable. Enter binds the ally AI and starts stateAction, a coroutine that leaves its loops
 * only through changeState followed by yield break. Flying roles (_flyHeight.x above 0.1) chase in
 * a straight line at a randomly chosen altitude. Ground roles follow a grid path from
 * Ai_Generic.findPath and plan it again after three seconds of game time, a target switch, an
 * attack or a blocked step.
 */
using CommonCode;
using System;
using System.Collections;
using UnityEngine;
namespace JalmeDex
{
    public class AI_State_Ally_Action : AI_State
    {
        public override AI_State_Type _StateType
        {
            get
            {
                return AI_State_Type.Action;
            }
        }
        /// <summary>
        /// param[0] must be the Game_RoleAi_Ally. Any other value logs an error and returns before
        /// the coroutine is started, so nothing runs for this state.
        /// </summary>
        public override void Enter(params object[] param)
        {
            _roleAi = param[0] as Game_RoleAi_Ally;
            if (_roleAi == null)
            {
                CommonCode.Ex.log($"AI运行失败：{name}:{_roleAi}", Color.red);
                return;
            }
            // Unity's string overload needs the name of an IEnumerator method on this component,
            // and nameof keeps that name matching stateAction.
            StartCoroutine(nameof(stateAction));
        }
        public override IEnumerator stateAction()
        {
            // Waits one frame before reading any role state, so the first decision happens after
            // Enter has returned.
            yield return null;

            // The player is read once per entry. While it is missing, or its AI is missing or
            // disabled, every loop below only waits a frame.
            Game_Role player = Game_Level.rwInst.rPlayer;
            if (_role.rMisc._flyHeight.x > 0.1f)
            {
                // Altitude is drawn once per entry between _flyHeight.x and _flyHeight.y, for
                // example somewhere from 2 to 4, and the role keeps easing toward it.
                float flyH = CommonCode.Ex.rand(_role.rMisc._flyHeight.x, _role.rMisc._flyHeight.y);
                // This loop ends only through yield break, so the grid-based code after it runs
                // only for roles whose _flyHeight.x is at most 0.1.
                while (true)
                {
                    if (player == null || player.rAi == null || !player.rAi.enabled)
                    {
                        yield return null;
                        continue;
                    }
                    if (!_role.canAction())
                    {
                        yield return null;
                        continue;
                    }
                    // A missing, dead or rwStealth target ends the chase and hands control to
                    // Idle.
                    if (_target == null || !_target.rIsAlive || _target.rwStealth)
                    {
                        _roleAi.changeState(AI_State_Type.Idle);
                        yield break;
                    }
                    //attack
                    Vector3 tpos = _target.rTrans.position;
                    Vector3 curPos = _role.rTrans.position;
                    // A target on the role's own layer is followed but not attacked here, and
                    // sharing a stand grid with it counts as arrival.
                    if (_target.gameObject.layer == _role.gameObject.layer)
                    {
                        Game_TileMap_Grid srcGrid = Game_TileMap.getStandGrid(curPos);
                        Game_TileMap_Grid targetGrid = Game_TileMap.getStandGrid(tpos);
                        if (srcGrid == targetGrid)//站在一起了
                        {
                            _role.changeAni("");
                            yield return new WaitForSeconds(0.2f);
                            _roleAi.rwLockTarget = null;
                            _roleAi.changeState(AI_State_Type.Idle);
                            yield break;
                        }
                    }
                    else
                    {
                        // For a target on another layer, a skill returned by the check with false
                        // is used at once, resetFightTime gets that skill's duration, and the
                        // chase resumes on the next frame.
                        Game_RoleSkill skill = _roleAi.isTargetOutAtkRange(_target, false);
                        if (skill != null)//攻击完继续运动
                        {
                            skill.use();
                            _roleAi.resetFightTime(skill.getSkillDuration());
                            yield return null;
                            continue;
                        }
                    }
                    // Step length is move speed times game delta time, for example 5 × 0.02 = 0.1.
                    // Comparing squared lengths (0.01) avoids a square root.
                    float moveSpd = _role.getMoveSpd() * Glb.rGameDTime;
                    Vector3 dirb = tpos - curPos;
                    dirb.y = 0;
                    _role.rwDir = dirb.normalized;
                    // When the target is more than one step away the role advances along the flat
                    // direction; otherwise it lands on the target's x and z.
                    if (dirb.sqrMagnitude > moveSpd * moveSpd)
                    {
                        Vector3 newPos = _role.rTrans.position + _role.rwDir * moveSpd;
                        newPos = newPos.fitOnTerrain();
                        // Only x and z of the terrain-fitted point are kept, and height is eased
                        // rather than snapped. Each frame closes the smoothDeltaTime fraction of
                        // the gap: y 0, flyH 4 and smoothDeltaTime 0.02 raise y by 0.08.
                        newPos.y = _role.rTrans.position.y + (flyH - _role.rTrans.position.y) * Time.smoothDeltaTime;
                        _role.rTrans.position = newPos;
                        _role.changeAni(_role.getBaseAni(eAniTypeBase.move));
                    }
                    else
                    {
                        Vector3 newPos = tpos;
                        newPos = newPos.fitOnTerrain();
                        newPos.y = _role.rTrans.position.y + (flyH - _role.rTrans.position.y) * Time.smoothDeltaTime;
                        _role.rTrans.position = newPos;
                    }
                    yield return null;
                }
            }
            // Ground roles aim at grid centres shifted by this random x/z offset of up to one
            // unit. The offset is fixed for the whole entry, so allies on the same path don't all
            // head for one point.
            Vector3 randPos = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0, UnityEngine.Random.Range(-1f, 1f));
            //find path
            while (true)
            {
                if (player == null || player.rAi == null || !player.rAi.enabled)
                {
                    yield return null;
                    continue;
                }
                if (!_role.canAction())
                {
                    yield return null;
                    continue;
                }
                // Same exit rule as in the flying loop, checked again before every re-plan.
                if (_target == null || !_target.rIsAlive || _target.rwStealth)
                {
                    _roleAi.changeState(AI_State_Type.Idle);
                    yield break;
                }
                //attack
                Vector3 tpos = _target.rTrans.position;
                Game_TileMap_Grid srcGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
                Game_TileMap_Grid targetGrid = Game_TileMap.getStandGrid(tpos);
                // atkSkill is reused across the attack checks here, inside the path loop and after
                // it.
                Game_RoleSkill atkSkill = null;
                if (_target.gameObject.layer == _role.gameObject.layer)
                {
                    if (srcGrid == targetGrid)//站在一起了
                    {
                        _role.changeAni("");
                        yield return new WaitForSeconds(0.2f);
                        _roleAi.rwLockTarget = null;
                        _roleAi.changeState(AI_State_Type.Idle);
                        yield break;
                    }
                }
                else
                {
                    atkSkill = _roleAi.isTargetOutAtkRange(_target, false);
                    if (atkSkill != null)//攻击完继续运动
                    {
                        atkSkill.use();
                        _roleAi.resetFightTime(atkSkill.getSkillDuration());
                        yield return null;
                        continue;
                    }
                    else
                    {
                        // If the check with false finds nothing but the default check returns a
                        // skill, the role stops animating and waits 0.3 s for its next attack
                        // instead of moving.
                        atkSkill = _roleAi.isTargetOutAtkRange(_target);
                        if (atkSkill != null)//到这个范围可以攻击了，等下一次攻击
                        {
                            _role.changeAni("");
                            yield return new WaitForSeconds(0.3f);
                            continue;
                        }
                    }
                }
                // findPath stays true unless both attempts below return a null or empty path.
                bool findPath = true;
                //ally专有逻辑--开始

                RecycleLinkedList<Ai_Node> path = Ai_Generic.findPath(srcGrid, targetGrid, IsBlocked);
                if (path == null || path.Count == 0)
                {
                    findPath = false;
                    // With a summoner, the summoner AI's rwTarget is adopted, and it may be null.
                    // If a target exists afterwards, one more path to it is tried from freshly
                    // read grids.
                    if (_role.rwSummoner != null)
                    {
                        if (_role.rwSummoner.rAi != null)
                        {
                            _roleAi.rwTarget = _role.rwSummoner.rAi.rwTarget;
                        }
                        if (_target != null)
                        {
                            srcGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
                            targetGrid = Game_TileMap.getStandGrid(_target.rTrans.position);
                            path = Ai_Generic.findPath(srcGrid, targetGrid, IsBlocked);
                            if (path != null && path.Count > 0)
                            {
                                findPath = true;
                            }
                        }
                    }
                }

                //ally专有逻辑--结束
                if (!findPath)
                {
                    //找不到路
                    if (_role.rwSummoner != null && _roleAi.rIsOutFight)
                    {
                        // If the target is unreachable, the role has a summoner and rIsOutFight is
                        // set, it moves to a random point up to 5 units from the summoner on x and
                        // z. In every other case it idles after 0.1 s.
                        Vector3 summonerPos = _role.rwSummoner.rTrans.position;
                        summonerPos += new Vector3(CommonCode.Ex.rand(-5f, 5f), 0, CommonCode.Ex.rand(-5f, 5f));
                        _roleAi.changeState(AI_State_Type.Move, summonerPos, false, false);
                    }
                    else
                    {
                        _role.changeAni("");
                        yield return new WaitForSeconds(0.1f);
                        _roleAi.changeState(AI_State_Type.Idle);
                    }
                    yield break;
                }
                // curStamina gives this path 3 seconds of game time before the outer loop plans
                // again, and flyTime spaces target searches 0.25 s apart. Frames that continue
                // early spend neither, because continue in a do-while jumps straight to the while
                // test.
                float curStamina = 3;
                float flyTime = 0.25f;

                do
                {
                    if (player == null || player.rAi == null || !player.rAi.enabled)
                    {
                        yield return null;
                        continue;
                    }
                    if (!_role.canAction())
                    {
                        yield return null;
                        continue;
                    }
                    // When rCanStep is false the role doesn't move, yet it still plays the move
                    // animation and spends stamina.
                    if (_role.rCanStep)
                    {

                        if (_target == null || !_target.rIsAlive)
                        {
                            _roleAi.changeState(AI_State_Type.Idle);
                            yield break;
                        }
                        if (flyTime > 0)
                        {
                            flyTime -= Glb.rGameDTime;
                        }
                        else
                        {
                            flyTime = 0.25f;
                            // Every 0.25 s a global search may return a different target. If it
                            // does, rwTarget is replaced and the segment ends, so the outer loop
                            // plans toward it.
                            Game_Role lastCheckTarget = _roleAi.glbSearchTarget();

                            if (lastCheckTarget != _target)
                            {

                                _roleAi.rwTarget = lastCheckTarget;
                                break;
                            }
                        }
                        // Arrival at a same-layer target is checked again on every frame, using
                        // the target's current position.
                        if (_target.gameObject.layer == _role.gameObject.layer)
                        {
                            tpos = _target.rTrans.position;
                            srcGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
                            targetGrid = Game_TileMap.getStandGrid(tpos);
                            if (srcGrid == targetGrid)
                            {
                                _role.changeAni("");
                                yield return new WaitForSeconds(0.2f);
                                _roleAi.rwLockTarget = null;
                                _roleAi.changeState(AI_State_Type.Idle);
                                yield break;
                            }
                            //友方阵营，没檙藉╢，不用攻击
                        }
                        else
                        {
                            //attack
                            atkSkill = _roleAi.isTargetOutAtkRange(_target, false);
                            // Using a skill ends the segment one frame later, so movement is
                            // planned afresh after each attack.
                            if (atkSkill != null)
                            {
                                atkSkill.use();
                                _roleAi.resetFightTime(atkSkill.getSkillDuration());
                                yield return null;
                                break;
                            }
                            else
                            {
                                atkSkill = _roleAi.isTargetOutAtkRange(_target);
                                if (atkSkill != null)//到这个范围可以攻击了，等下一次攻击
                                {
                                    _role.changeAni("");
                                    yield return new WaitForSeconds(0.3f);
                                    continue;
                                }
                            }
                        }
                        float moveSpd = _role.getMoveSpd() * Glb.rGameDTime;
                        // The head of path is the next waypoint, and this step heads for its
                        // centre plus randPos.
                        Game_TileMap_Grid dest = path.First.Value as Game_TileMap_Grid;
                        Vector3 destPos = dest.rCenterPos + randPos;
                        Vector3 dirb = destPos - _role.rTrans.position;
                        dirb.y = 0;
                        _role.rwDir = dirb.normalized;
                        Vector3 newPos;
                        if (dirb.sqrMagnitude > moveSpd * moveSpd)
                        {
                            newPos = _role.rTrans.position + _role.rwDir * moveSpd;
                            // The grid under the position one step ahead decides whether that step
                            // is allowed.
                            var grid = Game_TileMap.getStandGrid(newPos);
                            Game_Role curBlock = grid?.rwObj as Game_Role;
                            if (_roleAi.ignorePathBlock)
                            {
                                curBlock = null;
                            }
                            // Because && binds tighter than ||, the step is refused when there is
                            // no grid, or the grid holds _objEmpty or _objTemp. It is also
                            // refused, for a role without passObjBlock, when the grid holds
                            // another role that is neither this role nor the target and sits on a
                            // different layer. ignorePathBlock removes that last case.
                            if (grid == null || grid.rwObj == Const._objEmpty || grid.rwObj == Const._objTemp || !Ex.getPropBool(_role.getFData(), eRolePropType.passObjBlock) && curBlock != null && curBlock != _role && curBlock != _target && curBlock.gameObject.layer != _role.gameObject.layer)
                            {
                                // When the refused grid is the waypoint itself, or the waypoint
                                // holds something other than the target, the path is rebuilt with
                                // IsBlocked_withObj. If that yields nothing, the segment ends
                                // after 0.1 s.
                                if (dest == grid || (dest.rwObj != null && dest.rwObj != _target))
                                {
                                    //重新寻路
                                    srcGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
                                    targetGrid = Game_TileMap.getStandGrid(_target.rTrans.position);
                                    path = Ai_Generic.findPath(srcGrid, targetGrid, IsBlocked_withObj);
                                    if (path == null || path.Count == 0)
                                    {
                                        _role.changeAni("");
                                        yield return new WaitForSeconds(0.1f);
                                        break;
                                    }
                                    yield return null;
                                    continue;
                                }
                                else
                                {
                                    // A refusal anywhere else costs one frame without moving, and
                                    // the next frame tries the same step again.
                                    yield return null;
                                    continue;
                                }
                            }
                            newPos = newPos.fitOnTerrain();
                        }
                        else
                        {
                            // Within one step the waypoint is popped and the role isn't moved this
                            // frame. continue goes straight to the loop test, so popping the last
                            // waypoint ends the segment.
                            newPos = destPos;
                            newPos = newPos.fitOnTerrain();
                            path.RemoveFirst();
                            continue;
                        }
                        _role.rTrans.position = newPos;
                        // Position changes on this path are followed by updateGrid; the flying
                        // branch doesn't call it.
                        _role.updateGrid();
                    }
                    _role.changeAni(_role.getBaseAni(eAniTypeBase.move));

                    curStamina -= Glb.rGameDTime;
                    yield return null;
                }
                while (curStamina > 0 && path.Count > 0);
                // Once the path is used up, the animation is cleared if the check with false finds
                // a skill. The attack itself happens on the next outer pass.
                if (path == null || path.Count < 1)
                {
                    atkSkill = _roleAi.isTargetOutAtkRange(_target, false);
                    if (atkSkill != null)
                    {
                        _role.changeAni("");
                    }
                }
                yield return null;

            }
        }
    }
}
