/*
 * Sizes a progress bar over six equal segments, using which shop buffs are unlocked and how far
 * the current map area is finished. All of this runs when the bar is enabled, and only with a club
 * during a battle.
 */
using CommonCode;
using UnityEngine;
namespace Season4
{
    public class S4ShopBuffBar : MonoBehaviour
    {
        public RectTransform barRt;
        public float maxWidth = 1470;
        public S4ShopBuffPoint[] buffs = new S4ShopBuffPoint[6];
        public GameObject effectRoot;
        private void OnEnable()
        {
            if(!Season4Data.Data.HasClub()||!Season4Data.Data.IsInBattle())
            {
                return;
            }            
            // lv ends as the highest unlocked index, not a count, because the loop keeps
            // overwriting it.
            int lv = -1;
            for (int i = 0; i < buffs.Length; i++)
            {
                var p = buffs[i];
                p.Show(i);
                if(p.isUnLock)
                    lv = i;
            }
            // Unlocked levels 0, 2 and 4 fill to 1, 3 and 5 sixths. Levels -1, 1 and 3 fill to 0,
            // 2 and 4 sixths, plus one sixth scaled by how far area 0, 1 or 2 is finished. Level 5
            // or above fills the bar. For example, lv 1 with area 1 half done gives 2/6 + 0.5/6 ≈
            // 0.417, a width of about 612 out of 1470.
            float beishu = 0;
            float bss = 0.16666667f;
            if (lv == -1)
            {
                var area = Season4Data.Data.global.mapData.areas[0];
                beishu = GetFinishP(area) * bss;
            }
            else if(lv == 0)
            {
                beishu =bss;
            }
            else if(lv==1)
            {
                var area = Season4Data.Data.global.mapData.areas[1];
                beishu = GetFinishP(area) * bss + bss * 2;
            }
            else if (lv == 2)
            {
                beishu = bss * 3;
            }
            else if (lv == 3)
            {
                var area = Season4Data.Data.global.mapData.areas[2];
                beishu = GetFinishP(area) * bss +bss*4;
            }
            else if (lv == 4)
            {
                beishu = bss * 5;
            }
            else
            {
                beishu = 1;
            }
            var size = barRt.sizeDelta;
            size.x = maxWidth * beishu;
            barRt.sizeDelta = size;
            // The effect stays on until the bar is full.
            effectRoot.SetActive(beishu<1);
        }
        /// <summary>
        /// An area counts as finished when its end point is occupied, or when its occupied points
        /// reach initPathCount / 2 (integer division, 3 for the default 7). Otherwise the result is
        /// the occupied share, so 2 of 3 gives 0.667.
        /// </summary>
        float GetFinishP(MapAreaData area)
        {            
            int maxC = SingletonConfig<Season4Config>.instance.mapBuildSet.initPathCount/2;
            if (area.points[area.endP].status==MapPointStatus.Occupied)
            {
                return 1;
            }
            int count = 0;
            foreach (var p in area.points)
            {
                if(p.status==MapPointStatus.Occupied)
                {
                    count++;
                    if (count>= maxC)
                        return 1;
                }
            }
            return count/(maxC+0f);
        }
    }
}
