using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// Season honor (badge) rewards: a badge level reached but not yet claimed opens the reward box,
    /// one season after another.
    /// </summary>
    public class Ui_SeasonHonor : Ui_Generic
    {
        /// <summary>
        /// Shows the reward box for each season from season 4 on whose badge level is above 0 and
        /// not claimed, waiting for each box to be confirmed or closed.
        /// </summary>
        public static IEnumerator checkSeasonHonorReward()
        {
            var vals = Vals_HonorAward.Inst;
            if (vals == null || vals.ui_HonorRewardBox == null)
            {
                yield break;
            }
            for (int season = 4; season <= Game_AccountSaveLoad.nowSeason; season++)
            {
                SeasonBadgeDatas badge = Game_AccountSaveLoad.GetSeasonBadgeLevel(season);
                if (badge == null || badge._getlevel <= 0 || badge._isTake != 0 || vals.GetData(season) == null)
                {
                    continue;
                }
                GameObject pfb = vals.ui_HonorRewardBox.loaded;
                if (pfb == null)
                {
                    yield break;
                }
                bool waiting = true;
                var box = Glb.glbInst(pfb).GetComponent<Ui_HonorRewardBox>();
                box.Show(season, badge._getlevel, () => waiting = false, () => waiting = false);
                while (waiting && box != null)
                {
                    yield return null;
                }
            }
        }
    }
}
