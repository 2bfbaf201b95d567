/*
 * Stores one int per cell of a width-by-height grid in a flat row-major array; reads outside the
 * grid return 0.
 */
using UnityEngine;

namespace Season4
{
    public class MapGrid
    {
        public int width;
        public int height;
        public int[] nodes;

        public MapGrid(int width, int height)
        {
            this.width = width;
            this.height = height;
            this.nodes = new int[width * height];
        }

        public int this[int x, int y]
        {
            get
            {
                if (x < 0 || y < 0 || x >= this.width || y >= this.height)
                {
                    return 0;
                }
                else
                {
                    // Row-major: with width 4, cell (1, 2) is at 1 + 2*4 = 9.
                    int pos = x + y * this.width;
                    return nodes[pos];
                }
            }
            set
            {
                // There is no bounds check on write, so x and y must lie inside the grid.
                int pos = x + y * this.width;
                nodes[pos] = value;
            }
        }
    }
}
