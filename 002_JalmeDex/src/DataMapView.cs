/*
 * Builds a walkability grid from a Data_Map and draws it as gizmos. A cell is 1 (walkable) when
 * layer 0 has a grid object there and no higher layer's object there is tagged map_block or has
 * "block" in its name; otherwise it is 0. Cells are stored row by row with index x + y * width.
 */
using UnityEngine;
using System;
using JalmeDex;

public class DataMapView : MonoBehaviour
{
    public Data_Map mapData;

    // 格子尺寸
    public float size = 1f;
    // 阻挡数据
    public int[] nodes;
    // 地图宽高
    int mapWidth;
    int mapHeight;

    void Start()
    {

    }

    void ReadMapData()
    {
        mapWidth = mapData._wh.x;
        mapHeight = mapData._wh.y;
        // A freshly allocated array is all zeros, so every cell starts blocked.
        nodes = new int[mapWidth * mapHeight];

        var baseLayer = mapData._layers[0];
        var tagStr = eTag.map_block.ToString();
        var nameStr = "block";
        for (int i = 0; i < nodes.Length; i++)
        {
            // 默认没有地格子表示是阻挡点
            if (i < baseLayer._grids.Length
                && baseLayer._grids[i] != null)
            {
                // 如果有地格子的话就设置为可行走
                nodes[i] = 1;
            }

            // 除了第一层的其他层判断有没有阻挡块，有的话设置成不可行走
            if (nodes[i] == 1)
            {
                // Starts at layer 1 because layer 0 is the ground layer that made the cell
                // walkable.
                for (int n = 1; n < mapData._layers.Length; n++)
                {
                    var layer = mapData._layers[n];
                    if (i < layer._grids.Length)
                    {
                        var grid = layer._grids[i];
                        if (grid != null)
                        {
                            // The tag must match exactly, while the name test ignores case.
                            if (grid.gameObject.tag.Equals(tagStr)
                                || grid.name.ToLower().Contains(nameStr))
                            {
                                nodes[i] = 0;
                            }
                        }
                    }
                }

            }

        }

    }


    void OnDrawGizmos()
    {
        // Skips drawing until the nodes array matches the current map size.
        if (nodes == null || nodes.Length != mapWidth*mapHeight)
            return;

        var p0 = this.transform.position;
        for (int i = 0; i < mapWidth; i++)
        {
            for (int j = 0; j < mapHeight; j++)
            {
                // For example, with a width of 10, cell (3,2) maps to index 23.
                var id = i + j * mapWidth;
                if (nodes[id] == 0)
                    Gizmos.color = Color.red;
                else
                    Gizmos.color = Color.green;

                // Cells are laid out in the local XY plane, spaced by size.
                Vector3 p1 = new Vector3(i, j, 0) * this.size;

                Gizmos.DrawWireSphere(p0 + p1, size * 0.5f);
            }
        }

    }

}
