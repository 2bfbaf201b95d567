/*
 * Builds an extra-loot entry from its JSON row. The type string becomes an enum, and the
 * comma-separated drop list of "name weight" pairs becomes weighted random values. GetRate uses
 * the endless-event rate in place of the stored rate for boss cards.
 */
using System;
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
	[Serializable]
	public class Data_Loot_Ex
	{
		[HideInInspector]public string _id;
		public LootExType _type;
		public float _rate;
		public float GetRate()
		{
			if (_type == LootExType.BossCard)
			{
				return Game_SaveLoad.GetEndlessEventModeAddRate(EndlessEventMod.BossCard);
			}
			return _rate;
		}
		public RandStrPack _dropList = new RandStrPack();
		public Data_Loot_Ex(Json_Loot_ex jsonLoot) {
			_id = jsonLoot._type;
			_type = Ex.toEnum<LootExType>(_id);
			_rate = jsonLoot._rate;
			string[] dlArr = jsonLoot._dropList.Split(',');
			_dropList._valList = new RandValStr[dlArr.Length];
			for (int i = 0; i < dlArr.Length; i++) {
				string[] val = dlArr[i].Trim().Split(' ');
				string str = val.getVal(0,"");
				// Index 1 of each pair is the weight, with 1 passed to getVal as the fallback.
				int rate = val.getVal(1, 1);
				_dropList._valList[i] = new RandValStr() {
					_val = str,
					_rate = rate
				};
			}		
		}

	}
}
