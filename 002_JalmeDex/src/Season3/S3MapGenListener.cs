/*
 * A hidden, persistent singleton decides for each endless level whether to place one transfer
 * door, and where. Before a level loads it resets its state and rolls against a configured
 * probability; after the load it flags a battle-UI event entry. Map load events queue maps that
 * LateUpdate checks in order. CheckMap skips the first map, boss rooms and rooms already claimed
 * by an event. It then chooses a random border grid of the map away from its bridge, with an
 * outward direction that GetDoorGridPos records through IsBorder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using JalmeDex;
using UnityEngine;
using Ex = JalmeDex.Ex;

namespace Season3
{
    /// <summary>
    /// 监听地图生成
    /// </summary>
    public class S3MapGenListener : ABaseS3Listener
    {
        protected static S3MapGenListener _instance;

        /// <summary>
        /// Created lazily as a hidden GameObject that survives scene loads; AddComponent runs
        /// Awake, which subscribes to the events.
        /// </summary>
        public static S3MapGenListener instance
        {
            get
            {
                if(_instance == null)
                {
                    var go = new GameObject("s3_MapGenLisenter");
                    
                    go.hideFlags = HideFlags.HideInHierarchy;
                    GameObject.DontDestroyOnLoad(go);
                    _instance = go.AddComponent<S3MapGenListener>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Runs its body once only: _inited is set before the ban check, so a later call does
        /// nothing even if ban has changed. When banned, no instance is made and no events are
        /// subscribed.
        /// </summary>
        public static void Init()
        {
            if(_inited)
            {
                return;
            }
            _inited = true;

            if (ban)
            {
                return;
            }

            _ = instance;
        }

        public bool rNeedCreateDoor
        {
            get { return _needCreateDoor; }
        }
        
        private List<Game_TileMap> _maps = new List<Game_TileMap>();
        /// <summary>
        /// Maps checked since the last level load; a door needs at least the second one.
        /// </summary>
        private int _hasGenRoomCount = 0;
        private bool _hasCreateDoor = false;
        private bool _needCreateDoor = false; //判断该层是否有传送门

        /// <summary>
        /// Set by the map event and consumed in LateUpdate, which checks every queued map and then
        /// clears the queue.
        /// </summary>
        private bool _needCheckMap = false;
        private bool _needCheckEvent = false; //是否需要生成传送门图标

        private static bool _inited = false;

        private List<Vector2Int> _posList = new List<Vector2Int>();

        private List<Game_TileMap_Grid> _nodeList = new List<Game_TileMap_Grid>();
        /// <summary>
        /// Ground grids of all loaded maps, keyed by global grid position; _nodeDirMap holds each
        /// candidate's outward direction. GetDoorGridPos rebuilds both.
        /// </summary>
        private Dictionary<Vector2I,Game_TileMap_Grid> _nodeMap = new Dictionary<Vector2I, Game_TileMap_Grid>();
        private Dictionary<Game_TileMap_Grid, Vector2Int> _nodeDirMap = new Dictionary<Game_TileMap_Grid, Vector2Int>();
        /// <summary>
        /// Global grid endpoints of one loaded map's exit bridge, used for crossing tests.
        /// </summary>
        private struct Bridge
        {
            public Vector2Int fromPos;
            public Vector2Int toPos;
        }
        private List<Bridge> _bridgeList = new List<Bridge>();
        private void Awake()
        {
            Game_TileMap.onDelayLoadOrGenMapEvent += this.OnLoadOrGenMap;
            Game_Level.onBeforeLoadLevelEvent += this.OnBeforeLoadLevel;
            Game_Level.onAfterLoadLevelEvent += this.OnAfterLoadLevel;
        }

        private void LateUpdate()
        {
            if(_needCheckMap)
            {
                _needCheckMap = false;
                for (int i = 0; i < _maps.Count; i++)
                {
                    CheckMap(_maps[i]);
                }
                _maps.Clear();
            }

            // Retried each frame until the Ui_Battle_evtState instance exists; it then adds the
            // entry with status false, refreshes, and clears the flag.
            if (_needCheckEvent)
            {
                Ui_Battle_evtState instance = Glb<Ui_Battle_evtState>.Inst;
                if (instance != null)
                {
                    string text = "event_s3_foot";
                    instance.addEvt(text);
                    instance.SetEventStatus(text, false);
                    instance.refreshState();
                    _needCheckEvent = false;
                    
                }
            }
        }

        /// <summary>
        /// Per-level state resets first. During a space switch the method returns with
        /// _needCreateDoor false; otherwise it exits the space and, for endless levels, rolls.
        /// Example with probability 0.3: a roll of 0.25 enables the door, and a roll of 0.5 does
        /// not.
        /// </summary>
        private void OnBeforeLoadLevel(Data_Level lvData)
        {
            _maps.Clear();
            _hasGenRoomCount = 0;
            _hasCreateDoor = false;
            _needCreateDoor = false;
            _needCheckEvent = false;

            if (S3SpaceManager.IsSwithingSpace)
            {
                return;
            }

            S3SpaceManager.Exit();
            if(JalmeDex.Check.isEndlessLevel(lvData._id, false))
            {
                //配置概率
                float probability = Game_SaveLoad.GetEndlessEventModeAddRate(EndlessEventMod.SpaceRoom);
                float percent = UnityEngine.Random.Range(0f, 1f);
                if(percent >= probability)
                {
                    return;
                }
                _needCreateDoor = true;
            }
        }

        private void OnAfterLoadLevel(Data_Level lvData)
        {
            // Endless boss levels get no event entry even when a door was rolled.
            if (_needCreateDoor && !JalmeDex.Check.isInEndlessBossLevel)
            {
                _needCheckEvent = true;
            }
        }

        private void OnLoadOrGenMap(Game_TileMap map)
        {
            // Maps are queued only while no special event proxy is active.
            if(Game_Level.SpecialEventProxy == null)
            {
                this._maps.Add(map);
                this._needCheckMap = true;
            }
        }

        private void CheckMap(Game_TileMap map)
        {
            if(Season3Data.ban)
            {
                return;
            }

            // The counter increments before the endless and door checks, so every checked map
            // counts toward the two-map minimum. Example: the first map gives 1 and is skipped,
            // and the second gives 2 and passes.
            _hasGenRoomCount++;
             //不判断非无尽关卡
            if (!JalmeDex.Check.isEndlessLevel(Game_Level.rwInst.rData._id, false))
            {
                return;
            }
            if (_hasCreateDoor)
            {
                return;
            }
            if (!_needCreateDoor)
            {
                return;
            }

            if (_hasGenRoomCount < 2)
            {
                return;
            }
            //Boss关卡不出门
            if (map.isBossRoom)
            {
                return;
            }

            // A non-null room event means the room is already claimed; the door claims it with
            // "spaceRoom".
            if (map.isHaveRoomEvent.isNotNull())
            {
                return;
            }

            // Used only in the log line.
            int mapLv = Game_SaveLoad.rwPlayLevel + 1;
            Debug.Log("**********创建虚空之门mapLv:" + mapLv + "***************");

            var doorNode = GetDoorGridPos(map);
            if(doorNode == null)
            {
                Debug.Log("********未找到合适的位置创建虚空之门********");
                return;
            }

            map.isHaveRoomEvent = "spaceRoom";
            var config = SingletonConfig<Season3BattleConfig>.instance;
            TransferDoor door = GameObject.Instantiate<TransferDoor>(config.door, map.transform);
            var doorPos = doorNode.rCenterPos.fitOnTerrain();
            door.transform.position = doorPos;
            door.map = map;
            door.node = doorNode;
            // Filled by IsBorder during GetDoorGridPos for this same grid, so the key exists.
            Vector2Int direction = _nodeDirMap[doorNode];
            door.direction = direction;
            // Only a successful Init marks the level as done. After a failure later maps may try
            // again, while this map stays claimed.
            if(door.Init())
            {
                _hasCreateDoor = true;
            }
        }

        /// <summary>
        /// Checks the four orthogonal neighbours in the order (-1,0), (0,-1), (0,1), (1,0), and the
        /// first qualifying one wins. A side qualifies when its neighbour is missing, the 40-grid
        /// outward segment crosses no exit bridge, and grids 2 to 12 out are also empty. Example:
        /// at (5,5), with (6,5) missing, no bridge crossing (5,5)-(45,5) and (7,5) to (17,5) empty,
        /// the recorded direction is (1,0).
        /// </summary>
        private bool IsBorder(Game_TileMap map, Game_TileMap_Grid node)
        {
            Vector2I pos = node.getGlbPos();
            for (int x = -1; x <= 1; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    if (x == 0 && y == 0)
                    {
                        continue;
                    }
                    
                    if (x != 0 && y != 0)
                    {
                        continue;
                    }

                    Vector2I outPos = new Vector2I(pos.x + x, pos.y + y);
                    if (!_nodeMap.ContainsKey(outPos))
                    {
                        Vector2Int outCheckPos = new Vector2Int(pos.x, pos.y);
                        Vector2Int outCheckToPos = new Vector2Int(pos.x + x * 40, pos.y + y * 40);
                        bool isCross = IsCrossBridge(outCheckPos, outCheckToPos);
                        if (!isCross)
                        {
                            bool isBorder = true;
                            for (int i = 2; i <= 12; i++)
                            {
                                outPos = new Vector2I(pos.x + x * i, pos.y + y * i);
                                if (_nodeMap.ContainsKey(outPos))
                                {
                                    isBorder = false;
                                    break;
                                }
                            }
                            if (isBorder)
                            {
                                Vector2Int dir = new Vector2Int(x, y);
                                _nodeDirMap[node] = dir;
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// 2D cross product of (a−c) and (b−c); its sign tells which side of c→b point a lies on.
        /// Example: a=(1,0), b=(0,1), c=(0,0) gives 1.
        /// </summary>
        float mult(Vector2Int a, Vector2Int b, Vector2Int c)
        {
            return (a.x - c.x) * (b.y - c.y) - (b.x - c.x) * (a.y - c.y);
        }

        float max(float a, float b)
        {
            return a > b ? a : b;
        }
        float min(float a, float b)
        {
            return a > b ? b : a;
        }
        /// <summary>
        /// Bounding-box rejection followed by straddle tests. A zero product is not rejected, so
        /// touching or collinear segments count as intersecting.
        /// </summary>
        bool intersect(Vector2Int aa, Vector2Int bb, Vector2Int cc, Vector2Int dd)
        {
            if ((max(aa.x, bb.x) < min(cc.x, dd.x))) { return false; }
            if ( (max(aa.y, bb.y) < min(cc.y, dd.y))) { return false; }
            if ((max(cc.x, dd.x) < min(aa.x, bb.x))) { return false; }
            if ( (max(cc.y, dd.y) < min(aa.y, bb.y))) { return false; }
            if (mult(cc, bb, aa) * mult(bb, dd, aa) < 0) { return false; }
            if (mult(aa, dd, cc) * mult(dd, bb, cc) < 0) { return false; }
            return true;
        }

        private bool IsCrossBridge(Vector2Int from,Vector2Int to)
        {
            for (int i = 0; i < _bridgeList.Count; i++)
            {
                var node = _bridgeList[i];
                if(intersect(node.fromPos,node.toPos,from,to))
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Rebuilds the lookups from every loaded map, then finds this map's bridge grid. When
        /// there are several, the last one iterated is used; when there are none, bridgePos stays
        /// (0,0).
        /// </summary>
        private Game_TileMap_Grid GetDoorGridPos(Game_TileMap map)
        {
            this._nodeList.Clear();
            this._nodeMap.Clear();
            _nodeDirMap.Clear();
            this._bridgeList.Clear();

            Vector2I bridgePos = new Vector2I(0, 0);
            //取地图格子
            for (int i = 0; i < Game_Level.rwInst.loadedMap.Count; i++)
            {
                Game_TileMap m = Game_Level.rwInst.loadedMap[i];
                foreach (Game_TileMap_Grid node in m.groundGrids)
                {
                    Vector2I keyPos = node.getGlbPos();
                   _nodeMap[keyPos] = node;
                }

                if (m.rwExitBridge != null)
                {
                    Game_TileMap_Grid src = m.rwExitBridge.rSrc;
                    Game_TileMap_Grid dest = m.rwExitBridge.rDest;
                    Vector2I fromPos = src.getGlbPos();
                    Vector2I toPos = dest.getGlbPos();
                    Bridge bridge = new Bridge();
                    bridge.fromPos = new Vector2Int(fromPos.x, fromPos.y);
                    bridge.toPos = new Vector2Int(toPos.x, toPos.y);
                    _bridgeList.Add(bridge);
                }

            }
            foreach (Game_TileMap_Grid node in map.groundGrids)
            {
                Vector2I keyPos = node.getGlbPos();
                if (node.rIsBridge)
                {
                    bridgePos = keyPos;
                }
            }

            foreach (Game_TileMap_Grid node in map.groundGrids)
            {
                if (!Ex.isBlocked(node))
                {
                    if(!node.rIsBridge && !node.rwIsWall)
                    {
                        // Grids holding a Game_Role are excluded.
                        if (node.rwObj == null || !(node.rwObj is Game_Role))
                        {
                            if (IsBorder(map, node))
                            {
                                Vector2I pos = node.getGlbPos();
                                // Manhattan distance from the bridge must exceed 3. Example with
                                // the bridge at (10,10): (12,11) gives 3 and is rejected, while
                                // (13,11) gives 4 and is accepted.
                                if (Mathf.Abs(pos.x - bridgePos.x) + Mathf.Abs(pos.y - bridgePos.y) > 3)
                                {
                                    _nodeList.Add(node);
                                }
                            }
                        }
                    }
                }
            }

            if(_nodeList.Count == 0)
            {
                return null;
            }

            // Uniform pick among the candidates; null is returned only when there are none.
            int index = UnityEngine.Random.Range(0, _nodeList.Count);
            return _nodeList[index];
        }

        /// <summary>
        /// Scales the map's monster number by the "monNum_x" rate, then multiplies by the wave
        /// count (at least 1), capped by levelMonLeft on finite levels. Example: 10 with rate 0.5
        /// gives 15, times 2 waves gives 30, capped to 20 when 20 remain.
        /// </summary>
        private int GetMapMonCount(Game_TileMap map)
        {
            int monNum = map.rData.getMonNum();
            int count = monNum + (int)(monNum * Game_GlbRtData.rGlbRtData("monNum_x", 0f));
            int waveNum = Ex.max(map.rData._customProps.monWaves, 1);

            int totalMonCount  = count * waveNum;
            
            if (!Game_Level.rwInst.rIsInfinite && totalMonCount > Game_Level.rwInst.levelMonLeft)
            {
                totalMonCount = Game_Level.rwInst.levelMonLeft;
            }

            return totalMonCount;
        }
    }
}
