/*
 * Drives the daily pack shop: four groups of optional packs, a midnight countdown, and the buy
 * flow. OnEnable runs the daily reset check, fills the groups from the daily-pack config and
 * registers this as the global instance. PuyDailyPack builds the candidate item list and opens the
 * optional panel with PurchaseItem as its buy callback. PurchaseItem buys through Purchaser, then
 * grants items, records the purchase, saves, refreshes the groups and sends an analytics event.
 */
using CommonCode;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
namespace JalmeDex
{
	public class Ui_Shop_dailyPack : MonoBehaviour
	{
		/// <summary>
		/// Points to the instance set in OnEnable and cleared in OnDestroy.
		/// </summary>
		public static Ui_Shop_dailyPack Inst { get { return Glb<Ui_Shop_dailyPack>.Inst; } }
		public static bool hasInst { get { return Glb<Ui_Shop_dailyPack>.hasInst; } }
		public Ui_Shop_PanelOtional _uiPanel;
		public List<Text> _upTimeTexts = new List<Text>();
		[SerializeField] private Ui_Shop_dailyPack_Group[] _group = null;
		private Action<string[], string, int> onPurchaseItem;
		private eItemType _type;
		private long _nowTime;
		private IEnumerator _coUpTime;

		private void OnEnable()
		{
			Game_SaveLoad.checkDailyReset();
			_group[0].Init(Vals.Inst._IAPCfgs._dailyPackCfg._rune, eItemType.rune);
			_group[1].Init(Vals.Inst._IAPCfgs._dailyPackCfg._smelt, eItemType.smelt);
			_group[2].Init(Vals.Inst._IAPCfgs._dailyPackCfg._enchant, eItemType.enchant);
			_group[3].Init(Vals.Inst._IAPCfgs._dailyPackCfg._smelt, eItemType.smelt);
			onPurchaseItem = PurchaseItem;
			Glb<Ui_Shop_dailyPack>.Inst = this;
		}
		void OnDisable()
		{
			// Dropping the handle and the text list lets the next AddUpTimeText start a fresh
			// countdown.
			_coUpTime = null;
			_upTimeTexts.Clear();
		}
		private void OnDestroy()
		{
			Glb<Ui_Shop_dailyPack>.Inst = null;
		}
		public void PuyDailyPack(IAP_DailyPackData data, eItemType type, int sharePurchaseId = 0)
		{
			_uiPanel.ui_btnClose();
			_type = type;
			string[] tempStr;
			// Runes offer every shop-loot rune at the pack's level. For other types, equip and
			// book entries are left null in tempStr.
			if (type == eItemType.rune)
			{
				Game_Item[] items = Vals.Inst.GetLootItem(eItemType.rune, LootType.Shop, true);
				tempStr = new string[items.Length];
				for (int i = 0; i < items.Length; i++)
				{
					string item = Game_ItemRune.genNewRune(items[i].name, data._itemLevel);
					tempStr[i] = item;
				}
			}
			else
			{
				tempStr = new string[data._itemStr.Length];
				for (int i = 0; i < data._itemStr.Length; i++)
				{
					var gameItem = Game_Item.getPfb(data._itemStr[i]);
					if (gameItem.rType != eItemType.equip && gameItem.rType != eItemType.book)
					{
						tempStr[i] = data._itemStr[i];
					}
				}
			}
			if (Glb<Ui_Shop>.hasInst)
			{
				Glb<Ui_Shop>.Inst.hideAllDesc();
			}
			// The description key ends with the type's enum name, such as
			// "ui_dailyPack_OptionalDesc_rune".
			_uiPanel.Show(tempStr, data, "ui_dailyPack_OptionalDesc_" + type, "ui_dailyPack_OptionalTitle", null, onPurchaseItem, null);
		}
		public void AddUpTimeText(Text text)
		{
			if (_upTimeTexts.IndexOf(text) < 0)
			{
				_upTimeTexts.Add(text);
			}
			// A single coroutine serves every registered text, and it starts only with the first
			// one.
			if (_upTimeTexts.Count == 1 && _coUpTime == null)
			{
				_coUpTime = coUpdateTime();
				StartCoroutine(_coUpTime);
			}
		}
		private IEnumerator coUpdateTime()
		{
			var lastRestoreDate = new TimeSpan(Game_SaveLoad.rwLastDailyReset);
			while (true)
			{
				var tick = new TimeSpan(Game_SaveLoad.rTimeOnServer);
				// Seconds left until midnight of server time. At 20:00:00 the time of day is 72000
				// s, which leaves 14400.
				_nowTime = tick.Seconds + tick.Minutes * 60 + tick.Hours * 3600;
				_nowTime = 86400 - _nowTime;
				for (int i = 0; i < _upTimeTexts.Count; i++)
				{
					Ex.textSet(_upTimeTexts[i], Ex.getTimeStrFromSeconds(_nowTime));
				}
				// Once the server's day number passes the last reset's day, it waits a frame, runs
				// the reset, refreshes the groups and stops. Otherwise it updates every frame.
				if (lastRestoreDate.Days < tick.Days)
				{
					yield return null;
					Game_SaveLoad.checkDailyReset();
					foreach (var item in _group)
					{
						item.Refresh();
					}
					_upTimeTexts.Clear();
					yield break;
				}
				else
				{
					yield return null;
				}
			}
		}
		public void Refresh()
		{
			foreach (var item in _group)
			{
				item.Refresh();
			}
		}
		public void PurchaseItem(string[] itemStr, string iapPropsID, int sharePurchaseId)
		{
			Ex.isLocked("PurchaseRuneItem", 0.5f);
			var itemData = new IapItemData[itemStr.Length];
			for (int i = 0; i < itemData.Length; i++)
			{
				itemData[i] = new IapItemData();
				itemData[i]._itemName = itemStr[i];
				// A level of -1 is passed for every purchased entry.
				itemData[i]._lv = -1;
			}
			Purchaser.Instance.BuyProduct(iapPropsID, () =>
			{
				StringBuilder stringBuilder = new StringBuilder();
				for (int i = 0; i < itemStr.Length; i++)
				{
					var nameLv = Ex.toItemData(itemStr[i]);
					// Each rune is rebuilt from its saved level, and only its base id goes into
					// the log. Entries are joined with '!', "rune_" is removed and the label is
					// cut to 63 characters.
					if (Game_Item.getPfb(nameLv[0]).rType == eItemType.rune)
					{
						Game_ItemRune_Save item = new Game_ItemRune_Save(itemStr[i]);
						itemStr[i] = Game_ItemRune.genNewRune(nameLv[0], item._lv);
						stringBuilder.Append(nameLv[0] + "!");
					}
					else
					{
						stringBuilder.Append(itemStr[i] + "!");
					}
					Game_SaveLoad.addItem(itemStr[i]);
				}
				Game_SaveLoad.checkDailyReset();
				// _type is whatever the last PuyDailyPack call set.
				Game_SaveLoad.SetDailyPackCount(_type.ToString(), sharePurchaseId);
				Game_SaveLoad.save(false);
				_uiPanel.ui_btnClose();
				foreach (var item in _group)
				{
					item.Refresh();
				}
				string itemList = stringBuilder.ToString();
				itemList = itemList.Replace("rune_", "");
				Game_ExFunc.sendGa("IAP", "OptionalPacks", iapPropsID, itemList.Length > 63 ? itemList.Substring(0, 63) : itemList);
			}, itemData);
		}
	}
}
