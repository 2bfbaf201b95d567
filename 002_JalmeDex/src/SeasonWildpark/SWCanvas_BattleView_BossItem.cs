/*
 * Drives one boss entry in the season battle view. Init decides from the season window and the
 * lock flag whether the entry shows a locked state or a challenge state, picks the boss icon by
 * matching the boss resource name against the serialized icon table, and shows the boss name. When
 * no daily challenges remain, a coroutine counts down to the next server day, asks SWBattleManager
 * to refresh the count, and then shows the new count. BtnGo checks the season window again, closes
 * the season menus, resets time scale and audio, and hands the boss id to SWBattleManager.
 */
using CommonCode;
using DataNet;
using DG.Tweening;
using JalmeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace SeasonWildpark
{
    public class SWCanvas_BattleView_BossItem : MonoBehaviour
    {
        [SerializeField] private CustomUiState _uiState;
        [SerializeField] private Image _bossIcon;
        [SerializeField] private BossIcon[] _bossSprite;
        [SerializeField] private Text _textBoss;
        [SerializeField] private Text _textUploadingCount;
        [SerializeField] private Text _textLock;

        private SWBossInfo _bossInfo;
        private eSWType _type;
        /// <summary>
        /// Holds the running countdown so that a later Init can stop it before starting another
        /// one.
        /// </summary>
        private IEnumerator _coRefreshTime;

        /// <summary>
        /// Closes the skill preview opened through BtnPreviewSkills when this entry goes inactive.
        /// </summary>
        private void OnDisable()
        {
            if (Season2.AComCanvas<Ui_PreviewSkillsView>.IsShowing())
            {
                Season2.AComCanvas<Ui_PreviewSkillsView>.instance.ui_destroy();
            }
        }

        /// <summary>
        /// The isLock argument is overridden to true outside the season window, so an expired
        /// season always shows the locked layout with the "over" text.
        /// </summary>
        public void Init(bool isLock, SWBossInfo bossInfo, eSWType type)
        {
            // A null boss hides the entry, and the fields keep the previous boss.
            if (bossInfo == null)
            {
                gameObject.SetActive(false);
                return;
            }

            _bossInfo = bossInfo;
            _type = type;

            gameObject.SetActive(true);
            DateTime startTime = DateTime.Parse(SeasonWildparkCanvas._info._startTime);
            DateTime endTime = DateTime.Parse(SeasonWildparkCanvas._info._endTime);
            DateTime now = JalmeDex.Game_SaveLoad.rDateNow;
            string bossName = "";
            // If the boss lookup throws, bossName stays empty, no icon matches and the error log
            // below fires.
            try
            {
                bossName = bossInfo._level._rBoss.randChoose()._monRef.rResName;
            }
            catch
            {
            }

            // The end time is exclusive: at exactly _endTime the season already counts as over.
            if (now < startTime || now >= endTime)
            {
                isLock = true;
                Ex.textSetLocal(_textLock, "ui_over");
                TextBestFitExtention.MyBestFit(_textLock);
            }
            else if (isLock)
            {
                Ex.textSetLocal(_textLock, "s6_title_locked");
                TextBestFitExtention.MyBestFit(_textLock);
            }
            var icon = _bossSprite.find(val => val._id == bossName);
            if (icon == null) {
                Debug.LogError(bossName + ",未配置Icon！");
            }
            if (isLock)
            {
                _uiState.Change("lock");

                if (icon != null)
                {
                    _bossIcon.sprite = icon._icon;
                }
            }
            else
            {
                _uiState.Change("challenge");
                //显示挑战信息
                int leftCount = Ex.max(JalmeDex.Game_SaveLoad.rSWDailyChallengeCount, 0);

                if (icon != null)
                {
                    _bossIcon.sprite = icon._icon;
                }

                if (leftCount > 0)
                {
                    // Shows the remaining count against the configured total, for example "2/3"
                    // when two of three remain.
                    Ex.textSet(_textUploadingCount, string.Format(Ex.local("seasonWildpark_uploadingScoreCount"), $"{leftCount}/{SWConfig.instance.rUploadingCount}"));
                    TextBestFitExtention.MyBestFit(_textUploadingCount);
                }
                else
                {
                    if (_coRefreshTime != null)
                    {
                        StopCoroutine(_coRefreshTime);
                    }

                    _coRefreshTime = coRefreshTime();
                    StartCoroutine(_coRefreshTime);
                }
            }

            if (icon != null)
            {
                _bossIcon.sprite = icon._icon;
            }

            _bossIcon.SetNativeSize();

            // Draws a separate random choice from the boss list and uses its Game_Role component
            // for the localized display name.
            var rRole = _bossInfo._level._rBoss.randChoose()._monRef.loaded.GetComponent<Game_Role>();
            Ex.textSetLocal(_textBoss, rRole.rGameName);
            TextBestFitExtention.MyBestFit(_textBoss);
        }

        /// <summary>
        /// Captured once at start, so the day rollover check below compares every frame's server
        /// day against the day the countdown began.
        /// </summary>
        private IEnumerator coRefreshTime()
        {
            TimeSpan lastRestoreDate = TimeSpan.FromTicks(JalmeDex.Game_SaveLoad.rTimeOnServerNoZone);
            string bossName = _bossInfo._level._rBoss.randChoose()._monRef.rResName;
            var bossSprite = _bossSprite.find(val => val._id == bossName);

            while (true)
            {
                TimeSpan serverTimeSpan = TimeSpan.FromTicks(JalmeDex.Game_SaveLoad.rTimeOnServerNoZone);
                // Seconds elapsed since server midnight, taken from the time-of-day parts only.
                // For example, 22:30:15 gives 81015, leaving 5385 s (1 h 29 min 45 s), which
                // GetTimeStr shows as hours and minutes.
                int seconds = serverTimeSpan.Seconds + serverTimeSpan.Minutes * 60 + serverTimeSpan.Hours * 3600;
                seconds = 24 * 60 * 60 - seconds;
                TimeSpan destTimeSpan = TimeSpan.FromSeconds(serverTimeSpan.TotalSeconds + seconds);
                string timeStr = GetTimeStr((destTimeSpan - serverTimeSpan));
                Ex.textSet(_textUploadingCount, String.Format(Ex.local("ui_remainingRefreshTime"), timeStr));
                TextBestFitExtention.MyBestFit(_textUploadingCount);

                // True once the server day number passes the starting day. The refresh is then
                // requested, and the countdown text keeps updating until it succeeds.
                if (lastRestoreDate.Days < serverTimeSpan.Days)
                {
                    bool isOK = false;
                    yield return SingletonUnity<SWBattleManager>.Instance.coRefreshSWDailyChallengeCount(val =>
                    {
                        isOK = val == 0;
                    });

                    // A failed refresh, or one that still leaves zero challenges, uses continue
                    // and skips the one-frame wait, so the next pass sends the refresh request
                    // again straight away.
                    if (!isOK)
                    {
                        continue;
                    }

                    //显示挑战信息
                    int leftCount = Ex.max(JalmeDex.Game_SaveLoad.rSWDailyChallengeCount, 0);

                    if (bossSprite != null)
                    {
                        _bossIcon.sprite = bossSprite._icon;
                    }

                    if (leftCount <= 0)
                    {
                        continue;
                    }

                    Ex.textSet(_textUploadingCount, string.Format(Ex.local("seasonWildpark_uploadingScoreCount"), $"{leftCount}/{SWConfig.instance.rUploadingCount}"));
                    TextBestFitExtention.MyBestFit(_textUploadingCount);
                    // Ends the coroutine after the new count is shown. _coRefreshTime still refers
                    // to the finished enumerator.
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Shows only the two largest non-zero units, or only seconds under a minute. For example,
        /// 90061 s (1 day 1 h 1 min 1 s) becomes the days and hours text only.
        /// </summary>
        public string GetTimeStr(TimeSpan time)
        {
            long days = time.Days;
            long hours = time.Hours;
            long seconds = time.Seconds;
            long minutes = time.Minutes;

            string re = "";
            if (days > 0)
            {
                re = $"{days}{Ex.local("ui_day")}{hours}{Ex.local("ui_hour")}";
            }
            else if (hours > 0)
            {
                re = $"{hours}{Ex.local("ui_hour")}{minutes}{Ex.local("ui_minute")}";
            }
            else if (minutes > 0)
            {
                re = $"{minutes}{Ex.local("ui_minute")}{seconds}{Ex.local("ui_second")}";
            }
            else
            {
                re = $"{seconds}{Ex.local("ui_second")}";
            }

            return re;
        }

        public void BtnPreviewSkills()
        {
            var rRole = _bossInfo._level._rBoss.randChoose()._monRef.loaded.GetComponent<Game_Role>();
            Season2.AComCanvas<Ui_PreviewSkillsView>.instance.Show(rRole);
        }

        public void BtnGo()
        {
            // The checks run in order: another gameplay mode blocks entry first, then missing
            // season info, then the season window.
            if (!Check.isCanEnterOtherGameplay())
            {
                JalmeDex.Ex.showTip(Ex.local("hint_InSpecialNotEnter"), Color.red);
                return;
            }
            if (SeasonWildparkCanvas._info == null)
            {
                return;
            }
            DateTime startTime = DateTime.Parse(SeasonWildparkCanvas._info._startTime);
            DateTime endTime = DateTime.Parse(SeasonWildparkCanvas._info._endTime);
            DateTime now = JalmeDex.Game_SaveLoad.rDateNow;

            if (now < startTime || now >= endTime)
            {
                JalmeDex.Ex.showTip(Ex.local("tip_swTimeEnd"), Color.red);
                return;
            }

            if (Glb<Ui_SeasonView>.hasInst)
            {
                Glb<Ui_SeasonView>.Inst.ui_destroy();
            }
            if (Glb<SeasonWildparkCanvas>.hasInst)
            {
                Glb<SeasonWildparkCanvas>.Inst.Hide();
            }
            // Time scale, BGM volume, DOTween scale and the loot pause flag are reset only when a
            // menu instance exists.
            if (Glb<Ui_Menu>.hasInst)
            {
                Glb<Ui_Menu>.Inst.gameObject.SetActive(false);
                Game_ExFunc.timeScaleSet(1f);
                JalmeDex.Ex.fmod_volume("bgm", 1f);
                DOTween.timeScale = 1f;
                Game_GlbRtData._gStopLootTimeCost = false;
            }
            SingletonUnity<SWBattleManager>.Instance.Enter(_type, _bossInfo._bossId);
        }


        /// <summary>
        /// Maps a boss resource name (_id) to its sprite. Init and coRefreshTime match it against
        /// the chosen boss's rResName.
        /// </summary>
        [Serializable]
        public class BossIcon
        {
            public string _id;
            public Sprite _icon;
        }
    }
}
