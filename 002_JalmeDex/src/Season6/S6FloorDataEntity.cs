/*
 * Holds one floor of the dig map as a 3x3 block of square rooms around the player, each storing an
 * int node code per cell. GetRoomByPos maps a world cell to a room and a cell index, and both the
 * indexer and the affix methods use it. SetPlayPos calls CheckMapRefresh, which re-centres the
 * block through RefreshMap once the player leaves the middle room. Rooms whose start position is
 * unchanged are kept, and the rest are generated with random pits by CreateRoom and CreateNodeAt.
 */
using Season2;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Season6
{
    [Serializable]
    public class S6FloorDataEntity
    {
        /// <summary>
        /// The player's cell in world coordinates. RefreshMap places the room holding it at index
        /// 4, the middle of the block.
        /// </summary>
        [SerializeField] private Vector2Int _roleNodePos;
        /// <summary>
        /// Nine rooms in row-major order from _mapStart, where index = col + row*3. Entries for
        /// rooms lying wholly below y = 0 stay null.
        /// </summary>
        [SerializeField] private S6GridRoom[] _rooms;
        /// <summary>
        /// The world cell at the block's lower-left corner, set by RefreshMap to a multiple of
        /// _roomSize.
        /// </summary>
        [SerializeField] private Vector2Int _mapStart;
        [SerializeField] private int _roomSize;

        /// <summary>
        /// Shared scratch lists for CreateNodeAt's pit growth: _tempList holds the accepted cells
        /// and _openList the frontier. Both are cleared before and after each use.
        /// </summary>
        private static List<Vector2Int> _tempList = new List<Vector2Int>();
        private static List<Vector2Int> _openList = new List<Vector2Int>();


        public Vector2Int mapStart => _mapStart;
        public int mapSize => _roomSize * 3;
        public Vector2Int roleNodePos => _roleNodePos;
        public S6GridRoom[] rooms { get => _rooms; set => _rooms = value; }


        public int this[Vector2Int pos]
        {
            get { return this[pos.x, pos.y]; }
            set { this[pos.x, pos.y] = value; }
        }

        /// <summary>
        /// Returns null with index 0 for cells below y = 0 or outside the block. Otherwise the room
        /// comes from dividing the offset from _mapStart by _roomSize, and the cell from the
        /// remainders. Example: with _mapStart (10, 0), _roomSize 10 and cell (25, 7), the offset
        /// is (15, 7), giving room 1 and index 5 + 7*10 = 75.
        /// </summary>
        private S6GridRoom GetRoomByPos(int x, int y, out int index)
        {
            index = 0;

            if (y < 0 || x < _mapStart.x || x >= _mapStart.x + _roomSize * 3 || y < _mapStart.y || y >= _mapStart.y + _roomSize * 3)
            {
                return null;
            }

            int colIndex = (x - _mapStart.x) / _roomSize;
            int rowIndex = (y - _mapStart.y) / _roomSize;
            int roomIndex = GetRoomIndex(colIndex, rowIndex);
            int colIndexInRoom = (x - _mapStart.x) % _roomSize;
            int rowIndexInRoom = (y - _mapStart.y) % _roomSize;
            index = colIndexInRoom + rowIndexInRoom * _roomSize;
            return _rooms[roomIndex];
        }
        /// <summary>
        /// Returns a new list copied from the first entry whose pos matches the cell index, so
        /// callers can change it freely. Returns null when the cell is out of range or has no
        /// entry.
        /// </summary>
        public List<int> GetAffixes(int x, int y)
        {
            int index;

            S6GridRoom targetRoom = GetRoomByPos(x, y, out index);

            if (targetRoom != null)
            {
                foreach (S6NodeAffixDomain pair in targetRoom.posAffixes)
                {
                    if (pair.pos == index)
                    {
                        List<int> keys = new List<int>();
                        keys.AddRange(pair.affixes);
                        return keys;
                    }
                }
            }


            return null;
        }
        public List<int> GetAffixes(Vector2Int pos)
        {
            return GetAffixes(pos.x, pos.y);
        }
        public void SetAffixes(Vector2Int pos, List<int> affixes)
        {
            SetAffixes(pos.x, pos.y, affixes);
        }
        /// <summary>
        /// Replaces the affixes of an existing entry for the cell, or adds a new entry if there is
        /// none. Out-of-range cells are ignored, and a null list makes AddRange throw.
        /// </summary>
        public void SetAffixes(int x, int y, List<int> affixes)
        {

            int index;
            S6GridRoom targetRoom = GetRoomByPos(x, y, out index);

            if (targetRoom != null)
            {
                S6NodeAffixDomain affixDict = null;
                foreach (S6NodeAffixDomain pair in targetRoom.posAffixes)
                {
                    if (pair.pos == index)
                    {
                        affixDict = pair;
                        break;
                    }
                }
                if (affixDict == null)
                {
                    affixDict = new S6NodeAffixDomain();
                    affixDict.pos = index;
                    affixDict.affixes.AddRange(affixes);
                    targetRoom.posAffixes.Add(affixDict);
                }
                else
                {
                    affixDict.affixes.Clear();
                    affixDict.affixes.AddRange(affixes);
                }
            }
        }
        public void ClearAffixesAt(Vector2Int pos)
        {
            ClearAffixesAt(pos.x, pos.y);
        }
        /// <summary>
        /// Removes at most one entry for the cell, searching from the end of posAffixes.
        /// </summary>
        public void ClearAffixesAt(int x, int y)
        {
            int index;
            S6GridRoom targetRoom = GetRoomByPos(x, y, out index);

            if (targetRoom != null)
            {
                for (int i = targetRoom.posAffixes.Count - 1; i >= 0; i--)
                {
                    S6NodeAffixDomain pair = targetRoom.posAffixes[i];
                    if (index == pair.pos)
                    {
                        targetRoom.posAffixes.RemoveAt(i);
                        break;
                    }
                }
            }
        }



        //用二维数组去取值
        //y是要距离地面越近，y数字越小；x是越往右边，值越大
        public int this[int x, int y]
        {
            // Cells outside the block read as 0, the NotFound code, and writes to them are
            // dropped.
            get
            {
                int index;
                S6GridRoom targetRoom = GetRoomByPos(x, y, out index);

                if (targetRoom == null)
                {
                    return 0;
                }

                return targetRoom[index];

            }
            set
            {
                int index;
                S6GridRoom targetRoom = GetRoomByPos(x, y, out index);

                if (targetRoom == null)
                {
                    return;
                }
                targetRoom[index] = value;
            }
        }


        /// <summary>
        /// With probability pitRate, grows a pit from (x, y) inside one room of side mapSize;
        /// callers pass the room size here, not the property. Cells are drawn at random from a
        /// frontier of unseen 4-neighbours until targetSize cells are taken.
        /// </summary>
        private static void CreateNodeAt(S6GridRoom newRoom, int x, int y, int mapSize, S6MapDataLevel mapLv, float pitRate)
        {
            // Without pit weights no pit can be chosen, so nothing is generated.
            if (mapLv._pitAreaWeights.Count == 0)
            {
                return;
            }
            if (UnityEngine.Random.Range(0f, 1f) < pitRate)
            {
                _tempList.Clear();
                _openList.Clear();
                UnityEngine.Vector2Int size = SingletonConfig<S6Config>.instance.data.pitSize;
                // The integer Random.Range excludes its upper bound, hence the + 1, so the size
                // falls in pitSize.x..pitSize.y inclusive.
                int targetSize = UnityEngine.Random.Range(size.x, size.y + 1);

                _openList.Add(new UnityEngine.Vector2Int(x, y));
                while (_openList.Count > 0)
                {
                    int rand = UnityEngine.Random.Range(0, _openList.Count);

                    UnityEngine.Vector2Int pos = _openList[rand];
                    _openList.RemoveAt(rand);
                    _tempList.Add(pos);
                    // Stops once the target is reached. If the frontier runs dry first, the region
                    // stays too small and is discarded below.
                    if (_tempList.Count >= targetSize)
                    {
                        break;
                    }

                    //找到下一个
                    UnityEngine.Vector2Int next;

                    if (pos.y - 1 >= 0)
                    {
                        next = new UnityEngine.Vector2Int(pos.x, pos.y - 1);

                        if (!_openList.Contains(next) && !_tempList.Contains(next))
                        {
                            _openList.Add(next);
                        }
                    }
                    if (pos.y + 1 < mapSize)
                    {
                        next = new UnityEngine.Vector2Int(pos.x, pos.y + 1);

                        if (!_openList.Contains(next) && !_tempList.Contains(next))
                        {
                            _openList.Add(next);
                        }
                    }
                    if (pos.x - 1 >= 0)
                    {
                        next = new UnityEngine.Vector2Int(pos.x - 1, pos.y);

                        if (!_openList.Contains(next) && !_tempList.Contains(next))
                        {
                            _openList.Add(next);
                        }
                    }
                    if (pos.x + 1 < mapSize)
                    {
                        next = new UnityEngine.Vector2Int(pos.x + 1, pos.y);

                        if (!_openList.Contains(next) && !_tempList.Contains(next))
                        {
                            _openList.Add(next);
                        }
                    }
                }

                //创建pit
                if (_tempList.Count >= targetSize)
                {
                    // Only a full-size region becomes a pit. The pit code is the pit area index
                    // plus one, times 100, with status 0, so area index 2 gives 300, which both
                    // IsPit and IsNotFound accept. Cells are addressed as x + y*mapSize, and the
                    // pit overwrites any earlier code there.
                    PitAreaWeightDoamin pitDomain = mapLv._pitAreaWeights.SelectOneByWeight((index) => { return mapLv._pitAreaWeights[index]._weight; });

                    if (pitDomain != null)
                    {
                        int pitCode = S6NodeCode.CreateNodeCode(SingletonConfig<S6ResConfig>.instance.GetPitAreaIndex(pitDomain._pit) + 1, 0);
                        foreach (var item in _tempList)
                        {
                            int code = item.x + item.y * mapSize;
                            newRoom[code] = pitCode;
                        }
                    }
                }
                _tempList.Clear();
                _openList.Clear();
            }

        }

        /// <summary>
        /// Room i starts at column i % 3 and row i / 3 in room units. With size 10, room 4 starts
        /// 10 cells right of and 10 cells above the block origin.
        /// </summary>
        private static Vector2Int GetRoomNodeStartPos(int roomIndex, Vector2Int mapStartPos, int roomSize)
        {
            int x = roomIndex % 3;
            int y = roomIndex / 3;
            return mapStartPos + new Vector2Int(x, y) * roomSize;
        }

        private static int GetRoomIndex(int x, int y)
        {
            return x + y * 3;
        }

        public void ForceRefreshForGuid()
        {
            // Zeroing _roomSize makes RefreshMap see a size change, so no old room is reused while
            // the configured size is non-zero.
            _roomSize = 0;


            JalmeDex.Ex_DataNetOp.SendGameLog(DataNet.LogTag.Info, "S6RolePos", $"重置ForceRefreshForGuid", DataNet.LogScene.S6);
            _roleNodePos = Vector2Int.zero;
            RefreshMap();
        }

        public void RefreshMap()
        {
            // Rebuilds the block so that the room holding the player becomes room 4.
            int newSize = SingletonConfig<S6Config>.instance.gridRoomSize;

            int targetRoomX;
            int targetRoomY;


            //根据玩家x，y算，各坐标缩小newSize倍
            if (roleNodePos.x < 0)
            {
                // Floor division for negative coordinates. For example, with size 10, x -3 goes to
                // room -1, and exact multiples such as x -10 also go to room -1.
                targetRoomX = -((-roleNodePos.x - 1) / newSize + 1);
            }
            else
            {
                targetRoomX = roleNodePos.x / newSize;
            }

            if (roleNodePos.y < 0)
            {
                targetRoomY = -((-roleNodePos.y - 1) / newSize + 1);
            }
            else
            {
                targetRoomY = roleNodePos.y / newSize;
            }


            Vector2Int oldMapStart = _mapStart;
            // Example: with size 10 and the player at (25, 3), the player's room is (2, 0).
            // _mapStart becomes (10, -10), so the bottom row of rooms lies below y = 0.
            _mapStart = new Vector2Int(targetRoomX - 1, targetRoomY - 1) * newSize;
            int oldSize = _roomSize;
            _roomSize = newSize;

            Dictionary<Vector2Int, S6GridRoom> oldDict = null;
            // Old rooms are kept only when the room size is unchanged. They are keyed by their
            // world start position, skipping any that are null or report IsNull.
            if (_rooms != null && _rooms.Length > 0 && _roomSize == oldSize)
            {
                oldDict = new Dictionary<Vector2Int, S6GridRoom>();
                for (int i = 0; i < _rooms.Length; i++)
                {
                    S6GridRoom room = _rooms[i];
                    if (room != null && !room.IsNull())
                    {
                        var pos = GetRoomNodeStartPos(i, oldMapStart, _roomSize);
                        oldDict[pos] = room;
                    }
                }
            }

            S6GridRoom[] newRooms = new S6GridRoom[9];
            for (int i = 0; i < newRooms.Length; i++)
            {
                var pos = GetRoomNodeStartPos(i, _mapStart, _roomSize);

                // Rooms below the ground stay null. The indexer never reaches them because
                // GetRoomByPos rejects y < 0 first.
                if (pos.y < 0)
                {
                    continue;
                }
                if (oldDict != null && oldDict.ContainsKey(pos))
                {
                    newRooms[i] = oldDict[pos];
                }
                else
                {
                    S6GridRoom room = CreateRoom(pos, newSize);
                    newRooms[i] = room;
                }
            }

            _rooms = newRooms;

            // The player's cell must be open, so any code IsNotFound accepts is set to Digged,
            // including pit codes.
            if (S6NodeCode.IsNotFound(this[roleNodePos]))
            {
                this[roleNodePos] = S6NodeCode.Digged;
            }

        }

        private S6GridRoom CreateRoom(Vector2Int startPos, int size)
        {
            S6GridRoom newRoom = new S6GridRoom(size * size);
            // The room's starting y selects the level settings that supply its pit rate and
            // weights.
            S6MapDataLevel mapLv = SingletonConfig<S6Config>.instance.GetDateLevel(startPos.y);

            //第一个房间才有的逻辑
            bool hasCreateFirst = false;
            // Before the guide is finished, the room at the origin first grows a pit from cell (0,
            // 3) with rate 1. That pit can still be discarded if it cannot reach full size.
            if (!Season6.S6Data.Data.IsFinishGuid() && startPos == Vector2Int.zero)
            {
                CreateNodeAt(newRoom, 0, 3, size, mapLv, 1f);
                hasCreateFirst = true;
            }

            // Every cell then rolls for its own pit, so later pits may overwrite earlier ones.
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    CreateNodeAt(newRoom, x, y, size, mapLv, mapLv._pitRate);
                }
            }

            //遍地矿石的时候，确保玩家周边是未挖矿的
            if (hasCreateFirst)
            {
                // Index size is cell (0, 1), because codes are x + y*size. That cell is reset to
                // NotFound after generation.
                int right = size;
                newRoom[right] = S6NodeCode.NotFound;
            }
            return newRoom;
        }

        private bool InRoomRect(int roomIndex, Vector2Int pos)
        {
            return S6MapUtil.InRect(GetRoomNodeStartPos(roomIndex, _mapStart, _roomSize), new Vector2Int(_roomSize, _roomSize), pos);
        }

        public bool CheckMapRefresh()
        {
            bool result = false;
            // Refreshes when there are no rooms, when the configured room size has changed, or
            // when the player has left room 4. Returns whether a refresh happened.
            if (_rooms == null || _rooms.Length == 0 || _roomSize != SingletonConfig<S6Config>.instance.gridRoomSize || !InRoomRect(4, roleNodePos))
            {
                result = true;
                RefreshMap();
            }

            return result;
        }

        public void SetPlayPos(Vector2Int newPos)
        {
            // The position is stored before the check because RefreshMap centres on roleNodePos.
            _roleNodePos = newPos;
            CheckMapRefresh();
        }

        public bool FindPath(Vector2Int toPos, ref List<Vector2Int> path)
        {
            return true;
        }
    }
}
