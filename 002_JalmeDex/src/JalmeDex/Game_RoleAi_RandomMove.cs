/*
 * Drives a role's wandering behaviour as a coroutine that is handed to changeAi on init and
 * whenever the AI is switched on. Roles whose flyHeight.x is above 0.1 fly straight along their
 * facing for a random distance, slide along walls, ease toward a random cruise height, then turn.
 * Other roles pick a distant reachable point with randPosition, path-find to it and step from grid
 * centre to grid centre. When _cantSkill is false, both branches test the base skill's range each
 * frame and either cast or pause instead of moving. A flyer that can neither move nor stand where
 * it is hands control to coBackTerrain, which walks it back over a map's ground and then restarts
 * stateAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using Random = UnityEngine.Random;

namespace JalmeDex
{
    public class Game_RoleAi_RandomMove : IGame_RoleAi
    {
        /// <summary>
        /// While true, which is the default, both movement loops skip the skill block entirely, so
        /// the role only wanders.
        /// </summary>
        [SerializeField]
        private bool _cantSkill = true;

        /// <summary>
        /// Expects the role GameObject at index 0 of msg; returns null when that slot yields null,
        /// otherwise the newly added component.
        /// </summary>
        private static CommonCode.IProduct create(params object[] msg)
        {
            var role = msg.getVal<GameObject>(0);
            if (role == null)
                return null;

            return role.AddComponent<Game_RoleAi_RandomMove>();
        }

        protected override void onInit()
        {
            base.onInit();

            changeAi(stateAction());
        }

        /// <summary>
        /// Switching on restarts stateAction from its beginning; switching off passes null to
        /// changeAi so no AI routine runs.
        /// </summary>
        public override void to(bool bActive)
        {
            enabled = bActive;
            if (bActive)
                changeAi(stateAction());
            else
                changeAi(null);
        }

        /// <summary>
        /// Eight horizontal probe directions, the four axes and four unit-length diagonals, scanned
        /// by randPosition.
        /// </summary>
        private Vector3[] _dirList =
        {
            Vector3.forward, Vector3.back,
            Vector3.right,   Vector3.left,
            new Vector3(1,0,1).normalized, new Vector3(1,0,-1).normalized, new Vector3(-1,0,-1).normalized, new Vector3(-1,0,1).normalized,
        };
        /// <summary>
        /// Scratch list reused by every randPosition call; its contents are only meaningful until
        /// the next call.
        /// </summary>
        private List<Vector3> _tempDirList = new List<Vector3>(3);

        private CommonCode.ValMinMax _moveDisInv = new CommonCode.ValMinMax(1, 3);
        /// <summary>
        /// Random turn range for flyers; stateAction limits the drawn angle by sign with max(-60)
        /// or min(60), so a draw of 80 is meant to become 60.
        /// </summary>
        private CommonCode.ValMinMax _angleInv = new CommonCode.ValMinMax(-90, 90);

        /// <summary>
        /// Queries the skill's area around this role on the opposite layer within the skill's
        /// atkDis and returns the first hit, or null when the list is empty; callers only test the
        /// result against null.
        /// </summary>
        private Game_Role checkTarget(Game_RoleSkill skill)
        {
            eLayer oppLayer = _role.getOppositeLayerE();
            Vector3 pos = _role.rTrans.position;
            float atkDis = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis, true);
            var targetList = skill.getTargetListByArea(oppLayer, atkDis, pos);

            if (targetList.Length == 0)
                return null;

            return targetList[0];
        }

        /// <summary>
        /// Casts a 20-unit line in each of the eight directions and keeps only end points at least
        /// 5 units away horizontally, then returns one of them at random.
        /// </summary>
        private Vector3 randPosition()
        {
            _tempDirList.Clear();

            Vector3 pos = _role.rTrans.position;
            // Squared threshold, so sqrMagnitude can be compared without a square root: an end
            // point 4 units away gives 16 < 25 and is dropped.
            const float r = 5f * 5f;
            foreach(var dir in _dirList)
            {
                var newPos = Game_ExFunc.findLineBlockedPos(pos, dir * 20 + pos);
                var vecDis = newPos - pos;
                vecDis.y = 0;
                if (vecDis.sqrMagnitude < r)
                    continue;

                _tempDirList.Add(newPos);
            }
            // When every direction is blocked within 5 units, one random direction is retried with
            // a 100-unit reach and its end point is used whatever its distance.
            if (_tempDirList.Count == 0)
            {
                var rdDir = _dirList.randGet(Vector3.zero);
                var newPos = Game_ExFunc.findLineBlockedPos(pos, (rdDir * 100) + pos);
                _tempDirList.Add(newPos);
            }

            return _tempDirList.randGet(Vector3.zero);
        }

        public IEnumerator stateAction()
        {
            Game_RoleSkill castSkill = null;

            // The role's flyHeight x and y give the range for a random cruise height, applied
            // immediately below.
            if (_role.rMisc._flyHeight.x > 0.1f/* 浮空生物 */)
            {
                float flyHeight = CommonCode.Ex.rand(_role.rMisc._flyHeight.x, _role.rMisc._flyHeight.y);
                float moveDis = _moveDisInv.RandVal;
                float deltaMoveDis = .0f;

                var pos = _role.rTrans.position;
                pos.y = flyHeight;
                _role.rTrans.position = pos;

                Tuple<Vector3, Vector3> path = null;
                float randAngle = 0;
                while (_role.rIsAlive)
                {
                    yield return null;
                    moveDis = _moveDisInv.RandVal;
                    // Runs until the drawn distance is used up; each moving step subtracts speed
                    // times rGameDTime, so speed 2 and delta 0.05 remove 0.1 and a distance of 1
                    // takes about ten steps.
                    while (moveDis > 0)
                    {
                        yield return null;

                        if (!_cantSkill)
                        {
                            // A continue here skips movement without reducing moveDis, so frames
                            // where the role cannot act do not count toward the distance.
                            if (!_role.canAction())
                                continue;

                            if (castSkill == null)
                                castSkill = _role.rBaseSkill;

                            // 是否在攻击范围内
                            if (checkTarget(castSkill) != null)
                            {
                                // 能攻击 则释放,
                                if (castSkill.canUse() && castSkill.use(true))
                                {
                                    // Clearing castSkill makes the next check re-read rBaseSkill.
                                    castSkill = null;
                                    continue;
                                }
                                // 还在释放技能, 则休息一下
                                else
                                {
                                    // The skill is in range but cannot be used now: clear the
                                    // animation and wait 0.3 seconds before checking again.
                                    _role.changeAni("", true, true);
                                    yield return new WaitForSeconds(0.3f);
                                    continue;
                                }
                            }
                        }

                        // 移动
                        deltaMoveDis = _role.getMoveSpd(true) * CommonCode.Glb.rGameDTime;
                        {
                            pos = _role.rTrans.position + (_role.rwDir * deltaMoveDis);
                            // When the straight step lands on an invalid stand position,
                            // moveWithWall supplies a new position and facing along the wall.
                            if (!pos.checkStandPosValid())
                            {
                                path = Game_ExFunc.moveWithWall(_role.rTrans.position, _role.rwDir, deltaMoveDis);
                                if (path == null)
                                {
                                    // 以为原地是安全区了, 再试一次
                                    if (_role.rTrans.position.checkStandPosValid())
                                    {
                                        // No wall path, but the current spot is valid: reverse the
                                        // facing and retry on the next frame.
                                        _role.rwDir = -_role.rwDir;
                                        continue;
                                    }
                                    // Neither a wall path nor a valid current spot: switch to
                                    // coBackTerrain and end this routine.
                                    changeAi(coBackTerrain());
                                    yield break;
                                }
                                pos = path.Item1;
                                _role.rwDir = path.Item2;
                            }
                            // Height eases toward flyHeight by the fraction rGameDTime of the gap:
                            // y 2, target 4 and delta 0.1 give 2.2.
                            pos.y = _role.rTrans.position.y + (flyHeight - _role.rTrans.position.y) * CommonCode.Glb.rGameDTime;
                            _role.rTrans.position = pos;
                        }
                        moveDis -= deltaMoveDis;
                        yield return null;
                    }

                    // Once the distance is used up, the facing is turned by the clamped random
                    // angle before the next leg.
                    randAngle = _angleInv.RandVal;
                    randAngle = randAngle < 0f ? randAngle.max(-60) : randAngle.min(60);
                    _role.rwDir = _role.rwDir.rotateY(randAngle);
                }
            }
            else
            {
                while (_role.rIsAlive)
                {
                    yield return null;

                    // 随机出一个目标点
                    Vector3 targetPos = randPosition();
                    var curGrid = Game_TileMap.getStandGrid(_role.rTrans.position);
                    var targetGrid = Game_TileMap.getStandGrid(targetPos);

                    // 寻路
                    var path = CommonCode.Ai_Generic.findPath(curGrid, targetGrid, Game_TileMap_Grid.isBlocked, 496, true);

                    if (path == null || path.Count == 0)
                        continue;

                    // 移动
                    Game_TileMap_Grid nextGrid = path.First.Value as Game_TileMap_Grid;
                    // Every break below abandons the current path, and the outer loop then chooses
                    // a fresh target.
                    while (nextGrid != null)
                    {
                        yield return null;

                        if (!_cantSkill)
                        {
                            if (!_role.canAction())
                                break;

                            if (castSkill == null)
                                castSkill = _role.rBaseSkill;

                            // 是否在攻击范围内
                            if (checkTarget(castSkill) != null)
                            {
                                // 能攻击 则释放,
                                if (castSkill.canUse() && castSkill.use(true))
                                {
                                    castSkill = null;
                                    break;
                                }
                                // 还在释放技能, 则休息一下
                                else
                                {
                                    _role.changeAni("", true, true);
                                    yield return new WaitForSeconds(0.3f);
                                    break;
                                }
                            }
                        }

                        // Intermediate grids steer toward their centre, and the final grid steers
                        // toward the exact random point.
                        Vector3 dir = nextGrid != targetGrid ? nextGrid.rCenterPos - _role.rTrans.position : targetPos - _role.rTrans.position;
                        dir.y = 0;
                        Vector3 rvDir = dir.normalized;
                        _role.rwDir = rvDir;

                        var detal = _role.getMoveSpd(true) * CommonCode.Glb.rGameDTime;
                        // If more than one step remains horizontally, the role steps; otherwise
                        // this grid counts as reached and is removed from the path.
                        if (dir.sqrMagnitude > detal * detal)
                        {
                            Vector3 moveTmpPos = _role.rTrans.position + rvDir * detal;
                            Game_TileMap_Grid tmpStandGrid = Game_TileMap.getStandGrid(moveTmpPos);
                            Game_Role tmpRole = tmpStandGrid?.rwObj as Game_Role;
                            // The step is refused when the next spot has no grid or holds
                            // _objEmpty or _objTemp. It is also refused when the spot holds
                            // another role on a different layer and this role lacks passObjBlock.
                            if ((tmpStandGrid == null) ||
                                tmpStandGrid.rwObj == Const._objEmpty ||
                                tmpStandGrid.rwObj == Const._objTemp ||
                                // 会碰撞到wraap_border, 会导致找不到地面的错误
                                (!_role.getFData().getPropBool(eRolePropType.passObjBlock) &&
                                 tmpRole != null &&
                                 tmpRole != _role &&
                                 tmpRole.gameObject.layer != _role.gameObject.layer)
                                )
                            {
                                break;
                            }
                            else
                            {
                                // The accepted step is fitted onto the terrain before it is
                                // applied.
                                moveTmpPos = moveTmpPos.fitOnTerrain();
                                _role.rTrans.position = moveTmpPos;
                                _role.changeAni(_role.getBaseAni(eAniTypeBase.move), true, true);
                            }
                        }
                        else
                        {
                            path.RemoveFirst();
                            nextGrid = path.Count > 0 ? path.First.Value as Game_TileMap_Grid : null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reached only from the flying branch, when the flyer has no wall path and its current
        /// spot is not a valid stand position.
        /// </summary>
        private IEnumerator coBackTerrain()
        {
            yield return null;

            Vector3 targetPos = Vector3.zero;
            Game_TileMap map = null;
            var curGrid = Game_TileMap.getStandGrid(_role.rTrans.position.fitOnTerrain());

            // 脚下无格子, 根据位置, 算出临近的地图
            if (curGrid == null || (curGrid.rMap != null && !curGrid.rMap.rIsVisible))
            {
                // With no visible grid underfoot, the nearest map is used, and failing that, the
                // map under the player.
                map = Game_TileMap.getCloseMap(_role.rTrans.position);
                // 还没有判断出来, 则强制要求玩家地图
                if (map == null && Game_Level.rwInst && Game_Level.rwInst.rPlayer)
                    map = Game_TileMap.getStandGrid(Game_Level.rwInst.rPlayer.rTrans.position)?.rMap;
            }
            // 有格子, 但是格子被阻挡了
            else if (Ex.isBlocked(curGrid) && curGrid.rwObj != Const._objTemp)
            {
                // 格子属于地图, 则走
                map = curGrid.rMap;
            }
            // If no map could be chosen, the animation is cleared and the normal routine restarts
            // without moving.
            if (map == null)
            {
                _role.changeAni("", true, true);
                changeAi(stateAction());
                yield break;
            }

            // 返回到移动中的地图地面
            targetPos = map.getClosetStandGrid(_role.rTrans.position).rCenterPos;
            // Keeping the current height makes the return trip purely horizontal, and the role
            // keeps its flying altitude.
            targetPos.y = _role.rTrans.position.y;
            while (true)
            {
                // 移动
                float deltaMoveDis = _role.getMoveSpd(true) * CommonCode.Glb.rGameDTime;

                Vector3 dir = targetPos - _role.rTrans.position;
                dir.y = 0;
                _role.rwDir = dir.normalized;
                // Steps while more than one frame's movement remains, then snaps exactly onto the
                // target.
                if (dir.sqrMagnitude > deltaMoveDis * deltaMoveDis)
                {
                    Vector3 curPos = _role.rTrans.position + _role.rwDir * deltaMoveDis;
                    curPos.y = _role.rTrans.position.y;
                    _role.rTrans.position = curPos;
                    _role.changeAni(_role.getBaseAni(eAniTypeBase.move), true, true);
                }
                // 结束则恢复战斗思考
                else
                {
                    var pos = targetPos;
                    _role.rTrans.position = pos;
                    _role.changeAni("", true, true);
                    // On arrival, wandering resumes from the start of stateAction.
                    changeAi(stateAction());
                    yield break;
                }

                yield return null;
            }
        }
    }
}
