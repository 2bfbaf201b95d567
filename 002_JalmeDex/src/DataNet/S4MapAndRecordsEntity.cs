/*
 * A club personal map record. Init turns the raw battleData and mapData JSON strings into the
 * battle and map objects.
 */
using UnityEngine;

namespace DataNet
{
    /// <summary>
    /// 联盟个人地图对象
    /// </summary>
    [System.Serializable]
    public class S4MapAndRecordsEntity
    {
        public S4MapDataEntity map = new S4MapDataEntity();
        public S4BattleEntity battle = new S4BattleEntity();
        public string mapData;
        public int clubId;
        public string battleData;
        /// <summary>
        /// Each part is parsed only when its string is non-empty. An empty string leaves the
        /// default objects from the field initializers in place. Battle JSON is read through the
        /// string-keyed twin and then converted.
        /// </summary>
        public void Init()
        {
            if (!string.IsNullOrEmpty(battleData))
            {
                Debug.Log(battleData);
                var temp = JsonFx.Json.JsonReader.Deserialize<S4TempBattleEntity>(battleData);
                this.battle = temp.Create();
            }
            if (!string.IsNullOrEmpty(mapData))
            {
                this.map = JsonFx.Json.JsonReader.Deserialize<S4MapDataEntity>(this.mapData);
            }
        }
    }
}
