/*
 * Looks up experience values for item upgrade and smelting by quality and level, and for rune
 * upgrade and smelting by level from either a normal or a forced table. Each lookup turns the
 * 1-based level into an index and keeps that index within the table.
 */
using CommonCode;
using System;
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// 道具升级表，按照品质取表
	/// 因为有星星后无法简单加等级，需要去的经验显示，最终经验修改是根据星星的等级来加成
	/// </summary>
	[Serializable]
	public class Vals_ItemUpgrade
	{
		[Serializable]
		public class dataList
		{
			public int[] _data;
		}

		public dataList[] _itemUpgradeExps;
		public dataList[] _itemSmeltExps;

		public int[] _runeUpgradeExp;
		public int[] _runeSmeltExp;

		public int[] _runeforcedUpgradeExp;
		public int[] _runeforcedSmeltExp;

		private int checkQua;
		private int[] checkExps;

		/// <summary>
		/// The quality's enum value picks a row, or the last row when out of range; for example,
		/// with 3 rows a quality of value 5 uses row 2. Level 1 reads index 0, and levels past the
		/// end read the last value.
		/// </summary>
		private int getExp(dataList[] checkList, eItemQuality qua, int lv)
		{
			checkQua = (int)qua;
			if (checkList.Length > checkQua)
			{
				checkExps = checkList[checkQua]._data;
			}
			else
			{
				checkExps = checkList[checkList.Length - 1]._data;
			}

			--lv;
			lv = Ex.max(lv, 0);
			if (lv < checkExps.Length)
			{
				return checkExps[lv];
			}
			return checkExps[checkExps.Length - 1];
		}

		public int getUpdateExp(eItemQuality qua, int lv)
		{
			return getExp(_itemUpgradeExps, qua, lv);
		}

		public int getSmeltExp(eItemQuality qua, int lv)
		{
			return getExp(_itemSmeltExps, qua, lv);
		}

		public int getRuneUpgradeExp(int lv, bool isForced)
		{
			--lv;
			lv = !isForced ? Mathf.Clamp(lv, 0, _runeUpgradeExp.Length - 1) : Mathf.Clamp(lv, 0, _runeforcedUpgradeExp.Length - 1);
			if (!isForced)
				return _runeUpgradeExp[lv];
			else
				return _runeforcedUpgradeExp[lv];
		}

		public int getRuneSmeltExp(int lv, bool isForced)
		{
			--lv;
			lv = !isForced ? Mathf.Clamp(lv, 0, _runeSmeltExp.Length - 1) : Mathf.Clamp(lv, 0, _runeforcedSmeltExp.Length - 1);
			if (!isForced)
				return _runeSmeltExp[lv];
			else
				return _runeforcedSmeltExp[lv];
		}
	}

}
