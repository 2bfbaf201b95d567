/*
 * Drives one reward slot in the season card shop, either as a plain award that opens a detail view
 * or as an optional pick counted against the Ui_Shop_CardOtional panel. Clicks set isLock and a
 * glow on the icon, and the matching ClickEnd callback clears both when the popup closes. Add and
 * Sub ask the optional panel first and only then move the count, the check mark and the "x" label.
 * UpdateStart puts the slot back to its unselected state.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_ShopCardAwardItem : MonoBehaviour
	{
		/// <summary>
		/// The count is stored as _itemNum shifted by otional._encryptionData and shifted back on
		/// read, so an offset of 7 and a count of 3 store 10. The offset must stay the same between
		/// writes and reads.
		/// </summary>
		public ObscuredInt OtionalItemNum
		{
			get
			{
				return (int)this._itemNum - (int)this.otional._encryptionData;
			}
			set
			{
				this._itemNum = value + (int)this.otional._encryptionData;
			}
		}

		/// <summary>
		/// isLock blocks a second popup until ui_btn_ClickEnd runs. The popup's close action goes
		/// into award.openViewOnClose so that the award panel can close it.
		/// </summary>
		public void ui_btn_Click()
		{
			if (this.isLock)
			{
				return;
			}
			this.isLock = true;
			// The glow is tinted with the quality frame's colour, and ClickEnd later sets the
			// material back to null.
			Material material = CommonCode.ResLoader.Load<Material>("uiItemGlow");
			this.icon.uiImage("icon").material = material;
			this.icon.uiImage("icon").material.SetColor("_TintColor", this.quality.color);
			if (this.type == eItemType.equip)
			{
				string[] array = this.nameId.toItemData();
				Game_Item.getPfb(array[0]);
				Game_ItemEquip_Save game_ItemEquip_Save = Game_ItemEquip_Save.loadStr(array[1]);
				game_ItemEquip_Save._suitName = "";
				game_ItemEquip_Save._randPropLegend = "";
				game_ItemEquip_Save._randProps = new Dictionary<string, object[]>();
				Game_ExFunc.popItemDesc(this.nameId, "shop", new Action(this.ui_btn_ClickEnd), true, 1, false, null);
				return;
			}
			if (this.type == eItemType.book)
			{
				// The popup result is cast to Ui_Generic_ex so that its ui_destroy can be stored
				// as the award panel's close action.
				Ui_Generic_ex ui_Generic_ex = Game_ExFunc.popItemDesc(this.nameId, "shop", new Action(this.ui_btn_ClickEnd), true, 1, false, null) as Ui_Generic_ex;
				this.award.openViewOnClose = new Action(ui_Generic_ex.ui_destroy);
				return;
			}
			this.award.openViewOnClose = this.panelItem.Show(this.nameId, false, null, null, new Action(this.ui_btn_ClickEnd), 0, 0, 0);
		}

		/// <summary>
		/// Marks the slot as chosen for the optional panel. Equip and book slots show their popup
		/// once and then add or subtract one, based on _isSure. Other types open panelItem with the
		/// Add and Sub callbacks and the current counts.
		/// </summary>
		public void ui_btn_OtionalClick()
		{
			// A slot that is already selected ignores clicks until ui_btn_OtionalClickEnd or
			// UpdateStart clears _select.
			if (this._select)
			{
				return;
			}
			if (this.type == eItemType.equip || this.type == eItemType.book)
			{
				this.otional.UpdateItemStart();
			}
			if (!this._select)
			{
				this._select = true;
				Vector2 anchoredPosition = base.gameObject.GetComponent<RectTransform>().anchoredPosition;
				// Raises the slot 20 units above its rest height, and the end and reset methods
				// put it back at stratPos.y.
				anchoredPosition.y = this.stratPos.y + 20f;
				base.gameObject.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
			}
			Material material = CommonCode.ResLoader.Load<Material>("uiItemGlow");
			this.icon.uiImage("icon").material = material;
			this.icon.uiImage("icon").material.SetColor("_TintColor", this.quality.color);
			if (this.type == eItemType.equip)
			{
				if (!this.isLock)
				{
					string[] array = this.nameId.toItemData();
					Game_Item.getPfb(array[0]);
					Game_ItemEquip_Save game_ItemEquip_Save = Game_ItemEquip_Save.loadStr(array[1]);
					game_ItemEquip_Save._suitName = "";
					game_ItemEquip_Save._randPropLegend = "";
					game_ItemEquip_Save._randProps = new Dictionary<string, object[]>();
					Game_ExFunc.popItemDesc(this.nameId, "shop", new Action(this.ui_btn_ClickEnd), true, 1, false, null);
					this.isLock = true;
				}
				// Equip and book slots have no count picker, so one click toggles the item: it
				// adds when not yet confirmed and subtracts when already confirmed.
				if (!this._isSure)
				{
					this.ui_btn_Add(null, null);
					return;
				}
				this.ui_btn_Sub(null, null);
				return;
			}
			else if (this.type == eItemType.book)
			{
				if (!this.isLock)
				{
					Ui_Generic_ex ui_Generic_ex = Game_ExFunc.popItemDesc(this.nameId, "shop", new Action(this.ui_btn_OtionalClickEnd), true, 1, false, null) as Ui_Generic_ex;
					this.otional.openViewOnClose = new Action(ui_Generic_ex.ui_destroy);
					this.isLock = true;
				}
				if (!this._isSure)
				{
					this.ui_btn_Add(null, null);
					return;
				}
				this.ui_btn_Sub(null, null);
				return;
			}
			else
			{
				if (!this.isLock)
				{
					// Passes the slot's own count, its total and the panel's current selection
					// count, so the picker opens with the same numbers.
					this.otional.openViewOnClose = this.panelItem.Show(this.nameId, true, new Action<Button, Button>(this.ui_btn_Add), new Action<Button, Button>(this.ui_btn_Sub), new Action(this.ui_btn_OtionalClickEnd), (int)this.OtionalItemNum, (int)this._itemAllNum, (int)this.otional.CurrentSelectCount);
					this.isLock = true;
					return;
				}
				return;
			}
		}

		/// <summary>
		/// The optional panel decides whether another pick is allowed. A refusal resets this slot's
		/// count to 0 and leaves the flags alone.
		/// </summary>
		public void ui_btn_Add(Button addBtn, Button subBtn)
		{
			if (!this.otional.Btn_Add(addBtn, subBtn, this.nameId))
			{
				this.OtionalItemNum = 0;
				return;
			}
			this._falseDataNum++;
			this.OtionalItemNum++;
			if (this.type != eItemType.equip && this.type != eItemType.book)
			{
				// Equip and book slots show only the check mark, so the "x" count label is shown
				// only for the other types.
				this.num.textSet("x" + this.OtionalItemNum.ToString(), null);
				this.num.gameObject.to(true);
			}
			this._isSure = true;
			this.gou.to(true);
		}

		/// <summary>
		/// The current count goes to Btn_Sub so that the panel can check it. A refusal resets the
		/// count to 0.
		/// </summary>
		public void ui_btn_Sub(Button addBtn, Button subBtn)
		{
			if (!this.otional.Btn_Sub(addBtn, subBtn, this.nameId, this.OtionalItemNum))
			{
				this.OtionalItemNum = 0;
				return;
			}
			this._falseDataNum--;
			this.OtionalItemNum--;
			if (this.type != eItemType.equip && this.type != eItemType.book)
			{
				this.num.textSet("x" + this.OtionalItemNum.ToString(), null);
				this.num.gameObject.to(true);
			}
			// At zero the slot counts as unchosen again: the check mark, _isSure and the label are
			// cleared, so the next optional click adds instead of subtracting.
			if (this.OtionalItemNum <= 0)
			{
				this.gou.to(false);
				this._isSure = false;
				this.num.text = "";
				this.num.gameObject.to(false);
			}
		}

		/// <summary>
		/// Restores the slot to its unselected state: count 0, no check mark, rest position, no
		/// glow, and all three flags cleared.
		/// </summary>
		public void UpdateStart()
		{
			this.OtionalItemNum = 0;
			this.gou.to(false);
			Vector2 anchoredPosition = base.gameObject.GetComponent<RectTransform>().anchoredPosition;
			anchoredPosition.y = this.stratPos.y;
			base.gameObject.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
			this._select = false;
			this.isLock = false;
			this.icon.uiImage("icon").material = null;
			this._isSure = false;
		}

		public void ui_btn_ClickEnd()
		{
			// Runs as a popup close callback, which can arrive after this slot's objects have been
			// destroyed, so a missing icon ends it here.
			if (this.icon == null)
			{
				return;
			}
			this.icon.uiImage("icon").material = null;
			this.isLock = false;
		}

		public void ui_btn_OtionalClickEnd()
		{
			if (this.icon == null)
			{
				return;
			}
			Vector2 anchoredPosition = base.gameObject.GetComponent<RectTransform>().anchoredPosition;
			anchoredPosition.y = this.stratPos.y;
			base.gameObject.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
			this.icon.uiImage("icon").material = null;
			this._select = false;
			this.isLock = false;
		}

		public Ui_Shop_PanelItem panelItem;

		public Ui_Shop_CardOtional otional;

		public Ui_Shop_CardAward award;

		public RectTransform icon;

		public Image quality;

		public Image bookItem;

		public Text num;

		public Image gou;

		public Vector3 stratPos;

		public string nameId;

		public eItemType type;

		public DInt _itemNum;

		public DInt _itemAllNum;

		public int _falseDataNum;

		public GameObject _bdRecommend;

		/// <summary>
		/// Set while a popup opened by this slot is showing, so that a second one is not opened.
		/// </summary>
		private bool isLock;

		/// <summary>
		/// Set while the slot is raised as the current optional choice.
		/// </summary>
		private bool _select;

		/// <summary>
		/// True once the slot has at least one pick, and it decides whether the next equip or book
		/// click adds or subtracts.
		/// </summary>
		private bool _isSure;
	}
}
