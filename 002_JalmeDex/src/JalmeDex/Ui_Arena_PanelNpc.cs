/*
 * Shows a weekend opponent taken from the arena data for the saved arena map level, with a rules
 * tab and role tabs. exInit builds an ArenaRoleInfo from the role's localized name, level and
 * data, decompressing the data first when it is GZIP, and hands it to the role panel. It then
 * opens tab 0. Tab 0 lists the rules one cell per line, and other tabs hide the rules and pass
 * their index minus one to the role panel.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalmeDex {
	public class Ui_Arena_PanelNpc : Ui_Generic {
		public Ui_Arena_PanelRole rolePanel;

		public GameObject[] _tabList;

		public GameObject weekEndRulePanel;

		public Ui_Arena_ComCell rulePre;

		private int _npcIndex;

		private void Start() {
			// The template cell stays hidden, and only its copies are shown.
			rulePre.gameObject.SetActive(value: false);
		}

		public override void exInit(params object[] nodeData) {
			_npcIndex = nodeData.getVal<int>(0, 0);
			Data_Arena pfb = Data_Arena.getPfb(Vals.Inst.randArenaId(Game_SaveLoad.rwArenaMapLv));
			// The given index wraps into the role list, so index 5 with 3 roles selects role 2.
			_npcIndex %= pfb._weekEnd._roles.Count;
			ArenaWeekEndRole arenaWeekEndRole = pfb._weekEnd._roles[_npcIndex];
			ArenaRoleInfo warRoleInfo = new ArenaRoleInfo {
				_roleName = arenaWeekEndRole._name.local(),
				_roleLv = arenaWeekEndRole._lv,
				_roleData = Check.CheckArenaData(SG_GZIP.isGZIPData(arenaWeekEndRole._data) ? SG_GZIP.Decompress(arenaWeekEndRole._data) : arenaWeekEndRole._data)
			};
			rolePanel.exInit(warRoleInfo);
			// Resetting the tab makes ui_tab(0) rebuild the rules instead of being skipped as the
			// current tab.
			_curTab = -1;
			ui_tab(0);
		}

		private List<Ui_Arena_ComCell> _nowRules = new List<Ui_Arena_ComCell>();

		private int _curTab = -1;

		public virtual void ui_tab(int index) {
			// Selecting the tab that is already open does nothing.
			if (_curTab != index) {
				_curTab = index;
				if (_curTab == 0) {
					rolePanel.HideAll();
					_tabList[0].SetActive(value: true);
					_tabList[1].SetActive(value: false);
					weekEndRulePanel.SetActive(value: true);
					RefreshRules();
				}
				else {
					weekEndRulePanel.SetActive(value: false);
					_tabList[0].SetActive(value: false);
					_tabList[1].SetActive(value: true);
					rolePanel.ui_tab(_curTab - 1);
				}
			}
		}

		private void RefreshRules() {
			// Old rule cells are destroyed before the rebuild so that lines do not pile up across
			// calls.
			foreach (Ui_Arena_ComCell nowRule in _nowRules) {
				UnityEngine.Object.Destroy(nowRule.gameObject);
			}
			_nowRules.Clear();
			// The arena data is looked up again here, and the index is wrapped against this
			// lookup's role count.
			Data_Arena pfb = Data_Arena.getPfb(Vals.Inst.randArenaId(Game_SaveLoad.rwArenaMapLv));
			_npcIndex %= pfb._weekEnd._roles.Count;
			ArenaWeekEndRole arenaWeekEndRole = pfb._weekEnd._roles[_npcIndex];
			// Each line of the localized description becomes one cell, placed under the template's
			// parent.
			string[] array = arenaWeekEndRole._des.local().Split('\n');
			for (int i = 0; i < array.Length; i++) {
				Ui_Arena_ComCell ui_Arena_ComCell = UnityEngine.Object.Instantiate(rulePre, rulePre.transform.parent);
				ui_Arena_ComCell.gameObject.SetActive(value: true);
				ui_Arena_ComCell.SetText(array[i]);
				_nowRules.Add(ui_Arena_ComCell);
			}
		}
	}
}
