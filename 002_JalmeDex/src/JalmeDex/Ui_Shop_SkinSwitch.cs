/*
 * Each time the object is enabled, shows or hides every entry under _suiRoot from the shop skin
 * switch config, then rebuilds the layouts so the visible entries close up.
 */
using System.Collections;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Shop_SkinSwitch : MonoBehaviour
	{
		[SerializeField]private RectTransform		_suiRoot;

		public void OnEnable()
		{
			StartCoroutine(coRefresh());
		}

		IEnumerator coRefresh()
		{
			// Pack panels are matched by mID as a string and IAP panels by _id. An entry is hidden
			// if it has no config, if IsShow is false, or if it has neither component.
			for (int i = 0; i < _suiRoot.childCount; i++)
			{
				var tf = _suiRoot.GetChild(i);
				if (tf != null)
				{
					var packShow = tf.GetComponent<Ui_Shop_Skin_PackShow>();
					var iapShow = tf.GetComponent<Ui_Shop_Skin_SuitSkinIapShow>();
					if (packShow != null){
						var switcher = Ex.find<Vals_ShopSkin.ShopSkinSwitch>(Vals_ShopSkin.Inst._data._shopSkinSwitch,
							val => val._skinId == packShow.mID.ToString());
						if (switcher == null)
						{//找不到配置
							packShow.gameObject.SetActive(false);
						}
						else
						{
							packShow.gameObject.SetActive(switcher.IsShow());
						}
					}else if (iapShow != null)
					{
						var switcher = Ex.find<Vals_ShopSkin.ShopSkinSwitch>(Vals_ShopSkin.Inst._data._shopSkinSwitch,
							val => val._skinId == iapShow._id);
						if (switcher == null)
						{
							iapShow.gameObject.SetActive(false);
						}
						else
						{
							iapShow.gameObject.SetActive(switcher.IsShow());
						}
					}
					else
					{
						tf.gameObject.SetActive(false);
					}
				}
			}
			// Layout rebuilds wait a frame: the root is rebuilt first, then this object's own
			// RectTransform on the next frame, after the inner sizes have settled.
			yield return null;
			LayoutRebuilder.ForceRebuildLayoutImmediate(_suiRoot);
			yield return null;
			LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform as RectTransform);
		}
	}
}
