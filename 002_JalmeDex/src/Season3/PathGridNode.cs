/*
 * Holds one cell of a path-finding grid: its position, walkability, adjacent cells, per-search
 * cost fields and a link back to the node it was reached from.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Season3
{

    public class PathGridNode
    {
        public Vector2Int pos;
        public JalmeDex.Game_TileMap_Grid grid;
        public bool walkable;
        public List<PathGridNode> neighbors = new List<PathGridNode>();
        public int version;
        public float f;
        public float h;
        public float g;
        public PathGridNode preNode;
    }
}
