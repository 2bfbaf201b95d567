/*
 * Handles the buttons of one save slot on the account screen. Selecting or creating a slot saves
 * the current game and reloads it on that slot. Deleting removes the role on the server before
 * clearing the local save. Deletion is gated by confirmation boxes and, on the server side, by the
 * role's gang standing: a role with membership identity 0 is refused, and any other member is
 * first removed from the gang. Server failures come back as codes that choose the tip shown.
 */
using System;
using System.Collections;
using CommonCode;
using DataNet;
using Season7;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Settings_SaveSlot : MonoBehaviour
	{
		public void ui_btnCreate()
		{
			this.ui_btnCreateSave(this.slotIndex);
		}

		public void ui_btnDelete()
		{
			this.ui_btnDeleteSave(this.slotIndex, this._nickname.text);
		}

		public void ui_btnSelect()
		{
			this.ui_btnSelectSave(this.slotIndex);
		}

		public void ui_btnSelectSave(int index)
		{
			base.StartCoroutine(this.saveAndReloadGame(index));
		}

		/// <summary>
		/// Creating takes the same save-then-reload path as selecting; both hand the slot index to
		/// the reload.
		/// </summary>
		public void ui_btnCreateSave(int index)
		{
			base.StartCoroutine(this.saveAndReloadGame(index));
		}

		private IEnumerator saveAndReloadGame(int index)
		{
			// 0 means the save is still pending, 1 means it succeeded and -1 means it failed. The
			// loop below checks the value once per frame until a callback sets it.
			int isSaveOk = 0;
			Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "", null);
			Game_SaveLoad.save(true, delegate()
			{
				isSaveOk = 1;
			}, delegate()
			{
				isSaveOk = -1;
			});
			while (isSaveOk == 0)
			{
				yield return null;
			}
			Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
			// A failed save still allows the reload: the box's confirm button goes on to the slot,
			// and its cancel button does nothing, leaving the current game in place.
			if (isSaveOk == -1)
			{
				isSaveOk = 0;
				Game_ExFunc.popMsgBox("hint", "ui_changeRole_saveFail", "ok", false, delegate()
				{
					this.reload(index);
				}, delegate()
				{
				}, 0, TextAnchor.UpperLeft, 1, null, false);
			}
			else
			{
				this.reload(index);
			}
			yield break;
		}

		private void reload(int index)
		{
			Ex_CheatCheck.Inst.stopCheck();
			Game_GlbFunc.reloadGame(index);
		}

		public void ui_btnDeleteSave(int index, string userName)
		{
			Game_ExFunc.popMsgBox("hint", string.Format(Ex.local("ui_msgBox_msg_delSaveConfirm"), "<color=#C82E16>（" + userName + "）</color>"), "yes", false, delegate()
			{
				// Deleting the slot that is the current network save slot needs a second
				// confirmation, in an error box, before anything is removed.
				if (index == Game_SaveLoad.rwNetSaveSlot)
				{
					Game_ExFunc.popMsgBox("error", "error_msgBox_msg_deleteSlotError" + Game_SaveLoad.rwRoleId, "yes", false, delegate()
					{
						this.deleteSave(index);
					}, null, 0, TextAnchor.UpperLeft, 1, null, false);
				}
				else
				{
					this.deleteSave(index);
				}
			}, null, 10, TextAnchor.UpperCenter, 1, null, false);
		}

		private void deleteSave(int index)
		{
			Game_GlbFunc.screenLock("proc_msg_delSave", true, eScreenLock.msgBlink, "", null);
			this.DeleteRoleOnServer(index, delegate
			{
				Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
				// The local save is cleared only after the server reports success, so a failed
				// delete leaves it untouched.
				Game_SaveLoad.clearSave(index, null, null);
				Game_ExFunc.sendGa("data", new string[]
				{
					"Role_Del",
					Game_SaveLoad.rwRoleId,
					index.ToString() + "@" + DateTime.UtcNow.ToString()
				});
				Ex_DataNetOp.SendGameLog(LogTag.Action, "删除角色", DataNetManager.accountId, LogScene.None, LogSourceType.None, null, false);
				this._root.showPanelSaveSlots(true);
			}, delegate(int result)
			{
				Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
				// 10011 covers both a server refusal and the local refusal raised in
				// DeleteRoleOnServer. 10029 and 10036 show the in-battle tip, and any other code
				// shows the general failure tip.
				if (result == 10011)
				{
					Ex.showTip(Ex.local("s7_tip_cantDelMasterRole"), Color.yellow, true, false, default(Color));
				}
				else
				{
					if (result == 10029 || result == 10036)
					{
						Ex.showTip(Ex.local("s7_tip_cantDelRole_inBattle"), Color.yellow, true, false, default(Color));
					}
					else
					{
						Ex.showTip(Ex.local("proc_msg_delSaveFailed"), Color.yellow, true, false, default(Color));
					}
				}
			});
		}

		private void DeleteRoleOnServer(int order, Action onOk, Action<int> onFail)
		{
			UserNetDao.GetInfoByOrder(order, delegate(int code, UserInfoEntity info)
			{
				if (code == 0)
				{
					// Code 10012 from the gang lookup leads straight to deletion, and code 0 means
					// a membership was found. Any other code fails with 1.
					GangNetDao.checkMemberIdEntity(info.globalId, delegate(int code2, SimpleGangMemberInfo info2)
					{
						if (code2 == 10012)
						{
							Ex_DataNetOp.deleteRoleOnServer(order, onOk, onFail);
						}
						else
						{
							if (code2 == 0)
							{
								// An identity of 0 fails with 10011 without contacting the server.
								// Otherwise the cached season load info is cleared and the member
								// is removed, and only then is the role deleted.
								if (info2.identity == 0)
								{
									if (onFail != null)
									{
										onFail(10011);
									}
								}
								else
								{
									S7Data.Data.ClearLoadInfoCacheTime();
									GangNetDao.myOtherRemoveMember(info2.memberId, delegate(int code3, string msg)
									{
										if (code3 == 0)
										{
											Ex_DataNetOp.deleteRoleOnServer(order, onOk, onFail);
										}
										else
										{
											if (onFail != null)
											{
												onFail(code3);
											}
										}
									});
								}
							}
							else
							{
								if (onFail != null)
								{
									onFail(1);
								}
							}
						}
					});
				}
				else
				{
					if (onFail != null)
					{
						onFail(code);
					}
				}
			});
		}

		public Ui_Settings_Account _root;

		public Text _nickname;

		public Text _lv;

		public Text _sesaonNum;

		public GameObject _hintSel;

		public GameObject _hintBlank;

		public GameObject _btnSel;

		public GameObject _btnCreate;

		public GameObject _btnDel;

		public Image _seasonTag;

		public Image _bg;

		public Color _SeasonBgColor;

		public Color _bgColor;

		public Color _nicknameColor;

		public Color _seasonNicknameColor;

		public Color _lvOutLineColor;

		public Color _seasonLvOutLineColor;

		public Color _btnSelColor;

		public Color _seasonBtnSelColor;

		public Color _tagColor;

		public Color _seasonTagColor;

		public Color _tagTextColor;

		public Color _seasonTagTextColor;

		public int slotIndex;
	}
}
