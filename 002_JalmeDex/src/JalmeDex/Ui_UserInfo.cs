/*
 * Shows the player's profile panel: editable name, a server-prefixed ID, head image and frame,
 * cups, and a level bar. OnEnable refreshes every part from Game_SaveLoad. The bar shows role
 * level and exp until the role level is full. After that it shows the equipped main weapon's level
 * and exp, or "Lv Max" with a full bar when no weapon is equipped. Name edits are filtered on
 * every change and saved when editing ends, and Update tracks the input's focus so that the Steam
 * version disables menu input while typing.
 */
namespace JalmeDex
{
	using CommonCode;
	using Season4;
	using UnityEngine;
	using UnityEngine.UI;

	public class Ui_UserInfo : MonoBehaviour
	{
		[SerializeField]
		private InputField _inputUserName;
		[SerializeField]
		private Text _textUserId;
		[SerializeField]
		private Image _playerHead;
		[SerializeField]
		private Image _exp;
		[SerializeField]
		private Text _textLv;
		[SerializeField]
		private Image _icFrame;
		[SerializeField]
		private Image _weaponType;
		[SerializeField]
		private Ui_Role_Cups _roleCups;
		[SerializeField]
		private CustomUiState _uiState;

		private void Start()
		{
			Glb<Ui_UserInfo>.Inst = this;
		}

		private void OnDestroy()
		{
			Glb<Ui_UserInfo>.Inst = null;
		}

		private void OnEnable()
		{
			this.RefreshName();
			this.RefreshUserID();
			this.RefreshHead();
			this.RefreshHeadBox();
			this.RefreshRoleLv();
			this._roleCups.setSeltCups();
		}

		public void RefreshHeadBox()
		{
			if (Check.isArenaUnlocked())
			{
				// The frame is indexed by arena level, so _arenaIcFrame needs an entry for every
				// reachable level.
				this._icFrame.sprite = Vals.Inst._arenaIcFrame[Game_SaveLoad.rArenaLv];
			}
			else
			{
				this._icFrame.sprite = Vals.Inst._origIcFrame;
			}
		}

		public void RefreshName()
		{
			if (Ex.isNotNull(Game_SaveLoad.rwRoleName))
			{
				this._inputUserName.text = Game_SaveLoad.rwRoleName;
				this._inputUserName.textComponent.font = LangPack.rFontL;
			}
		}

		public void RefreshUserID()
		{
			string serverName = Ex_DataNetOp.getServerName();
			// Subtracting the space character (32) turns a lowercase ASCII first letter into its
			// capital. For example, server "a1" with real ID 123 gives "ID:A1123". The server name
			// must not be empty.
			char c = (char)(serverName[0] - ' ');
			// A server name starting with 'y', which becomes 'Y' here, is shown as 'S' instead.
			if (c == 'y' || c == 'Y')
			{
				c = 'S';
			}
			if (Ex.isNotNull(Game_SaveLoad.rwRoleId))
			{
				// Shown only when rwRoleId is set; the number printed is rwRoleId_real.
				Ex.textSet(this._textUserId, string.Format("ID:{0}{1}{2}", c, serverName[serverName.Length - 1], Game_SaveLoad.rwRoleId_real), null);
			}
		}

		public void RefreshHead()
		{
			Ui_ChangeHead.ApplyHeadToImage(this._playerHead);
		}

