/*
 * Checks configured items against their maximum counts by reporting each current count and its
 * limit to Ex_CheatCheck. Subclasses change where counts are read from by overriding getItemNum,
 * and a return of -1 means "not readable here", which skips the item. legalAddSource handles one
 * permitted gain: it reports the item, hands the new total to the caller and logs where the gain
 * came from.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CommonCode;

namespace JalmeDex
{
    public class Checker_Base : MonoBehaviour
    {
        [SerializeField]
        protected checkItemData[] _checkItems;

        /// <summary>
        /// This list is built from _checkItems on first use. reset clears the built flag so the
        /// list is rebuilt from the current array on the next legalAddSource.
        /// </summary>
        protected List<string> itemNames = new List<string>();
        bool hasInit = false;

        void init() {
            if (hasInit) {
                return;
            }
            hasInit = true;
            itemNames.Clear();
            foreach (var item in _checkItems) {
                itemNames.Add(item._itemName);
            }
        }

        public void reset() {
            hasInit = false;
        }

        /// <summary>
        /// Only names listed in _checkItems are handled. The count reported is the count before the
        /// gain. For example, a current count of 5 and a Count of 3 report 5 and call onOk with 8.
        /// </summary>
        public void legalAddSource(string itemName, int Count, string getPlace = "", Action<int> onOk = null) {
            init();

            if (itemNames.Contains(itemName)) {
                var checkItem = _checkItems.find((item) => { return item._itemName == itemName; });
                if (checkItem == null) {
                    return;
                }

                int curCount = getItemNum(itemName);
                
                if (curCount == -1) {
                    return;
                }

                Ex_CheatCheck.Inst.SetCheckData(curCount, checkItem._maxCount, itemName, "item_"+itemName);
                onOk?.Invoke(curCount + Count);

                Ex_DataNetOp.SendMergeLog(DataNet.LogTag.Data, "额外资源", 
                    $"{itemName} => {getPlace}_{Count}");
            }
        }

        public void checkItems(){
            for (int index = 0; index < _checkItems.Length; index++)
            {
                var checkItem = _checkItems[index];
                if(getItemNum(checkItem._itemName) == -1)
                    continue;
                // getItemNum is called a second time here, so the reported count is read fresh
                // after the -1 test.
                Ex_CheatCheck.Inst.SetCheckData(getItemNum(checkItem._itemName), checkItem._maxCount, checkItem._itemName, "item_"+checkItem._itemName);
            }
        }
        

        public virtual int getItemNum(string itemName) {
            return Game_SaveLoad.getItemNumInAnyGroup(itemName);
        }
    }

    /// <summary>
    /// Maps fixed season 6 item names to their counters. Any other name returns -1, so checkItems
    /// skips it and legalAddSource does nothing with it.
    /// </summary>
    public class Checker_S6 : Checker_Base
    {
        public override int getItemNum(string itemName)
        {
            if (itemName == "s6_hoe")
            {
                return (int)Season6.S6Data.Data.rwHole;
            }
            else if (itemName == "s6_ore1")
            {
                return Season6.S6Data.Data.GetOreCount(Season6.S6OreType.Ore1);
            }
            else if (itemName == "s6_ore2")
            {
                return Season6.S6Data.Data.GetOreCount(Season6.S6OreType.Ore2);
            }
            else if (itemName == "s6_ore3")
            {
                return Season6.S6Data.Data.GetOreCount(Season6.S6OreType.Ore3);
            }
            else if (itemName == "s6_ore4")
            {
                return Season6.S6Data.Data.GetOreCount(Season6.S6OreType.Ore4);
            }
            else if (itemName == "s6_drillBit")
            {
                return (int)Season6.S6Data.Data.rwDrillBit;
            }
            else if (itemName == "s6_bomb")
            {
                return (int)Season6.S6Data.Data.rwBomb;
            }
            else if (itemName == "s6_sweepCard")
            {
                return (int)Season6.S6Data.Data.rwSweepCount;
            }

            return -1;
        }
    }
}
