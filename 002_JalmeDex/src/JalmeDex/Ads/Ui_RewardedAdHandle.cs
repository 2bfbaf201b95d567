/*
 * Drives one rewarded-ad button and the saved data behind it. RefreshState picks a UI state from
 * the ad system's enable and load status, the placement config and the saved last-show time and
 * count; a cooldown or used-up daily limit shows a countdown that SG_AdsManager's poll keeps
 * updating until it ends. BtnShowRewardedAd runs the same checks, reports each click result,
 * pauses the music and locks the screen, and shows the ad; RewardAdsAward undoes that and, on
 * success, runs the reward callback and saves the new time and count.
 */
using CommonCode;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex.Ads
{
    /// <summary>
    /// Per-placement saved state: last show time in ticks and shows counted since the last daily
    /// reset.
    /// </summary>
    public class RewardedAdSaveData
    {
        /// <summary>
        /// 类型
        /// </summary>
        public string _type;
        /// <summary>
        /// 上次时间
        /// </summary>
        public long _lastTime;
        /// <summary>
        /// 播放次数
        /// </summary>
        public int _count;

        /// <summary>
        /// Example: last show at 1000 s, cd 300, server time 1250 s gives s = 50, so not ready; at
        /// 1300 s, s = 0 and it is ready. A cd of 0 or no recorded show is always ready.
        /// </summary>
        public bool isCooledDown(float cd)
        {
            if (cd <= 0 || _lastTime <= 0)
            {
                return true;
            }
            var cdTime = System.TimeSpan.FromTicks(_lastTime);
            var curTime = System.TimeSpan.FromTicks(Game_SaveLoad.rTimeOnServer);
            // The cast drops the fraction, so less than a second left already counts as cooled
            // down.
            long s = (long)((cdTime.TotalSeconds + cd) - curTime.TotalSeconds);
            return s <= 0;
        }
    }

    /// <summary>
    /// Saved state of one timed player buff: whether it was turned on, its level, and its start
    /// time in ticks.
    /// </summary>
    public class RewardedAdBuffSaveData
    {
        /// <summary>
        /// 类型
        /// </summary>
        public string _type;
        /// <summary>
        /// 是否生效
        /// </summary>
        public bool _isEnable;
        /// <summary>
        /// 等级
        /// </summary>
        public int _lv;
        /// <summary>
        /// 生效时间
        /// </summary>
        public long _lastTime;

        /// <summary>
        /// Mirror of isCooledDown: true while start plus duration is still ahead of server time;
        /// disabled, zero-length or never-started buffs are never active.
        /// </summary>
        public bool isExistBuff(float cd)
        {
            if (_isEnable == false || cd <= 0 || _lastTime <= 0)
            {
                return false;
            }
            var cdTime = System.TimeSpan.FromTicks(_lastTime);
            var curTime = System.TimeSpan.FromTicks(Game_SaveLoad.rTimeOnServer);
            long s = (long)((cdTime.TotalSeconds + cd) - curTime.TotalSeconds);
            // Because of the truncation, a buff with under a second left already counts as
            // expired.
            return s > 0;
        }
    }

    /// <summary>
    /// Button component for one rewarded-ad placement; wire BtnShowRewardedAd to the button and set
    /// _onFinish, since a null _onFinish blocks showing.
    /// </summary>
    public class Ui_RewardedAdHandle : MonoBehaviour
    {
        [SerializeField]
        private eAdsRewardedIdType _type;
        [SerializeField]
        private CustomUiState _uiState;
        [SerializeField]
        private Text _textTime;
        [SerializeField]
        private Text _textCount;
             
        /// <summary>
        /// 播放关闭回调 只会在激励广告播放完成发奖后回调
        /// </summary>
        public Action _onFinish;

        /// <summary>
        /// 按钮点击前弹窗判断
        /// </summary>
        public Func<bool> _onBtnCanShow;
        /// <summary>
        /// 加载状态判断
        /// </summary>
        public Func<bool> _onIsLoading;

        /// <summary>
        /// 显示
        /// </summary>
        bool _isShow = true;
        public bool wIsShow
        {
            // Write-only; the None version always forces the button hidden, and the GameObject's
            // active state follows the result.
            set
            {
                _isShow = value;
                if (Vals_Version.Inst._versionType._curVersion == versionType.None)
                {
                    _isShow = false;
                }
                gameObject.SetActive(_isShow);
            }
        }

        /// <summary>
        /// 类型
        /// </summary>
        public eAdsRewardedIdType rwType
        {
            get { return _type; }
            // Changing the placement re-reads its config and saved data at once.
            set
            {
                _type = value;
                RefreshState();
            }
        }
        /// <summary>
        /// 广告保存数据
        /// </summary>
        RewardedAdSaveData _saveData;
        /// <summary>
        /// 激励广告配置数据
        /// </summary>
        SG_RewardedAdInfo _info;

        /// <summary>
        /// Subscribes to the ad system's state changes while enabled; OnDisable removes the
        /// handler, so a hidden button stops reacting.
        /// </summary>
        protected void OnEnable()
        {
            SingletonUnity<FENNERA_AD>.Instance.onChangeState += onRefreshState;
            RefreshState();
        }
        void OnDisable()
        {
            SingletonUnity<FENNERA_AD>.Instance.onChangeState -= onRefreshState;
        }
        /// <summary>
        /// 刷新数据
        /// </summary>
        public virtual void RefreshState()
        {
            // Order of checks: ads disabled, hidden, or type none gives hide; missing config gives
            // hide; ad not loaded gives inLoading; then cooldown, then daily limit, then
            // unlimited.
            if (!SingletonUnity<FENNERA_AD>.Instance.rIsEnable || _isShow == false || _type == eAdsRewardedIdType.none)
            {
                if (_uiState)
                {
                    _uiState.Change("hide");
                }
                return;
            }
            _info = SingletonConfig<SG_AdsConfig>.instance.GetRewardedAdConfig(_type);

            // The timer text starts hidden and is only shown again by the cooldown or daily-limit
            // branches.
            if (_textTime)
                _textTime.gameObject.SetActive(false);

            if (_info == null)
            {
                if (_uiState)
                {
                    _uiState.Change("hide");
                }
                return;
            }
            else if (SingletonUnity<FENNERA_AD>.Instance.IsRewardAdsLoaded() == false)
            {
                if (_uiState)
                {
                    _uiState.Change("inLoading");
                }
                return;
            }
            // Saved data is only re-read once the ad is loaded; until then the field keeps
            // whatever an earlier refresh left.
            _saveData = Game_SaveLoad.GetRewardedAdData(_type);

            //自定义的 广告加载中状态
            bool isLoading = _onIsLoading != null && _onIsLoading();
            // A placement with a cooldown never reaches the daily-limit branch here, whatever its
            // _daysCount.
            if (_info._cd > 0)
            {
                //存在cd的
                if (_saveData.isCooledDown(_info._cd) && isLoading == false)
                {
                    if (_uiState)
                    {
                        _uiState.Change("canShow");
                    }
                }
                else
                {
                    if (_uiState)
                    {
                        _uiState.Change("cantShow");
                    }
                    if (_textTime)
                    {
                        _textTime.gameObject.SetActive(true);
                        refreshCdTime();
                    }
                    // Polls the countdown; refreshCdTime returns true once the wait is over, which
                    // drops it from the poll list.
                    Singleton<SG_AdsManager>.Instance.AddRewardedAdCd(refreshCdTime);
                }
                return;
            }
            if (_info._daysCount > 0)
            {
                // E.g. _daysCount 3 with _count 1 shows "2" left through the localized text.
                if (_info._daysCount > _saveData._count && isLoading == false)
                {
                    if (_uiState)
                    {
                        _uiState.Change("canShow");
                    }
                    if (_textCount)
                    {
                        Ex.textSet(_textCount, string.Format(Ex.local("ui_lootTime_leftTimes"), (_info._daysCount - _saveData._count).ToString()), null);
                        _textCount.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (_uiState)
                    {
                        _uiState.Change("cantShow");
                    }
                    if (_textTime)
                    {
                        _textTime.gameObject.SetActive(true);
                        refreshDayTime();
                    }
                    // Polls until the day changes, when refreshDayTime clears the saved data and
                    // refreshes.
                    Singleton<SG_AdsManager>.Instance.AddRewardedAdCd(refreshDayTime);
                }
                return;
            }
            if (isLoading == false)
            {
                if (_uiState)
                {
                    _uiState.Change("canShow");
                }
            }
            else
            {
                _uiState.Change("cantShow");
            }
        }
        /// <summary>
        /// Cd时间刷新
        /// </summary>
        public bool refreshCdTime()
        {
            // Unity's overloaded == makes a destroyed component equal null, so a removed button
            // drops its callback from the poll list.
            if (this == null || _saveData == null || _info == null || _saveData._lastTime <= 0)
            {
                return true;
            }
            var cdTime = System.TimeSpan.FromTicks(_saveData._lastTime);
            var curTime = System.TimeSpan.FromTicks(Game_SaveLoad.rTimeOnServer);
            long s = (long)((cdTime.TotalSeconds + _info._cd) - curTime.TotalSeconds);
            if (s <= 0)
            {
                // Refreshes once the cooldown ends, which normally moves the button to canShow,
                // and returns true to stop polling.
                RefreshState();
                return true;
            }
            if (_textTime != null)
            {
                // The remaining whole seconds are formatted by Ex.getTimeStrFromSeconds.
                Ex.textSet(_textTime, Ex.getTimeStrFromSeconds(s), null);
            }
            return false;
        }


        /// <summary>
        /// 86400 seconds per day, used to split server time into days.
        /// </summary>
        private const double _secPerDay = 24 * 60 * 60;

        /// <summary>
        /// 每天时间刷新
        /// </summary>
        public bool refreshDayTime()
        {
            if (this == null || _saveData == null || _info == null)
            {
                return true;
            }
            var curTimeSpan = Game_SaveLoad.rDateOnServer;
            // Seconds into the current day; e.g. 22:30:00 gives 81000, leaving 5400 s shown as
            // 01:30:00.
            var pass = curTimeSpan.TotalSeconds % _secPerDay;
            var lastTimespan = _secPerDay - pass;

            var cdTime = System.TimeSpan.FromTicks(_saveData._lastTime);

            // Compares the whole-day counts of the two spans; once the current day number is past
            // the last show's, the count is cleared.
            if (curTimeSpan.Days - cdTime.Days > 0)
            {
                Game_SaveLoad.DelRewardedAdData(_type);
                RefreshState();
                return true;
            }
            if (_textTime != null)
            {
                var time = System.TimeSpan.FromSeconds(lastTimespan);
                // Total hours, not Hours, so the countdown can never show as 00 hours with time
                // left.
                Ex.textSet(_textTime, string.Format("{0:#00}:{1:#00}:{2:#00}", (int)time.TotalHours, time.Minutes, time.Seconds), LangPack.rFontL);
            }
            return false;
        }

        public virtual void onRefreshState()
        {
            // Skips refresh while inactive; OnEnable refreshes anyway when it comes back.
            if (!gameObject.activeSelf)
            {
                return;
            }
            RefreshState();
        }

        /// <summary>
        /// Time scale captured before the ad, then given back to timeScaleSet in RewardAdsAward.
        /// </summary>
        float _timeScale = 1;
        public void BtnShowRewardedAd()
        {
            if (_onBtnCanShow != null)
            {
                // Only an explicit false from the check cancels; each block below shows a tip,
                // reports the click with its result and returns.
                if (_onBtnCanShow?.Invoke() == false)
                {
                    return;
                }
            }
            var datas = new List<FireBaseEventData>();
            if (SingletonUnity<FENNERA_AD>.Instance.IsRewardAdsLoaded() == false)
            {
                Ex.showTip(Ex.local("hint_adsLoading"), Color.red);
                datas.Add(new FireBaseEventData() { name = "type", value = _type.ToString() });
                datas.Add(new FireBaseEventData() { name = "result", value = "Loding" });
                SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.Ads_Button_Click, datas.ToArray());
                return;
            }
            if (_onIsLoading != null && _onIsLoading() == true)
            {
                Ex.showTip(Ex.local("hint_adsCd"), Color.red);
                datas.Add(new FireBaseEventData() { name = "type", value = _type.ToString() });
                datas.Add(new FireBaseEventData() { name = "result", value = "Cd" });
                SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.Ads_Button_Click, datas.ToArray());
                return;
            }
            // Uses the saved data from the last RefreshState.
            if (_saveData.isCooledDown(_info._cd) == false)
            {
                Ex.showTip(Ex.local("hint_adsCd"), Color.red);
                datas.Add(new FireBaseEventData() { name = "type", value = _type.ToString() });
                datas.Add(new FireBaseEventData() { name = "result", value = "Cd" });
                SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.Ads_Button_Click, datas.ToArray());
                return;
            }
            if (_info._daysCount > 0 && _info._daysCount <= _saveData._count)
            {
                Ex.showTip(Ex.local("hint_adsNoCount"), Color.red);
                datas.Add(new FireBaseEventData() { name = "type", value = _type.ToString() });
                datas.Add(new FireBaseEventData() { name = "result", value = "noCount" });
                SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.Ads_Button_Click, datas.ToArray());
                return;
            }
            // Returns without a tip or report when an ad is already playing or there is no reward
            // callback.
            if (SingletonUnity<FENNERA_AD>.Instance.IsRewardAdsPlaying() || _onFinish == null)
            {
                return;
            }

            // Music is muted and the screen locked before showing; RewardAdsAward undoes both
            // whether or not the ad succeeded.
            _timeScale = Time.timeScale;
            Ex.fmod_volume("bgm", 0);

            Game_GlbFunc.screenLock("", true);

            SingletonUnity<FENNERA_AD>.Instance.ShowRewardAds(_type, RewardAdsAward);
            datas.Add(new FireBaseEventData() { name = "type", value = _type.ToString() });
            datas.Add(new FireBaseEventData() { name = "result", value = "Success" });
            // "Success" here means the ad was asked to show, sent before the ad's result is known.
            SingletonUnity<ExVersionFunManager>.Instance.SendFireBaseEvent(FireBaseKey.Ads_Button_Click, datas.ToArray());
        }
        private void RewardAdsAward(bool isSucceed)
        {
            // Restores the time scale, music volume and screen lock first, on success and failure
            // alike.
            Game_ExFunc.timeScaleSet(_timeScale);
            Ex.fmod_volume("bgm", 0.5f);
            Game_GlbFunc.screenLock("");
            if (isSucceed)
            {
                // The reward runs before the show is recorded, so the saved count and time do not
                // yet include this watch while it runs.
                _onFinish?.Invoke();

                //每天的使用次数 移除回调 只会在激励广告播放完成发奖后回调
                Game_SaveLoad.checkDailyReset();

                // First show of this placement: creates a record tagged with the type name.
                if (_saveData == null)
                {
                    _saveData = new RewardedAdSaveData();
                    _saveData._type = _type.ToString();
                }
                // The time sets the next cooldown start and the count uses up one daily show; both
                // are saved at once.
                _saveData._lastTime = Game_SaveLoad.rTimeOnServer;
                _saveData._count++;
                Game_SaveLoad.SetRewardedAdData(_type, _saveData);
                Game_SaveLoad.save();

                if (Application.isEditor)
                {
                    Ex.showTip("当前奖励为Editor广告流程发奖！", Color.red);
                }
                // Refreshes so the button switches to its cooldown or remaining-count display.
                RefreshState();
            }
            else
            {
                // Failure shows a tip and leaves the saved time and count as they were.
                Ex.showTip(Ex.local("hint_ads_rewardFailure"), Color.red);
            }
        }
    }
}
