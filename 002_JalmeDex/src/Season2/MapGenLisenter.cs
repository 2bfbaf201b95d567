/*
 * Places at most one ghost cage per endless level. A hidden, persistent instance created by Init
 * listens to level and map events. OnBeforeLoadLevel resets the per-level state and decides
 * whether a cage is needed and at what number of remaining monsters. OnLoadOrGenMap queues each
 * loaded or generated room, and LateUpdate runs the queue through CheckMap once per frame.
 * CheckMap picks the first eligible room, spawns the cage prefab near its centre and sets
 * _hasCreateCage. When a cage is needed, LateUpdate also registers the event_s2_cage key once the
 * battle event state exists.
 */
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace Season2
{
    public class MapGenLisenter : ABaseS2Listener
    {
        protected static MapGenLisenter _instance;

        /// <summary>
        /// Created on first access on a hidden GameObject that survives scene loads, so its event
        /// handlers stay attached across levels.
        /// </summary>
        public static MapGenLisenter instance
        {
            get
            {
                if (_instance == null)
                {
                    var instanceObj = new GameObject("s2_MapGenLisenter")
                    {
                        hideFlags = HideFlags.HideAndDontSave
                    };
                    DontDestroyOnLoad(instanceObj);
                    _instance = instanceObj.AddComponent<MapGenLisenter>();    
                }
                return _instance;
            }
        }
        private static bool _inited;
        /// <summary>
        /// Runs at most once, guarded by _inited even when ban is set. Otherwise, reading instance
        /// forces the listener to be created.
        /// </summary>
        public static void Init()
        {
            if (_inited)
            {
                return;
            }
            _inited = true;
            if (ban)
            {
                return;
            }
            var inst = instance != null;
        }
        //******************************************
        

        private List<Game_TileMap> _maps = new List<Game_TileMap>();
        /// <summary>
        /// Number of rooms passed to CheckMap since the level began, counted before any eligibility
        /// test.
        /// </summary>
        private int _hasGenRoomCount;
        private bool _hasCreateCage;
        /// <summary>
        /// Set in OnBeforeLoadLevel when this level should get a cage; _hasCreateCage then blocks a
        /// second one.
        /// </summary>
        private bool _needCreateCage;
        /// <summary>
        /// Once the monsters left fall to this number or below, any eligible room may receive the
        /// cage.
        /// </summary>
        private int _monCheckCount;

        public bool rNeedCreateCage => _needCreateCage;


        void Awake()
        {
            // Hooks up the static level and map events that drive the rest of this class.
            Game_TileMap.onDelayLoadOrGenMapEvent += OnLoadOrGenMap;
            Game_Level.onBeforeLoadLevelEvent += OnBeforeLoadLevel;
            Game_Level.onAfterLoadLevelEvent += OnAfterLoadLevel;
        }

        private bool _needCheckMap;
        private bool _needCheckEvent;
        void LateUpdate()
        {
            // Checks every room queued since the last frame, then empties the queue.
            if (_needCheckMap)
            {
                _needCheckMap = false;
                for (int i = 0; i < _maps.Count; i++)
                {
                    CheckMap(_maps[i]);    
                }
                _maps.Clear();
            }
            // Retried every frame until Ui_Battle_evtState exists. The flag clears only after the
            // cage event has been added with status false and the state refreshed.
            if (_needCheckEvent)
            {
                var state = Glb<Ui_Battle_evtState>.Inst;
                if (state != null)
                {
                    string evtKey = "event_s2_cage";
                    state.addEvt(evtKey);
                    state.SetEventStatus(evtKey, false);
                    state.refreshState();
                    _needCheckEvent = false;
                }
            }
        }

        void OnBeforeLoadLevel(Data_Level lvData)
        {
            // Resets all per-level state so that a cage decision from the previous level never
            // carries over.
            _maps.Clear();
            _hasGenRoomCount = 0;
            _hasCreateCage = false;
            _needCreateCage = false;
            _needCheckEvent = false;
            //无尽关
            if (Check.isEndlessLevel(lvData._id))
            {
                //关卡中的事件继续不会再随机到牢笼
                if (Game_Level.specifyEventsData != null)
                {
                    var evtKey = "event_s2_cage";
                    //有牢笼事件
                    if (Game_Level.specifyEventsData.eventStatus.ContainsKey(evtKey))
                    {
                        //还没处理，那么会在本次处理
                        if (!Game_Level.specifyEventsData.eventStatus[evtKey])
                        {
                            _needCreateCage = true;    
                            int monNum = lvData._monNum;
                            _monCheckCount = monNum;
                            // Unity's integer Random.Range excludes its maximum: with 30 monsters
                            // the cap is (int)19.8 = 19, so the threshold falls between 1 and 18.
                            _monCheckCount = Random.Range(1, (int) (monNum * 0.66f));
                        }
                        // If the cage key is present at all, the random roll below is skipped,
                        // whether or not a cage is needed.
                        return;    
                    }
                }
                
                // Otherwise a cage is enabled only when the roll comes in under the endless cage
                // rate; at a rate of 0.25, any roll of 0.25 or more leaves the level without one.
                float addP = Game_SaveLoad.GetEndlessEventModeAddRate(EndlessEventMod.Cage);
                if (Random.Range(0f, 1f) >= addP)
                {
                    return;
                }
                _needCreateCage = true;        
                int monNum1 = lvData._monNum;
                _monCheckCount = monNum1;
                _monCheckCount = Random.Range(1, (int) (monNum1*0.66f));
            }
        }

        void OnAfterLoadLevel(Data_Level lvData)
        {
            // Event registration is skipped on endless boss levels.
            if (_needCreateCage && !Check.isInEndlessBossLevel)
            {
                //有时候onAfterLoadLevelEvent之后，房间还在生成，所以需要延后
                _needCheckEvent = true;
            }
        }

        void OnLoadOrGenMap(Game_TileMap map)
        {
            if (Game_Level.SpecialEventProxy != null) //黄金城不处理
            {
                return;
            }
            // The room is queued for LateUpdate instead of being checked straight away.
            _maps.Add(map);
            _needCheckMap = true;
        }
        
        private List<Vector2Int> _posList = new List<Vector2Int>();

        void CheckMap(Game_TileMap map)
        {
            // Season2Data.ban stops all cage placement.
            if (Season2Data.ban)
            {
                return;
            }
            // Counted before the endless and cage checks, so every queued room moves the count
            // forward.
            _hasGenRoomCount++;
            if (!Check.isEndlessLevel(Game_Level.rwInst.rData._id))
            {
                return;
            }
            if (_hasCreateCage)
            {
                return;
            }
            if (!_needCreateCage)
            {
                return;
            }
            //第三个房间无脚印 第四个房间，有脚印
            int generateRoomCount = 2;
            var state = Glb<Ui_Battle_evtState>.Inst;
            if (state != null && state.evtKeys.Contains("event_s3_foot"))
            {
                generateRoomCount = 3;
            }
            // The count includes this room, so with generateRoomCount at 2 the second room checked
            // and later ones are eligible, and with 3 the third onward.
            if (_hasGenRoomCount < generateRoomCount)
            {
                return;
            }
            if(map.isBossRoom)
                return;
                    
            if (map.isHaveRoomEvent.isNotNull())
            {
                return;
            }
            bool condtion = false;
            // First route: a room other than the level's last map whose monster capacity covers
            // all remaining monsters gets the cage straight away.
            if(!condtion && map != Game_Level.rwInst.rLastMap && GetMapMonCount(map) >= Game_Level.rwInst.levelMonLeft )
            {
                condtion = true;
            }
            //2020/3/22 改为1/3角度出现，判断条件跟原来一样
            if (!condtion)
            {
                // Second route: otherwise wait until the monsters left drop to _monCheckCount.
                // With a threshold of 12, a room seen with 15 left is skipped and one seen with 12
                // left gets the cage.
                if (_monCheckCount < Game_Level.rwInst.levelMonLeft)
                {
                    return;
                }
            }
            
            // Tags the room with the cage room event, in the same field the room-event check above
            // tests.
            map.isHaveRoomEvent = "cage";
            int lv = Game_SaveLoad.rwPlayLevel + 1;
            Debug.Log("**********创建牢笼mapLv:"+lv+"***************");
            //获取房间中心位置点 角色生成在房间中间点
            Game_TileMap_Grid grid = GetCageGridPos(map);
            // Spawns the prefab from Season2BattleConfig as a child of the room, places it on the
            // terrain at the grid centre, and assigns the map before Init is called.
            var ghostCageGroup =
                Instantiate(
                    SingletonConfig<Season2BattleConfig>.instance.ghostCageGroup,
                    map.transform);
            Vector3 pointInMap = grid.rCenterPos.fitOnTerrain();
            ghostCageGroup.transform.position = pointInMap;
            ghostCageGroup.map = map;
            ghostCageGroup.Init();
            // Blocks any further cage until the next OnBeforeLoadLevel.
            _hasCreateCage = true;
        }

        /// <summary>
        /// Draws random ground grids, skips any holding a Game_Role and takes the first whose
        /// global position is not in _posList. After 100 draws it returns the last grid drawn,
        /// whatever it holds.
        /// </summary>
        Game_TileMap_Grid RandGetGridPos(Game_TileMap map)
        {
            Game_TileMap_Grid map1 = map.randGetGroundGrid();
                
            int index = 0;
            while (true)
            {
                index++;
                if (index > 100)
                {
                    //100次没合适的点位，只好重利用
                    break;
                }
                map1 = map.randGetGroundGrid();
                if (map1.rwObj != null)
                {
                    if (map1.rwObj is Game_Role)
                    {
                        continue;
                    }
                }
                CommonCode.Vector2I pos = map1.getGlbPos();
                Vector2Int v2 = new Vector2Int(pos.x, pos.y);
                if (!_posList.Contains(v2))
                {
                    break;
                }
            }
            return map1;
        }

        /// <summary>
        /// Tries the room's middle cell first: a 15 by 11 room gives (7, 5) by integer halving. If
        /// that cell is missing, blocked or holds a role, it falls back to a random ground grid.
        /// </summary>
        Game_TileMap_Grid GetCageGridPos(Game_TileMap map)
        {
            CommonCode.Vector2I roomSize = map.rData._wh;
            Vector2Int center = new Vector2Int(roomSize.x/2, roomSize.y/2);
            Game_TileMap_Grid map1 = map.getGrid(center.x, center.y);
            if (map1 == null || map1.isBlocked() || (map1.rwObj != null && map1.rwObj is Game_Role))
            {
                _posList.Clear();
                map1 = RandGetGridPos(map);
            }
            return map1;
        }

        /// <summary>
        /// Estimates how many monsters the room can spawn: the per-wave count scaled by the
        /// monNum_x runtime factor, times the number of waves. With 8 per wave, a factor of 0.5 and
        /// 2 waves: 8 + 4 = 12, and 12 times 2 = 24.
        /// </summary>
        int GetMapMonCount(Game_TileMap map)
        {
            int onceMonNum = map.rData.getMonNum();
            int maxMonNum = onceMonNum + (int) (onceMonNum * Game_GlbRtData.rGlbRtData("monNum_x", 0));
            int waves = map.rData._customProps.monWaves.max(1);
            int count = maxMonNum * waves;
            // Outside infinite levels the estimate is capped at the monsters left, so 24 against
            // 20 left returns 20.
            if (!Game_Level.rwInst.rIsInfinite && count > Game_Level.rwInst.levelMonLeft)
            {
                count = Game_Level.rwInst.levelMonLeft;
            }
            return count;
        }
        
        
    }
}
