/*
 * Groups grid cells into a bridge. addGrid links each cell back to the bridge. build records the
 * source and destination grids, marks every cell occupied and spawns a door at the first cell's
 * centre. destroyDoor removes the door and frees the cells. destroy also clears AI links,
 * unregisters mapless cells from Game_TileMap.rBridgeGrids and unlinks the bridge from every cell.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex {
    public class Game_TileMap_Bridge {
        public MeshCollider bridgeCol;
        public GameObject bridgeObj;
        private GameObject _doorObj;

        public void addGrid(Game_TileMap_Grid grid) {
            grid.rwBridge = this;
            _grids.Add(grid);
        }

        public List<Game_TileMap_Grid> rGrids {
            get { return _grids; }
        }

        public Game_TileMap_Grid rSrc {
            get { return _src; }
        }

        public Game_TileMap_Grid rDest {
            get { return _dest; }
        }

        public void build(Game_TileMap_Grid src, Game_TileMap_Grid dest) {
            _src = src;
            _dest = dest;
            foreach (var grid in _grids) {
                // A non-null rwObj raises each cell's getRtC result to 6.
                grid.rwObj = Const._objEmpty;
            }

            {
                // Needs at least one grid added beforehand, since the door is placed at _grids[0].
                var newDoorObj = GameObject.Instantiate(Vals.Inst._doorObj.loaded);
                newDoorObj.transform.position = _grids[0].rCenterPos;
                _doorObj = newDoorObj;
            }
        }


        private Game_TileMap_Grid _src;
        private Game_TileMap_Grid _dest;
        private readonly List<Game_TileMap_Grid> _grids = new List<Game_TileMap_Grid>(16);

        public void destroyDoor() {
            Ex_GameObject.safeDestory(_doorObj);
            foreach (var g in _grids) {
                g.rwObj = null;
            }
        }

        public void destroy() {
            destroyDoor();
            foreach (var g in _grids) {
                Ai_Generic.clearLinks(g);
                // Only mapless cells are removed from rBridgeGrids, keyed by the string of their
                // global position.
                if (g.rMap == null) {
                    var glbPos = g.getGlbPos();
                    var posStr = Game_TileMap.getGlbPosStr(glbPos.x, glbPos.y);
                    Game_TileMap.rBridgeGrids.Remove(posStr);
                }

                g.rwBridge = null;
            }
        }
    }
}
