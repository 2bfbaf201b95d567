/*
 * Shows buff choices in slots and tracks two indices: the slot being viewed and the confirmed
 * target, with -1 meaning none. exInit fills the slots from buff names, initState stores the
 * callback and the completion flag, and refreshState redraws each slot into one of four looks.
 * Viewing and confirming work only when the panel is complete, and confirming reports the index
 * through the callback.
 */
using CommonCode;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalmeDex {
	public class Ui_Arena_PanelBuff : Ui_Generic {
		[SerializeField] private ui_tool_groupChange[] _slots;

		private int _curId = -1;

		private int _target = -1;

		[SerializeField] private GameObject _go_desc;

		private Action<int> _onChange;

		private bool _isComplete;

		public override void exInit(params object[] nodeData) {
			ui_tool_groupChange[] slots = _slots;
			foreach (ui_tool_groupChange ui_tool_groupChange2 in slots) {
				ui_tool_groupChange2.gameObject.to(false);
			}
			// Argument 0 is skipped, so argument i fills slot i - 1. Three arguments show two
			// slots, and the rest stay hidden.
			for (int i = 1; i < nodeData.Length; i++) {
				GameObject txGo = _slots[i - 1].gameObject;
				txGo.to(true);
				Game_RoleBuff game_RoleBuff = Game_RoleBuff.getPfb(nodeData.getVal<string>(i, ""));
				if (game_RoleBuff == null) {
					CommonCode.Ex.textSetLocal(txGo.uiText("name"), "none buff", LangPack.rFontS);
					CommonCode.Ex.textSetLocal(txGo.uiText("desc"), "none desc", LangPack.rFontS);
					continue;
				}
				Game_RoleBuff component = game_RoleBuff.GetComponent<Game_RoleBuff>();
				CommonCode.Ex.textSetLocal(txGo.uiText("name"), component.rGameName, LangPack.rFontS);
				CommonCode.Ex.textSetLocal(txGo.uiText("desc"), component.rDesc, LangPack.rFontS);
			}
		}

		public void initState(int id, int target, Action<int> onChange, bool isComplete = false) {
			_curId = -1;
			_target = -1;
			_onChange = onChange;
			_isComplete = isComplete;
			// On a complete panel with no target, slot 0 is preselected.
			if (target == -1 && _isComplete) {
				id = 0;
			}
			_go_desc.SetActive(_isComplete);
			refreshState(id, target);
		}

		public void refreshState(int id, int target = -1) {
			_curId = id;
			if (target != -1) {
				_target = target;
			}
			// Viewing the target itself clears the current index. With current 0 and target 2,
			// slot 0 gets look 1, slot 2 gets look 3 and the others get look 0. With current 2 and
			// target 2, only slot 2 changes, to look 2.
			if (_curId == _target) {
				_curId = -1;
			}
			for (int i = 0; i < _slots.Length; i++) {
				if (_curId == i) {
					_slots[i].changeToID(1);
				}
				else if (i == _target) {
					_slots[i].changeToID((_curId != -1) ? 3 : 2);
				}
				else {
					_slots[i].changeToID(0);
				}
			}
		}

		public void onBuffChoose(int id) {
			if (!_isComplete) {
				// The tip appears only on a panel that is not complete, and only when the
				// "onBuffChoose" lock check with 0.5 returns false.
				if (!CommonCode.Ex.isLocked("onBuffChoose", 0.5f)) {
					Ex.showTip(CommonCode.Ex.local("ui_tip_arena_buff_unlock"), Color.yellow);
				}
			}
			else {
				refreshState(id);
			}
		}

		public void onBtnOk(int id) {
			if (!_isComplete) {
				return;
			}
			// Confirming makes id the target and clears the viewed slot before the callback runs.
			refreshState(-1, id);
			if (_onChange != null) {
				_onChange(id);
			}
		}
	}
}
