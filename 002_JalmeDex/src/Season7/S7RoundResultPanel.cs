/*
 * Fills one side of the round result: title, star bar, rank, level, score and rank-change hints
 * for one gang. Show stores the battle, gang, both ranks and the result type, then calls Refresh.
 * A panel for another gang shows placeholder level and score, hides every hint and fetches the
 * real values by id. A panel for the local gang shows the points gained, compares the new rank
 * with the rank saved for this battle, shows level and score from local data, then also fetches
 * them from the server.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DataNet;
namespace Season7
{
    /// <summary>
    /// 回合结算面板
    /// </summary>
    public class S7RoundResultPanel : MonoBehaviour
    {
        public Text titleTxt;
        public S7CampBar colorStarShow;
        public S7CampBar grayStarShow;
        public Text lvTxt;
        public Text rankTxt;
        public Text scoreTxt;
        public Text addScoreTxt;
        public GameObject rankUpTip;
        public GameObject rankDownTip;

        public GameObject rankChangeTieTip;
        public GameObject rankNoChangeTieTip;

        /// <summary>
        /// Turned on only for the local gang's panel here; the result canvas also turns it on for
        /// the front panel.
        /// </summary>
        public GameObject floatPanel;


        private GangBattleEntity _battleInfo;
        private int _gangId;
        private int _rank;
        private int _otherRank;
        private S7RoundResultType _resultType;

        public void SetTitle(string str)
        {
            titleTxt.text = str;
        }
        public void Show(GangBattleEntity battleInfo, int rank, int otherRank, int gandId, S7RoundResultType resultType)
        {
            this._resultType = resultType;
            this._gangId = gandId;
            this._rank = rank;
            this._otherRank = otherRank;
            this._battleInfo = battleInfo;
            gameObject.SetActive(true);
            Refresh();
        }

        /// <summary>
        /// Star count and gang name come from whichever side of the battle _gangId matches; any id
        /// other than oneGangId reads the second side.
        /// </summary>
        private void Refresh()
        {
            rankTxt.text = this._rank.ToString() ?? "";
            // The star total comes from the local member's bpStarTotal and is used for both gangs'
            // bars.
            var totalStarCount = GetTotalStarCount();
            int starCount;
            string gangName;
            if (_gangId == this._battleInfo.oneGangId)
            {
                starCount = this._battleInfo.oneStar;
                gangName = this._battleInfo.oneGangName;
            }
            else
            {
                starCount = this._battleInfo.twoStar;
                gangName = this._battleInfo.twoGangName;
            }


            S7CampBar starShow;
            // The gray bar is optional. When present, it is shown only for another gang's panel
            // when the type is Fail; every other case uses the color bar.
            if (this.grayStarShow != null)
            {
                if (this._gangId != S7Data.Data.gangInfo.gangId && this._resultType == S7RoundResultType.Fail)
                {
                    starShow = this.grayStarShow;
                    this.grayStarShow.gameObject.SetActive(true);
                    this.colorStarShow.gameObject.SetActive(false);
                }
                else
                {
                    starShow = this.colorStarShow;
                    this.grayStarShow.gameObject.SetActive(false);
                    this.colorStarShow.gameObject.SetActive(true);
                }
            }
            else
            {
                starShow = this.colorStarShow;
                starShow.gameObject.SetActive(true);
            }
            starShow.Show(gangName, starCount, totalStarCount);

            if (this._gangId != S7Data.Data.gangInfo.gangId)
            {
                this.lvTxt.text = "LV:0";
                this.scoreTxt.text = "0";
                // Level and score start at placeholders and are replaced when the server lookup
                // answers.
                this.StartCoroutine(this.LoadGangInfo(this._gangId));
                this.addScoreTxt.gameObject.SetActive(false);
                this.rankUpTip.SetActive(false);
                this.rankDownTip.SetActive(false);
                this.rankNoChangeTieTip.SetActive(false);
                this.rankChangeTieTip.SetActive(false);

                this.floatPanel.SetActive(false);
            }
            else
            {
                this.addScoreTxt.gameObject.SetActive(true);
                // Points label from the result type: Win +3, Fail +0, any other type, such as Tie,
                // +1.
                switch (_resultType)
                {
                    case S7RoundResultType.Win:
                        this.addScoreTxt.text = "+3";
                        break;
                    case S7RoundResultType.Fail:
                        this.addScoreTxt.text = "+0";
                        break;
                    default:
                        this.addScoreTxt.text = "+1";
                        break;
                }

                // Old rank saved under the battle id, defaulting to 9999 when missing. A lower
                // number counts as better: old 5 and new 3 show the up tip, old 3 and new 5 the
                // down tip, and a missing entry shows up for any rank below 9999.
                var oldR = S7Data.Data.self.oldRankMap.GetValue(_battleInfo.id.ToString() ?? "", 9999);
                if (oldR == this._rank)
                {
                    this.rankUpTip.SetActive(false);
                    this.rankDownTip.SetActive(false);
                }
                else if (oldR > this._rank)
                {
                    this.rankUpTip.SetActive(true);
                    this.rankDownTip.SetActive(false);
                }
                else
                {
                    this.rankUpTip.SetActive(false);
                    this.rankDownTip.SetActive(true);
                }


                // Tie hints appear only when both gangs hold the same rank: the no-change variant
                // if the local rank equals the old one, otherwise the changed variant.
                if (this._otherRank == this._rank)
                {
                    if (oldR == this._rank)
                    {
                        this.rankNoChangeTieTip.SetActive(true);
                        this.rankChangeTieTip.SetActive(false);
                    }
                    else
                    {
                        this.rankNoChangeTieTip.SetActive(false);
                        this.rankChangeTieTip.SetActive(true);
                    }

                }
                else
                {
                    this.rankNoChangeTieTip.SetActive(false);
                    this.rankChangeTieTip.SetActive(false);
                }

                this.floatPanel.SetActive(true);
                // Level is worked out from the gang's exp; only lv is used here.
                SingletonConfig<S7Config>.instance.data.CalGangLv(S7Data.Data.gangInfo.exp, out var lv, out var max, out var preLv, out var rate);
                this.lvTxt.text = "LV:" + lv.ToString();
                this.scoreTxt.text = S7Data.Data.gangInfo.gangScoring.ToString() ?? "";
                // Local values are shown at once, then refreshed from the server.
                this.StartCoroutine(this.LoadGangInfo(_gangId));
            }

        }

        /// <summary>
        /// Waits one frame, then looks the gang up by id. On success it sets level and score. On
        /// any failure except gangNotExists it starts itself again, so it keeps retrying one frame
        /// apart until it succeeds or the gang is reported missing.
        /// </summary>
        private IEnumerator LoadGangInfo(int gangId)
        {
            yield return null;
            GangNetDao.searchGangById(gangId, (info) =>
            {
                SingletonConfig<S7Config>.instance.data.CalGangLv(info.exp, out var lv, out var max, out var preLv, out var rate);
                this.lvTxt.text = "LV:" + lv.ToString();
                this.scoreTxt.text = info.gangScoring.ToString() ?? "";
            }
            , (code) =>
             {
                 if (code != (int)GangErrorEnum.gangNotExists)
                 {
                     this.StartCoroutine(this.LoadGangInfo(gangId));
                 }

             });
        }

        private int GetTotalStarCount()
        {
            return S7Data.Data.self.bpStarTotal;
        }
    }
}
