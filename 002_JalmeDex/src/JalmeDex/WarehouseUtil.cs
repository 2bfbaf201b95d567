/*
 * Keeps warehouse stacks in a display list ordered by each prefab's sort order, with insert and
 * remove helpers that return the affected index, plus a localized-name filter for search.
 * ItemsSortData holds two parallel lists of equal length, with order keys ascending.
 */
using System.Collections.Generic;
using CommonCode;


namespace JalmeDex
{
    public static class WarehouseUtil
    {
        public class ItemsSortData
        {
            public List<WarehouseSaveItemInfo> _itemData = new List<WarehouseSaveItemInfo>();
            public List<int> _itemOrder = new List<int>();
        }
        
        /// <summary>
        /// Builds the list by inserting stacks one at a time, so equal keys keep the input order.
        /// </summary>
        public static ItemsSortData WareHouseItemsSort(WarehouseSaveItemInfo[] items)
        {
            ItemsSortData res = new ItemsSortData();
            foreach (var info in items)
            {
                //在合适的位置插入排序
                WareHouseAddItemsSort(res, info);
            }

            return res;
        }

        /// <summary>
        /// 插入块order
        /// </summary>
        /// <param name="sortData"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static int WareHouseAddItemsSort(ItemsSortData sortData, WarehouseSaveItemInfo item)
        {
            string[] itemI = item._item.toItemData();
            Game_Item pfb = Game_Item.getPfb(itemI[0]);
            // Stacks whose prefab is unknown get int.MaxValue and sort to the end.
            int order = int.MaxValue;
            if (pfb != null)
            {
                order = pfb.getSortOrder(itemI.getVal(1,""));
            }

            //插入到合适的位置
            int index = sortData._itemOrder.Count;
            // Inserts before the first strictly greater key, so equal keys keep their arrival
            // order. Example: keys 1,3,3,5 and a new 3 give index 3, just before 5.
            for (int i = 0; i < sortData._itemOrder.Count; i++)
            {
                if (order < sortData._itemOrder[i])
                {
                    index = i;
                    break;
                }
            }
            
            sortData._itemOrder.Insert(index, order);
            sortData._itemData.Insert(index, item);
            return index;
        }

        /// <summary>
        /// 移除
        /// </summary>
        /// <param name="sortData"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static int WareHouseRemoveItemsSort(ItemsSortData sortData, WarehouseSaveItemInfo item)
        {
            // Finds the stack by reference; returns -1 and changes nothing when it is absent.
            int index = sortData._itemData.IndexOf(item);
            if (index >= 0)
            {
                sortData._itemData.Remove(item);
                // The order entry is removed at the same index, which keeps both lists aligned.
                sortData._itemOrder.RemoveAt(index);
            }

            return index;
        }

        /// <summary>
        /// 语言匹配
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="item"></param>
        /// <param name="cache">缓存文本信息，加速搜索过程</param>
        /// <returns></returns>
        public static bool FilterItemsMsg(string msg, Game_Item item, Dictionary<int, string> cache)
        {
            // Returns true when the item does not match msg or is null, and false when its
            // localized name contains msg.
            if (item == null)
            {
                return true;
            }

            string name = "";
            // Localized names are cached by item hash code, so each item is localized once per
            // cache.
            int hashKey =  item.GetHashCode();
            if (!cache.ContainsKey(hashKey))
            {
                name = item.rGameName.local();
                cache.Add(hashKey, name);
            }
            else
            {
                name = cache[hashKey];
            }

            // Ordinal, case-sensitive search; an empty msg is found at index 0, so every non-null
            // item matches.
            if (name.IndexOf(msg, System.StringComparison.Ordinal) < 0)
            {
                return true;
            }

            return false;
        }
    }
}
