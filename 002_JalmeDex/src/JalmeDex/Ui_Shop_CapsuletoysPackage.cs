/*
 * Shows one capsule toy purchase pack, chosen by _packIndex in CapsuletoysPackageIapConfig.Data.
 * Refresh fills in the activity time, the price, the accumulated pay cost, the item icons and the
 * purchases left. A purchase success event refreshes the count again, and the buy button opens the
 * shop's confirmation view, which calls Purchase for the same index.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Shop_CapsuletoysPackage : MonoBehaviour
	{
		private void Awake()
		{
			// The handler is removed again in OnDestroy, so the config instance does not call into
			// a destroyed panel.
			CapsuletoysPackageIapConfig.instance.OnPurchaseSucceed += this.RefreshCount;
		}

		private void OnDestroy()
		{
			CapsuletoysPackageIapConfig.instance.OnPurchaseSucceed -= this.RefreshCount;
		}

		private void OnEnable()
		{
			// The panel hides itself while the activity is not running, but Refresh still fills
			// it.
			base.gameObject.SetActive(GActivity_CapsuleToysConfig.rInfo.rIsStartingActivity);
			this.Refresh();
		}

		public void Refresh()
		{
			this.RefreshTime();
			this.RefreshPayCost();
			this.RefreshaccumulatedPayCost();
			this.RefreshItem();
			this.RefreshCount();
		}

		private void RefreshTime()
		{
			this._textTime.textSet(GActivity_CapsuleToysConfig.rInfo.GetStrActivityTime(), null);
			this._textTime.MyBestFit();
		}

		private void RefreshCount()
		{
			// Purchases left = the pack's limit minus the player's purchases: a limit of 5 with 2
			// bought shows "3/5" inside the localized text.
			int num = CapsuletoysPackageIapConfig.Data[this._packIndex]._count - GActivity_CapsuleToysConfig.rInfo.GetBuyCount(this._packIndex);
			this._textCount.textSet(string.Format("ui_limitedPurchasing".local(), string.Format("{0}/{1}", num, CapsuletoysPackageIapConfig.Data[this._packIndex]._count)), null);
			this._textCount.MyBestFit();
		}

		public void RefreshPayCost()
		{
			this._iapCost.id = CapsuletoysPackageIapConfig.Data[this._packIndex].rIapId;
			this._iapCost.enabled = true;
		}

		public void RefreshaccumulatedPayCost()
		{
			if (this._accumulatedPayCost)
			{
				this._accumulatedPayCost._iapId = CapsuletoysPackageIapConfig.Data[this._packIndex].rIapId;
				this._accumulatedPayCost.Refresh();
			}
		}

		private void RefreshItem()
		{
			CompositeItemData[] items = CapsuletoysPackageIapConfig.Data[this._packIndex]._items;
			// Every slot is hidden first, and then only as many are filled and shown as the pack
			// has items, so spare slots stay hidden.
			foreach (GameObject gameObject in this._items)
			{
				gameObject.gameObject.SetActive(false);
			}
			for (int i = 0; i < this._items.Length; i++)
			{
				if (i >= items.Length)
				{
					break;
				}
				Image image = this._items[i].uiImage("icon");
				Text text = this._items[i].uiText("textNum");
				ItemInfo itemInfo = items[i].GetItemInfo();
				image.sprite = itemInfo._icon;
				image.SetNativeSize();
				// Icons of the item type are scaled to 1.2 and all other reward types to 0.9 after
				// SetNativeSize.
				if (items[i].rwType == Game_CompositeItem.eCompositeItem.item)
				{
					image.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
				}
				else
				{
					image.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
				}
				text.textSet("x" + items[i].num.ToString(), null);
				text.MyBestFit();
				this._items[i].gameObject.SetActive(true);
			}
		}

		public void BtnShowBuyView()
		{
			CapsuletoysPackageIapConfig.CapsuletoysPackageData data = CapsuletoysPackageIapConfig.Data[this._packIndex];
			// The title key ends in the pack's number counting from one, so index 0 gives
			// "ui_shop_capsuletoys_title1".
			Glb<Ui_Shop>.Inst.ShowCapsuletoysPackage(data._items, "ui_shop_capsuletoys_title" + (this._packIndex + 1).ToString(), data.rIapId, delegate()
			{
				CapsuletoysPackageIapConfig.instance.Purchase(this._packIndex, null);
			});
		}

		[SerializeField]
		private Text _textTime;

		[SerializeField]
		private Text _textCount;

		[SerializeField]
		private GameObject[] _items;

		[SerializeField]
		private IapBtnPrice _iapCost;

		[SerializeField]
		private ui_accumulatedPayCost _accumulatedPayCost;

		[SerializeField]
		private int _packIndex;
	}
}
