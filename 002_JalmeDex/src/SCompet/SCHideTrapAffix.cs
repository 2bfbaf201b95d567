/*
 * Spawns a random number of trap prefabs on distinct tiles of a map, sets each trap's link to this
 * affix and passes each trap to a callback. It uses the same placement steps as the ground object
 * affix.
 */
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SCompet
{
    /// <summary>
    /// 随机隐藏的地刺
    /// </summary>
    public class SCHideTrapAffix : ASCAffix
    {
        public Vector2Int countRange = new Vector2Int(3,4);
        public SCHideTrap trapPre;

        public void OnCreateMap(Game_TileMap map,Action<SCHideTrap> onCreateTrap)
        {
            if (trapPre==null)
            {
                return;
            }
            // The +1 makes the range inclusive, so (3,4) gives 3 or 4 traps.
            int count = UnityEngine.Random.Range(countRange.x, countRange.y + 1);
            List<Game_TileMap_Grid> nodeList = new List<Game_TileMap_Grid>();
            for (int i = 0; i < count; i++)
            {
                // Tiles already chosen are rejected, so traps never stack on one tile.
                Game_TileMap_Grid cur = Season6.S6MapUtil.RandGetPos(map, (node) =>
                {
                    if (nodeList.Contains(node))
                    {
                        return false;
                    }
                    return true;
                });
                nodeList.Add(cur);
                SCHideTrap trapNew= GameObject.Instantiate(trapPre,map.transform);
                trapNew.transform.position = Game_ExFunc.fitOnTerrain(cur.rCenterPos, float.MinValue);
                trapNew.linkAffix = this;

                onCreateTrap?.Invoke(trapNew);
            }
        }
    }
}
