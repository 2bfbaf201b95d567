/*
 * Runs an escort level in which the player guards a second role, the VIP, along a chain of rooms.
 * init loads the level values, the first three maps, the player, the VIP and the UI, then starts
 * coVipMove. That coroutine opens the next room each time the VIP's room is clear of monsters,
 * spawns waves through genMapMon, and counts rooms until the configured number is reached. It then
 * waits for the VIP to reach the end point and runs the victory sequence. If the VIP dies, the
 * player is killed at once, and OnPlayerReviveCallBack either rebuilds the VIP where it fell or
 * ends the escort.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using CommonCode;
using Spine;

using DG.Tweening;

namespace JalmeDex
{
	public class Game_Level_Guard : Game_Level
	{
		/// <summary>
		/// Rooms the VIP must get through (read from the shard data, default 3) and rooms opened so
		/// far; the level is won only once they are equal.
		/// </summary>
		int							_pathRoomCount;
		int							_pathRoomReach;

		float						_vipSpd;
		/// <summary>
		/// Displayed progress, which eases toward _levelProc (rooms reached over rooms required).
		/// </summary>
		float						_nowProc;
		float						_levelProc;
		/// <summary>
		/// 0 while the escort goes on or after a revive; -1 once a revive is declined, which makes
		/// coVipMove stop without a victory.
		/// </summary>
		int							isPlayerRevive;
		/// <summary>
		/// Last valid standing point of the VIP, refreshed every frame in coVipMove and used as the
		/// respawn spot after a revive; Vector3.zero means no point was recorded.
		/// </summary>
		Vector3						_diePos;

		Game_Role					_vip;

		const string				_key_pathRoom				= "pathRoom";
		const string				_key_vipSpd					= "vipSpd";

		/// <summary>
		/// Factory that takes the GameObject from the first argument and adds this level to it,
		/// returning null when no GameObject is given.
		/// </summary>
		static IProduct create(params object[] msg)
		{
			GameObject go = msg.getVal<GameObject>(0, null);
			if (go == null) return null;
			return go.AddComponent<Game_Level_Guard>();
		}
		/// <summary>
		/// The init steps run in order: level values and presets come first, maps must exist before
		/// the player and VIP are placed, and the UI reads the VIP last.
		/// </summary>
		public override void init(Data_Level data, bool isInfinite, Game_Role player = null, string mode = null, Hashtable exData = null)
		{
			_data = data;
			_isInfinite = isInfinite;
			_mode = mode;
			_exData = exData;

			initLevelVals();
			initLoadMap();
			initPlayer(player);
			initTouchPlane();
			initUiAndOthers();
		}
		protected override void OnPlayerReviveCallBack(bool isRevive)
		{
			// Unity's == reports a destroyed component as null, so a handler left on a destroyed
			// level unsubscribes itself here.
			if (this == null)
			{
				Game_Event.onPlayerReviveCallBack -= OnPlayerReviveCallBack;
				return;
			}
			if (!isRevive)
			{
				isPlayerRevive = -1;
				return;
			}

			Game_Role_Property[] vipF = _vip.getFData();
			vipF.getProp(eRolePropType.hp, _vip);
			float vipHP = vipF.getProp(eRolePropType.rtHp, _vip);

			// The old VIP is kept until the new one is set up, so its current HP can be carried
			// over before it is destroyed.
			Game_Role vipOld = _vip;
			Data_DungeonShard dgShard = _exData.getVal<Data_DungeonShard>(_exData_dungeon, null);
			Data_Level_VipCfg cfg = dgShard._vipCfg;
			Data_Role_levelCfg subCfg = cfg._vipLevelCfgs[_data._rCurrentStarLevel];
			GameObject vipObj = cfg._vipRef.loaded;
			GameObject vipGo = GameObject.Instantiate(vipObj, Const._objInitPos, Quaternion.identity);
			vipGo.name = vipObj.name;
			_vip = vipGo.GetComponent<Game_Role>();
			Data_Level_MonCfg pack = _data._rLevelMonList.randGet(null).randChoose();
			_vip.setLv(pack._lv, pack._quality, pack._exPower, pack._equipPower);

			Game_Role_Property[] f = _vip.getFData();
			float hp = f.getProp(eRolePropType.hp, _vip);
			float rHp = f.getProp(eRolePropType.rtHp, _vip);
			// HP is restored from the old VIP's current HP and the new VIP's max HP. With max 1000
			// and 300 left, 500 is passed to AddRtHPTo. With 600 left, rtHp is set to 900 (never
			// below 1) and 900 is passed.
			if (vipHP < hp * 0.5f)
			{
				_vip.AddRtHPTo(hp * 0.5f);
			}
			else
			{
				vipHP += hp * 0.3f;
				f.setProp(eRolePropType.rtHp, vipHP.max(1), false);
				_vip.AddRtHPTo(vipHP);
			}

			if (vipOld != null)
			{
				vipOld.gameObject.safeDestory();
			}
			// A zero _diePos means no standing point was recorded, so the new VIP appears at the
			// player instead.
			if (_diePos != Vector3.zero)
			{
				_vip.transform.position = _diePos;
			}
			else
			{
				_vip.transform.position = rPlayer.transform.position;
			}

			GameObject buff = ResLoader.Load<GameObject>($"pfb/buff/buff_revive");
			_vip.addBuff(buff, _vip, null, 0, 0, true);
			_vip.initSkills(false);
			// Starts a further coUiRefresh so the HP bar follows the new VIP.
			initUiAndOthers();

			isPlayerRevive = 0;
		}
		void initLevelVals()
		{
			// Escort settings come from the dungeon shard's JSON string; a missing key falls back
			// to the given default.
			Dictionary<string, object> expendData = CommonCode.JsonRW.loadStr<Dictionary<string, object>>(
				_exData.getVal<Data_DungeonShard>(_exData_dungeon, null)._data);

			_pathRoomCount = expendData.getVal(_key_pathRoom, 3, true);
			_vipSpd	= expendData.getVal(_key_vipSpd, 2f, true);

			exInit();
			loadPresetAndRandom();
		}
		void initLoadMap()
		{
			Ex.timeMark("init load");
			// A replacement start room takes priority over the level's own. It is released once
			// its Data_Map has been read, then two more rooms are loaded, giving three maps before
			// coVipMove unloads any.
			RefGameObject startRoom = _repStartRoom!=null ? _repStartRoom : _data._startRoom;
			GameObject startRoomPfb = startRoom.loaded;
			loadMap(startRoomPfb != null ? startRoomPfb.GetComponent<Data_Map>() : null, false);
			startRoom.ReleaseAfterRead();
			loadMap(null, true);
			loadMap(null, true);
			// The start room counts as already open, and its exit door is removed so the VIP can
			// leave.
			_loadedMap[0].rwIsOpen = true;
			_loadedMap[0].rwExitBridge.destroyDoor();
			StartCoroutine(coVipMove());
			Ex.timeCost("init load");
		}
		IEnumerator coVipMove()
		{
			HashSet<string> reachMapSet = new HashSet<string>();
			Game_TileMap_Grid endGrid = null;
			GameObject endPointObj = null;

			// First phase: open rooms one by one until _pathRoomReach reaches _pathRoomCount. The
			// second loop below then waits for the VIP to stand on the end grid.
			yield return new WaitForSeconds(2);
			while (true)
			{
				if (_player == null || !_player.rIsAlive || _vip == null)
				{
					yield return null;
					continue;
				}
				// When the VIP dies, instantEnd kills the player, which leads to the revive
				// prompt. A declined revive (-1) ends the coroutine so no victory follows, and 0
				// waits a frame.
				if (!_vip.rIsAlive)
				{
					instantEnd();
					if (isPlayerRevive == 0)
					{
						yield return null;
					}
					else if (isPlayerRevive == -1) yield break;
				}
				Vector3 playerPos = _player.rTrans.position;
				Vector3 vipPos = _vip.rTrans.position;
				// If the VIP stands on an invalid spot, the respawn point is searched along the
				// line toward _gogogoPos, with 1 as the step.
				if(_vip.transform.position.checkStandPosValid())
				{
                    _diePos = _vip.transform.position;
                }
				else
				{
                    _diePos = _vip.transform.position.findLineBlockedPos(_gogogoPos, 1f);
				}
                _oldPlayerHitPos = _player.rHitPos;

				Game_TileMap_Grid standPlayer = Game_TileMap.getStandGrid(playerPos);
				Game_TileMap_Grid standVip = Game_TileMap.getStandGrid(vipPos);
				if (standPlayer == null || standVip == null)
				{
					yield return null;
					continue;
				}
				Game_TileMap mapPlayer = standPlayer.rMap;
				Game_TileMap mapVip = standVip.rMap;
				if (mapPlayer == null || mapVip == null)
				{
					yield return null;
					continue;
				}
				Debug.Assert(mapPlayer != null);
				Debug.Assert(mapVip != null);

				// While rooms remain, _gogogoPos follows the VIP room's exit bridge: its
				// destination centre, or its source centre when the destination grid holds
				// Const._objEmpty.
				if (_pathRoomReach < _pathRoomCount
					&& mapVip.rwExitBridge != null)
				{
					if (mapVip.rwExitBridge.rDest.rwObj == Const._objEmpty)
					{
						_gogogoPos = mapVip.rwExitBridge.rSrc.rCenterPos;
					}
					else
					{
						_gogogoPos = mapVip.rwExitBridge.rDest.rCenterPos;
					}
				}

				// A room opens only when it is still closed, no team-1 roles are left and the path
				// is unfinished. More than three loaded maps trigger an unload first. When no
				// further map loads, the end map is built and opened instead of removing the door.
				if (!mapVip.rwIsOpen //门是关的
				&& GameRolesManager.rTeam_1_Count < 1  //没有怪了
				&& _pathRoomReach < _pathRoomCount)  //没有过关
				{
					mapVip.rwIsOpen = true;
					if (_loadedMap.Count > 3) unloadMap();
					if (loadMap(null, true) == null)
					{
						_endMap.delayLoadOrGen(_contentData, rwStaticContentData);
						_endMap.rwIsOpen = true;
					}
					else mapVip.rwExitBridge.destroyDoor();

                    _pathRoomReach++;
					genMapMon(mapVip);
					// Progress ratio, e.g. with 3 rooms: 1/3, 2/3, then 1.
					_levelProc = (float)_pathRoomReach / _pathRoomCount;
					// On the last room, an end point marker is placed on the exit bridge's
					// destination grid and parented to the room, so it moves with it; the loop
					// then ends.
					if (_pathRoomReach == _pathRoomCount)
					{
						endGrid = mapVip.rwExitBridge.rDest;
						GameObject endPointPfb = ResLoader.Load<GameObject>($"pfb/tile_misc_obj/obj_endPoint");
						endPointObj = GameObject.Instantiate(endPointPfb, endGrid.rCenterPos, Quaternion.identity);
						endPointObj.transform.parent = mapVip.rTrans;
						break;
					}
				}

				// The first time the player enters a map other than the end map, the camera yaw is
				// tweened over one second to 315 degrees plus or minus 10. The previous tween is
				// killed first so two tweens never fight.
				if(!reachMapSet.Contains(mapPlayer.name) && mapPlayer != _endMap)
				{
					if(_randRot!=null) _randRot.Kill();
					Vector3 curAngles = Glb<Game_CamMgr>.Inst.rChaseTrans.localEulerAngles;
					Vector3 destAngles = curAngles;
					destAngles.y = 315 + Random.Range(-10f, 10f);
					_randRot = DOTween.To(() => 0, (val) =>
					{
						// The tween can outlive the camera manager, so the setter checks it still
						// exists.
						if (!Glb<Game_CamMgr>.hasInst) return;
						Glb<Game_CamMgr>.Inst.rChaseTrans.localEulerAngles = Vector3.Lerp(curAngles, destAngles, val);
					}, 1f, 1f).SetEase(Ease.Linear);
					reachMapSet.Add(mapPlayer.name);
				}

				yield return null;
			}

			while (true)
			{
				if (_player == null || !_player.rIsAlive || _vip == null)
				{
					yield return null;
					continue;
				}
				if (!_vip.rIsAlive)
				{
					instantEnd();
					if (isPlayerRevive == 0)
					{
						yield return null;
					}
					else if (isPlayerRevive == -1) yield break;
				}

				Game_TileMap_Grid gridVip = Game_TileMap.getStandGrid(_vip.rTrans.position);
				// Reaching the marked grid removes the marker and leads into victory, after the
				// VIP's AI is switched off and its animation is cleared.
				if (gridVip == endGrid)
				{
					endPointObj.safeDestory();
					break;
				}
				yield return null;
			}

			if (_vip.rAi != null) _vip.rAi.to(false);
			_vip.changeAni("");
			yield return coVictory();
		}
		void instantEnd()
		{
			// The alive check keeps repeated frames after the VIP's death from killing the player
			// or raising the kill event more than once.
			if (_player != null && _player.rIsAlive)
			{
				_player.getFData().setProp(eRolePropType.rtHp, 0f);
				_player.kill(Vector3.up, eKillType.normal);
				Game_Event.onRoleKilled(null, _player, 0f, eDamageType.anyType);
			}
		}
		IEnumerator coVictory()
		{
			// Damage and mana cost stop and monster spawning is halted before all monsters are
			// killed one frame later.
			Game_GlbRtData._gStopCalDamage = true;
			Game_GlbRtData._gStopManaCost = true;
			if (_coGenMapMon != null) StopCoroutine(_coGenMapMon);

			yield return null;
			GameRolesManager.killAllMon();
			Ex.fmod_play("", Vals_Audio.Inst["onBossDie"], Vector3.zero);
			GameObject uiPfb = Vals.Inst._ui_refs._uiOnBossKilled.loaded;
			Glb.glbInst(uiPfb);

			Game_ExFunc.timeCtrl(0, Vals.Inst._killTime, Vals.Inst._curves._killBossTimeCurve);
			Glb<Ui_Battle>.Inst.gameObject.to(false);
			dropLevelAward();

			yield return new WaitForSeconds(1.5f);

			bool bStop = true;

			// The level-clear step waits until the one-shot animation raises a Spine event. That
			// event drops the treasure at the VIP's bone position, and on completion the VIP
			// switches to the looping animation.
			TrackEntry tEntry = _vip.changeAni("husong_tc", false, false);
			tEntry.Event += (TrackEntry t, Spine.Event e) =>
				{
					bStop = false;
					Vector3 pos = _vip.getBonePos("xiangzi_xia", 0);
					dropBossTreasue(pos);
					Ex.fmod_play("", Vals_Audio.Inst["onLevelVictory"], Vector3.zero);
				};
			tEntry.Complete += (TrackEntry t) =>
				{
					_vip.changeAni("husong_xh");
				};

			while (bStop)
			{
				yield return null;
			}

			yield return coOnLevelClear();
		}
		void initPlayer(Game_Role player = null)
		{
			// A live player passed in is reused as is; otherwise a new one is built with skills,
			// equipment and perks from the save data.
			if (player != null && player.rIsAlive)
			{
				wPlayer = player;
			}
			else
			{
				GameObject playerObj = GameObject.Instantiate(Vals.Inst._pfbPlayer.loaded);
				wPlayer = playerObj.GetComponent<Game_Role>();
				_player.initSkills(false);
				_player.initPlayerSkillsSlot();
				_player.setEquips(Game_SaveLoad.rEquips, true);
				_player.instCdAllSkills();
				_player.setPerks(Game_SaveLoad.getPerks(), true);
				Game_ExFunc.refreshEquipNeedExp();
			}

			Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
			Glb<Game_CamMgr>.Inst.changeCamState("normal", 0.5f);
			Glb<Game_CamMgr>.Inst.battleCamEnd();
			Game_LightMgr lightMgr = Glb<Game_LightMgr>.Inst;
			Game_Level.changeLightFogWeather(_data, "normal", "normal", "normal");
			lightMgr.rwChaseTrans = _player.rTrans;
			Glb<Game_CamMgr>.Inst.clearTween();

			Game_SaveLoad.btRec_start(_data._id);
			addLevelBuff(_player, true);

			Data_DungeonShard dgShard = _exData.getVal<Data_DungeonShard>(_exData_dungeon, null);
			Data_Level_VipCfg cfg = dgShard._vipCfg;
			Data_Role_levelCfg subCfg = cfg._vipLevelCfgs[_data._rCurrentStarLevel];

			GameObject vipObj = cfg._vipRef.loaded;
			GameObject vipGo = GameObject.Instantiate(vipObj, Const._objInitPos, Quaternion.identity);
			vipGo.name = vipObj.name;
			_vip = vipGo.GetComponent<Game_Role>();

			Data_Level_MonCfg pack = _data._rLevelMonList.randGet(null).randChoose();
			_vip.setLv(pack._lv, pack._quality, pack._exPower, pack._equipPower);
			_vip.initSkills(false);
			// The VIP starts at the player start point, which also becomes the first _gogogoPos.
			_vip.rTrans.position = getPlayerStartPos();
			_gogogoPos = _vip.rTrans.position;

			// Paired with the self-removal in OnPlayerReviveCallBack.
			Game_Event.onPlayerReviveCallBack += OnPlayerReviveCallBack;
		}
		void initUiAndOthers()
		{
			Ui_Battle ui_bt = Glb<Ui_Battle>.Inst;
			ui_bt.setLevelName(_data._id);
			ui_bt.showBtnBoss(false);
			ui_bt.showBtnNextLevel(false);
			ui_bt.showBtRec(false);
			ui_bt.showLevelInfo("guard");
			ui_bt.setLevelBar(0);
			Ui_Battle_LevelInfo info = ui_bt.getLevelInfo("guard");
			StartCoroutine(coUiRefresh(ui_bt, info));
		}
		IEnumerator coUiRefresh(Ui_Battle ui_bt, Ui_Battle_LevelInfo info)
		{
			while (true)
			{
				// Closes 2% of the gap each frame: from 0 toward 1/3, the first frame shows about
				// 0.0067.
				_nowProc += (_levelProc - _nowProc) * .02f;
				ui_bt.setLevelBar(_nowProc);

				if (_vip == null)
				{
					yield return null;
					continue;
				}
				Game_Role_Property[] vipF = _vip.getFData();
				float rHp = vipF.getProp(eRolePropType.rtHp, _vip);
				float hp = vipF.getProp(eRolePropType.hp, _vip);
				// Guards the division when max HP reads as zero.
				if (hp == 0)
				{
					hp = .01f;
				}
				float per = rHp / hp;
				info._targetHp.fillAmount = per;
				yield return null;
			}
		}
		protected override void genMapMon(Game_TileMap map)
		{
			int monNum = map.rData.getMonNum();
			// Room monster count is scaled by the global multiplier, e.g. 10 with 0.5 gives 15.
			// Waves are at least 1, and the total is count times waves.
			monNum = (int)(monNum * (1 + Game_GlbRtData.rGlbRtData(_exData_monNum_x, 0f)));
			int waveNum = map.rData._customProps.monWaves.max(1);
			int monNumTot = monNum * waveNum;
			// The coroutine is stored so coVictory can stop it.
			StartCoroutine(_coGenMapMon = coGenMapMon_infinite(map, monNumTot, monNum, waveNum));
		}
		IEnumerator coGenMapMon_infinite(Game_TileMap map, int totalGenNum, int waveGen, int waveNum)
		{
			// Spawning waits until the player stands on a grid of some map and the target map has
			// finished loading.
			while(true)
			{
				Game_Role player = Game_Level.rwInst.rPlayer;
				if (player == null)
				{
					yield return null;
					continue;
				}
				Game_TileMap_Grid grid = Game_TileMap.getStandGrid(player.rTrans.position);
				if (grid == null || grid.rMap == null)
				{
					yield return null;
					continue;
				}
				if (map.rIsLoaded) break;
				yield return null;
			}

			Data_Level_MonPack randMonList = _repMonList == null
				? _data._rLevelMonList.randGet(null)
				: _repMonList;

			_lastActiveMap = map;
			for (int waveI = 0; waveI < waveNum && totalGenNum > 0; ++waveI)
			{
				for (int i = 0; i < waveGen; ++i)
				{
					MonType type = MonType.Normal;
					Data_Level_MonCfg pack = randMonList.randChoose();

					// Elite is rolled first; only a failed elite roll gets a separate roll for
					// Strengthen.
					if (Random.Range(0, 1f) < _rEliteMonRate) type = MonType.Elite;
					else if (Random.Range(0, 1f) < _rStrengthenRate) type = MonType.Strengthen;

					GameObject monPack = pack._monRef.loaded;
					Game_TileMap_Grid grid = map.randGetGroundGrid();
					// Grids are rerolled while they hold an object that is not a role, then while
					// their misc object is tagged map_block.
					while (grid.rwObj != null && !(grid.rwObj is Game_Role))
					{
						grid = map.randGetGroundGrid();
					}
				while (true)
						{
							if (grid.rwMisc == null) break;
							if (grid.rwMisc.tag != eTag.map_block.ToString()) break;
							grid = map.randGetGroundGrid();
						}
						GameObject mon = GameObject.Instantiate(monPack, Const._objInitPos, Quaternion.identity);
						mon.name = monPack.name;
						Game_Role role = mon.GetComponent<Game_Role>();
						role.rwDropTpye = type == MonType.Elite ? eRoleDropType.elite : eRoleDropType.normal;
						role.rwMonType = type;
						role.setLv(pack._lv, pack._quality, pack._exPower, pack._equipPower);
						role.initSkills();
						// While the map is still moving, monsters are placed 1000 units up and get
						// no entry effect.
						role.rTrans.position = Game_ExFunc.fitOnTerrain(grid.rCenterPos)
							+ (!map.rIsMoveEnd ? new Vector3(0, 1000, 0) : Vector3.zero);
						role.changeAni("");
						addLevelBuff(role);
						addLevelSkill(role);
						role.rRunData.setProp(eRolePropType.aiDis, 1000);

						if(map.rIsMoveEnd)
						{
							Game_ExFunc.instFxMonEnter(role.rTrans.position);
						}

						// One monster is spawned per frame. Spawning stops mid-wave once the total
						// is used up.
						if (--totalGenNum < 1)
							break;
					yield return null;
				}
				yield return null;
				// After a wave, the player's AI target is reset and the next wave waits until no
				// team-1 roles remain.
				if (_player.rAi != null) _player.rAi.reTarget(null);
				while (GameRolesManager.rTeam_1_Count > 0)
				{
					yield return null;
				}
				if (totalGenNum < 1)
					break;
			}
			while (GameRolesManager.rTeam_1_Count > 0)
			{
				yield return null;
			}
			// Cleared only after the last wave is gone, so coVictory skips stopping a finished
			// coroutine.
			_coGenMapMon = null;
		}
	}
}
