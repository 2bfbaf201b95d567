/*
 * Spawns waves of monsters on a tile map, one per frame, then waits until every tracked monster is
 * dead before reporting the wave finished. Init resets per-level settings, including whether
 * elites may appear at all; an active S4NoEliteBuff shop buff turns them off. CreateOneWave
 * derives this wave's elite and strengthen rates from the level data and starts the spawning
 * coroutine. Spawned monsters are kept in a list shared across waves, and that list is pruned of
 * dead entries. Each monster's death raises onMonDeadEvent.
 */
using CommonCode;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Season4 {
	public class S4MonsterCreator : MonoBehaviour {
		/// <summary>
		/// Invoked with no arguments each time any monster spawned here dies.
		/// </summary>
		public Action onMonDeadEvent;
		[NonSerialized]
		public bool ban;
		S4BattleManager _battleManager;
		/// <summary>
		/// Survives across waves, so monsters still alive from an earlier wave also keep a later
		/// wave's coroutine waiting.
		/// </summary>
		List<JalmeDex.Game_Role> _monsters = new List<JalmeDex.Game_Role>();
		float _rEliteMonRate, _rStrengthenRate;
		JalmeDex.Data_Level _data;
		public bool isRunning { get { return _isRunning; } }
		bool _isRunning;
		void Awake() {
			_battleManager = GetComponent<S4BattleManager>();
		}
		void TestDieFly() {
			TempleMonDieFlyEffect.PlayEffectAtPos(JalmeDex.Game_Level.rwInst.rPlayer.transform.position);
		}
		bool _hasElit;
		float _elitDropAddPercent;
		/// <summary>
		/// Init zeroes both bonuses, so by default the elite rate equals the level's rate and no
		/// extra elite drops are rolled.
		/// </summary>
		float _elitMonAddPecent;
		public void Init(JalmeDex.Data_Level data, int gpIndex) {
			_data = data;
			ban = false;
			_hasElit = true;
			if (Season4Data.Data.IsActiveShopBuff<S4NoEliteBuff>()) {
				_hasElit = false;
			}
			_elitDropAddPercent = 0;
			_elitMonAddPecent = 0;
		}
		public void CreateOneWave(JalmeDex.Game_TileMap map, JalmeDex.Data_Level data, int count, Action onFinish = null) {
			if (map == null) {
				return;
			}
			if (ban) {
				return;
			}
			_data = data;
			// Example: an _eliteRate of 0.1 with a bonus of 50 gives 0.1 * 1.5 = 0.15.
			_rEliteMonRate = _data._eliteRate * (1 + _elitMonAddPecent * 0.01f);
			_rStrengthenRate = _data._strengthenRate;
			// StartCoroutine runs the coroutine up to its first yield at once, so isRunning is
			// already true again when this method returns.
			_isRunning = false;
			StartCoroutine(DoCreateMonsters(map, count, onFinish));
		}
		public void Stop() {
			StopAllCoroutines();
			// Any exception during cleanup is swallowed, so Stop does not throw to its caller.
			try {
				_isRunning = false;
				foreach (JalmeDex.Game_Role role in _monsters) {
					if (role != null && role.rAi != null) {
						Ex_GameObject.to(role, true);
					}
				}
				_monsters.Clear();
			} catch {
			}
		}
		void OnMonDead(JalmeDex.Game_Role role) {
			onMonDeadEvent?.Invoke();
		}
		IEnumerator DoCreateMonsters(JalmeDex.Game_TileMap map, int count, Action onFinish) {
			_isRunning = true;

			//check死亡怪物
			for (int i = _monsters.Count - 1; i >= 0; i--) {
				// Walking backwards lets RemoveAt drop entries without shifting the ones still to
				// be checked.
				JalmeDex.Game_Role mon = _monsters[i];
				if (mon == null || !mon.rIsAlive) {
					_monsters.RemoveAt(i);
				}
			}
			for (int i = 0; i < count; i++) {
				// A failed spawn is swallowed and a null result is skipped, so a wave can end up
				// with fewer than count monsters.
				try {
					JalmeDex.Game_Role mon = CreateOneMonster(map);
					if (mon != null) {
						Season2.ASingleton<S4BattleManager>.instance.AddMonBuff(mon);
						_monsters.Add(mon);
						mon.rEvtManager._onDead += (role, skill) => {
							OnMonDead(mon);
						};
					}
				} catch {
				}
				// One monster per frame: a count of 5 spans 5 frames.
				yield return null;
			}
			//防止怪物数量变动了
			yield return new WaitForSeconds(0.1f);

			//怪物全杀掉之后才会走下去
			do {
				//check死亡怪物
				for (int i = _monsters.Count - 1; i >= 0; i--) {
					JalmeDex.Game_Role mon = _monsters[i];
					if (mon == null || !mon.rIsAlive) {
						_monsters.RemoveAt(i);
					}
				}
				// Polled once per frame until the list is empty.
				yield return null;
			} while (_monsters.Count != 0);
			yield return null;//first out to the end
			_isRunning = false;
			onFinish?.Invoke();
		}
		/// <summary>
		/// Tries up to 150 random ground grids for one whose misc object is not tagged as a map
		/// block. After the 150th try, the last grid is returned even if it is blocked.
		/// </summary>
		JalmeDex.Game_TileMap_Grid RandGetPos(JalmeDex.Game_TileMap map) {
			JalmeDex.Game_TileMap_Grid grid = null;
			int loopCheck = 0;
			do {
				loopCheck++;
				if (loopCheck > 150) {
					break;
				}
				grid = map.randGetGroundGrid();
			} while (grid.rwMisc != null && grid.rwMisc.tag == JalmeDex.eTag.map_block.ToString());
			if (grid == null) {
				grid = map.randGetGroundGrid();
			}
			return grid;
		}
		JalmeDex.Game_Role CreateOneMonster(JalmeDex.Game_TileMap map) {
			if (JalmeDex.Game_Level.rwInst == null) {
				return null;
			}
			float eliteRate = _rEliteMonRate;
			float strengthenRate = _rStrengthenRate;
			JalmeDex.Data_Level_MonPack[] monList = _data._monList;
			if (monList == null || monList.Length == 0) {
				return null;
			}
			JalmeDex.Data_Level_MonPack monPack = monList.randGet<JalmeDex.Data_Level_MonPack>(null);
			if (monPack == null) {
				return null;
			}
			JalmeDex.Data_Level_MonCfg monCfg = monPack.randChoose(null);
			GameObject prefab = monCfg._monRef.loaded;
			if (prefab == null) {
				return null;
			}
			JalmeDex.Game_TileMap_Grid grid = RandGetPos(map);
			JalmeDex.MonType monType = JalmeDex.MonType.Normal;
			//再次随机？
			if (_hasElit) {
				// The strengthen roll runs only when the elite roll fails. With rates 0.2 and 0.5,
				// the odds are 0.2 elite, 0.8 * 0.5 = 0.4 strengthened and 0.4 normal.
				if (UnityEngine.Random.Range(0f, 1f) < eliteRate) {
					monType = JalmeDex.MonType.Elite;
				} else if (UnityEngine.Random.Range(0f, 1f) < strengthenRate) {
					monType = JalmeDex.MonType.Strengthen;
				}
			}
			// Created at a fixed start position and moved onto the chosen grid only after its
			// level and skills are set.
			GameObject monObj = GameObject.Instantiate(prefab, JalmeDex.Const._objInitPos, Quaternion.identity);
			monObj.name = prefab.name;
			JalmeDex.Game_Role mon = monObj.GetComponent<JalmeDex.Game_Role>();
			mon.notAddKillCount = true;
			JalmeDex.eRoleDropType dropType = JalmeDex.eRoleDropType.normal;
			if (monType == JalmeDex.MonType.Elite) {
				dropType = JalmeDex.eRoleDropType.elite;
			} else if (_elitDropAddPercent > 0) {
				float p = eliteRate * _elitDropAddPercent * 0.01f;
				if (UnityEngine.Random.Range(0f, 1f) < p) {
					dropType = JalmeDex.eRoleDropType.elite;
				}
			}
			mon.rwDropTpye = dropType;
			mon.rwMonType = monType;
			mon.setLv(monCfg._lv, monCfg._quality, monCfg._exPower, monCfg._equipPower);
			mon.initSkills(true);
			mon.rTrans.position = JalmeDex.Game_ExFunc.fitOnTerrain(grid.rCenterPos, float.MinValue);
			mon.changeAni("", true, true);
			JalmeDex.Game_Level.rwInst.addLevelBuff(mon, true);
			JalmeDex.Game_Level.rwInst.addLevelSkill(mon, true);
			JalmeDex.Game_ExFunc.instFxMonEnter(mon.rTrans.position);

			return mon;
		}
	}
}
