/*
 * Static extension helpers shared by combat, UI and progression code. The position helpers lift a
 * point onto the tile-map grid, or onto scene colliders, and pick a usable standing cell. The role
 * queries filter the two team sets by horizontal distance, a vertical band or a forward capsule.
 * These queries reuse the static buffers _resList, _lenList, _checkRoles and _checkPoin, so they
 * are not re-entrant: the array versions return a copy, and the NonAlloc versions copy into the
 * caller's list. The pop* methods take pooled floating-text cells or prefab windows and animate
 * them with DOTween. The upgrade methods turn saved experience into role, weapon and equipment
 * levels, and refreshEquipNeedExp caches the smallest threshold that checkEquipUpgrade waits for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using DG.Tweening;
using Rewired;
using StageState = System.String;
using JsonFx.Json;
using UnityEngine;

using UObject = UnityEngine.Object;
using Shimmer;
using UnityEngine.UI;
using FENNERA;
using GateConfig = System.String;
using DataNet;
using System.Text.RegularExpressions;
using Regex = System.Text.RegularExpressions.Regex;
using JalmeDex.Ads;
using UnityEngine.EventSystems;
using static CommonCode.Ex;
using static CommonCode.Glb;

namespace JalmeDex
{
    public static partial class Game_ExFunc
    {

        /// <summary>
        /// 地形校阵
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static UnityEngine.Vector3 fitOnTerrain(this UnityEngine.Vector3 pos, float defHeight = float.MinValue)
        {
            // The probe keeps pos's x/z but starts at a fixed height of 20 so a downward ray can
            // meet the grid surface; pos itself keeps its own y for the fallback at the end.
            UnityEngine.Vector3 ori_pos = pos;
            ori_pos.y = 20f;
            // With no grid under the point every branch is skipped and only the defHeight fallback
            // applies.
            Game_TileMap_Grid grid = Game_TileMap.getStandGrid(pos);
            if (grid != null)
            {
                // The grid quad is split into triangles (0,1,3) and (1,2,3), and the second is
                // tried only when the first misses. Bridge corners are used exactly as stored,
                // with no map offset. When neither triangle is hit, control falls through to the
                // fallback.
                if (grid.rIsBridge)
                {
                    var vertexs = grid.rwVertices;
                    //对桥体进行地形校阵
                    if (CommonCode.Ex.rayCast(
                        ori_pos, UnityEngine.Vector3.down,
                        vertexs[0], vertexs[1], vertexs[3],
                        ref ori_pos))
                    {
                        // A bridge hit is lifted 0.01, while a normal ground hit below is lifted
                        // 0.1.
                        ori_pos.y += 0.01f;
                        return ori_pos;
                    }
                    else if (CommonCode.Ex.rayCast(
                        ori_pos, UnityEngine.Vector3.down,
                        vertexs[1], vertexs[2], vertexs[3],
                        ref ori_pos))
                    {
                        ori_pos.y += 0.01f;
                        return ori_pos;
                    }
                }
                else if (grid.rwVertices != null && grid.rMap != null)
                {
                    // The corners are cloned so that adding the map offset does not change the
                    // grid's own vertex array.
                    Vector3[] vertexs = grid.rwVertices.Clone() as Vector3[];
                    // The local position of the map's transform is added to all four corners
                    // before the ray test.
                    var gridOffset = grid.rMap.rTrans.localPosition;
                    vertexs[0] += gridOffset;   //格子的局部偏移量
                    vertexs[1] += gridOffset;   //格子的局部偏移量
                    vertexs[2] += gridOffset;   //格子的局部偏移量
                    vertexs[3] += gridOffset;   //格子的局部偏移量

                    // This is the same two-triangle split as for bridges, now using the offset
                    // corners.
                    if (CommonCode.Ex.rayCast(
                        ori_pos, UnityEngine.Vector3.down,
                        vertexs[0], vertexs[1], vertexs[3],
                        ref ori_pos))
                    {
                        // On a hit, ori_pos holds the point returned through ref, lifted 0.1 above
                        // it.
                        ori_pos.y += 0.1f;
                        return ori_pos;
                    }
                    else if (CommonCode.Ex.rayCast(ori_pos, UnityEngine.Vector3.down,
                        vertexs[1], vertexs[2], vertexs[3],
                        ref ori_pos))
                    {
                        ori_pos.y += 0.1f;
                        return ori_pos;
                    }
                }
            }

            //到这里 就通过射线判断不到地形任何高度了

            if (defHeight > float.MinValue)
            {
                // defHeight defaults to float.MinValue, which means "no default", so pos comes
                // back with its own y. For example, fitOnTerrain(p, 0f) off the grid returns p
                // with y set to 0.
                pos.y = defHeight;
            }

            // Without a hit and without defHeight, the input is returned unchanged.
            return pos;
        }

        /// <summary>
        /// 附近地形校阵
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static UnityEngine.Vector3 fitOnTerrainNear(this UnityEngine.Vector3 pos, float radius = 1f, float defHeight = float.MinValue)
        {
            UnityEngine.Vector3 ori_pos = pos;
            // As in fitOnTerrain, the probe starts at height 20; unlike it, this version uses
            // physics colliders rather than grid vertices.
            ori_pos.y = 20f;

            UnityEngine.RaycastHit hit;
            // The ray is cast downward 600 units with a mask that joins the scene and scene_air
            // layers. The first collider hit wins and is lifted 0.01.
            if (UnityEngine.Physics.Raycast(ori_pos, Vector3.down, out hit, 600,
                Ex.toFlag(eLayer.scene) | Ex.toFlag(eLayer.scene_air)))
            {
                ori_pos = hit.point;
                ori_pos.y += 0.01f;
                return ori_pos;
            }
            else if (UnityEngine.Physics.SphereCast(ori_pos, radius, Vector3.down, out hit, 600,
               Ex.toFlag(eLayer.scene) | Ex.toFlag(eLayer.scene_air)))
            {
                // When the thin ray misses, a sphere of the given radius is swept down the same
                // line. It can touch colliders beside the point, and its hit point is used the
                // same way.
                ori_pos = hit.point;
                ori_pos.y += 0.01f;
                return ori_pos;
            }

            //到这里 就通过射线判断不到地形任何高度了

            if (defHeight > float.MinValue)
            {
                // The fallback matches fitOnTerrain: defHeight replaces y only when the caller
                // passed one.
                pos.y = defHeight;
            }

            return pos;
        }

        /// <summary>
        /// 得到附近有效的站位（在可见地图的格子上）
        /// </summary>
        /// <param name="origPos">例如：神龙斗气的释放位置，这位置默认是自身位置</param>
        public static UnityEngine.Vector3 getStandPosInNearMap(this UnityEngine.Vector3 origPos)
        {
            // The result starts as the requested point and is replaced only when its grid is
            // unusable.
            UnityEngine.Vector3 resultPos = origPos;
            Game_TileMap standMap;

            //说明：
            //获取出生点或原本要站位的格子（不要靠近行走路线，以免突兀）
            Game_TileMap_Grid orignalGrid = Game_TileMap.getStandGrid(resultPos);
            // There are three cases. With no grid, or with a grid on an invisible map, the nearest
            // visible map is searched. With a blocked grid whose occupant is not Const._objTemp,
            // the search stays on the grid's own map. Any other grid returns origPos as is,
            // without terrain fitting.
            if (orignalGrid == null || (orignalGrid.rMap != null && !orignalGrid.rMap.rIsVisible))
            {
                //说明出现于地图外或不可见地图，
                //则直接找寻离出生点最近的可见地图
                standMap = Game_TileMap.getCloseMap(resultPos);
            }
            else if (orignalGrid.isBlocked() && orignalGrid.rwObj != Const._objTemp)
            {
                //说明被占了
                standMap = orignalGrid.rMap;
            }
            else
            {
                //出生点不需要调整
                return resultPos;
            }

            // If no map was found, resultPos stays at origPos but is still fitted below.
            if(standMap != null)
            {
                // The center of the closest stand grid on the chosen map becomes the new position.
                resultPos = standMap.getClosetStandGrid(resultPos).rCenterPos;
            }

            // Only adjusted positions reach this line, so every moved result is lifted onto the
            // terrain.
            return resultPos.fitOnTerrain();
        }

        //飘状态字(不堆叠)
        public static void popStayMsg(this string msg, UnityEngine.Vector3 pos, UnityEngine.Color c = default(UnityEngine.Color), Game_Role role = null, float scale = 1f)
        {
            // 高性能模式忽略非关键飘字
            if (FrameHelper.IsFrameBusy(EBusyLevel.High))
                return;
            // Stay messages skip the per-role count limit and all settings flags; only the
            // busy-frame check above filters them.
            Ui_3dWorld_Cell cell = ui_pool_stateMsg.Instance.getMsg(stateMsgType.StayMsg);
            var ui = cell.GetComponent<Ui_3dWorld_FloatMsg>();
            bool isMyTeam = GameRolesManager.rIsPlayerTeam(role);
            ui.setMsg(msg, c, isMyTeam, scale);

            // When a role is given, its current state position replaces pos. The cell is named
            // after the color and attached to the role's 3D message list.
            if (role != null)
            {
                pos = role.rCurStatePos;
                cell.gameObject.name = "UI_HitMsg_" + c.ToString();
                role.Add3DMsg(ui);
            }

            // The position is set last so that it applies with or without a role.
            ui.rwPos = pos;
        }

        //减益伤害数字
        public static void popHitMsgBuff(this string msg, UnityEngine.Vector3 pos, UnityEngine.Color c = default(UnityEngine.Color), UnityEngine.Vector3 dir = default(UnityEngine.Vector3), Game_Role role = null)
        {
            // Debuff numbers are governed by the showBuffValue setting rather than by
            // showDamageValue.
            if (!Game_SaveLoad.showBuffValue)
                return;

            DoPopHitMsg(msg, pos, c, dir, role);
        }

        //增益伤害数字
        public static void popHitMsgHpRestore(this string msg, UnityEngine.Vector3 pos, UnityEngine.Color c = default(UnityEngine.Color), UnityEngine.Vector3 dir = default(UnityEngine.Vector3), Game_Role role = null)
        {
            // Healing numbers use the showHitHpRestore setting.
            if (!Game_SaveLoad.showHitHpRestore)
                return;

            DoPopHitMsg(msg, pos, c, dir, role);
        }

        //飘暴击比例(不堆叠)
        public static void popRatioMsg(this string msg, float ratio, UnityEngine.Vector3 pos, UnityEngine.Color c = default(UnityEngine.Color), Game_Role role = null)
        {
            // 高性能模式忽略非关键飘字
            if (FrameHelper.IsFrameBusy(EBusyLevel.High))
                return;
            // The ratio popup is dropped on a busy frame or when damage numbers are off, in that
            // order.
            if (!Game_SaveLoad.showDamageValue)
                return;
            Ui_3dWorld_Cell cell = ui_pool_stateMsg.Instance.getMsg(stateMsgType.RatioMsg);
            var ui = cell.GetComponent<Ui_3dWorld_FloatMsg>();
            bool isMyTeam = GameRolesManager.rIsPlayerTeam(role);
            ui.setMsg(msg, c, isMyTeam);
            // setRatio is called after setMsg on the same cell.
            ui.setRatio(ratio);
            if (role != null)
            {
                pos = role.rCurStatePos;
                cell.gameObject.name = "UI_HitMsg_Ratio" + c.ToString();
                role.Add3DMsg(ui);
            }

            ui.rwPos = pos;
        }

        //飘数字
        public static void popHitMsg(this string msg, UnityEngine.Vector3 pos, UnityEngine.Color c = default(UnityEngine.Color), UnityEngine.Vector3 dir = default(UnityEngine.Vector3), Game_Role role = null)
        {
            // Plain hit numbers share DoPopHitMsg with the buff and restore variants; only the
            // settings flag differs.
            if (!Game_SaveLoad.showDamageValue)
                return;

            DoPopHitMsg(msg, pos, c, dir, role);
        }

        /// <summary>
        /// This is the common body for the hit-number wrappers. When a role is passed, the per-role
        /// HitMsg limit is checked before a cell is taken from the pool, so rejected messages never
        /// use a cell. Without a role, no limit applies.
        /// </summary>
        private static void DoPopHitMsg(this string msg, UnityEngine.Vector3 pos, UnityEngine.Color c = default(UnityEngine.Color), UnityEngine.Vector3 dir = default(UnityEngine.Vector3), Game_Role role = null)
        {
            // 高性能模式忽略非关键飘字
            if (FrameHelper.IsFrameBusy(EBusyLevel.High))
                return;
            if (role != null && ui_pool_stateMsg.Instance.IsLimit(stateMsgType.HitMsg, role.GetInstanceID()))
                return;
            Ui_3dWorld_Cell cell = ui_pool_stateMsg.Instance.getMsg(stateMsgType.HitMsg);
            var ui = cell.GetComponent<Ui_3dWorld_FloatMsg>();
            bool isMyTeam = GameRolesManager.rIsPlayerTeam(role);
            ui.setMsg(msg, c, isMyTeam);
            if (role != null)
            {
                pos = role.rCurStatePos;
                cell.gameObject.name = "UI_HitMsg_" + c.ToString();
                role.Add3DMsg(ui);
                // The role is registered against the HitMsg limit only after the cell is actually
                // shown.
                ui_pool_stateMsg.Instance.AddCellOnRole(stateMsgType.HitMsg, role.GetInstanceID());
            }

            // pos is either the caller's point or the role's state position, as chosen above.
            ui.rwPos = pos;
        }

        //飘上升数字
        public static void popRiseMsgBuff(this string msg, UnityEngine.Vector3 pos, UnityEngine.Color c = default(UnityEngine.Color), UnityEngine.Vector3 dir = default(UnityEngine.Vector3), Game_Role role = null)
        {
            // Rising debuff numbers follow showBuffValue.
            if (!Game_SaveLoad.showBuffValue)
                return;

            DopopRiseMsg(msg, pos, c, dir, role);
        }

        public static void popRiseMsgHitHpRestore(this string msg, UnityEngine.Vector3 pos, UnityEngine.Color c = default(UnityEngine.Color), UnityEngine.Vector3 dir = default(UnityEngine.Vector3), Game_Role role = null)
        {
            // Rising restore numbers follow showHitHpRestore.
            if (!Game_SaveLoad.showHitHpRestore)
                return;

            DopopRiseMsg(msg, pos, c, dir, role);
        }

        public static void popRiseMsg(this string msg, UnityEngine.Vector3 pos, UnityEngine.Color c = default(UnityEngine.Color), UnityEngine.Vector3 dir = default(UnityEngine.Vector3), Game_Role role = null)
        {
            // Plain rising numbers follow showDamageValue.
            if (!Game_SaveLoad.showDamageValue)
                return;

            DopopRiseMsg(msg, pos, c, dir, role);
        }

        public static void popRiseMsgHpDrain(this string msg, UnityEngine.Vector3 pos, UnityEngine.Color c = default(UnityEngine.Color), UnityEngine.Vector3 dir = default(UnityEngine.Vector3), Game_Role role = null)
        {
            // Drain numbers share the showHitHpRestore flag with healing.
            if (!Game_SaveLoad.showHitHpRestore)
                return;

            DopopRiseMsg(msg, pos, c, dir, role);
        }

        /// <summary>
        /// This is the common body for rising numbers: the same limit and pool logic as
        /// DoPopHitMsg, plus a tween that moves, scales and fades the cell and then destroys it.
        /// </summary>
        private static void DopopRiseMsg(this string msg, UnityEngine.Vector3 pos, UnityEngine.Color c = default(UnityEngine.Color), UnityEngine.Vector3 dir = default(UnityEngine.Vector3), Game_Role role = null)
        {
            // 高性能模式忽略非关键飘字
            if (FrameHelper.IsFrameBusy(EBusyLevel.High))
                return;
            if (role != null && ui_pool_stateMsg.Instance.IsLimit(stateMsgType.RiseMsg, role.GetInstanceID()))
                return;
            Ui_3dWorld_Cell cell = ui_pool_stateMsg.Instance.getMsg(stateMsgType.RiseMsg);
            var ui = cell.GetComponent<Ui_3dWorld_FloatMsg>();
            bool isMyTeam = GameRolesManager.rIsPlayerTeam(role);
            ui.setMsg(msg, c, isMyTeam);
            if (role != null)
            {
                pos = role.rCurStatePos;
                // Unlike DoPopHitMsg, the role is registered against the RiseMsg limit before the
                // cell is renamed and attached.
                ui_pool_stateMsg.Instance.AddCellOnRole(stateMsgType.RiseMsg, role.GetInstanceID());
                cell.gameObject.name = "UI_RiseMsg_" + c.ToString();
                role.Add3DMsg(ui);
            }

            ui.rwPos = pos;

            // Vals.Inst is read once, and the closure below reuses it on every tween update.
            Vals inst = Vals.Inst;
            // The getter always returns 0, so each run tweens from 0 to 1. The duration is picked
            // at random between 0.5 and 0.7 seconds, with linear easing.
            DOTween.To(() => {
                return 0f;
            }, 
            (float val) => {
                // The cell is pooled and may be recycled or destroyed before the tween ends, so
                // updates stop once it is gone or inactive.
                if (ui == null || !ui.isActiveAndEnabled)
                {
                    return;
                }

                // pos is captured after any role override, so the number rises from a fixed point
                // and does not follow the role. The height gain is riseMsgCurve(val) times 3.
                UnityEngine.Vector3 msgPos = pos;
                float valEx = inst._curves._riseMsgCurve.Evaluate(val);
                msgPos.y += valEx * 3f;
                ui.rwPos = msgPos;

                // In the first half the cell grows from a base scale of 0.9 by up to 0.2. For
                // example, defCurve returning 0.5 gives a scale of 1.0.
                if (val < 0.5f)
                {
                    valEx = inst._curves._defCurve.Evaluate(val);
                    float scale = 0.9f + valEx * 0.2f;

                    ui.rTrans.localScale = new UnityEngine.Vector3(scale, scale, scale);
                }
                else
                {
                    // In the second half, defCurve drives alpha instead, and the scale stays at
                    // its last first-half value.
                    valEx = inst._curves._defCurve.Evaluate(val);
                    ui.setAlpha(valEx);
                }
            }, 1f, UnityEngine.Random.Range(0.5f, 0.7f)).SetEase(Ease.Linear).OnComplete(()
            => {
                // On completion the cell is returned through call_destroy, if it still exists.
                ui?.call_destroy();
            });
        }

        //飘DOT数字
        public static void popHintMsg(this string msg, UnityEngine.Vector3 pos, UnityEngine.Color c = default(UnityEngine.Color), UnityEngine.Vector3 dir = default(UnityEngine.Vector3), Game_Role role = null)
        {
            // 高性能模式忽略非关键飘字
            if (FrameHelper.IsFrameBusy(EBusyLevel.High))
                return;
            // Hint (DOT) text checks no settings flag and no per-role limit, only the busy frame.
            Ui_3dWorld_Cell cell = ui_pool_stateMsg.Instance.getMsg(stateMsgType.HintMsg);
            var ui = cell.GetComponent<Ui_3dWorld_FloatMsg>();
            bool isMyTeam = GameRolesManager.rIsPlayerTeam(role);
            // Unlike the other popups, msg is treated as a key and passed through Ex.local before
            // display.
            ui.setMsg(CommonCode.Ex.local(msg), c, isMyTeam);
            if (role != null)
            {
                pos = role.rCurStatePos;
                // With a role, the state position is further adjusted through GetHintPos.
                pos = role.GetHintPos(pos);
                role.Add3DMsg(ui);
            }
            ui.rwPos = pos;
        }

        //飘暴击数字
        public static void popFatalMsg(this string msg, Game_Role target, UnityEngine.Vector3 pos
            , UnityEngine.Color c = default(UnityEngine.Color), UnityEngine.Color frameC = default(UnityEngine.Color)
            , UnityEngine.Vector3 dir = default(UnityEngine.Vector3))

        {
            // 高性能模式忽略非关键飘字
            if (FrameHelper.IsFrameBusy(EBusyLevel.High))
                return;
            if (!Game_SaveLoad.showDamageValue)
                return;

            Ui_3dWorld_FatalMsg ui;
            // The hit direction is multiplied by the camera's world-to-local matrix. The Vector3
            // becomes a Vector4 with w = 0, so only rotation and scale apply. An x above 0.01
            // selects the right-side popup. A zero dir gives x = 0 and falls to the left-side
            // branch.
            if ((Glb<Game_CamMgr>.Inst.rTrans.worldToLocalMatrix * dir).x > 0.01f)
            {
                //伤害来自左边
                if (target != null && ui_pool_stateMsg.Instance.IsLimit(stateMsgType.FatalMsgR, target.GetInstanceID()))
                    return;
                // The per-role limit for the right-side popup was checked just before this cell is
                // taken.
                ui = ui_pool_stateMsg.Instance.getMsg(stateMsgType.FatalMsgR)?.GetComponent<Ui_3dWorld_FatalMsg>();

                // The right-side popup is pushed 1 to 1.5 units along +x, with a y shift taken
                // from the negated random value.
                UnityEngine.Vector3 offset = new UnityEngine.Vector3(CommonCode.Ex.rand(1f, 1.5f), -CommonCode.Ex.rand(0.5f, 0f));
                ui.wOffset = offset;
                if (target != null)
                {
                    ui.rwPos = target.rCurStatePos;
                    ui_pool_stateMsg.Instance.AddCellOnRole(stateMsgType.FatalMsgR, target.GetInstanceID());
                }
                else
                {
                    // Without a target, the popup is placed 2.5 units above the given point.
                    ui.rwPos = pos + new UnityEngine.Vector3(0f, 2.5f);
                }
            }
            else
            {
                //伤害来自右边
                if (target != null && ui_pool_stateMsg.Instance.IsLimit(stateMsgType.FatalMsgL, target.GetInstanceID()))
                    return;
                // This mirrors the right-side branch with the FatalMsgL pool and limit.
                ui = ui_pool_stateMsg.Instance.getMsg(stateMsgType.FatalMsgL)?.GetComponent<Ui_3dWorld_FatalMsg>();

                // Here the x offset is negated, so the popup lands on the opposite side.
                UnityEngine.Vector3 offset = new UnityEngine.Vector3(-CommonCode.Ex.rand(1f, 1.5f), -CommonCode.Ex.rand(0.5f, 0f));
                ui.wOffset = offset;
                if (target != null)
                {
                    ui.rwPos = target.rCurStatePos;
                    ui_pool_stateMsg.Instance.AddCellOnRole(stateMsgType.FatalMsgL, target.GetInstanceID());
                }
                else
                {
                    ui.rwPos = pos + new UnityEngine.Vector3(0f, 2.5f);
                }
            }

            // The target decides the team styling; a null target is passed through to
            // rIsPlayerTeam as is.
            bool isMyTeam = GameRolesManager.rIsPlayerTeam(target);
            // The callback given to setMsg destroys the popup; setMsg receives it along with the
            // text and frame colors.
            ui.setMsg(msg, c, frameC, ()
                =>
            {
                if (ui != null)
                {
                    ui.call_destroy();
                }
            }, isMyTeam);

            // Only popups with a target are renamed and attached to that target's message list.
            if (target != null)
            {
                ui.gameObject.name = "UI_FatalMsg_" + c.ToString();
                target.Add3DMsg(ui);
            }
        }

        /// <summary>
        /// MISS状态展示
        /// </summary>
        public static void popMissMsg(this Game_Role target, UnityEngine.Vector3 pos)
        {
            // 高性能模式忽略非关键飘字
            if (FrameHelper.IsFrameBusy(EBusyLevel.High))
                return;
            // A MISS needs a live target reference that allows misses; the pos argument is always
            // replaced by the target's state position.
            if (target == null)
            {
                return;
            }

            if (!target.canShowMiss())
            {
                return;
            }

            Ui_3dWorld_Cell ui = ui_pool_stateMsg.Instance.getMsg(stateMsgType.MissMsg);
            pos = target.rCurStatePos;
            ui.rwPos = pos;

            // The animation works on the tk2dSprite child, not on the cell root.
            tk2dSprite spr = ui.GetComponentInChildren<tk2dSprite>();
            UnityEngine.Transform sprTrans = spr.transform;
            // Rotation is reset first, because a recycled cell may still carry rotation from an
            // earlier shake.
            sprTrans.localRotation = UnityEngine.Quaternion.Euler(0,0,0);

            // The sprite shakes for 0.3 s around z, with strength 100, vibrato 30, randomness 90
            // and fade-out on, eased OutSine.
            sprTrans.DOShakeRotation(0.3f, new UnityEngine.Vector3(0,0,100), 30, 90f, true).SetEase(Ease.OutSine);

            //随机大小
            float randScale = UnityEngine.Random.Range(0.5f,1f);

            // c and sprPos are captured once and changed in place by both tween stages, so the
            // second stage starts from the state the first left behind.
            UnityEngine.Color c = spr.color;
            UnityEngine.Vector3 sprPos = UnityEngine.Vector3.zero;
           
            // Stage one runs from 0 to 1 over 0.5 s. The sprite rises to y = 2 and fades in, and
            // its uniform scale goes from half of randScale to randScale.
            DOTween.To(() => {
                return 0f;
            }, 
            (float val) => {
                if (ui == null || !ui.isActiveAndEnabled)
                {
                    return;
                }

                sprPos.y = val * 2f;
                c.a = val;

                spr.color = c;
                sprTrans.localPosition = sprPos;

                // For example, with randScale = 0.8 the scale is 0.4 at val 0 and 0.8 at val 1.
                float valEx = val * randScale * 0.5f + randScale*0.5f;
                sprTrans.localScale = new UnityEngine.Vector3(valEx, valEx, valEx);

            }, 1f, 0.5f).SetEase(Vals.Inst._curves._missMsgCurve).OnComplete(()
            => {
                // Stage two starts only after stage one completes, and it is skipped if the cell
                // is gone.
                if (ui == null || !ui.isActiveAndEnabled)
                {
                    return;
                }

                // The getter always yields 1, so this stage tweens from 1 to 0.
                Func<float> getter = () => {
                    return 1f;
                };
                // After a 0.15 s delay, the value runs from 1 to 0 over 0.3 s with the end curve,
                // and the cell is destroyed when it finishes.
                DOTween.To(() => getter(), 
                (float val) => {
                    if (ui == null || !ui.isActiveAndEnabled)
                    {
                        return;
                    }

                    // y goes from 2 back to 1 while alpha fades to 0.
                    sprPos.y = val + 1f;
                    c.a = val;

                    spr.color = c;
                    sprTrans.localPosition = sprPos;

                    // The x scale shrinks to 0 while y and z shrink only to 90% of randScale. For
                    // example, randScale 0.8 ends at (0, 0.72, 0.72).
                    float valEx = val * (randScale * 0.1f) + randScale*0.9f;
                    sprTrans.localScale = new UnityEngine.Vector3(val * randScale, valEx, valEx);

                },0f, 0.3f).SetDelay(0.15f).SetEase(Vals.Inst._curves._missMsgEndCurve).OnComplete(()
                => {
                    ui?.call_destroy();
                });
            });

            // The cell is attached to the target at once; both tweens run later.
            target.Add3DMsg(ui);
        }

        /// <summary>
        /// Each equipment slot type maps to a display label, and any value not listed returns an
        /// empty string.
        /// </summary>
        public static string toDesc(this eItemEquipType e)
        {
            string desc = "";
            switch (e)
            {
                case eItemEquipType.hand_one:
                    desc = "主手武器";
                    break;
                case eItemEquipType.hand_other:
                    desc = "副手武器";
                    break;
                case eItemEquipType.body:
                    desc = "铠甲";
                    break;
                case eItemEquipType.feet:
                    desc = "鞋子";
                    break;
                case eItemEquipType.head:
                    desc = "头盔";
                    break;
                case eItemEquipType.misc:
                    desc = "附件";
                    break;
                case eItemEquipType.hand_two:
                    desc = "双手武器";
                    break;
            }

            return desc;
        }

        //显示装备
        public static Game_Cell popItemDesc(this string itemStr, string fromState, Action onClose = null, bool isLockMode = false, int posId = 0, bool isKeepBook = false, Game_Role fromRole = null)
        {
            // toItemData splits the item string: element 0 is the prefab id and element 1 is the
            // saved-state string used by the equip branch.
            string[] itemData = itemStr.toItemData();
            Game_Item item = Game_Item.getPfb(itemData[0]);
            // An unknown prefab id returns null before any open window is closed.
            if (item == null)
            {
                return null;
            }

            // An open goods window is closed for every known item type.
            if (Glb<Ui_Desc_ItemGood>.hasInst)
            {
                Glb<Ui_Desc_ItemGood>.Inst.ui_destroy();
            }

            // Each branch plays the same pop sound and returns the new window as a Game_Cell.
            if (item.rType == eItemType.equip)
            {
                Ex.fmod_play("", Vals_Audio.Inst["onDescEquipPop"]);

                //先判断一些不需要保留的popbook界面
                if(!isKeepBook && Glb<Ui_Desc_ItemBook>.hasInst)
                {
                    // Unless isKeepBook is set, an open book window is closed, and any open rune
                    // window is closed along with it.
                    Glb<Ui_Desc_ItemBook>.Inst.ui_destroy();
                    if (Glb<Ui_Desc_ItemRune>.hasInst)
                    {
                        Glb<Ui_Desc_ItemRune>.Inst.ui_destroy();
                    }
                }


                // The saved state (level, quality and so on) is parsed from the second part of the
                // item string.
                Game_ItemEquip_Save saveData = Game_ItemEquip_Save.loadStr(itemData[1]);
                UnityEngine.GameObject pfbInstUi = null;

                // The prefab is chosen as follows: the shop variant from the shop state, otherwise
                // the smelt-end variant when onClose is supplied, otherwise the default.
                if (fromState == "shop")
                {
                    pfbInstUi = Vals.Inst._ui_refs._uiDesc_ItemEquip_Shop.loaded;
                }
                else
                {
                    if(onClose != null)
                    {
                        pfbInstUi = Vals.Inst._ui_refs._uiDesc_ItemEquip_SmeltEnd.loaded;
                    }
                    else
                    {
                        pfbInstUi = Vals.Inst._ui_refs._uiDesc_ItemEquip.loaded;
                    }
                }


                Ui_Desc_ItemEquip ui
                    = CommonCode.Glb.glbInst(pfbInstUi).GetComponent<Ui_Desc_ItemEquip>();
                // The original itemStr is passed through together with the parsed prefab and save
                // data.
                ui.init(itemStr, fromState, item as Game_ItemEquip, saveData, onClose: onClose, isLockMode: isLockMode, posId: posId, fromRole: fromRole);
                return ui;
            }
            else if (item.rType == eItemType.book)
            {
                Ex.fmod_play("", Vals_Audio.Inst["onDescEquipPop"]);

                UnityEngine.GameObject pfbInstUi = null;

                // The four handbook states and the shop state share the shop book prefab.
                if (fromState == "handbook" || fromState == "handbook_lock" || fromState == "handbook_seasonCoin" || fromState == "shop")
                {
                    pfbInstUi = Vals.Inst._ui_refs._uiDesc_ItemBook_Shop.loaded;
                }
                else
                {
                    pfbInstUi = Vals.Inst._ui_refs._uiDesc_ItemBook.loaded;
                }

                Ui_Desc_ItemBook ui
                    = CommonCode.Glb.glbInst(pfbInstUi).GetComponent<Ui_Desc_ItemBook>();
                // The book window is created first; the equip and rune windows are closed
                // afterwards.
                ui.init(itemStr, onClose, isLockMode, posId);

                //关闭装备和符文的信息界面
                if (Glb<Ui_Desc_ItemEquip>.hasInst)
                {
                    Glb<Ui_Desc_ItemEquip>.Inst.ui_destroy();
                }
                if (Glb<Ui_Desc_ItemRune>.hasInst)
                {
                    Glb<Ui_Desc_ItemRune>.Inst.ui_destroy();
                }
                return ui;
            }
            else
            {
                // Every other item type opens a rune window.
                Ex.fmod_play("", Vals_Audio.Inst["onDescEquipPop"]);

                //先判断一些不需要保留的popbook,popitem界面
                if (!isKeepBook && Glb<Ui_Desc_ItemBook>.hasInst)
                {
                    // Unless isKeepBook is set, an open book window and then an equip window are
                    // closed.
                    Glb<Ui_Desc_ItemBook>.Inst.ui_destroy();
                    if (Glb<Ui_Desc_ItemEquip>.hasInst)
                    {
                        Glb<Ui_Desc_ItemEquip>.Inst.ui_destroy();
                    }
                }

                UnityEngine.GameObject pfbInstUi = null;

                // Prefab selection follows the same shop / onClose / default order as the equip
                // branch.
                if (fromState == "shop")
                {
                    pfbInstUi = Vals.Inst._ui_refs._uiDesc_ItemRune_Shop.loaded;
                }
                else
                {
                    if (onClose != null)
                    {
                        pfbInstUi = Vals.Inst._ui_refs._uiDesc_ItemRune_SmeltEnd.loaded;
                    }
                    else
                    {
                        pfbInstUi = Vals.Inst._ui_refs._uiDesc_ItemRune.loaded;
                    }
                }

                Ui_Desc_ItemRune ui
                    = CommonCode.Glb.glbInst(pfbInstUi).GetComponent<Ui_Desc_ItemRune>();
                ui.init(itemStr, onClose, posId: posId, fromState: fromState);
                return ui;
            }
        }

        /// <summary>
        /// 显示物品信息
        /// </summary>
        public static Game_Cell popGoodDesc(this string itemStr, UnityEngine.Vector3 pos, Action onClose = null, int posId = 0)
        {
            // Goods windows close other windows through safeDestory on the GameObject, not through
            // ui_destroy.
            Ex.fmod_play("", Vals_Audio.Inst["onDescEquipPop"]);

            // The equip window is closed only when a book window was open.
            if (Glb<Ui_Desc_ItemBook>.hasInst)
            {
                Ex_GameObject.safeDestory(Glb<Ui_Desc_ItemBook>.Inst.gameObject);
                if (Glb<Ui_Desc_ItemEquip>.hasInst)
                {
                    Ex_GameObject.safeDestory(Glb<Ui_Desc_ItemEquip>.Inst.gameObject);
                }
            }

            UnityEngine.GameObject pfbInstUi = Vals.Inst._ui_refs._uiDesc_ItemGood.loaded;

            Ui_Desc_ItemGood ui
                = CommonCode.Glb.glbInst(pfbInstUi).GetComponent<Ui_Desc_ItemGood>();
            // pos is passed to init along with the item string.
            ui.init(itemStr, pos, onClose, posId);
            return ui;
        }

        //显示msgbox
        public static CommonCode.Game_Cell popMsgBox(this string title, string msg, string btnText = null, bool noCancelBtn = true,
            System.Action onOk = null, System.Action onCancel = null, int btnOkTime = 0,
            UnityEngine.TextAnchor alignment = UnityEngine.TextAnchor.UpperLeft,
            int mode = 1, System.Action onEscKey = null, bool isShowGoldGem = false)
        {
            // glbInstDel is called for both message-box prefabs first, so a new box replaces
            // either kind.
            CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiMsgBox.loaded);
            CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiMsgBox2.loaded);

            UnityEngine.GameObject go = null;
            // Only mode 2 selects the second prefab; any other value, including the default 1,
            // uses the first.
            if (mode == 2)
            {
                CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiMsgBox2.loaded);
                go = CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiMsgBox2.loaded);
            }
            else
            {
                CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiMsgBox.loaded);
                go = CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiMsgBox.loaded);
            }

            Ui_MsgBox ui = go.GetComponent<Ui_MsgBox>();
            // onEscKey and isShowGoldGem are forwarded; alignment sets the text anchor.
            ui.init(title, msg, btnText, noCancelBtn,
                onOk, onCancel, btnOkTime, alignment,
                onEscKey, isShowGoldGem);
            return ui;
        }

        /// <summary>
        /// This overload adds a title color, passes null for the Esc handler and returns nothing.
        /// </summary>
        public static void popMsgBox(this string title, string msg, UnityEngine.Color titleColor, string btnText = null, bool noCancelBtn = true,
            System.Action onOk = null, System.Action onCancel = null, int btnOkTime = 0,
            UnityEngine.TextAnchor alignment = UnityEngine.TextAnchor.UpperLeft,
            int mode = 1, bool isShowGoldGem = false)
        {
            CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiMsgBox.loaded);
            CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiMsgBox2.loaded);

            UnityEngine.GameObject go = null;
            if (mode == 2)
            {
                go = CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiMsgBox2.loaded);
            }
            else
            {
                go = CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiMsgBox.loaded);
            }

            go.GetComponent<Ui_MsgBox>().init(title, msg, titleColor, btnText, noCancelBtn,
                onOk, onCancel, btnOkTime, alignment,
                null, isShowGoldGem);
        }

        public static void popMsgBox_TimeLeft(this string title, string msg,
            long timeOut, System.Action onTimeOut = null,
             string btnText = null, bool noCancelBtn = true,
            System.Action onOk = null, System.Action onCancel = null)
        {
            CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiMsgBox_TimeLeft.loaded);
            // Only the timed prefab is cleared here, so a regular message box may stay open beside
            // it.
            CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiMsgBox_TimeLeft.loaded).GetComponent<Ui_MsgBox_TimeLeft>()
                .init(title, msg, timeOut, btnText, noCancelBtn, onTimeOut, onOk, onCancel);
        }

        public static void popInfo(this string title, string msg, Transform trans, Color titleColor)
        {
            CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiPopInfo.loaded);
            // Each call clears the info prefab before creating a new one, so only one info popup
            // exists at a time.
            CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiPopInfo.loaded).GetComponent<Ui_PopInfo>().init(title, msg, trans, titleColor);
        }

        public static void closePopInfo()
        {
            CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiPopInfo.loaded);
        }

        /// <summary>
        /// Only the first message-box prefab, the timed box and the info popup are cleared.
        /// </summary>
        public static void closeMsgBox()
        {
            CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiMsgBox.loaded);
            CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiMsgBox_TimeLeft.loaded);
            closePopInfo();
        }

        public static void popMsgBoxS1UseItem(this string name, string desc, bool isOkBtn = false, Action onOk = null, Action onCancel = null)
        {
            // The season item box follows the same clear-then-create pattern, using prefab refs
            // from Vals_Season.
            CommonCode.Glb.glbInstDel(Vals_Season.Inst._uiMsgBox_S1UseItem.loaded);
            CommonCode.Glb.glbInst(Vals_Season.Inst._uiMsgBox_S1UseItem.loaded).GetComponent<Season1.UseItemMsgBox>()
                .Init(name, desc, isOkBtn, onOk, onCancel);
        }

        public static void closeMsgBoxS1UseItem()
        {
            CommonCode.Glb.glbInstDel(Vals_Season.Inst._uiMsgBox_S1UseItem.loaded);
        }

        /// <summary>
        /// 显示获得成就礼品盒
        /// </summary>
        /// <param name="title"></param>
        /// <param name="btnText"></param>
        /// <param name="giftList"></param>
        /// <param name="onOk"></param>
        /// <param name="showDropEffect"></param>
        public static void popGiftBox(string title, string btnText, List<string[]> giftList, System.Action onOk = null, bool showDropEffect = true)
        {
            // An empty gift list calls onOk at once and shows nothing.
            if (giftList.Count < 1)
            {
                onOk?.Invoke();
                return;
            }

            CommonCode.Glb.glbInstDel(Vals.Inst._ui_refs._uiGiftBox.loaded);
            CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiGiftBox.loaded).GetComponent<Ui_GiftBox>()
                .init(title, btnText, giftList, onOk, showDropEffect);
        }

        public static Game_Role getRole_closest(this UnityEngine.Vector3 pos, eLayer team, float searchDis = 10000f,
            HashSet<Game_Role> skipRoles = null, Func<Game_Role, bool> defConditionFunc = null, Func<Game_Role, bool> exConditionFunc = null,
            Func<Game_Role, Game_Role, bool> cmpFunc = null)
        {
            // team_0 selects rTeam_0; any other layer value selects rTeam_1.
            System.Collections.Generic.HashSet<Game_Role> sourcArr = team == eLayer.team_0 ? GameRolesManager.rTeam_0 : GameRolesManager.rTeam_1;

            // Distances are compared squared on the x/z plane. For example, searchDis 10 admits
            // roles up to 100 squared units away.
            float sqrDis = searchDis * searchDis;
            Game_Role target = null;
            float closest = float.MaxValue;

            //在范围内，且未死亡，且未屏蔽
            foreach (Game_Role item in sourcArr)
            {
                if (item == null || !item.rIsAlive)
                {
                    continue;
                }

                if (skipRoles != null && skipRoles.Contains(item))
                {
                    continue;
                }

                if (defConditionFunc != null && !defConditionFunc.Invoke(item))
                {
                    continue;
                }

                if (exConditionFunc != null && !exConditionFunc.Invoke(item))
                {
                    continue;
                }

                // Height is ignored, so roles above or below pos count by horizontal distance
                // only.
                var pos1 = item.rTrans.position - pos;
                pos1.y = 0;
                float curDis = pos1.sqrMagnitude;
                if (curDis > sqrDis)
                {
                    continue;
                }

                // The first candidate is always taken by distance. When cmpFunc is given, a later
                // candidate replaces the target whenever cmpFunc(target, item) returns true,
                // whatever its distance. Without cmpFunc the nearest wins: roles at 3 and 2 units
                // give 9 versus 4, so the second is chosen.
                if (target == null || cmpFunc == null)
                {
                    //没有比较项目的时候 拿最接近的
                    if (curDis < closest)
                    {
                        target = item;
                        closest = curDis;
                    }
                }
                else
                {
                    // closest is not updated on this path, so after the first pick only cmpFunc
                    // decides.
                    if (cmpFunc(target, item))
                    {
                        target = item;
                    }
                }
            }

            return target;
        }

        /// <summary>
        /// This is a scratch list of (squared distance, role) pairs kept in ascending order by
        /// getRoles_closest. It is cleared at the start of each call.
        /// </summary>
        private static LinkedList<KeyValuePair<float, Game_Role>> _resList = new LinkedList<KeyValuePair<float, Game_Role>>();

        /// <summary>
        /// Squared distances kept in step with _checkRoles when addOne sorts results.
        /// </summary>
        private static List<float> _lenList = new List<float>();
        /// <summary>
        /// This shared result buffer is cleared at the start of each area query and filled by them
        /// and by addOne.
        /// </summary>
        private static List<Game_Role> _checkRoles = new List<Game_Role>();
        /// <summary>
        /// This holds the position of the role being tested in the forward queries; it is
        /// overwritten for each role.
        /// </summary>
        private static Vector3 _checkPoin = new Vector3();
        /// <summary>
        /// This caches the smallest experience any equipped, non-maxed item needs for its next
        /// level; int.MaxValue means none. It starts at 0 until refreshEquipNeedExp runs.
        /// </summary>
        private static int _equipUpgExp = 0;

        /// <summary>
        /// 获得面对的场景中的角色
        /// </summary>
        static public List<Game_Role> getRoles_closest(this UnityEngine.Vector3 pos, eLayer team, float searchDis = 10000f, Func<Game_Role, bool> condtionFunc = null)
        {
            // The shared list is cleared first, so results from an earlier call are lost.
            _resList.Clear();

            System.Collections.Generic.HashSet<Game_Role> sourcArr = team == eLayer.team_0 ? GameRolesManager.rTeam_0 : GameRolesManager.rTeam_1;

            float sqrDis = searchDis * searchDis;

            foreach (Game_Role item in sourcArr)
            {
                // Unlike getRole_closest, stealthed roles are also excluded.
                if (item == null || !item.rIsAlive || item.rwStealth)
                {
                    continue;
                }

                if (condtionFunc != null && !condtionFunc(item))
                {
                    continue;
                }

                var pos1 = item.rTrans.position - pos;
                pos1.y = 0;
                float curDis = pos1.sqrMagnitude;
                if (curDis > sqrDis)
                {
                    continue;
                }

                // This is an insertion sort by squared distance. Because the comparison is strict,
                // equal distances keep their enumeration order.
                bool inserted = false;
                for (var node = _resList.First; node != null; node = node.Next)
                {
                    if (curDis < node.Value.Key)
                    {
                        _resList.AddBefore(node, new KeyValuePair<float, Game_Role>(curDis, item));
                        inserted = true;
                        break;
                    }
                }

                if (!inserted)
                {
                    _resList.AddLast(new KeyValuePair<float, Game_Role>(curDis, item));
                }
            }

            // A new list is built, so the caller may keep it after the shared scratch list is
            // reused.
            List<Game_Role> list = new List<Game_Role>();

            foreach (var data in _resList)
            {
                list.Add(data.Value);
            }

            return list;
        }
        /// <summary>
        /// 检查与dir的夹角，在checkAngle内返回值为true
        /// </summary>
        /// <returns>The angle between.</returns>
        /// <param name="origin">Origin.</param>
        /// <param name="target">Target.</param>
        /// <param name="dir">Dir.</param>
        /// <param name="checkAngle">Check angle.</param>
        public static bool CheckAngleBetween(this UnityEngine.Vector3 origin, Game_Role target, UnityEngine.Vector3 dir, float checkAngle)
        {
            // The direction to the target is flattened and normalized; dir is used as given.
            var target2me = target.rTrans.position - origin;
            target2me.y = 0;
            target2me.Normalize();

            // Vector3.Angle returns degrees in 0..180. If the target sits at the origin
            // horizontally, the zero vector yields 0, which passes for any positive checkAngle.
            float angle = UnityEngine.Vector3.Angle(target2me, dir);

            return angle < checkAngle;

        }

        /// <summary>
        /// 指定与水平面25度值球形区域
        /// </summary>
        /// <returns>The area directly y.</returns>
        /// <param name="origin">Origin.</param>
        /// <param name="height">Height 与水平面夹角25度的值（此值相当于0.466307658155222）,大于此值 返回false.</param>
        /// <param name="team">检测团队.</param>
        /// <param name="considerEnemySize">Consider enemy size.把敌人的碰撞体半径也算入半径中.</param>
        public static Game_Role[] CheckAreaDirY(this UnityEngine.Vector3 origin, float radius, float height, eLayer team, bool considerEnemySize = true)
        {
            // The shared buffer is cleared; every return copies it with ToArray, so later queries
            // do not change returned arrays.
            _checkRoles.Clear();

            // A non-positive radius, or a layer other than the two teams, returns an empty array.
            if (radius <= 0)
            {
                return _checkRoles.ToArray();
            }

            if (team != eLayer.team_0 && team != eLayer.team_1)
            {
                return _checkRoles.ToArray();
            }

            // Only null entries and missing transforms are skipped here; life state is not
            // checked.
            var sourcArr = team == eLayer.team_0 ? GameRolesManager.rTeam_0 : GameRolesManager.rTeam_1;
            UnityEngine.Vector3 originGround = origin;
            originGround.y = 0;
            float usingRadius = radius;
            foreach (var item in sourcArr)
            {
                if (item == null)
                {
                    continue;
                }

                if (considerEnemySize)
                {
                    // Adding the role's collider size widens the radius for each role. When
                    // considerEnemySize is false, usingRadius stays at radius.
                    usingRadius = radius + item.rMisc._colSize;
                }

                if (item.rTrans == null)
                {
                    continue;
                }

                UnityEngine.Vector3 targetPos = item.rTrans.position;
                // The vertical offset is divided by radius, not by usingRadius, and the band is
                // widened by usingRadius. For example, radius 2, colSize 0.5 and height 0.466
                // accept a role 3 units up: h = 1.5 is within 2.966.
                float h = (targetPos.y - origin.y) / radius;
                if (h > height + usingRadius || h < -height - usingRadius)
                {
                    continue;
                }

                // The horizontal check compares squared x/z distance strictly below usingRadius
                // squared.
                targetPos.y = 0;
                var sqrLength = (originGround - targetPos).sqrMagnitude;

                if (sqrLength < usingRadius * usingRadius)
                {
                    _checkRoles.Add(item);
                }
            }

            return _checkRoles.ToArray();
        }

        /// <summary>
        /// 指定与水平面25度值球形区域 无分配 返回目标列表
        /// </summary>
        /// <param name="list">命中角色列表</param>
        /// <param name="radius">区域半径</param>
        /// <param name="height">Height 与水平面夹角25度的值（此值相当于0.466307658155222）,大于此值 返回false.</param>
        /// <param name="team">检测团队</param>
        /// <param name="considerEnemySize">Consider enemy size.把敌人的碰撞体半径也算入半径中.</param>
        public static void CheckAreaDirYNonAlloc(this UnityEngine.Vector3 origin, ref List<Game_Role> list, float radius, float height, eLayer team, bool considerEnemySize = true)
        {
            // The caller's list is reused when present, or created through ref when null; either
            // way it ends up holding only this call's hits.
            if (null == list)
                list = new List<Game_Role>();
            else
                list.Clear();
            // The shared buffer is still used as scratch, so any order it held from an earlier
            // query is lost.
            _checkRoles.Clear();

            if (radius <= 0)
            {
                return;
            }

            if (team != eLayer.team_0 && team != eLayer.team_1)
            {
                return;
            }

            var sourcArr = team == eLayer.team_0 ? GameRolesManager.rTeam_0 : GameRolesManager.rTeam_1;
            UnityEngine.Vector3 originGround = origin;
            originGround.y = 0;
            float usingRadius = radius;
            foreach (var item in sourcArr)
            {
                if (item == null)
                {
                    continue;
                }

                if (considerEnemySize)
                {
                    usingRadius = radius + item.rMisc._colSize;
                }

                if (item.rTrans == null)
                {
                    continue;
                }

                UnityEngine.Vector3 targetPos = item.rTrans.position;
                float h = (targetPos.y - origin.y) / radius;
                if (h > height + usingRadius || h < -height - usingRadius)
                {
                    continue;
                }

                targetPos.y = 0;
                var sqrLength = (originGround - targetPos).sqrMagnitude;

                if (sqrLength < usingRadius * usingRadius)
                {
                    _checkRoles.Add(item);
                }
            }

            // Hits are copied into the caller's list; an early return leaves that list empty.
            list.AddRange(_checkRoles);
        }

        /// <summary>
        /// This appends a hit to _checkRoles. With needOrder it also appends the length to _lenList
        /// and runs one backward pass of adjacent swaps, so the new entry sinks toward the front.
        /// </summary>
        private static void addOne(Game_Role one, float len, bool needOrder)
        {
            if (needOrder)
            {
                _lenList.Add(len);
                _checkRoles.Add(one);
                //cmp
                for (int i = _lenList.Count - 2; i >= 0; --i)
                {
                    // A swap needs the earlier length to exceed the later one by more than 1. For
                    // example, adding 2 to [4, 9] gives [2, 4, 9], but adding 3.5 to [4] leaves
                    // [4, 3.5] because the gap is within the tolerance.
                    if (_lenList[i] > _lenList[i + 1] + 1)
                    {
                        //swap role
                        var tmp = _checkRoles[i];
                        _checkRoles[i] = _checkRoles[i + 1];
                        _checkRoles[i + 1] = tmp;

                        //swap len
                        var len1 = _lenList[i];
                        _lenList[i] = _lenList[i + 1];
                        _lenList[i + 1] = len1;
                    }
                }
            }
            else
            {
                _checkRoles.Add(one);
            }
        }

        /// <summary>
        /// 指定前方参数
        /// </summary>
        /// <returns>The forward.</returns>
        /// <param name="startPos">起始点</param>
        /// <param name="forward">方向</param>
        /// <param name="maxDistance">最大距离</param>
        /// <param name="team">检测团队类型</param>
        /// <param name="radius">半径</param>
        /// <param name="needOrder">是否需要距离顺序</param>
        public static Game_Role[] CheckAreaForward(this UnityEngine.Vector3 startPos, float radius, UnityEngine.Vector3 forward, float maxDistance, eLayer team, bool considerEnemySize = true, bool needOrder = false)
        {
            _checkRoles.Clear();

            if (radius <= 0)
            {
                return _checkRoles.ToArray();
            }


            if (team != eLayer.team_0 && team != eLayer.team_1)
            {
                return _checkRoles.ToArray();
            }
            // _lenList is cleared only after the early returns; those returns produce no ordered
            // entries.
            _lenList.Clear();

            System.Collections.Generic.HashSet<Game_Role> sourcArr = team == eLayer.team_0
                ? GameRolesManager.rTeam_0 : GameRolesManager.rTeam_1;

            // end is the far end of the swept segment. The line test below gives a true
            // perpendicular distance only when forward has unit length.
            var end = startPos + forward * maxDistance;
            float maxAddRadiusLen = (maxDistance + radius);
            float minEnemyRedius = radius;
            float sqrWall, closest, closest2;
            float distance = minEnemyRedius * 4;
            UnityEngine.Vector3 cross, posxz;
            foreach (var item in sourcArr)
            {
                if (item == null)
                {
                    continue;
                }

                var target = item.rTrans.position;
                _checkPoin = target;
                var posy = target - startPos;
                posxz = posy;
                posxz.y = 0;

                // As a quick reject, any role farther horizontally than maxDistance plus radius
                // (plus its collider size) is dropped.
                if (posxz.magnitude > maxAddRadiusLen + (considerEnemySize ? item.rMisc._colSize : 0))
                {
                    continue;
                }

                if (considerEnemySize)
                {
                    minEnemyRedius = radius + item.rMisc._colSize;
                }

                sqrWall = minEnemyRedius * minEnemyRedius;
                // This is the vertical tolerance, with a minimum of 3. For example, radius 1,
                // colSize 0.5 and stateHeight 2 give 4 + 3 + 2 = 9.
                distance = radius * 4 + minEnemyRedius * 2 + item.rMisc._stateHeight;// 目标角色碰撞面积与技能显示面积的和
                distance = CommonCode.Ex.max(distance, 3);

                // Height differences inside the tolerance are ignored, so the role is tested as if
                // level with the start.
                if (posy.y < distance && posy.y > -distance)
                {
                    posy.y = 0;
                }

                // closest is the squared distance from the start; it is also the sort key for
                // every kind of hit below.
                closest = posy.sqrMagnitude;

                //先测试技能起点
                if (closest <= sqrWall)
                {
                    addOne(item, closest, needOrder);
                    continue;
                }

                // The same height flattening is applied to the offset from the far end.
                posy = _checkPoin - end;
                if (posy.y < distance && posy.y > -distance)
                {
                    posy.y = 0;
                }

                //再测试技能最大释放距离终点
                closest2 = posy.sqrMagnitude;
                if (closest2 <= sqrWall)
                {
                    // Even a hit near the far end is ordered by its distance from the start.
                    addOne(item, closest, needOrder);
                    continue;
                }

                // A role farther than maxDistance from both ends cannot lie beside the segment and
                // is skipped.
                float maxSqrAddRadiusLen = maxDistance * maxDistance;
                if (closest > maxSqrAddRadiusLen && closest2 > maxSqrAddRadiusLen)
                {
                    continue;
                }

                //最后测试中线
                var start2Target = _checkPoin - startPos;
                if (start2Target.y < distance && start2Target.y > -distance)
                {
                    start2Target.y = 0;
                }

                // The cross product with the segment, divided by its length, gives the distance
                // from the line. For example, start (0,0,0), forward (1,0,0), maxDistance 10 and
                // target (5,0,1) give cross (0,10,0) divided by 10, squared 1, which is within a
                // sqrWall of 2.25.
                cross = UnityEngine.Vector3.Cross(start2Target, end - startPos) / maxDistance;
                if (cross.sqrMagnitude <= sqrWall)
                {
                    addOne(item, closest, needOrder);
                }
            }

            // The array is a copy, so the next query may clear _checkRoles safely.
            return _checkRoles.ToArray();
        }

        /// <summary>
        /// 指定前方参数 无分配
        /// </summary>
        /// <param name="startPos">起始点</param>
        /// <param name="radius">半径</param>
        /// <param name="forward">方向</param>
        /// <param name="maxDistance">最大距离</param>
        /// <param name="team">队伍</param>
        /// <param name="considerEnemySize">把敌人的碰撞体半径也算入半径中</param>
        /// <param name="needOrder">是否需要距离顺序</param>
        public static void CheckAreaForwardNonAlloc(this UnityEngine.Vector3 startPos, ref List<Game_Role> result,
            float radius, UnityEngine.Vector3 forward, float maxDistance, eLayer team, bool considerEnemySize = true, bool needOrder = false)
        {
            // This is the same capsule test as CheckAreaForward, but it writes into the caller's
            // list, which is created through ref when null.
            if (null == result)
                result = new List<Game_Role>();
            else
                result.Clear();

            _checkRoles.Clear();

            if (radius <= 0)
            {
                return;
            }


            if (team != eLayer.team_0 && team != eLayer.team_1)
            {
                return;
            }
            _lenList.Clear();

            System.Collections.Generic.HashSet<Game_Role> sourcArr = team == eLayer.team_0
                ? GameRolesManager.rTeam_0 : GameRolesManager.rTeam_1;

            var end = startPos + forward * maxDistance;
            float maxAddRadiusLen = (maxDistance + radius);
            float minEnemyRedius = radius;
            float sqrWall, closest, closest2;
            float distance = minEnemyRedius * 4;
            UnityEngine.Vector3 cross, posxz;
            foreach (var item in sourcArr)
            {
                if (item == null)
                {
                    continue;
                }

                var target = item.rTrans.position;
                _checkPoin = target;
                var posy = target - startPos;
                posxz = posy;
                posxz.y = 0;

                if (posxz.magnitude > maxAddRadiusLen + (considerEnemySize ? item.rMisc._colSize : 0))
                {
                    continue;
                }

                if (considerEnemySize)
                {
                    minEnemyRedius = radius + item.rMisc._colSize;
                }

                sqrWall = minEnemyRedius * minEnemyRedius;
                distance = radius * 4 + minEnemyRedius * 2 + item.rMisc._stateHeight;// 目标角色碰撞面积与技能显示面积的和
                distance = CommonCode.Ex.max(distance, 3);

                if (posy.y < distance && posy.y > -distance)
                {
                    posy.y = 0;
                }

                closest = posy.sqrMagnitude;

                //先测试技能起点
                if (closest <= sqrWall)
                {
                    addOne(item, closest, needOrder);
                    continue;
                }

                posy = _checkPoin - end;
                if (posy.y < distance && posy.y > -distance)
                {
                    posy.y = 0;
                }

                //再测试技能最大释放距离终点
                closest2 = posy.sqrMagnitude;
                if (closest2 <= sqrWall)
                {
                    addOne(item, closest, needOrder);
                    continue;
                }

                float maxSqrAddRadiusLen = maxDistance * maxDistance;
                if (closest > maxSqrAddRadiusLen && closest2 > maxSqrAddRadiusLen)
                {
                    continue;
                }

                //最后测试中线
                var start2Target = _checkPoin - startPos;
                if (start2Target.y < distance && start2Target.y > -distance)
                {
                    start2Target.y = 0;
                }

                cross = UnityEngine.Vector3.Cross(start2Target, end - startPos) / maxDistance;
                if (cross.sqrMagnitude <= sqrWall)
                {
                    addOne(item, closest, needOrder);
                }
            }

            // The caller's list receives the hits in the order addOne left them.
            result.AddRange(_checkRoles);
        }

        /// <summary>
        /// 检测所有指定半径内幽灵召唤物
        /// </summary>
        /// <param name="role"></param>
        /// <param name="radius"></param>
        /// <param name="act"></param>
        public static void checkUndeadSummoned(this Game_Role role, float radius, Action<List<Game_Role>> act)
        {
            // Nothing happens, and act is not called, for a null or dead role.
            if (role == null || !role.rIsAlive)
            {
                return;
            }

            List<Game_Role> list = new List<Game_Role>();

            // Only the caller's own team is searched, so summons on the other team are not found.
            var team = role.getSelfTeam();
            foreach (Game_Role summoned in team)
            {
                if (summoned == null || !summoned.rIsAlive || summoned == role
                    || summoned.rwSummoner != role || summoned.rMisc._roleType == eRoleType.trap)
                {
                    continue;
                }
                var my = summoned.rTrans.position;
                var summoner = role.rTrans.position;
                var offset = my - summoner;
                offset.y = 0;
                var sqrMagnitude = offset.sqrMagnitude;
                // The test uses squared horizontal distance; for example, radius 3 admits summons
                // within 9 squared units.
                var checkRadius = radius * radius;
                if (sqrMagnitude > checkRadius)
                    continue;

                list.Add(summoned);
            }

            // act is called even when no summon qualifies, and it receives a new, possibly empty
            // list.
            act(list);
        }

        /// <summary>
        /// 检测是否靠近壁垒或被占用
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static bool checkStandPosValid(this UnityEngine.Vector3 pos)
        {
            Game_TileMap_Grid grid = Game_TileMap.getStandGrid(pos);

            // A missing grid, or an occupant other than Const._objTemp, makes the point invalid; a
            // _objTemp occupant is treated as free.
            if (grid == null || (grid.isBlocked() && grid.rwObj != Const._objTemp))
                return false;

            // Cells on invisible maps are rejected as well.
            if (grid.rMap != null && !grid.rMap.rIsVisible)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 地图被占据的时候 玩家无法移动 只有怪物会踩到玩家
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public static bool checkPosCanMove(this UnityEngine.Vector3 pos)
        {
            // These are the same three conditions as checkStandPosValid, checked with visibility
            // before occupancy.
            Game_TileMap_Grid grid = Game_TileMap.getStandGrid(pos);

            if (grid == null)
                return false;

            if (grid.rMap != null && !grid.rMap.rIsVisible)
            {
                return false;
            }

            if (grid.isBlocked() && grid.rwObj != Const._objTemp)
                return false;

            return true;
        }

        /// <summary>
        /// 闪烁寻找下一个跳跃点
        /// </summary>
        public static UnityEngine.Vector3 findNextJumpPos(this Game_Role role, UnityEngine.Vector3 startPos, UnityEngine.Vector3 endPos, UnityEngine.Vector3 targetPos, float jumpLen)
        {
            Game_TileMap_Grid grid = Game_TileMap.getStandGrid(startPos);
            Game_TileMap_Grid end = Game_TileMap.getStandGrid(targetPos);
            //通过寻路获取闪烁路线
            RecycleLinkedList<Ai_Node> pathList;
            // When the role has the passObjBlock property, the path ignores object blockers.
            if (role.getFData(false).getPropBool(eRolePropType.passObjBlock))
            {
                pathList = Ai_Generic.findPath(grid, end,
                    Game_TileMap_Grid.isBlocked);   //技能不判断物件阻挡
            }
            else
            {
                pathList = Ai_Generic.findPath(grid, end,
                    Game_TileMap_Grid.isBlocked_withObj);
            }

            var nextPos = startPos;

            // The jump length is squared so it can be compared with squared distances.
            float maxLen = jumpLen * jumpLen;
            if (pathList != null && pathList.Count > 0)
            {
                Game_TileMap_Grid first = pathList.First.Value as Game_TileMap_Grid;
                CommonCode.Ex.log(string.Format("第一个节点： {0} / {1}", first.rCenterPos, startPos));
                // Path nodes are consumed from the front while their centers lie within jumpLen of
                // startPos. The walk stops at the first node beyond reach, even if later nodes
                // come back closer.
                while (first != null && (first.rCenterPos - startPos).sqrMagnitude <= maxLen)
                {
                    nextPos = first.rCenterPos;
                    pathList.RemoveFirst();
                    // Consumed nodes are removed from the recycled list.
                    first = pathList.Count > 0 ? (pathList.First.Value as Game_TileMap_Grid) : null;
                }
            }

            //如果是目的地更近，则选用目的地
            if ((nextPos - startPos).sqrMagnitude > (endPos - startPos).sqrMagnitude)
            {
                // Whichever of the reached node and endPos lies farther from startPos is returned,
                // and a tie goes to endPos. With an empty path, nextPos equals startPos, so endPos
                // is returned.
                return nextPos;
            }

            return endPos;
        }

        /// <summary>
        /// 寻找直线上的第一个被占据的地点，或者停在endPos前一个
        /// </summary>
        public static UnityEngine.Vector3 findLineBlockedPos(this UnityEngine.Vector3 startPos, UnityEngine.Vector3 endPos, float fragLen = 1f)
        {
            // The direction is flattened and scaled to fragLen, so steps move on the x/z plane and
            // the terrain supplies each step's height.
            UnityEngine.Vector3 dir = endPos - startPos;
            dir.y = 0;
            float len = dir.magnitude;
            dir = dir.normalized * fragLen;
            // The step count is truncated. For example, length 3.5 with fragLen 1 samples at 1, 2
            // and 3, and endPos itself is checked afterward.
            int num = (int)(len / fragLen);
            UnityEngine.Vector3 temp = startPos;
            UnityEngine.Vector3 final = startPos;
            for (int i = 0; i < num; i++)
            {
                temp += dir;
                temp = temp.fitOnTerrain();
                // On the first blocked sample the last clear one is returned; a block on the very
                // first step returns startPos.
                if (Game_TileMap.getStandGrid(temp).isBlocked())
                {
                    return final;
                }

                final = temp;
            }

            // Even when all samples are clear, a blocked endPos returns the last clear sample
            // instead.
            if (Game_TileMap.getStandGrid(endPos).isBlocked())
            {
                return final;
            }

            return endPos;
        }

        public static UnityEngine.Vector3 findMovePos(this UnityEngine.Vector3 startPos, UnityEngine.Vector3 endPos, float fragLen = 1f)
        {
            // This walks the same fixed-length samples as findLineBlockedPos, but returns the
            // first usable point instead of the last clear one.
            UnityEngine.Vector3 dir = endPos - startPos;
            dir.y = 0;
            float len = dir.magnitude;
            dir = dir.normalized * fragLen;
            int num = (int)(len / fragLen);
            UnityEngine.Vector3 temp = startPos;
            for (int i = 0; i < num; i++)
            {
                temp += dir;
                temp = temp.fitOnTerrain();
                Game_TileMap_Grid grid = Game_TileMap.getStandGrid(temp);
                // A sample is usable when its grid exists, is unblocked and belongs to an active
                // map or to no map.
                if (grid != null && !grid.isBlocked())
                {
                    if (grid.rMap != null)
                    {
                        if (grid.rMap.rIsActive)
                        {
                            return temp;
                        }
                    }
                    else
                    {
                        return temp;
                    }
                }
            }

            // If no sample qualifies, endPos is returned unchecked.
            return endPos;
        }

        //检查角色升级
        public static void checkPlayerUpgrade(bool isPlayFx)
        {
            // Role levels come first. The weapon is levelled only once the role level is full, and
            // at most one level is applied per call.
            if (!Game_SaveLoad.rIsRoleLvFull)
            {
                // The role table is indexed by current level minus one, and the weapon table by
                // the current weapon level.
                int exp = Vals.Inst.getPlayerUpgradeExp(Game_SaveLoad.rwRoleLv - 1);
                if (Game_SaveLoad.rwExp < exp) return;

                // Only the threshold is subtracted, so any surplus carries over toward the next
                // level.
                Game_SaveLoad.rwExp -= exp;
                Game_SaveLoad.rwRoleLv++;

                sendYbEventStatistics("userLv", Game_SaveLoad.rwRoleLv);
                Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.RoleLv, 1);
                // The role experience is emptied on reaching the cap, so leftover experience does
                // not linger.
                if (Game_SaveLoad.rIsRoleLvFull)
                {
                    Game_SaveLoad.EmptyRoleExp();
                }
            }
            else if (!Game_SaveLoad.rIsWeaponLvFull(Game_SaveLoad.rMainEquipType))
            {
                // The check reads rWeaponExp for the main equip type, while the subtraction below
                // goes through rwCurWeaponExp.
                int exp = Vals.Inst.getWeaponUpgradeExp(Game_SaveLoad.rwCurWeaponLv);
                if (Game_SaveLoad.rWeaponExp(Game_SaveLoad.rMainEquipType) < exp) return;

                Game_SaveLoad.rwCurWeaponExp -= exp;
                Game_SaveLoad.rwCurWeaponLv += 1;

                exp = Vals.Inst.getWeaponUpgradeExp(Game_SaveLoad.rwCurWeaponLv);
                // At the weapon cap, the main weapon type's experience is set to 0.
                if (Game_SaveLoad.rIsWeaponLvFull(Game_SaveLoad.rMainEquipType))
                {
                    Game_SaveLoad.wWeaponExp(Game_SaveLoad.rMainEquipType, 0);
                }
            }

            // This block is reached after a level-up, or directly when both role and weapon are
            // already at their caps.
            if (isPlayFx)
            {
                //播放升级特效
                Game_Role role = Game_Level.rwInst.rPlayer;
                if (role == null || !role.rIsAlive)
                    return;

                // If a child named after the level-up effect resource already exists, nothing is
                // spawned, so effects do not stack.
                if (role.transform.Find(Vals.Inst._fxLvUp.rResName) != null)
                    return;

                global::UnityEngine.Object.Instantiate(
                    Vals.Inst._fxLvUp.loaded,
                    role.rTrans.position,
                    UnityEngine.Quaternion.identity
                    ).transform.SetParent(role.rTrans);

                // The sound is deferred 0.01 s through delayCallLite.
                CommonCode.Ex.delayCallLite(0.01f, () => {
                    Ex.fmod_play("", Vals_Audio.Inst["onPlayerLvUp"]);
                });
            }
        }

        //检查角色升级 - lite版本： 直接拿经验加上去
        public static void checkPlayerUpgrade()
        {
            // The levelling branch is chosen the same way as above, but every level the stored
            // experience allows is applied.
            if (!Game_SaveLoad.rIsRoleLvFull)
            {
                int exp = Vals.Inst.getPlayerUpgradeExp(Game_SaveLoad.rwRoleLv - 1);

                if (Game_SaveLoad.rwExp < exp) return;

                // Each pass reads the threshold for the current level and then applies at most one
                // level. The loop condition compares what is left against that pre-level
                // threshold. With thresholds 100 and 120 and 250 exp: pass one leaves 150 ≥ 100,
                // and pass two leaves 30 < 120, so it stops.
                do
                {
                    exp = Vals.Inst.getPlayerUpgradeExp(Game_SaveLoad.rwRoleLv - 1);
                    checkPlayerUpgrade(false);
                } while (Game_SaveLoad.rwExp >= exp);
            }
            else if (!Game_SaveLoad.rIsWeaponLvFull(Game_SaveLoad.rMainEquipType))
            {
                int exp = Vals.Inst.getWeaponUpgradeExp(Game_SaveLoad.rwCurWeaponLv);

                if (Game_SaveLoad.rWeaponExp(Game_SaveLoad.rMainEquipType) < exp) return;

                do
                {
                    exp = Vals.Inst.getWeaponUpgradeExp(Game_SaveLoad.rwCurWeaponLv);
                    checkPlayerUpgrade(false);
                } while (Game_SaveLoad.rwCurWeaponExp >= exp);
            }
            else
            {
                // With both caps reached, the method returns without any effect.
                return;
            }

            //播放升级特效
            Game_Role role = Game_Level.rwInst.rPlayer;
            if (role == null || !role.rIsAlive)
                return;

            role.setLv(0, 0, 0f, 0f);

            // Unlike the parameterised version, this one does not check for an existing effect
            // before spawning.
            global::UnityEngine.Object.Instantiate(
                Vals.Inst._fxLvUp.loaded,
                role.rTrans.position,
                UnityEngine.Quaternion.identity
                ).transform.SetParent(role.rTrans);

            CommonCode.Ex.delayCallLite(0.01f, () => {
                Ex.fmod_play("", Vals_Audio.Inst["onPlayerLvUp"]);
            });
        }


        public static void refreshEquipNeedExp()
        {
            // The cache is reset to int.MaxValue, which stays as the result if no equipped item
            // can still level.
            _equipUpgExp = int.MaxValue;
            object[] rEquips = Game_SaveLoad.rEquips;
            for (int index = 0; index < rEquips.Length; index++)
            {
                string equipStr = rEquips[index] as string;
                if (!CommonCode.Ex.isNull(equipStr))
                {
                    string[] data = equipStr.toItemData();

                    // A two-handed weapon in slot 1 is skipped so that it is not counted there.
                    if ((Game_Item.getPfb(data[0]) as Game_ItemEquip).rEquipType == eItemEquipType.hand_two && 1 == index)
                        continue;

                    Game_ItemEquip_Save equip_Save = Game_ItemEquip_Save.loadStr(data[1]);
                    int lvMax = Vals.getItemLvMax(equip_Save._quality);
                    if (equip_Save._lv < lvMax)
                    {
                        // Element 3 of the upgrade info for a gain of 0 is read as the experience
                        // needed, with int.MaxValue when it is missing, and the minimum over all
                        // items is kept.
                        _equipUpgExp = Mathf.Min(
                            CommonCode.Ex.getVal<int>(
                                Vals.Inst.getItemUpgradeInfo(equip_Save, 0), 3, int.MaxValue),
                                _equipUpgExp
                            );
                    }
                }
            }
        }

        //装备升级操作
        public static void checkEquipUpgrade(bool forceAddExp = false)
        {
            // The first pass counts the equipped items that share the pool, using the same skip
            // for a two-handed weapon in slot 1.
            object[] rEquips = Game_SaveLoad.rEquips;
            int num = 0;
            for (int i = 0; i < rEquips.Length; i++)
            {
                string equipStr = rEquips[i] as string;
                if (!CommonCode.Ex.isNull(equipStr))
                {
                    Game_Item item = Game_Item.getPfb(equipStr.toItemData()[0]);

                    if ((item as Game_ItemEquip).rEquipType == eItemEquipType.hand_two && 1 == i)
                        continue;

                    num++;
                }
            }
            if (num == 0)
            {
                // With nothing equipped, the pooled experience is discarded.
                Game_SaveLoad.rwEquipExp = 0;
                return;
            }

            // The pool is split by integer division. For example, 250 over 3 items gives 83 each,
            // and the remainder is lost when the pool is zeroed at the end.
            int exp = Game_SaveLoad.rwEquipExp / num;
            // Unless forced, nothing is applied until each share reaches the smallest cached
            // threshold.
            if (!forceAddExp && _equipUpgExp > exp)
                return;

            for (int j = 0; j < rEquips.Length; j++)
            {
                string equipStr = rEquips[j] as string;
                if (!CommonCode.Ex.isNull(equipStr))
                {
                    string[] data = equipStr.toItemData();

                    if ((Game_Item.getPfb(data[0]) as Game_ItemEquip).rEquipType == eItemEquipType.hand_two && 1 == j)
                        continue;

                    Game_ItemEquip_Save equip_Save = Game_ItemEquip_Save.loadStr(data[1]);
                    int lvMax = Vals.getItemLvMax(equip_Save._quality);
                    if (equip_Save._lv < lvMax)
                    {
                        // getItemUpgradeInfo returns the new level at index 0 and the new
                        // experience at index 1 for the given share; the level is then capped at
                        // the quality's maximum.
                        object[] lvAndExp = Vals.Inst.getItemUpgradeInfo(equip_Save, exp);
                        int toLv = CommonCode.Ex.getVal<int>(lvAndExp, 0, -1);
                        toLv = Mathf.Min(lvMax, toLv);
                        // isAutoMerge is true when the share did not raise the level; in that case
                        // setEquip receives the slot index instead of -1.
                        bool isAutoMerge = toLv == equip_Save._lv;
                        equip_Save._lv = toLv;
                        equip_Save._exp = CommonCode.Ex.getVal<int>(lvAndExp, 1, -1);
                        string str = Game_ItemEquip.updateSaveData(equipStr, equip_Save);

                        // Only items that isEquiped can locate are written back and refreshed.
                        int equipedIndex = Game_SaveLoad.isEquiped(equipStr);
                        if (equipedIndex != -1)
                        {
                            if (equipedIndex == 0)
                            {
                                string eq2 = rEquips[0] as string;
                                string eq3 = rEquips[1] as string;

                                // When slots 0 and 1 hold the same string, as with a two-handed
                                // weapon, both are updated so that they stay equal.
                                if (eq2 == eq3)
                                {
                                    rEquips[0] = str;
                                    rEquips[1] = str;
                                }
                                else
                                {
                                    rEquips[equipedIndex] = str;
                                }
                            }
                            else
                            {
                                rEquips[equipedIndex] = str;
                            }

                            // The whole equipment array is saved under the current equipment group
                            // before the player model is refreshed.
                            Game_SaveLoad.SetEquips(rEquips, Game_SaveLoad.rwCurEquipGroupIndex);

                            Glb<Game_Level>.Inst.rPlayer.setEquip(equipedIndex, str, false, isAutoMerge ? equipedIndex : -1);
                        }
                    }
                }
            }

            // The pool is emptied and the threshold is recomputed from the new levels.
            Game_SaveLoad.rwEquipExp = 0;
            refreshEquipNeedExp();
        }

        //检查商城刷新
        public static void checkShopRefresh()
        {
            // -1 marks a shop that has never been refreshed: it is stamped with server time, the
            // ban list is cleared and the stock is rerolled.
            if (Game_SaveLoad.rwLastShopRefresh == -1)
            {
                Game_SaveLoad.rwLastShopRefresh = Game_SaveLoad.rTimeOnServer;
                Game_SaveLoad.rwShopBanItme = string.Empty;
                Vals.Inst.randShopSales(Game_SaveLoad.rwReachLevel, false);

                return;
            }

            // The stored value is read as ticks, and whole-day counts are compared. For example, a
            // last refresh at 10.9 days and a current time of 11.1 days give 11 - 10 > 0, so the
            // shop refreshes on crossing a day boundary, not after 24 hours.
            TimeSpan time = TimeSpan.FromTicks(Game_SaveLoad.rwLastShopRefresh);
            if (Game_SaveLoad.rDateOnServer.Days - time.Days > 0)
            {
                Game_SaveLoad.rwLastShopRefresh = Game_SaveLoad.rTimeOnServer;
                Game_SaveLoad.rwShopBanItme = string.Empty;
                Vals.Inst.randShopSales(Game_SaveLoad.rwReachLevel, false);
            }
        }

        //皮肤_检查商城刷新
        public static void checkSkinShopRefresh()
        {
            // The skin shop follows the same first-run and day-boundary rules, with its own
            // timestamp and no ban list.
            if (Game_SaveLoad.rwLastShopSkinRefresh == -1)
            {
                Game_SaveLoad.rwLastShopSkinRefresh = Game_SaveLoad.rTimeOnServer;
                Vals_Skins.Inst.randShopSales(Game_SaveLoad.rwReachLevel, false);

                return;
            }

            TimeSpan time = TimeSpan.FromTicks(Game_SaveLoad.rwLastShopSkinRefresh);
            if (Game_SaveLoad.rDateOnServer.Days - time.Days > 0)
            {
                Game_SaveLoad.rwLastShopSkinRefresh = Game_SaveLoad.rTimeOnServer;
                Vals_Skins.Inst.randShopSales(Game_SaveLoad.rwReachLevel, false);
            }
        }
    }
}
#pragma warning restore 108, 114 
