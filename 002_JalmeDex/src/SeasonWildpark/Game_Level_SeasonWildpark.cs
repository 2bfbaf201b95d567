/*
 * Runs a timed boss-scaling battle. init builds the map and player, hooks the boss-creation event
 * and starts the DoBattle coroutine. That coroutine waits for the boss to enter, then counts a
 * countdown down while the player lives and the boss is not changing state. The boss is kept from
 * dying, so each time a hit leaves it at 1 HP or less, OnHitCallBack raises _bossLv, rescales its
 * stats through SetBossProp and refills it. When the timer runs out the battle ends, and Exit
 * shows the award canvas with the reached level; OnEnd, run from OnDestroy, removes every handler
 * that was hooked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CommonCode;
using JalmeDex;
using SeasonActivity;
using Season2;

namespace  SeasonWildpark {
	public class Game_Level_SeasonWildpark : SAGame_Level {
		/// <summary>
		/// Set in OnCreateBoss; DoBattle ends its main loop as soon as this is null or not alive.
		/// </summary>
		public Game_Role rBoss {get; private set;}

		/// <summary>
		/// Factory entry: expects the host GameObject at index 0 of msg and adds this component to
		/// it, returning null when that slot is empty.
		/// </summary>
		static CommonCode.IProduct create (object[] msg) {
			GameObject go = msg.getVal<GameObject> (0, null);
			if (go == null) {
				return null;
			}

			Game_Level_SeasonWildpark comp = go.AddComponent<Game_Level_SeasonWildpark> ();
			return comp;
		}
        SWBossInfo _bossInfo;
		SWInfo _swInfo;

        long _score;
        int _bossLv;

        /// <summary>
        /// True between the boss's before- and after-state-change events; while set, DoBattle does
        /// not decrease _leftTime.
        /// </summary>
        bool _pauseTime;
        float _leftTime;
        /// <summary>
        /// Set by DoBattle before the boss map is placed and cleared by onBossEnter, so the
        /// coroutine can wait for the entrance to finish.
        /// </summary>
        bool _waitBossEnter;

        /// <summary>
        /// Boss and activity configs are read before CreateMap and initPlayer because
        /// SetBlessingSkill in initPlayer needs _swInfo; onCreateBossEvent is hooked before
        /// BeginBattle so the boss spawned later by DoBattle goes through OnCreateBoss.
        /// </summary>
        public override void init(JalmeDex.Data_Level data, bool isInfinite, Game_Role player = null, string mode = null, Hashtable exData = null) {
			_data = data;
			_isInfinite = isInfinite;
			_mode = mode;
			_exData = exData;

			_bossInfo = SingletonConfig<SWConfig>.instance.GetBossInfo(SingletonUnity<SWBattleManager>.Instance.rBossId);
			_swInfo = SingletonConfig<SWConfig>.instance.GetInfo(SingletonUnity<SWBattleManager>.Instance.rSWType);

			Glb<Ui_Battle>.Inst.rEvtState.clearEvts();

			exInit();
            CreateMap();

			initPlayer(player);
			initTouchPlane();
			initUiAndOthers();
            Game_Level.afterBossLevelChangeProxy = AfterBossLvChangeProxy;
		  
			onCreateBossEvent += OnCreateBoss;

            BeginBattle();
        }

        protected override void OnDestroy() {
            base.OnDestroy();
			OnEnd();
        }

		void AfterBossLvChangeProxy(Data_Level level) {

		}

		/// <summary>
		/// Loads only the level's start room, opens it and removes its entry bridge door; the map
		/// is stored in _endMap, which DoBattle later hands to setBossMap.
		/// </summary>
		public void CreateMap() {
			Data_Map firstMap = _data._startRoom.loaded.GetComponent<Data_Map>();
			Game_TileMap map = DirectLoadMap(firstMap);
			map.ignoreTeleport = false;
			map.delayLoadOrGen();
			Vector3 playerStartPos = getPlayerStartPos();
            GameObject teleportGo = GameObject.Instantiate(_loadedMap[0].rData._teleportFx, playerStartPos, Quaternion.identity);
            teleportGo.transform.parent = _loadedMap[0].rTrans;

            map.rwIsOpen = true;
			if (map.rwEnterBridge != null) {
				map.rwEnterBridge.destroyDoor();
            }
			_endMap = map;		
		}

		/// <summary>
		/// Reuses a passed-in player only if it is alive; otherwise a fresh one is instantiated and
		/// given saved skills, skins, equips and perks. Revive is then turned off, and the player
		/// is placed at the map's start position.
		/// </summary>
		void initPlayer(Game_Role player = null) {
            if (player != null && player.rIsAlive)
                this.wPlayer = player;
            else {
                GameObject playerGo = GameObject.Instantiate(Vals.Inst._pfbPlayer.loaded);
			    wPlayer = playerGo.GetComponent<Game_Role>();
                _player.initSkills(false);
                _player.initPlayerSkillsSlot();
                _player.setSkins(Game_SaveLoad.rSkins, false);
                _player.setEquips(Game_SaveLoad.rEquips);
                _player.instCdAllSkills();
                _player.setPerks(Game_SaveLoad.getPerks(false));
                Game_ExFunc.refreshEquipNeedExp();
            }
            _player.isCanRevive = false;
            _player.rTrans.position = getPlayerStartPos();

			SetBlessingSkill(true);
            Game_Event.onPlayerReviveCallBack += OnPlayerReviveCallBack;

            Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
            Glb<Game_CamMgr>.Inst.battleCamEnd();

            Game_LightMgr lgtMgr = Glb<Game_LightMgr>.Inst;
			// The current difficulty mode's name is passed for all three light, fog and weather
			// arguments.
			Game_Level.changeLightFogWeather(_data, SingletonUnity<SABattleManager>.Instance.rDifficultyMode.ToString(), SingletonUnity<SABattleManager>.Instance.rDifficultyMode.ToString(), SingletonUnity<SABattleManager>.Instance.rDifficultyMode.ToString());
            lgtMgr.rwChaseTrans = _player.rTrans;

            Glb<Game_CamMgr>.Inst.clearTween();        

            addLevelBuff(_player);
		}

		/// <summary>
		/// The preview is cleared first, so it is gone even when the method returns early for a
		/// dead player or a missing blessing skill. Activating passes the skill name twice, while
		/// deactivating passes it once.
		/// </summary>
		protected void SetBlessingSkill(bool bActive) {
			AComCanvas<SWBattleUI>.instance.ShowPreviewSkillDesc(null);
			
			if (_player == null || !_player.rIsAlive)
				return;

			if (_swInfo.rBlessingSkill.loaded == null)
				return;

			if (bActive) {
				_player.SetPassiveOrSPSkill(_swInfo.rBlessingSkill.loaded.name, _swInfo.rBlessingSkill.loaded.name);
				AComCanvas<SWBattleUI>.instance.ShowPreviewSkillDesc(_swInfo.rBlessingSkill.loaded.GetComponent<Game_RoleSkill>());			
			} else {
				_player.SetPassiveOrSPSkill(_swInfo.rBlessingSkill.loaded.name);
			}
		}

		protected override void OnPlayerReviveCallBack(bool isRevive) {

			// A destroyed Unity component compares equal to null, so a stale subscription removes
			// itself here instead of acting on a dead level.
			if (this == null) {
				Game_Event.onPlayerReviveCallBack -= OnPlayerReviveCallBack;
				return;
			}

			if (!isRevive) {
				AComCanvas<SWBattleUI>.instance.Hide();
				return;
			}

			SetBlessingSkill(true);
		}

		void initUiAndOthers() {
            Ui_Battle uiB = Glb<Ui_Battle>.Inst;
			uiB.showBtnBoss(false);
			uiB.showBtnNextLevel(false);
			uiB.showBtRec(false);
            uiB.hideDungeonBtn();
			uiB.showLevelInfo("");
			if (Glb<Ui_Battle_MsgRect>.hasInst) {
                Glb<Ui_Battle_MsgRect>.Inst.gameObject.SetActive(false);
            }
			if (Glb<Ui_Battle_Task>.hasInst) {
                Glb<Ui_Battle_Task>.Inst.gameObject.SetActive(false);
            }

            uiB.wCanTouch = true;
		}

		/// <summary>
		/// Besides sending analytics and logs, this makes the boss deathless and immortal, so its
		/// HP never runs out; the level-up in OnHitCallBack depends on that.
		/// </summary>
		void OnCreateBoss(Game_Role boss) {
            // bi
			List<FireBaseEventData> dataList = new List<FireBaseEventData>();
            dataList.Add(new FireBaseEventData() {
                name = "BossID",
                value = boss.name
            });

			SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.WildparkStart, dataList.ToArray());

			Game_ExFunc.sendGa("Wildpark", new string[] { "BossTimes", boss.name, Ex_DataNetOp.getServerName() + "_" + Game_SaveLoad.rwRoleId.ToString() });

            Ex_DataNetOp.SendGameLog(DataNet.LogTag.Process, "进入狩猎场", boss.name, DataNet.LogScene.SeasonWildpark, DataNet.LogSourceType.None);

            rBoss = boss;
			rBoss.rMisc._isDeathless = true;
			rBoss.rMisc._isImmortal = true;
			rBoss.rMisc._immortalNeedDotBuff = true;

            // Removing each handler before adding it keeps it to one subscription if a boss is
            // created more than once.
            if (boss.GetComponent<Game_RoleState>() != null) {
                Game_RoleState.beforePlayChangeStateEvent -= BeforeChangeBossState;
                Game_RoleState.beforePlayChangeStateEvent += BeforeChangeBossState;
                Game_RoleState.afterPlayChangeStateEvent -= AfeterChangeBossState;
                Game_RoleState.afterPlayChangeStateEvent += AfeterChangeBossState;
            }

			SetBossProp(rBoss);
		}

		/// <summary>
		/// Picks startInfo as the entry with the highest _startLevel not above _bossLv, and endInfo
		/// as the lowest one above it. Each property is interpolated linearly between the two, or
		/// grown by _addValue per level past the last entry. Example: start at level 0 with value
		/// 100 and end at level 10 with value 200 give 100 + 100 * 4 / 10 = 140 at _bossLv 4.
		/// </summary>
		void SetBossProp(Game_Role boss) {
			// Index 0 is the starting candidate, so an empty _bossPropertyInfo array throws here.
			SWBossPropertyLevelInfo startInfo = _bossInfo._bossPropertyInfo[0];
			SWBossPropertyLevelInfo endInfo = null;
			for (int i = 0; i < _bossInfo._bossPropertyInfo.Length; ++i) {
				SWBossPropertyLevelInfo info = _bossInfo._bossPropertyInfo[i];
				if (_bossLv >= info._startLevel) {
					if (startInfo._startLevel < info._startLevel) {
                            startInfo = info;
                    }
                } else if (endInfo == null || endInfo._startLevel > info._startLevel) {
					endInfo = info;
                }
			}

			int count = _bossLv - startInfo._startLevel;


			foreach (var prop in startInfo._propertyInfo) {
				float value = prop._value;
				float inc = 0;

				if (endInfo == null) {
					inc = prop._addValue * count;
				} else {
					SWBossPropertyInfo findInfo = endInfo._propertyInfo.find((SWBossPropertyInfo val) => {
						return val.rType == prop.rType;
					});
					
					// A property that the end entry lacks gets no increase and stays at its start
					// value.
					if (findInfo != null) {
						inc = findInfo._value - prop._value;
						int totalCount = endInfo._startLevel - startInfo._startLevel;
						// The float cast prevents integer division, which would leave every level
						// below endInfo at the start value.
						inc *= (float)count / totalCount;
					}
				}

				boss.rLvData.setProp(prop.rType, value + inc);
			}

			boss.reCalRoleData();
		}

		protected override void onBossEnter() {
			base.onBossEnter();
			_waitBossEnter = false;
		}

        void BeforeChangeBossState() {
            _pauseTime = true;
        }
        void AfeterChangeBossState() {
            _pauseTime = false;
        }

        /// <summary>
        /// Resets the level to 0 and the timer to the configured time; the hit handler is removed
        /// before being added so it is not attached twice.
        /// </summary>
        void BeginBattle () {
            _bossLv = 0;
            _pauseTime = false;
            _leftTime = _bossInfo._time;        
            Game_Event._onHitCallBack -= OnHitCallBack;
            Game_Event._onHitCallBack += OnHitCallBack;

            StartCoroutine(DoBattle());
        }      
        
		/// <summary>
		/// Every wait here is either frame-based or WaitForSecondsRealtime, so the end-of-battle
		/// waits still run after timeScale is set near zero.
		/// </summary>
		IEnumerator DoBattle() {
            _waitBossEnter = true;
            yield return new WaitForSecondsRealtime(3f);
			setBossMap(_endMap, null);
			// Waits until the boss status UI exists and is active, which happens after setBossMap
			// spawns the boss.
			while (Ui_BossStatus.instance == null || !Ui_BossStatus.instance.gameObject.activeInHierarchy)
				yield return null;

			while (_waitBossEnter) {
                yield return null;
            }

			Ui_Battle uiB = Glb<Ui_Battle>.Inst;
			uiB.gameObject.to(true);
			uiB.showBtnBoss(false);
			uiB.showBtnNextLevel(false);
			uiB.showBtRec(false);
            uiB.hideDungeonBtn();
            uiB.showLevelInfo("");
            uiB.wCanTouch = true;

			// 活动拥有
			AComCanvas<SWBattleUI>.instance.Show();
            AComCanvas<SWBattleUI>.instance.ShowTime(_bossInfo._time);
            // The display is one-based, so level 0 shows as 1.
            AComCanvas<SWBattleUI>.instance.ShowDamage(_bossLv + 1);
			AComCanvas<SWBattleUI>.instance.ShowRecordDamage(Game_SaveLoad.GetSWBossDamageRecord(SingletonUnity<SWBattleManager>.Instance.rBossId));
			if (_player.rAi != null)
				_player.rAi.to(true);

			if (_bossInfo._bgm.isNotNull()) {
                JalmeDex.Ex.fmod_play("bgm", _bossInfo._bgm, new Vector3());
            }

			while (true) {
				if (rBoss == null || !rBoss.rIsAlive)
					break;

				// While the player is dead the boss bar is hidden and the timer does not move, so
				// death does not use up battle time.
				if (_player == null || !_player.rIsAlive) {
					
					if (Ui_BossStatus.instance != null) {
						Ui_BossStatus.instance.gameObject.SetActive(false);
					}
					yield return null;
				} else {
                    rGogogoPos = _player.transform.position;

					if (_pauseTime) {
						yield return null;
					} else {
						if (Ui_BossStatus.instance != null) {
							Ui_BossStatus.instance.gameObject.SetActive(true);
						}
						// Example: with 60 s left and a frame of 0.02 s, the timer drops to 59.98
						// s; the loop breaks once it reaches 0 or less.
						_leftTime -= Time.deltaTime;
						AComCanvas<SWBattleUI>.instance.ShowTime(_leftTime);

						if (_leftTime <= 0) {
							break;
						}
						yield return null;
					}
				}
			}
			// Nearly freezes the game on timeout or boss loss; if the player is dead at that
			// point, the boss AI is then kept disabled until the player lives again.
			Game_ExFunc.timeScaleSet(1e-5f);

			while (_player == null || !_player.rIsAlive) {
				rBoss.rAi.enabled = false;
				yield return null;
			}

            Game_Role.killAllMon(); 
			AComCanvas<SWBattleUI>.instance.Hide();

			// The real-time pause is 3 s when the boss is gone or dead and 2 s when time ran out,
			// before the manager's Exit is called.
			if (rBoss == null || !rBoss.rIsAlive) {
				yield return new WaitForSecondsRealtime(3f);
			} else {
				yield return new WaitForSecondsRealtime(2f);
			}

			SingletonUnity<SWBattleManager>.Instance.Exit();
        }

        void ShowEndCanvas(Action onEnd) {
            AComCanvas<SWAwardCanvas>.instance.Show(_bossLv, _bossInfo, onEnd);
        }

		// callBack //
		void OnHitCallBack(Game_Role caster, Game_Role target, float oriDamage) {
            if (this == null || caster == null || target == null) {
                return;
            }

			if (target == rBoss && rBoss.getFData(false).getProp(eRolePropType.rtHp, null) <= 1f) {
				++_bossLv;
				SetBossProp(rBoss);		
				
				rBoss.getFData(false).setProp(eRolePropType.rtHp, rBoss.getFData(false).getProp(eRolePropType.hp, rBoss));
				rBoss.getFData(false).setProp(eRolePropType.rtMana, rBoss.getFData(false).getProp(eRolePropType.mana, rBoss));
				
				AComCanvas<SWBattleUI>.instance.ShowDamage(_bossLv + 1);
			}
		}

		// end //
		public override void Exit(Action onEnd = null) {
            StopAllCoroutines();         
            Game_Event._onHitCallBack -= OnHitCallBack;
            ShowEndCanvas(onEnd);

			Ex_DataNetOp.SendGameLog(DataNet.LogTag.Process, "离开狩猎场", rBoss.name, DataNet.LogScene.SeasonWildpark, DataNet.LogSourceType.None);
		}

		/// <summary>
		/// Undoes init's hooks, restores the message and task panels hidden by initUiAndOthers, and
		/// removes the blessing skill; it runs from OnDestroy, so it also runs if the level is
		/// destroyed without Exit.
		/// </summary>
		void OnEnd() {
            onCreateBossEvent -= OnCreateBoss;

            SetBlessingSkill(false);

            if (Glb<Ui_Battle_MsgRect>.hasInst) {
                Glb<Ui_Battle_MsgRect>.Inst.gameObject.SetActive(true);
            }
			if (Glb<Ui_Battle_Task>.hasInst) {
                Glb<Ui_Battle_Task>.Inst.gameObject.SetActive(true);
            }

            Game_RoleState.beforePlayChangeStateEvent -= BeforeChangeBossState;
			Game_RoleState.afterPlayChangeStateEvent -= AfeterChangeBossState;
			Game_Event.onPlayerReviveCallBack -= OnPlayerReviveCallBack;
			Game_Event._onHitCallBack -= OnHitCallBack;

			Game_Level.afterBossLevelChangeProxy = null;

            // 提前放开
            SWBattleUI.HideIfNotNull();
		}
    }
}
