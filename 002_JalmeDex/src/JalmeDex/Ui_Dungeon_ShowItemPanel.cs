/*
 * Popup listing the distinct items that a set of loot strings can drop, built from a reusable pool
 * of row clones. Show resolves each loot string into equipment items and drops nulls and
 * duplicates. It then fills one row per item, creating clones from the hidden template only when
 * the pool is too small.
 */
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Ui_Dungeon_ShowItemPanel : MonoBehaviour
	{
		[SerializeField]
		private Text _title;

		[SerializeField]
		private Ui_Dungeon_ShowItemPanel_Item _item;

		private List<Ui_Dungeon_ShowItemPanel_Item> _items = new List<Ui_Dungeon_ShowItemPanel_Item>();

		private void Start()
		{
			// The template stays hidden. Clones are parented beside it and inherit its layout.
			_item.gameObject.SetActive(value: false);
			_title.textSetLocal("ui_fortifiedRune");
		}

		public void Show(string[] loots, Data_Level levelData)
		{
			base.gameObject.SetActive(value: true);
			// Every pooled row is hidden first, so rows beyond the new item count stay hidden.
			foreach (Ui_Dungeon_ShowItemPanel_Item item in _items)
			{
				item.gameObject.SetActive(value: false);
			}
			List<Game_Item> list = new List<Game_Item>();
			for (int i = 0; i < loots.Length; i++)
			{
				string value = loots[i];
				Game_Item[] lootItem = Vals.Inst.GetLootItem(value, false, eItemType.equip);
				foreach (Game_Item game_Item in lootItem)
				{
					// List.Contains removes repeats when several loot strings yield the same item.
					if (!(game_Item == null) && !list.Contains(game_Item))
					{
						list.Add(game_Item);
					}
				}
			}
			for (int k = 0; k < list.Count; k++)
			{
				// Instantiates only when k passes the pool size. For example, a pool of 3 and 5
				// items creates 2 new rows.
				if (_items.Count <= k)
				{
					Ui_Dungeon_ShowItemPanel_Item item2 = UnityEngine.Object.Instantiate(_item, _item.transform.parent);
					_items.Add(item2);
				}
				// Even indices count as left and odd ones as right, which flips the row's tilt
				// direction.
				_items[k].Show(list[k], levelData, k % 2 == 0);
				_items[k].gameObject.SetActive(value: true);
			}
		}

		public void ui_btnClose()
		{
			base.gameObject.SetActive(value: false);
		}
	}
}
