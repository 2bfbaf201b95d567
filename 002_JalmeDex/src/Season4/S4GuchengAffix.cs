/*
 * While the map is generated, turns every tower in the area into the Debuff tower type, except in
 * area index 0.
 */
using UnityEngine;
using JalmeDex;
namespace Season4
{
    /// <summary>
    /// 孤城寡：识破塔楼陷阱 敌人侦测器  生成后所有塔楼全为（敌人侦测器）【首区除外】
    /// </summary>
    public class S4GuchengAffix : AS4NodeAffix
    {
        public override bool NeedCreateMapData()
        {
            return true;
        }
        public override void OnCreateMapData(MapData mapData, int areaIndex)
        {
            // Area 0 keeps its generated tower types.
            if (areaIndex == 0)
                return;

            var area = mapData.areas[areaIndex];
            foreach (var point in area.points)
            {
                // Only towerType changes; point types and statuses stay as generated.
                if (point.type == MapPointType.Tower)
                    point.towerType = TowerType.Debuff;
            }
        }
    }
}
