/*
 * Places trap objects on free ground tiles before each battle round. Round 0 measures from the
 * player's birth position and later rounds from the player's current position. Grids are drawn at
 * random until one has no object, is not blocked, holds no trap yet, and lies farther than roleDis
 * from both that centre and the opposing role's birth position. _trapMap carries placed traps
 * across rounds, so new traps avoid occupied grids.
 */
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace Season7
{
    public class S7AffixAddTrap : AS7Affix
    {
        public string trapObjName = "obj_trap_catcherS7";
        public float roleDis = 3;
        public int[] trapCounts = {5, 8, 10, 12, 15};
        /// <summary>
        /// Working copy of the ground grids, refilled once per round. Each draw removes the tested
        /// grid, so no grid is tried twice in the same round.
        /// </summary>
        List<Game_TileMap_Grid> _gridList = new List<Game_TileMap_Grid>();
        /// <summary>
        /// Traps placed so far, keyed by grid. Later rounds drop entries whose object has been
        /// destroyed, which Unity reports as null.
        /// </summary>
        Dictionary<Game_TileMap_Grid,GameObject> _trapMap = new Dictionary<Game_TileMap_Grid, GameObject>();

        public override void BeforeBattle(int roundIndex)
        {
            base.BeforeBattle(roundIndex);
            var trap = ResLoader.Load<GameObject>($"pfb/tile_misc_obj/{trapObjName}");
            if (trap == null)
            {
                return;
            }
            var level = (Game_Level_S7)Game_Level.rwInst;
            var tileMap = Game_Level.rwInst.loadedMap[0];
            Vector3 centerPos;
            var vsRolePos = level.vsRoleBirthPos;
            if (roundIndex==0)
            {
                _trapMap.Clear();
                centerPos = level.playerBirthPos;
            }
            else
            {
                centerPos = level.rPlayer.transform.position;
                //先清理一下旧的坑
                var removeList = new List<Game_TileMap_Grid>();
                // Keys are collected first because a Dictionary cannot be modified while it is
                // being enumerated.
                foreach (var pair in _trapMap)
                {
                    if (pair.Value == null)
                    {
                        removeList.Add(pair.Key);
                    }
                }

                foreach (var key in removeList)
                {
                    _trapMap.Remove(key);
                }
            }
            
            //生成新的坑
            var trapCount = 0;
            // With {5, 8, 10, 12, 15}, round 2 places 10 traps and round 7 places 15, since rounds
            // past the end repeat the last value.
            if (roundIndex > trapCounts.Length - 1)
            {
                trapCount = trapCounts[trapCounts.Length - 1];
            }
            else
            {
                trapCount = trapCounts[roundIndex];
            }
            
            _gridList.Clear();
            _gridList.AddRange(tileMap.groundGrids);
            // Comparing squared distances avoids square roots, and roleDis 3 gives 9. Only the X
            // and Z axes are compared, so height is ignored.
            var checkDis = roleDis * roleDis;

            for (int i = 0; i < trapCount; i++)
            {
                var isSuccess = false;
                Game_TileMap_Grid targetGrid = null;
                while (_gridList.Count > 0)
                {
                    var gridIndex = Random.Range(0, _gridList.Count);
                    var grid = _gridList[gridIndex];
                    targetGrid = grid;
                    _gridList.RemoveAt(gridIndex);
                    
                    if (grid.rwObj == null && !grid.isBlocked() && !_trapMap.ContainsKey(grid))
                    {
                        var pos = grid.rCenterPos;
                        var dis1 = new Vector2(pos.x - centerPos.x, pos.z - centerPos.z);
                        if (dis1.sqrMagnitude > checkDis)
                        {
                            var dis2 = new Vector2(pos.x - vsRolePos.x, pos.z - vsRolePos.z);
                            if (dis2.sqrMagnitude > checkDis)
                            {
                                isSuccess = true;
                                break;
                            }
                        }
                    }
                }
                
                // When the pool runs out, placement stops for this round, so fewer than trapCount
                // traps may appear.
                if (!isSuccess)
                {
                    break;
                }

                var go = Instantiate(trap, targetGrid.rCenterPos,Quaternion.identity);
                // Setting the parent keeps the world position; the scale is then set to one in the
                // map's local space.
                go.transform.parent = tileMap.transform;
                go.transform.localScale = Vector3.one;
                _trapMap[targetGrid] = go;
            }
        }
    }
}
