/*
 * Shows the season card reward track for one season and lets the player switch among unlocked
 * seasons and buy the high card. Awake picks the live season card and collects the unlocked ones.
 * Refresh then builds the row list from the _item template, sizes the scroll form, and updates the
 * season selector, the price and the shop tab badge. Update passes the scroll position, measured
 * in rows, to every row. A purchase is confirmed either by the store callback or by a coroutine
 * that polls the save data, and both paths end in BuySucceededRefresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_ShopSeasonCard : MonoBehaviour
	{
		/// <summary>
		/// This is the season currently shown, which ui_btnGroupItem can change, and not
		/// necessarily the live season.
		/// </summary>
		public int rSeasonId
		{
			get
			{
				return this._seasonCard.seasonCardNum;
			}
		}

		/// <summary>
		/// The unlocked list starts with Vals' current season card. The others are added in reverse
		/// list order, and only when they have a stored "high" value. The current one is skipped in
		/// the loop so that it is not listed twice.
		/// </summary>
		private void Awake()
		{
			this._seasonCard = Vals.Inst.SeasonCard;
			Data_SeasonCard[] seasonCardList = Vals.Inst.SeasonCardList;
			List<Data_SeasonCard> unlockedList = new List<Data_SeasonCard>();
			unlockedList.Add(this._seasonCard);
			for (int i = seasonCardList.Length - 1; i >= 0; i--)
			{
				Data_SeasonCard data_SeasonCard = seasonCardList[i];
				if (data_SeasonCard.seasonCardNum != this._seasonCard.seasonCardNum && Game_SaveLoad.getSeasonCardVal<string>("high", data_SeasonCard.seasonCardNum, string.Empty).isNotNull())
				{
					unlockedList.Add(data_SeasonCard);
				}
			}
			this._unLockSeasonCard = unlockedList.ToArray();
			// Opening the page clears the season card hint levels and the comm and high gift
			// entries for both tracks.
			Game_SaveLoad.setSeasonCardHintLevel("comm", 13, -1);
			Game_SaveLoad.setSeasonCardHintLevel("high", 13, -1);
			BattleUiEventManager.Inst.RemoveGift("seasonCardComm");
			BattleUiEventManager.Inst.RemoveGift("seasonCardHigh");
		}

		private void OnEnable()
		{
			// Unity's object-to-bool check skips this when no reference is assigned.
			if (this._accumulatedPayCost)
			{
				this._accumulatedPayCost.gameObject.SetActive(false);
			}
			this.Refresh();
		}

		private void OnDisable()
		{
			this._cardGroupSelViewAlpha.alpha = 0f;
		}

		public void Refresh()
		{
			this._textTitle.textSet(string.Format("<size=110>{0}</size> {1}", "S" + this._seasonCard.seasonCardNum.ToString(), string.Format("ui_shop_card_title", this._seasonCard.seasonCardNum).local()), null);
			this._item.to(true);
			// The number of rows is the shorter of the two card arrays: 30 high and 28 common
			// cards give 28 rows.
			int rowCount = (this._seasonCard.highCard.Length > this._seasonCard.commonCard.Length) ? this._seasonCard.commonCard.Length : this._seasonCard.highCard.Length;
			Game_SaveLoad.getSeasonCardVal<string>("high", this.rSeasonId, string.Empty).isNull();
			this._highBtn.to(false);
			// The row pool only grows. The template is active while it is cloned, so every clone
			// starts active, and it is hidden again after layout.
			if (this._items.Count < rowCount)
			{
				int addCount = rowCount - this._items.Count;
				for (int i = 0; i < addCount; i++)
				{
					Ui_Shop_CardItem newItem = UnityEngine.Object.Instantiate<GameObject>(this._item, this._item.transform.parent).GetComponent<Ui_Shop_CardItem>();
					this._items.Add(newItem);
				}
			}
			bool isLiveSeason = this._seasonCard.seasonCardNum == (int)Vals.Inst._exVals._seasonNumber;
			for (int j = 0; j < this._items.Count; j++)
			{
				// Each row gets the level of the next high card as its upper bound. The last row
				// instead gets the player's endless record level plus one.
				this._items[j].Init(this._seasonCard.highCard[j], this._seasonCard.commonCard[j], j, this._item.GetComponent<RectTransform>().anchoredPosition, (j + 1 < this._seasonCard.highCard.Length) ? this._seasonCard.highCard[j + 1]._level : (DInt)(Game_SaveLoad.rwEndlessRecordLevel + 1), isLiveSeason);
			}
			this.hight = this._item.GetComponent<Ui_Shop_CardItem>().Height;
			Vector2 sizeDelta = this._form.sizeDelta;
			// The form's height is the template row height times the number of rows. For example,
			// 100 × 28 gives 2800.
			sizeDelta.y = this.hight * rowCount;
			this._form.sizeDelta = sizeDelta;
			this._item.to(false);
			this.RefreshGroup();
			this.checkPrice();
			if (Glb<Ui_Shop>.hasInst)
			{
				Glb<Ui_Shop>.Inst.ui_showTabTagNum(this._curTagCount);
			}
		}

		private void RefreshGroup()
		{
			// The season selector appears only when more than one season is unlocked. The group
			// item pool is built in the same order as _unLockSeasonCard, so a list index maps to a
			// season.
			if (this._unLockSeasonCard != null && this._unLockSeasonCard.Length > 1)
			{
				this._cardGroupRootName.textSet("S" + this._seasonCard.seasonCardNum.ToString(), null);
				this._cardGroupRoot.SetActive(true);
				this._cardGroupSelView.SetActive(false);
				if (this._cardGroupItemList.Count < this._unLockSeasonCard.Length)
				{
					this._cardGroupItem.SetActive(true);
					int addCount = this._unLockSeasonCard.Length - this._cardGroupItemList.Count;
					for (int i = 0; i < addCount; i++)
					{
						GameObject newItem = UnityEngine.Object.Instantiate<GameObject>(this._cardGroupItem, this._cardGroupItem.transform.parent);
						this._cardGroupItemList.Add(newItem);
					}
					this._cardGroupItem.SetActive(false);
				}
				for (int j = 0; j < this._unLockSeasonCard.Length; j++)
				{
					Data_SeasonCard data_SeasonCard = this._unLockSeasonCard[j];
					GameObject groupItem = this._cardGroupItemList[j];
					Image bgImage = groupItem.uiImage("bg");
					Text nameText = groupItem.uiText("name");
					Transform checkMark = groupItem.transform.Find("gou");
					Transform tagMark = groupItem.transform.Find("tag");
					nameText.textSet("S" + data_SeasonCard.seasonCardNum.ToString(), null);
					if (this._seasonCard.seasonCardNum == data_SeasonCard.seasonCardNum)
					{
						bgImage.color = "#0E0709".strColor();
						nameText.color = "#D9D9D8".strColor();
						checkMark.gameObject.SetActive(true);
						tagMark.gameObject.SetActive(false);
						int waitingCount = 0;
						string val = Game_SaveLoad.getSeasonCardVal<string>("high", data_SeasonCard.seasonCardNum, string.Empty);
						if (val.isNotNull())
						{
							// Stored claims are a comma-separated list of levels. A high-card
							// level is waiting when the record level has reached it and it is not
							// in the list. With a record of 12, levels 5, 10 and 15, and "5"
							// claimed, one level is waiting.
							string[] highClaimed = val.Split(',', StringSplitOptions.None);
							foreach (SeasonCardCfg seasonCardCfg in data_SeasonCard.highCard)
							{
								if (highClaimed.findIndex((string claimedLevel) => claimedLevel == seasonCardCfg._level.ToString()) == -1 && Game_SaveLoad.rwEndlessRecordLevel >= seasonCardCfg._level)
								{
									waitingCount++;
								}
							}
						}
						// Only the live season also counts unclaimed comm rewards, and those are
						// checked against the highCard levels.
						if (data_SeasonCard.seasonCardNum == (int)Vals.Inst._exVals._seasonNumber)
						{
							val = Game_SaveLoad.getSeasonCardVal<string>("comm", data_SeasonCard.seasonCardNum, string.Empty);
							string[] commClaimed = val.Split(',', StringSplitOptions.None);
							foreach (SeasonCardCfg seasonCardCfg in data_SeasonCard.highCard)
							{
								if (commClaimed.findIndex((string claimedLevel) => claimedLevel == seasonCardCfg._level.ToString()) == -1 && Game_SaveLoad.rwEndlessRecordLevel >= seasonCardCfg._level)
								{
									waitingCount++;
								}
							}
						}
						// The count is never below 0, so _curTagCount always takes the shown
						// season's count here.
						if (waitingCount >= 0)
						{
							this._curTagCount = waitingCount;
						}
						this._cardGroupTag.SetActive(waitingCount > 0);
					}
					else
					{
						int waitingCount = 0;
						string val = Game_SaveLoad.getSeasonCardVal<string>("high", data_SeasonCard.seasonCardNum, string.Empty);
						if (val.isNotNull())
						{
							string[] highClaimed = val.Split(',', StringSplitOptions.None);
							foreach (SeasonCardCfg seasonCardCfg in data_SeasonCard.highCard)
							{
								if (highClaimed.findIndex((string claimedLevel) => claimedLevel == seasonCardCfg._level.ToString()) == -1 && Game_SaveLoad.rwEndlessRecordLevel >= seasonCardCfg._level)
								{
									waitingCount++;
								}
							}
						}
						if (data_SeasonCard.seasonCardNum == (int)Vals.Inst._exVals._seasonNumber)
						{
							val = Game_SaveLoad.getSeasonCardVal<string>("comm", data_SeasonCard.seasonCardNum, string.Empty);
							string[] commClaimed = val.Split(',', StringSplitOptions.None);
							foreach (SeasonCardCfg seasonCardCfg in data_SeasonCard.highCard)
							{
								if (commClaimed.findIndex((string claimedLevel) => claimedLevel == seasonCardCfg._level.ToString()) == -1 && Game_SaveLoad.rwEndlessRecordLevel >= seasonCardCfg._level)
								{
									waitingCount++;
								}
							}
						}
						if (waitingCount > 0)
						{
							Text tagText = tagMark.uiText("Text");
							tagMark.gameObject.SetActive(true);
							tagText.textSet(waitingCount.ToString(), null);
						}
						else
						{
							tagMark.gameObject.SetActive(false);
						}
						bgImage.color = "#322564".strColor();
						nameText.color = "#6148c0".strColor();
						checkMark.gameObject.SetActive(false);
					}
				}
				return;
			}
			this._cardGroupRoot.SetActive(false);
		}

		private void checkPrice()
		{
			// Unity reports a destroyed component as null. This matters because the retry callback
			// can re-enter after the page is gone.
			if (this == null)
			{
				return;
			}
			string price = Purchaser.Instance.getPrice(Vals.Inst._IAPCfgs._seasonCardCfg._iapProps._id);
			// Until the store has a price, a localized placeholder is shown, and the callback
			// passed with 1f calls checkPrice again.
			if (price.isNull())
			{
				this._textMoney.textSetLocal("ui_btn_iap_getPrice", null);
				CommonCode.Ex.delayCallAbsLite(1f, delegate
				{
					this.checkPrice();
				});
				return;
			}
			this._textMoney.textSet(price, null);
		}

		private void Update()
		{
			// Converts the form's scroll offset into rows from the top, plus one. An offset of 250
			// with a row height of 100 gives 3.5.
			float scrollRow = this._form.anchoredPosition.y / this.hight + 1f;
			// Past the second-to-last row or above the top, the rows are left as they are.
			if (scrollRow >= this._items.Count - 1 || scrollRow < 0f)
			{
				return;
			}
			for (int i = 0; i < this._items.Count; i++)
			{
				this._items[i].UpdateTrans(scrollRow);
			}
		}

		public void ShowPanelBuy()
		{
			this._panel_buy.Show();
		}

		public void ShowPanelAward(SeasonCardCfg cfg, bool isHigh, bool canReceive)
		{
			// Both panels are closed before one is shown, so at most one reward panel is open.
			this._panel_optional.ui_btn_Close();
			this._panel_award.ui_btn_Close();
			this._panel_award.Show(cfg, isHigh, canReceive);
		}

		public void ShowPanelOptional(SeasonCardCfg cfg, bool isHigh, bool canReceive)
		{
			this._panel_award.ui_btn_Close();
			this._panel_optional.ui_btn_Close();
			this._panel_optional.Show(cfg, isHigh, canReceive);
		}

		/// <summary>
		/// If the high card is already recorded for this season, the page only refreshes and no
		/// purchase starts.
		/// </summary>
		public void ui_btn_BuyHighCard()
		{
			string id = Vals.Inst._IAPCfgs._seasonCardCfg._iapProps._id;
			if (id.isNull())
			{
				string.Format("iap error:({0})", id);
				return;
			}
			if (Game_SaveLoad.getSeasonCardVal<string>("high", this.rSeasonId, string.Empty).isNotNull())
			{
				this.Refresh();
				return;
			}
			// The success callback marks the season as bought by storing "0" as its high value and
			// then saves. The coroutine started afterwards covers a confirmation that arrives
			// another way.
			Purchaser.Instance.BuyProduct(Vals.Inst._IAPCfgs._seasonCardCfg._iapProps._id, delegate()
			{
				base.StopCoroutine(this.CheckBuyState());
				Game_SaveLoad.SetSeasonCardVal("high", this.rSeasonId, "0");
				Game_SaveLoad.save(false, null, null);
				this.BuySucceededRefresh();
			}, null);
			base.StartCoroutine(this.CheckBuyState());
		}

		/// <summary>
		/// Checks the save data once every real-time second, so a paused timeScale does not stall
		/// it. It gives up after about 300 checks.
		/// </summary>
		private IEnumerator CheckBuyState()
		{
			int time = 0;
			while (time <= 300)
			{
				yield return new WaitForSecondsRealtime(1f);
				int num = time;
				time = num + 1;
				bool flag = Game_SaveLoad.getSeasonCardVal<string>("high", this.rSeasonId, string.Empty).isNotNull();
				if (flag)
				{
					this.BuySucceededRefresh();
					yield break;
				}
			}
			yield break;
		}

		/// <summary>
		/// Both the store callback and the poll can reach this, so it hides the buy UI, refreshes
		/// and saves again.
		/// </summary>
		public void BuySucceededRefresh()
		{
			this._highBtn.gameObject.to(false);
			this._panel_buy.gameObject.to(false);
			this.Refresh();
			Game_SaveLoad.save(false, null, null);
		}

		public void ui_btnGroupShow()
		{
			if (CommonCode.Ex.isLocked("btnGroupShow", 0.3f, false))
			{
				return;
			}
			// A fully opaque view is treated as open, so a click then hides it instead.
			if (this._cardGroupSelViewAlpha.alpha == 1f)
			{
				this.ui_btnGroupHide();
				return;
			}
			// The view is activated at alpha 0 and its alpha is then animated from 0 to 1 over
			// 0.3.
			this._cardGroupSelView.SetActive(true);
			this._cardGroupSelViewAlpha.alpha = 0f;
			CommonCode.Ex.fromTo(0f, 1f, delegate(float val)
			{
				this._cardGroupSelViewAlpha.alpha = val;
			}, 0.3f, null, null, 0f, null);
		}

		public void ui_btnGroupHide()
		{
			if (CommonCode.Ex.isLocked("btnGroupHide", 0.3f, false))
			{
				return;
			}
			// The view is deactivated only in the completion callback, after the alpha has reached
			// 0.
			CommonCode.Ex.fromTo(1f, 0f, delegate(float val)
			{
				this._cardGroupSelViewAlpha.alpha = val;
			}, 0.3f, null, delegate()
			{
				this._cardGroupSelView.SetActive(false);
			}, 0f, null);
		}

		public void ui_btnGroupItem(GameObject go)
		{
			// Clicks from objects outside the pool, or on the season already shown, are ignored.
			int index = this._cardGroupItemList.IndexOf(go);
			if (index == -1)
			{
				return;
			}
			if (this._seasonCard.seasonCardNum == this._unLockSeasonCard[index].seasonCardNum)
			{
				return;
			}
			this._seasonCard = this._unLockSeasonCard[index];
			// Zero alpha makes the next group button click open the view again. Both reward panels
			// close, because they belong to the old season.
			this._cardGroupSelViewAlpha.alpha = 0f;
			this._panel_award.ui_btn_Close();
			this._panel_optional.ui_btn_Close();
			this.Refresh();
		}

		public void ui_btnShowHint()
		{
			Game_ExFunc.popMsgBox("ui_seasonCard_msgBox_title", "ui_seasonCard_msgBox_msg", null, true, null, null, 0, TextAnchor.UpperLeft, 1, null, false);
		}

		public void ui_btnSkipNewSeasonCard()
		{
			if (Glb<Ui_Shop>.hasInst)
			{
				Glb<Ui_Shop>.Inst.ui_destroy();
			}
			// Closes the shop first and then opens the season card UI from SeasonCardConfig.
			Glb.glbInst(SingletonConfig<SeasonCardConfig>.instance._ui.loaded);
		}

		[SerializeField]
		private GameObject _item;

		[SerializeField]
		private RectTransform _form;

		[SerializeField]
		private GameObject _highBtn;

		[SerializeField]
		private Ui_Shop_CardBuy _panel_buy;

		[SerializeField]
		private Ui_Shop_CardAward _panel_award;

		[SerializeField]
		private Ui_Shop_CardOtional _panel_optional;

		[SerializeField]
		private Text _textTitle;

		[SerializeField]
		private Text _textMoney;

		[SerializeField]
		private GameObject _cardGroupRoot;

		[SerializeField]
		private Text _cardGroupRootName;

		[SerializeField]
		private GameObject _cardGroupSelView;

		[SerializeField]
		private CanvasGroup _cardGroupSelViewAlpha;

		[SerializeField]
		private GameObject _cardGroupTag;

		[SerializeField]
		private GameObject _cardGroupItem;

		[SerializeField]
		private ui_accumulatedPayCost _accumulatedPayCost;

		public Sprite[] shopCardSpType;

		private List<Ui_Shop_CardItem> _items = new List<Ui_Shop_CardItem>();

		private List<GameObject> _cardGroupItemList = new List<GameObject>();

		[HideInInspector]
		private Data_SeasonCard _seasonCard;

		private Data_SeasonCard[] _unLockSeasonCard;

		/// <summary>
		/// Stays -1 until RefreshGroup finds more than one unlocked season.
		/// </summary>
		private int _curTagCount = -1;

		/// <summary>
		/// The row height is cached by Refresh for Update, so it must have run before the scroll
		/// maths gives a row number.
		/// </summary>
		private float hight;

		public string[] strItemNames;
	}
}
