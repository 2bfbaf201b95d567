/*
 * Entry button for a suit skin sold by in-app purchase, identified by _id.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Shop_Skin_SuitSkinIapShow : MonoBehaviour
	{
		public string _id;
		[SerializeField] private Ui_Shop_Skin		_uiShopSkin;
		void OnEnable() 
		{
			// Each time it is enabled, it looks up _id in the IAP config; if none matches, it logs
			// an error and disables this entry.
			var _data = Ex.find<Data_Shop_SuitSkin.Data_Shop_SuitSkinIap>(Vals_Skins.Inst.mSuitSkinShopIap, val => val._id == _id);
			if (_data == null)
			{
				Ex.logError("商店购买套装皮肤出错:"+_id);
				gameObject.SetActive(false);
				return;
			}
		}

		public void BtnClick()
		{
			Ui_Shop_SuitSkinIapPanel mUiItemShopPanel =
				Glb.glbInst(Vals_Skins.Inst._ui_Shop_SuitSkinIapBuy.loaded).GetComponent<Ui_Shop_SuitSkinIapPanel>();
			// Opens the IAP purchase panel for _id and passes along the shop skin tab.
			mUiItemShopPanel.Show(_id,_uiShopSkin);
		}
	}
	
	
}
