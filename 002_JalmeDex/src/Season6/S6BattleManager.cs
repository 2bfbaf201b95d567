/*
 * Runs an ore-mining battle from entry to exit. EnterBattle stores the map data and starts
 * DoEnterBattle. That coroutine loads the level through DoChangeLevel and hides the player,
 * goblins and summons. It then plays teleport effects, brings them back and starts the battle.
 * ManualExit and DoExit kill monsters and return to a normal level, then reopen the mode UI
 * paused. SweepBattle computes the ore a cell would yield without playing it, from the saved node
 * code, its affixes and configured ranges. A static flag, set by the revive event, records player
 * death between battles.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Season2;
using Season4;
using JalmeDex;
using UnityEngine;

namespace Season6
{
	/// <summary>
	/// Description of one battle: ore type, random seed, grid cell and affix ids; pos.y is used as
	/// the depth and the level-config index.
	/// </summary>
	[System.Serializable]
	public class S6BattleMapData
	{
		public S6OreType oreType;
		public int seed;
		public Vector2Int pos;
		public List<int> affixes = new List<int>();
	}

	/// <summary>
	/// 代码创建的战斗模块
	/// </summary>
	public class S6BattleManager : ASingleton<S6BattleManager>
	{
		public S6BattleMapData data = new S6BattleMapData();
		public int oreCount = 0;

		/// <summary>
		/// Static, so it outlives instances; EnterBattle resets it and a revive callback with false
		/// sets it.
		/// </summary>
		static bool _playerDead = false;

		private void Awake()
		{
			gameObject.name = "S6BattleManager";
			Game_Event.onPlayerReviveCallBack += onPlayerReviveCallBack;
		}

		void OnDestroy()
		{
			Game_Event.onPlayerReviveCallBack -= onPlayerReviveCallBack;
		}

		/// <summary>
		/// Stops any running enter/exit coroutine, hides the battle UI and nearly freezes game time
		/// and tweens before opening the mode UI.
		/// </summary>
		public static void ShowS6Canvas()
		{
			Exit();
			Game_ExFunc.showCtrlHint(null);
			CommonCode.Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, false);
			Game_ExFunc.cancelTimeCtrl(false);
			Game_ExFunc.timeScaleSet(0.0001f);
			JalmeDex.Ex.fmod_volume("bgm", 0.5f);
			DOTween.timeScale = 0;
			Game_GlbRtData._gStopLootTimeCost = true;
			Ui_GameMode.OpenS6Ui();
		}

		public static void Exit()
		{
			if (!ASingleton<S6BattleManager>.InstanceIsNull())
			{
				ASingleton<S6BattleManager>.instance.StopAllCoroutines();
			}
		}

		
		Data_Level _dataLevel;
		public Data_Level dataLevel
		{
			get { return _dataLevel; }
		}
		
		/// <summary>
		/// Monsters are killed and the level told to exit first; when the player is missing or
		/// dead, the method stops there without changing level.
		/// </summary>
		public void ManualExit()
		{
			GameRolesManager.killAllMon();
			Game_Level_S6 s6Lv = (Game_Level_S6)Game_Level.rwInst;
			if (s6Lv != null)
			{
				// 避免无限波数
				s6Lv.Exit();
			}

			var player = Game_Level.rwInst.rPlayer;
			if (player == null || !player.rIsAlive)
			{
				return;
			}

			player.isCanRevive = true;
			StopAllCoroutines();
			StartCoroutine(DoExit());
		}
		
		/// <summary>
		/// The target index is the lower of the last normal level and the saved play level. With 50
		/// levels and a play level of 12 it is 12; with a play level of 80 it is 49.
		/// </summary>
		private IEnumerator DoExit()
		{
			yield return null;
			Ui_Guide.hideGuide();
			GameRolesManager.killAllMon();
			int index = Vals.Inst.getTotalNormalLevelCount() - 1;
			if (Game_SaveLoad.rwPlayLevel < index)
			{
				index = Game_SaveLoad.rwPlayLevel;
			}

			var dataLevel = Vals.Inst.getLevelByIndex(index);

			// Roles stay frozen and battle disabled for the whole level change, then are released
			// after one more frame.
			ComBattleUtil.FreeRoles();
			ComBattleUtil.EnableBattle(false);

			yield return DoChangeLevel(dataLevel, true);

			yield return null;
			ComBattleUtil.EnableBattle(true);
			ComBattleUtil.UnFreeRoles();

			if (Glb<Ui_Battle>.hasInst)
			{
				Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
				Glb<Ui_Battle>.Inst.slowUpdate();
			}

			// Leaves the game in the same paused state as ShowS6Canvas, with the mode UI open.
			Game_ExFunc.showCtrlHint(null);
			CommonCode.Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, false);
			Game_ExFunc.cancelTimeCtrl(false);
			Game_ExFunc.timeScaleSet(0.0001f);
			JalmeDex.Ex.fmod_volume("bgm", 0.5f);
			DOTween.timeScale = 0;
			Game_GlbRtData._gStopLootTimeCost = true;
			Ui_GameMode.OpenS6Ui();
		}
		
		// 这种做法可能会导致bug
		void onPlayerReviveCallBack(bool value)
		{
			if (value == false)
			{
				_playerDead = true;
			}
		}

		public static bool IsInRunning
		{
			get
			{
				// True only when the manager exists and the current level is the S6 level type.
				if (!ASingleton<S6BattleManager>.InstanceIsNull() && Game_Level.rwInst != null 
				                                                  && Game_Level.rwInst is Game_Level_S6)
				{
					return true;
				}
				return false;
			}
		}

		public static bool IsPlayerDead()
		{
			return _playerDead;
		}

		public void EnterBattle(S6BattleMapData battleData, GameObject screenEffect)
		{
			_playerDead = false;
			this.data = battleData;
			oreCount = 0;

			if (Game_Level.rwInst.rPlayer)
			{
				Game_Level.rwInst.rPlayer.isCanRevive = true;
			}
			// Telemetry failures, such as an empty goblin list throwing at index 0, are swallowed
			// so entry still proceeds. Depth is sent one-based: pos.y 0 is reported as "1".
			try
			{
				string _goblins = S6Data.Data.battleGoblins[0].ToString() ?? "";
				for (int i = 1; i < S6Data.Data.battleGoblins.Count; i++)
				{
					_goblins += "," + S6Data.Data.battleGoblins[i].ToString();
				}
				Game_ExFunc.sendGa("s6",
					"goblin", _goblins);
				Game_ExFunc.sendGa("s6",
					"depth", (battleData.pos.y + 1).ToString() ?? "");
			}
			catch {}
			
			StartCoroutine(DoEnterBattle(battleData.pos, screenEffect));
			Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.ChallengeS6Mining, 0, -1, 1);
		}
		
		/// <summary>
		/// The loading mask is created after a 0.2s delay while the coroutine waits 1s. The
		/// coroutine polls until changeToLevel's completion callback clears wait.
		/// </summary>
		private IEnumerator DoChangeLevel(Data_Level nextLevelData, bool isInfinite, string mode = null, bool hasMask = true)
		{
			Ui_LevelLoading uiLoad = null;
			if (hasMask)
			{
				CommonCode.Ex.delayCallAbsLite(0.2f, () =>
				{
					uiLoad = UnityEngine.Object.Instantiate(Vals.Inst._ui_refs._uiLevelLoading.loaded)
						.GetComponent<Ui_LevelLoading>();
					Glb.gcReg(uiLoad.gameObject);
					uiLoad.ui_init(1001, false);
					uiLoad.ui_show("rc_tongyong", false);
				});
				yield return new WaitForSeconds(1f);
			}

			bool wait = true;
			// Captured before the change; after loading, this role is moved to the new level's
			// start position, and a failure there is only logged.
			Game_Role player = Game_Level.rwInst.rPlayer;
			Game_Level.changeToLevel(nextLevelData, isInfinite,
				eGame_Level_Change.Direct, mode, null, () =>
				{
					Game_ExFunc.BITimeEvent("MineEnd");
					wait = false;
				});
			while (wait)
			{
				yield return null;
			}

			yield return null;
			yield return new WaitForSecondsRealtime(0.15f);

			try
			{
				Vector3 rebornPos = Game_Level.rwInst.getPlayerStartPos();
				player.rTrans.position = rebornPos;
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}

			Glb<Game_CamMgr>.Inst.UnLockState();
			Glb<Game_CamMgr>.Inst.DirectMoveToLookTrans();

			if (uiLoad != null)
			{
				// The value returned by ui_show is used as the delay before the loading UI is
				// destroyed.
				CommonCode.Ex.delayCallAbsLite(uiLoad.ui_show("tc_tongyong"), () =>
				{
					if (uiLoad != null)
					{
						Ex_GameObject.safeDestory(uiLoad.gameObject);
					}
				});
			}
		}

		private void CloseUI()
		{
			// Errors are swallowed so a missing battle UI cannot stop battle entry.
			try
			{
				var battle = Glb<Ui_Battle>.Inst;
				Ui_CgMode.showCgMask(true);
				battle.wCanTouch = false;
				Ex_GameObject.to(battle.gameObject, false);
			}
			catch {}
			
		}
		
		private void OpenUI()
		{
			var battle = Glb<Ui_Battle>.Inst;
			Ui_CgMode.showCgMask(false);
			Ex_GameObject.to(battle.gameObject, true);
			battle.wCanTouch = true;
		}

		private IEnumerator DoEnterBattle(Vector2Int gridPos, GameObject screenEffect)
		{
			// Parented to the camera and paused now; it is played later during the teleport
			// sequence.
			screenEffect.transform.SetParent(Camera.main.transform);
			ParticleSystem ps = screenEffect.GetComponentInChildren<ParticleSystem>();
			if (ps != null)
			{
				ps.Pause();
			}
			
			int levelIndex = gridPos.y;
			_dataLevel = SingletonConfig<S6Config>.instance.GetDateLevel(levelIndex)._levelData;
			_dataLevel._id = string.Empty;           // 将关卡id置空
			// 等级关卡加载完成
			while (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null)
			{
				yield return null;
			}
			
			Game_Role player = Game_Level.rwInst.rPlayer;
			Game_Role.killAllMon();
			player.actionStop();
			if (player.rAi != null)
			{
				player.rAi.to(false);
			}

			ComBattleUtil.FreeRoles();
			ComBattleUtil.EnableBattle(false);

			// UI关闭
			UIEventSystem.EnableInput = false;
			CloseUI();
			
			// The level loads without the loading mask in S6 mode; the old player reference is
			// stale afterwards, hence the second wait and re-fetch.
			yield return DoChangeLevel(_dataLevel, false, "Game_Level_S6", false);
			S6Canvas.DestroyIfNotNull();

			while (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null)
			{
				yield return null;
			}

			player = Game_Level.rwInst.rPlayer;
			
			if (player.rAi != null)
			{
				player.rAi.to(false);
			}
			Game_Role.killAllMon();

			yield return null;

			// 原本摄像头的标签
			string oldCamTag = Glb<Game_CamMgr>.Inst.rCurStateTag;
			Glb<Game_CamMgr>.Inst.DirectMoveToLookTrans();

			// 伪演出
			Time.timeScale = 1f;
			DOTween.timeScale = 1f;
			JalmeDex.Ex.fmod_volume("bgm", 1f);

			Game_Level_S6 s6LV = (Game_Level_S6)Game_Level.rwInst;
			// 锁定摄像头
			Vector3 oldPlayerPos = player.transform.position;
			GameObject tempLookObj = new GameObject("tempLookObj");
			tempLookObj.transform.position = oldPlayerPos;
			Glb<Game_CamMgr>.Inst.rwLookTrans = tempLookObj.transform;
			Glb<Game_CamMgr>.Inst.LockState(this.transform);
			Game_LightMgr lightMgr = Glb<Game_LightMgr>.Inst;
			lightMgr.rwChaseTrans = tempLookObj.transform;
			// 移动地精和角色到视野外
			player.transform.position = oldPlayerPos + new Vector3(2000, 0, 0);
			List<Vector3> posList = new List<Vector3>();
			foreach (Game_Role goblin in s6LV.goblins)
			{
				if (goblin != null)
				{
					Vector3 pos = goblin.transform.position;
					posList.Add(pos);
					goblin.transform.position = pos + new Vector3(2000, 0, 0);
				}
			}

			// 召唤物
			var summonList = Game_Level.bufferSummon(player);
			foreach (var summon in summonList)
			{
				if (summon != null && summon.rIsAlive)
				{
					Vector3 pos = summon.transform.position;
					posList.Add(pos);
					summon.transform.position = pos + new Vector3(2000, 0, 0);
				}
			}

			if (ps != null)
			{
				ps.Play();
			}
			// Timeline: screen effect plays, 0.8s later teleport effects appear, 0.4s later roles
			// return with enter effects, and after another 0.4s control and battle resume.
			yield return new WaitForSeconds(0.8f);
			// 出现在原位的特效
			GameObject teleportEffect = SingletonConfig<S6ResConfig>.instance.teleportEffect.loaded;
			UnityEngine.Object.Instantiate(teleportEffect, s6LV.rFirstMap.transform).transform.position = oldPlayerPos;
			foreach (var pos in posList)
			{
				UnityEngine.Object.Instantiate(teleportEffect, s6LV.rFirstMap.transform).transform.position = pos;
			}
			yield return new WaitForSeconds(0.4f);
			// 传送动画：回到初始位置
			GameObject effect = SingletonConfig<S6ResConfig>.instance.enterEffect.loaded;
			player.transform.position = oldPlayerPos;
			UnityEngine.Object.Instantiate(effect, s6LV.rFirstMap.transform).transform.position = oldPlayerPos;
			foreach (var goblin in s6LV.goblins)
			{
				if (goblin != null && goblin.rIsAlive)
				{
					Vector3 pos = goblin.transform.position;
					pos -= new Vector3(2000, 0, 0);
					goblin.transform.position = pos;
					UnityEngine.Object.Instantiate(effect, s6LV.rFirstMap.transform).transform.position = pos;
				}
			}
			
			foreach (var summon in summonList)
			{
				if (summon != null && summon.rIsAlive)
				{
					Vector3 pos = summon.transform.position;
					pos -= new Vector3(2000, 0, 0);
					summon.transform.position = pos;
					UnityEngine.Object.Instantiate(effect, s6LV.rFirstMap.transform).transform.position = pos;
				}
			}

			Glb<Game_CamMgr>.Inst.UnLockState();
			Glb<Game_CamMgr>.Inst.rwLookTrans = player.transform;
			lightMgr.rwChaseTrans = player.transform;
			Glb<Game_CamMgr>.Inst.changeCamState(oldCamTag);
			
			Object.Destroy(tempLookObj);
			
			yield return new WaitForSeconds(0.4f);

			if (player != null && player.rAi != null)
			{
				player.rAi.to(true);
			}
			OpenUI();
			ComBattleUtil.UnFreeRoles();
			ComBattleUtil.EnableBattle(true);
			UIEventSystem.EnableInput = true;
			((Game_Level_S6)Game_Level.rwInst).BeginBattle();

			Game_GlbRtData._gStopLootTimeCost = false;           // 计算时间
			Ui_GameMode.onDestroy();
			yield return null;
			var camMgr = Glb<Game_CamMgr>.Inst;
			if (camMgr != null)
			{
				camMgr.setCull(true);
				// 由演出状态转移到TopDown状态，帮助修复CG的Bug
				camMgr.enabled = true;
			}
			var evtState = Glb<Ui_Battle_evtState>.Inst;
			if (evtState != null)
			{
				evtState.clearEvts();
			}
			// The screen effect stays for 5s after the battle has begun before it is destroyed.
			yield return new WaitForSeconds(5f);
			
			if (screenEffect != null)
			{
				Destroy(screenEffect);
			}
		}

		/// <summary>
		/// Towers are placed on the map's center grid cell.
		/// </summary>
		public static Game_TileMap_Grid GetTowerGridPos(Game_TileMap map)
		{
			return S6MapUtil.GetCenterGridPos(map);
		}

		public void SweepBattle(Vector2Int pos, out S6OreType oreType, out int oreCount)
		{
			int nodeCode = S6Data.Data.floorData[pos];
			S6NodeCode.ParseNodeCode(nodeCode, out var pit, out var ore);
			int oreIndex = S6NodeCode.GetOreIndex(ore);
			oreType = (S6OreType)oreIndex;

			List<int> affixes = S6Data.Data.floorData.GetAffixes(pos);
			// Affixes that fail validation for this cell are rerolled, stored and saved, so later
			// sweeps reuse them.
			if (!S6AffixUtil.IsValidRandAffixs(pos, nodeCode, affixes))
			{
				affixes = S6AffixUtil.RandAffixs(pos, nodeCode);
				S6Data.Data.floorData.SetAffixes(pos, affixes);
				S6Dao.Save(false);
			}

			S6PitArea pitArea = null;
			// Pit values are one-based; 0 means no pit, and every affix then comes from the space
			// pool.
			if (pit > 0) pitArea = SingletonConfig<S6ResConfig>.instance.GetPitArea(pit - 1);
			bool isTowerLevel = false;
			float isGolblinKillOreRate = 0; // 被地精杀死掉落的概率
			float oreMul = 0;

			if (S6Data.Data.cpNum2 > 0)
			{
				oreMul += SingletonConfig<S6Config>.instance.data.compentsateOreRate;
			}
			
			// 矿石强化iap
			if (S6Data.Data.mineBoosterIapNum > 0) 
			{
				oreMul += MineBoosterIapConfig.Data._upgradeOre;
			}

			// Ore-drop affixes add up. A monster-take affix with a positive rate sets the goblin
			// rate, and a later one overwrites an earlier one.
			for (var i = 0; i < affixes.Count; i++)
			{
				var rawAffixIndex = affixes[i];
				AS6Affix affix; 
				int affixIndex = S6NodeCode.GetRealAffixIndex(rawAffixIndex);
				if (pitArea == null || S6NodeCode.IsComAffix(rawAffixIndex))
				{
					affix = SingletonConfig<S6ResConfig>.instance.spaceAffixPool.GetAffix(affixIndex);
				}
				else
				{
					affix = pitArea.affixPool.GetAffix(affixIndex);
				}

				if (affix is S6TowerAffix)
				{
					isTowerLevel = true;
				}
				else if (affix is S6MonTakeOreAffix monTakeOre)
				{
					if (monTakeOre.takeRate > 0)
					{
						isGolblinKillOreRate = monTakeOre.takeRate;
					}
				}
				else if (affix is S6OreDropAddAffix oreDropAffix)
				{
					oreMul += oreDropAffix.addMul;
				}
			}

			var dateLevel = SingletonConfig<S6Config>.instance.GetDateLevel(pos.y);
			Vector2Int range = dateLevel._oreRoleTotalCount;
			int min = range.x;
			int max = range.y + 1;
			// Counts grow with depth past the config floor. With range (3,5), floor 2, pos.y 4 and
			// add (1,2), extra is 3, so min is 6 and max is 6+6=12.
			int extraCount = (pos.y + 1 - dateLevel._floor);
			
			min = (int)(min + extraCount * dateLevel._oreRoleTotalCountAdd.x);
			max = (int)(max + extraCount * dateLevel._oreRoleTotalCountAdd.y);
			
			// Seeded from the cell, so the same position always yields the same role count.
			MyRandom rand = new MyRandom(pos.x + pos.y * 10000);
			int totalRole = rand.Rand(min, max); // 这个地图总共有几个矿工
			// Goblin candidates are round(rate × total) and each survives a second roll at the
			// same rate. Rate 0.5 with 10 roles gives 5 candidates, each counted with chance 0.5.
			// This uses the count before any tower reduction.
			int totalRoleG = Mathf.RoundToInt(isGolblinKillOreRate * totalRole); // 被地精捂死的矿工
			int realRoleG = 0;
			for (int i = 0; i < totalRoleG; i++)
			{
				if (UnityEngine.Random.Range(0f, 1f) < isGolblinKillOreRate)
				{
					realRoleG++;
				}
			}
         
			if (isTowerLevel)
			{
				// 如果是炮塔模式，总共掉落的矿工个数有所减少，以修正掉落平衡性
				totalRole = Mathf.RoundToInt(totalRole / SingletonConfig<S6Config>.instance.data.OreTowerCountRate);
			}
			Vector2Int oreRange = isTowerLevel? dateLevel._towerReward: dateLevel._oreRoleReward;
			int oreCount2 = 0;
			float oreMul2 = oreMul;
			if (Vals_GameActivity.Inst.rS6OreRateCfg.rIsStartingActivity)
			{
				oreMul2 += Vals_GameActivity.Inst.rS6OreRateCfg._addMul;
			}
			for (int i = 0; i < totalRole; i++)
			{
				// Unity's integer Range excludes its maximum, hence the +1. Multiplying then
				// truncating means 7 ore with a multiplier of 0.5 gives 10.
				int ore2 = UnityEngine.Random.Range(oreRange.x, oreRange.y + 1);
				ore2 = (int)(ore2 * (1f + oreMul2));
				ore2 += Season7.S7BuffDao.GetS6OreCountAdd(ore2);
				oreCount2 += ore2;
			}

			// Goblin-killed roles use the normal ore reward and only the activity bonus, not the
			// affix, compensation or booster multipliers.
			oreRange = dateLevel._oreRoleReward;
			oreMul2 = 0;
			if (Vals_GameActivity.Inst.rS6OreRateCfg.rIsStartingActivity)
			{
				oreMul2 += Vals_GameActivity.Inst.rS6OreRateCfg._addMul;
			}
			for (int i = 0; i < realRoleG; i++)
			{
				int ore2 = UnityEngine.Random.Range(oreRange.x, oreRange.y + 1);
				ore2 = (int)(ore2 * (1f + oreMul2));
				ore2 += Season7.S7BuffDao.GetS6OreCountAdd(ore2);
				oreCount2 += ore2;
			}

			oreCount = oreCount2;
		}
	}
}
