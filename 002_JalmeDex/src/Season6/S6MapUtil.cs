/*
 * Map helpers for season six: weighted index picking, a half-open rectangle test and two ways of
 * choosing a grid on a Game_TileMap. RandGetPos retries random ground grids, rejecting blocked
 * ones, those the caller's check refuses and those tagged map_block. GetCenterGridPos searches
 * outward from the centre in square rings for the first grid IsValidGrid accepts. The two pickers
 * apply different validity rules.
 */
using System;
using UnityEngine;
using JalmeDex;

namespace Season6
{
    public class S6MapUtil
    {
        // 根据权重获取随机索引
        public static int SelectByWeight(float[] weights)
        {
            // 1. 计算总权重
            float totalWeight = 0;
            for (int i = 0; i < weights.Length; i++)
            {
                totalWeight += weights[i];
            }

            // 2. 生成 0 到 totalWeight 之间的随机数
            float randomPoint = UnityEngine.Random.Range(0, totalWeight);

            // 3. 根据随机数选择区间
            float currentSum = 0;
            // Unity's float Random.Range may return totalWeight itself, which matches no interval;
            // that case, an empty array and all-zero weights all end at index 0.
            for (int i = 0; i < weights.Length; i++)
            {
                currentSum += weights[i];
                // Strict < gives index i the interval from the previous sum up to the current sum,
                // so weights 1, 0, 3 with point 1.0 return 2, and a zero weight is never hit.
                if (randomPoint < currentSum)
                {
                    // 4. 返回对应的索引
                    return i;
                }
            }

            // 5. 如果没找到（理论上不可能），返回第一个
            return 0;
        }
        /// <summary>
        /// Half-open on both axes: start (0, 0) with size (3, 2) covers x 0 to 2 and y 0 to 1.
        /// </summary>
        public static bool InRect(Vector2Int startPos, Vector2Int size, Vector2Int pos)
        {
            return pos.x >= startPos.x && pos.x < startPos.x + size.x &&
                   pos.y >= startPos.y && pos.y < startPos.y + size.y;
        }

        // 随机获取地图上的一个位置
        public static Game_TileMap_Grid RandGetPos(Game_TileMap map, Func<Game_TileMap_Grid, bool> validCheckFun = null)
        {
            Game_TileMap_Grid grid = null;
            int count = 0;
            while (true)
            {
                count++;
                // count is checked before drawing, so at most 150 grids are drawn.
                if (count > 150)
                    break;

                // grid keeps the last draw even when it fails a check, so after 150 failures that
                // rejected grid is what gets returned.
                grid = map.randGetGroundGrid();
                if (grid != null)
                {
                    if (!Ex.isBlocked(grid))
                    {
                        // 如果有合法检查函数，检查格子是否合法
                        if (validCheckFun != null && !validCheckFun(grid))
                        {
                            continue;
                        }
                        
                        if (grid.rwMisc != null && grid.rwMisc.tag == eTag.map_block.ToString())
                            continue;

                        break;
                    }
                }
            }

            // Only a null last draw triggers one more draw, and that draw is not checked.
            if (grid == null)
                grid = map.randGetGroundGrid();

            return grid;
        }


        public static Game_TileMap_Grid GetCenterGridPos(Game_TileMap map)
        {
            CommonCode.Vector2I mapSize = map.rData._wh;
            // Halves use integer division, so a 7 by 5 map starts at (3, 2).
            Vector2Int centerPos = new Vector2Int(mapSize.x / 2, mapSize.y / 2);

            Game_TileMap_Grid grid = map.getGrid(centerPos.x, centerPos.y);
            if (IsValidGrid(grid))
            {
                return grid;
            }

            // Rings run to half the larger side plus one, which reaches every cell from the
            // centre.
            int maxDistance = Mathf.Max(mapSize.x / 2 + 1, mapSize.y / 2 + 1);
            for (int distance = 1; distance <= maxDistance; distance++)
            { 
                // 检查上下边界
                for (int dx = -distance; dx <= distance; dx++)
                {
                    // 上边界
                    Game_TileMap_Grid topGrid = map.getGrid(centerPos.x + dx, centerPos.y - distance);
                    // At each dx the top cell is tested before the bottom, so ties go to the top
                    // and bottom rows, left to right, before the side columns.
                    if (IsValidGrid(topGrid))
                        return topGrid;

                    // 下边界
                    Game_TileMap_Grid bottomGrid = map.getGrid(centerPos.x + dx, centerPos.y + distance);
                    if (IsValidGrid(bottomGrid))
                        return bottomGrid;
                }

                // 检查左右边界（排除已经检查过的角落）
                for (int dy = -distance + 1; dy <= distance - 1; dy++)
                {
                    // 左边界
                    Game_TileMap_Grid leftGrid = map.getGrid(centerPos.x - distance, centerPos.y + dy);
                    if (IsValidGrid(leftGrid))
                        return leftGrid;

                    // 右边界
                    Game_TileMap_Grid rightGrid = map.getGrid(centerPos.x + distance, centerPos.y + dy);
                    if (IsValidGrid(rightGrid))
                        return rightGrid;

                }
            }
            // Null only when no ring holds a valid grid.
            return null;
        }

        private static bool IsValidGrid(Game_TileMap_Grid grid)
        {
            // Valid means present, unblocked and not a bridge; RandGetPos has no bridge check.
            return grid != null && !Ex.isBlocked(grid) && !grid.rIsBridge;
        }
    }
}
