/*
 * Places a random number of copies of a referenced prefab on distinct tiles of a map, tags each
 * copy with a link back to this affix and hands each one to a caller callback.
 */
using JalmeDex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SCompet
{
    /// <summary>
    /// 随机生成地面物体的词条
    /// </summary>
    public class SCGroundObjAffix : ASCAffix
    {
        public Vector2Int countRange = new Vector2Int(3,4);
        public CommonCode.RefGameObject refObj;

        /// <summary>
        /// 一般是地图生成后调用该方法
        /// </summary>
        public void OnCreateMap(Game_TileMap map,Action<SCGroundObjLink> onCreateGroundObj)
        {
            GameObject prefab = refObj.loaded;
            // Nothing is placed when the reference has no loaded prefab.
            if (prefab==null)
            {
                return;
            }
            // Integer Random.Range excludes its upper bound, so adding 1 makes countRange
            // inclusive: the default (3,4) yields 3 or 4 objects.
            int count = UnityEngine.Random.Range(countRange.x, countRange.y+1);
            List<Game_TileMap_Grid> nodeList = new List<Game_TileMap_Grid>();
            for (int i = 0; i < count; i++)
            {
                // The predicate rejects tiles already picked in this call, so no two objects share
                // a tile.
                Game_TileMap_Grid cur=Season6.S6MapUtil.RandGetPos(map,(node)=> 
                {
                    if (nodeList.Contains(node))
                    {
                        return false;
                    }
                    return true;
                });
                nodeList.Add(cur);
                GameObject objNew=GameObject.Instantiate(prefab,map.transform);
                objNew.transform.position = Game_ExFunc.fitOnTerrain(cur.rCenterPos, float.MinValue);
                SCGroundObjLink groundObjLink=objNew.AddComponent<SCGroundObjLink>();

                groundObjLink.linkAffix = this;

                onCreateGroundObj?.Invoke(groundObjLink);
            }
        }
    }
}
