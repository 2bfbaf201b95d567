/*
 * Shows the outcome of one gang battle round. Show stores the battle and the close callback, hides
 * the visuals and starts LoadRank, which fetches the rank of the first gang and then of the
 * second, one after the other. If both succeed, Refresh judges the result from the local gang's
 * side, fills both panels, brings the local gang's panel to the front, runs the loss screen effect
 * or the win bookkeeping, and saves. Hide stops the effect, reports whether loading succeeded and
 * destroys the canvas, so each instance is used for one Show.
 */
using DataNet;
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Season2;
namespace Season7
{
    /// <summary>
    /// 展示一轮战斗结果
    /// </summary>
    [Season2.Path("Canvas_S7/S7RoundResultCanvas", true, true)]
    public class S7RoundResultCanvas : AS7ComCanvas<S7RoundResultCanvas>
    {
        public GameObject root;
        /// <summary>
        /// Canvas sortingOrder values: the panel showing the local gang gets frontOrder, the other
        /// gets backOrder, so with 240 and 230 the local gang is drawn on top.
        /// </summary>
        public int frontOrder = 240;
        public int backOrder = 230;
        public Vector3 frontPos;
        public Vector3 backPos;
        public S7RoundResultPanel winPanel;
        public S7RoundResultPanel failPanel;

        private GangBattleEntity _battleInfo;
        private Action<bool> _onHide;
        /// <summary>
        /// Rank placeholders of 999 remain if a rank reply never sets them.
        /// </summary>
        private int _oneGangRank = 999;
        private int _towGangRank = 999;
        private bool _success;
        private DG.Tweening.Tweener _tween;

        public void Show(GangBattleEntity battleInfo, Action<bool> onHide)
        {
            _success = false;
            _onHide = onHide;
            _battleInfo = battleInfo;
            gameObject.SetActive(true);
            // Visuals stay hidden until both ranks are loaded; Refresh turns root on.
            root.SetActive(false);

            StartCoroutine(LoadRank());
        }

        private IEnumerator LoadRank()
        {
            // -1 means no reply yet; the callback overwrites it with the server code, which ends
            // the polling loop.
            var tempCode = -1;
            GangNetDao.getGangFightRankByGangId(this._battleInfo.oneGangId, (code, info) =>
            {
                tempCode = code;
                if (code == 0)
                {
                    this._oneGangRank = info.rankNum;
                }
                else
                {
                    Debug.Log("拉取公会" + this._battleInfo.oneGangId.ToString() + "排名失败:" + code.ToString());
                }
            });
            // Polls once per frame until the rank callback has run.
            while (tempCode == -1)
            {
                yield return null;
            }
            // The second gang's rank is only requested after the first succeeded; otherwise
            // tempCode keeps the failure code and the canvas closes.
            if (tempCode == 0)
            {
                tempCode = -1;
                GangNetDao.getGangFightRankByGangId(this._battleInfo.twoGangId, (code, info) =>
                {
                    tempCode = code;
                    if (code == 0)
                    {
                        this._towGangRank = info.rankNum;
                    }
                    else
                    {
                        Debug.Log("拉取公会" + this._battleInfo.twoGangId.ToString() + "排名失败:" + code.ToString());
                    }
                });
                while (tempCode == -1)
                {
                    yield return null;
                }

            }
            // After one more frame, this != null uses Unity's destroyed-object check, so nothing
            // runs on a canvas destroyed while waiting.
            yield return null;
            if (this != null)
            {
                if (tempCode == 0)
                {
                    this._success = true;
                    Refresh();
                }
                else
                {
                    // A failed rank load closes the canvas and reports false to the callback.
                    this._success = false;
                    this.Hide();
                }

            }

        }

