/*
 * Affix that, when a map is created, places copies of a referenced prefab on distinct random grids
 * of the map. The number of copies falls between countRange.x and countRange.y. Each copy is
 * parented to the map and lifted onto the terrain.
 */
using System.Collections.Generic;
using JalmeDex;
using UnityEngine;

namespace Season6
{
    /**
     * 地图上该物件
     */
    public class S6GroundObjAffix : AS6Affix
    {
        public CommonCode.RefGameObject refObj;
        public Vector2Int countRange = new Vector2Int(3, 4);

        public void OnCreateMap(Vector2Int pos, Game_TileMap map)
        {
            // No copies are placed when the prefab isn't loaded.
            var pfb = refObj.loaded;
            if (pfb==null)
            {
                return;
            }
            // The int Random.Range leaves out its max, so y+1 is needed; the default (3,4) gives 3
            // or 4.
            var count = UnityEngine.Random.Range(countRange.x, countRange.y+1);
            var nodeList = new List<Game_TileMap_Grid>();
            for (var i = 0; i < count; i++)
            {
                // The filter turns down grids already used, so no two copies share a grid.
                var grid = S6MapUtil.RandGetPos(map,(node)=>
                {
                    if(nodeList.Contains(node))
                    {
                        return false;
                    }
                    return true;
                });
                nodeList.Add(grid);

                var inst = Object.Instantiate(pfb, map.transform);
                inst.transform.position = grid.rCenterPos.fitOnTerrain();
            }
        }
    }
}
