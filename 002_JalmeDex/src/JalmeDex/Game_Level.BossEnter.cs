/*
 * Runs the boss-room sequence of a level. DontSkipBossEnter freezes combat and hides the UI, walks
 * the player through the loaded maps toward _endMap while destroying entrance bridges behind it,
 * trims the loaded maps to two, then yields coBoss_enter. coBoss_enter spawns the boss and
 * sometimes an extra elite, plays an entrance by type (coBoss_enter_rise is the one shown here),
 * runs first-time guides, re-enables AI, waits until NoBoss() is true, then yields coOnLevelClear.
 * The global flags _gStopManaCost and _gStopCalDamage stay true through the cinematic and are
 * cleared only when the fight begins. findStayMovePos and findRandomPos choose an idle move target
 * by alternating between entrance and exit bridges, falling back to random ground grids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DG.Tweening;
using FMODUnity;
using JsonFx.Json;
using JalmeDex;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;

namespace JalmeDex
{
	public abstract partial class Game_Level : Game_Cell, IProduct
	{
		/// <summary>
		/// camSet overrides the camera state; without it "low" is used. The coroutine ends by
		/// yielding coBoss_enter, so a caller waiting on it resumes only after the boss fight and
		/// the level-clear step finish.
		/// </summary>
		private IEnumerator DontSkipBossEnter(CameraStateChangeSet camSet = null)
		{
			//祭坛开启
			yield return DoLevelOverEventCheck();

			// The boss-room flag is set before delayLoadOrGen is called, so that call already sees
			// it.
			_endMap.isBossRoom = true;
			_endMap.delayLoadOrGen();

			_isInBossFight = true;

			// 镜头拉近
			if (camSet != null)
			{
				Glb<Game_CamMgr>.Inst.changeCamState(camSet.tag, camSet.crossTime);
			}
			else
			{
				Glb<Game_CamMgr>.Inst.changeCamState("low");
			}

			// 界面临时隐藏
			Ui_Battle ui = Ui_Battle.Inst;
			// The same five UI calls are repeated in coBoss_enter for the skip path, so a change
			// here likely belongs there too.
			ui.showLevelInfo("");
			ui.showBtRec(false);
			Ui_CgMode.showCgMask(true);
			ui.gameObject.to(false);
			ui.hideDungeonBtn();
			ui.rEvtState.clearEvts();

			// 关闭关卡bgm
			Ex.fmod_stop("bgm");

			// 播放boss来袭音效
			Ex.fmod_play("onBossComing", Vals_Audio.Inst["onBossComing"]);

			// Time scale is reset to 1 so the half-second wait and the tweens below run at normal
			// speed.
			Game_ExFunc.timeScaleSet(1.0F);

			// 所有地图都opened
			foreach (Game_TileMap map in _loadedMap)
			{
				map.rwIsOpen = true;
			}

			// 地图光雾效果调整
			changeLightFogWeather(rwInst.rData, "boss", "boss", "boss");

			// Debuffs and freeze are removed because the hero is moved by script during the walk
			// below.
			if (_player != null)
			{
				_player.delBuffByTag("debuff");
				_player.clearFreeze();
			}

			yield return null;

			// These stay true through the whole entrance and are set back to false only in
			// coBoss_enter, right after the boss AI is switched on.
			Game_GlbRtData._gStopManaCost = true;
			Game_GlbRtData._gStopCalDamage = true;
			Ui_Battle.Inst.wCanTouch = false;
			if (_player)
			{
				_player.delBuffTemp();
			}
			GameRolesManager.killAllMon();

			//是否需要跳过房间数量限制
			if (!_bossEnterNoCheckRoomCount)
			{
				// Runs once per frame until the player's stand grid belongs to _endMap. Each frame
				// retargets rGogogoPos: off-map or on a bridge it aims at the destination of the
				// last active map's entrance bridge, on a map at that map's exit-bridge
				// destination. While the player stands on any other map, destroyDoor is called on
				// every entrance bridge in rwInst._loadedMap. A null player or null grid only
				// waits a frame, so the loop ends only on reaching _endMap.
				while (true)
				{
					if (_player == null)
					{
						yield return null;
						continue;
					}

					Game_TileMap_Grid g = Game_TileMap.getStandGrid(_player.rTrans.position);
					if (g == null)
					{
						yield return null;
						continue;
					}

					Game_TileMap mbb = g.rMap;
					if (mbb == null)
					{
						//主角站在桥上，移动到桥终点；在地图外，移动到目标地图传送门目标位置
						if (_lastActiveMap != null && _lastActiveMap.rwEnterBridge != null)
						{
							rGogogoPos = _lastActiveMap.rwEnterBridge.rDest.rCenterPos;
						}

						yield return null;
						continue;
					}
					else
					{
						//主角站在地图上，移动到地图出口目标位置
						if (mbb.rwExitBridge != null)
						{
							rGogogoPos = mbb.rwExitBridge.rDest.rCenterPos;
						}
					}

					//主角走到endMap,停止移动
					if (mbb == _endMap)
					{
						break;
					}
					else
					{
						//主角走到某个地图（！=endMap），所有传送桥销毁
						foreach (Game_TileMap gg in rwInst._loadedMap)
						{
							if (gg.rwEnterBridge != null)
							{
								gg.rwEnterBridge.destroyDoor();
							}
						}
					}

					yield return null;
				}
			}

			//正常流程的，主角走到endMap附近（endMap的进入桥）
			if (_endMap.rwEnterBridge != null)
			{
				rGogogoPos = _endMap.rwEnterBridge.rDest.rCenterPos;
			}

			Ui_Battle.Inst.gameObject.to(false);

			if (_player.rAi != null)
			{
				_player.rAi.move(_gogogoPos);
			}

			// The 3 is only an initial capacity, not a limit. Only live summons of the player that
			// have an AI are sent toward _gogogoPos and recorded, so the same ones are stopped
			// after the wait.
			List<Game_Role> currPlayerSummonList = new List<Game_Role>(3);
			foreach (Game_Role summon in GameRolesManager.rTeam_0)
			{
				if (summon != null && summon.rIsAlive && _player.mySummon(summon, eRoleType.summon))
				{
					if (null != summon.rAi)
					{
						summon.rAi.changeState(AI_State_Type.Move, _gogogoPos);
						currPlayerSummonList.Add(summon);
					}
				}
			}

			// After 0.5 seconds the player and the recorded summons get AI off and animation reset
			// to "", so they stand still during the entrance; a summon destroyed meanwhile is
			// skipped by the null check.
			yield return new WaitForSeconds(0.5F);

			if (_player.rAi != null)
			{
				_player.rAi.to(false);
				_player.rAi.freePosLock();
			}
			_player.changeAni("", true, true);

			foreach (Game_Role r in currPlayerSummonList)
			{
				if (r == null) { continue; }
				if (r.rAi != null)
				{
					r.rAi.to(false);
				}
				r.changeAni("", true, true);
			}

			//是否需要跳过房间数量限制
			if (!_bossEnterNoCheckRoomCount)
			{
				//访问完地图后的，地图会变成2个
				while (_loadedMap.Count > 2)
				{
					// One map is unloaded per frame; for example five loaded maps take three
					// frames to reach two.
					unloadMap();
					yield return null;
				}
			}

			yield return coBoss_enter(_endMap);
		}

		/// <summary>
		/// Writes the idle move target to _stayMovePos and, when it ends up set, copies it to
		/// rGogogoPos. Vector3.zero means no target: it is set in arenas, boss fights, when
		/// rwPlayLevel is below 3, or with no player.
		/// </summary>
		public virtual void findStayMovePos()
		{
			if (Check.isInArena() || Check.isInBossFight())
			{
				_stayMovePos = Vector3.zero;
				return;
			}
			//判断剩余关卡数是否可以开始刷移动
			if (Game_SaveLoad.rwPlayLevel < 3)
			{
				_stayMovePos = Vector3.zero;
				return;
			}
			if (_player == null)
			{
				_stayMovePos = Vector3.zero;
				return;
			}

			Vector3 myPos = _player.rTrans.position;
			Game_TileMap_Grid tmpGrid = Game_TileMap.getStandGrid(myPos);
			Game_TileMap currentMap; //当前地图

			// With no stand grid the closest map is used; if none is found either, a random
			// position is chosen.
			if (tmpGrid == null)
			{
				currentMap = Game_TileMap.getCloseMap(myPos);
			}
			else
			{
				currentMap = tmpGrid.rMap;
			}

			if (currentMap == null)
			{
				findRandomPos();
			}
			else
			{
				//---------地图存在时
				//偶数地图进门，奇数地图出门

				setTimes += 1;
				Game_TileMap_Bridge stayBridge = null;
				// setTimes grows by one on every call with a map, so calls alternate: an even
				// count aims at an entrance bridge, an odd count at an exit bridge; for example 4
				// becomes 5 and the exit branch runs.
				if (setTimes % 2 == 0)
				{
					//进门
					if (currentMap.rwEnterBridge != null)
					{
						stayBridge = currentMap.rwEnterBridge;
					}
					else
					{
						// The current map's index is found by name and stays 0 if no name matches.
						// From index 1 or higher the search walks backward for the nearest active
						// map with an exit bridge; at index 0 it walks forward.
						int index = 0;
						for (int i = 0; i < _loadedMap.Count; i++)
						{
							if (_loadedMap[i].name == currentMap.name)
							{
								index = i;
								break;
							}
						}

						//向前搜索有出门的地图
						if (index >= 1)
						{
							for (int i = index - 1; i >= 0; i--)
							{
								if (_loadedMap[i].rIsActive && _loadedMap[i].rwExitBridge != null)
								{
									stayBridge = _loadedMap[i].rwExitBridge;
									break;
								}
							}
						}
						//前面没有地图，向后搜索
						else
						{
							for (int i = index + 1; i < _loadedMap.Count; i++)
							{
								if (_loadedMap[i].rIsActive && _loadedMap[i].rwExitBridge != null)
								{
									stayBridge = _loadedMap[i].rwExitBridge;
									break;
								}
							}
						}
					}
				}
				else
				{
					//出门
					if (currentMap.rwExitBridge != null)
					{
						stayBridge = currentMap.rwExitBridge;
					}
					else
					{
						// Mirrors the entrance search, but looks for entrance bridges of active
						// maps, walking forward for indices 0 and 1 and backward from index 2
						// upward.
						int index = 0;
						for (int i = 0; i < _loadedMap.Count; i++)
						{
							if (_loadedMap[i].name == currentMap.name)
							{
								index = i;
								break;
							}
						}

						//向后搜索有入口的地图
						if (index <= 1)
						{
							for (int i = index + 1; i < _loadedMap.Count; i++)
							{
								if (_loadedMap[i].rIsActive && _loadedMap[i].rwEnterBridge != null)
								{
									stayBridge = _loadedMap[i].rwEnterBridge;
									break;
								}
							}
						}
						//否则向前搜索
						else
						{
							for (int i = index - 1; i >= 0; i--)
							{
								if (_loadedMap[i].rIsActive && _loadedMap[i].rwEnterBridge != null)
								{
									stayBridge = _loadedMap[i].rwEnterBridge;
									break;
								}
							}
						}
					}
				}

				//最终
				if (stayBridge != null)
				{
					// _posStayMoveTimes caps each bridge destination at two uses: the first adds
					// 1, the second raises it to 2, and later calls fall back to findRandomPos,
					// which overwrites _stayMovePos. The count is never lowered in this method.
					_stayMovePos = stayBridge.rDest.rCenterPos;
					if (!_posStayMoveTimes.ContainsKey(_stayMovePos))
					{
						_posStayMoveTimes.Add(_stayMovePos, 1);
					}
					else
					{
						int times = _posStayMoveTimes[_stayMovePos];
						if (times < 2)
						{
							_posStayMoveTimes[_stayMovePos] = ++times;
						}
						else
						{
							findRandomPos();
						}
					}
				}
				else
				{
					// No bridge found leaves the target at zero, so rGogogoPos is left unchanged
					// below.
					_stayMovePos = Vector3.zero;
				}
			}

			//防止空移
			if (_stayMovePos != Vector3.zero)
			{
				// Keep re-rolling until the target is at least 9 units from the player, so the
				// hero never gets a move order that barely moves it. If findRandomPos gives up, or
				// 20 re-rolls fail, the target is left at zero.
				int rerollTimes = 0;
				while (_stayMovePos != Vector3.zero && (_stayMovePos - myPos).magnitude < 9)
				{
					if (++rerollTimes > 20)
					{
						_stayMovePos = Vector3.zero;
						break;
					}
					findRandomPos();
				}
				// Assigned even when re-rolling ended at zero, so rGogogoPos can be set to zero
				// here.
				rGogogoPos = _stayMovePos;
			}
		}

		/// <summary>
		/// Reads _player without a null check, so it needs a player. It picks a map that is not the
		/// player's, then a ground grid that is neither null nor blocked, and writes the grid
		/// centre to _stayMovePos, or zero after 1000 failed tries.
		/// </summary>
		private void findRandomPos()
		{
			Game_TileMap_Grid tmpGrid = Game_TileMap.getStandGrid(_player.rTrans.position);
			List<Game_TileMap> loaded = rwInst.rLoadedMap;
			int count = 1;

			// count ends as the index of the last map whose rIsLoaded is false, or stays 1 if all
			// are loaded. Integer Random.Range excludes its upper bound, so count 3 picks index 0,
			// 1 or 2, and count 0 or 1 always gives index 0.
			for (int i = 0; i < loaded.Count; i++)
			{
				if (!loaded[i].rIsLoaded)
				{
					count = i;
				}
			}

			var index = UnityEngine.Random.Range(0, count);
			Game_TileMap map = loaded[index];
			int times = 0;
			// After 20 re-rolls the map is kept even if it is the player's own, and an error is
			// logged.
			while (tmpGrid != null && map == tmpGrid.rMap)
			{
				times++;
				if (times > 20)
				{
					CommonCode.Ex.log(string.Format("超过20次没找到地图 {0}", count), Color.red);
					break;
				}
				index = UnityEngine.Random.Range(0, count);
				map = loaded[index];
			}

			Game_TileMap_Grid grid = map.randGetGroundGrid();
			times = 0;
			while (grid == null || Ex.isBlocked(grid))
			{
				times++;
				if (times > 1000)
				{
					CommonCode.Ex.log("超过1000次没找到地块", Color.red);
					_stayMovePos = Vector3.zero;
					return;
				}
				grid = map.randGetGroundGrid();
			}

			_stayMovePos = grid.rCenterPos;
		}

		// 召唤boss
		public IEnumerator CallBossEnterByType(Game_Role boss, Vector3 enterPos, eBossEnterType enterType)
		{
			// An enum value outside these five cases makes the coroutine finish without any
			// entrance.
			switch (enterType)
			{
				case eBossEnterType.rise: yield return coBoss_enter_rise(boss, enterPos); break;
				case eBossEnterType.fall: yield return coBoss_enter_fall(boss, enterPos); break;
				case eBossEnterType.jump: yield return coBoss_enter_jump(boss, enterPos); break;
				case eBossEnterType.fly: yield return coBoss_enter_fly(boss, enterPos); break;
				case eBossEnterType.move: yield return coBoss_enter_move(boss, enterPos); break;
			}
		}
		protected IEnumerator coBoss_enter(Game_TileMap map)
		{
			//前面的关卡没有sendProgessnStart,所以这里要加
			if (CommonCode.Ex.isNull(_mode))
			{
				var tempLevelId = (Game_SaveLoad.rwPlayLevel + 1).ToString();  //加1是因为 rwPlayLevel 不对
				Game_ExFunc.sendProgressBoss(tempLevelId, FENNERA.GAProgressionStatus.Start);
				Game_ExFunc.sendYbEventStatistics("levelStart", tempLevelId, "normal");
			}
			else if (_mode == "Game_Level_Normal")
			{
				var tempLevelId = rwInst.rData._id;
				Game_ExFunc.sendProgressBoss(tempLevelId, FENNERA.GAProgressionStatus.Start);
				Game_ExFunc.sendYbEventStatistics("levelStart", tempLevelId, "normal");
			}

			// A missing boss grid, or one whose misc object is tagged map_block, falls back to a
			// random ground grid.
			Game_TileMap_Grid bossPos = map.getGrid(map.rData._bossGridPos.x, map.rData._bossGridPos.y);
			if (bossPos == null || (bossPos.rwMisc != null && bossPos.rwMisc.tag == eTag.map_block.ToString()))
			{
				CommonCode.Ex.log("no boss enter pos", Color.red);
				bossPos = map.randGetGroundGrid();
			}

			Data_Level_MonCfg monCfg = _data._rBoss.randChoose();
			CommonCode.Ex.log(string.Format("生成{0} 等级{1} 品质{2} 额外调整{3} 装备品质加成{4}", 
				monCfg._monRef.loaded.name,
				monCfg._lv,
				monCfg._quality,
				monCfg._exPower,
				monCfg._equipPower
			), Color.yellow);

			Vector3 enterPos = Game_ExFunc.fitOnTerrain(bossPos.rCenterPos);
			// The boss spawns at Const._objInitPos and reaches enterPos only through the entrance
			// coroutine (rise moves it there) or the skip branch below.
			GameObject o = Instantiate(monCfg._monRef.loaded, Const._objInitPos, Quaternion.identity);
			o.name = (monCfg._monRef.loaded).name;

			Game_Role boss = o.GetComponent<Game_Role>();
			boss.setLv(monCfg._lv, monCfg._quality, monCfg._exPower, monCfg._equipPower);
			boss.initSkills();

			boss.rwDropTpye = eRoleDropType.boss; // 掉落设置
			if (onCreateBossEvent != null)
			{
				onCreateBossEvent(boss);
			}

			// Dictionary.Add throws if this boss is already a key.
			_bossKillDic.Add(boss, false);

			// One frame lets the new role initialize before its AI is switched off until the fight
			// starts.
			yield return null; // 等boss初始化完成
			if (boss.rAi != null)
			{
				boss.rAi.to(false);
			}

			addLevelBuff(boss);
			addLevelSkill(boss);

			Ui_BossStatus.Inst.gameObject.to(false); // 先隐藏boss头像&血条,boss出现后再显示

			// 镜头由玩家指向boss
			if (!Game_SaveLoad.isSkipBossEnter)
			{
				Glb<Game_CamMgr>.Inst.rwLookTrans = boss.rTrans;
				Glb<Game_LightMgr>.Inst.setCgMode(true);
			}

			Ex.fmod_play("", Vals_Audio.Inst["onBossWoosh"]);

			Game_GlbRtData._gStopCalDamage = true;

			switch (_data._bossEnterType)
			{
				case eBossEnterType.rise: yield return coBoss_enter_rise(boss, enterPos); break;
				case eBossEnterType.fall: yield return coBoss_enter_fall(boss, enterPos); break;
				case eBossEnterType.jump: yield return coBoss_enter_jump(boss, enterPos); break;
				case eBossEnterType.fly: yield return coBoss_enter_fly(boss, enterPos); break;
				case eBossEnterType.move: yield return coBoss_enter_move(boss, enterPos); break;
			}
			if (Game_SaveLoad.isSkipBossEnter)
			{
				Ex.fmod_stop("onBossComing");
				boss.rTrans.position = enterPos;
			}


			// 随机boss
			Game_Role exBoss = null;
			// _rExBossRate is compared with a uniform roll from 0 to 1; 0.3 gives roughly a 30%
			// chance. If randChoose returns null, no elite spawns. The elite lands up to 9 units
			// off on X and Z and grows from 0.25 scale to its own over 0.3 seconds.
			if (_rExBossRate > UnityEngine.Random.Range(0F, 1F))
			{
				Data_Level_MonCfg exCfg = _data._rBoss.randChoose(monCfg);
				if (exCfg != null)
				{
					CommonCode.Ex.log(string.Format("生成{0} 等级{1} 品质{2} 额外调整{3} 装备品质加成{4}", 
						exCfg._monRef.loaded.name,
						exCfg._lv,
						exCfg._quality,
						exCfg._exPower,
						exCfg._equipPower
					), Color.yellow);

					Vector3 posEx = Game_ExFunc.fitOnTerrain(enterPos + new Vector3(UnityEngine.Random.Range(-9F, 9F), 0, UnityEngine.Random.Range(-9F, 9F)));
					GameObject oo = Instantiate(exCfg._monRef.loaded, Const._objInitPos, Quaternion.identity);
					oo.name = (exCfg._monRef.loaded).name;

					exBoss = oo.GetComponent<Game_Role>();
					exBoss.rTrans.position = posEx;
					exBoss.rTrans.DOScale(0.25F, 0.3F).From();
					exBoss.setLv(exCfg._lv, exCfg._quality, exCfg._exPower, exCfg._equipPower);
					exBoss.initSkills();
					exBoss.rwMonType = MonType.Elite;

					yield return null; // 等boss初始化完成
					if (exBoss.rAi != null)
					{
						exBoss.rAi.to(false);
					}

					addLevelBuff(exBoss);
					addLevelSkill(exBoss);
				}
			}



			// Fires after both bosses exist but before any AI is switched on.
			if (afterBossEnterEvent != null)
			{
				afterBossEnterEvent();
			}
			// 战前对话
			int talkID = _data._guideTalkID;
			// The coroutine polls each frame until the talk callback clears waitGuide; a talkID of
			// 0 or below skips the talk.
			if (talkID > 0 && !Game_SaveLoad.isGuideTalkComplete(talkID))
			{
				bool waitGuide = true;
				Ui_Guide_Talk.showGuide(talkID, () => { waitGuide = false; });
				while (waitGuide)
				{
					yield return null;
				}
			}


			if (!Game_SaveLoad.isGuideComplete("_guide_checkBossSkill"))
			{
				//暂停等待指引引导触发
				Game_ExFunc.timeScaleSet(1.0E-04F);
				bool isOk = false;
				Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_firstBoss_1")
				{
					posType = GuidePos.RightDown,
					opType = GuideOpType.NoOp,
					onOpSucc = (eventData) => { isOk = true; }
				}, EInputAction.None);
				while (!isOk)
				{
					yield return null;
				}
				Game_ExFunc.timeScaleSet(1);
			}

			boss.changeAni("", true, true); // 禁止boss登场动作重放

			// 战中音效
			Ex.fmod_play("bgm", Vals_Audio.Inst["bgm_boss"]);

			// _bossWave is a string compared with "True". A negative monWaves starts the looping
			// generator with its absolute value; otherwise at least one wave is used, and 4
			// monsters per room with 3 waves gives 12. The coroutine is kept in _coGenMapMon so it
			// can be stopped after the fight.
			if (_data._bossWave == "True")
			{
				int roomMonNum = map.rData.getMonNum();
				int waveNum = map.rData._customProps.monWaves;
				if (waveNum < 0)
				{
					waveNum = Mathf.Abs(waveNum);
					StartCoroutine(_coGenMapMon = coLoopGenMapMon_boss(map, waveNum, roomMonNum));
				}
				else
				{
					//Max(波数, 1)
					waveNum = waveNum.max(1);
					int noOfMon = roomMonNum * waveNum;
					StartCoroutine(_coGenMapMon = coGenMapMon_boss(map, noOfMon, roomMonNum, waveNum));
				}
			}

			Ui_Battle ui = Ui_Battle.Inst; //战斗界面
			Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans; //镜头由boss转为玩家
			Ui_CgMode.showCgMask(false, 0.4F);
			if (Game_SaveLoad.isSkipBossEnter)
			{
				ui.showLevelInfo("");
				ui.showBtRec(false);
				ui.gameObject.to(false);
				ui.hideDungeonBtn();
				ui.rEvtState.clearEvts();
			}
			ui.gameObject.to(true);

			// boss血条&弩值显示, 弩值按时间
			onBossEnter();

			Ui_BossStatus.Inst.gameObject.to(true);
			ui.wCanTouch = true;

			if (_player.rAi != null)
			{
				_player.rAi.to(true);
				_player.rAi.freePosLock();
			}

			// Player, live summons, boss and elite get AI back together, and the flags are then
			// cleared, so damage and mana costs apply only from this point.
			foreach (Game_Role summon in GameRolesManager.rTeam_0)
			{
				if (summon != null && summon.rIsAlive && _player.mySummon(summon, eRoleType.summon))
				{
					if (null != summon.rAi)
					{
						summon.rAi.to(true);
					}
				}
			}

			if (boss.rAi != null)
			{
				boss.rAi.to(true);
			}
			if (exBoss != null)
			{
				if (exBoss.rAi != null)
				{
					exBoss.rAi.to(true);
				}
			}

			// 解除cg停时
			Game_GlbRtData._gStopManaCost = false;
			Game_GlbRtData._gStopCalDamage = false;

			//战斗开始首次引导技能再设置
			CommonCode.Ex.delayCallLite(2.0F, guide_checkBossSkill);

			// Timed with wall-clock DateTime.Now, so slow motion and pauses count; the cast
			// truncates, so 95.7 seconds reports "_Time_95".
			DateTime fecordStart = DateTime.Now;

			//BOSS战等待
			while (!NoBoss())
			{
				yield return null;
			}

			long fecordTime = (long)(DateTime.Now - fecordStart).TotalSeconds;
			if (boss != null)
			{
				Game_ExFunc.sendGa("level", rData._id, "KillBossTime", boss.gameObject.name + "_Time_" + fecordTime.ToString());
			}

			// Damage and mana are frozen and wave spawning is stopped before killAllMon, so no
			// monster appears in the cleared scene.
			Game_GlbRtData._gStopCalDamage = true;

			// avoid boss死后再刷小怪导致残留
			Game_GlbRtData._gStopManaCost = true;
			if (_coGenMapMon != null)
			{
				StopCoroutine(_coGenMapMon);
			}

			yield return null;

			//停止关卡bgm,等待下一关bgm播放,
			Ex.fmod_stop("bgm");

			//清理场景的怪
			GameRolesManager.killAllMon();

			yield return coOnLevelClear();
		}

		/// <summary>
		/// Cancels time control and slows time to 0.0001, then points the guide at the "bossSkill"
		/// rect. The first press sends skill button down once, guarded by isOk; success sends
		/// button up, marks the guide complete and records a statistics event.
		/// </summary>
		private void guide_checkBossSkill()
		{
			if (Game_SaveLoad.isGuideComplete("_guide_checkBossSkill"))
			{
				return;
			}
			if (!Ui_BossStatus.hasInst)
			{
				return;
			}

			Game_ExFunc.cancelTimeCtrl(false);
			Game_ExFunc.timeScaleSet(1.0E-04F);

			Vector3 worldPos = Ui_Guide_PosList.getRect("bossSkill").position;
			bool isOk = false;
			Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_firstBoss_2")
			{
				posType = GuidePos.RightDown,
				opArea = new Vector3[]
				{
					worldPos,
					new Vector3(64,64) //--任意位置
				},
				hintPos = new Vector3[]
				{
					worldPos
				},
				onOpSucc = (eventData) =>
				{
					if (Ui_BossStatus.hasInst)
					{
						Ui_BossStatus.Inst.ui_btnSkill_up(0);
					}
					Game_SaveLoad.setGuideComplete("_guide_checkBossSkill");
					Game_ExFunc.sendYbEventStatistics("custom","guide_4");
				},
				onPress = () =>
				{
					if (isOk)
					{
						return;
					}

					if (Ui_BossStatus.hasInst)
					{
						isOk = true;
						Ui_BossStatus.Inst.ui_btnSkill_down(0);
					}
				}
			}, EInputAction.None);
		}

		/// <summary>
		/// Handles Spine event names from the entrance animation; other keys are ignored. For
		/// "houjiao" the shout effect faces rwDir and is moved to rYellPos by a repeating callback,
		/// which returns true once the effect or the role is gone and false after moving it.
		/// </summary>
		public void fireEvts(Vals_BossEnterCfg fxCfg, Game_Role role, string key)
		{
			switch (key)
			{
				case "houjiao":
					Ex.fmod_play(role, "roar");
					Vector3 pos = role.rYellPos;
					GameObject obj = Instantiate(fxCfg._bossEnter_shout.loaded, pos, Quaternion.identity);
					Game_Fx fx = obj.GetComponent<Game_Fx>();
					fx.setDir(role.rwDir);
					CommonCode.Ex.coFunc("fx update", () =>
					{
						if (fx == null)
						{
							return true;
						}
						if (role == null)
						{
							return true;
						}
						fx.rTrans.position = role.rYellPos;
						return false;
					});
					break;

				case "zhendong":
					Glb<Game_CamMgr>.Inst.hitShake(1, 1, 18);
					break;
			}
		}
		/// <summary>
		/// Rise entrance: the camera comes from bossEnterCamSet or defaults to "boss" over 2
		/// seconds. The boss starts 6 units below enterPos and rises to it linearly over 2 seconds
		/// after a 1-second delay, then lands, switches to the fight camera and roars. The skip
		/// path only switches to the fight camera, "high" over 1 second by default, and sends the
		/// enter notice.
		/// </summary>
		protected IEnumerator coBoss_enter_rise(Game_Role boss, Vector3 enterPos)
		{

			if (!Game_SaveLoad.isSkipBossEnter)
			{
				Vals_BossEnterCfg fxCfg = Vals.Inst._bossEnterCfg.find((val) => val._tag == "rise");

				string bossFightCamSetTag = "boss";
				float bossFightCrossTime = 2.0F;
				if (boss.bossEnterCamSet.tag.isNotNull())
				{
					bossFightCamSetTag = boss.bossEnterCamSet.tag;
					bossFightCrossTime = boss.bossEnterCamSet.crossTime;
				}
				Glb<Game_CamMgr>.Inst.changeCamState(bossFightCamSetTag, bossFightCrossTime);

				Vector3 bossStartPos = enterPos;
				bossStartPos.y -= 6F;
				boss.rTrans.position = bossStartPos;
				boss.faceTo(_gogogoPos);
				GameObject objSt = Instantiate(fxCfg._bossEnter_start.loaded, enterPos, Quaternion.identity);
				// The generate notice carries the sunken start position and is sent after a delay
				// of Glb.rGameDTime.
				CommonCode.Ex.delayCallAbsLite(Glb.rGameDTime, () => boss.notify("msg_on_bossGenerate", bossStartPos));
				boss.changeAni("rc_xh", true, true);

				bool coStop = true;
				boss.rTrans.DOMove(enterPos, 2.0F).SetDelay(1.0F)
				.SetEase(Ease.Linear).OnStart(
					() => Ex.fmod_play("onBossShow", Vals_Audio.Inst["onBossShow"])
				).OnComplete(() => coStop = false);
				// Each wait loop polls a flag cleared by a tween or Spine callback; if that
				// callback never fires, the coroutine stays here.
				while (coStop)
				{
					yield return null;
				}

				Ex.fmod_stop("onBossComing");  // 关闭音效
				Ex.fmod_play("", Vals_Audio.Inst["onBossEnter"]);
				Ex.fmod_stop("onBossShow");

				coStop = true;
				boss.changeAni("rc_luodi", false, true).Complete += delegate { coStop = false; };
				while (coStop)
				{
					yield return null;
				}

				//战斗镜头
				string bossTag = "high";
				float bossFightCrossTime2 = 2.0F;
				if (boss.bossFightCamSet.tag.isNotNull())
				{
					bossTag = boss.bossFightCamSet.tag;
					bossFightCrossTime2 = boss.bossFightCamSet.crossTime;
				}

				// CG lighting is turned off in the camera-change callback, pairing with
				// setCgMode(true) in coBoss_enter.
				Glb<Game_CamMgr>.Inst.changeCamState(bossTag, bossFightCrossTime2, false, () => { Glb<Game_LightMgr>.Inst.setCgMode(false); });

				boss.notify("msg_on_bossEnter", enterPos);
				coStop = true;
				Spine.TrackEntry track = boss.changeAni("rc_houjiao", false, true); // 怪获取镜头 隆起
				track.Complete += delegate { coStop = false; };
				track.Event += delegate (Spine.TrackEntry t, Spine.Event e) { fireEvts(fxCfg, boss, e.Data.Name); };
				while (coStop)
				{
					yield return null;
				}
			}
			else
			{
				string bossFightCamSetTag = "high";
				float bossFightCrossTime = 1.0F;
				if (boss.bossFightCamSet.tag.isNotNull())
				{
					bossFightCamSetTag = boss.bossFightCamSet.tag;
					bossFightCrossTime = boss.bossFightCamSet.crossTime;
				}

				Glb<Game_CamMgr>.Inst.changeCamState(bossFightCamSetTag, bossFightCrossTime, false,
					() => { Glb<Game_LightMgr>.Inst.setCgMode(false); });

				boss.notify("msg_on_bossEnter", enterPos);
			}
		}
	}
}
