/*
 * Shows one cooking-workshop purchase pack, picked by _packIndex, with its activity time, price,
 * accumulated-pay widget, contents and remaining purchases. The object deactivates itself on
 * enable when the activity is not running. RefreshCount is hooked to purchase success between
 * Awake and OnDestroy, so the remaining count updates after each buy. The buy button opens the
 * shared shop buy view, whose confirm callback starts the purchase for this pack.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Shop_CookingWorkshopPackage:MonoBehaviour
	{

		[SerializeField] private UnityEngine.UI.Text _textTime = null;
		[SerializeField] private Text _textCount = null;
		[SerializeField] private GameObject[] _items = null;
		[SerializeField] private IapBtnPrice _iapCost = null;
		[SerializeField] private ui_accumulatedPayCost _accumulatedPayCost = null;
		[SerializeField] private int _packIndex = 0;
		private void OnEnable()
		{
			// Refresh still runs after this even when the object has just been hidden.
			gameObject.SetActive(GActivity_CookingWorkshop.rInfo.rIsStartingActivity);
			Refresh();
		}
		private void Awake()
		{
			CookingWorkshopIapConfig.instance.OnPurchaseSucceed += RefreshCount;
		}
		private void OnDestroy()
		{
			CookingWorkshopIapConfig.instance.OnPurchaseSucceed -= RefreshCount;
		}
        public void Refresh()
		{
			RefreshTime();
			RefreshPayCost();
			RefreshaccumulatedPayCost();
			RefreshItem();
			RefreshCount();
		}
		private void RefreshTime()
		{
			CommonCode.Ex.textSet(_textTime, GActivity_CookingWorkshop.rInfo.GetStrActivityTime(), null);
			_textTime.MyBestFit();
		}
		private void RefreshCount()
		{
			// Remaining equals the pack's limit minus purchases made, so a limit of 5 with 2
			// bought shows "3/5".
			int remainingCount = CookingWorkshopIapConfig.Data[_packIndex]._count - GActivity_CookingWorkshop.rInfo.GetBuyCount(_packIndex);
			CommonCode.Ex.textSet(_textCount, string.Format(CommonCode.Ex.local("ui_limitedPurchasing"), string.Format("{0}/{1}", remainingCount, CookingWorkshopIapConfig.Data[_packIndex]._count)), null);
			_textCount.MyBestFit();
		}
		public void RefreshPayCost()
		{
			_iapCost.id = CookingWorkshopIapConfig.Data[_packIndex].rIapId;
			_iapCost.enabled = true;
		}
		public void RefreshaccumulatedPayCost()
		{
			if (_accumulatedPayCost)
			{
				_accumulatedPayCost._iapId = CookingWorkshopIapConfig.Data[_packIndex].rIapId;
				_accumulatedPayCost.Refresh();
			}
		}
		private void RefreshItem()
		{
			var _itemDate = CookingWorkshopIapConfig.Data[_packIndex]._items;
			//先隐藏所有物品
			foreach (var item in _items)
			{
				item.gameObject.SetActive(false);
			}
			CompositeItemData _itemData;
			Image _img_icon;
			Text _text_Num;
			// Stops at whichever is shorter, the slots or the pack's items.
			for (int i = 0; i < _items.Length; i++)
			{
				if (i >= _itemDate.Length)
				{
					break;
				}
				_img_icon = CommonCode.Ex.uiImage(_items[i], "icon");
				_text_Num = CommonCode.Ex.uiText(_items[i], "textNum");
				_itemData = _itemDate[i];
				var itemInfo = _itemData.GetItemInfo();
				_img_icon.sprite = itemInfo._icon;
				_img_icon.SetNativeSize();
				// Plain items are drawn at 1.2 scale and every other reward kind at 0.9, both
				// after native sizing.
				if (_itemDate[i].rwType == Game_CompositeItem.eCompositeItem.item)
				{
					_img_icon.transform.localScale = new Vector3(1.2f, 1.2f, 1.0f);
				}
				else
				{
					_img_icon.transform.localScale = new Vector3(0.9f, 0.9f, 1.0f);
				}
				CommonCode.Ex.textSet(_text_Num, "x" + _itemData.num, null);
				_text_Num.MyBestFit();
				_items[i].gameObject.SetActive(true);
			}
		}
		public void BtnShowBuyView()
		{
			var data = CookingWorkshopIapConfig.Data[_packIndex];
			// The title key is numbered from one, so pack 0 uses "ui_shop_cookingWorkshop_title1".
			CommonCode.Glb<Ui_Shop>.Inst.ShowCapsuletoysPackage(data._items, "ui_shop_cookingWorkshop_title" + (_packIndex + 1), data.rIapId, () =>
			{
				CookingWorkshopIapConfig.instance.Purchase(_packIndex);
			});
		}
	}
}
