/*
 * Runs a selectable reward panel for one season-card level, where the player picks a fixed number
 * of rewards from the level's award list and then claims them. Show lays out one clone of a
 * template icon per award and starts a coroutine that re-keys the stored counts every half second.
 * Btn_Add and Btn_Sub move the shared selection count and the list of picked ids. ui_btn_get
 * merges repeated picks, grants them, records the level as claimed in save data, then closes the
 * panel and refreshes the owning card. Counts are kept with a random offset added, so reads must
 * subtract _encryptionData.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Shop_CardOtional : MonoBehaviour
	{
		[SerializeField] private Ui_ShopSeasonCard _ui_card = null;
		[SerializeField] private RectTransform item;
		[SerializeField] private Text _title;
		[SerializeField] private Text _numText;
		[SerializeField] private GameObject iconsBg;
		[SerializeField] private float _offPosX;
		[SerializeField] private Vector3[] iconPos;
		[SerializeField] private Button[] _btn_get;
		[SerializeField] private Text _desc;
		[SerializeField] private Text _descNum;

		private SeasonCardCfg _cfg;
		/// <summary>
		/// Holds the real count plus _encryptionData, not the count itself; read it through
		/// CurrentSelectCount.
		/// </summary>
		private DInt _currentSelectCount = 0;
		private DInt _allSelectCount;
		List<Ui_ShopCardAwardItem> items = new List<Ui_ShopCardAwardItem>();
		private List<string> _selectID = new List<string>();
		private bool _isHigh;
		private bool _canReceive;
		/// <summary>
		/// Adds and removes the current offset, so with offset 37 a count of 2 is stored as 39 and
		/// still reads back as 2.
		/// </summary>
		public DInt CurrentSelectCount
		{
			set
			{
				_currentSelectCount = value + _encryptionData;
			}
			get
			{
				return _currentSelectCount - _encryptionData;
			}
		}
		bool _isShow;
		public DInt _encryptionData = 0;
		void Start()
		{
		}
		public System.Action openViewOnClose;
		/// <summary>
		/// Every 0.5 s of unscaled time, swaps the offset for a new random whole value between -100
		/// and 100. It moves the selection count and each item's _itemNum from the old offset to
		/// the new one, so their real values do not change.
		/// </summary>
		public IEnumerator UpdateEncryptionData()
		{
			while (this)
			{
				yield return new WaitForSecondsRealtime(0.5f);
				var canAdd = _encryptionData;
				_encryptionData = (DInt)(int)Random.Range(-100f, 100f);
				_currentSelectCount -= canAdd;
				_currentSelectCount += _encryptionData;
				for (int i = 0; i < items.Count; i++)
				{
					items[i]._itemNum -= canAdd;
					items[i]._itemNum += _encryptionData;
				}
			}
		}
		public void Show(SeasonCardCfg cfg, bool isHigh, bool canReceive)
		{
			if (cfg == null)
			{
				return;
			}

			// The offset must be set before the raw fields below are set to 0 + offset, which
			// means a real count of zero.
			_encryptionData = (DInt)(int)Random.Range(-100f, 100f);
			_isShow = true;
			_canReceive = canReceive;
			_btn_get[0].gameObject.to(false);

			_isHigh = isHigh;
			gameObject.to(true);
			StartCoroutine(UpdateEncryptionData());
			_cfg = cfg;
			_currentSelectCount = 0 + _encryptionData;
			_title.textSetLocal(string.Format(Ex.local("ui_shop_card_awardTitle"), cfg._level));
			_descNum.textSet(string.Format(CommonCode.Ex.local("ui_dailyPack_OptionalDesc"), cfg._num[0]).Replace("\\n", "\n"), CommonCode.LangPack.rFontL);
			// Only the first entry of cfg._num is used as the number of rewards to pick.
			_allSelectCount = cfg._num[0];
			item.gameObject.to(true);
			UpdateNum();
			// The first award's type alone picks the description and the layout, so an equip or
			// book list uses iconPos[1] and hides the count text.
			var pfb = Game_Item.getPfb(cfg._awradData[0]);
			SetDesc(pfb.rType, _allSelectCount);

			if (pfb.rType == eItemType.equip || pfb.rType == eItemType.book)
			{
				item.parent.GetComponent<RectTransform>().anchoredPosition = iconPos[1];
				iconsBg.to(false);
				_numText.gameObject.to(false);
			}
			else
			{
				item.parent.GetComponent<RectTransform>().anchoredPosition = iconPos[0];
				iconsBg.to(true);
				_numText.gameObject.to(true);
			}


			// Odd count: award 0 sits at the template's position, and later awards alternate left
			// and right at (i+1)/2 steps. With a width of 100 and _offPosX of 10, awards 1, 2 and
			// 3 land at -110, +110 and -220 from the template.
			if (cfg._awradData.Length % 2 == 1)
			{
				bool addLeft = true;
				//奇数
				for (int i = 0; i < cfg._awradData.Length; i++)
				{
					var pos = item.anchoredPosition;
					// Each clone is created next to the template under the same parent. The
					// template stays active until the end of Show, so the clones are active too.
					var go = Instantiate(item, this.item.transform.parent);
					if (i == 0)
					{
						SetItem(go, pos, cfg, i);
						continue;
					}
					if (addLeft)
					{
						pos.x -= (item.sizeDelta.x + _offPosX) * ((i + 1) / 2);
					}
					else
					{
						pos.x += (item.sizeDelta.x + _offPosX) * ((i + 1) / 2);
					}
					SetItem(go, pos, cfg, i);
					addLeft = !addLeft;
				}

			}
			else
			{
				bool addLeft = true;
				//偶数
				Vector3 basePos = Vector3.zero;
				for (int i = 0; i < cfg._awradData.Length; i++)
				{
					var pos = item.anchoredPosition;
					var go = Instantiate(item, this.item.transform.parent);
					if (i == 0)
					{
						basePos.y = pos.y;
						basePos.x = (item.sizeDelta.x / 2f + _offPosX);
					}

					if (addLeft)
					{
						pos.x = -basePos.x - (item.sizeDelta.x + _offPosX * 2) * (i / 2);
					}
					else
					{
						pos.x = basePos.x + (item.sizeDelta.x + _offPosX * 2) * (i / 2);
					}
					SetItem(go, pos, cfg, i);
					addLeft = !addLeft;
				}
			}
			item.gameObject.to(false);

		}
		/// <summary>
		/// Equip and book use the first title format, while rune, enchant and smelt use the second.
		/// Any other type leaves _desc unchanged.
		/// </summary>
		private void SetDesc(eItemType type, int num)
		{
			if (type == eItemType.equip)
			{
				_desc.textSetLocal(string.Format(Ex.local("ui_shop_card_OptionalTitle1"), num, Ex.local("ui_topNav_tabEquip")));
			}
			else if (type == eItemType.book)
			{
				_desc.textSetLocal(string.Format(Ex.local("ui_shop_card_OptionalTitle1"), num, Ex.local("ui_type_book")));
			}
			else if (type == eItemType.rune)
			{
				_desc.textSetLocal(string.Format(Ex.local("ui_shop_card_OptionalTitle2"), num, Ex.local("ui_shop_pack_rune_tip1")));
			}
			else if (type == eItemType.enchant)
			{
				_desc.textSetLocal(string.Format(Ex.local("ui_shop_card_OptionalTitle2"), num, Ex.local("ui_type_enchant")));
			}
			else if (type == eItemType.smelt)
			{
				_desc.textSetLocal(string.Format(Ex.local("ui_shop_card_OptionalTitle2"), num, Ex.local("prop_stone")));
			}
		}
		/// <summary>
		/// Adding the item to items is what lets the re-keying coroutine reach its _itemNum. That
		/// value starts at the offset, so its real count is zero.
		/// </summary>
		private void SetItem(RectTransform go, Vector3 pos, SeasonCardCfg cfg, int index)
		{
			go.anchoredPosition = pos;
			Image img = go.GetComponent<Image>();
			var goTrans = go.GetComponent<RectTransform>();
			string itemName = "";
			Ui_ShopCardAwardItem shopCardAwardItem = go.GetComponent<Ui_ShopCardAwardItem>();
			items.Add(shopCardAwardItem);
			var pfb = Game_Item.getPfb(cfg._awradData[index]);
			shopCardAwardItem.gou.to(false);
			shopCardAwardItem._itemAllNum = cfg._num[0];
			shopCardAwardItem._itemNum = 0 + _encryptionData;
			shopCardAwardItem.quality.color = Ex.getVal(Vals.Inst._itemQuaColorDark, (int)cfg._quality, default(Color));
			shopCardAwardItem.icon.uiImage("icon").sprite = pfb.rIcon;
			shopCardAwardItem.icon.uiImage("icon").SetNativeSize();
			shopCardAwardItem._bdRecommend.SetActive(Vals_BDRecommendation.Inst.isRecommendEquip(cfg._awradData[index]));
			shopCardAwardItem.icon.uiImage("shadow").sprite = pfb.rIcon;
			shopCardAwardItem.icon.uiImage("shadow").SetNativeSize();
			shopCardAwardItem.stratPos = pos;
			shopCardAwardItem.num.gameObject.to(false);
			shopCardAwardItem.bookItem.enabled = false;
			// Equip and rune names are generated with this award's _datalevel entry, and equip
			// also uses the card quality. Book and other types keep the raw award id.
			if (pfb.rType == eItemType.equip)
			{
				itemName = Game_ItemEquip.genNewEquip(cfg._awradData[index], cfg._datalevel[index], cfg._quality);
				shopCardAwardItem.quality.gameObject.to(true);
				shopCardAwardItem.icon.uiImage("Image").gameObject.to(false);
			}
			else if (pfb.rType == eItemType.rune)
			{
				itemName = Game_ItemRune.genNewRune(cfg._awradData[index], cfg._datalevel[index]);
				shopCardAwardItem.quality.gameObject.to(false);
				shopCardAwardItem.bookItem.gameObject.to(false);
			}
			else if (pfb.rType == eItemType.book)
			{
				itemName = cfg._awradData[index];
				shopCardAwardItem.quality.gameObject.to(true);
				var bookPfb = pfb as Game_ItemBook;
				// A book's frame colour and inner icon come from the item the book generates,
				// replacing the card-quality colour set above.
				shopCardAwardItem.quality.color = Ex.getVal(Vals.Inst._itemQuaColorDark, (int)bookPfb.rGenItem._quality, default(Color));
				shopCardAwardItem.bookItem.sprite = Game_Item.getPfb(bookPfb.rGenItem._itemId).rIcon;
				shopCardAwardItem.bookItem.enabled = true;
				img.transform.GetChild(0).gameObject.to(true);
			}
			else
			{
				itemName = cfg._awradData[index];
				shopCardAwardItem.quality.gameObject.to(false);
				shopCardAwardItem.bookItem.gameObject.to(false);
			}
			shopCardAwardItem.nameId = itemName;
			shopCardAwardItem.type = pfb.rType;
		}
		public void ui_btn_Close()
		{
			// Once _isShow is false a second call returns at once, so the close callback fires
			// only once per Show.
			if (!_isShow)
			{
				return;
			}

			_isShow = false;
			foreach (var item in items)
			{
				CommonCode.Ex_GameObject.safeDestory(item.gameObject);
			}
			items.Clear();
			gameObject.to(false);
			_selectID.Clear();
			// The callback is cleared after it runs, so a later Show without a new callback does
			// not fire an old one.
			openViewOnClose?.Invoke();
			openViewOnClose = null;
			StopCoroutine(UpdateEncryptionData());
			Game_ExFunc.closeAllDesc();
		}
		public void UpdateNum()
		{
			_numText.textSet(CurrentSelectCount + "/" + _allSelectCount);
		}
		/// <summary>
		/// Returns false once the total is reached. Otherwise it adds the id and raises the count
		/// by one. With a total of 3 and a count of 2, the add button is disabled and the count
		/// becomes 3. When _canReceive is true, the claim button then appears.
		/// </summary>
		public bool Btn_Add(Button addBtn, Button subBtn, string itemId)
		{
			if (CurrentSelectCount >= _allSelectCount)
			{
				return false;
			}

			//到达上限 不能在加
			if (addBtn && (CurrentSelectCount + 1) >= _allSelectCount)
			{
				addBtn.interactable = false;
			}
			//可以减少
			if (subBtn)
			{
				subBtn.interactable = true;
			}
			CurrentSelectCount++;


			if (_canReceive)
			{
				if (CurrentSelectCount == _allSelectCount)
				{
					_btn_get[0].gameObject.to(true);
				}
				else
				{
					_btn_get[0].gameObject.to(false);
				}
			}

			_selectID.Add(itemId);
			UpdateNum();
			return true;
		}
		/// <summary>
		/// currentNum is the caller's count for this one item. The subtract button is disabled when
		/// either this item's count or the overall count would reach zero. Remove drops only the
		/// first matching id.
		/// </summary>
		public bool Btn_Sub(Button addBtn, Button subBtn, string itemId, int currentNum)
		{
			if (CurrentSelectCount <= 0)
			{
				return false;
			}

			if (subBtn && (CurrentSelectCount - 1) <= 0)
			{
				subBtn.interactable = false;
			}
			if (subBtn && currentNum - 1 <= 0)
			{
				subBtn.interactable = false;
			}
			if (currentNum - 1 <= 0)
			{
				_btn_get[0].gameObject.to(false);
			}
			//可以增加
			if (addBtn)
			{
				addBtn.interactable = true;
			}
			CurrentSelectCount--;
			if (_canReceive)
			{
				if (CurrentSelectCount == _allSelectCount)
				{
					_btn_get[0].gameObject.to(true);
				}
				else
				{

					_btn_get[0].gameObject.to(false);
				}
			}

			_selectID.Remove(itemId);
			UpdateNum();

			return true;
		}
		/// <summary>
		/// Clears the picked ids, sets the count back to a real zero and lets each icon reset
		/// itself.
		/// </summary>
		public void UpdateItemStart()
		{
			_selectID.Clear();
			_currentSelectCount = 0 + _encryptionData;
			for (int i = 0; i < items.Count; i++)
			{
				items[i].UpdateStart();
			}
		}
		public void ui_btn_get()
		{
			if (_cfg == null || _cfg._awradData.Length == 0)
			{
				//此为奖品为空
				return;
			}
			// A count above the total rebuilds the panel through Show instead of granting
			// anything.
			if (CurrentSelectCount > _allSelectCount)
			{
				Show(_cfg, _isHigh, _canReceive);
				return;
			}
			//购买高级卡
			if (!_canReceive)
			{
				Ex.showTip(Ex.local("ui_shop_seasonCard_OptionalLockGetBuy"), Color.red, false, false);
				return;
			}
			if (CurrentSelectCount < _allSelectCount)
			{
				Ex.showTip(Ex.local("ui_shop_seasonCard_OptionalLockGetError"), Color.red, false, false);
				return;
			}
			// Merges duplicate picks: each repeat raises newCount and is dropped, so addItem runs
			// once per id with the total. Rune repeats are instead rewritten as new runes with the
			// level parsed after '+', default 1, and are added on their own later in the loop.
			for (int i = 0; i < _selectID.Count; i++)
			{
				int newCount = 1;
				while (_selectID.LastIndexOf(_selectID[i]) != i)
				{
					var indu = _selectID.LastIndexOf(_selectID[i]);

					var t = Ex.toItemData(_selectID[i]);
					if (Game_Item.getPfb(t[0]).rType == eItemType.rune)
					{
						int lv;
						var value = _selectID[i].Split('+');
						lv = Ex.getVal(value, 2, 1);
						_selectID[indu] = Game_ItemRune.genNewRune(t[0], lv);
					}
					else
					{
						newCount++;
						_selectID.RemoveAt(indu);
					}
				}
				Game_SaveLoad.addItem(_selectID[i], newCount);
			}
			//确定领取
			string seasonCardID = Game_SaveLoad.getSeasonCardVal<string>(_isHigh ? "high" : "comm", _ui_card.rSeasonId, string.Empty);
			if (Ex.isNull(seasonCardID))
			{
				seasonCardID = _cfg._level + "";
			}
			else
			{
				seasonCardID += "," + _cfg._level;
			}
			Game_SaveLoad.SetSeasonCardVal(_isHigh ? "high" : "comm", _ui_card.rSeasonId, seasonCardID);
			Game_SaveLoad.save(false);
			ui_btn_Close();
			_ui_card.Refresh();
		}
		/// <summary>
		/// Shows the "finish selecting" tip when claiming is allowed, and otherwise the "buy the
		/// card" tip.
		/// </summary>
		public void ui_btn_LockGet()
		{
			if (_canReceive)
			{
				Ex.showTip(Ex.local("ui_shop_seasonCard_OptionalLockGetError"), Color.red, false, false);
			}
			else
			{
				Ex.showTip(Ex.local("ui_shop_seasonCard_OptionalLockGetBuy"), Color.red, false, false);
			}

		}
	}
}
