/*
 * Teleports the caster according to _flashType: beside or behind the target, forward or back by
 * the skill's actionMove, onto the target's position, or in a random direction. With no target,
 * the caster's position plus its facing stands in for the target position. An unstandable result
 * is replaced by findMovePos, and the move happens only when the final grid exists and is not
 * blocked. Unless _targetIsPlayer is set or the caster is the player, a destination on another
 * loaded map is pulled back along the line to the edge of the current map. Any exception is
 * logged.
 */
using System;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 这里被设计为：自己会瞬移到指定位置
    /// </summary>
    public class Game_RoleSkillEvt_FlashMove : Game_RoleSkillEvt
    {
        [SerializeField] private eFlashMoveType _flashType;

        [SerializeField] private RefGameObject _fxFrom;
        [SerializeField] private RefGameObject _fxTo;

        /// <summary>
        /// Besides retargeting to the player, this flag lets the caster cross maps and switches its
        /// AI to Idle after the move.
        /// </summary>
        [SerializeField] private bool _targetIsPlayer;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            try {
            if (role == null
            || !role.rIsAlive)
            {
                return;
            }

            var oldPos = role.rTrans.position;

            //闪移目标是指定的主角 而不是当前攻击目标
            if (_targetIsPlayer && GameRolesManager.rwPlayer)
            {
                target = GameRolesManager.rwPlayer;
            }

                var actionMove = skill.rRunData.getProp(eRoleSkillPropType.actionMove);
                var roleSize = role.rMisc != null ? role.rMisc._colSize : 1;
                //如果目标为空 向前/后移动
                var targetPos =
                    target != null
                    ? target.rTrans.position
                    : oldPos + role.rwDir;

                // With no target, the target's size counts as 0, so the spacing is the caster's
                // size alone.
                var targetSize = target != null && target.rMisc != null ? target.rMisc._colSize : 0;
                Vector3 pos;
                switch (_flashType)
                {
                    //闪到目标面朝 （面倒）
                    case eFlashMoveType.to_target:
                        // Points from the target back to the caster, flattened, so the caster
                        // lands on the near side at the summed sizes; sizes 1 and 0.5 put it 1.5
                        // units from the target.
                        Vector3 reverseTargetDir = oldPos - targetPos;
                        reverseTargetDir.y = 0;
                        pos = targetPos + reverseTargetDir.normalized * (roleSize + targetSize);
                        if (!pos.checkStandPosValid())
                        {
                            // When the spot is unstandable, moveWithWall is tried along the same
                            // direction; a null result keeps the original spot.
                            var normalRes = Game_ExFunc.moveWithWall(targetPos, reverseTargetDir, roleSize + targetSize);
                            if (normalRes != null)
                                pos = normalRes.Item1;
                        }
                        break;
                    //闪到目标背后
                    case eFlashMoveType.to_targetBack:
                        // Uses the same spacing as to_target but continues past the target, so the
                        // caster lands on the far side.
                        Vector3 targetDir = targetPos - oldPos;
                        targetDir.y = 0;
                        pos = targetPos + targetDir.normalized * (roleSize + targetSize);
                        if (!pos.checkStandPosValid())
                        {
                            var normalRes = Game_ExFunc.moveWithWall(targetPos, targetDir, roleSize + targetSize);
                            if (normalRes != null)
                                pos = normalRes.Item1;
                        }
                        break;
                    //向前
                    case eFlashMoveType.to_front:
                        pos = oldPos + role.rwDir * actionMove;
                        break;
                    //向后
                    case eFlashMoveType.to_back:
                        pos = oldPos + -role.rwDir * actionMove;
                        break;
                    case eFlashMoveType.to_targetPos:
                        pos = targetPos;
                        break;
                    default:
                        {
                            // Random direction: the facing is rotated about Y by 0 to 360 degrees
                            // and scaled by actionMove.
                            var angle = UnityEngine.Random.Range(0f, 360f);
                            pos = oldPos + Ex.rotateY(role.rwDir, angle) * actionMove;
                        }
                        break;
                }
            //坐标不可站立时 寻找一个可站立的空余位置
            if(!pos.checkStandPosValid())
            {
                pos = pos.findMovePos(oldPos);
            }

                var gr = Game_TileMap.getStandGrid(pos);
                if(gr != null && !gr.isBlocked())
                {
                    //设置 非玩家的单位 不允许跨地图闪现
                    if (!_targetIsPlayer && role != Game_Level.rwInst.rPlayer)
                    {
                        var mapIndex = Game_Level.rwInst.loadedMap.IndexOf(gr.rMap);
                        var curGrid = Game_TileMap.getStandGrid(role.rTrans.position);
                        // If there is no grid under the caster, the whole move is dropped.
                        if (curGrid == null)
                            return;
                        var oldMapIndex = Game_Level.rwInst.loadedMap.IndexOf(curGrid.rMap);

                        //如果要闪到不同地图，则将目的地转到本地图边缘
                        if (mapIndex < oldMapIndex || mapIndex > oldMapIndex)
                        {
                            // A different map index pulls the destination back along the line from
                            // the old position.
                            pos = oldPos.findLineBlockedPos(pos);
                        }
                    }

                    // Effects spawn after the clamp, so the arrival effect appears at the final
                    // position.
                    if (_fxFrom.loaded != null)
                    {
                        var fx = UnityEngine.Object.Instantiate(skill.getRepFx(_fxFrom).loaded, oldPos, Quaternion.identity);
                        fx.GetComponent<Game_Fx>().setDir(role.rwDir);
                    }

                    if (_fxTo.loaded != null)
                    {
                        var fx = UnityEngine.Object.Instantiate(skill.getRepFx(_fxTo).loaded, pos, Quaternion.identity);
                        fx.GetComponent<Game_Fx>().setDir(role.rwDir);
                    }
                    role.rTrans.position = pos;
                    //通知技能闪移移动了
                    role.notify("msg_on_teleportEnd", role, null, skill);
                    role.updateGrid();

                    if (_targetIsPlayer)
                        role.rAi.changeState(AI_State_Type.Idle);
                }
            }
            catch (Exception e) {
                e.log();
            }
        }
    }
}
