/*
 * Holds shared, serializable map state: the map layout, mark and look points, each member's battle
 * points, and a finish progress for each point, keyed by the point's global index as a string.
 */
using System;
using System.Collections.Generic;

namespace Season4
{

    [Serializable]
    public class MarkDataEnttiy
    {
        public List<int> markPoints = new List<int>();
        public List<int> lookPoints = new List<int>();
    }

    [Serializable]
    public class S4GlobalDataEntity
    {
        public bool mapFinish = false;

        public float GetFinishProgress(int gpIndex)
        {
            // The index is turned into its string key, so index 7 reads key "7". A missing key
            // gives 0.
            float value = 0;
            if(posBattleData.TryGetValue(gpIndex.ToString(),out value))
            {
                return value;
            }
            return 0;
        }

        // 地图id
        public MapData mapData = new MapData();
        public MarkDataEnttiy markData = new MarkDataEnttiy();
        public List<S4MemberBattleDataEntity> mermberBattles = new List<S4MemberBattleDataEntity>();
        public Dictionary<string, float> posBattleData = new Dictionary<string, float>();

    }
}
