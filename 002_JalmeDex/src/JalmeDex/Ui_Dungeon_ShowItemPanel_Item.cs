/*
 * One row of the loot popup, showing an item's icon, localized name and a quality frame with a
 * small random tilt. Clicking a rune opens its description view, and disabling the row destroys
 * that view.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Dungeon_ShowItemPanel_Item : MonoBehaviour
	{
		[SerializeField]
		private Text _nameText;

		[SerializeField]
		private Image _icon;

		[SerializeField]
		private Image _quality;

		private Game_Item _item;

		private Data_Level _levelData;

		private Game_Cell _descView;

		private void OnDisable()
		{
			if ((bool)_descView)
			{
				_descView.gameObject.safeDestory();
			}
		}

		public void Show(Game_Item item, Data_Level levelData, bool isLeft)
		{
			_item = item;
			_levelData = levelData;
			_icon.sprite = item.rIcon;
			_nameText.textSetLocal(item.rGameName, LangPack.rFontS);
			int qualityIndex = 0;
			// Equipment takes its frame quality from the level's boss item config, and every other
			// type uses frame 0.
			if (item.rType == eItemType.equip)
			{
				qualityIndex = (int)levelData._rBossItemCfg._dropItemQuality;
			}
			_quality.sprite = Vals.Inst._equipFrameSquare[qualityIndex];
			_nameText.MyBestFit();
			_icon.SetNativeSize();
			// Integer Random.Range excludes the upper bound, so the angle is 0–3 degrees. Rows
			// with isLeft false tilt the opposite way.
			float tiltAngle = UnityEngine.Random.Range(0, 4);
			if (!isLeft)
			{
				tiltAngle *= -1f;
			}
			base.transform.localEulerAngles = new Vector3(0f, 0f, tiltAngle);
		}

		public void ui_btnClick()
		{
			// Only runes react to clicks. A new rune string is made from the item's name with
			// value 1.
			if (_item.rType == eItemType.rune)
			{
				string runeStr = Game_ItemRune.genNewRune(_item.name, 1);
				// Kept so OnDisable can destroy the description view.
				_descView = Game_ExFunc.popItemDesc(runeStr, "shop");
			}
		}
	}
}
