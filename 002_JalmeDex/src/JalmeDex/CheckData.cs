/*
 * Two serializable data holders that pair a check type or an item name with a maximum count.
 */
using System;

namespace JalmeDex
{
	[Serializable]
	public class CheckData
	{
		public eCheckType _type;

		public int _maxCount;
	}

	[Serializable]
	public class checkItemData
	{
		public string _itemName;

		public int _maxCount;
	}
}
