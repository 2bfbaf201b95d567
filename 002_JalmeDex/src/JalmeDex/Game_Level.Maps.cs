/*
 * Builds a level as a chain of tile maps, fills each map with monsters in waves, and tracks boss
 * and kill progress. DirectLoadMap places the first room at the origin. Each later room must have
 * an open side facing one of the previous room's open sides, and is placed beside that room and
 * joined to it by a bridge. _loadedMap holds the rooms oldest first, and _lastGenMap is always the
 * newest. coGenMapMon waits for its room, spawns waves until the room's share of fbi is used up,
 * then opens the next loaded room and starts its spawning, starts the boss flow, or clears the
 * level. unloadMap drops the oldest room but puts off the unload while the player stands on it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JalmeDex;
using System;
using CommonCode;
using System.Linq;
using DG.Tweening;


namespace JalmeDex
{
//--------------------------------------------------
public abstract partial class Game_Level :Game_Cell, IProduct
//	Partial File in "Script\2 GameObject\GameObject\Game_GameObject_Level.cs"
{
	#region Gen Map
	/// <summary>
	/// 用指定的Map文件生成Map
	/// </summary>
	public Game_TileMap DirectLoadMap(Data_Map customMap, bool countGen = true) {
		Game_TileMap _g = null;
		// _bridgeLen is a local copy. The placement loop below raises it by one at tries 100, 200,
		// 300 and so on, so repeated failures widen the gap between rooms.
		int _bridgeLen = Ex.max(_data._bridgeLen, 1);
		// The first map has no neighbour to fit against. It is also kept as _startMap, which later
		// decides whether static content data goes to delayLoadOrGen.
		if(_loadedMap.Count == 0) {
			Vector3 startPos = Vector3.zero;
			Data_Map roomFile = null;
			if(customMap != null) {
				roomFile = customMap;
			} else {
				// _repRoomList, when set, replaces the level's own room list.
				roomFile = _repRoomList != null ? _repRoomList.randChoose<Data_Map>() : _data._roomList.randChoose<Data_Map>();
			}
			_g = Game_TileMap.loadOrGen(genMapId(), roomFile, startPos);
			_loadedMap.Add(_g);
			_lastGenMap = _g;
			_startMap = _g;
		}else{
			#region 获取要载入的文件
			//--
			int fitFlag = 0;
			// fitFlag bits mark the open sides of the previous map: 1 up, 2 down, 4 right, 8 left.
			if(!_lastGenMap.rData._customProps.banUp) {
				fitFlag = fitFlag | 1;
			}
			if(!_lastGenMap.rData._customProps.banDown) {
				fitFlag = fitFlag | 2;
			}
			if(!_lastGenMap.rData._customProps.banRight) {
				fitFlag = fitFlag | 4;
			}
			if(!_lastGenMap.rData._customProps.banLeft) {
				fitFlag = fitFlag | 8;
			}
			//--
			Data_Map roomFile = null;
			if(customMap != null) {
				roomFile = customMap;
			} else {
				roomFile = _repRoomList != null ? _repRoomList.randChoose<Data_Map>() : _data._roomList.randChoose<Data_Map>();
			}
			//--
			int safeToken = 0;
			// Only a fitting candidate ends this loop. A customMap goes through the same checks
			// and can be replaced by a random draw.
			while(true) {
				// With banSame set, a candidate equal to the previous map's data is redrawn. This
				// draw shares safeToken with the side check, so about 1000 draws in total are
				// allowed before it throws.
				if(_lastGenMap.rData._customProps.banSame && _lastGenMap.rData == roomFile) {
					roomFile = _repRoomList != null ? _repRoomList.randChoose<Data_Map>() : _data._roomList.randChoose<Data_Map>();
					safeToken++;
					if(safeToken > 1000) {
						throw new UnityException("no fit map, last map is : " + _lastGenMap.rData._fileName);
					}
					continue;
				}
				// mapFlag puts the candidate's opposite side in each bit: bit 1 is its down, which
				// faces the previous map's up. A non-zero AND means at least one facing pair is
				// open on both maps. Example: fitFlag 1 (only up open) and a candidate with only
				// left open (mapFlag 4) give 1&4=0, so the candidate is redrawn.
				int mapFlag = 0;
				if(!roomFile._customProps.banDown) {
					mapFlag = mapFlag | 1;
				}
				if(!roomFile._customProps.banUp) {
					mapFlag = mapFlag | 2;
				}
				if(!roomFile._customProps.banLeft) {
					mapFlag = mapFlag | 4;
				}
				if(!roomFile._customProps.banRight) {
					mapFlag = mapFlag | 8;
				}
				if((fitFlag & mapFlag) != 0) {
					break;
				}
				roomFile = _repRoomList != null ? _repRoomList.randChoose<Data_Map>() : _data._roomList.randChoose<Data_Map>();
				safeToken++;
				if(safeToken > 1000) {
					throw new UnityException("no fit map, last map is : " + _lastGenMap.rData._fileName);
				}
			}
			//--
			_g = Game_TileMap.loadOrGen(genMapId(), roomFile, new Vector3(-10000000, 0, -10000000));
			// Half of the new map's collider size, with y fixed at 1, is the box used by every
			// cast below.
			Vector3 halfExt = _g.rBoundCol.size * 0.5f;
			halfExt.y = 1f;
			Vector2I lastMapWh = _lastGenMap.rWH;

			bool isFailed = true;
			// isFailed stays true until a bridge is made. After 10000 tries it causes the throw
			// after this loop.
			for(int safeToken2 = 0; safeToken2 < 10000; safeToken2++) {
				if(safeToken2 > 99 && safeToken2 % 100 == 0) {
					_bridgeLen++;
				}
				_g.rTrans.position = new Vector3(-10000000, 0, -10000000);
				eGridDir fitDir = (eGridDir)UnityEngine.Random.Range(0, Ex.enumCount(eGridDir.up));//choose one direction
				Vector2I tGlbGridPos = Ex.toGlbGridPos(_lastGenMap.rTrans.position);
				Vector2I reqGlbGridPos = tGlbGridPos;

				//设定位置
				switch(fitDir) {
					// A direction is rejected when either facing side is banned. A continue inside
					// this switch moves to the next try of the for loop.
					case eGridDir.up:
					if(_lastGenMap.rData._customProps.banUp || _g.rData._customProps.banDown) {
						continue;
					}
					// For up, the new map's origin row sits lastMapWh.y + _bridgeLen above the
					// previous map's origin row. The random x offset always leaves at least one
					// shared column. Example: previous width 10, new width 6, randoms 8 and 2 give
					// reqX = tX+6, which shares columns tX+6 to tX+9.
					reqGlbGridPos.y = tGlbGridPos.y + lastMapWh.y + _bridgeLen;
					reqGlbGridPos.x = tGlbGridPos.x + UnityEngine.Random.Range(0, lastMapWh.x) - UnityEngine.Random.Range(0, roomFile._wh.x);
					break;
					case eGridDir.right:
					if(_lastGenMap.rData._customProps.banRight || _g.rData._customProps.banLeft) {
						continue;
					}
					reqGlbGridPos.x = tGlbGridPos.x + lastMapWh.x + _bridgeLen;
					reqGlbGridPos.y = tGlbGridPos.y + UnityEngine.Random.Range(0, lastMapWh.y) - UnityEngine.Random.Range(0, roomFile._wh.y);
					break;
					case eGridDir.down:
					if(_lastGenMap.rData._customProps.banDown || _g.rData._customProps.banUp) {
						continue;
					}
					// For down, the new map is shifted below by its own height plus the bridge
					// length, so its top row ends _bridgeLen rows under the previous map.
					reqGlbGridPos.y = tGlbGridPos.y - roomFile._wh.y - _bridgeLen;
					reqGlbGridPos.x = tGlbGridPos.x + UnityEngine.Random.Range(0, lastMapWh.x) - UnityEngine.Random.Range(0, roomFile._wh.x);
					break;
					case eGridDir.left:
					if(_lastGenMap.rData._customProps.banLeft || _g.rData._customProps.banRight) {
						continue;
					}
					reqGlbGridPos.x = tGlbGridPos.x - roomFile._wh.x - _bridgeLen;
					reqGlbGridPos.y = tGlbGridPos.y + UnityEngine.Random.Range(0, lastMapWh.y) - UnityEngine.Random.Range(0, roomFile._wh.y);
					break;
				}

				//判断当前设定的位置有无碰撞 
				Vector3 glbPos = Ex.toGlbPos(reqGlbGridPos);
				// The box is cast straight down from y 10000 over the requested footprint. Any hit
				// on the voidness layer means the spot is taken, and the try is abandoned.
				Vector3 gridCenter = glbPos + _g.rBoundCol.center;
				gridCenter.y = 10000f;
				if(!Physics.BoxCast(gridCenter, halfExt, Vector3.down, Quaternion.identity, float.MaxValue, Ex.toFlag(eLayer.voidness))) {
					// A second cast from ground height runs outward in the placement direction. A
					// hit there also rejects the try.
					gridCenter.y = 0;
					//摆放方向和位置没问题
					//摆放桥
					#region 根据方向和位置摆放桥
					switch(fitDir) {
					case eGridDir.up:
						//--
						if(Physics.BoxCast(gridCenter, halfExt, Vector3.forward, Quaternion.identity, float.MaxValue, Ex.toFlag(eLayer.voidness))) {
							continue;
						}
						// The position is set before the bridge search. If the search fails, the
						// next try parks the map again at the far-off position.
						_g.rTrans.position = glbPos;
						// mn to mx spans the columns both maps cover, and the bridge is searched
						// only there.
						int mn = Mathf.Max(reqGlbGridPos.x, tGlbGridPos.x);
						int mx = Mathf.Min(reqGlbGridPos.x + roomFile._wh.x, tGlbGridPos.x + lastMapWh.x);
						List<int> ranSearchRange = new List<int>(mx - mn);
						for(int i = mn; i < mx; i++) {
							ranSearchRange.Add(i);
						}
						Vector2I searchPoint = reqGlbGridPos;
						int rangeCount = ranSearchRange.Count;
						// Columns are drawn at random without repeats, so each shared column is
						// tried at most once.
						for(int i = 0; i < rangeCount; i++) {
							int randI = UnityEngine.Random.Range(0, ranSearchRange.Count);
							searchPoint.x = ranSearchRange[randI];
							ranSearchRange.RemoveAt(randI);
							// tRms is looked up from the new map's near edge heading into it. tCms
							// is looked up from the cell just beyond it, heading back across the
							// gap and the previous map, which is why its length is lastMapWh.y +
							// _bridgeLen. A missing end, or an end that is already a bridge, skips
							// the column.
							Game_TileMap_Grid tRms = Game_TileMap.checkGrid(searchPoint.x, searchPoint.y, eGridDir.up, roomFile._wh.y);
							if(tRms == null || tRms.rIsBridge) {
								continue;
							}
							Game_TileMap_Grid tCms = Game_TileMap.checkGrid(searchPoint.x, searchPoint.y - 1, eGridDir.down, lastMapWh.y + _bridgeLen);
							if(tCms == null || tCms.rIsBridge) {
								continue;
							}

							// The bridge becomes the previous map's exit and the new map's
							// entrance. The previous map is loaded now. It gets static content
							// only when it is not the start map, and its last argument is false
							// only when it is _loadedMap[0].
							Game_TileMap_Bridge bridge = Game_TileMap.genBridge(tCms, tRms);
							_lastGenMap.rwExitBridge = bridge;
							_lastGenMap.delayLoadOrGen(_contentData, (_lastGenMap != _startMap) ? rwStaticContentData : null, (_lastGenMap != _loadedMap[0]));
							_g.rwEnterBridge = bridge;
							isFailed = false;
							break;
						}
						// If no column gave both ends, the whole try is dropped and a new
						// direction is drawn.
						if(isFailed) {
							continue;
						}
						break;
					case eGridDir.right:
						//--
						if(Physics.BoxCast(gridCenter, halfExt, Vector3.right, Quaternion.identity, float.MaxValue, Ex.toFlag(eLayer.voidness))) {
							continue;
						}
						_g.rTrans.position = glbPos;
						int mn2 = Mathf.Max(reqGlbGridPos.y, tGlbGridPos.y);
						int mx2 = Mathf.Min(reqGlbGridPos.y + roomFile._wh.y, tGlbGridPos.y + lastMapWh.y);
						List<int> ranSearchRange2 = new List<int>(mx2 - mn2);
						for(int i = mn2; i < mx2; i++) {
							ranSearchRange2.Add(i);
						}
						Vector2I searchPoint2 = reqGlbGridPos;
						int rangeCount2 = ranSearchRange2.Count;
						for(int i = 0; i < rangeCount2; i++) {
							int randI = UnityEngine.Random.Range(0, ranSearchRange2.Count);
							searchPoint2.y = ranSearchRange2[randI];
							ranSearchRange2.RemoveAt(randI);
							Game_TileMap_Grid tRms = Game_TileMap.checkGrid(searchPoint2.x, searchPoint2.y, eGridDir.right, roomFile._wh.x);
							if(tRms == null || tRms.rIsBridge) {
								continue;
							}
							Game_TileMap_Grid tCms = Game_TileMap.checkGrid(searchPoint2.x - 1, searchPoint2.y, eGridDir.left, lastMapWh.x + _bridgeLen);
							if(tCms == null || tCms.rIsBridge) {
								continue;
							}

							Game_TileMap_Bridge bridge = Game_TileMap.genBridge(tCms, tRms);
							_lastGenMap.rwExitBridge = bridge;
							_lastGenMap.delayLoadOrGen(_contentData, (_lastGenMap != _startMap) ? rwStaticContentData : null, (_lastGenMap != _loadedMap[0]));
							_g.rwEnterBridge = bridge;
							isFailed = false;
							break;
						}
						if(isFailed) {
							continue;
						}
						break;
					case eGridDir.down:
						//--
						if(Physics.BoxCast(gridCenter, halfExt, Vector3.back, Quaternion.identity, float.MaxValue, Ex.toFlag(eLayer.voidness))) {
							continue;
						}
						_g.rTrans.position = glbPos;
						int mn3 = Mathf.Max(reqGlbGridPos.x, tGlbGridPos.x);
						int mx3 = Mathf.Min(reqGlbGridPos.x + roomFile._wh.x, tGlbGridPos.x + lastMapWh.x);
						List<int> ranSearchRange3 = new List<int>(mx3 - mn3);
						for(int i = mn3; i < mx3; i++) {
							ranSearchRange3.Add(i);
						}
						Vector2I searchPoint3 = reqGlbGridPos;
						// For down, the search row is the new map's top row, and the previous map
						// is looked up from the row above it.
						searchPoint3.y += (roomFile._wh.y) - 1;
						int rangeCount3 = ranSearchRange3.Count;
						for(int i = 0; i < rangeCount3; i++) {
							int randI = UnityEngine.Random.Range(0, ranSearchRange3.Count);
							searchPoint3.x = ranSearchRange3[randI];
							ranSearchRange3.RemoveAt(randI);
							Game_TileMap_Grid tRms = Game_TileMap.checkGrid(searchPoint3.x, searchPoint3.y, eGridDir.down, roomFile._wh.y);
							if(tRms == null || tRms.rIsBridge) {
								continue;
							}
							Game_TileMap_Grid tCms = Game_TileMap.checkGrid(searchPoint3.x, searchPoint3.y + 1, eGridDir.up, lastMapWh.y + _bridgeLen);
							if(tCms == null || tCms.rIsBridge) {
								continue;
							}

							Game_TileMap_Bridge bridge = Game_TileMap.genBridge(tCms, tRms);
							_lastGenMap.rwExitBridge = bridge;
							_lastGenMap.delayLoadOrGen(_contentData, (_lastGenMap != _startMap) ? rwStaticContentData : null, (_lastGenMap != _loadedMap[0]));
							_g.rwEnterBridge = bridge;
							isFailed = false;
							break;
						}
						if(isFailed) {
							continue;
						}
						break;
					case eGridDir.left:
						//--
						if(Physics.BoxCast(gridCenter, halfExt, Vector3.left, Quaternion.identity, float.MaxValue, Ex.toFlag(eLayer.voidness))) {
							continue;
						}
						_g.rTrans.position = glbPos;
						int mn4 = Mathf.Max(reqGlbGridPos.y, tGlbGridPos.y);
						int mx4 = Mathf.Min(reqGlbGridPos.y + roomFile._wh.y, tGlbGridPos.y + lastMapWh.y);
						List<int> ranSearchRange4 = new List<int>(mx4 - mn4);
						for(int i = mn4; i < mx4; i++) {
							ranSearchRange4.Add(i);
						}
						Vector2I searchPoint4 = reqGlbGridPos;
						// For left, the search column is the new map's rightmost column.
						searchPoint4.x += (roomFile._wh.x) - 1;
						int rangeCount4 = ranSearchRange4.Count;
						for(int i = 0; i < rangeCount4; i++) {
							int randI = UnityEngine.Random.Range(0, ranSearchRange4.Count);
							searchPoint4.y = ranSearchRange4[randI];
							ranSearchRange4.RemoveAt(randI);
							Game_TileMap_Grid tRms = Game_TileMap.checkGrid(searchPoint4.x, searchPoint4.y, eGridDir.left, roomFile._wh.x);
							if(tRms == null || tRms.rIsBridge) {
								continue;
							}
							Game_TileMap_Grid tCms = Game_TileMap.checkGrid(searchPoint4.x + 1, searchPoint4.y, eGridDir.right, lastMapWh.x + _bridgeLen);
							if(tCms == null || tCms.rIsBridge) {
								continue;
							}

							Game_TileMap_Bridge bridge = Game_TileMap.genBridge(tCms, tRms);
							_lastGenMap.rwExitBridge = bridge;
							_lastGenMap.delayLoadOrGen(_contentData, (_lastGenMap != _startMap) ? rwStaticContentData : null, (_lastGenMap != _loadedMap[0]));
							_g.rwEnterBridge = bridge;
							isFailed = false;
							break;
						}
						if(isFailed) {
							continue;
						}
						break;
					}
					#endregion
					if(safeToken2 > 10) {
						Ex.log("try " + safeToken2);
					}
					// This break is reached only after a case has made a bridge, and it ends the
					// try loop.
					break;
				}
			}
			if(isFailed) {
				throw new UnityException("gen map failed : " + _g.rData._fileName);
			}
			// The new map is appended and becomes the map the next call fits against. Its own
			// delayLoadOrGen runs only once a later map bridges from it.
			_loadedMap.Add(_g);
			_lastGenMap = _g;
			#endregion
		}
		return _g;
	}


	protected virtual Game_TileMap loadMap(Data_Map customMap = null, bool countGen = true){
		return DirectLoadMap(customMap,countGen);
	}

	public void UnLoadFirstMap() {
		unloadMap(null);
	}

	/// <summary>
	/// A null argument means the oldest loaded map. In dungeon levels, if the player stands on that
	/// map, unloading is handed to delayUpLoadMap instead. The map is removed from _loadedMap and
	/// _enterMapSet by name before it is unloaded.
	/// </summary>
	protected virtual void unloadMap(Game_TileMap map = null) {
		if(_loadedMap.Count == 0) {
			return;
		}
		if(map == null) {
			map = _loadedMap[0];
		}
		if(map != null) {
			if(Check.isDungeonLevel) {
				Game_TileMap_Grid play_grid = Game_TileMap.getStandGrid(_player.rTrans.position);
				if(play_grid != null && map == play_grid.rMap) {
					StartCoroutine(delayUpLoadMap());
					return;
				}
			}
			int loadedIdx = _loadedMap.IndexOf(map);
			_loadedMap.RemoveAt(loadedIdx);
			_enterMapSet.Remove(map.name);
			Game_TileMap.unload(map.name);
		}
	}

	/// <summary>
	/// Checks every 2 seconds, always on _loadedMap[0], and unloads it once the player is standing
	/// elsewhere. It stops without unloading when 3 or fewer maps remain, the level is not a
	/// dungeon, or the player or the player's grid is missing.
	/// </summary>
	protected IEnumerator delayUpLoadMap() {//解决玩家站在异步地图上，地图就被回收了
		do {
			yield return new WaitForSeconds(2f);

			if(_loadedMap == null||_loadedMap.Count <= 3) {
				yield break;
			}
			Game_TileMap map = _loadedMap[0];
			if(map == null) {
				yield break;
			}
			if(!Check.isDungeonLevel) {
				yield break;
			}
			if(_player == null) {
				yield break;
			}
			Game_TileMap_Grid play_grid = Game_TileMap.getStandGrid(_player.rTrans.position);
			if(play_grid == null) {
				yield break;
			}
			if(map != play_grid.rMap) {
				int loadedIdx = _loadedMap.IndexOf(map);
				_loadedMap.RemoveAt(loadedIdx);
				_enterMapSet.Remove(map.name);
				Game_TileMap.unload(map.name);
				yield break;
			}
		} while(true);
	}
	#endregion




	#region BossRoom
	/// <summary>
	/// Sets the end map and starts coBoss_pre with the optional camera settings.
	/// </summary>
	public void setBossMap(Game_TileMap endMap, CameraStateChangeSet camSet = null) {
		_endMap = endMap;
		StartCoroutine(coBoss_pre(camSet));
	}
	/// <summary>
	/// Marks the map as the boss room, loads it and sets the boss-fight flag, without starting
	/// coBoss_pre.
	/// </summary>
	public void SetBossMapNotEnter(Game_TileMap endMap)
    {
		_endMap = endMap;
		_endMap.isBossRoom = true;
		_endMap.delayLoadOrGen();
		_isInBossFight = true;
	}
	#endregion

	#region 天使任务专用接口
	public void addInBossDic(Game_Role boss, bool kill = false) {
		_bossKillDic.Add(boss, kill);
	}
	public void clearBossDic() {
		_bossKillDic.Clear();
	}
	public int getBossDicCount() {
		return _bossKillDic.Count;
	}
	/// <summary>
	/// Entries with a null key or a true (killed) value are not counted as living. The result is
	/// true only when exactly one entry is left. Example: 3 entries, one killed and one null, gives
	/// 3-2=1, so true.
	/// </summary>
	public bool isLastBoss() {
		int nullBossCount = 0;
		foreach(var boss in _bossKillDic) {
			if(boss.Key == null || boss.Value) nullBossCount++;
		}
		if((_bossKillDic.Count - nullBossCount) != 1) return false;
		return true;
	}
	public void changeBossState(Game_Role boss, bool kill) {
		if(_bossKillDic.ContainsKey(boss)) {
			_bossKillDic[boss] = kill;
		}
	}

	/// <summary>
	/// Returns false as soon as a non-null boss is not marked killed. An empty set of bosses
	/// returns true.
	/// </summary>
	public bool NoBoss() {
		foreach(var boss in _bossKillDic) {
			if(boss.Key != null) {
				if(!boss.Value) {
					return false;
				}
			}
		}
		return true;
	}
	#endregion


	//------------ Mon Kill Progres logic 获取关卡杀怪进度 ------------------------

	#region
	public int killCount {
		get {
			return fbh;
		}
	}
	public int levelMonLeft {
		get {
			return fbi;
		}
	}

	/// <summary>
	/// p is clamped to 0..1. fbh gets the truncated share of _data._monNum and fbi the rest.
	/// Example: _monNum 25 and p 0.5 give fbh 12 and fbi 13.
	/// </summary>
	public void SetMonKillProgress(float p) {
		p = p > 1 ? 1 : p;
		p = p < 0 ? 0 : p;

		fbh = (int)(_data._monNum * p);
		fbi = _data._monNum - fbh;
	}

	/// <summary>
	/// This is float division, so a _monNum of 0 yields NaN or Infinity rather than an exception.
	/// </summary>
	public float GetMonKillProgress() {
		return (fbh + 0.0f) / _data._monNum;
	}
	#endregion


	#region 生成怪物
	/// <summary>
	/// The map's monster count is raised by a global runtime factor and multiplied by the wave
	/// count.
	/// </summary>
	protected virtual void genMapMon(Game_TileMap map) {
		int monNum = map.rData.getMonNum();
		monNum += (int)(monNum * Game_GlbRtData.rGlbRtData(_exData_monNum_x, 0f));//由于生怪会影响缩小包围圈，所以除了读取 refLevel里指定的怪数外，还要在这里添加有可能额外的怪数
		int _monWaves = Ex.max(map.rData._customProps.monWaves, 1);
		int totalGenNum = monNum * _monWaves;
		// In finite levels the total is capped at fbi and taken from fbi up front, so fbi counts
		// monsters not yet given to any map. Example: 4 per wave and 3 waves give 12; with fbi 10,
		// the total becomes 10 and fbi becomes 0.
		if(!_isInfinite) {
			if(totalGenNum > fbi)
				totalGenNum = fbi;
			fbi -= totalGenNum;
			StartCoroutine(_coGenMapMon = coGenMapMon(map, totalGenNum, monNum, _monWaves, _rEliteMonRate));
		} else {
			StartCoroutine(_coGenMapMon = coGenMapMon_infinite(map, totalGenNum, monNum, _monWaves));
		}
	}
	protected IEnumerator coGenMapMon(Game_TileMap map, int totalGenNum, int waveGen, int waveNum, float genEliteRate) {
		// Levels flagged for low drops spawn no elites.
		if(Check.isLevelDropLow) {
			genEliteRate = 0;
		}
		// Each frame waits for a player standing on a grid. With monWavesDelay set it then waits
		// until the player is on this map; otherwise it waits until the map reports it is loaded.
		while(true) {//如果当前不是正在停留的地图而地图还没有读完，就等待地图读取完，这是为了防止卡桥
			Game_Role _p = rwInst.rPlayer;
			if(_p == null) { yield return null; continue; }
			Game_TileMap_Grid playAt_grid = Game_TileMap.getStandGrid(_p.rTrans.position);
			if(playAt_grid == null || playAt_grid.rMap == null) { yield return null; continue; }
			if(map.rData._customProps.monWavesDelay) {
				if(playAt_grid.rMap == map) {
					break;
				} else {
					yield return null;
				}
			} else {
				if(map.rIsLoaded) {
					break;
				} else {
					yield return null;
				}
			}
		}

		//检测是都生成领取年度大奖的Npc
		if (Vals_GameActivity.Inst.rDamageActivitiesCfg._isExecuteActiviyEvent && Check.isInEndlessLevel && map.isHaveRoomEvent == "christmasEvent")
        {
			// The event room replaces normal waves. It stops any earlier event run, spawns the
			// event monster, starts the event and end-check coroutines, and waits until
			// _coChristmasEvent is cleared or the monster is gone.
			if(_coChristmasEvent != null)
            {
				StopCoroutine(_coChristmasEvent);
			}
            GameObject xuerenGO = Vals_GameActivity.Inst.rDamageActivitiesCfg._monPfb.loaded;
            GameObject xuerenInst = UnityEngine.Object.Instantiate(xuerenGO, Const._objInitPos, Quaternion.identity);
            xuerenInst.name = xuerenGO.name;
            Game_Role xuerenMon = xuerenInst.GetComponent<Game_Role>();
            _coChristmasEvent = coChristmasEvent(map, xuerenMon);
            xuerenMon.initSkills(false);
            StartCoroutine(_coChristmasEvent);
            Glb.startCo(coCheckChristmasEnd(xuerenMon, _coChristmasEvent));
            while (_coChristmasEvent != null && xuerenMon != null)
			{
                yield return null;
			}
		}
		else
		{
			int levelMonNum = _data._monNum;
			Data_Level_MonPack randMonList = _repMonList == null ? _data._rLevelMonList.randGet() : _repMonList;
			if(totalGenNum > 0) {
				Data_Level_MonCfg _monData;
				// Each wave spawns up to waveGen monsters, one per frame, and stops early once
				// totalGenNum reaches zero.
				for(int waveI = 0; waveI < waveNum; waveI++) {
					//-- 每一波回过头来检查玩家所在地图是否可以生成怪物
					for(int i = 0; i < waveGen; i++) {
						MonType monType = MonType.Normal;
						_monData = randMonList.randChoose();
						#region random spawn mon type
						// The strengthen roll happens only when the elite roll fails, so its real
						// chance is (1 - elite rate) × _rStrengthenRate. Example: 0.2 and 0.5 give
						// 0.4.
						if(UnityEngine.Random.Range(0f, 1f) < genEliteRate) {
							monType = MonType.Elite;
						} else if(UnityEngine.Random.Range(0f, 1f) < _rStrengthenRate) {
							monType = MonType.Strengthen;
						}
						#endregion
						GameObject monPfb = _monData._monRef.loaded;
						//-- 生成怪物的具体位置
						Game_TileMap_Grid mg = map.randGetGroundGrid();
						while(mg.rwObj != null && !(mg.rwObj is Game_Role)) {
							mg = map.randGetGroundGrid();
						}
						while(mg.rwMisc != null && mg.rwMisc.tag == eTag.map_block.ToString()) {
							mg = map.randGetGroundGrid();
						}
						//--
						GameObject mogInst = UnityEngine.Object.Instantiate(monPfb, Const._objInitPos, Quaternion.identity);
						mogInst.name = monPfb.name;
						Game_Role mon = mogInst.GetComponent<Game_Role>();
						mon.rwDropTpye = monType == MonType.Elite?eRoleDropType.elite:eRoleDropType.normal;

						mon.rwMonType = monType;
						mon.setLv(_monData._lv, _monData._quality, _monData._exPower, _monData._equipPower);
						mon.initSkills();
						// Until the map has finished moving, the monster is placed 1000 units
						// higher and the entry effect is skipped.
						mon.rTrans.position = mg.rCenterPos.fitOnTerrain() + (map.rIsMoveEnd ? Vector3.zero : new Vector3(0, 1000, 0));
						mon.changeAni("", true, true);
						addLevelBuff(mon);
						addLevelSkill(mon);
						//--
						if(map.rIsMoveEnd) {
							Game_ExFunc.instFxMonEnter(mon.rTrans.position);
						}
						//--
						if(--totalGenNum < 1) {//生成完毕应生成的怪物数，直接开始检查地图剩余怪
							break;
						}
						yield return null;
					}

					//-- 休息一段时间
					yield return null;
					if(_player.rAi != null) {
						_player.rAi.reTarget(null);
					}
					//-- 检查是否全部清剿了
					if(waveI == 0) {
						loadContent(map, _contentData);
					}
					// Waits while any team-1 role remains, clamping fbh to levelMonNum and
					// updating the level bar each frame.
					while((GameRolesManager.rTeam_1_Count > 0)) {
						fbh = Mathf.Min(levelMonNum, killCount);
						Glb<Ui_Battle>.Inst.setLevelBar((float)fbh / levelMonNum);
						yield return null;
					}
					//-- 如果显示怪物奔溃，继续下一波的生成
					fbh = Mathf.Min(levelMonNum, killCount);
					Glb<Ui_Battle>.Inst.setLevelBar((float)fbh / levelMonNum);

					// Once every monster given to this map has spawned, the remaining waves are
					// skipped.
					if(totalGenNum < 1) break;
				}
			}
		}

		//怪物分钟杀怪数统计
		Game_SaveLoad.btRec_check(_data._id, delegate (int oldKillPerMin, int killPerMin) {
			// The callback gets the old and new kills-per-minute values and passes them to the
			// battle UI, along with the loot time left.
			Glb<Ui_Battle>.Inst.setBtRec(oldKillPerMin, killPerMin);
			Glb<Ui_Battle>.Inst.setLootTimeLeft(Game_SaveLoad.rwLootTimeLeft, false);
		});


		//杀怪数统计
		if(Ex.isNull(_mode) && fbi < 1 && Game_SaveLoad.rwPlayLevel> Game_SaveLoad.rwClearLevel) {
			// The cleared level advances only with no mode set, nothing left in fbi, and a play
			// level beyond the recorded clear level.
			Game_SaveLoad.rwClearLevel = Game_SaveLoad.rwPlayLevel;
		}
			
		//判断是否进入下一个地图
		if(fbi > 0 || _data._rBoss.isNotNull()) {
			// While monsters remain unassigned or a boss exists, the next loaded map has its
			// entrance door removed and starts its own spawning. After the last loaded map, the
			// boss flow or the level clear follows.
			int nextMapI = _loadedMap.IndexOf(map) + 1;
			if(nextMapI < _loadedMap.Count) {//这是一个可以通行的地图，生成新的地图
				Game_TileMap nextMap = _loadedMap[nextMapI];
				//--
				nextMap.rwEnterBridge.destroyDoor();
				genMapMon(nextMap);
			} else {//所有地图中怪物都清理完毕，但是关卡内怪物数小于指定数
				if(_data._rBoss.isNotNull()) {//有boss房间
					StopAllCoroutines();
					StartCoroutine(coBoss_pre());
				} else {//通关
					yield return coOnLevelClear();
				}
			}
		} else {//所有地图中怪物都清理完毕，并且已经达到了关卡中怪物数量
			// Reached when nothing is left in fbi and the level data names no boss.
			yield return coOnLevelClear();
		}
	}


	/// <summary>
	/// A level config is drawn even when monRef supplies the prefab, so a custom prefab takes the
	/// stats of a random config. fbh and fbi are left unchanged.
	/// </summary>
	public Game_Role genOneMon(Vector3 pos, RefGameObject monRef = null, MonType monType = MonType.Normal) {
		Data_Level_MonPack levelData = _repMonList == null ? _data._rLevelMonList.randGet() : _repMonList;
		Data_Level_MonCfg monCfg = levelData.randChoose();
		GameObject monPfb = monRef != null ? monRef.loaded : monCfg._monRef.loaded;
		GameObject mogInst = UnityEngine.Object.Instantiate(monPfb, Const._objInitPos, Quaternion.identity);
		mogInst.name = monPfb.name;
		Game_Role mon = mogInst.GetComponent<Game_Role>();

		mon.rwDropTpye = monType == MonType.Elite ? eRoleDropType.elite : eRoleDropType.normal;
		mon.rwMonType = monType;
		mon.setLv(monCfg._lv, monCfg._quality, monCfg._exPower, monCfg._equipPower);
		mon.initSkills();
		mon.rTrans.position = pos;
		mon.changeAni("", true, true);
		addLevelBuff(mon);
		addLevelSkill(mon);
		return mon;
	}
	#endregion

	#region load content
	/// <summary>
	/// Only the first entry is handled. Its second field is split on spaces, and the first word
	/// picks the handler. An entry of an unhandled type returns before the removal, so it stays at
	/// the front of the list.
	/// </summary>
	protected void loadContent(Game_TileMap map, List<string[]> contentData) {
		if(contentData == null || contentData.Count < 1) {
			return;
		}
		string[] content = contentData[0];
		if(content != null) {
			bool isRandomContent = content[0] == "random";
			string typeStr = content[1];
			string[] typeData = typeStr.Split(' ');
			string type = typeData.getVal(0, "");
			// On completion, the entry is marked done in the save, as random or preset content
			// keyed by the level id and content[1], then saved, and the event UI is told if it
			// exists.
			System.Action delayAction = delegate () {
				if(isRandomContent) {
					Game_SaveLoad.setRandomContentEnd(rwInst.rData._id, content[1]);
				} else {
					Game_SaveLoad.setPresetContentEnd(rwInst.rData._id, content[1]);
				}
				Game_SaveLoad.save(false);
				if(Glb<Ui_Battle_evtState>.hasInst) {
					Glb<Ui_Battle_evtState>.Inst.evtComplete();
				}
			};
			//--
			if(type == _content_addMon) {
				loadContent_addMon(map, typeData, delayAction);
			} else {
				return;
			}
		}
		contentData.RemoveAt(0);
	}

	void loadContent_addMon(Game_TileMap map, string[] data, System.Action delayAction) {
		// data[2] names a prefab under pfb/role/; a missing prefab returns, and loadContent still
		// removes the entry.
		GameObject monPfb = ResLoader.Load<GameObject>("pfb/role/" + data[2]);
		if(monPfb == null) {
			return;
		}
		//--
		int genNum = Ex.max(data.getVal(3, 1), 1),
			sameWaveMon = data.getVal(4, 0),
			showTime = data.getVal(5, 0);
		// Quality and level from the data go only into the drop user data. Stats for every spawned
		// monster come from one random config drawn once.
		float worldAlertTime = data.getVal(6, 0f);
		string userd = data.getVal(7, "");
		int quality = data.getVal(8, 1);
		int lv = data.getVal(9, 1);
		//--
		Data_Level_MonPack monPack = _repMonList == null ? _data._rLevelMonList.randGet() : _repMonList;
		Data_Level_MonCfg _monData = monPack.randChoose();
		//--
		for(int i = 0; i < genNum; i++) {
			Game_TileMap_Grid mg = map.randGetGroundGrid();
			while(mg.rwObj != null && !(mg.rwObj is Game_Role)) {
				mg = map.randGetGroundGrid();
			}
			GameObject mogInst = UnityEngine.Object.Instantiate(monPfb, Const._objInitPos, Quaternion.identity);
			mogInst.name = monPfb.name;
			Game_Role realInst = mogInst.GetComponent<Game_Role>();
			realInst.setLv(_monData._lv, _monData._quality, _monData._exPower, _monData._equipPower);
			realInst.initSkills();
			// A non-empty userd gives a custom drop carrying userd, quality and level; otherwise
			// the monster drops nothing.
			if(userd.isNotNull()) {
				realInst.rwDropTpye = eRoleDropType.custom;
				realInst.rwUserdata = Vals.wrap(new object[] { userd, quality, lv });
			} else {
				realInst.rwDropTpye = eRoleDropType.none;
			}
			realInst.rTrans.position = mg.rCenterPos.fitOnTerrain();
			realInst.changeAni("", true, true);
			addLevelBuff(realInst);
			addLevelSkill(realInst);

			realInst.addCell(realInst);
			// The completion action is subscribed to both the first-hit and kill events of every
			// monster spawned here.
			realInst._onHitOnce += delayAction;
			realInst._onKill += delayAction;
		}
	}
	#endregion
	}
	}
