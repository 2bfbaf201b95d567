/*
 * Fills reward slots from a gift string taken from the first argument, after its first five
 * characters are dropped. Game_GlbFunc.unpackGift splits the rest into entries, and the first
 * value of each entry names its kind. Gold and gem entries show their icon at 0.75 scale with a
 * localized "name x amount" label. Item entries look up an item and its count, and any other kind
 * shows an error label.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalmeDex {
	public class Ui_Arena_PanelGift : Ui_Generic {
		[SerializeField] private GameObject[] _slots;

		[SerializeField] private Sprite _icGold;

		[SerializeField] private Sprite _icGem;

		public override void exInit(params object[] nodeData) {
			string text = nodeData.getVal<string>(0, "");
			if (CommonCode.Ex.isNotNull(text)) {
				// The first five characters are removed before the string is unpacked.
				text = text.Remove(0, 5);
			}
			GameObject[] slots = _slots;
			foreach (GameObject gameObject2 in slots) {
				gameObject2.to(false);
			}
			List<string[]> t = Game_GlbFunc.unpackGift(text, ' ', true, GA_itemType.arena, "default");
			// Entries fill slots in order, and slots past the last entry stay hidden.
			for (int j = 0; j < t.Count; j++) {
				GameObject txGo = _slots[j];
				txGo.to(true);
				string[] vals = t[j];
				switch (vals.getVal<string>(0, "")) {
				case "gold":
					txGo.uiImage("ic").sprite = _icGold;
					txGo.uiImage("ic").rectTransform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
					txGo.uiText("desc").textSet(string.Format("{0}x{1}", "gold".local(), vals.getVal<int>(1, 0)), LangPack.rFontS);
					break;
				case "gem":
					txGo.uiImage("ic").sprite = _icGem;
					txGo.uiImage("ic").rectTransform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
					txGo.uiText("desc").textSet(string.Format("{0}x{1}", "gem".local(), vals.getVal<int>(1, 0)), LangPack.rFontS);
					break;
				case "item": {
					string val = "";
					int num = 1;
					// A value such as "name,3" gives the item name and a count of 3. A missing or
					// unparsable count keeps the count at 1.
					string[] array = vals.getVal<string>(1, "").Split(',');
					if (array.Length != 0) {
						val = array[0];
						if (array.Length > 1) {
							try {
								num = int.Parse(array[1]);
							}
							catch {
							}
						}
					}
					Game_Item pfb = Game_Item.getPfb(val);
					// When no item is found, the slot stays visible with whatever icon and text it
					// already had.
					if (!(pfb == null)) {
						txGo.uiImage("ic").sprite = pfb.rIcon;
						txGo.uiImage("ic").rectTransform.localScale = Vector3.one;
						txGo.uiText("desc").textSet(string.Format("{0}x" + num.ToString(), pfb.rGameName.local()), LangPack.rFontS);
					}
					break;
				}
				default:
					txGo.uiImage("ic").sprite = null;
					txGo.uiText("desc").textSetLocal("error", LangPack.rFontS);
					break;
				}
			}
		}
	}
}
