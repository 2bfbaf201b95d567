/*
 * Shows the result panel after a boss fight and uploads the reached level for rewards. Show nearly
 * stops time, stores the boss level, boss info and end callback, and opens the uploading view with
 * the coin and rank-coin rewards for that level. BtnUploadingScore checks the level, the current
 * type's time window and the daily count, then sends the rank coin through SWBattleManager. On a
 * zero result it updates the saved records and coins and switches to the over view, whose
 * coroutine counts the rewards up. BtnHideOverView flies the coins in _coinList to the coin
 * counter and calls ui_destroy, which runs the end callback, restores time scale 1 and releases
 * the canvas. _isUploading, _isQuit and _isQuiting guard these steps against repeated or late
 * presses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using DG.Tweening;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace SeasonWildpark {
    [Season2.Path("ui/SWAwardCanvas", true, true)]
    public class SWAwardCanvas : Season2.AComCanvas<SWAwardCanvas> {
        [SerializeField]
        GameObject _overView;
        [SerializeField]
        GameObject _uploadingView;
        [SerializeField]
        Text _textTitle;
        [SerializeField]
        Text _textCoinCount;
        [SerializeField]
        Text _textRankCoinCount;
        [SerializeField]
        Text _textSendCount;
        [SerializeField]
        Text _textCurCoinCount;
        [SerializeField]
        RectTransform _coinItem;
        [SerializeField]
        RefGameObject _fxFlyBomm;
        [SerializeField]
        GameObject _btnSendClose;
        [SerializeField]
        RectTransform _coinRect;

        [Header("uploadingView")]
        [SerializeField]
        Text _textUploadingScore;
        [SerializeField]
        Text _textUploadingCoin;
        [SerializeField]
        Text _textUploadingRankCoin;
        [SerializeField]
        Text _textUploadingSendCount;

        /// <summary>
        /// Coin icons that BtnHideOverView sends flying; FlySeasonCoin removes each one from this
        /// list when its tween completes.
        /// </summary>
        List<RectTransform> _coinList = new List<RectTransform>();
        /// <summary>
        /// Zero-based level reached. It is displayed as LV.{_bossLv + 1} and used as the key for
        /// reward lookups; 0 blocks the upload.
        /// </summary>
        int _bossLv;
        SWBossInfo _bossInfo;
        Action _onEnd;
        /// <summary>
        /// Set when the upload request is sent and cleared on a non-zero result or by
        /// RefreshOverView after success; while set, uploads and ui_destroy return early.
        /// </summary>
        bool _isUploading;
        bool _isQuiting;
        /// <summary>
        /// Set by ui_destroy so that a press arriving after closing cannot start an upload.
        /// </summary>
        bool _isQuit;

        /// <summary>
        /// Must run before any button handler, because it sets the level, boss info and callback
        /// they read; the time scale set here stays until ui_destroy sets it back to 1.
        /// </summary>
        public void Show(int bossLv, SWBossInfo bossInfo, Action onEnd) {
            _isUploading = false;
            _isQuit = false;
            _bossLv = bossLv;
            _bossInfo = bossInfo;
            _onEnd = onEnd;

            //微小时停
            Game_ExFunc.timeScaleSet(0.00001f);
            RefreshUploading();
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Reached from the upload success callback; clearing _isUploading here is what lets
        /// ui_destroy close the panel again.
        /// </summary>
        public void RefreshOverView() {
            _isUploading = false;
            _uploadingView.SetActive(false);
            _overView.SetActive(true);
            _coinItem.gameObject.SetActive(false);
            //Text
            int count = Ex.max(Game_SaveLoad.rSWDailyChallengeCount, 0);
            // The pair "count/rUploadingCount" fills the first placeholder of the localised
            // format.
            Ex.textSet(_textSendCount, string.Format(Ex.local("seasonWildpark_uploadingScoreCount"), $"{count}/{SingletonConfig<SWConfig>.instance.rUploadingCount}"));
            _textSendCount.MyBestFit();
            //BtnClose
            _btnSendClose.SetActive(true);
            //CoroutineScore
            StartCoroutine(coScoreTween());
        }

        /// <summary>
        /// Fills the reward preview for _bossLv from SWConfig; for example, _bossLv 4 shows LV.5
        /// with the coin and rank-coin amounts configured for 4.
        /// </summary>
        public void RefreshUploading() {
            _uploadingView.SetActive(true);
            _overView.SetActive(false);
            Ex.textSet(_textUploadingScore, $"LV.{_bossLv + 1}");
            _textUploadingScore.MyBestFit();
            Ex.textSet(_textUploadingCoin, "X" + SingletonConfig<SWConfig>.instance.GetCoinCount(_bossLv).ToString());
            _textUploadingCoin.MyBestFit();
            Ex.textSet(_textUploadingRankCoin, "X" + SingletonConfig<SWConfig>.instance.GetRankCoin(_bossLv).ToString());
            _textUploadingRankCoin.MyBestFit();
            int count = Ex.max(Game_SaveLoad.rSWDailyChallengeCount, 0);
            Ex.textSet(_textUploadingSendCount, string.Format(Ex.local("seasonWildpark_uploadingScoreCount"), $"{count}/{SingletonConfig<SWConfig>.instance.rUploadingCount}"));
            _textUploadingSendCount.MyBestFit();
            RefreshCoin();
        }

        //标题
        public void RefreshTitle(int bossLv) {
            // The one-based level is wrapped in size-90, coloured rich text before it is inserted
            // into the title format.
            Ex.textSet(_textTitle, string.Format(Ex.local("SWAwardCanvas_overView_title"),
                $"<size=90><color=#39AC81>{$"LV.{bossLv + 1}"}</color></size>"));
            _textTitle.MyBestFit();
        }

        /// <summary>
        /// Also called when a flying coin with the burst effect lands, so the shown total follows
        /// the saved rwSWCoin.
        /// </summary>
        public void RefreshCoin() {
            Ex.textSet(_textCurCoinCount, Ex.toKMBStr(Game_SaveLoad.rwSWCoin));
            _textCurCoinCount.MyBestFit();
        }

        #region OnButton
        /// <summary>
        /// Checks run in order: a pending upload or a closed panel returns silently; level 0, a
        /// time outside the window and no remaining count each show a red tip.
        /// </summary>
        public void BtnUploadingScore() {
            if (_isUploading) {
                return;
            }

            if (_isQuit) {
                return;
            }

            if (_bossLv <= 0) {
                JalmeDex.Ex.showTip(Ex.local("tip_swAward0Score"), Color.red);
                return;
            }

            var typeInfo = SingletonConfig<SWConfig>.instance.GetInfo(SingletonUnity<SWBattleManager>.Instance.rSWType);
            DateTime start = DateTime.Parse(typeInfo._startTime);
            DateTime end = DateTime.Parse(typeInfo._endTime);
            DateTime now = Game_SaveLoad.rDateNow;
            // The window includes the start and excludes the end, so a now equal to _endTime is
            // rejected.
            if (now < start || now >= end) {
                JalmeDex.Ex.showTip(Ex.local("tip_swAwardTimeEnd"), Color.red);
                return;
            }

            if (Ex.max(Game_SaveLoad.rSWDailyChallengeCount, 0) <= 0) {
                JalmeDex.Ex.showTip(Ex.local("tip_notSWUploadCount"), Color.red);
                return;
            }

            // Set before the request so a second press while waiting returns at the first check.
            _isUploading = true;
            int rankCoin = SingletonConfig<SWConfig>.instance.GetRankCoin(_bossLv);
            SingletonUnity<SWBattleManager>.Instance.upLoadDamage(_bossInfo._bossId,
                (int)SingletonUnity<SWBattleManager>.Instance.rSWType,
                rankCoin, (result, actualScore) => {
                    // On success the boss record keeps the higher of the stored value and _bossLv
                    // + 1; for example, stored 3 with _bossLv 4 saves 5, and stored 6 stays 6.
                    if (result == 0) {
                        long bbossLevel = Game_SaveLoad.GetSWBossDamageRecord(_bossInfo._bossId);
                        if (_bossLv + 1 > bbossLevel) {
                            Game_SaveLoad.SetSWBossDamageRecord(_bossInfo._bossId, _bossLv + 1);
                        }

                        int coin = SingletonConfig<SWConfig>.instance.GetCoinCount(_bossLv);
                        Game_SaveLoad.rwSWCoin += coin;

                        // Both the per-type record and the overall record accumulate rankCoin; for
                        // example, a type record of 120 plus a rankCoin of 30 becomes 150.
                        long tbossLevel = Game_SaveLoad.GetSWTypeDamageRecord(SingletonUnity<SWBattleManager>.Instance.rSWType);
                        tbossLevel += rankCoin;

                        Game_SaveLoad.SetSWTypeDamageRecord(SingletonUnity<SWBattleManager>.Instance.rSWType, tbossLevel);
                        Game_SaveLoad.SetSWAllDamageRecord(Game_SaveLoad.GetSWAlleDamageRecord() + rankCoin);
                        Game_SaveLoad.SetSWParticipatedSeasonId(Vals_Season.Inst._seasonID);
                        // Saved after all records and the season id are written, before the view
                        // switches.
                        Game_SaveLoad.save(true, null, null);
                        //刷新界面
                        RefreshOverView();
                        //赛季活动排行榜进度增加
                        Game_SaveLoad.AddSeasonAchvProgress(Season.eActiveAchvType.SWAddRankCoin, rankCoin);
                    }
                    else {
                        // A failed upload clears the flag so the player can retry or close the
                        // panel.
                        _isUploading = false;
                    }
                });
        }

        /// <summary>
        /// Counts both rewards from 0 up to their configured values over one second. It uses
        /// unscaled delta time because the near-zero time scale would stall scaled time. Values are
        /// truncated, so after 0.5 s a reward of 45 shows X22. The exact totals are written after
        /// the loop.
        /// </summary>
        IEnumerator coScoreTween() {
            long coin = 0;
            long rankCoin = 0;
            long curCoin = SingletonConfig<SWConfig>.instance.GetCoinCount(_bossLv);
            long curRankCoin = SingletonConfig<SWConfig>.instance.GetRankCoin(_bossLv);
            float time = 1f;
            float curTime = 0f;
            //标题
            RefreshTitle(_bossLv);
            while (curTime < time) {
                Ex.textSet(_textCoinCount, $"X{coin}");
                Ex.textSet(_textRankCoinCount, $"X{rankCoin}");
                yield return null;
                curTime += Time.unscaledDeltaTime;
                float rate = Ex.min(curTime / time, 1);
                coin = (long)(rate * curCoin);
                rankCoin = (long)(rate * curRankCoin);
            }

            Ex.textSet(_textCoinCount, $"X{curCoin}");
            Ex.textSet(_textRankCoinCount, $"X{curRankCoin}");
            _btnSendClose.SetActive(true);
        }

        /// <summary>
        /// Alternates the burst flag so every other coin spawns the effect; for example, four coins
        /// give bursts on the first and third. ui_destroy is called at once, without waiting for
        /// the flights to finish.
        /// </summary>
        public void BtnHideOverView() {
            if (_isQuiting) {
                return;
            }

            _isQuiting = true;
            bool isPlayFxBomm = true;
            foreach (RectTransform item in _coinList) {
                FlySeasonCoin(item, isPlayFxBomm);
                isPlayFxBomm = !isPlayFxBomm;
            }

            ui_destroy();
        }

        /// <summary>
        /// Builds a three-point Catmull-Rom path to _coinRect. The middle point is num times the
        /// start plus (1 - num) times the target, so with num in 0.5–0.8 it lies nearer the start.
        /// </summary>
        public void FlySeasonCoin(RectTransform coin, bool isPlayFxBomm) {
            var paths = new Vector3[3];
            paths[0] = coin.position;
            paths[2] = _coinRect.position;
            var num = UnityEngine.Random.Range(0.5f, 0.8f);
            // Random.Range(0, 2) yields 0 or 1, so the vertical factor is -0.55 or 0.45, and the
            // curve bends down or up by 0.1–0.3 times that.
            paths[1] = paths[0] * num + paths[2] * (1 - num) + Vector3.up * UnityEngine.Random.Range(0.1f, 0.3f) * (UnityEngine.Random.Range(0, 2) - 0.55f);
            // SetUpdate(true) runs the DOTween tween on unscaled time, so the flight is not frozen
            // by the near-zero time scale.
            coin.DOPath(paths, Ex.rand(0.4f, 0.9f), PathType.CatmullRom).SetUpdate(true).SetEase(Ease.InOutQuad).OnComplete(() => {
                Ex_GameObject.safeDestory(coin.gameObject);
                _coinList.Remove(coin);
                if (isPlayFxBomm) {
                    var bomm = Instantiate(_fxFlyBomm.loaded, transform);
                    bomm.transform.position = _coinRect.position;
                    RefreshCoin();
                }
            });
        }

        /// <summary>
        /// Returns while an upload is pending, so the panel cannot close before the server result
        /// arrives.
        /// </summary>
        public override void ui_destroy() {
            if (_isUploading) {
                return;
            }

            _isQuit = true;
            _onEnd?.Invoke();
            Game_ExFunc.timeScaleSet(1);
            Release();
        }
        #endregion
    }
}
