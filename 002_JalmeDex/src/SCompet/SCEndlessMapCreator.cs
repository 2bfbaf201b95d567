/*
 * Builds an endless chain of tile maps ahead of the player in an endless level. Init loads three
 * maps and starts a per-frame coroutine. The coroutine tracks which map the player stands on,
 * unloads the oldest map once more than three are loaded, and keeps the level's go-to marker on
 * the current end of the chain. Each new map opens the last loaded one and removes its entrance
 * door before a random room, or the start room when nothing is loaded, is appended. CreateBossMap
 * appends the boss room as the final map.
 */
using JalmeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SCompet {
    /// <summary>
    /// 生成无尽地图
    /// </summary>
    public class SCEndlessMapCreator : MonoBehaviour {
        /// <summary>
        /// Raised with the map that has just been opened as the end map, but not while fewer than
        /// two maps are loaded.
        /// </summary>
        public Action<Game_TileMap> onCreateNewMapEvent;


        Game_Level _lvInst;
        Game_TileMap _endMap;//走到地图尽头的地图
        public Game_TileMap endMap {
            get { return _endMap; }
        }
        public void Init(Game_Level lvInst) {
            _lvInst = lvInst;
            initLoadMap();
        }
        public void Stop() {
            StopAllCoroutines();
        }
        /// <summary>
        /// 生成一个新地图
        /// </summary>
        public void CreateNewMap() {
            if (_lvInst.loadedMap.Count > 0) {
                Game_TileMap endMap = _lvInst.loadedMap[_lvInst.loadedMap.Count - 1];
                endMap.delayLoadOrGen();
                endMap.rwIsOpen = true;
                if (endMap.rwEnterBridge != null) {
                    endMap.rwEnterBridge.destroyDoor();
                }
                _endMap = endMap;
                if (_lvInst.loadedMap.Count > 1) {
                    OnCreateNewMap(endMap);
                }
            }
            _lvInst.DirectLoadMap(RandOneMap(), true);
            CheckRoomGoPoint();
        }
        /// <summary>
        /// 创建boss关地图
        /// </summary>
        /// <returns></returns>
        public Game_TileMap CreateBossMap() {
            //当前地图设置成终点
            if (_lvInst.loadedMap.Count > 0) {
                Game_TileMap endMap = _lvInst.loadedMap[_lvInst.loadedMap.Count - 1];
                endMap.delayLoadOrGen();
                endMap.rwIsOpen = true;
                if (endMap.rwEnterBridge != null) {
                    endMap.rwEnterBridge.destroyDoor();
                }
            }
            //生成新地图
            var bossMap = _lvInst.DirectLoadMap(GetBossRoomPre(), true);
            bossMap.rwIsOpen = true;
            if (bossMap.rwEnterBridge != null) {
                bossMap.rwEnterBridge.destroyDoor();
            }
            _endMap = bossMap;
            CheckRoomGoPoint();
            return bossMap;
        }
        /// <summary>
        /// 监控地图,生成新地图
        /// </summary>
        private IEnumerator ListenMap() {
            while (true) {
                Game_Role role = _lvInst.rPlayer;
                if (role == null) {
                    yield return null;
                    continue;
                }
                Game_TileMap_Grid grid = Game_TileMap.getStandGrid(role.rTrans.position);
                if (grid == null) {
                    yield return null;
                    continue;
                }
                Game_TileMap map = grid.rMap;
                if (map == null) {
                    yield return null;
                    continue;
                }
                //进入地图,设置角色位置是地图裂缝
                if (_lvInst._stayMovePos == Vector3.zero && map.rwExitBridge != null) {
                    _lvInst.rGogogoPos = map.rwExitBridge.rDest.rCenterPos;
                }
                // Once more than three maps are loaded and the player is past the first two, the
                // oldest map is dropped. Reaching the end map drops one as well.
                if (_lvInst.loadedMap.Count > 3 && _lvInst.loadedMap[0] != map && _lvInst.loadedMap[1] != map) {
                    RemoveFirstRoom();
                }
                //走到地图尽头,删掉第一个房间
                if (map == _endMap) {
                    RemoveFirstRoom();
                }
                yield return null;

            }
        }
        private void initLoadMap() {
            CreateMaps();
            CheckRoomGoPoint();
            StartCoroutine(ListenMap());
        }
        private void CreateMaps() {
            for (int i = 0; i < 3; i++) {
                CreateNewMap();
            }
            CheckRoomGoPoint();
        }
        /// <summary>
        /// The start room is used only when no map is loaded yet and the level has one loaded;
        /// otherwise a random room from the level's room list is used.
        /// </summary>
        private Data_Map RandOneMap() {
            if (_lvInst.loadedMap.Count == 0 && _lvInst.rData._startRoom != null) {
                var startR = _lvInst.rData._startRoom.loaded;
                if (startR != null) {
                    return startR.GetComponent<Data_Map>();
                }
            }
            return _lvInst.rData._roomList.randChoose().loaded.GetComponent<Data_Map>();
        }

        private void OnCreateNewMap(Game_TileMap map) {
            onCreateNewMapEvent?.Invoke(map);
        }

        /// <summary>
        /// 获取boss房间预制
        /// </summary>
        /// <returns></returns>
        Data_Map GetBossRoomPre() {
            // Falls back to a random room when the boss room asset is not loaded.
            var bossR = _lvInst.rData._bossRoom.loaded;
            if (bossR != null) {
                return bossR.GetComponent<Data_Map>();
            }
            return RandOneMap();
        }

        /// <summary>
        /// Nothing is unloaded while the player stands on the first map or when there is no player,
        /// but the marker is still refreshed.
        /// </summary>
        private void RemoveFirstRoom() {
            if (_lvInst.loadedMap.Count > 3) {
                Game_Role role = _lvInst.rPlayer;
                if (role != null) {
                    var grid = Game_TileMap.getStandGrid(role.transform.position);
                    if (grid == null || grid.rMap != _lvInst.loadedMap[0]) {
                        _lvInst.UnLoadFirstMap();
                    }
                }
                CheckRoomGoPoint();
            }
        }
        //选择下一个房间
        private void CheckRoomGoPoint() {
            if (_endMap != null) {
                if (_endMap.rwExitBridge != null && _endMap.rwExitBridge.rSrc != null) {
                    var pos = _endMap.rwExitBridge.rSrc.rCenterPos;
                    _lvInst.rGogogoPos = pos;
                    return;
                }
                if (_endMap.rwEnterBridge != null && _endMap.rwEnterBridge.rDest != null) {
                    var pos = _endMap.rwEnterBridge.rDest.rCenterPos;
                    _lvInst.rGogogoPos = pos;
                }
            }
        }
    }
}
