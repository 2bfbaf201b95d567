/*
 * Turns map data into Unity tile maps and keeps them in a shared registry. Each map builds
 * procedural meshes for ground tiles, tile edges, cliffs, walls, props and bridge planks, plus one
 * cell object per grid position that path code links into a graph. Static state covers all maps:
 * one lazily created root, the list of loaded maps, and a table of bridge cells that lie outside
 * every map; global cell lookups search the maps in load order first and that table second.
 * Building has two phases: loadOrGen makes the ground, edges, cliffs and terrain collider but
 * leaves them hidden and inactive, then delayLoadOrGen adds walls, props and content, shows
 * everything and can raise the map into place with a tween.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using System;
using DG.Tweening;
using YooAsset;

namespace JalmeDex
{
    /// <summary>
    /// One component per map object. Instance members hold a single map's cells, meshes and
    /// bridges. Static members are shared by all maps and are emptied by clear() or when rRootTrans
    /// has to recreate the root.
    /// </summary>
    public class Game_TileMap : MonoBehaviour
    {
        #region 静态

        /// <summary>
        /// Parent of every map object; only rRootTrans creates it.
        /// </summary>
        private static Transform _rootTrans;

        public static Transform rRootTrans
        {
            get
            {
                // Unity's null check is also true for a destroyed object, so if the root has been
                // destroyed a new one is made and the map list and bridge table are emptied,
                // dropping entries for maps that belonged to the old root.
                if (_rootTrans == null)
                {
                    var map = new GameObject("Map");
                    _rootTrans = map.transform;
                    _rootTrans.localPosition = Vector3.zero;
                    _rootTrans.localScale = Vector3.one;

                    _loadedMapList.Clear();
                    _bridgeGrids.Clear();
                }
                return _rootTrans;
            }
        }

        /// <summary>
        /// Creates a map object named mapName under the root at mapPos (local to the root, zero
        /// rotation, unit scale), builds its hidden ground geometry, registers it and raises
        /// onCreateCallback. unload finds maps by this name, so with duplicate names it acts on the
        /// first one in load order.
        /// </summary>
        public static Game_TileMap loadOrGen(string mapName, Data_Map mapPfb, Vector3 mapPos)
        {
            GameObject map_obj = new GameObject(mapName);
            // AddComponent on an active object runs Awake at once, so rTrans already holds the
            // cached transform on the next line.
            Game_TileMap map = map_obj.AddComponent<Game_TileMap>();
            map.rTrans.parent = rRootTrans;
            map.rTrans.localPosition = mapPos;
            map.rTrans.localEulerAngles = Vector3.zero;
            map.rTrans.localScale = Vector3.one;
            // Placement happens before building because later world-space lookups subtract the
            // transform position, and drawBridge reads the local position to line planks up across
            // maps.
            map.loadOrGen(mapPfb);
            _loadedMapList.AddLast(map);
            onCreateCallback?.Invoke(map);
            return map;
        }

        /// <summary>
        /// Finds the first registered map whose object has this name, clears every cell's adjacency
        /// list, drops the grid arrays, removes the map from the registry and destroys its object.
        /// An unknown name does nothing.
        /// </summary>
        public static void unload(string mapName)
        {
            Game_TileMap map = null;
            foreach (Game_TileMap m in _loadedMapList)
            {
                if (m.name == mapName)
                {
                    map = m;
                    break;
                }
            }
        
            if (map != null)
            {
                if (map._grids != null)
                {
                    foreach (Game_TileMap_Grid grid in map._grids)
                    { grid._adj.Clear(); }
                }
                map._grids = null;
                map._groundGrids = null;
              
                // Removing the map from the registry stops the global lookups from returning its
                // cells from here on.
                _loadedMapList.Remove(map);
                Ex_GameObject.safeDestory(map.gameObject);
            }
        }

        /// <summary>
        /// Tears down every registered map: unloads its atlas textures, releases the asset handles
        /// it loaded and destroys its object, then empties the map list and the bridge table.
        /// Entries that Unity reports as destroyed are skipped. The root object is kept and reused.
        /// </summary>
        public static void clear()
        {
            foreach (Game_TileMap tm in _loadedMapList)
            {
                if (tm == null)
                { continue; }
                tm.UnLoad();
                ResLoader.ReleaseHandles(tm._mapHandles);
                Ex_GameObject.safeDestory(tm.gameObject);
            }
            _loadedMapList.Clear();
            _bridgeGrids.Clear();
        }

        /// <summary>
        /// Bridge cells created in empty space, keyed by getGlbPosStr of their global grid
        /// coordinates, for example "12_-3".
        /// </summary>
        public static Hashtable rBridgeGrids
        {
            get
            { return _bridgeGrids; }
        }

        /// <summary>
        /// Finds the cell under a world position. Each map in load order turns the position into
        /// its own cell indices, and the first map that contains it wins. Otherwise the position is
        /// turned into global grid coordinates and looked up in the bridge table. Where maps
        /// overlap, the earliest loaded map is used.
        /// </summary>
        public static Game_TileMap_Grid getStandGrid(Vector3 pos)
        {
            foreach(Game_TileMap tm in _loadedMapList)
            {
                Game_TileMap_Grid grid = tm.getGrid(pos);
                if (grid != null)
                { return grid; }
            }
            CommonCode.Vector2I glb_pos = Ex.toGlbGridPos(pos);
            String key = Game_TileMap.getGlbPosStr(glb_pos.x, glb_pos.y);
            return _bridgeGrids[key] as Game_TileMap_Grid; // Return null if target key not found.

        }

        //获得离给予坐标最近的地图
        public static Game_TileMap getCloseMap(Vector3 pos)
        {
            // Only maps whose ground renderer is on (shown by delayLoadOrGen) are candidates.
            // Distance is squared and measured on the XZ plane to each map's origin, which is its
            // grid corner and not its centre. The starting bound of 1000000 means a map 1000 units
            // or more away is never returned, and null comes back when no visible map is closer.
            float disMin = 1000000;
            Game_TileMap rst = null;
            foreach (Game_TileMap tm in _loadedMapList)
            {
                if (!tm._render.enabled)
                    continue;
                Vector3 offset = pos - tm.transform.position;
                offset.y = 0;//忽略Y
                float dist = offset.sqrMagnitude;
                if (dist < disMin)
                {
                    disMin = dist;
                    rst = tm;
                }
            }
            return rst;
        }

        //获得一处超大可起始位（威胁最小位置）
        public static Vector3 getAPosFromFirstRoom()
        {
            // Only the first visible map in load order is used. The walk keeps the last cell that
            // is neither null nor blocked. len counts down from the full list size, so the break
            // can only fire once every entry has counted, and the result is the centre of the last
            // unblocked cell in list order. With no visible map the result is Vector3.zero.
            foreach (Game_TileMap tm in _loadedMapList)
            {
                if (!tm._render.enabled)
                    continue;
                int len = tm._groundGrids.Count;
                int index = UnityEngine.Random.Range(0, len);
                Game_TileMap_Grid temp = null;
                foreach (Game_TileMap_Grid grid in tm._groundGrids)
                {
                    if (grid == null || grid.isBlocked())
                    { continue; }
                    temp = grid;
                    len--;
                    if (len == 0)
                    {
                        break;
                    }
                }

                return temp.rCenterPos;
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Global-grid form of the lookup. Each map's world position is turned into the global cell
        /// of its corner and subtracted: a map whose corner is global (20, 5) maps global (23, 7)
        /// to its local cell (3, 2). Cells outside every map fall back to the bridge table, and
        /// absent keys give null.
        /// </summary>
        public static Game_TileMap_Grid getStandGrid(int x, int y)
        {
            foreach (Game_TileMap tm in _loadedMapList)
            {
                var g_pos = Ex.toGlbGridPos(tm.rTrans.position);
                int x_new = x - g_pos.x;
                int y_new = y - g_pos.y;
                Game_TileMap_Grid grid = tm.getGrid(x_new, y_new);
                if (grid != null)
                { return grid; }
            }

            String key = getGlbPosStr(x, y);
            return _bridgeGrids[key] as Game_TileMap_Grid; // Return null if target key not found.
        }

        //格子位置转为基于整个世界的格子位置
        public static string getGlbPosStr(int x, int y)
        {
            // Key format shared by the bridge table and trap keys: x and y joined by an
            // underscore, so (3, -7) becomes "3_-7".
            return String.Format("{0}_{1}", x, y);
        }

        /// <summary>
        /// 冲格子绘制方向检测
        /// </summary>
        public static Game_TileMap_Grid checkGrid(int x, int y, eGridDir dir, int len)
        {
            // Scans len cells in global grid coordinates, starting with (x, y) itself and stepping
            // in dir, and returns the first cell that has a tile, whether it is on a map or in the
            // bridge table. For example, dir up with y = 5 and len = 3 checks y = 5, 6 and 7. A
            // len of zero or less checks nothing. An unknown dir, or a run with no tiled cell,
            // returns null.
            switch (dir)
            {
                case eGridDir.up:
                    {
                        int yMax = y + len;
                        for (int currY = y; currY < yMax; ++currY)
                        {
                            Game_TileMap_Grid nextGrid = Game_TileMap.getStandGrid(x, currY);
                            if (nextGrid != null && nextGrid.rwTile != null)
                            {
                                return nextGrid;
                            }
                        }

                        break;
                    }

                case eGridDir.down:
                    {
                        int yMin = y - len;
                        for (int currY = y; currY > yMin; --currY)
                        {
                            Game_TileMap_Grid nextGrid = Game_TileMap.getStandGrid(x, currY);
                            if (nextGrid != null && nextGrid.rwTile != null)
                            {
                                return nextGrid;
                            }
                        }

                        break;
                    }

                case eGridDir.right:
                    {
                        int xMax = x + len;
                        for (int currX = x; currX < xMax; ++currX)
                        {
                            Game_TileMap_Grid nextGrid = Game_TileMap.getStandGrid(currX, y);
                            if (nextGrid != null && nextGrid.rwTile != null)
                            {
                                return nextGrid;
                            }
                        }

                        break;
                    }

                case eGridDir.left:
                    {
                        int xMin = x - len;
                        for (int currX = x; currX > xMin; --currX)
                        {
                            Game_TileMap_Grid nextGrid = Game_TileMap.getStandGrid(currX, y);
                            if (nextGrid != null && nextGrid.rwTile != null)
                            {
                                return nextGrid;
                            }
                        }

                        break;
                    }

                default:
                    {
                        break;
                    }
            }

            return null;
        }

        //生成桥
        public static Game_TileMap_Bridge genBridge(Game_TileMap_Grid src, Game_TileMap_Grid dest)
        {
            // Joins two cells with a straight run of bridge cells. Both ends are marked as path,
            // and non-role occupants on them are cleared. The direction comes from their global
            // coordinates, and each cell strictly between them is created or converted by
            // genBridgeGrid and added to the bridge, starting from src. Equal x gives a vertical
            // bridge; every other case is horizontal along src's row. Example: src (2, 4) and dest
            // (2, 8) give direction up and bridge cells at y = 5, 6 and 7; adjacent ends add no
            // cells.
            Game_TileMap_Bridge bridge = new Game_TileMap_Bridge();
        
            Vector2I srcGlbGridPos = Ex.toGlbGridPos(src.rCenterPos);
            Vector2I destGlbGridPos = Ex.toGlbGridPos(dest.rCenterPos);

            src.rwIsPath = true;
            dest.rwIsPath = true;
            // Roles standing on an end stay put; any other object recorded on the end cells is
            // dropped, so both ends read as free path.
            if(src.rwObj != null && !(src.rwObj is Game_Role))
                src.rwObj = null;
            if (dest.rwObj != null && !(dest.rwObj is Game_Role))
                dest.rwObj = null;

            eGridDir bridgeDir = eGridDir.up;
            if (srcGlbGridPos.x == destGlbGridPos.x)
            {
                if (destGlbGridPos.y > srcGlbGridPos.y)
                {
                    bridgeDir = eGridDir.up;
                    for (int ty = srcGlbGridPos.y + 1; ty < destGlbGridPos.y; ++ty)
                    {
                        Game_TileMap_Grid grid = genBridgeGrid(srcGlbGridPos.x, ty, false);
                        bridge.addGrid(grid);
                    }
                }

                else
                {
                    bridgeDir = eGridDir.down;
                    for (int ty = srcGlbGridPos.y - 1; ty > destGlbGridPos.y; --ty)
                    {
                        Game_TileMap_Grid grid = genBridgeGrid(srcGlbGridPos.x, ty, false);
                        bridge.addGrid(grid);
                    }
                }
            }

            else
            {
                if (destGlbGridPos.x > srcGlbGridPos.x)
                {
                    bridgeDir = eGridDir.right;
                    for (int tx = srcGlbGridPos.x + 1; tx < destGlbGridPos.x; ++tx)
                    {
                        Game_TileMap_Grid grid = genBridgeGrid(tx, srcGlbGridPos.y, true);
                        bridge.addGrid(grid);
                    }
                }

                else
                {
                    bridgeDir = eGridDir.left;
                    for (int tx = srcGlbGridPos.x - 1; tx > destGlbGridPos.x; --tx)
                    {
                        Game_TileMap_Grid grid = genBridgeGrid(tx, srcGlbGridPos.y, true);
                        bridge.addGrid(grid);
                    }
                }
            }

            // build runs once every cell exists, then the plank mesh is drawn on the source map.
            // drawBridge returns null when the map has no bridge config or no plank is drawn, and
            // then bridgeObj stays null while bridgeCol still takes the source map's collider
            // field.
            bridge.build(src, dest);
            GameObject bridgePlank = src.rMap.drawBridge(src, dest, bridgeDir);
            bridge.bridgeObj = bridgePlank;
            bridge.bridgeCol = src.rMap._bridgeCol;
            return bridge;
        }

        /// <summary>
        /// Makes global cell (x, y) a walkable bridge cell. An existing map or table cell gets the
        /// shared bridge tile and loses its wall flag. An empty position gets a new cell with no
        /// owning map, stored in the bridge table. The cell is then passed to Ai_Generic.link with
        /// each of its four orthogonal neighbours. Because genBridge walks outward from src, each
        /// new cell finds the previous one already present; the first cell meets src and the last
        /// meets dest.
        /// </summary>
        public static Game_TileMap_Grid genBridgeGrid(int x, int y, bool isLineX)
        {
            Game_TileMap_Grid cur_grid = Game_TileMap.getStandGrid(x, y);
        
            //null = 虚空意味着可以生成连接组件
            if (cur_grid != null)
            {
                cur_grid.rwTile = Game_TileMap_Grid.rTileBridge;
                cur_grid.rwIsWall = false;
            }
            else
            {
                cur_grid = new Game_TileMap_Grid(null, x, y);
                string key = Game_TileMap.getGlbPosStr(x, y);
                _bridgeGrids[key] = cur_grid ;
            }

            // Neighbours are found through global coordinates, so a bridge cell next to a map
            // border is paired with that map's own cell.
            Game_TileMap_Grid right = Game_TileMap.getStandGrid(x + 1, y);
            Game_TileMap_Grid left = Game_TileMap.getStandGrid(x - 1, y);
            Ai_Generic.link(cur_grid, right);
            Ai_Generic.link(cur_grid, left);

            Game_TileMap_Grid up = getStandGrid(x, y + 1);
            Game_TileMap_Grid down = getStandGrid(x, y - 1);
            Ai_Generic.link(cur_grid, up);
            Ai_Generic.link(cur_grid, down);

            return cur_grid;
        }

        /// <summary>
        /// Every map created by the static loadOrGen, in creation order. The order matters because
        /// the lookups return the first hit.
        /// </summary>
        private static LinkedList<Game_TileMap> _loadedMapList = new LinkedList<Game_TileMap>();
        /// <summary>
        /// Bridge cells that have no owning map, keyed by getGlbPosStr. 256 is only the initial
        /// capacity.
        /// </summary>
        private static Hashtable _bridgeGrids = new Hashtable(256);

        /// <summary>
        /// Raised at the very end of delayLoadOrGen, after the map is shown and its content placed.
        /// </summary>
        public static event Action<Game_TileMap> onDelayLoadOrGenMapEvent;
        /// <summary>
        /// Raised by the static loadOrGen once the map is built (still hidden) and registered.
        /// </summary>
        public static event Action<Game_TileMap> onCreateCallback;

        #endregion

        #region     成员
        
        /// <summary>
        /// 传送门位置容器
        /// </summary>
        private HashSet<string> _trapUsedPos = new HashSet<string>();

        public Transform rTrans
        { get { return _trans; } }

        /// <summary>
        /// Map size in cells from the map data: x columns and y rows. Every cell array, loop and
        /// collider size in this class is derived from it.
        /// </summary>
        public Vector2I rWH
        { get { return _data._wh; } }

        //桥配置
        public Game_TileMap_Bridge rwEnterBridge
        {
            // The source of an enter bridge is another map. When this map is shown, that source
            // map's plank object is made visible and moved into place (see delayLoadOrGen).
            get { return _enterBridge; }
            set { _enterBridge = value; }
        }

        //桥配置
        public Game_TileMap_Bridge rwExitBridge
        {
            // OnDestroy calls destroy on the exit bridge, so a map disposes of the bridge that
            // leaves it and not the one that enters it.
            get { return _exitBridge; }
            set { _exitBridge = value; }
        }

        public Data_Map rData
        { get { return _data; } }

        public bool rwIsOpen
        {
            get;
            set;
        }

        /// <summary>
        /// True once delayLoadOrGen has enabled the terrain MeshCollider; buildCollider leaves it
        /// disabled.
        /// </summary>
        public bool rIsActive
        {
            get { return _col.enabled; }
        }

        /// <summary>
        /// Set at the start of delayLoadOrGen and never cleared in this class, so a map runs its
        /// second phase at most once.
        /// </summary>
        public bool rIsLoaded
        {
            get { return _loaded; }
        }

        //移动完成
        public bool rIsMoveEnd
        {
            // Becomes true only from the completion callback of the rise tween in delayLoadOrGen,
            // so a map shown with moveIn false keeps it false.
            get { return _moveEnd; }
        }

        /// <summary>
        /// Reads the ground renderer's enabled flag, which drawEnd turns off and delayLoadOrGen
        /// turns on. getCloseMap and getAPosFromFirstRoom skip maps where it is false.
        /// </summary>
        public bool rIsVisible
        {
            get { return _render.enabled; }
        }

        private bool _loaded;
        private bool _moveEnd;

        /// <summary>
        /// First build phase, where order matters. drawStart creates the renderers and empty
        /// buffers. initGrids allocates the cells that loadTiles then fills with tiles and
        /// vertices. linkGrids reads those tiles. drawEnd turns the buffers into hidden meshes, and
        /// buildCollider reuses the ground mesh. Walls, props and content wait for delayLoadOrGen.
        /// </summary>
        private void loadOrGen(Data_Map mapPfb)
        {
            _data = mapPfb;
            drawStart();
            initGrids();
            loadTiles();
            linkGrids();
            drawEnd();
            buildCollider();
        }

        /// <summary>
        /// The map that most recently ran delayLoadOrGen, exposed as rLastLoad.
        /// </summary>
        static Game_TileMap _lastLoad;
        public static Game_TileMap rLastLoad
        {
            get { return _lastLoad; }
        }

        /// <summary>
        /// Second build phase, run once per map. It builds walls and props, places the first
        /// pending content entry and, inside a level that is not infinite, the traps described in
        /// staticContentData[1]. It then shows every renderer and the terrain collider. With moveIn
        /// the map starts 10 units lower and eases up; otherwise it appears in place. In both cases
        /// a bridge entering this map from another map has its plank object shown.
        /// </summary>
        public void delayLoadOrGen(List<string[]> contentData = null, string[] staticContentData = null, bool moveIn = true)
        {
            if (_loaded)
            { return; }
            _loaded = true;
            _lastLoad = this;
            genWalls();
            loadMisc();
            loadContent(contentData);
            if (staticContentData != null)
            {
                if (Check.isInLevel() && !Check.isLevelInfinite)
                {
                    // staticContentData[1] uses the same space-separated format as dynamic
                    // content: the prefab name is at index 2 and an optional trap count at index
                    // 3, defaulting to 1.
                    string[] trap_data = staticContentData[1].Split(' ');
                    loadContent_addTrap(trap_data);
                }
            }
            // drawEnd and buildCollider left these disabled. The wall, plank and prop renderers
            // exist only if genWalls, drawBridge or loadMisc created them, hence the null checks.
            if (_render != null)
            { _render.enabled = true; }
            if (_render_1 != null)
            { _render_1.enabled = true; }
            if (_render_2 != null)
            { _render_2.enabled = true; }
            if (_render_bridge != null)
            { _render_bridge.enabled = true; }
            if (_render_clif != null)
            { _render_clif.enabled = true; }
            if (_render_misc != null)
            { _render_misc.enabled = true; }
            if (_col != null)
            { _col.enabled = true; }

            if (moveIn)
            {
                // endPos is captured before the 10-unit drop, so the tween ends exactly where
                // loadOrGen placed the map, eased with OutExpo.
                Vector3 endPos = _trans.position;
                Vector3 beginPos = endPos;
                beginPos.y -= 10;
                _trans.position = beginPos;
                _trans.DOMove(endPos, CommonCode.Ex.rand(0.5f, 0.8f)).SetEase(Ease.OutExpo).OnComplete(() =>
                {
                    _moveEnd = true;
                }).OnUpdate(() =>
                {
                    // On every tween update, fixPosOnMapMoveIn is called on each team-1 role that
                    // has an AI, and on the player's AI while a level is running and not changing,
                    // so they are handled on each frame of the rise.
                    foreach (Game_Role role in GameRolesManager.rTeam_1)
                    {
                        if (role.rAi != null)
                        { role.rAi.fixPosOnMapMoveIn(); }
                    }
                    if (Game_Level.rIsInLevel && !Game_Level.rwInst.isInChange() && Game_Level.rwInst.rPlayer.rAi != null)
                    {
                        Game_Level.rwInst.rPlayer.rAi.fixPosOnMapMoveIn();
                    }
                });
            
                // The plank object belongs to the source map and was parked 10 units below
                // _bridgePos when drawBridge created it, so tweening it to _bridgePos raises it
                // together with this map.
                if (_enterBridge != null)
                {
                    Ex_GameObject.to(_enterBridge.rSrc.rMap._bridgeObj, true);
                    _enterBridge.rSrc.rMap._bridgeObj.transform.DOLocalMove(_enterBridge.rSrc.rMap._bridgePos, CommonCode.Ex.rand(0.5f, 0.8f)).SetEase(Ease.OutExpo);
                }

            }
            else
            {
                // Without the rise, the plank is set straight to _bridgePos.
                if (_enterBridge != null)
                {
                    Ex_GameObject.to(_enterBridge.rSrc.rMap._bridgeObj, true);
                    _enterBridge.rSrc.rMap._bridgeObj.transform.localPosition = _enterBridge.rSrc.rMap._bridgePos;
                }
            }

            if (onDelayLoadOrGenMapEvent != null)
                onDelayLoadOrGenMapEvent(this);
        }

        /// <summary>
        /// Allocates one cell per position, width × height in total, stored through setVal_XY with
        /// the map width, plus an empty ground list sized for every cell. Cells start without tiles
        /// until loadTiles fills them. The wall list capacity (width + height) &lt;&lt; 1 doubles
        /// the sum, because + binds tighter than &lt;&lt;; a 10 × 6 map gives 32.
        /// </summary>
        private void initGrids()
        {
            _grids = new Game_TileMap_Grid[_data._wh.x * _data._wh.y];
            _groundGrids = new List<Game_TileMap_Grid>(_grids.Length);
            for (int y = 0; y < _data._wh.y; ++y)
            {
                for (int x = 0; x < _data._wh.x; ++x)
                {
                    Game_TileMap_Grid rawDataGrid = new Game_TileMap_Grid(this, x, y);
                    _grids.setVal_XY(x, y, _data._wh.x, rawDataGrid);
                }
            }

            _walls = new List<Game_TileMap_Wall>(_data._wh.x + _data._wh.y << 1);
        }

        /// <summary>
        /// Builds each tiled cell's adjacency from tiled cells inside this map. The four orthogonal
        /// neighbours are added whenever they are tiled. A diagonal is added only when it and both
        /// orthogonal cells beside that corner are tiled, so paths cannot cut diagonally past a
        /// gap. Example: cell (4, 4) gets (5, 5) only if (5, 4) and (4, 5) also have tiles. Links
        /// to other maps come only through genBridgeGrid.
        /// </summary>
        private void linkGrids()
        {
            for (int y = 0; y < _data._wh.y; ++y)
            {
                for (int x = 0; x < _data._wh.x; ++x)
                {
                    Game_TileMap_Grid grid = getGrid(x, y);
                    if (grid.rwTile == null)
                    { continue; }
                    Game_TileMap_Grid node_up = getGrid(x, y + 1);
                    if (node_up != null && node_up.rwTile != null)
                    {
                        grid._adj.Add(node_up);
                    }

                    Game_TileMap_Grid node_down = getGrid(x, y - 1);
                    if (node_down != null && node_down.rwTile != null)
                    {
                        grid._adj.Add(node_down);
                    }

                    Game_TileMap_Grid node_left = getGrid(x - 1, y);
                    if (node_left != null && node_left.rwTile != null)
                    {
                        grid._adj.Add(node_left);
                    }
                    // detect adjacent node2 and linking...
                    Game_TileMap_Grid node_right = getGrid(x + 1, y);
                    if (node_right != null && node_right.rwTile != null)
                    {
                        grid._adj.Add(node_right);
                    }
                    //斜边
                    Game_TileMap_Grid node_right_angle = getGrid(x + 1, y + 1);
                    if (node_right_angle != null && node_right_angle.rwTile != null && node_right != null && node_right.rwTile != null && node_up != null && node_up.rwTile != null)
                    {
                        grid._adj.Add(node_right_angle);
                    }
                    node_right_angle = getGrid(x + 1, y - 1);
                    if (node_right_angle != null && node_right_angle.rwTile != null && node_right != null && node_right.rwTile != null && node_down != null && node_down.rwTile != null)
                    {
                        grid._adj.Add(node_right_angle);
                    }
                    node_right_angle = getGrid(x - 1, y - 1);
                    if (node_right_angle != null && node_right_angle.rwTile != null && node_left != null && node_left.rwTile != null && node_down != null && node_down.rwTile != null)
                    {
                        grid._adj.Add(node_right_angle);
                    }
                    node_right_angle = getGrid(x - 1, y + 1);
                    if (node_right_angle != null && node_right_angle.rwTile != null && node_left != null && node_left.rwTile != null && node_up != null && node_up.rwTile != null)
                    {
                        grid._adj.Add(node_right_angle);
                    }
                }
            }
        }

        /// <summary>
        /// One cell per map position in row order; unload sets it to null.
        /// </summary>
        private Game_TileMap_Grid[] _grids;
        /// <summary>
        /// Cells that received a base-layer tile, in row order from y = 0. Random placement and
        /// nearest-cell searches draw from this list.
        /// </summary>
        private List<Game_TileMap_Grid> _groundGrids;

        public List<Game_TileMap_Grid> groundGrids
        { get { return _groundGrids; } }

        private Game_TileMap_Bridge _enterBridge;
        private Game_TileMap_Bridge _exitBridge;
        /// <summary>
        /// One record per wall face drawn by genWalls, holding its vertices, its side and its wall
        /// type.
        /// </summary>
        private List<Game_TileMap_Wall> _walls;

        /// <summary>
        /// The map definition passed to loadOrGen. Every size, layer and style setting is read from
        /// it.
        /// </summary>
        private Data_Map _data;

        #endregion

        #region Mono

        /// <summary>
        /// Caches the transform before anything else runs, since loadOrGen and every builder use
        /// _trans.
        /// </summary>
        private void Awake()
        {
            _trans = transform;
        }

        [NonSerialized]
        public bool isBossRoom = false;
        /// <summary>
        /// When true, loadMisc does not place the teleport on this map even if it is the level's
        /// first map.
        /// </summary>
        public bool ignoreTeleport = false;

        /// <summary>
        /// Per-frame values written by Update for the prop material.
        /// </summary>
        Vector3 playerPos = Vector3.zero;
        float depth = 35;
        [NonSerialized]
        public string isHaveRoomEvent = "";

        void Start ()
        { }

        /// <summary>
        /// Feeds the prop material every frame. It passes the player's screen position, taken 2
        /// units above the player, and the camera-to-player distance, with a second depth 2 units
        /// further. Outside a level, or with no player, only _ClipDepth is set, to zero. Maps
        /// without a prop material skip all of this. The material is this map's own instance from
        /// loadMisc, so each map carries its own values.
        /// </summary>
        private void Update()
        {
            if (_render_misc == null || _render_misc.sharedMaterial == null)
            {
                return;
            }

            if (Game_Level.rIsInLevel && Game_Level.rwInst.rPlayer != null)
            {
                playerPos = Glb<Game_CamMgr>.Inst.rCam.WorldToScreenPoint(Game_Level.rwInst.rPlayer.rTrans.position + Vector3.up * 2f);
                _render_misc.sharedMaterial.SetFloat("_CheckHideX", playerPos.x);
                _render_misc.sharedMaterial.SetFloat("_CheckHideY", playerPos.y);
                depth = (Glb<Game_CamMgr>.Inst.rTrans.position - Game_Level.rwInst.rPlayer.rTrans.position).magnitude;
                _render_misc.sharedMaterial.SetFloat("_ClipDepth", depth);
                _render_misc.sharedMaterial.SetFloat("_ClipDepth2", depth + 2);
            }
            else
            {
                _render_misc.sharedMaterial.SetFloat("_ClipDepth", 0);
            }
        }

        /// <summary>
        /// Unloads the main textures of the terrain and prop atlases through Resources.UnloadAsset,
        /// reaching each one through the first sprite definition's material. Any missing link in
        /// that chain skips that atlas. Meshes and materials are left to OnDestroy.
        /// </summary>
        public void UnLoad()
        {
            if (_atlas != null)
            {
                var mat = _atlas.inst?.spriteDefinitions?[0]?.materialInst;
                if (mat != null)
                {
                    var tex = mat.mainTexture;
                    if (tex != null)
                    {
                        Resources.UnloadAsset(tex);
                    }
                }
            }

            if (_atlas_misc != null)
            {
                var mat = _atlas_misc.inst?.spriteDefinitions?[0]?.materialInst;
                if (mat != null)
                {
                    var tex = mat.mainTexture;
                    if (tex != null)
                    {
                        Resources.UnloadAsset(tex);
                    }
                }
            }
        }

        /// <summary>
        /// Releases this map's asset handles, lets every remaining cell react to the map going
        /// away, and stops tweens on the map and plank objects. It then destroys each mesh and
        /// material that the layers hold and destroys the exit bridge.
        /// </summary>
        void OnDestroy()
        {
            ResLoader.ReleaseHandles(_mapHandles);
            if (_grids!=null)
            {
                foreach(var grid in _grids)
                {
                    if (grid != null)
                    grid.OnMapDestroy();
                }
            }

            // DOKill(false) stops running tweens without forcing them to their end state, so the
            // rise tween's completion callback does not run.
            _trans.DOKill(false);
            if (_bridgeObj!=null)
            {
                _bridgeObj.transform.DOKill(false);
            }

            // The meshes were created with HideFlags.DontSave and belong to this map, so they are
            // destroyed explicitly.
            if (_meshFilter != null && _meshFilter.sharedMesh != null)
                Destroy(_meshFilter.sharedMesh);
            if (_render != null && _render.sharedMaterial != null)
                Destroy(_render.sharedMaterial);




            if (_meshFilter_1 != null && _meshFilter_1.sharedMesh != null)
                Destroy(_meshFilter_1.sharedMesh);
            if (_render_1 != null && _render_1.sharedMaterial != null)
                Destroy(_render_1.sharedMaterial);

            if (_meshFilter_clif != null && _meshFilter_clif.sharedMesh != null)
                Destroy(_meshFilter_clif.sharedMesh);
            if (_render_clif != null && _render_clif.sharedMaterial != null)
                Destroy(_render_clif.sharedMaterial);

            if (_meshFilter_2 != null && _meshFilter_2.sharedMesh != null)
                Destroy(_meshFilter_2.sharedMesh);
            if (_render_2 != null && _render_2.sharedMaterial != null)
                Destroy(_render_2.sharedMaterial);

            if (_meshFilter_misc != null && _meshFilter_misc.sharedMesh != null)
                Destroy(_meshFilter_misc.sharedMesh);
            if (_render_misc != null && _render_misc.sharedMaterial != null)
                Destroy(_render_misc.sharedMaterial);


            if (_meshFilter_bridge != null && _meshFilter_bridge.sharedMesh != null)
                Destroy(_meshFilter_bridge.sharedMesh);
            if (_render_bridge != null && _render_bridge.sharedMaterial != null)
                Destroy(_render_bridge.sharedMaterial);

            if (_exitBridge != null)
            {
                _exitBridge.destroy();
            }

        }

        #endregion

        #region  加载

        #region 主流程

        /// <summary>
        /// Uses only the first pending content entry on each call. An entry is a pair: [0] equals
        /// "random" for random content (anything else means preset), and [1] is space-separated
        /// with the type at index 0 and the prefab name at index 2. After placement, the raw [1]
        /// string is recorded in the save data as done for the current level, the game is saved,
        /// and the entry is removed from the caller's list. An unknown type returns before anything
        /// is saved or removed.
        /// </summary>
        private void loadContent(List<string[]> contentData)
        {
            if (contentData == null || contentData.Count < 1)
            {
                return;
            }

            string[] single_content_data = contentData[0];
            if (single_content_data != null)
            {
                bool if_random = single_content_data[0] == "random";
                string[] data = single_content_data[1].Split(' ');
                string type = data.getVal(0, "");

                if (type == _content_addObj)
                { loadContent_addObj(data); }
                else if (type == _content_addTrap)
                { loadContent_addTrap(data); }
                else
                { return; }

                if (if_random)
                {
                    Game_SaveLoad.setRandomContentEnd(
                        Game_Level.rwInst.rData._id
                        , single_content_data[1]);
                }
                else
                {
                    Game_SaveLoad.setPresetContentEnd(
                        Game_Level.rwInst.rData._id
                        , single_content_data[1]);
                }
                Game_SaveLoad.save();
            }

            contentData.RemoveAt(0);
        }

        /// <summary>
        /// Type token for content that places one prefab on a free ground cell.
        /// </summary>
        private const string _content_addObj = "addObj";
        /// <summary>
        /// Loads the named prefab from pfb/tile_misc_obj, with its handle tracked by this map, and
        /// places one copy at the centre of a random ground cell that has no recorded object.
        /// Random cells are drawn until one qualifies. The copy is parented to the map and given
        /// unit scale.
        /// </summary>
        private void loadContent_addObj(string[] data)
        {
            GameObject pfb = ResLoader.Load<GameObject>(string.Format("pfb/tile_misc_obj/{0}", data[2]), _mapHandles);
            if (pfb == null)
            { return; }

            Game_TileMap_Grid grid = randGetGroundGrid();
            while (grid.rwObj != null)
            {
                grid = randGetGroundGrid();
            }

            GameObject @object = GameObject.Instantiate(pfb, grid.rCenterPos, Quaternion.identity);
            @object.transform.parent = _trans;
            @object.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Type token for content that scatters copies of a prefab over distinct free ground cells.
        /// </summary>
        private const string _content_addTrap = "addTrap";
        /// <summary>
        /// Places data[3] copies (default 1) of the named prefab. Each copy goes on a random ground
        /// cell that has no recorded object and whose global key is not yet in _trapUsedPos. Keys
        /// are added as cells are taken, so traps placed on one map never share a cell, even across
        /// separate calls; with data[3] = "3", three copies land on three different cells.
        /// </summary>
        private void loadContent_addTrap(string[] data)
        {
            GameObject pfb = ResLoader.Load<GameObject>(string.Format("pfb/tile_misc_obj/{0}", data[2]), _mapHandles);
            if (pfb == null)
            { return; }

            int count = data.getVal(3, 1);
            for (int ti = 0; ti < count; ++ti)
            {
                Game_TileMap_Grid grid = randGetGroundGrid();
                // Keys use global coordinates in the same "x_y" form as getGlbPosStr.
                var pos = grid.getGlbPos();
                string key = string.Format("{0}_{1}", pos.x, pos.y);
                while (grid.rwObj != null || _trapUsedPos.Contains(key))
                {
                    grid = randGetGroundGrid();
                    pos = grid.getGlbPos();
                    key = string.Format("{0}_{1}", pos.x, pos.y);
                }
                _trapUsedPos.Add(key);
                GameObject go = UnityEngine.Object.Instantiate(pfb, grid.rCenterPos, Quaternion.identity);
                go.transform.parent = _trans;
                go.transform.localScale = Vector3.one;
            }
        }


        /// <summary>
        /// Public entry for a world-position lookup limited to this map.
        /// </summary>
        public Game_TileMap_Grid getGridByWordPos(Vector3 pos)
        {
            return getGrid(pos);
        }

        /// <summary>
        /// Turns a world position into this map's cell indices: subtract the map position, scale x
        /// and z by Const._tileDiv, then floor. Flooring means a point just left of or below the
        /// map gives -1 and therefore null. With a _tileDiv of 0.5, for example, a local x of 3.2
        /// lands in column 1. Height is ignored.
        /// </summary>
        private Game_TileMap_Grid getGrid(Vector3 pos)
        {
            pos -= _trans.position;
            int x = (pos.x * Const._tileDiv.x).floor();
            int y = (pos.z * Const._tileDiv.y).floor();
            return getGrid(x, y);
        }

        /// <summary>
        /// Bounds-checked cell read: null for any index outside 0..width-1 and 0..height-1, so
        /// neighbour probes at the border need no extra checks.
        /// </summary>
        public Game_TileMap_Grid getGrid(int x, int y)
        {
            if (x >= 0 && x < _data._wh.x && y >= 0 && y < _data._wh.y)
            {
                return _grids.getVal_XY(x, y, _data._wh.x);
            }
            return null;
        }

        /// <summary>
        /// Random pick from the ground list; the callers in this class keep drawing until the pick
        /// is free.
        /// </summary>
        public Game_TileMap_Grid randGetGroundGrid()
        {
            return _groundGrids.randGet();
        }

        /// <summary>
        /// Nearest unblocked ground cell to pos on the XZ plane, by squared distance to cell
        /// centres. Returns null when every cell is blocked or lies 1000 units or more away, since
        /// 1000 squared is the starting bound.
        /// </summary>
        public Game_TileMap_Grid getClosetStandGrid(Vector3 pos)
        {
            float disMin = 1000000;
            Game_TileMap_Grid rst = null;
            foreach (Game_TileMap_Grid grid in _groundGrids)
            {
                if (grid == null || grid.isBlocked())
                { continue; }

                Vector3 offset = grid.rCenterPos - pos;
                offset.y = 0;//忽略Y
                float dist = offset.sqrMagnitude;
                if (dist < disMin)
                {
                    disMin = dist;
                    rst = grid;
                }
            }
            return rst;
        }

        #endregion

        #region 地形相关

        #region 参数

        /// <summary>
        /// Handles for assets this map loads through ResLoader (prefabs and materials); clear and
        /// OnDestroy release them.
        /// </summary>
        private readonly List<HandleBase> _mapHandles = new List<HandleBase>(4);

        private MeshFilter _meshFilter;
        /// <summary>
        /// Ground tile renderer on the map object itself. Its material is shared by the edge,
        /// cliff, wall and plank layers, and its mesh by the terrain collider.
        /// </summary>
        private MeshRenderer _render;

        /// <summary>
        /// Sprite collection of the first base-layer tile. Every terrain, edge, cliff, wall, plank
        /// and bridge-prop quad looks its sprite id up in this one collection.
        /// </summary>
        tk2dSpriteCollectionData _atlas;

        #region Mesh Buf

        /// <summary>
        /// Mesh buffers: each quad adds 4 vertices, 4 normals, 4 UVs and 6 indices. drawEnd turns
        /// them into a mesh and sets them to null. The same pattern repeats for every layer below.
        /// </summary>
        private List<Vector3> _vBuf;
        private List<int> _iBuf;
        private List<Vector3> _nBuf;
        private List<Vector2> _uvBuf;

        #endregion

        #region 边

        /// <summary>
        /// Edge layer: transition strips along tile borders, drawn by drawQuad with isTerrain false
        /// into the _1 buffers.
        /// </summary>
        GameObject _edgeObj;
        private MeshFilter _meshFilter_1;
        private MeshRenderer _render_1;

        #region Mesh Buf
        private List<Vector3> _vBuf_1;
        private List<int> _iBuf_1;
        private List<Vector3> _nBuf_1;
        private List<Vector2> _uvBuf_1;
        #endregion

        #endregion

        #region 悬崖

        /// <summary>
        /// Cliff layer: faces that hang below the right and lower borders of tiled cells.
        /// </summary>
        GameObject _clifObj;
        private MeshFilter _meshFilter_clif;
        private MeshRenderer _render_clif;

        #region Mesh Buf
        private List<Vector3> _vBuf_clif;
        private List<int> _iBuf_clif;
        private List<Vector3> _nBuf_clif;
        private List<Vector2> _uvBuf_clif;
        #endregion

        #endregion

        #region 墙

        /// <summary>
        /// Wall layer built by genWalls; _wallCol uses its mesh.
        /// </summary>
        GameObject _wallObj;
        private MeshFilter _meshFilter_2;
        private MeshRenderer _render_2;
        private MeshCollider _wallCol;

        #region Mesh Buf
        private List<Vector3> _vBuf_2;
        private List<int> _iBuf_2;
        private List<Vector3> _nBuf_2;
        private List<Vector2> _uvBuf_2;
        #endregion

        /// <summary>
        /// Wall quads added so far; multiplied by 4 it gives the first vertex index of the next
        /// wall quad.
        /// </summary>
        private int _quadCount_2;

        #endregion

        #region 桥

        /// <summary>
        /// Plank object drawn on this map when it is a bridge source; another map's delayLoadOrGen
        /// shows it and moves it into place.
        /// </summary>
        [NonSerialized]
        public GameObject _bridgeObj;//外部需要
        private MeshFilter _meshFilter_bridge;
        private MeshRenderer _render_bridge;
        /// <summary>
        /// Collider on the scene_air layer that uses the plank mesh; every bridge built from this
        /// map receives it.
        /// </summary>
        [NonSerialized]
        public MeshCollider _bridgeCol;
        /// <summary>
        /// Local position that puts the plank object's origin on the map root's origin, so plank
        /// vertices given in root space land in the right place.
        /// </summary>
        private Vector3 _bridgePos;

        #region Mesh Buf
        private List<Vector3> _vBuf_bridge;
        private List<int> _iBuf_bridge;
        private List<Vector3> _nBuf_bridge;
        private List<Vector2> _uvBuf_bridge;
        #endregion

        //杂项
        tk2dSpriteCollectionData _atlas_misc;
        /// <summary>
        /// Prop layer. Its sprites come from _atlas_misc, the collection of the first prop drawn,
        /// and loadMisc gives the mesh its own material.
        /// </summary>
        private GameObject _miscObj;
        private MeshFilter _meshFilter_misc;
        private MeshRenderer _render_misc;

        #region Mesh Buf
        private List<Vector3> _vBuf_misc;
        private List<int> _iBuf_misc;
        private List<Vector3> _nBuf_misc;
        private List<Vector2> _uvBuf_misc;
        #endregion

        private int _quadCount_misc;
        #endregion

        private Transform _trans;

        /// <summary>
        /// Base for initial buffer capacities only, e.g. 1024 &lt;&lt; 3 = 8192 vertices; the lists
        /// still grow past it.
        /// </summary>
        private static int _defGridSize = 1024;

        /// <summary>
        /// Quad counters for each layer, reset when that layer's buffers are created. The indices
        /// of each quad start at its counter × 4.
        /// </summary>
        private int _quadCount;
        private int _quadCount_1;
        private int _quadCount_clif;
        private int _quadCount_bridge;

        /// <summary>
        /// Drawn once per loadTiles between -10000 and 10000 and shared by every height and wave
        /// lookup, so the tiles, walls, cliffs and props of one map follow one surface. A rebuilt
        /// map gets a new surface.
        /// </summary>
        private float _randHeightsSeed;
        /// <summary>
        /// Height amplitude passed to every ground height lookup, taken from the map's custom
        /// properties.
        /// </summary>
        private float _heightScale;

        /// <summary>
        /// Prepares the ground, edge and cliff layers. Components and child objects are created
        /// only the first time, while buffers and quad counters are reset on every call, so a
        /// rebuild starts empty. None of these renderers casts shadows or produces motion vectors;
        /// the cliff renderer also receives no shadows.
        /// </summary>
        private void drawStart()
        {
            #region 地砖

            if (_meshFilter == null)
            {
                _meshFilter = gameObject.AddComponent<MeshFilter>();
            }

            if (_render == null)
            {
                _render = gameObject.AddComponent<MeshRenderer>();
                _render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _render.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
            }

            _vBuf = new List<Vector3>(_defGridSize << 3);
            _iBuf = new List<int>(_defGridSize << 3 + _defGridSize << 1);
            _nBuf = new List<Vector3>(_vBuf.Capacity);
            _uvBuf = new List<Vector2>(_vBuf.Capacity);
            _quadCount = 0;
            #endregion

            #region 边

            // The edge and cliff children use an identity local transform under the map, so their
            // vertices share the ground's local space.
            if (_edgeObj == null)
            {
                _edgeObj = new GameObject("edges");
                _edgeObj.transform.parent = _trans;
                _edgeObj.transform.localPosition = Vector3.zero;
                _edgeObj.transform.localEulerAngles = Vector3.zero;
                _edgeObj.transform.localScale = Vector3.one;
                _meshFilter_1 = _edgeObj.AddComponent<MeshFilter>();
                _render_1 = _edgeObj.AddComponent<MeshRenderer>();
                _render_1.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _render_1.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
            }

            _vBuf_1 = new List<Vector3>(_defGridSize << 3);
            _iBuf_1 = new List<int>(_defGridSize << 3 + _defGridSize << 1);
            _nBuf_1 = new List<Vector3>(_vBuf_1.Capacity);
            _uvBuf_1 = new List<Vector2>(_vBuf_1.Capacity);
            _quadCount_1 = 0;

            #endregion

            #region 悬崖

            if (_clifObj == null)
            {
                _clifObj = new GameObject("clif");
                _clifObj.transform.parent = _trans;
                _clifObj.transform.localPosition = Vector3.zero;
                _clifObj.transform.localEulerAngles = Vector3.zero;
                _clifObj.transform.localScale = Vector3.one;
                _meshFilter_clif = _clifObj.AddComponent<MeshFilter>();
                _render_clif = _clifObj.AddComponent<MeshRenderer>();
                _render_clif.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _render_clif.receiveShadows = false;
                _render_clif.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
            }

            _vBuf_clif = new List<Vector3>(_defGridSize << 3);
            _iBuf_clif = new List<int>(_defGridSize << 3 + _defGridSize << 1);
            _nBuf_clif = new List<Vector3>(_vBuf_clif.Capacity);
            _uvBuf_clif = new List<Vector2>(_vBuf_clif.Capacity);
            _quadCount_clif = 0;
            #endregion
        }

        //地砖、贴花、边与悬崖
        private void loadTiles()
        {
            // Layer 0 holds the ground tiles and the optional layer 1 holds decals. tileOrder maps
            // each name in the space-separated tileOrder property to its index: "grass sand" gives
            // grass 0 and sand 1. That order sets both the small downward offset of each tile and
            // which tile's edges are drawn over which.
            Data_Layer baseLayer = _data._layers[0];
            Data_Layer decalLayer = _data._layers.getVal(1, (Data_Layer)null);
            HashSet<Data_Tile> usedTiles = new HashSet<Data_Tile>();
            string[] orderKeys = _data._customProps.tileOrder.Split(' ');
            Dictionary<string, float> tileOrder = new Dictionary<string, float>(8);
            for (int oi = 0; oi < orderKeys.Length; ++oi)
            {
                tileOrder[orderKeys[oi]] = oi;
            }

            //未配置的地砖排在最后
            Func<string, float> func_getTileOrder = (string key) =>
            {
                // A name missing from the property is added on first use with the next free index,
                // so with "grass sand" an unknown "rock" becomes 2 and keeps 2 afterwards.
                float order = tileOrder.getVal(key, -1f);
                if (order < 0)
                {
                    order = tileOrder.Count;
                    tileOrder[key] = tileOrder.Count;
                }
                return order;
            };

            // The seed is drawn before any quad, because every drawQuad call below reads it for
            // heights.
            _randHeightsSeed = UnityEngine.Random.Range(-10000f, 10000f);
            _heightScale = _data._customProps.heightScale;
            // Cells painted with the dummy wall object get only a wall flag; they get no quad and
            // do not join the ground list.
            GameObject dummyWall = Vals.Inst._dummyWall;

            for (int y = 0; y < _data._wh.y; ++y)
            {
                for (int x = 0; x < _data._wh.x; ++x)
                {
                    Data_Obj obj = baseLayer._grids.getVal_XY(x, y, _data._wh.x);
                    if (obj == null)
                    { continue; }

                    if (obj.gameObject == dummyWall)
                    {
                        getGrid(x, y).rwIsWall = true;
                        continue;
                    }

                    Data_Tile tile = obj as Data_Tile;
                    if (tile == null)
                    {
                        // Any other non-tile object in the base layer stops the build with an
                        // exception naming it.
                        throw new UnityException("no data tile : " + obj.name);
                    }

                    // The first tile found sets the atlas for the whole map.
                    if (_atlas == null)
                    {
                        _atlas = tile._spr.Collection;
                    }

                    usedTiles.Add(tile);
                    float order = func_getTileOrder(tile.name);
                    // Each tile is lowered by its order × 0.01: grass (0) sits at 0 and sand (1)
                    // at -0.01, so earlier-listed tiles stay on top where quads overlap. The
                    // sprite is a random pick from the tile's list, and rotation and flip are
                    // random unless the tile fixes them (-1 means random). The returned corners
                    // are kept on the cell for cliffs and bridges.
                    Vector3[] verts = drawQuad(true, tile.getSprIdList(eTileGrpType.tile).randGet(), x, -order * 0.01f, y,
                        (eUvType)(tile.rFixedUvDir == -1 ? UnityEngine.Random.Range(0, 4) : tile.rFixedUvDir),
                        (eUvFlip)(tile.rFixedUvFlip == -1 ? UnityEngine.Random.Range(0, 4) : tile.rFixedUvFlip));
                    Game_TileMap_Grid grid = getGrid(x, y);
                    grid.rwVertices = verts;
                    grid.rwTile = tile;
                    _groundGrids.Add(grid);
                }
            }

            //贴花层
            if (decalLayer != null)
            {
                // Decals go into the same ground mesh 0.01 above zero and leave the cell data
                // untouched. A decal group draws each item at its offset cell and skips offsets
                // outside the map.
                for (int y = 0; y < _data._wh.y; ++y)
                {
                    for (int x = 0; x < _data._wh.x; ++x)
                    {
                        Data_Obj obj = decalLayer._grids.getVal_XY(x, y, _data._wh.x);
                        Data_Tile tile = obj as Data_Tile;
                        if (tile != null)
                        {
                            drawQuad(true, tile.getSprIdList(eTileGrpType.tile).randGet(), x, 0.01f, y,
                                (eUvType)(tile.rFixedUvDir == -1 ? UnityEngine.Random.Range(0, 4) : tile.rFixedUvDir),
                                (eUvFlip)(tile.rFixedUvFlip == -1 ? UnityEngine.Random.Range(0, 4) : tile.rFixedUvFlip));
                        }
                        else
                        {
                            Data_DecalGrp decalGrp = obj as Data_DecalGrp;
                            if (decalGrp != null)
                            {
                                foreach (Data_DecalGrp_Item item in decalGrp.rItemList)
                                {
                                    int dx = x + item._offset.x;
                                    int dy = y + item._offset.y;
                                    if (getGrid(dx, dy) != null)
                                    {
                                        drawQuad(true, item._sprId, dx, 0.01f, dy, eUvType.up, eUvFlip.none);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //根据四周同类地砖计算边
            Func<Data_Tile, int, int, TileEdge> func_getEdge = (Data_Tile typeCfg, int x, int y) =>
            {
                // Chooses the edge piece of typeCfg, if any, for cell (x, y). Nothing is drawn on
                // a cell holding that same tile or a tile listed earlier, so a tile's edges spill
                // only onto empty cells and tiles listed later. The neighbours holding typeCfg
                // then form a mask: 1 up, 2 right, 4 down, 8 left.
                float order = func_getTileOrder(typeCfg.name);
                Game_TileMap_Grid grid = getGrid(x, y);
                if (grid != null && grid.rwTile != null)
                {
                    if (grid.rwTile == typeCfg)
                    { return TileEdge._null; }
                    if (order > func_getTileOrder(grid.rwTile.name))
                    { return TileEdge._null; }
                }

                int flag = 0;
                Game_TileMap_Grid up = getGrid(x, y + 1);
                Game_TileMap_Grid right = getGrid(x + 1, y);
                Game_TileMap_Grid down = getGrid(x, y - 1);
                Game_TileMap_Grid left = getGrid(x - 1, y);
                if (up != null && up.rwTile == typeCfg)
                { flag |= 1; }
                if (right != null && right.rwTile == typeCfg)
                { flag |= 2; }
                if (down != null && down.rwTile == typeCfg)
                { flag |= 4; }
                if (left != null && left.rwTile == typeCfg)
                { flag |= 8; }

                // One neighbour gives edge_1 facing it. Two adjacent neighbours (3, 6, 12, 9) give
                // edge_2 corners. Two opposite neighbours (5, 10) give edge_2a. Three (7, 11, 13,
                // 14) give edge_3 facing away from the missing side; 7 (up, right, down) gives
                // right. Four give edge_4. A mask of 0, or a tile without that group, gives
                // nothing.
                switch (flag)
                {
                    case 1:
                    case 2:
                    case 4:
                    case 8:
                        {
                            if (!typeCfg.hasEdge(eTileGrpType.edge_1))
                            { return TileEdge._null; }
                            eTileEdgeDir edgeDir = eTileEdgeDir.none;
                            switch (flag)
                            {
                                case 1: edgeDir = eTileEdgeDir.up; break;
                                case 2: edgeDir = eTileEdgeDir.right; break;
                                case 4: edgeDir = eTileEdgeDir.down; break;
                                case 8: edgeDir = eTileEdgeDir.left; break;
                            }
                            return new TileEdge(eTileGrpType.edge_1, edgeDir);
                        }

                    case 3:
                    case 6:
                    case 9:
                    case 12:
                        {
                            if (!typeCfg.hasEdge(eTileGrpType.edge_2))
                            { return TileEdge._null; }
                            eTileEdgeDir edgeDir = eTileEdgeDir.none;
                            switch (flag)
                            {
                                case 3: edgeDir = eTileEdgeDir.up; break;
                                case 6: edgeDir = eTileEdgeDir.right; break;
                                case 12: edgeDir = eTileEdgeDir.down; break;
                                case 9: edgeDir = eTileEdgeDir.left; break;
                            }
                            return new TileEdge(eTileGrpType.edge_2, edgeDir);
                        }

                    case 5:
                    case 10:
                        {
                            if (!typeCfg.hasEdge(eTileGrpType.edge_2a))
                            { return TileEdge._null; }
                            eTileEdgeDir edgeDir = flag == 5 ? eTileEdgeDir.up : eTileEdgeDir.right;
                            return new TileEdge(eTileGrpType.edge_2a, edgeDir);
                        }

                    case 7:
                    case 11:
                    case 13:
                    case 14:
                        {
                            if (!typeCfg.hasEdge(eTileGrpType.edge_3))
                            { return TileEdge._null; }
                            eTileEdgeDir edgeDir = eTileEdgeDir.none;
                            switch (flag)
                            {
                                case 11: edgeDir = eTileEdgeDir.up; break;
                                case 7: edgeDir = eTileEdgeDir.right; break;
                                case 14: edgeDir = eTileEdgeDir.down; break;
                                case 13: edgeDir = eTileEdgeDir.left; break;
                            }
                            return new TileEdge(eTileGrpType.edge_3, edgeDir);
                        }

                    case 15:
                        {
                            if (!typeCfg.hasEdge(eTileGrpType.edge_4))
                            { return TileEdge._null; }
                            return new TileEdge(eTileGrpType.edge_4, eTileEdgeDir.up);
                        }

                    default:
                        return TileEdge._null;
                }
            };

            // Edges are scanned one tile type at a time over a ring one cell wider than the map,
            // so border tiles also get edge pieces outside the map. They go into the edge mesh
            // with the same order offset as the tile's own quads.
            foreach (Data_Tile tile in usedTiles)
            {
                float order = func_getTileOrder(tile.name);
                for (int y = -1; y <= _data._wh.y; ++y)
                {
                    for (int x = -1; x <= _data._wh.x; ++x)
                    {
                        TileEdge edge = func_getEdge(tile, x, y);
                        if (edge._type == TileEdge._null._type)
                        { continue; }

                        eUvType uvType;
                        switch (edge._dir)
                        {
                            case eTileEdgeDir.up: uvType = eUvType.up; break;
                            case eTileEdgeDir.right: uvType = eUvType.right; break;
                            case eTileEdgeDir.down: uvType = eUvType.down; break;
                            case eTileEdgeDir.left: uvType = eUvType.left; break;
                            default: uvType = eUvType.up; break;
                        }

                        eUvFlip uvFlip;
                        switch (edge._type)
                        {
                            case eTileGrpType.edge_1:
                            case eTileGrpType.edge_3:
                            case eTileGrpType.edge_2a:
                                // edge_1, edge_3 and edge_2a may be mirrored on x at random,
                                // edge_2 never is, and edge_4 takes any flip value counted by
                                // enumCount.
                                uvFlip = UnityEngine.Random.Range(0, 2) == 1 ? eUvFlip.x : eUvFlip.none;
                                break;
                            case eTileGrpType.edge_2:
                                uvFlip = eUvFlip.none;
                                break;
                            case eTileGrpType.edge_4:
                                uvFlip = (eUvFlip)UnityEngine.Random.Range(0, CommonCode.Ex.enumCount(eUvFlip.none));
                                break;
                            default:
                                uvFlip = eUvFlip.none;
                                break;
                        }

                        drawQuad(false, tile.getSprIdList(edge._type).randGet(), x, -order * 0.01f, y, uvType, uvFlip);
                    }
                }
            }

            //悬崖
            float clifHeight = _data._clif.rClifHeight;
            // Each tiled cell whose right or lower neighbour is empty or off the map gets a cliff
            // face on that side. Emptiness on the other side marks an outer corner. A tiled
            // diagonal beyond the face (upper right for right faces, lower left for lower faces)
            // marks an inner corner. drawQuad_clif uses both flags to shape the face.
            float clifWave = _data._clif.rClifWave;
            float clifWaveOffset = _data._clif.rClifWaveOffset;
            for (int y = 0; y < _data._wh.y; ++y)
            {
                for (int x = 0; x < _data._wh.x; ++x)
                {
                    Game_TileMap_Grid grid = getGrid(x, y);
                    if (grid.rwTile == null)
                    { continue; }

                    Game_TileMap_Grid right = getGrid(x + 1, y);
                    Game_TileMap_Grid down = getGrid(x, y - 1);
                    Game_TileMap_Grid upRight = getGrid(x + 1, y + 1);
                    Game_TileMap_Grid downLeft = getGrid(x - 1, y - 1);
                    bool rightEmpty = right == null || right.rwTile == null;
                    bool downEmpty = down == null || down.rwTile == null;

                    if (rightEmpty)
                    {
                        drawQuad_clif(clifHeight, _data._clif.getSprIdList().randGet(), grid, eTileEdgeDir.right, clifWave, clifWaveOffset,
                            downEmpty, upRight != null && upRight.rwTile != null);
                    }

                    if (downEmpty)
                    {
                        drawQuad_clif(clifHeight, _data._clif.getSprIdList().randGet(), grid, eTileEdgeDir.down, clifWave, clifWaveOffset,
                            rightEmpty, downLeft != null && downLeft.rwTile != null);
                    }
                }
            }
        }

        /// <summary>
        /// Sprite-id overload: resolves the id in _atlas, then draws.
        /// </summary>
        private Vector3[] drawQuad(bool isTerrain, string sprId, float x, float y, float z, eUvType uvType = eUvType.up, eUvFlip uvFlip = eUvFlip.none)
        {
            var sprData = _atlas.GetSpriteDefinition(sprId);
            return drawQuad(isTerrain, sprData, new Vector3(x, y, z), uvType, uvFlip);
        }

        private Vector3[] drawQuad(bool isTerrain, tk2dSpriteDefinition sprData, float x, float y, float z, eUvType uvType = eUvType.up, eUvFlip uvFlip = eUvFlip.none)
        {
            return drawQuad(isTerrain, sprData, new Vector3(x, y, z), uvType, uvFlip);
        }

        /// <summary>
        /// Adds one flat-lying quad for cell (x, z) to the ground or edge buffers and returns its
        /// corners. Corner 0 is at the cell's low x and low z, 1 is one tile further in z, 2 is the
        /// far corner and 3 is one tile further in x. Each corner is raised by the height lookup at
        /// its own position, so quads sharing a corner pass the same coordinates and meet without
        /// seams. The triangles are 0-1-3 and 1-2-3.
        /// </summary>
        private Vector3[] drawQuad(bool isTerrain, tk2dSpriteDefinition sprData, Vector3 pos, eUvType uvType, eUvFlip uvFlip)
        {
            var verts = new Vector3[4];
            var normals = new Vector3[4];
            var uv = new Vector2[4];
            //应该是按最大边长缩放，但这样结果看起来更糟糕
            Vector2 tileSize = Const._tileSize;

            // Cell coordinates become map-local units: with a tile width of 2, cell 3 starts at x
            // = 6.
            pos.x *= tileSize.x;
            pos.z *= tileSize.y;

            verts[0] = pos;
            verts[0].y += TerrainGen_PN.getVal(pos.x, pos.z, _randHeightsSeed, 0.05f, _heightScale);
            pos.z += tileSize.y;
            verts[1] = pos;
            verts[1].y += TerrainGen_PN.getVal(pos.x, pos.z, _randHeightsSeed, 0.05f, _heightScale);
            pos.x += tileSize.x;
            verts[2] = pos;
            verts[2].y += TerrainGen_PN.getVal(pos.x, pos.z, _randHeightsSeed, 0.05f, _heightScale);
            pos.z -= tileSize.y;
            verts[3] = pos;
            verts[3].y += TerrainGen_PN.getVal(pos.x, pos.z, _randHeightsSeed, 0.05f, _heightScale);

            // Corner normals are cross products of the triangles' edges: corners 0, 1 and 3 take
            // the first triangle's value and corner 2 takes the second's. They are not normalised
            // here.
            normals[0] = Vector3.Cross(verts[1] - verts[0], verts[3] - verts[1]);
            normals[1] = normals[0];
            normals[3] = normals[0];
            normals[2] = Vector3.Cross(verts[2] - verts[1], verts[3] - verts[2]);
            // Index offset is the counter × 4: the third quad (count 2) uses vertices 8 to 11. The
            // counter must match the buffer the vertices go into.
            int iShift_st = isTerrain ? _quadCount << 2 : _quadCount_1 << 2;
            int[] tri = new int[6] { 0 + iShift_st, 1 + iShift_st, 3 + iShift_st, 1 + iShift_st, 2 + iShift_st, 3 + iShift_st };

            if (isTerrain)
            { ++_quadCount; }
            else
            { ++_quadCount_1; }

            // The row is chosen by the rotation enum, and for corners 0 to 3 it names which of the
            // sprite's UV entries to use. The flip cases then reorder those picks, and which
            // reordering means an x or a y flip swaps between the up/down and right/left
            // rotations.
            int[] uvs_i = _uvI[(int)uvType];
            var uvsTmp = sprData.uvs;
            switch (uvFlip)
            {
                case eUvFlip.x:
                    switch (uvType)
                    {
                        case eUvType.up:
                        case eUvType.down:
                            {
                                uv[0] = uvsTmp[uvs_i[3]];
                                uv[1] = uvsTmp[uvs_i[2]];
                                uv[2] = uvsTmp[uvs_i[1]];
                                uv[3] = uvsTmp[uvs_i[0]];
                                break;
                            }

                        case eUvType.right:
                        case eUvType.left:
                            {
                                uv[0] = uvsTmp[uvs_i[1]];
                                uv[1] = uvsTmp[uvs_i[0]];
                                uv[2] = uvsTmp[uvs_i[3]];
                                uv[3] = uvsTmp[uvs_i[2]];
                                break;
                            }
                    }

                    break;

                case eUvFlip.y:
                    switch (uvType)
                    {
                        case eUvType.right:
                        case eUvType.left:
                            {
                                uv[0] = uvsTmp[uvs_i[3]];
                                uv[1] = uvsTmp[uvs_i[2]];
                                uv[2] = uvsTmp[uvs_i[1]];
                                uv[3] = uvsTmp[uvs_i[0]];
                                break;
                            }

                        case eUvType.up:
                        case eUvType.down:
                            {
                                uv[0] = uvsTmp[uvs_i[1]];
                                uv[1] = uvsTmp[uvs_i[0]];
                                uv[2] = uvsTmp[uvs_i[3]];
                                uv[3] = uvsTmp[uvs_i[2]];
                                break;
                            }
                    }
                    break;

                case eUvFlip.xy:
                    {
                        uv[0] = uvsTmp[uvs_i[2]];
                        uv[1] = uvsTmp[uvs_i[3]];
                        uv[2] = uvsTmp[uvs_i[0]];
                        uv[3] = uvsTmp[uvs_i[1]];
                        break;
                    }

                default:
                    {
                        uv[0] = uvsTmp[uvs_i[0]];
                        uv[1] = uvsTmp[uvs_i[1]];
                        uv[2] = uvsTmp[uvs_i[2]];
                        uv[3] = uvsTmp[uvs_i[3]];
                        break;
                    }
            }

            if (isTerrain)
            {
                _vBuf.AddRange(verts);
                _iBuf.AddRange(tri);
                _nBuf.AddRange(normals);
                _uvBuf.AddRange(uv);
            }
            else
            {
                _vBuf_1.AddRange(verts);
                _iBuf_1.AddRange(tri);
                _nBuf_1.AddRange(normals);
                _uvBuf_1.AddRange(uv);
            }

            return verts;
        }
        #endregion

        #region 悬崖

        /// <summary>
        /// Sprite-id overload for cliff faces; the id is resolved in the terrain atlas.
        /// </summary>
        private Vector3[] drawQuad_clif(float clifHeight, string sprId, Game_TileMap_Grid grid, eTileEdgeDir dir, float waveScale, float waveOffset, bool isCorner, bool isInner)
        {
            var sprData = _atlas.GetSpriteDefinition(sprId);
            return drawQuad_clif(clifHeight, sprData, grid, dir, waveScale, waveOffset, isCorner, isInner);
        }

        /// <summary>
        /// Adds one cliff face that hangs below the right or lower edge of a tiled cell. The top
        /// corners (1 and 2) are that edge's two ground vertices, and the bottom corners (0 and 3)
        /// are clifHeight lower. With a wave scale under 0.01 the face drops straight down.
        /// Otherwise each bottom corner is pulled toward the cell by a noise amount plus
        /// waveOffset; LerpUnclamped lets that amount leave 0..1, which gives an uneven lower rim.
        /// </summary>
        private Vector3[] drawQuad_clif(float clifHeight, tk2dSpriteDefinition sprData, Game_TileMap_Grid grid, eTileEdgeDir dir, float waveScale, float waveOffset, bool isCorner, bool isInner)
        {
            var verts = new Vector3[4];
            var normals = new Vector3[4];
            var uv = new Vector2[4];

            //开口朝外
            var mapVerts = grid.rwVertices;

            //悬崖顶点与格子同高
            if (waveScale < 0.01f)
            {
                // Right faces use the cell's corners 3 and 2 (its high-x edge), and lower faces
                // use corners 0 and 3 (its low-z edge). Any other direction is treated as lower.
                switch (dir)
                {
                    case eTileEdgeDir.right:
                        {
                            verts[1] = mapVerts[3];
                            verts[2] = mapVerts[2];
                            break;
                        }

                    case eTileEdgeDir.down:
                    default:
                        {
                            verts[1] = mapVerts[0];
                            verts[2] = mapVerts[3];
                            break;
                        }
                }

                verts[0] = verts[1];
                verts[0].y -= clifHeight;
                verts[3] = verts[2];
                verts[3].y -= clifHeight;
            }
            else
            {
                switch (dir)
                {
                    case eTileEdgeDir.right:
                        {
                            verts[1] = mapVerts[3];
                            verts[2] = mapVerts[2];
                            //EW（左上角朝东）的转折点的转折参考点为东南角，嵌入的参考点为NW中点的下方（WE中）左边（高）右边（低）
                            float leftWaveScale = TerrainGen_PN.getVal(mapVerts[3].x - clifHeight, mapVerts[3].z - clifHeight, _randHeightsSeed, 0.05f, waveScale) + waveOffset;
                            // On an inner corner the far bottom corner gets no wave (amount 0) and
                            // is later shifted 3 units along +x and -z instead.
                            float rightWaveScale = isInner ? 0 : TerrainGen_PN.getVal(mapVerts[2].x - clifHeight, mapVerts[2].z - clifHeight, _randHeightsSeed, 0.05f, waveScale) + waveOffset;
                          
                            // On an outer corner (the lower side also empty) the near bottom
                            // corner is pulled toward the cell's corner 1 instead of along the
                            // edge toward corner 0.
                            verts[0] = isCorner ? Vector3.LerpUnclamped(mapVerts[3], mapVerts[1], leftWaveScale) : Vector3.LerpUnclamped(mapVerts[3], mapVerts[0], leftWaveScale);
                            verts[0].y -= clifHeight;
                            verts[3] = Vector3.LerpUnclamped(mapVerts[2], mapVerts[1], rightWaveScale);
                            verts[3].y -= clifHeight;
                          
                            // The inner-corner shift for right faces moves the far bottom corner.
                            if (isInner)
                            { verts[3] += new Vector3(3, 0, -3); }
                            break;
                        }

                    case eTileEdgeDir.down:
                    default:
                        {
                            //EW（左上角朝东）的转折点的转折参考点为西北角，嵌入的参考点指向西中点（WE左右两边的中点）  左边（正好嵌入中点）
                            //右边 （北元素角的落点向南（符合大部分绘制效果））
                            verts[1] = mapVerts[0];
                            verts[2] = mapVerts[3];
                            float leftWaveScale = isInner? 0 : TerrainGen_PN.getVal(mapVerts[0].x - clifHeight, mapVerts[0].z - clifHeight, _randHeightsSeed, 0.05f, waveScale) + waveOffset;
                            float rightWaveScale = TerrainGen_PN.getVal(mapVerts[3].x - clifHeight, mapVerts[3].z - clifHeight, _randHeightsSeed, 0.05f, waveScale) + waveOffset;
                          
                            verts[0] = Vector3.LerpUnclamped(mapVerts[0], mapVerts[1], leftWaveScale);
                            verts[0].y -= clifHeight;
                            verts[3] = isCorner ? Vector3.LerpUnclamped(mapVerts[3], mapVerts[1], rightWaveScale) : Vector3.LerpUnclamped(mapVerts[3], mapVerts[2], rightWaveScale);
                            verts[3].y -= clifHeight;

                            // For lower faces the same shift moves the near bottom corner, the one
                            // on the side of the tiled lower-left diagonal.
                            if (isInner)
                            {verts[0] += new Vector3(3, 0, -3);}
                            break;
                        }
                }
            }


            // One flat normal for the whole face, taken from its first triangle.
            normals[0] = Vector3.Cross(verts[1] - verts[0], verts[3] - verts[1]);
            normals[1] = normals[0];
            normals[3] = normals[0];
            normals[2] = normals[0];
            int iShift_st = _quadCount_clif << 2;
            int[] tri = new int[6] { 0 + iShift_st, 1 + iShift_st, 3 + iShift_st, 1 + iShift_st, 2 + iShift_st, 3 + iShift_st };

            ++_quadCount_clif;

            // Cliff sprites are never rotated or flipped; the UV row is fixed.
            int[] uvs_i = _uvI[(int)eUvFlip.none];
            var uvsTmp = sprData.uvs;
            switch (eUvFlip.none)
            {
                default:
                    {
                        uv[0] = uvsTmp[uvs_i[0]];
                        uv[1] = uvsTmp[uvs_i[1]];
                        uv[2] = uvsTmp[uvs_i[2]];
                        uv[3] = uvsTmp[uvs_i[3]];
                        break;
                    }
            }

            _vBuf_clif.AddRange(verts);
            _iBuf_clif.AddRange(tri);
            _nBuf_clif.AddRange(normals);
            _uvBuf_clif.AddRange(uv);
            return verts;
        }

        #endregion

        #region 墙
        private Vector3[] drawQuad_v(float wallHeight, string sprId, float x, float y, float z, eTileEdgeDir dir)
        {
            var sprData = _atlas.GetSpriteDefinition(sprId);
            return drawQuad_v(wallHeight, sprData, new Vector3(x, y, z), dir);
        }

        /// <summary>
        /// Adds one upright wall face along the right (high-x) or lower (low-z) edge of cell (x,
        /// z). The two bottom corners follow the same ground height lookup as the tiles, and the
        /// top corners sit wallHeight above them. Normals point along +x for right faces and -z
        /// (back) otherwise.
        /// </summary>
        private Vector3[] drawQuad_v(float wallHeight, tk2dSpriteDefinition sprData, Vector3 pos, eTileEdgeDir dir)
        {
            bool isTall = wallHeight > 0.1f;
            var verts = new Vector3[4];
            var normals = new Vector3[4];
            var uv = new Vector2[4];
            //应该是按最大边长缩放，但这样结果看起来更糟糕
            Vector2 tileSize = Const._tileSize;

            pos.x *= tileSize.x;
            pos.z *= tileSize.y;
            if (isTall)
            {
                switch (dir)
                {
                    case eTileEdgeDir.right:
                        {
                            pos.x += tileSize.x;
                            verts[0] = pos;
                            verts[0].y += TerrainGen_PN.getVal(pos.x, pos.z, _randHeightsSeed, 0.05f, _heightScale);
                            pos.z += tileSize.y;
                            verts[3] = pos;
                            verts[3].y += TerrainGen_PN.getVal(pos.x, pos.z, _randHeightsSeed, 0.05f, _heightScale);
                            break;
                        }

                    case eTileEdgeDir.down:
                    default:
                        {
                            verts[0] = pos;
                            verts[0].y += TerrainGen_PN.getVal(pos.x, pos.z, _randHeightsSeed, 0.05f, _heightScale);
                            pos.x += tileSize.x;
                            verts[3] = pos;
                            verts[3].y += TerrainGen_PN.getVal(pos.x, pos.z, _randHeightsSeed, 0.05f, _heightScale);
                            break;
                        }    
                }
                verts[1] = verts[0];
                verts[1].y += wallHeight;
                verts[2] = verts[3];
                verts[2].y += wallHeight;
            }
        
      
            normals[0] = dir == eTileEdgeDir.right ? Vector3.right : Vector3.back;
            normals[1] = normals[0];
            normals[3] = normals[0];
            normals[2] = normals[0];


            int iShift_st = isTall ? _quadCount_2 << 2 : _quadCount_2 << 2;
            int[] tri = new int[6] { 0 + iShift_st, 1 + iShift_st, 3 + iShift_st, 1 + iShift_st, 2 + iShift_st, 3 + iShift_st };

            ++_quadCount_2;

            int[] uvs_i = _uvI[(int)eUvFlip.none];
            var uvsTmp = sprData.uvs;
            switch (eUvFlip.none)
            {
                default:
                    {
                        uv[0] = uvsTmp[uvs_i[0]];
                        uv[1] = uvsTmp[uvs_i[1]];
                        uv[2] = uvsTmp[uvs_i[2]];
                        uv[3] = uvsTmp[uvs_i[3]];
                        break;
                    }
            }



            _vBuf_2.AddRange(verts);
            _iBuf_2.AddRange(tri);
            _nBuf_2.AddRange(normals);
            _uvBuf_2.AddRange(uv);
            return verts;
        }

        //显示背向的墙
        private void drawBack(Vector3[] vertices, Vector3[] normals, Vector2[] uv)
        {
            // Adds a reversed copy of a wall quad so it shows from behind. Reversing the vertex
            // order flips the winding, the normals are negated, and the UVs follow the reversed
            // order.
            int iShift_st = _quadCount_2 << 2;
            int[] tri = new int[6] { 0 + iShift_st, 1 + iShift_st, 3 + iShift_st, 1 + iShift_st, 2 + iShift_st, 3 + iShift_st };
            ++_quadCount_2;

            Vector3[] vertices_new = new Vector3[4] { vertices[3], vertices[2], vertices[1], vertices[0] };
            Vector3[] normals_new = new Vector3[4] { -normals[3], -normals[2], -normals[1], -normals[0] };
            Vector2[] uv_new = (Vector2[])uv.Clone();

            uv_new[0] = uv[3];
            uv_new[3] = uv[0];
            uv_new[1] = uv[2];
            uv_new[2] = uv[1];
            uv_new = new Vector2[4] { uv[3], uv[2], uv[1], uv[0] };
            _vBuf_2.AddRange(vertices_new);
            _iBuf_2.AddRange(tri);
            _nBuf_2.AddRange(normals_new);
            _uvBuf_2.AddRange(uv_new);
        }
        #endregion

        #region 桥
        /// <summary>
        /// Draws the planks for a bridge from src's edge to dest's edge on this map; genBridge
        /// calls it on src's map. It also updates the bridge cells' vertices and creates or reuses
        /// the plank object and its collider. Coordinates are in the map root's space: each end
        /// cell's vertices are offset by its own map's local position and lowered 0.02, so planks
        /// sit just under the tiles and ends on different maps line up. It returns null without a
        /// bridge config, or when no plank quad is made.
        /// </summary>
        public GameObject drawBridge(Game_TileMap_Grid src, Game_TileMap_Grid dest, eGridDir bridgeDir)
        {
            Vector3 srcBridgePos = src.rMap.rTrans.localPosition;
            srcBridgePos.y -= 0.02f;
            Vector3 destBridgePos = dest.rMap.rTrans.localPosition;
            destBridgePos.y -= 0.02f;

            // The vertex arrays are copied so the offsets below leave the end cells' own arrays in
            // map-local space.
            Vector3[] srcVertices = src.rwVertices.Clone() as Vector3[];
            Vector3[] destVertices = dest.rwVertices.Clone() as Vector3[];
 
            srcVertices[0] += srcBridgePos;
            srcVertices[1] += srcBridgePos;
            srcVertices[2] += srcBridgePos;
            srcVertices[3] += srcBridgePos;

            destVertices[0] += destBridgePos;
            destVertices[1] += destBridgePos;
            destVertices[2] += destBridgePos;
            destVertices[3] += destBridgePos;

            Vector3[] drawPoint = new Vector3[2];
            Vector3[] drawPoint_dest = new Vector3[2];
            // Facing edges by direction. Going up, src's top edge (1, 2) meets dest's bottom edge
            // (0, 3); going right, src's edge (2, 3) meets dest's (1, 0). Each pair is ordered so
            // both sides of the plank run straight from one end to the other.
            switch (bridgeDir)
            {
                case eGridDir.up:
                    {
                        drawPoint[0] = srcVertices[1];
                        drawPoint[1] = srcVertices[2];
                        drawPoint_dest[0] = destVertices[0];
                        drawPoint_dest[1] = destVertices[3];
                    }
                    break;
                case eGridDir.down:
                    {
                        drawPoint[0] = srcVertices[3];
                        drawPoint[1] = srcVertices[0];
                        drawPoint_dest[0] = destVertices[2];
                        drawPoint_dest[1] = destVertices[1];
                    }
                    break;
                case eGridDir.left:
                    {
                        drawPoint[0] = srcVertices[0];
                        drawPoint[1] = srcVertices[1];
                        drawPoint_dest[0] = destVertices[3];
                        drawPoint_dest[1] = destVertices[2];
                    }
                    break;
                case eGridDir.right:
                    {
                        drawPoint[0] = srcVertices[2];
                        drawPoint[1] = srcVertices[3];
                        drawPoint_dest[0] = destVertices[1];
                        drawPoint_dest[1] = destVertices[0];
                    }
                    break;
            }


            // dir joins the midpoints of the two facing edges; its length sets the plank count.
            Vector3 midPoint = (drawPoint[0] + drawPoint[1]) * 0.5f;
            Vector3 dir = ((drawPoint_dest[0] + drawPoint_dest[1]) * 0.5f - midPoint);
            Vector3 dirNormal = dir.normalized;
            float dirMagnitude = dir.magnitude;
            if (_data._bridge == null)
                return null;
            // Plank count is the gap in cells, rounded: if length × _tileDiv.x is 3.4 there are 3
            // planks, each covering a third. A count of zero draws nothing and leads to the null
            // return below.
            int num = (dirMagnitude * Const._tileDiv.x).round();
            float step = 1.0f / num;

            // inc is the full offset for each side of the plank, so side k of plank i ends at
            // start + inc × (i + 1) / num, and the last plank ends exactly on dest's edge.
            Vector3[] inc = new Vector3[] {drawPoint_dest[0] - drawPoint[0],
                        drawPoint_dest[1] - drawPoint[1] };

            // Created once per source map. It starts hidden, 10 units below _bridgePos, and the
            // destination map's delayLoadOrGen shows it and moves it into place.
            if (_bridgeObj == null)
            {
                _bridgeObj = new GameObject("bridge");
                _bridgeObj.transform.parent = _trans;
                // The 0.02 lowering is undone before negating, so only the vertices carry that
                // offset while the object's origin lands on the root's origin.
                srcBridgePos.y += 0.02f;
                _bridgePos = -srcBridgePos;
                _bridgeObj.transform.localPosition = _bridgePos + new Vector3(0, -10);
                _bridgeObj.transform.localEulerAngles = Vector3.zero;
                _bridgeObj.transform.localScale = Vector3.one;
                _meshFilter_bridge = _bridgeObj.AddComponent<MeshFilter>();
                _render_bridge = _bridgeObj.AddComponent<MeshRenderer>();
                _render_bridge.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _render_bridge.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
            }

            // The plank buffers and count start empty on every call, and the mesh built below
            // replaces any earlier plank mesh on this map.
            _vBuf_bridge = new List<Vector3>(_defGridSize);
            _iBuf_bridge = new List<int>(_defGridSize << 2);
            _nBuf_bridge = new List<Vector3>(_vBuf_bridge.Capacity);
            _uvBuf_bridge = new List<Vector2>(_vBuf_bridge.Capacity);
            _quadCount_bridge = 0;

            //影响了朝向
            eUvFlip flip = eUvFlip.none;
            // Vertical bridges mirror the plank texture on x (each plank also flips on y at
            // random); horizontal ones use none or y, again picked at random per plank.
            switch (bridgeDir)
            {
                case eGridDir.up:
                case eGridDir.down:
                    flip = eUvFlip.x;
                    break;
                case eGridDir.left:
                case eGridDir.right:
                    flip = eUvFlip.none;
                    break;
            }

            var srcGridPos = src.getGlbPos();
            Vector3[] prevPoint = drawPoint.Clone() as Vector3[];
            // curDir is horizontal and perpendicular to the bridge (the cross product of up and
            // the bridge direction); side props are pushed along it to either side.
            Vector3 curDir = Vector3.Cross(Vector3.up, dirNormal);
            for (int i = 0; i < num; ++i)
            {
                float per = ((i + 1) * step);
                Vector3[] incPoint = new Vector3[2] {
            drawPoint[0] + inc[0] * per,
            drawPoint[1] + inc[1] * per };
                //接上一段
                Vector3[] curPoint = new Vector3[4] { prevPoint[0], incPoint[0], incPoint[1], prevPoint[1]};

                if (flip == eUvFlip.x)
                {
                    drawQuad_b(_data._bridge.rMidSprId.randGet(), curPoint, (UnityEngine.Random.Range(0, 2) == 1 ? eUvFlip.xy : eUvFlip.x));
                }
                else
                {
                    drawQuad_b(_data._bridge.rMidSprId.randGet(), curPoint, (UnityEngine.Random.Range(0, 2) == 1 ? eUvFlip.y : eUvFlip.none));
                }

                // The cell under plank i is i + 1 steps from src in the bridge direction, matching
                // the cells genBridge made. When no cell is found there, src's own cell is used.
                // That cell's vertices become the plank quad.
                var gridPos =srcGridPos;
                switch (bridgeDir)
                {
                    case eGridDir.up:
                        gridPos.y += i + 1;
                        break;
                    case eGridDir.down:
                        gridPos.y -= i + 1;
                        break;
                    case eGridDir.left:
                        gridPos.x -= i + 1;
                        break;
                    case eGridDir.right:
                        gridPos.x += i + 1;
                        break;
                }
                var grid = getStandGrid(gridPos.x, gridPos.y);
                if (grid == null)
                    grid = getStandGrid(srcGridPos.x, srcGridPos.y);
                grid.rwVertices = curPoint;


                //生成桥两边物
                if (_data._bridge.rSide.Length > 0 && i < num - 1 && (i & 1) == 0)
                {
                    // Side props go after every even plank except the last, so with 5 planks they
                    // follow planks 0 and 2. Each side draws its own random shift along the
                    // bridge, distance out from it and height, and places a random prop group.
                    Vector3 posSide1 = incPoint[0];
                    posSide1 += dirNormal * _data._bridge.rSideOffsetX.RandVal;
                    posSide1 -= curDir * _data._bridge.rSideDisBridge.RandVal;//绕y
                    posSide1.y += _data._bridge.rSideOffsetY.RandVal;
                    Vector3 posSide2 = incPoint[1];
                    posSide2 += dirNormal * _data._bridge.rSideOffsetX.RandVal;
                    posSide2 += curDir * _data._bridge.rSideDisBridge.RandVal;//绕y
                    posSide2.y += _data._bridge.rSideOffsetY.RandVal;
                    drawBridgeSide(_data._bridge.rSide.randGet(), posSide1);
                    drawBridgeSide(_data._bridge.rSide.randGet(), posSide2);
                }

                prevPoint = incPoint;
            }

            // Any earlier plank mesh on this map is destroyed before the new one is assigned.
            if (_meshFilter_bridge.sharedMesh != null)
                Destroy(_meshFilter_bridge.sharedMesh);
            if (_quadCount_bridge < 1)
            {
                return null;
            }

            Mesh mesh = new Mesh();
            mesh.hideFlags = HideFlags.DontSave;
            mesh.vertices = _vBuf_bridge.ToArray();
            mesh.normals = _nBuf_bridge.ToArray();
            mesh.uv = _uvBuf_bridge.ToArray();
            mesh.triangles = _iBuf_bridge.ToArray();
            mesh.RecalculateBounds();
            Bounds bounds = mesh.bounds;
            ///扩大边界，以便初始能把地形也显示出来
            bounds.extents *= 8;
            mesh.bounds = bounds;
            _meshFilter_bridge.sharedMesh = mesh;
            // Planks use the ground material and so the terrain atlas.
            _render_bridge.sharedMaterial = _render.sharedMaterial;

            _vBuf_bridge = null;
            _nBuf_bridge = null;
            _uvBuf_bridge = null;
            _iBuf_bridge = null;
            #region 碰撞体
            // Hidden right after it is built; it becomes visible when the destination map is
            // shown.
            Ex_GameObject.to(_bridgeObj, false);

            // The collider object is made once, on the scene_air layer and with a touch handler,
            // at the plank object's final offset but without the 10-unit drop. It takes the whole
            // plank mesh, side props included.
            if (_bridgeCol == null)
            {
                GameObject obj = new GameObject("bridgeCol");
                obj.transform.parent = base.transform;
                obj.transform.localEulerAngles = Vector3.zero;
                obj.transform.localPosition = -srcBridgePos;
             
                obj.layer = eLayer.scene_air.toInt();
                _bridgeCol = obj.AddComponent<MeshCollider>();
                obj.AddComponent<Ui_On3dTerrainTouch>();
            }

            _bridgeCol.sharedMesh = _meshFilter_bridge.sharedMesh;

            #endregion


            return _bridgeObj;
        }

        private void drawQuad_b(string sprId, Vector3[] vertices, eUvFlip uvFlip)
        {
            var sprData = _atlas.GetSpriteDefinition(sprId);
            drawQuad_b(sprData, vertices, uvFlip);
        }

        /// <summary>
        /// Adds one plank quad whose corners are already in root space. Flips reorder the fixed UV
        /// row: x reverses all four entries, y swaps them within pairs, and xy shifts them by two.
        /// </summary>
        private void drawQuad_b(tk2dSpriteDefinition sprData, Vector3[] vertices, eUvFlip uvFlip)
        {
            var normals = new Vector3[4];
            var uv = new Vector2[4];

            normals[0] = Vector3.Cross(vertices[1] - vertices[0], vertices[3] - vertices[1]);
            normals[1] = normals[0];
            normals[3] = normals[0];
            normals[2] = Vector3.Cross(vertices[2] - vertices[1], vertices[3] - vertices[2]);
            int iShift_st = _quadCount_bridge << 2;
            int[] tri = new int[6] { 0 + iShift_st, 1 + iShift_st, 3 + iShift_st, 1 + iShift_st, 2 + iShift_st, 3 + iShift_st };

            ++_quadCount_bridge;

            int[] uvs_i = _uvI[(int)eUvFlip.none];
            var uvsTmp = sprData.uvs;
            switch (uvFlip)
            {
                case eUvFlip.x:
                    {
                        uv[0] = uvsTmp[uvs_i[3]];
                        uv[1] = uvsTmp[uvs_i[2]];
                        uv[2] = uvsTmp[uvs_i[1]];
                        uv[3] = uvsTmp[uvs_i[0]];
                        break;
                    }

                case eUvFlip.y:
                    {
                        uv[0] = uvsTmp[uvs_i[1]];
                        uv[1] = uvsTmp[uvs_i[0]];
                        uv[2] = uvsTmp[uvs_i[3]];
                        uv[3] = uvsTmp[uvs_i[2]];
                        break;
                    }

                case eUvFlip.xy:
                    {
                        uv[0] = uvsTmp[uvs_i[2]];
                        uv[1] = uvsTmp[uvs_i[3]];
                        uv[2] = uvsTmp[uvs_i[0]];
                        uv[3] = uvsTmp[uvs_i[1]];
                        break;
                    }

                default:
                    {
                        uv[0] = uvsTmp[uvs_i[0]];
                        uv[1] = uvsTmp[uvs_i[1]];
                        uv[2] = uvsTmp[uvs_i[2]];
                        uv[3] = uvsTmp[uvs_i[3]];
                        break;
                    }
            }

            _vBuf_bridge.AddRange(vertices);
            _iBuf_bridge.AddRange(tri);
            _nBuf_bridge.AddRange(normals);
            _uvBuf_bridge.AddRange(uv);
        }

        /// <summary>
        /// Draws one prop group beside a bridge. Each sprite of the group becomes a quad at basePos
        /// plus its local offset turned 45° about Y, keeping its own rotation and x scale, with a
        /// random mirror. Sprites tagged misc_rand take a random id from the group's random list
        /// instead of their own. Ids are looked up in the terrain atlas.
        /// </summary>
        private void drawBridgeSide(Data_Misc pfbMisc, Vector3 basePos)
        {
            int cnt = pfbMisc.rSprList.Length;
            for (int sc = 0; sc < cnt; ++sc)
            {
                tk2dSprite spr = pfbMisc.rSprList[sc];
                Transform sprTrans = spr.transform;
                string sprId = spr.tag == eTag.misc_rand.ToString() ? pfbMisc.rRandSprList.randGet() : spr.CurrentSprite.name;
                var sprData = _atlas.GetSpriteDefinition(sprId);

                Vector3 pos = basePos;
                pos += sprTrans.localPosition.rotateY(45.0f);
                Vector3 rot = sprTrans.localEulerAngles;

            //支持绕XYZ轴
            drawQuad_bp(sprData, pos, rot,sprTrans.localScale.x, UnityEngine.Random.Range(0, 2) == 1);
            }
        }

        /// <summary>
        /// Builds a quad centred on the origin from the sprite's untrimmed size times scale. It is
        /// rotated by the negated Z, then X, then Y angle, with 45° added about Y to match the
        /// offset turn, then moved to pos and added to the bridge buffers.
        /// </summary>
        private void drawQuad_bp(tk2dSpriteDefinition sprData, Vector3 pos, Vector3 rot, float scale, bool flipX)
        {
            Vector3 halfSize = sprData.GetUntrimmedBounds().size;
            halfSize *= scale * 0.5f;
            Vector3[] vertices = new Vector3[4]{
        new Vector3(-halfSize.x, -halfSize.y),
        new Vector3(-halfSize.x, halfSize.y),
        new Vector3(halfSize.x, halfSize.y),
        new Vector3(halfSize.x, -halfSize.y) };

            var normals = new Vector3[4];
            var uv = new Vector2[4];

            vertices[0] = vertices[0].rotateZ(-rot.z).rotateX(-rot.x).rotateY(-rot.y + 45);
            vertices[1] = vertices[1].rotateZ(-rot.z).rotateX(-rot.x).rotateY(-rot.y + 45);
            vertices[2] = vertices[2].rotateZ(-rot.z).rotateX(-rot.x).rotateY(-rot.y + 45);
            vertices[3] = vertices[3].rotateZ(-rot.z).rotateX(-rot.x).rotateY(-rot.y + 45);
            vertices[0] = vertices[0] + pos;
            vertices[1] = vertices[1] + pos;
            vertices[2] = vertices[2] + pos;
            vertices[3] = vertices[3] + pos;
            normals[0] = Vector3.Cross(vertices[1] - vertices[0], vertices[3] - vertices[1]);
            normals[1] = normals[0];
            normals[3] = normals[0];
            normals[2] = Vector3.Cross(vertices[2] - vertices[1], vertices[3] - vertices[2]);
            int iShift_st = _quadCount_bridge << 2;
            int[] tri = new int[6] { 0 + iShift_st, 1 + iShift_st, 3 + iShift_st, 1 + iShift_st, 2 + iShift_st, 3 + iShift_st };

            ++_quadCount_bridge;

            int[] uvs_i = _uvI[(int)eUvFlip.none];
            var uvsTmp = sprData.uvs;
            if (flipX)
            {
                uv[0] = uvsTmp[uvs_i[3]];
                uv[1] = uvsTmp[uvs_i[2]];
                uv[2] = uvsTmp[uvs_i[1]];
                uv[3] = uvsTmp[uvs_i[0]];
            }
            else
            {
                uv[0] = uvsTmp[uvs_i[0]];
                uv[1] = uvsTmp[uvs_i[1]];
                uv[2] = uvsTmp[uvs_i[2]];
                uv[3] = uvsTmp[uvs_i[3]];
            }


            _vBuf_bridge.AddRange(vertices);
            _iBuf_bridge.AddRange(tri);
            _nBuf_bridge.AddRange(normals);
            _uvBuf_bridge.AddRange(uv);
        }
        #endregion
        /// <summary>
        /// Places one prop group on cell (x, z) at height y. The base spot comes from the prop's
        /// position type: a fixed edge, a random edge, or the cell centre. A cliff-type prop looks
        /// for open sides, meaning neighbours that are off the map or neither tiled nor bridge, and
        /// draws once on each; open right and lower sides (mask 6) give two copies.
        /// </summary>
        private void drawMisc(Data_Misc pfbMisc, int x, float y, int z)
        {
            if (_atlas_misc == null)
            {
                _atlas_misc = pfbMisc.rSprList[0].Collection;
            }
            // Base position is the cell's low-x, low-z corner in map units; drawQuad_o adds the
            // edge or centre offset.
            Vector3 basePos = new Vector3(x, y, z);
            basePos.x *= Const._tileSize.x;
            basePos.z *= Const._tileSize.y;
            float mirrorOffset = pfbMisc.rMirrorPosOffset;
            eMiscBasePosType ePos = pfbMisc.rBasePosType;
            eTileEdgeDir dir = eTileEdgeDir.none;
            int beFlag = 0;
            bool searching = true;
     
            // The loop repeats only for a cliff-type prop with no open side. It switches to the
            // prop's default type, or to original if that default is also cliff, and resolves
            // again.
            while (searching)
            {
                switch (ePos)
                {
                    case eMiscBasePosType.up: //格子上边缘中点
                        dir = eTileEdgeDir.up;
                        searching = false;
                        break;
                    case eMiscBasePosType.right: //格子右边缘中点
                        dir = eTileEdgeDir.right;
                        searching = false;
                        break;
                    case eMiscBasePosType.down: //格子下边缘中点
                        dir = eTileEdgeDir.down;
                        searching = false;
                        break;
                    case eMiscBasePosType.left: //格子左边缘中点
                        dir = eTileEdgeDir.left;
                        searching = false;
                        break;
                    case eMiscBasePosType.rand:
                        // Random.Range with ints excludes the upper bound, so this picks one of
                        // the enum values 1 to 4.
                        dir = (eTileEdgeDir)UnityEngine.Random.Range(1,5);
                        searching = false;
                        break;
                    case eMiscBasePosType.clif:
                        {
                            var up = getGrid(x, z + 1);
                            var right = getGrid(x + 1, z);
                            var down = getGrid(x, z - 1);
                            var left = getGrid(x - 1, z);

                            if (up == null || (up.rwTile == null && !up.rIsBridge))
                            {
                                beFlag |= 1;
                            }

                            if (right == null || (right.rwTile == null && !right.rIsBridge))
                            {
                                beFlag |= 2;
                            }

                            if (down == null || (down.rwTile == null && !down.rIsBridge))
                            {
                                beFlag |= 4;
                            }

                            if (left == null || (left.rwTile == null && !left.rIsBridge))
                            {
                                beFlag |= 8;
                            }

                            if (beFlag != 0)
                                searching = false;
                            else
                            {
                                //防止某些物件没有实现悬崖配置
                                //前先行配置，
                                ePos = pfbMisc.rDefPosType != eMiscBasePosType.clif ? pfbMisc.rDefPosType : eMiscBasePosType.original;
                            }
                            break;
                        }
                    default://格子中心
                        searching = false;
                        break;
                }
            }

            // Draws every sprite of the group for one side. Local offsets are kept for up and
            // lower sides and turned 90° about Y for left and right; for the centre they are
            // turned 45° when the type is original. Original props also add 45° to their Y
            // rotation. Sprites missing from the prop atlas are skipped, and UVs are mirrored at
            // random unless the prop forbids it.
            Action<eTileEdgeDir> func_draw = (eTileEdgeDir dirType) =>
            {
                int cnt = pfbMisc.rSprList.Length;

                for (int sc = 0; sc < cnt; ++sc)
                {
                    tk2dSprite spr = pfbMisc.rSprList[sc];
                    Transform sprTrans = spr.transform;
                    string sprId = spr.tag == eTag.misc_rand.ToString() ? pfbMisc.rRandSprList.randGet() : spr.CurrentSprite.name;
                    var sprData = _atlas_misc.GetSpriteDefinition(sprId);
                    if (null != sprData)
                    {
                   
                        Vector3 pos = basePos;
                        switch (dirType)
                        {
                            case eTileEdgeDir.up:
                                pos += sprTrans.localPosition;
                                break;
                            case eTileEdgeDir.down:
                                pos += sprTrans.localPosition;
                                break;
                            case eTileEdgeDir.right:
                                pos += sprTrans.localPosition.rotateY(90);
                                break;
                            case eTileEdgeDir.left:
                                pos += sprTrans.localPosition.rotateY(90);
                                break;
                            default:
                                {
                                    if (ePos == eMiscBasePosType.original)
                                    {
                                        pos += sprTrans.localPosition.rotateY(45);
                                    }
                                    else
                                    {
                                        pos += sprTrans.localPosition;
                                    }
                                    break;
                                }
                        }
                        Vector3 rot = sprTrans.localEulerAngles;
                        if (ePos == eMiscBasePosType.original)
                        {
                            //原版的杂物是绕y轴旋转45°（从视觉上看 见maya长方 原在上y轴45）转换为绕y轴旋转135
                            rot.y += 45;
                        }
                        //支持绕XYZ轴
                        drawQuad_o(sprData, pos, dirType, rot,sprTrans.localScale, mirrorOffset, (!pfbMisc.rDontRandFlipUv)?UnityEngine.Random.Range(0, 2) == 1:false);
                    }
                }

            };
            if (beFlag == 0)
            {
                func_draw(dir);
            }
            else
            {
                if ((beFlag & 1) != 0)
                {
                    func_draw(eTileEdgeDir.up);
                }
                if ((beFlag & 2) != 0)
                {
                    func_draw(eTileEdgeDir.right);
                }
                if ((beFlag & 4) != 0)
                {
                    func_draw(eTileEdgeDir.down);
                }
                if ((beFlag & 8) != 0)
                {
                    func_draw(eTileEdgeDir.left);
                }
            }

        }

        /// <summary>
        /// Builds a prop quad that stands on its bottom edge, sized from the sprite's untrimmed
        /// size with per-axis scale. The quad is then placed on the cell: centred on the top edge
        /// pulled in by mirrorOffset, 0.05 inside the right edge, 0.05 inside the lower edge,
        /// pushed in from the left edge by mirrorOffset, or at the centre turned 45°. Left and
        /// right quads are built in the YZ plane so they face along x.
        /// </summary>
        private Vector3[] drawQuad_o(tk2dSpriteDefinition sprData, Vector3 pos, eTileEdgeDir baseDir, Vector3 rot, Vector2 scale, float mirrorOffset, bool flipX)
        {
            Vector3 halfSize = sprData.GetUntrimmedBounds().size;
            //支持缩放
            halfSize.x *= scale.x;
            halfSize.y *= scale.y;
            halfSize *= 0.5f;
            //支持绕XYZ轴
            Vector3[] vertices = new Vector3[4]{
        new Vector3(-halfSize.x, 0.0f),
        new Vector3(-halfSize.x, halfSize.y * 2),
        new Vector3(halfSize.x, halfSize.y * 2),
        new Vector3(halfSize.x, 0.0f) };
            var normals = new Vector3[4];
            var uv = new Vector2[4];

            switch (baseDir)
            {
                case eTileEdgeDir.up:
                    {
                        pos.x += Const._tileSizeHalf.x;
                        pos.z += Const._tileSize.y - mirrorOffset;
                        vertices[0] = vertices[0].rotateX(-rot.x).rotateY((-rot.y));
                        vertices[1] = vertices[1].rotateX(-rot.x).rotateY((-rot.y));
                        vertices[2] = vertices[2].rotateX(-rot.x).rotateY((-rot.y));
                        vertices[3] = vertices[3].rotateX(-rot.x).rotateY((-rot.y));
                        break;
                    }

                case eTileEdgeDir.right:
                    {
                        pos.x += Const._tileSize.x - 0.05f;
                  
                        pos.z += Const._tileSizeHalf.y;
                        
                        vertices[0] = new Vector3(0.0f, 0.0f, -halfSize.x);
                        vertices[1] = new Vector3(0.0f, halfSize.y * 2, -halfSize.x);
                        vertices[2] = new Vector3(0.0f, halfSize.y * 2, halfSize.x);
                        vertices[3] = new Vector3(0.0f, 0.0f, halfSize.x);
                        vertices[0] = vertices[0].rotateZ((rot.x)).rotateY((-rot.y));
                        vertices[1] = vertices[1].rotateZ((rot.x)).rotateY((-rot.y));
                        vertices[2] = vertices[2].rotateZ((rot.x)).rotateY((-rot.y));
                        vertices[3] = vertices[3].rotateZ((rot.x)).rotateY((-rot.y));
                        break;
                    }

                case eTileEdgeDir.down:
                    {
                        pos.x += Const._tileSizeHalf.x;
                        pos.z += 0.05f;
                        vertices[0] = vertices[0].rotateX(-rot.x).rotateY((-rot.y));
                        vertices[1] = vertices[1].rotateX(-rot.x).rotateY((-rot.y));
                        vertices[2] = vertices[2].rotateX(-rot.x).rotateY((-rot.y));
                        vertices[3] = vertices[3].rotateX(-rot.x).rotateY((-rot.y));
                        break;
                    }

                case eTileEdgeDir.left:
                    {
                        pos.x += mirrorOffset;
                   
                        pos.z += Const._tileSizeHalf.y;
                        vertices[0] = new Vector3(0.0f, 0.0f, -halfSize.x);
                        vertices[1] = new Vector3(0.0f, halfSize.y * 2, -halfSize.x);
                        vertices[2] = new Vector3(0.0f, halfSize.y * 2, halfSize.x);
                        vertices[3] = new Vector3(0.0f, 0.0f, halfSize.x);
                        vertices[0] = vertices[0].rotateZ((rot.x)).rotateY((-rot.y));
                        vertices[1] = vertices[1].rotateZ((rot.x)).rotateY((-rot.y));
                        vertices[2] = vertices[2].rotateZ((rot.x)).rotateY((-rot.y));
                        vertices[3] = vertices[3].rotateZ((rot.x)).rotateY((-rot.y));
                        break;
                    }

                default:
                    {
                        pos.x += Const._tileSizeHalf.x;
                        pos.z += Const._tileSizeHalf.y;
                        vertices[0] = vertices[0].rotateX(-rot.x).rotateY((-rot.y) + 45);
                        vertices[1] = vertices[1].rotateX(-rot.x).rotateY((-rot.y) + 45);
                        vertices[2] = vertices[2].rotateX(-rot.x).rotateY((-rot.y) + 45);
                        vertices[3] = vertices[3].rotateX(-rot.x).rotateY((-rot.y) + 45);
                        break;
                    }
            }

            // The base is raised to the ground height at its final spot, using the same seed as
            // the tiles, so props stand on the uneven surface.
            pos.y += TerrainGen_PN.getVal(pos.x, pos.z, _randHeightsSeed, 0.05f, _heightScale) ;
        vertices[0] = vertices[0] + pos;
            vertices[1] = vertices[1] + pos;
            vertices[2] = vertices[2] + pos;
            vertices[3] = vertices[3] + pos;
            normals[0] = Vector3.Cross(vertices[1] - vertices[0], vertices[3] - vertices[1]);
            normals[1] = normals[0];
            normals[3] = normals[0];
            normals[2] = Vector3.Cross(vertices[2] - vertices[1], vertices[3] - vertices[2]);
            // Prop quads index into the prop buffers by their own counter.
            int iShift_st = _quadCount_misc << 2;
            int[] tri = new int[6] { 0 + iShift_st, 1 + iShift_st, 3 + iShift_st, 1 + iShift_st, 2 + iShift_st, 3 + iShift_st };

            ++_quadCount_misc;

            int[] uvs_i = _uvI[(int)eUvFlip.none];
            var uvsTmp = sprData.uvs;
            if (flipX)
            {
                uv[0] = uvsTmp[uvs_i[3]];
                uv[1] = uvsTmp[uvs_i[2]];
                uv[2] = uvsTmp[uvs_i[1]];
                uv[3] = uvsTmp[uvs_i[0]];
            }
            else
            {
                uv[0] = uvsTmp[uvs_i[0]];
                uv[1] = uvsTmp[uvs_i[1]];
                uv[2] = uvsTmp[uvs_i[2]];
                uv[3] = uvsTmp[uvs_i[3]];
            }


            _vBuf_misc.AddRange(vertices);
            _iBuf_misc.AddRange(tri);
            _nBuf_misc.AddRange(normals);
            _uvBuf_misc.AddRange(uv);
            return vertices;
        }
        /// <summary>
        /// Turns the ground, edge and cliff buffers into three meshes, replacing any earlier ones.
        /// The ground gets a new material instance from the tilemap asset, textured with the
        /// terrain atlas, and edges and cliffs share that instance. The buffers are set to null
        /// afterwards, so these layers cannot be drawn again until drawStart. Every existing
        /// renderer is then turned off, and delayLoadOrGen turns them back on.
        /// </summary>
        private void drawEnd()
        {
            if (_meshFilter.sharedMesh != null)
                Destroy(_meshFilter.sharedMesh);
            Mesh mesh = new Mesh();
            mesh.hideFlags = HideFlags.DontSave;
            mesh.vertices = _vBuf.ToArray();
            mesh.normals = _nBuf.ToArray();
            mesh.uv = _uvBuf.ToArray();
            mesh.triangles = _iBuf.ToArray();
            mesh.RecalculateBounds();
            Bounds bounds = mesh.bounds;
            ///扩大边界，以便初始能把地形也显示出来
            bounds.extents *= 8;
            // Extents are half-sizes, so this makes the box eight times as large on each axis
            // around the same centre.
            mesh.bounds = bounds;
            _meshFilter.sharedMesh = mesh;
            // Each map gets its own Material copy, which OnDestroy destroys; the source asset's
            // handle is tracked with the map.
            _render.sharedMaterial = new Material(ResLoader.Load<Material>("tilemap", _mapHandles));
            _render.sharedMaterial.mainTexture = _atlas.inst.spriteDefinitions[0].materialInst.mainTexture;
            _vBuf = null;
            _nBuf = null;
            _uvBuf = null;
            _iBuf = null;

            if (_meshFilter_1.sharedMesh != null)
                Destroy(_meshFilter_1.sharedMesh);
            Mesh mesh_1 = new Mesh();
            mesh_1.hideFlags = HideFlags.DontSave;
            mesh_1.vertices = _vBuf_1.ToArray();
            mesh_1.normals = _nBuf_1.ToArray();
            mesh_1.uv = _uvBuf_1.ToArray();
            mesh_1.triangles = _iBuf_1.ToArray();
            mesh_1.RecalculateBounds();
            bounds = mesh_1.bounds;
            ///扩大边界，以便初始能把地形也显示出来
            bounds.extents *= 8;
            mesh_1.bounds = bounds;
            _meshFilter_1.sharedMesh = mesh_1;
            _render_1.sharedMaterial = _render.sharedMaterial;
            _vBuf_1 = null;
            _nBuf_1 = null;
            _uvBuf_1 = null;
            _iBuf_1 = null;


            if (_meshFilter_clif.sharedMesh != null)
                Destroy(_meshFilter_clif.sharedMesh);
            Mesh mesh_clif = new Mesh();
            mesh_clif.hideFlags = HideFlags.DontSave;
            mesh_clif.vertices = _vBuf_clif.ToArray();
            mesh_clif.normals = _nBuf_clif.ToArray();
            mesh_clif.uv = _uvBuf_clif.ToArray();
            mesh_clif.triangles = _iBuf_clif.ToArray();
            mesh_clif.RecalculateBounds();
            bounds = mesh_clif.bounds;
            ///扩大边界，以便初始能把地形也显示出来
            bounds.extents *= 8;
            mesh_clif.bounds = bounds;
            _meshFilter_clif.sharedMesh = mesh_clif;
            _render_clif.sharedMaterial = _render.sharedMaterial;
            _vBuf_clif = null;
            _nBuf_clif = null;
            _uvBuf_clif = null;
            _iBuf_clif = null;

        
            #region 关闭颜色区
            if (_render != null)
            {
                _render.enabled = false;
            }

            if (_render_1 != null)
            {
                _render_1.enabled = false;
            }

            if (_render_2 != null)
            {
                _render_2.enabled = false;
            }

            if (_render_bridge != null)
            {
                _render_bridge.enabled = false;
            }

            if ( _render_clif != null)
            {
                _render_clif.enabled = false;
            }
         
            if (_render_misc != null)
            {
                _render_misc.enabled = false;
            }

            #endregion
        }

        #region 墙

        /// <summary>
        /// Terrain collider built from the ground mesh only; walls get their own collider in
        /// genWalls.
        /// </summary>
        private MeshCollider _col;
        private BoxCollider _boundCol;//区域检测
        public BoxCollider rBoundCol
        {
            get { return _boundCol; }
        }

        //地形碰撞与区域检测
        private void buildCollider()
        {
            // The collider objects are made once. The bound box covers the whole map footprint, 1
            // unit tall, with its centre at half the size because the map origin is its corner: a
            // 10 × 6 map with 1-unit tiles gets size (10, 1, 6) and centre (5, 0, 3). It sits on
            // the voidness layer.
            if (_col == null)
            {
                GameObject obj = new GameObject("col");
                obj.transform.parent = transform;
                obj.transform.localEulerAngles = Vector3.zero;
                obj.transform.localPosition = Vector3.zero;
                _col = obj.AddComponent<MeshCollider>();

                GameObject boundObj = new GameObject("bound");
                boundObj.layer = eLayer.voidness.toInt();
                boundObj.transform.parent = transform;
                boundObj.transform.localEulerAngles = Vector3.zero;
                boundObj.transform.localPosition = Vector3.zero;
                _boundCol = boundObj.AddComponent<BoxCollider>();
                Vector3 size = new Vector3(_data._wh.x * Const._tileSize.x, 1, _data._wh.y * Const._tileSize.y);
                _boundCol.size = size;
                size *= 0.5f;
                size.y = 0;
                _boundCol.center = size;
            }

            // Tagged col_terrain with a touch handler, and left disabled until delayLoadOrGen.
            _col.sharedMesh = _meshFilter.sharedMesh;
            _col.gameObject.AddComponent<Ui_On3dTerrainTouch>();
            _col.gameObject.tag = eTag.col_terrain.ToString();
            _col.enabled = false;
        }

        /// <summary>
        /// Builds the wall mesh and collider while the map is being shown. Cells flagged as walls,
        /// whether painted with the dummy wall or chosen at random below, get an upright face on
        /// their right side when the cell to the right is ground, and on their lower side when the
        /// cell below is ground. Bridge cells do not count as ground.
        /// </summary>
        private void genWalls()
        {
            if (_data._wall == null)
            { return; }
        
            if (_wallObj==null)
            {
                _wallObj = new GameObject("walls");
                _wallObj.transform.parent = _trans;
                _wallObj.transform.localPosition = Vector3.zero;
                _wallObj.transform.localEulerAngles = Vector3.zero;
                _wallObj.transform.localScale = Vector3.one;
                _meshFilter_2 = _wallObj.AddComponent<MeshFilter>();
                _render_2 = _wallObj.AddComponent<MeshRenderer>();
                _render_2.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _render_2.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
            }

            _vBuf_2 = new List<Vector3>(_defGridSize << 3);
            _iBuf_2 = new List<int>(_defGridSize << 3 + _defGridSize << 1);
            _nBuf_2 = new List<Vector3>(_vBuf_2.Capacity);
            _uvBuf_2 = new List<Vector2>(_vBuf_2.Capacity);
            _quadCount_2 = 0;
          
            //去随机模式采用另一套网格连接方式
            if (_data._customProps.wallRand > 0)
            {
                // Random walls: candidates are empty, non-wall cells whose right or lower
                // neighbour is non-bridge ground. Up to wallRand distinct candidates become walls:
                // wallRand 3 with 10 candidates marks 3, and with 2 candidates marks both.
                List<Game_TileMap_Grid> targetGrids = new List<Game_TileMap_Grid>(_data._wh.x + _data._wh.y << 1);
                for (int y = 0; y < _data._wh.y; ++y)
                {
                    for (int x = 0; x < _data._wh.x; ++x)
                    {
                        Game_TileMap_Grid grid = getGrid(x, y);
                        if (grid.rwTile != null || grid.rwIsWall)
                        { continue; }

                        Game_TileMap_Grid right = getGrid(x + 1, y);
                        if (right != null && right.rwTile != null && !right.rIsBridge)
                        {
                            targetGrids.Add(grid);
                            continue;
                        }

                        Game_TileMap_Grid down = getGrid(x , y - 1);
                        if (down != null && down.rwTile != null && !down.rIsBridge)
                        {
                            targetGrids.Add(grid);
                           
                            continue;
                        }
                    }
                }
                for (var ri = 0; ri < _data._customProps.wallRand; ri++)
                {
                    if (targetGrids.Count < 1)
                    {
                        break;
                    }
                    // Random.Range(int, int) excludes Count, so every pick is a valid index, and
                    // removing it keeps the same cell from being picked twice.
                    var index = UnityEngine.Random.Range(0, targetGrids.Count);
                    targetGrids[index].rwIsWall = true;
                    targetGrids.RemoveAt(index);
                }
            }
            // Wall piece type for one face. It is none when no non-bridge ground lies on that
            // side. Otherwise both ends are checked: both joined gives mid, one gives left or
            // right, none gives indie. For a right face the upper end counts as joined when the
            // cell above or above-right is a wall, and the lower end when the cell below is a wall
            // or ground.
            Func<int, int, eTileEdgeDir, eWallGrpType> func_getWallType = (int x, int y, eTileEdgeDir edgeDir) =>
            {
                if (edgeDir == eTileEdgeDir.right)
                {
                    //地块是否存在
                    Game_TileMap_Grid grid = getGrid(x + 1, y);
                
                    if (grid == null || grid.rwTile == null || grid.rIsBridge)
                    { return eWallGrpType.none; }
                   // PcGrid上方有墙
                    bool hasLeft = false;
                  
                    //PcGrid下方有墙
                    bool hasRight = false;

                    Game_TileMap_Grid gridNW = getGrid(x, y + 1);
                    Game_TileMap_Grid gridNE = getGrid(x+1, y + 1);
                    if (gridNW != null && gridNW.rwIsWall)
                    {
                        hasLeft = true;
                    }
                    else if (gridNE!=null && gridNE.rwIsWall)
                    {
                        hasLeft = true;
                    }

                    Game_TileMap_Grid gridSW= getGrid(x, y - 1);
                    if (gridSW!=null)
                    {
                        if(gridSW.rwIsWall || (gridSW.rwTile != null && !gridSW.rIsBridge))
                        {
                            hasRight = true;
                        }
                    }

                    if (hasRight && hasLeft)
                    { return eWallGrpType.mid; }
                    if (hasLeft)
                    { return eWallGrpType.left; }
                    if (hasRight)
                    { return eWallGrpType.right; }
                }
                else
                {
                    //地块是否存在
                    Game_TileMap_Grid grid = getGrid(x, y - 1);
                 
                    if (grid == null || grid.rwTile == null || grid.rIsBridge)
                    { return eWallGrpType.none; }
                  
                    //左边有墙（西北有墙，对于下方墙的东北角为顶点，西北角低）
                    //东北角的墙为顶点，西北角点高
                    bool hasLeft = false;
                    //右边有墙（原点值）高1.5
                    bool hasRight = false;
                
                    // Lower faces check the left end (left or lower-left cell is a wall) and the
                    // right end (right cell is a wall or ground) and map them the other way round:
                    // a joined right end alone gives left, and a joined left end alone gives
                    // right.
                    Game_TileMap_Grid gridNW = getGrid(x-1, y);
                    Game_TileMap_Grid gridNE = getGrid(x-1, y - 1);
                    if (gridNW!=null && gridNW.rwIsWall)
                    {
                        hasLeft = true;
                    }
                    else if (gridNE!=null && gridNE.rwIsWall)
                    {
                        hasLeft = true;
                    }

                    Game_TileMap_Grid gridSW= getGrid(x+1, y);
                    if (gridSW!=null)
                    {
                        if(gridSW.rwIsWall || (gridSW.rwTile != null && !gridSW.rIsBridge))
                        {
                            hasRight = true;
                        }
                    }

                    if (hasLeft && hasRight)
                    { return eWallGrpType.mid; }
                    if (hasRight)
                    { return eWallGrpType.left; }
                    if (hasLeft)
                    { return eWallGrpType.right; }
                }
                return eWallGrpType.indie;
            };
            // Wall height comes from the wall config; each face's sprite is a random pick from the
            // list for its type.
            float wallHeight = _data._wall.rWallHeight;
            for (int y = 0; y < _data._wh.y; ++y)
            {
                for (int x = 0; x < _data._wh.x; ++x)
                {
                    // Each wall cell can produce two faces, right first and then lower, and each
                    // face is also recorded in _walls.
                    if (getGrid(x, y).rwIsWall)
                    {
                        {
                            eWallGrpType eNewWallType = func_getWallType.Invoke(x, y, eTileEdgeDir.right);
                            if (eNewWallType != eWallGrpType.none)
                            {
                                Vector3[] verts = drawQuad_v(wallHeight, _data._wall.getSprIdList(eNewWallType).randGet(), x, 0, y, eTileEdgeDir.right);
                                _walls.Add(new Game_TileMap_Wall(verts, eTileEdgeDir.right, eNewWallType));
                            }
                        }
                        {
                            eWallGrpType eNewWallType = func_getWallType.Invoke(x, y, eTileEdgeDir.down);
                            if (eNewWallType != eWallGrpType.none)
                            {
                                Vector3[] verts = drawQuad_v(wallHeight, _data._wall.getSprIdList(eNewWallType).randGet(), x, 0, y, eTileEdgeDir.down);
                                _walls.Add(new Game_TileMap_Wall(verts, eTileEdgeDir.down, eNewWallType));
                            }
                        }                  
                    
                    }

                }
            }

            if (_meshFilter_2.sharedMesh != null)
                Destroy(_meshFilter_2.sharedMesh);
            // With no faces the method stops before building a mesh or collider.
            if (_quadCount_2 < 1)
            {
                return;
            }
            Mesh mesh_2 = new Mesh();
            mesh_2.hideFlags = HideFlags.DontSave;

            mesh_2.vertices = _vBuf_2.ToArray();

            mesh_2.normals = _nBuf_2.ToArray();
            mesh_2.uv = _uvBuf_2.ToArray();
            mesh_2.triangles = _iBuf_2.ToArray();
            mesh_2.RecalculateBounds();
            Bounds bounds = mesh_2.bounds;
            ///扩大边界，以便初始能把地形也显示出来
            bounds.extents *= 8;
            mesh_2.bounds = bounds;
            _meshFilter_2.sharedMesh = mesh_2;
            // Walls share the ground material.
            _render_2.sharedMaterial = _render.sharedMaterial;
            _vBuf_2 = null;
            _nBuf_2 = null;
            _uvBuf_2 = null;
            _iBuf_2 = null;

            #region 墙碰撞
            // The wall collider object is made once and takes the wall mesh.
            if (_wallCol == null)
            {
                GameObject obj = new GameObject("wallCol");
                obj.transform.parent = this.transform;
                obj.transform.localEulerAngles = Vector3.zero;
                obj.transform.localPosition = Vector3.zero;
                _wallCol = obj.AddComponent<MeshCollider>();
            }

            _wallCol.sharedMesh = _meshFilter_2.sharedMesh;

            #endregion
        }
        #endregion

        #region 杂项

        //物件目前与墙壁一致

        private void loadMisc()
        {
            #region 杂项网格
            // Props are built once per map: a second call finds the prop object already there and
            // returns before doing anything.
            if (_miscObj == null)
            {
                _miscObj = new GameObject("misc");
                _miscObj.transform.parent = _trans;
                _miscObj.transform.localPosition = Vector3.zero;
                _miscObj.transform.localEulerAngles = Vector3.zero;
                _miscObj.transform.localScale = Vector3.one;
                _meshFilter_misc = _miscObj.AddComponent<MeshFilter>();
                _render_misc = _miscObj.AddComponent<MeshRenderer>();
                _render_misc.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _render_misc.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
            }
            else
            {
                return;
            }

            _vBuf_misc = new List<Vector3>(_defGridSize << 3);
            _iBuf_misc = new List<int>(_defGridSize << 3 + _defGridSize << 1);
            _nBuf_misc = new List<Vector3>(_vBuf_misc.Capacity);
            _uvBuf_misc = new List<Vector2>(_vBuf_misc.Capacity);
            _quadCount_misc = 0;
            #endregion

            // Layers from index 1 on are scanned only when the map has at least three layers.
            // Data_Misc props are drawn into the prop mesh, and map object components are
            // instantiated.
            if (_data._layers.Length > 2)
            {
                for (int li = 1; li < _data._layers.Length; ++li)
                {
                    Data_Layer layer = _data._layers[li];
                    for (int yi = 0; yi < _data._wh.y; ++yi)
                    {
                        for (int xi = 0; xi < _data._wh.x; ++xi)
                        {

                            Data_Obj obj = layer._grids.getVal_XY(xi, yi, _data._wh.x);
                            Data_ObjGrp dataObjGrp = obj as Data_ObjGrp;
                            // A group draws one random member per cell, so separate builds of the
                            // same data can differ.
                            Data_Obj dataObj = dataObjGrp != null ? dataObjGrp.rObjList.randGet() : obj;

                            Data_Misc pfbMisc = dataObj as Data_Misc;
                            if (pfbMisc != null)
                            {
                                Game_TileMap_Grid grid = getGrid(xi, yi);
                                // Props skip empty cells, bridge cells and cells on a bridge path.
                                if (grid.rwTile == null || grid.rIsBridge || grid.rwIsPath)
                                { continue; }

                                if (_atlas_misc == null)
                                {
                                    _atlas_misc = pfbMisc.rSprList[0].Collection;
                                }

                                // A prop with a footprint checks every offset cell first (inside
                                // the map, free, not bridge, not path) and only then claims them
                                // all through rwObj. A prop is therefore placed whole or not at
                                // all, and later props see the claims.
                                if (pfbMisc.rBlockGrids.Length != 0)
                                {
                                    Vector2I[] blockGrids = pfbMisc.rBlockGrids;

                                    //先判断网格障碍
                                    bool if_can_gen = true;
                                    for (int bi = 0; bi < blockGrids.Length; ++bi)
                                    {
                                        Vector2I blockGrid = blockGrids[bi];
                                        Game_TileMap_Grid grid_temp = getGrid(xi+ blockGrid.x, yi+ blockGrid.y);
                                        //不在合法范围 || 是桥 || 已被物体占据
                                        if (grid_temp == null || grid_temp.rwObj != null || grid_temp.rIsBridge || grid_temp.rwIsPath)
                                        {
                                            if_can_gen = false;
                                            break;
                                        }
                                    }

                                    if (!if_can_gen)
                                    { continue; }

                                    for (int bi = 0; bi < blockGrids.Length; ++bi)
                                    {
                                        Vector2I blockGrid = blockGrids[bi];
                                        Game_TileMap_Grid grid_temp = getGrid(xi + blockGrid.x, yi + blockGrid.y);
                                        grid_temp.rwObj = dataObj;
                                    }

                                    //目前创建在网格数据之后，不用之后主动添加
                                }

                                drawMisc(pfbMisc, xi, -0.1f, yi);//原始z轴偏移-0.1
                                                                 //原来的设定地图能这样使用，应该是统一不同类型层会偏移不同的量，那如果我要在每层看到，就得每层都生成
                                                                 //设定地图中是y向上的，而y轴甚至层级都需要非常规整
                                                                 //更新 - 地砖已独立，其余都可以当成普通物件进行管理
                                grid.rwMisc = pfbMisc;
                            }
                            else
                            {
                                // Other layer objects that are map object components are
                                // instantiated at the cell centre, parented to the map and
                                // recorded on the cell.
                                Game_TileMapObj data_tile_obj = dataObj as Game_TileMapObj;
                                if (data_tile_obj != null)
                                {
                                    Game_TileMap_Grid grid = getGrid(xi, yi);
                                    var gTile =UnityEngine.Object.Instantiate(data_tile_obj, grid.rCenterPos, Quaternion.identity);
                                    gTile.transform.parent = _trans;
                                    gTile.transform.localScale = Vector3.one;
                                    grid.rwMapObj = gTile;
                                }

                            }
                        }
                    }
                }
            }
            //生成传送门
            if (!ignoreTeleport && !Game_Level.rwInst.rIsInfinite && Game_Level.rwInst.rFirstMap == this) {
                // The teleport prefab goes on the level's first map, at the map's start cell
                // centre and parented to the map, unless ignoreTeleport is set or the level is
                // infinite.
                GameObject goTeleport = ResLoader.Load<GameObject>("pfb/tile_misc_obj/obj_teleport", _mapHandles);
                Game_TileMap_Grid gridTeleport = getGrid(_data._startGridPos.x, _data._startGridPos.y);
                UnityEngine.Object.Instantiate(goTeleport, gridTeleport.rCenterPos, Quaternion.identity).transform.parent = _trans;
            }
            //Create
            if (_meshFilter_misc.sharedMesh != null)
                Destroy(_meshFilter_misc.sharedMesh);
            // With no prop quads there is no mesh or material, and Update then returns early
            // because it checks for the material.
            if (_quadCount_misc < 1)
            {
                return;
            }
            Mesh mesh_misc = new Mesh();
            mesh_misc.hideFlags = HideFlags.DontSave;
            mesh_misc.vertices = _vBuf_misc.ToArray();
            mesh_misc.normals = _nBuf_misc.ToArray();
            mesh_misc.uv = _uvBuf_misc.ToArray();
            mesh_misc.triangles = _iBuf_misc.ToArray();
            mesh_misc.RecalculateBounds();
            Bounds bounds = mesh_misc.bounds;
            ///扩大边界，以便初始能把地形也显示出来
            bounds.extents *= 8;
            mesh_misc.bounds = bounds;
            _meshFilter_misc.sharedMesh = mesh_misc;
            // Props get their own material instance from the tilemap_misc asset, textured from the
            // prop atlas.
            _render_misc.sharedMaterial = new Material(ResLoader.Load<Material>("tilemap_misc", _mapHandles));
            _render_misc.sharedMaterial.mainTexture = _atlas_misc.inst.spriteDefinitions[0].materialInst.mainTexture;
            // Clip size scales with screen width against 1920: 250 at 1920 wide and 166 at 1280
            // (166.67 truncated).
            _render_misc.sharedMaterial.SetInt("_CLipPixels", (int)(Screen.width/1920.0f *250));

            _vBuf_misc = null;
            _nBuf_misc = null;
            _uvBuf_misc = null;
            _iBuf_misc = null;

        }
        #endregion

        /// <summary>
        /// Corner-to-UV lookup. The row is chosen by a rotation or flip enum cast to int, and each
        /// row gives, for quad corners 0 to 3, an index into a sprite's four UVs. The draw methods
        /// read it before any flip reordering.
        /// </summary>
        private readonly static int[][] _uvI = new int[][]{
    new int[]{0, 2, 3, 1},
    new int[]{1, 0, 2, 3},
    new int[]{3, 1, 0, 2},
    new int[]{2, 3, 1, 0} };
        #endregion
        #endregion
    }
}
