/*
 * Fills a skin detail box from a skin prefab, given either directly or as an item string. It sets
 * the name, description, icon and shadow, the equip-type label and the top section for the skin's
 * quality. Two static helpers give quality colors for the function text and the title backing.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Shop_Skinexplainbox : MonoBehaviour
	{
		public Image mImageSkin;
		public Image mImageShadow;
		public Text mTextName;
		public Text mTextDesc;
		public Text mTextFunctionDesc;
		public Image mBackTitle;
		
		/// 普通皮肤
		public Text mNormalTextName;
		public Text mNormalFunctionDesc;
		public GameObject mNormalTopRoot;
		
		/// 高级皮肤
		public GameObject mSuitTopRoot;
		
		
		
		void Start()
		{
		}

      private Material m_lastMat;

      //设置物品品质初字体色
      public static Color GetSkinQualityColorByFunction(bool _isSuit)
      {
	      // Masterwork gets one color and every other quality gets the other.
	      if (_isSuit == false)
	      {
		      string colorstr = "#CC7333ff";
		      return Ex.strColor(colorstr);
	      }
	      else
	      {
		      string colorstr = "#F7D020ff";
		      return Ex.strColor(colorstr);
	      }	      
      }
      
      //设置物品品质初底板色
      public static Color GetSkinQualityColorByBack(bool _isSuit)
      {
	      // Backing color split the same way: masterwork versus every other quality.
	      if (_isSuit == false)
	      {
		      string colorstr = "#193344ff";
		      return Ex.strColor(colorstr);
	      }
	      else
	      {
		      string colorstr = "#FFB21Cff";
		      return Ex.strColor(colorstr);
	      }	      
      }
      
		
		public void Hide()
		{
			Ex_GameObject.to(this.gameObject, false);
		}

		/// <summary>
		/// Normal quality shows mNormalTopRoot and masterwork shows mSuitTopRoot; any other quality
		/// hides both.
		/// </summary>
		public void Show(Game_ItemSkin _itemskin)
		{
			Ex.textSetLocal(mTextName, _itemskin.rGameName, LangPack.rFontL);
			Ex.textSetLocal(mNormalTextName, _itemskin.rGameName, LangPack.rFontL);
			Ex.textSetLocal(mTextDesc, _itemskin.rDesc, LangPack.rFontS);
			// Best fit runs after the text is set, so it fits the new description.
			mTextDesc.MyBestFit();
			mImageSkin.sprite				= _itemskin.rIcon;
			mImageShadow.sprite				= _itemskin.rIcon;
			SetTypeFunction(_itemskin._EquipType);
			mImageSkin.SetNativeSize();
			mImageShadow.SetNativeSize();
			mNormalTopRoot.SetActive(_itemskin.Quality == eSkinQuality.normal);
			mSuitTopRoot.SetActive(_itemskin.Quality == eSkinQuality.masterwork);
		}

		private void SetTypeFunction(eSkinEquipType _skineType)
		{
			string _localname = "";
			// Equip types outside these four leave the key empty.
			switch (_skineType)
			{
				case eSkinEquipType.feet:
					_localname = "ui_skintype_shoes";
					break;
				case eSkinEquipType.body:
					_localname = "ui_skintype_necklace";
					break;
				case eSkinEquipType.head:
					_localname = "ui_skintype_ear";
					break;
				case eSkinEquipType.misc:
					_localname = "ui_skintype_wing";
					break;
			}
			// The same label goes to both the suit and the normal layout, since either top section
			// may be the visible one.
			Ex.textSetLocal(mTextFunctionDesc, _localname, LangPack.rFontL);
			Ex.textSetLocal(mNormalFunctionDesc, _localname, LangPack.rFontL);
		}
		
		public void Show(string _skindata)
		{
			// Element 0 of the split item string is the skin ID used to find the prefab; element 1
			// is passed to Game_ItemSkin_Save.loadStr.
			string[]	skinData	= Ex.toItemData( _skindata );
			Game_ItemSkin_Save.loadStr(skinData[1]);
			Game_ItemSkin _itemskin = Ui_SkinChange.getSkinPfb(skinData[0]);
			
			Ex.textSetLocal(mTextName, _itemskin.rGameName, LangPack.rFontL);
			Ex.textSetLocal(mNormalTextName, _itemskin.rGameName, LangPack.rFontL);
			Ex.textSetLocal(mTextDesc, _itemskin.rDesc, LangPack.rFontS);
			mTextDesc.MyBestFit();
			mImageSkin.sprite = _itemskin.rIcon;
			mImageShadow.sprite = _itemskin.rIcon;
			mImageSkin.SetNativeSize();
			SetTypeFunction(_itemskin._EquipType);
			mImageShadow.SetNativeSize();
			mNormalTopRoot.SetActive(_itemskin.Quality == eSkinQuality.normal);
			mSuitTopRoot.SetActive(_itemskin.Quality == eSkinQuality.masterwork);
		}
	}
}
