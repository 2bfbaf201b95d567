/*
 * Keeps a boolean buy status for each in-app purchase id in the limited-time pack event. The
 * statuses sit in a JSON table under this activity's save key and the buyStatus sub-key.
 * GetLimitIapBuyStatus reads one entry, and SetLimitIapBuyStatus rewrites the whole table with one
 * entry changed.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 限时礼包活动
    /// </summary>
    [System.Serializable]
    public partial class Game_ActivityLimitIap: Game_Activity
    {
        [HideInInspector]
        public string _keyBuyStatus = "buyStatus"; //购买状态

        public Game_ActivityLimitIap()
        {
            _saveKey = "_key_LimitIap";
        }
        public bool GetLimitIapBuyStatus(string iapId)
        {
            var activityData = Game_SaveLoad.GetActivitiesData(_saveKey, _keyBuyStatus, string.Empty);
            var hashTable = GetHash(activityData);

            // An id with no stored entry reports true, and keeps doing so until
            // SetLimitIapBuyStatus writes a value for it.
            if (!hashTable.ContainsKey(iapId))
            {
                return true;
            }
            else
            {
                return (bool)(hashTable[iapId]);
            }
        }

        public void SetLimitIapBuyStatus(string iapId, bool status)
        {
            var activityData = Game_SaveLoad.GetActivitiesData(_saveKey, _keyBuyStatus, string.Empty);
            var hashTable = GetHash(activityData);

            hashTable[iapId] = status;
            Game_SaveLoad.SetActivitiesData(_saveKey, _keyBuyStatus, JsonRW.saveStr(hashTable));
        }
    }
}