        private void Refresh()
        {
            this.root.SetActive(true);
            var selfGId = S7Data.Data.gangInfo.gangId;
            S7RoundResultPanel win;
            S7RoundResultPanel fail;
            S7RoundResultType type;
            // The local gang may be gang one or gang two. Each branch puts the local gang's data
            // in the panel that becomes the front one. Example: local gang is one with 2 stars
            // against 3, so failPanel shows gang one, win refers to failPanel and type is Fail.
            // Both panels receive the same type, judged from the local side.
            if (selfGId == this._battleInfo.oneGangId)
            {
                if (this._battleInfo.oneStar == this._battleInfo.twoStar)
                {
                    // On a tie both panels get the draw title; otherwise winPanel always gets the
                    // win title and failPanel the fail title, whichever gang each shows.
                    this.winPanel.SetTitle(CommonCode.Ex.local("s7_draw_title"));
                    this.failPanel.SetTitle(CommonCode.Ex.local("s7_draw_title"));
                    winPanel.Show(this._battleInfo, this._oneGangRank, _towGangRank, this._battleInfo.oneGangId, S7RoundResultType.Tie);
                    failPanel.Show(this._battleInfo, this._towGangRank, _oneGangRank, this._battleInfo.twoGangId, S7RoundResultType.Tie);
                    win = winPanel;
                    fail = failPanel;
                    type = S7RoundResultType.Tie;
                }
                else if (this._battleInfo.oneStar < this._battleInfo.twoStar)
                {
                    this.winPanel.SetTitle(CommonCode.Ex.local("s7_win_title"));
                    this.failPanel.SetTitle(CommonCode.Ex.local("s7_fail_title"));
                    failPanel.Show(this._battleInfo, this._oneGangRank, _towGangRank, this._battleInfo.oneGangId, S7RoundResultType.Fail);
                    winPanel.Show(this._battleInfo, this._towGangRank, _oneGangRank, this._battleInfo.twoGangId, S7RoundResultType.Fail);
                    win = failPanel;
                    fail = winPanel;
                    type = S7RoundResultType.Fail;
                }
                else
                {
                    this.winPanel.SetTitle(CommonCode.Ex.local("s7_win_title"));
                    this.failPanel.SetTitle(CommonCode.Ex.local("s7_fail_title"));
                    winPanel.Show(this._battleInfo, this._oneGangRank, _towGangRank, this._battleInfo.oneGangId, S7RoundResultType.Win);
                    failPanel.Show(this._battleInfo, this._towGangRank, _oneGangRank, this._battleInfo.twoGangId, S7RoundResultType.Win);
                    win = winPanel;
                    fail = failPanel;
                    type = S7RoundResultType.Win;
                }
            }
            else
            {
                // Local gang is gang two here, so the star comparisons read the other way: gang
                // one having more stars means the local gang lost.
                if (this._battleInfo.oneStar == this._battleInfo.twoStar)
                {
                    this.winPanel.SetTitle(CommonCode.Ex.local("s7_draw_title"));
                    this.failPanel.SetTitle(CommonCode.Ex.local("s7_draw_title"));
                    winPanel.Show(this._battleInfo, this._towGangRank, _oneGangRank, this._battleInfo.twoGangId, S7RoundResultType.Tie);
                    failPanel.Show(this._battleInfo, this._oneGangRank, _towGangRank, this._battleInfo.oneGangId, S7RoundResultType.Tie);
                    win = winPanel;
                    fail = failPanel;
                    type = S7RoundResultType.Tie;
                }
                else if (this._battleInfo.oneStar > this._battleInfo.twoStar)
                {
                    this.winPanel.SetTitle(CommonCode.Ex.local("s7_win_title"));
                    this.failPanel.SetTitle(CommonCode.Ex.local("s7_fail_title"));
                    winPanel.Show(this._battleInfo, this._oneGangRank, _towGangRank, this._battleInfo.oneGangId, S7RoundResultType.Fail);
                    failPanel.Show(this._battleInfo, this._towGangRank, _oneGangRank, this._battleInfo.twoGangId, S7RoundResultType.Fail);
                    win = failPanel;
                    fail = winPanel;
                    type = S7RoundResultType.Fail;
                }
                else
                {
                    this.winPanel.SetTitle(CommonCode.Ex.local("s7_win_title"));
                    this.failPanel.SetTitle(CommonCode.Ex.local("s7_fail_title"));
                    failPanel.Show(this._battleInfo, this._oneGangRank, _towGangRank, this._battleInfo.oneGangId, S7RoundResultType.Win);
                    winPanel.Show(this._battleInfo, this._towGangRank, _oneGangRank, this._battleInfo.twoGangId, S7RoundResultType.Win);
                    win = winPanel;
                    fail = failPanel;
                    type = S7RoundResultType.Win;
                }
            }

            // Here win and fail mean the front and back panel, not the winner and loser; only the
            // front panel gets its floatPanel turned on.
            win.GetComponent<Canvas>().sortingOrder = frontOrder;
            fail.GetComponent<Canvas>().sortingOrder = backOrder;
            win.floatPanel.SetActive(true);
            win.transform.localPosition = this.frontPos;
            fail.transform.localPosition = this.backPos;
            if (type == S7RoundResultType.Fail)
            {
                // Loss effect: the tween runs 0 to 1 over 1.5 s with InCirc easing and lerps the
                // Hsb screen effect from (0,1,1) to (0,0,1), so at val 0.5 it passes (0,0.5,1)
                // before easing. The getter always returns 0, so it always starts from the first
                // value.
                Vector3 startHsb = new Vector3(0, 1f, 1);
                Vector3 _colorHsb = new Vector3(0, 0f, 1);
                this._tween = DG.Tweening.DOTween.To(() =>
                {
                    return 0f;
                },
                val =>
                {
                    // The camera manager may be gone while the tween is still running, so each
                    // update checks hasInst first.
                    if (CommonCode.Glb<JalmeDex.Game_CamMgr>.hasInst == false) { return; }
                    Vector3 hsb = Vector3.Lerp(startHsb, _colorHsb, val);
                    CommonCode.Glb<JalmeDex.Game_CamMgr>.Inst.screenEffect("Hsb", hsb.x, hsb.y, hsb.z);
                },
                 1, 1.5f).SetEase(DG.Tweening.Ease.InCirc).UseCustomTimeScale(); ;
            }else if(type == S7RoundResultType.Win)
            {
                // The win counter and the s7challengeVictory task event only count when the local
                // member joined an attack in this battle.
                if(S7Data.Data.self.HasJoinAttackByBattleId(selfGId, _battleInfo.id))
                {
                    S7Data.Data.self.attackGangWin += 1;
                    Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.s7challengeVictory, 0);
                }
            }
            // Both saves run whatever the result, after any counter change above.
            S7Dao.Save(false);
            JalmeDex.Game_SaveLoad.save(true, null, null);
        }

        public override void Hide()
        {
            // The tween is killed before the screen effect is turned off, so no tween update can
            // turn the effect back on.
            if (this._tween != null)
            {
                this._tween.Kill();
                this._tween = null;
            }
            CommonCode.Glb<JalmeDex.Game_CamMgr>.Inst.screenEffectOff();
            // Reports true only if Refresh ran; then the object is destroyed, so a new canvas is
            // needed for the next result.
            this._onHide?.Invoke(_success);
            UnityEngine.Object.Destroy(this.gameObject);
        }
    }
}
