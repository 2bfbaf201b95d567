/*
 * Runs an advanced monster as a chain of coroutines swapped by changeAi: coIdle waits for a
 * target, coAction carries out weighted command lists against it, and coBackTerrain walks a
 * grounded unit back onto a valid stand cell. The command lists come from _aiCmd, each key a
 * comma-separated command list and each value a weight. initCmdGrps turns these into AiCmdGrp
 * entries with cumulative rates that randCmdGrp draws from. coAction either flies straight at the
 * target or follows a tile path, re-planning when blocked and dropping a command when its walking
 * budget runs out. A non-zero _cameraFar replaces the camera far clip plane from onInit until
 * onDel.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using System.Collections;
using System.Linq;

using Random = UnityEngine.Random;

namespace JalmeDex
{
    /// <summary>
    /// One weighted list of commands, built by initCmdGrps from a single _aiCmd entry.
    /// </summary>
    public class AiCmdGrp
    {
        public string[] _cmdList;
        public int _weight;

        /// <summary>
        /// Running total of weights up to and including this group; randCmdGrp picks the first
        /// group whose _rate is above its roll.
        /// </summary>
        [HideInInspector]
        public int _rate; // usefull for rand
    }

    public class Game_RoleAi_MonAdv : IGame_RoleAi
    {
        // some actor should not move
        [SerializeField] protected bool _cantMove = false;
        // some actor cant fly
        [SerializeField] bool _cantFly = false;

        /// <summary>
        /// Seconds of walking budget in coAction's ground mode; it carries over from command to
        /// command until it runs out, then the current command is dropped and the budget refilled.
        /// </summary>
        [SerializeField] protected float _cmdTimeOut = 5f;

        /// <summary>
        /// Each key is a comma-separated command list whose commands split on '-' into a name and
        /// arguments; each value is that list's weight.
        /// </summary>
        [SerializeField, CustomAtbData(0.8f, 0.2f)]
        protected KeyValI[] _aiCmd;
        
        /// <summary>
        /// When non-zero, replaces the camera far clip plane, and the previous value is kept in
        /// _cameraPreFar for onDel.
        /// </summary>
        [SerializeField] float _cameraFar;
        float _cameraPreFar;

        protected AiCmdGrp[] _cmdGrps;
        protected int _totalRandVal;

        new static IProduct create(object[] msg)
        {
            GameObject org = CommonCode.Ex.getVal<GameObject>(msg, 0);
            if (org == null) return null;

            return org.AddComponent<Game_RoleAi_MonAdv>();
        }

        protected override void onInit()
        {
            base.onInit();

            // A unit without a runtime skill list gets no camera change, no command groups and no
            // coroutine.
            if (_role.rRtSkills == null) return;

            if ( _cameraFar != 0 )
            {
                _cameraPreFar = Glb<Game_CamMgr>.Inst.rCam.farClipPlane;
                Glb<Game_CamMgr>.Inst.rCam.farClipPlane = _cameraFar;
            }

            initCmdGrps();
            changeAi(coIdle());
        }

        protected override void onDel()
        {
            base.onDel();

            // Only a far clip saved in onInit is put back; a unit with no skills never saved one.
            if ( _cameraFar != 0 && _cameraPreFar != 0 && Glb<Game_CamMgr>.Inst != null )
            {
                Glb<Game_CamMgr>.Inst.rCam.farClipPlane = _cameraPreFar;
            }
        }

        /// <summary>
        /// Replaces the command lists at runtime: stops the current action unless it is a
        /// dead-trigger skill, rebuilds the groups from the new array, and starts over from coIdle.
        /// </summary>
        public void changeAiCmd(KeyValI[] aiCmd)
        {
            if( _role.rActionSkill != null && !_role.rActionSkill.isDeadTriggerSkill() )
            {
                _role.actionStop();
            }

            _aiCmd = aiCmd;
            initCmdGrps();
            changeAi(coIdle());
        }

        /// <summary>
        /// Weights below 1 count as 1, so every group can be drawn. Example: weights 3, 0, 2 give
        /// rates 3, 4, 6 and a total of 6. Commands are trimmed, so "a, b" yields "a" and "b". With
        /// an empty _aiCmd the total stays 0 and randCmdGrp throws.
        /// </summary>
        void initCmdGrps()
        {
            _totalRandVal = 0;
            _cmdGrps = new AiCmdGrp[_aiCmd.Length];
            for (int i = 0; i < _aiCmd.Length; i++)
            {
                AiCmdGrp grp = new AiCmdGrp();
                var cmdlist = _aiCmd[i]._key.Split(',');
                var newList = new List<string>(cmdlist.Length);
                for(int j = 0; j < cmdlist.Length; ++j )
                {
                    string subCmd = cmdlist[j].Trim();
                    newList.Add(subCmd);
                }
                grp._cmdList = newList.ToArray();
                grp._weight = _aiCmd[i]._val;
                _totalRandVal += Mathf.Max(grp._weight, 1);
                grp._rate = _totalRandVal;

                _cmdGrps[i] = grp;
            }
        }

        /// <summary>
        /// Deactivation passes null to changeAi; activation restarts from coIdle.
        /// </summary>
        public override void to(bool bActive)
        {
            enabled = bActive;
            if (bActive)
            {
                changeAi(coIdle());
            }
            else
            {
                changeAi(null);
            }
        }

        /// <summary>
        /// True when the horizontal distance exceeds the skill's atkDis plus both collision sizes,
        /// at least 1; height is ignored even for flyers, and a null target counts as in range. No
        /// role-level atkDis is used. Example: atkDis 0 with sizes 0.3 and 0.3 gives 0.6, raised to
        /// 1.
        /// </summary>
        bool isTargetOutAtkRange(Game_RoleSkill skill, Game_Role target)
        {
            if (target == null) return false;
            // ignore y
            Vector3 dist = (target.rTrans.position - _role.rTrans.position);
            dist.y = 0.0f;
            float dist2 = dist.sqrMagnitude;

            float atkDis = skill.getAtkDis();
               
            atkDis += _role.rMisc._colSize + target.rMisc._colSize;
            atkDis = Mathf.Max(1f, atkDis);
            if (dist2 > atkDis * atkDis)
                return true;

            return false;
        }

        AiCmdGrp randCmdGrp()
        {
            // Rolls in [0, total) against the cumulative rates. With rates 3, 4, 6, rolls 0 to 2
            // take the first group, 3 takes the second and 4 to 5 take the third.
            var rand = Random.Range(0, _totalRandVal);

            foreach (var grp in _cmdGrps)
            {
                if (rand < grp._rate)
                    return grp;
            }

            // will not run here
            throw new UnityException("no cmd grp!");
        }

        protected override void notityAlly(Game_Role target, float radius = 9f)
        {
            // Same sweep as Game_RoleAi_Mon: from 2×radius above and 4×radius down, on this unit's
            // layer only, notifying every other living role that has an AI.
            var pos = _role.rTrans.position;
            pos.y += radius * 2f;

            int layer = 1 << _role.gameObject.layer;
            var cols = Physics.SphereCastAll(pos, radius, Vector3.down, radius * 4f, layer);
            if (cols.Length == 0) return;

            foreach (var item in cols)
            {
                var role = item.collider.GetComponent<Game_Role>();
                if (role == _role) continue;
                if (role == null) continue;
                if (!role.rIsAlive) continue;
                if (role.rAi == null) continue;

                role.rAi.onNotify(target, _role);
            }
        }

        public override void onNotify(Game_Role target, Game_Role sender)
        {
            // Holding a target already ends the relay, so notifications do not bounce back between
            // allies.
            if (_target != null) return;

            _target = target;
            if (_target == null) return;
            notityAlly(target);
        }

        protected override void onLockTarget(Game_Role target)
        {
            // Goes straight to coAction, skipping the idle search.
            _target = target;
            changeAi(coAction());
        }

        IEnumerator coIdle()
        {
            // A random delay of up to 0.25 s, so units started together do not all check on the
            // same frame.
            yield return new WaitForSeconds(Random.Range(0f, 0.25f));

            while (true)
            {
                if (!_role.canAction(false))
                {
                    yield return null;
                    continue;
                }

                // A ground unit (flyHeight.x under 0.1) whose terrain-fitted position is not a
                // valid stand spot is sent to coBackTerrain before any target search.
                if (_role.rMisc._flyHeight.x < 0.1f && !Game_ExFunc.checkStandPosValid(Game_ExFunc.fitOnTerrain(_role.rTrans.position, float.MinValue)) )
                {
                    changeAi(coBackTerrain());
                    yield break;
                }

                searchTarget_closest();
                if (_target != null)
                {
                    changeAi(coAction());
                    yield break;
                }

                // While no target is found, the search repeats every 0.25 s.
                yield return new WaitForSeconds(0.25f);
            }
        }

        /// <summary>
        /// With faceTarget, turns the unit horizontally toward the target each frame for time
        /// seconds of game time, ending at once if the target is missing or dead; otherwise it just
        /// waits time seconds.
        /// </summary>
        IEnumerator coStay(float time, bool faceTarget = true)
        {
            if (faceTarget)
            {
                while (time > 0)
                {
                    if (_target == null || !_target.rIsAlive)
                        break;

                    Vector3 faceDir = _target.rTrans.position - _role.rTrans.position;
                    faceDir.y = 0;
                    _role.rwDir = faceDir.normalized;
                    time -= Glb.rGameDTime;
                    yield return null;
                }

            }
            else
            {
                yield return new WaitForSeconds(time);
            }
        }

        protected virtual IEnumerator coAction()
        {
            Ex.setProp(_role.rRunData, eRolePropType.aiDis, 1000f, false);

            // cache
            Game_RoleSkill castSkill = null;
            AiCmdGrp cmdGrp = randCmdGrp();
            int cmdIndex = 0;

            // Flying mode: picks a random height between flyHeight.x and flyHeight.y once, then
            // moves straight at the target without a path.
            if (_role.rMisc._flyHeight.x > 0.1f)
            {
                float flyHeight = CommonCode.Ex.rand(_role.rMisc._flyHeight.x, _role.rMisc._flyHeight.y);

                while (true)
                {
                    if (!_role.canAction(false))
                    {
                        yield return null;
                        continue;
                    }

                    // A lost, dead or stealthed target clears the animation and hands control back
                    // to coIdle.
                    if (_target == null || !_target.rIsAlive || _target.rwStealth)
                    {
                        _role.changeAni(string.Empty, true, true);
                        changeAi(coIdle());
                        yield break;
                    }

                    // Once the list is used up, a new weighted group is drawn before this pass
                    // reads a command, so the fallback cast of the last pass does not use up its
                    // first command.
                    if (cmdIndex >= cmdGrp._cmdList.Length)
                    {
                        cmdIndex = 0;
                        cmdGrp = randCmdGrp();
                    }

                    // process input
                    for (int i = cmdIndex; i < cmdGrp._cmdList.Length; i++)
                    {
                        // Scans from cmdIndex for the first usable command. "stay-1.5" waits 1.5 s
                        // (0.5 s without an argument) and moves on; "baseAtk" means the base
                        // skill; any other name is looked up in rRtSkills and asserted to exist. A
                        // usable skill gets the split command through onMsg, and cmdIndex stays on
                        // it.
                        string cmd = cmdGrp._cmdList[i];
                        var cmdData = cmd.Split('-');

                        if (cmdData[0].Equals("stay"))
                        {
                            _role.changeAni(string.Empty, true, true);
                            yield return new WaitForSeconds(cmdData.getVal(1, 0.5f));
                            cmdIndex++;
                            continue;
                        }

                        if (cmdData[0].Equals("baseAtk"))
                        {
                            castSkill = _role.rBaseSkill;
                        }
                        else
                        {
                            castSkill = _role.rRtSkills.Find(val => val.name.Equals(cmdData[0]));
                            CommonCode.Ex.assert(castSkill, "no cast skill : " + cmdData[0]);
                        }

                        if (castSkill.canUse())
                        {
                            castSkill.onMsg(cmdData);
                            break;
                        }

                        castSkill = null;
                        cmdIndex++;
                    }

                    // When none of the rest of the list is usable, the base skill is the fallback;
                    // cmdIndex is then past the end, so the next pass draws a new group.
                    if (castSkill == null)
                        castSkill = _role.rBaseSkill;

                    // In range: a successful use advances one command and resumes next frame; a
                    // failed use still advances but clears the animation and waits 0.3 s.
                    if (!isTargetOutAtkRange(castSkill, _target))
                    {
                        if (castSkill.canUse() && castSkill.use())
                        {
                            castSkill = null;
                            cmdIndex++;
                            yield return null;
                            continue;
                        }

                        castSkill = null;
                        cmdIndex++;

                        _role.changeAni(string.Empty, true, true);
                        yield return new WaitForSeconds(0.3f);
                        continue;
                    }

                    // A flyer that cannot fly stays put while out of range and re-checks each
                    // frame.
                    if (_cantFly)
                    {
                        yield return null;
                        continue;
                    }

                    // move to target
                    var targetPos = _target.rTrans.position;
                    var curPos = _role.rTrans.position;

                    // Step length is move speed times game delta time. x and z head for the target
                    // while y moves a fraction of the way to flyHeight. Example: at y 2 with
                    // flyHeight 5 and smoothDeltaTime 0.02, y becomes 2.06.
                    float dist2 = _role.getMoveSpd() * Glb.rGameDTime;
                    var distV3 = targetPos - curPos;
                    distV3.y = 0;
                    _role.rwDir = distV3.normalized;

                    if (distV3.sqrMagnitude > dist2 * dist2)
                    {
                        var posTo = _role.rTrans.position + _role.rwDir * dist2;
                        posTo = Game_ExFunc.fitOnTerrain(posTo);

                        posTo.y = _role.rTrans.position.y + (flyHeight - _role.rTrans.position.y) * Time.smoothDeltaTime;

                        _role.rTrans.position = posTo;
                        _role.changeAni(_role.getBaseAni(eAniTypeBase.move), true, true);
                    }
                    else
                    {  
                        // Within one step the unit lands on the target's x and z, still easing its
                        // height.
                        var posTo = Game_ExFunc.fitOnTerrain(targetPos);
                        posTo.y = _role.rTrans.position.y + (flyHeight - _role.rTrans.position.y) * Time.smoothDeltaTime;
                        _role.rTrans.position = posTo;
                    }

                    yield return null;
                }
            }

            // Random offset of up to 1 unit in x and z added to every waypoint centre, so units
            // following one path do not stack on the same point.
            Vector3 randPosOff = new Vector3(Random.Range(-1f, 1f), 0f, Random.Range(-1f, 1f));
            // Walking budget for this ground mode, refilled only when it runs out.
            float cmdTimeOut = _cmdTimeOut;

            while (true)
            {
                if (!_role.canAction(false))
                {
                    yield return null;
                    continue;
                }

                if (_target == null || !_target.rIsAlive || _target.rwStealth)
                {
                    _role.changeAni(string.Empty, true, true);
                    changeAi(coIdle());
                    yield break;
                }

                if (cmdIndex >= cmdGrp._cmdList.Length)
                {
                    cmdIndex = 0;
                    cmdGrp = randCmdGrp();
                }

                // process input
                for (int i = cmdIndex; i < cmdGrp._cmdList.Length; i++)
                {
                    string cmd = cmdGrp._cmdList[i];
                    var cmdData = cmd.Split('-');

                    if (cmdData[0].Equals("stay"))
                    {
                        _role.changeAni(string.Empty, true, true);
                        yield return new WaitForSeconds(cmdData.getVal(1, 0.5f));
                        cmdIndex++;
                        continue;
                    }

                    if (cmdData[0].Equals("baseAtk"))
                    {
                        castSkill = _role.rBaseSkill;
                    }
                    else
                    {
                        castSkill = _role.rRtSkills.Find(val => val.name.Equals(cmdData[0]));
                        CommonCode.Ex.assert(castSkill, "no cast skill : " + cmdData[0]);
                    }

                    if (castSkill.canUse())
                    {
                        castSkill.onMsg(cmdData);
                        break;
                    }

                    castSkill = null;
                    cmdIndex++;
                }

                if (castSkill == null)
                    castSkill = _role.rBaseSkill;

                if (!isTargetOutAtkRange(castSkill, _target))
                {
                    if (castSkill.canUse() && castSkill.use())
                    {
                        castSkill = null;
                        cmdIndex++;
                        yield return null;
                        continue;
                    }

                    castSkill = null;
                    cmdIndex++;

                    _role.changeAni(string.Empty, true, true);
                    yield return new WaitForSeconds(0.3f);
                    continue;
                }

                // A unit that cannot move waits in place while out of range.
                if (_cantMove)
                {
                    yield return null;
                    continue;
                }

                // walk to target along path
                var startGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
                var endGrid = Game_TileMap.getStandGrid(_target.rTrans.position);
                // Paths over stand cells using Game_TileMap_Grid.isBlocked; with no path the unit
                // faces the target for 0.5 s and returns to coIdle.
                var path = Ai_Generic.findPath(startGrid, endGrid, Game_TileMap_Grid.isBlocked, 496, true);
                if (path == null || path.Count == 0)
                {
                    _role.changeAni(string.Empty, true, true);
                    yield return coStay(0.5f);
                    changeAi(coIdle());
                    yield break;
                }

                // Every 0.25 s of game time the target search is re-run. A changed result, null
                // included, ends this walk so that the next pass re-plans or goes idle.
                float reSearchCd = 0.25f;
                while (cmdTimeOut > 0f && path.Count > 0)
                {
                    if (!_role.canAction(false))
                    {
                        yield return null;
                        continue;
                    }

                    // While rCanStep is false, no step is taken, but the move animation plays and
                    // the walking budget still runs down.
                    if (_role.rCanStep)
                    {
                        if (_target == null || !_target.rIsAlive || _target.rwStealth)
                        {
                            _role.changeAni(string.Empty, true, true);
                            changeAi(coIdle());
                            yield break;
                        }

                        if (reSearchCd > 0f)
                        {
                            reSearchCd -= Glb.rGameDTime;
                        }
                        else
                        {
                            reSearchCd = 0.25f;
                            var newTarget = glbSearchTarget();
                            if (newTarget != _target)
                            {
                                _target = newTarget;
                                break;
                            }
                        }

                        var grid = path.First.Value as Game_TileMap_Grid;
                        // In range while walking, success advances a command. A failed use waits
                        // 0.3 s without advancing, so the same command is tried again on the next
                        // pass.
                        if (!isTargetOutAtkRange(castSkill, _target))
                        {
                            if (castSkill.canUse() && castSkill.use())
                            {
                                castSkill = null;
                                cmdIndex++;
                                yield return null;
                                break;
                            }

                            _role.changeAni(string.Empty, true, true);
                            yield return new WaitForSeconds(0.3f);
                            break;
                        }

                        float step = _role.getMoveSpd() * Glb.rGameDTime;
                        Vector3 gridPos = grid.rCenterPos + randPosOff;
                        Vector3 distV3 = gridPos - _role.rTrans.position;
                        distV3.y = 0f;
                        _role.rwDir = distV3.normalized;

                        Vector3 posTo;
                        // A step is checked against the cell it lands in. That cell blocks when it
                        // is missing, holds the _objEmpty or _objTemp marker, or holds another
                        // role that is not the target while passObjBlock is off.
                        if (distV3.sqrMagnitude > step * step)
                        {
                            posTo = _role.rTrans.position + _role.rwDir * step;
                            var nextGrid = Game_TileMap.getStandGrid(posTo);
                            var nextRole = nextGrid != null ? nextGrid.rwObj as Game_Role : null;
                            if (nextGrid == null || nextGrid.rwObj == Const._objEmpty || nextGrid.rwObj == Const._objTemp
                                || !Ex.getPropBool(_role.getFData(false), eRolePropType.passObjBlock) && nextRole != null && nextRole != _role && nextRole != _target)
                            {
                                // Re-plans with isBlocked_withObj only when the unit is still
                                // inside the waypoint cell or that cell holds something other than
                                // the target; otherwise the step is taken anyway.
                                if (grid == nextGrid || grid.rwObj != null && grid.rwObj != _target)
                                {
                                    startGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
                                    endGrid = Game_TileMap.getStandGrid(_target.rTrans.position);
                                    path = Ai_Generic.findPath(startGrid, endGrid, Game_TileMap_Grid.isBlocked_withObj, 496, true);
                                    if (path == null || path.Count == 0)
                                    {
                                        _role.changeAni(string.Empty, true, true);
                                        yield return coStay(0.5f);
                                        break;
                                    }

                                    yield return null;
                                    continue;
                                }
                            }

                            posTo = Game_ExFunc.fitOnTerrain(posTo, float.MinValue);
                        }
                        else
                        {
                            // Waypoint reached: it is dropped and the next one is handled in the
                            // same frame, with no yield.
                            path.RemoveFirst();
                            continue;
                        }

                        _role.rTrans.position = posTo;
                        _role.updateGrid();
                    }

                    _role.changeAni(_role.getBaseAni(eAniTypeBase.move), true, true);
                    cmdTimeOut -= Glb.rGameDTime;
                    yield return null;
                }

                // When the path ran out with castSkill already in range, the move animation is
                // cleared.
                if (path == null || path.Count < 1)
                {
                    if (castSkill != null && !isTargetOutAtkRange(castSkill, _target))
                    {
                        _role.changeAni(string.Empty, true, true);
                    }
                }

                // Budget used up (the threshold also catches a tiny positive remainder): drop the
                // command and refill. Example: a 5 s budget lasts about 300 walking frames at 60
                // fps.
                if (cmdTimeOut < 0.001f)
                {
                    castSkill = null;
                    cmdIndex++;
                    cmdTimeOut = _cmdTimeOut;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Waits one frame, then picks a map to return to. An invisible map's cell or no cell at
        /// all selects the nearest map; a blocked cell that is not the _objTemp marker selects its
        /// own map. Otherwise the spot counts as fine and control returns to coIdle after 0.1 s.
        /// </summary>
        IEnumerator coBackTerrain()
        {
            yield return null;

            Vector3 targetPos = Vector3.zero;
            var tileMap = default(Game_TileMap);

            var posGrid = Game_TileMap.getStandGrid(Game_ExFunc.fitOnTerrain(_role.rTrans.position, float.MinValue));
            if ( posGrid == null || posGrid.rMap != null && !posGrid.rMap.rIsVisible)
            {
                tileMap = Game_TileMap.getCloseMap(_role.rTrans.position);
            }
            else if (Ex.isBlocked(posGrid) && posGrid.rwObj != Const._objTemp)
            {
                tileMap = posGrid.rMap;
            }

            if (tileMap == null )
            {
                _role.changeAni(string.Empty, true, true);
                yield return coStay(0.1f);
                changeAi(coIdle());
                yield break;
            }

            // Walks in a straight line, without pathfinding, to the centre of that map's closest
            // stand cell, then faces the target for 0.1 s and idles.
            var grid = tileMap.getClosetStandGrid(_role.rTrans.position);
            targetPos = grid.rCenterPos;

            while (true)
            {
                float dist2 = _role.getMoveSpd() * Glb.rGameDTime;
                var distV3 = targetPos - _role.rTrans.position;
                distV3.y = 0;
                _role.rwDir = distV3.normalized;

                if (distV3.sqrMagnitude > dist2 * dist2)
                {
                    var posTo = _role.rTrans.position + _role.rwDir * dist2;
                    posTo = Game_ExFunc.fitOnTerrain(posTo);

                    _role.rTrans.position = posTo;
                    _role.changeAni(_role.getBaseAni(eAniTypeBase.move), true, true);
                }
                else
                {
                    var posTo = Game_ExFunc.fitOnTerrain(targetPos);
                    _role.rTrans.position = posTo;
                    _role.changeAni(string.Empty, true, true);
                    yield return coStay(0.1f);
                    changeAi(coIdle());
                    yield break;
                }

                yield return null;
            }
        }

        public override void move(Vector3 targetPos, bool isLockPos = false)
        {
            if (!enabled) return;

            if (rwLockTarget != null && _lockTargetTimeOut > 0f)
            {
                // monster cant change target, ex. lick
                Game_ExFunc.popHintMsg("hint_angry", _role.rHitPos, default(Color), default(Vector3), _role);
                return;
            }

            if (isLockPos)
                _lockPos = targetPos;

            var standGrid = Game_TileMap.getStandGrid(targetPos);
            // Same cell rules as Game_RoleAi_Mon.move: a missing cell, a tileless non-bridge cell
            // or a cell holding a non-role object refuses the move.
            if (standGrid == null || (standGrid.rwTile == null && !standGrid.rIsBridge) || standGrid.rwObj != null && !(standGrid.rwObj is Game_Role))
            {
                // the porpose of this is check whether we need unlock cur pos
                if (isLockPos)
                    freePosLock();
                return;
            }

            // any change will override cur action
            {
                if( _role.canAction(true) )
                    _role.actionStop();
                changeState(AI_State_Type.Move, targetPos);
            }
        }
    }
}
