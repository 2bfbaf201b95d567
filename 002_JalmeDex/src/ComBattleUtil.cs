using System;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;

/// <summary>
/// Battle switches shared by the season modes: pausing and resuming the battle, freezing the
/// roles, hiding the battle UI, and picking free cells of a room.
/// </summary>
public static class ComBattleUtil
{
    /// <summary>
    /// Off stops mana cost and damage and blocks touches on the battle UI; on lifts all three.
    /// </summary>
    public static void EnableBattle(bool value)
    {
        Game_GlbRtData._gStopManaCost = !value;
        Game_GlbRtData._gStopCalDamage = !value;
        try
        {
            Glb<Ui_Battle>.Inst.wCanTouch = value;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Stops the player's action, AI and animation, and freezes every role.
    /// </summary>
    public static void FreeRoles()
    {
        Game_GlbRtData._gStopManaCost = true;
        Game_GlbRtData._gStopCalDamage = true;
        if (Game_Level.rwInst != null)
        {
            var player = Game_Level.rwInst.rPlayer;
            if (player != null)
            {
                player.actionStop();
                player.rAi.to(false);
                player.rAi.freePosLock();
                player.changeAni("", true, true);
            }
        }

        GameRolesManager.freeze = true;
    }

    /// <summary>
    /// Turns the player's AI back on and unfreezes the roles; the stopped action is not resumed.
    /// </summary>
    public static void UnFreeRoles()
    {
        Game_GlbRtData._gStopManaCost = false;
        Game_GlbRtData._gStopCalDamage = false;
        if (Game_Level.rwInst != null)
        {
            var player = Game_Level.rwInst.rPlayer;
            if (player != null)
            {
                player.rAi.to(true);
            }
        }

        GameRolesManager.freeze = false;
    }

    public static void CloseUI()
    {
        try
        {
            var battle = Glb<Ui_Battle>.Inst;
            Ui_CgMode.showCgMask(true);
            battle.wCanTouch = false;
            Ex_GameObject.to(battle.gameObject, false);
        }
        catch
        {
        }
    }

    public static void OpenUI()
    {
        var battle = Glb<Ui_Battle>.Inst;
        Ui_CgMode.showCgMask(false);
        Ex_GameObject.to(battle.gameObject, true);
        battle.wCanTouch = true;
    }

    /// <summary>
    /// A random ground cell of the room that passes the check (by default: not blocked), or null
    /// when none does.
    /// </summary>
    public static Game_TileMap_Grid RandWalkableGridPos(Game_TileMap map, Func<Game_TileMap_Grid, bool> check = null)
    {
        return RandGrid(map, grid => check != null ? check(grid) : !Game_TileMap_Grid.isBlocked(grid));
    }

    /// <summary>
    /// A random unblocked ground cell whose centre lies within radius of pos on the ground plane,
    /// or null when none does.
    /// </summary>
    public static Game_TileMap_Grid RandWalkableNodeNearPos(Game_TileMap map, Vector3 pos, float radius)
    {
        float sqrRadius = radius * radius;
        return RandGrid(map, grid =>
        {
            if (Game_TileMap_Grid.isBlocked(grid))
            {
                return false;
            }
            Vector3 offset = grid.rCenterPos - pos;
            offset.y = 0;
            return offset.sqrMagnitude <= sqrRadius;
        });
    }

    private static Game_TileMap_Grid RandGrid(Game_TileMap map, Func<Game_TileMap_Grid, bool> check)
    {
        if (map == null || map.groundGrids == null)
        {
            return null;
        }
        List<Game_TileMap_Grid> list = new List<Game_TileMap_Grid>();
        foreach (var grid in map.groundGrids)
        {
            if (grid != null && check(grid))
            {
                list.Add(grid);
            }
        }
        if (list.Count == 0)
        {
            return null;
        }
        return list[UnityEngine.Random.Range(0, list.Count)];
    }
}
