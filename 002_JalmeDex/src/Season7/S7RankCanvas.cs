/*
 * Lists gang ranking rows and the player's victory, failure and tie counts. Show draws from the
 * cached S7Data rank list at once and asks S7Dao to reload; when the reload reports new data the
 * list is rebuilt, and codes 10005 or 10003 close the ranking and battle screens and return to the
 * S7 canvas. Each refresh destroys the previous row items and clones the hidden template.
 */
using CommonCode;
using DataNet;
using Season2;
using JalmeDex;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace Season7
{
    [Path("Canvas_S7/S7RankCanvas", true, true)]
    public class S7RankCanvas : AS7ComCanvas<S7RankCanvas>
    {
        public S7RankItem itemPre;
        public ScrollRect scoll;
        public Text recordTxt;

        List<S7RankItem> _nowList = new List<S7RankItem>();
        System.Action _onHide;
        protected override void Start()
        {
            base.Start();
            // The template stays hidden; rows are clones placed under its parent.
            itemPre.gameObject.SetActive(false);
        }

        public override void Hide()
        {
            base.Hide();
            _onHide?.Invoke();
        }

        public void Show(System.Action onHide)
        {
            _onHide = onHide;
            base.Show();
            Reload();
            Refresh();
        }

        public override void Show()
        {
            // Clears any callback from an earlier Show(onHide) so Hide does not call it.
            _onHide = null;
            base.Show();
            Reload();
            Refresh();
        }

        void Refresh()
        {
            foreach (var item in _nowList) {
                Destroy(item.gameObject);
            }
            _nowList.Clear();

            // Rows share a rank while scores are equal: rankIndex moves to i + 1 only when a score
            // drops below the lowest so far. Scores 100, 100, 90 give ranks 1, 1, 3.
            var minScore = int.MaxValue;
            var rankIndex = 0;
            if (S7Data.Data.rankListData != null && S7Data.Data.rankListData.rows != null)
            {
                for (int i = 0; i < S7Data.Data.rankListData.rows.Count; i++)
                {
                    var info = S7Data.Data.rankListData.rows[i];
                    if (info.scoring < minScore) {
                        minScore = info.scoring;
                        rankIndex = i + 1;
                    }
                    var item = Instantiate(itemPre, itemPre.transform.parent);
                    item.Show(rankIndex, info);
                    item.gameObject.SetActive(true);
                    _nowList.Add(item);
                }
            }
            // Scrolls back to the top.
            scoll.verticalNormalizedPosition = 1;
            RefreshRecordShow();
        }

        void RefreshRecordShow()
        { 
            var str = Ex.local("s7_gang_battleRecord");
            if (S7Data.Data.rankListData != null && S7Data.Data.rankListData.myRank != null)
            {
                var rankInfo = S7Data.Data.rankListData.myRank;
                // The localized text takes three placeholders in the order victories, failures,
                // ties; with no own rank all three are 0.
                str = string.Format(str, rankInfo.victorNum, rankInfo.failNum, rankInfo.tieNum);
            }
            else
            {
                str = string.Format(str, 0, 0, 0);
            }
            var title = Ex.local("s7_label_battleRecord");
            recordTxt.text = title + ":" + str;
        }

        void Reload()
        {
            S7Dao.LoadRankList(new System.Action<int, bool>((code, reload) => {
                if (code == 0 && reload)
                {
                    // The answer can arrive after the canvas was destroyed or hidden, so it
                    // redraws only when still alive and active.
                    if (this != null && gameObject.activeInHierarchy)
                    {
                        Refresh();
                    }
                }
                else if (code == 10005 || code == 10003)
                {
                    Debug.Log("公会信息为空:" + code);
                    Hide();
                    S7BattleDayCanvas.HideIfNotNull();
                    S7ReadyDayCanvas.HideIfNotNull();
                    S7Canvas.instance.Show(-1);
                }
            }));
        }

        public void UI_OnInfoBttClick()
        {
            Season2.AComCanvas<S7RankRewardViewCanvas>.instance.Show();
        }
    }
}
