/*
 * A path-finding node for one tile-map cell, holding its local position, tile, flags and occupant.
 * The global position and world centre are derived from the owning map's transform, while a cell
 * with no map (for example after OnMapDestroy) treats its stored position as global. getRtC
 * returns 6 for any occupied cell and 0 otherwise. The two static isBlocked checks decide
 * passability and differ only in whether a role standing in the cell blocks it.
 */
using System;
using System.Linq;
using CommonCode;
using UnityEngine;

namespace JalmeDex {
    [Serializable]
    public class Game_TileMap_Grid : Ai_Node {
        /// <summary>
        /// Lazily creates one shared dummy Data_Tile under the map root; a cell whose tile is this
        /// object counts as a bridge.
        /// </summary>
        public static Data_Tile rTileBridge {
            get {
                if (_tileBridge == null) {
                    _tileBridge = new GameObject("dummy_bridge") {
                        transform = {
                            parent = Game_TileMap.rRootTrans
                        }
                    }.AddComponent<Data_Tile>();
                }

                return _tileBridge;
            }
        }

        public Vector2I localPos {
            get { return _pos; }
        }

        private static Data_Tile _tileBridge;
        private Game_TileMap _map;
        private Vector2I _pos = new Vector2I(-1, -1);
        /// <summary>
        /// Far-off starting value so the first getGlbPos call always computes the global position.
        /// </summary>
        private Vector3 _cacheMapPos = new Vector3(-99999, 0);
        private Vector2I _glbPos = new Vector2I(-1, -1);
        private object _obj;

        public Game_TileMap_Grid(Game_TileMap map, int x, int y) {
            _map = map;
            _pos.x = x;
            _pos.y = y;
        }

        public Game_TileMap rMap {
            get { return _map; }
        }

        public Game_TileMap_Bridge rwBridge { get; set; }

        public void OnMapDestroy() {
            _map = null;
        }

        public override Vector2I getGlbPos() {
            if (_map != null) {
                // Recomputes only after the map has moved by at least epsilon on some axis. For
                // example, a map at grid (10,4) and a cell at (2,3) give (12,7).
                if (!Approximately(_map.transform.position, _cacheMapPos)) {
                    var glbPos = Ex.toGlbGridPos(_map.rTrans.position);
                    glbPos.x += _pos.x;
                    glbPos.y += _pos.y;
                    _cacheMapPos = _map.rTrans.position;
                    _glbPos = glbPos;
                }

                return _glbPos;
            }
            else {
                // With no map, the local position is returned as the global one.
                return _pos;
            }
        }

        /// <summary>
        /// Per-axis tolerance that requires a difference strictly below epsilon.
        /// </summary>
        public static bool Approximately(Vector3 a, Vector3 b, float epsilon = 0.0001f) {
            return Mathf.Abs(a.x - b.x) < epsilon && Mathf.Abs(a.y - b.y) < epsilon && Mathf.Abs(a.z - b.z) < epsilon;
        }

        public Vector3 rCenterPos {
            get {
                if (_map != null) {
                    var newPos = _map.rTrans.position;
                    // For example, with tile size 2x2, half size 1x1 and cell (3,1), the centre is
                    // the map origin plus (7, 0, 3), with y forced to 0.
                    newPos.x += _pos.x * Const._tileSize.x + Const._tileSizeHalf.x;
                    newPos.z += _pos.y * Const._tileSize.y + Const._tileSizeHalf.y;
                    newPos.y = 0;
                    return newPos;
                }
                else {
                    // Mapless cells take the centre from Ex.toGlbPos plus half a tile, and y is
                    // not forced to 0.
                    var newPos = Ex.toGlbPos(_pos);
                    newPos.x += Const._tileSizeHalf.x;
                    newPos.z += Const._tileSizeHalf.y;
                    return newPos;
                }
            }
        }

        public bool rIsBridge {
            // Every mapless cell is a bridge, and so is a cell whose tile is the shared dummy.
            get { return _map == null || rwTile == rTileBridge; }
        }

        public bool rwIsPath { get; set; }

        public bool rwIsWall { get; set; }
        public Vector3[] rwVertices { get; set; }
        public Data_Tile rwTile { get; set; }

        public Data_Misc rwMisc { get; set; }

        //通过这个格子的物件
        public Game_TileMapObj rwMapObj { get; set; }

        public object rwObj {
            get { return _obj; }
            set { _obj = value; }
        }

        public override int getRtC() {
            // Any occupant, of whatever kind, gives 6; an empty cell gives 0.
            if (_obj == null) {
                return 0;
            }

            return 6;
        }

        /// <summary>
        /// Checks run in order: null node, no tile on a non-bridge cell, no adjacent nodes, then
        /// the occupant. A Game_Role never blocks, a UnityEngine.Object blocks only while it is not
        /// destroyed, and any other non-null object always blocks.
        /// </summary>
        public static bool isBlocked(Ai_Node node) {
            if (node == null) {
                return true;
            }

            var gridNode = node as Game_TileMap_Grid;
            if (gridNode.rwTile == null && !gridNode.rIsBridge) {
                return true;
            }

            if (gridNode._adj.Count < 1) {
                return true;
            }

            if (gridNode.rwObj != null) {
                if (gridNode.rwObj is Game_Role) {
                    //人
                    return false;
                }

                if (gridNode.rwObj is UnityEngine.Object) {
                    //东西
                    if (gridNode.rwObj as UnityEngine.Object != null) {
                        return true;
                    }
                }
                else {
                    //非物件
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same as isBlocked, except roles get no exemption, so a live role in the cell blocks it.
        /// </summary>
        public static bool isBlocked_withObj(Ai_Node node) {
            if (node == null) {
                return true;
            }

            var gridNode = node as Game_TileMap_Grid;
            if (gridNode.rwTile == null && !gridNode.rIsBridge) {
                return true;
            }

            if (gridNode._adj.Count < 1) {
                return true;
            }

            if (gridNode.rwObj != null) {
                if (gridNode.rwObj is UnityEngine.Object) {
                    //东西
                    if (gridNode.rwObj as UnityEngine.Object != null) {
                        return true;
                    }
                }
                else {
                    //非物件
                    return true;
                }
            }

            return false;
        }
    }
}
