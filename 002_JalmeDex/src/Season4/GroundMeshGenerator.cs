/*
 * Builds a tiled ground mesh out of grid cells, one textured quad per drawn cell. CreateMesh(grid,
 * value) picks a tile list and a UV rotation from which of a non-ground cell's four neighbours are
 * ground. CreateMesh() instead frames a plain rectangle with border tiles. Both reset the shared
 * vertex, triangle, normal and UV buffers, set `_lbPos` and the seeded `_rd`, and then call
 * drawQuad per cell. drawQuad appends four vertices, lifted by the MapRenderer height offset, to
 * those buffers. The buffers are then turned into a new mesh that uses the first atlas material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Season4
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class GroundMeshGenerator : MonoBehaviour
    {
        public tk2dSpriteCollectionData tk2dAtlas;
        public int rowNum = 10;
        public int colNum = 20;
        /// <summary>
        /// Not serialized by Unity, so it starts at 0 unless code sets it; the same seed repeats
        /// the same random tile picks.
        /// </summary>
        [NonSerialized]
        public int seed = 0;

        /// <summary>
        /// Each list holds sprite names in tk2dAtlas; an empty list means cells of that kind get no
        /// quad.
        /// </summary>
        public List<string> groundTiles = new List<string>();
        public List<string> borderTiles = new List<string>();
        public List<string> corner2Tiles = new List<string>();
        public List<string> corner3Tiles = new List<string>();
        public List<string> parallelTiles = new List<string>();
        public List<string> holeTiles = new List<string>();

        /// <summary>
        /// Working buffers filled by drawQuad and cleared at the start of each CreateMesh; the base
        /// index of a quad is the vertex count before it is added.
        /// </summary>
        private List<Vector3> _vertices = new List<Vector3>();
        private List<int> _triangles = new List<int>();
        private List<Vector3> _normals = new List<Vector3>();
        private List<Vector2> _uvs = new List<Vector2>();

        /// <summary>
        /// Each value is a rotation offset 0 to 3 that drawQuad applies to the order of the
        /// sprite's UV corners.
        /// </summary>
        [Serializable]
        public class UVIndexSet
        {
            public int ground;
            public int topBorder = 2;
            public int downBorder = 0;
            public int leftBorder = 3;
            public int rightBorder = 1;

            public int ltCorner = 1;
            public int rtCorner = 0;
            public int lbCorner = 2;
            public int rbCorner = 3;
            public int topCorner = 2;
            public int downCorner = 0;
            public int leftCorner = 3;
            public int rightCorner = 1;

            public int topDown = 0;
            public int leftRight = 1;

            public int hole = 0;

            /// <summary>
            /// Corner order that offset 0 uses; drawQuad reads entry (offset + k) % 4 for quad
            /// vertex k.
            /// </summary>
            public int[] normal = new int[] { 0, 2, 3, 1 };
        }

        /// <summary>
        /// Static, so every generator shares one set, and Unity does not save it with the
        /// component.
        /// </summary>
        static UVIndexSet uvSet = new UVIndexSet();

        MapRenderer _mapRender;
        public MapRenderer mapRender
        {
            get
            {
                if (_mapRender == null)
                {
                    _mapRender = GetComponentInParent<MapRenderer>();
                }

                return _mapRender;
            }
        }

        void Start()
        {

        }

        private System.Random _rd;
        Mesh _mesh;
        /// <summary>
        /// Float variant is not used by the shown code; the int variant below returns values from
        /// min up to but not including max.
        /// </summary>
        float Rand(float min, float max)
        {
            return (float)_rd.NextDouble() * (max - min) + min;
        }

        int Rand(int min, int max)
        {
            return _rd.Next(min, max);
        }

        /// <summary>
        /// Lower-left origin added to every quad; set by CreateMesh before any drawQuad call.
        /// </summary>
        Vector3 _lbPos;
        /// <summary>
        /// Only the object's position is added to the local vertex before the height lookup;
        /// rotation and scale are not applied. Without a MapRenderer the offset is 0.
        /// </summary>
        float GetHeightAdd(Vector3 pos)
        {
            if (mapRender != null)
            {
                Vector3 wordPos = this.transform.position;
                float x = pos.x + wordPos.x;
                float z = pos.z + wordPos.z;
                return mapRender.GetWorldHeightOffSet(x, z);
            }
            return 0;

        }

        /// <summary>
        /// x is the grid's first index and becomes the X axis, y becomes Z. Vertices run (x, z),
        /// (x, z+h), (x+w, z+h), (x+w, z), and cell size falls back to 3 by 3 when there is no
        /// MapRenderer.
        /// </summary>
        Vector3[] drawQuad(tk2dSpriteDefinition sprData, int x, int y, int uvOff)
        {
            var cz = mapRender != null ? mapRender.cellSize : new Vector2(3f, 3f);


            Vector3[] vs = new Vector3[4];
            Vector3[] ns = new Vector3[4];
            Vector2[] uvs = new Vector2[4];
            Vector2 offset = cz;
            Vector3 pos = new Vector3(x * cz.x, 0, y * cz.y) + _lbPos;
            vs[0] = pos;
            pos.z += offset.y;
            vs[1] = pos;
            pos.x += offset.x;
            vs[2] = pos;
            pos.z -= offset.y;
            vs[3] = pos;
            vs[0].y += GetHeightAdd(vs[0]);
            vs[1].y += GetHeightAdd(vs[1]);
            vs[2].y += GetHeightAdd(vs[2]);
            vs[3].y += GetHeightAdd(vs[3]);
            // Per-vertex normals are filled here, but CreateMesh later calls RecalculateNormals,
            // which replaces them.
            ns[0] = Vector3.Cross(vs[1] - vs[0], vs[3] - vs[1]);
            ns[1] = ns[0];
            ns[3] = ns[0];
            ns[2] = Vector3.Cross(vs[2] - vs[1], vs[3] - vs[2]);
            int baseIndex = _vertices.Count;
            // Two triangles, (0, 1, 3) and (1, 2, 3), relative to this quad's first vertex.
            int[] tris = new int[] { baseIndex, 1 + baseIndex, 3 + baseIndex, 1 + baseIndex, 2 + baseIndex, 3 + baseIndex };
            var quadIndexs = new int[4];
            var uv = sprData.uvs;
            int[] uvInd = uvSet.normal;
            // Example with uvOff 1: vertices take uv[2], uv[3], uv[1], uv[0], which rotates the
            // tile a quarter turn; the sprite needs at least four UVs.
            uvs[0] = uv[uvInd[(uvOff + 0) % 4]];
            uvs[1] = uv[uvInd[(uvOff + 1) % 4]];
            uvs[2] = uv[uvInd[(uvOff + 2) % 4]];
            uvs[3] = uv[uvInd[(uvOff + 3) % 4]];
            _vertices.AddRange(vs);
            _triangles.AddRange(tris);
            _normals.AddRange(ns);
            _uvs.AddRange(uvs);

            return vs;
        }

        [ContextMenu("clear")]
        public void Clear()
        {
            // Destroys the previously generated mesh before a new one is built; it is called at
            // the start of both CreateMesh overloads.
            var m = GetComponent<MeshFilter>();
            if (m.sharedMesh != null)
            {
                Destroy(m.sharedMesh);
                m.sharedMesh = null;
            }
            _mesh = null;
        }
        public void Test()
        {


            // Debug grid: each cell becomes 1 when MyRandom.Rand(0, 100) is below 50, otherwise 0,
            // and it is then meshed with 1 as ground.
            MapGrid grid = new MapGrid(colNum, rowNum);
            MyRandom rd = new MyRandom(seed);
            for (int y = 0; y < colNum; y++)
            {
                for (int x = 0; x < rowNum; x++)
                {
                    if (rd.Rand(0f, 100f) < 50f)
                    {
                        grid[y, x] = 1;
                    }
                    else
                    {
                        grid[y, x] = 0;
                    }
                }
            }

            CreateMesh(grid, 1);
        }

        public void CreateMesh(MapGrid grid, int groundValue)
        {
            Clear();
            var filter = GetComponent<MeshFilter>();
            Mesh mesh = new Mesh();
            _mesh = mesh;
            int rows = colNum;
            int cols = rowNum;
            // The implicit Vector2-to-Vector3 conversion puts rect.min.y into y, so the next line
            // moves it into z with y at 0.
            _lbPos = mapRender != null ? mapRender.rect.min : Vector2.zero;
            _lbPos = new Vector3(_lbPos.x, 0.0f, _lbPos.y);
            _rd = new System.Random(seed);
            _vertices.Clear();
            _triangles.Clear();
            _normals.Clear();
            _uvs.Clear();
            // Loops one cell past every edge of the grid, so the ring just outside it can get
            // border tiles; this reads grid at -1 and at width/height.
            for (int y = -1; y <= grid.width; y++)
            {
                for (int x = -1; x <= grid.height; x++)
                {
                    int v = grid[y, x];
                    List<string> tilesName = null;
                    int uvNum = uvSet.ground;
                    if (v == groundValue)
                    {
                        tilesName = groundTiles;
                        uvNum = uvSet.ground;
                    }
                    else
                    {
                        // Neighbour bit mask: 1 for x+1, 2 for y-1, 4 for x-1, 8 for y+1; diagonal
                        // neighbours are not checked.
                        int o = 0;
                        if (grid[y, x + 1] == groundValue)
                        {
                            o++;
                        }
                        if (grid[y - 1, x] == groundValue)
                        {
                            o += 2;
                        }
                        if (grid[y, x - 1] == groundValue)
                        {
                            o += 4;
                        }
                        if (grid[y + 1, x] == groundValue)
                        {
                            o += 8;
                        }
                        // Example: o = 3 (x+1 and y-1 are ground) picks a two-sided corner with
                        // ltCorner; o = 5 picks a parallel tile; 15 is a hole. o = 0 matches no
                        // case, so tilesName stays null and the cell draws nothing.
                        switch (o)
                        {
                            case 1:
                                tilesName = borderTiles;
                                uvNum = uvSet.downBorder;
                                break;
                            case 2:
                                tilesName = borderTiles;
                                uvNum = uvSet.rightBorder;
                                break;
                            case 3:
                                tilesName = corner2Tiles;
                                uvNum = uvSet.ltCorner;
                                break;
                            case 4:
                                tilesName = borderTiles;
                                uvNum = uvSet.topBorder;
                                break;
                            case 5:
                                tilesName = parallelTiles;
                                uvNum = uvSet.topDown;
                                break;
                            case 6:
                                tilesName = corner2Tiles;
                                uvNum = uvSet.lbCorner;
                                break;
                            case 7:
                                tilesName = corner3Tiles;
                                uvNum = uvSet.rightCorner;
                                break;
                            case 8:
                                tilesName = borderTiles;
                                uvNum = uvSet.leftBorder;
                                break;
                            case 9:
                                tilesName = corner2Tiles;
                                uvNum = uvSet.rtCorner;
                                break;
                            case 10:
                                tilesName = parallelTiles;
                                uvNum = uvSet.leftRight;
                                break;
                            case 11:
                                tilesName = corner3Tiles;
                                uvNum = uvSet.downCorner;
                                break;
                            case 12:
                                tilesName = corner2Tiles;
                                uvNum = uvSet.rbCorner;
                                break;
                            case 13:
                                tilesName = corner3Tiles;
                                uvNum = uvSet.leftCorner;
                                break;
                            case 14:
                                tilesName = corner3Tiles;
                                uvNum = uvSet.topCorner;
                                break;
                            case 15:
                                tilesName = holeTiles;
                                uvNum = uvSet.hole;
                                break;
                        }

                    }
                    if (tilesName != null && tilesName.Count > 0)
                    {
                        // Picks any index from 0 to Count - 1 using the seeded generator, so
                        // results repeat for the same seed and cell order.
                        var sName = tilesName[Rand(0, tilesName.Count)];
                        tk2dSpriteDefinition spr = tk2dAtlas.GetSpriteDefinition(sName);

                        drawQuad(spr, y, x, uvNum);
                    }
                }
            }

            _mesh.vertices = _vertices.ToArray();
            _mesh.uv = _uvs.ToArray();
            _mesh.triangles = _triangles.ToArray();
            _mesh.normals = _normals.ToArray();
            // Normals are rebuilt from the triangles, so the per-quad normals set by drawQuad do
            // not survive.
            _mesh.RecalculateNormals();
            filter.mesh = mesh;
            // Only the first atlas material is used; with no materials the renderer keeps its
            // current material.
            if (tk2dAtlas.materials.Length > 0)
            {
                GetComponent<MeshRenderer>().sharedMaterial = tk2dAtlas.materials[0];
            }

        }

        /// <summary>
        /// Rectangular board of (colNum + 1) by (rowNum + 1) cells starting at the local origin,
        /// with no grid or height data from the map.
        /// </summary>
        [ContextMenu("创建mesh")]
        public void CreateMesh()
        {
            Clear();
            var filter = GetComponent<MeshFilter>();
            Mesh mesh = new Mesh();
            _mesh = mesh;
            int rows = colNum + 1;
            int cols = rowNum  + 0;
            _lbPos = new Vector3(0, 0, 0);
            _rd = new System.Random(seed);
            _vertices.Clear();
            _triangles.Clear();
            _normals.Clear();
            _uvs.Clear();
            for (int y = 0; y <= colNum; y++)
            {
                for (int x = 0; x <= rowNum; x++)
                {
                    List<string> tilesName = null;
                    int uvNum = uvSet.ground;
                    // Corner cells only set a UV rotation and leave tilesName null, so no quad is
                    // emitted for them; the other outer cells use borderTiles.
                    if (y == 0)
                    {
                        if (x == 0)
                        {
                            uvNum = uvSet.lbCorner;
                        }
                        else if (x == rowNum)
                        {
                            uvNum = uvSet.ltCorner;
                        }
                        else
                        {
                            uvNum = uvSet.leftBorder;
                            tilesName = borderTiles;
                        }
                    }
                    else if (y == colNum)
                    {
                        if (x == 0)
                        {
                            uvNum = uvSet.rbCorner;
                        }
                        else if (x == rowNum)
                        {
                            uvNum = uvSet.rtCorner;
                        }
                        else
                        {
                            uvNum = uvSet.rightBorder;
                            tilesName = borderTiles;
                        }
                    }
                    else if (x == 0)
                    {
                        uvNum = uvSet.downBorder;
                        tilesName = borderTiles;
                    }
                    else if (x == rowNum)
                    {
                        uvNum = uvSet.topBorder;
                        tilesName = borderTiles;
                    }
                    else
                    {
                        uvNum = uvSet.ground;
                        tilesName = groundTiles;
                    }
                    if (tilesName != null && tilesName.Count > 0)
                    {
                        var sName = tilesName[Rand(0, tilesName.Count)];
                        tk2dSpriteDefinition spr = tk2dAtlas.GetSpriteDefinition(sName);

                        drawQuad(spr, y, x, uvNum);
                    }
                }
            }

            _mesh.vertices = _vertices.ToArray();
            _mesh.uv = _uvs.ToArray();
            _mesh.triangles = _triangles.ToArray();
            _mesh.normals = _normals.ToArray();
            _mesh.RecalculateNormals();
            filter.mesh = mesh;
            if (tk2dAtlas.materials.Length > 0)
            {
                GetComponent<MeshRenderer>().sharedMaterial = tk2dAtlas.materials[0];
            }

        }

        /// <summary>
        /// Frees the generated mesh with the component, since it is created at runtime and not
        /// owned by any asset.
        /// </summary>
        private void OnDestroy()
        {
            if (_mesh != null)
            {
                Destroy(_mesh);
                _mesh = null;
            }
        }
    }
}
