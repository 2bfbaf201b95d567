/*
 * Holds the tunable box settings: the damage share that costs a box, the fine-rate values used
 * when boxes are opened, and per-floor entries that are looked up by floor number.
 */
using System.Collections.Generic;

namespace SBox
{

    [System.Serializable]
    public class SBoxConfigData
    {
        [UnityEngine.Header("受到伤害20%，减一个宝箱.如果小于等于0，则不检测")]
        public float hurtHPRate;
        /// 宝箱的基本精品率
        [UnityEngine.Header("宝箱基础精品率")]
        public float baseFineRate = 0.1f;
        [UnityEngine.Header("按开宝箱的数量，提升的精品率")]
        public float[] fineRateUps = new float[] { 0.1f, 0.2f, 0.3f };

        /// <summary>
        /// 100-199  检查是不是要开一次宝箱， 30%的概率出1到2个， 如果出了，看随机数分配到3种宝箱
        /// 200+ 爆出宝箱，如果小于1个宝箱则加1， 之后300%概率出一个宝箱
        /// </summary>
        public List<SBoxFloorConfigData> floors = new List<SBoxFloorConfigData>();

        /// 获取楼层配置数据
        public SBoxFloorConfigData GetFloor(int floor)
        {
            // Scans from the last entry back, so entries must be sorted by ascending floor; with
            // entries at 100 and 200, floor 150 returns the 100 entry, and a floor below the first
            // entry returns null.
            for (int i = floors.Count - 1; i >= 0; i--)
            {
                if (floor >= floors[i].floor)
                {
                    return floors[i];
                }
            }
            return null;
        }

        /// 获取问APP开宝箱后精品概率
        public float GetRewardFineRate(int boxCount)
        {
            if (boxCount <= 0)
            {
                return this.baseFineRate;
            }
            float eachRate = this.baseFineRate;
            int index = boxCount - 1;
            // Clamps to the last bonus; with the defaults, 2 boxes give 0.1 + 0.2 = 0.3, and 5
            // boxes clamp to index 2 for 0.1 + 0.3 = 0.4.
            if (index >= this.fineRateUps.Length)
            {
                index = this.fineRateUps.Length - 1;
            }
            return eachRate + this.fineRateUps[index];
        }
    }

}
