/*
 * Shows a suit pack's gem price and the player's key count, displaying keys when any are held and
 * the gem cost otherwise.
 */
using CommonCode;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace JalmeDex
{
	public class Ui_Shop_Skin_PackShow : MonoBehaviour
	{
		public int mID;
		public GameObject _GemRoot;
		public GameObject _KeyRoot;
		public Text _GenNumber;
		public Text _KeyNumber;

		public void Refesh()
		{
			// If no sale entry exists for mID, it logs an error and leaves the texts unchanged.
			var _data = Vals_Skins.Inst.mSuitSkinShop.GetSuitSkinSale(mID.ToString());
			if (_data == null)
			{

				Ex.logError(string.Format("商店购买套装皮肤出错:{0}",mID));
				return;
			}
			int _Keys = Game_SaveLoad.GetSkinRewardKeys();
			ObscuredInt _Costs  =  _data._OneCostGem;
			Ex.textSet(_GenNumber,_Costs.ToString());
			Ex.textSet(_KeyNumber,_Keys.ToString());

			// For example, 0 keys shows the gem cost, while 3 keys shows the key count instead.
			if (_Keys > 0)
			{
				_GemRoot.SetActive(false);
				_KeyRoot.SetActive(true);
			}
			else
			{
				_GemRoot.SetActive(true);
				_KeyRoot.SetActive(false);
			}
		}
		
		void Start()
		{
			// Also called again by Ui_Shop_Skin.RefeshPackInfo.
			Refesh();
		}
	}
}