		public void RefreshRoleLv()
		{
			if (!Game_SaveLoad.rIsRoleLvFull)
			{
				// The shown level and exp start at the saved values and are wound back by
				// rwRoleExpOffset.
				int shownLv = Game_SaveLoad.rwRoleLv;
				int shownExp = Game_SaveLoad.rwExp;
				if (Game_SaveLoad.rwRoleExpOffset != 0)
				{
					int i = Game_SaveLoad.rwRoleExpOffset;
					// Takes the offset from the shown exp. When the exp runs out, it steps down
					// one level and refills exp from that level's requirement.
					while (i > 0)
					{
						if (shownExp - i >= 0)
						{
							shownExp -= i;
							i = 0;
						}
						else
						{
							// At level 1 the rewind stops with exp 0.
							if (shownLv <= 1)
							{
								shownExp = 0;
								break;
							}
							shownLv--;
							shownLv = Ex.max(shownLv, 1);
							i -= shownExp;
							shownExp = Vals.Inst.getPlayerUpgradeExp(shownLv - 1) - i;
						}
					}
				}
				// Compares against the saved level, not the shown one, and calls
				// checkPlayerUpgrade once for every requirement the shown exp covers.
				while (Vals.Inst.getPlayerUpgradeExp(Game_SaveLoad.rwRoleLv - 1) <= shownExp)
				{
					shownExp -= Vals.Inst.getPlayerUpgradeExp(Game_SaveLoad.rwRoleLv - 1);
					Game_ExFunc.checkPlayerUpgrade(true);
				}
				this._weaponType.gameObject.SetActive(false);
				this._uiState.Change("roleExpColor");
				string lvText = string.Format("Lv {0}", shownLv);
				if (this._textLv.text != lvText)
				{
					Ex.textSet(this._textLv, lvText, null);
				}
				// Role requirements are looked up at level minus one. For example, 40 exp against
				// a requirement of 100 fills 0.4 of the bar.
				float fill = shownExp / (float)Vals.Inst.getPlayerUpgradeExp(shownLv - 1);
				if (this._exp.fillAmount != fill)
				{
					this._exp.fillAmount = fill;
					return;
				}
			}
			else
			{
				if (Game_SaveLoad.rMainEquipType == eWeaponType.empty)
				{
					this._weaponType.gameObject.SetActive(false);
					this._uiState.Change("roleExpColor");
					if (this._textLv.text != "Lv Max")
					{
						Ex.textSet(this._textLv, "Lv Max", null);
					}
					// A tolerance check, so a bar that is already full is not written again.
					if (this._exp.fillAmount < 0.9999f)
					{
						this._exp.fillAmount = 1f;
						return;
					}
				}
				else
				{
					int shownWeaponLv = Game_SaveLoad.rwCurWeaponLv;
					int shownWeaponExp = Game_SaveLoad.rwCurWeaponExp;
					if (Game_SaveLoad.rwRoleExpOffset != 0)
					{
						// Same rewind as for the role, but the weapon table is indexed by the
						// level itself.
						int j = Game_SaveLoad.rwRoleExpOffset;
						while (j > 0)
						{
							if (shownWeaponExp - j >= 0)
							{
								shownWeaponExp -= j;
								j = 0;
							}
							else
							{
								if (shownWeaponLv <= 1)
								{
									shownWeaponExp = 0;
									break;
								}
								shownWeaponLv--;
								shownWeaponLv = Ex.max(shownWeaponLv, 1);
								j -= shownWeaponExp;
								shownWeaponExp = Vals.Inst.getWeaponUpgradeExp(shownWeaponLv) - j;
							}
						}
					}
					while (Vals.Inst.getWeaponUpgradeExp(Game_SaveLoad.rwCurWeaponLv) <= shownWeaponExp)
					{
						shownWeaponExp -= Vals.Inst.getWeaponUpgradeExp(Game_SaveLoad.rwCurWeaponLv);
						Game_ExFunc.checkPlayerUpgrade(true);
					}
					// The icon is indexed by the weapon type's integer value.
					this._weaponType.sprite = Vals.Inst.rWeaponTypeIcons[(int)Game_SaveLoad.rMainEquipType];
					this._weaponType.gameObject.SetActive(true);
					this._uiState.Change("weaponExpColor");
					string weaponLvText = string.Format("Lv {0}", shownWeaponLv);
					if (this._textLv.text != weaponLvText)
					{
						Ex.textSet(this._textLv, weaponLvText, null);
					}
					float weaponFill = shownWeaponExp / (float)Vals.Inst.getWeaponUpgradeExp(shownWeaponLv);
					// A full weapon level overrides both the text and the fill.
					if (Game_SaveLoad.rIsWeaponLvFull(Game_SaveLoad.rMainEquipType))
					{
						if (this._textLv.text != "Lv Max")
						{
							Ex.textSet(this._textLv, "Lv Max", null);
						}
						weaponFill = 1f;
					}
					if (this._exp.fillAmount != weaponFill)
					{
						this._exp.fillAmount = weaponFill;
						return;
					}
				}
			}
		}

		public void InputNameChange()
		{
			string text = this._inputUserName.text;
			// Every edit is passed through the sensitive-word filter and then the character
			// filter.
			text = Game_ExFunc.FilterChar(Lang_Sensitive.getSafeStr(text));
			this._inputUserName.text = text;
			this._inputUserName.textComponent.font = LangPack.rFontL;
		}

		public void InputNameEnd()
		{
			// Only the character filter is applied at save time.
			Game_SaveLoad.rwRoleName = Game_ExFunc.FilterChar(this._inputUserName.text);
			Game_SaveLoad.save(false, null, null);
			Season4Dao.OnChangeRoleName();
		}

		public void ShowChangeHeadUi()
		{
			Ui_ChangeHead.Show();
		}

		private bool _wasFocused;

		private void Update()
		{
			// Compares against the previous frame's focus, so each start and each end of editing
			// fires once.
			bool isFocused = _inputUserName.isFocused;
			if (isFocused && !_wasFocused)
			{
				OnInputStart();
			}
			else if (!isFocused && _wasFocused)
			{
				OnInputEnd();
			}
			_wasFocused = isFocused;
		}

		private void OnInputStart()
		{
			// Only on the Steam version is menu input paused while the name field has focus.
			if (Vals.Inst._versionType._curVersion == versionType.Steam && Glb<Ui_Menu>.Inst != null)
			{
				Glb<Ui_Menu>.Inst.MenuUIInput?.Disable();
			}
		}

		private void OnInputEnd()
		{
			if (Vals.Inst._versionType._curVersion == versionType.Steam && Glb<Ui_Menu>.Inst != null)
			{
				Glb<Ui_Menu>.Inst.MenuUIInput?.Enable();
			}
		}
	}
}
