/*
 * Loads an activity asset whose data drives a one-time reward for visiting an external store page,
 * and overrides that data with hot-update JSON when the file is available. The data class keeps
 * two per-player flags in the activities save under its own save key: whether the reward was
 * claimed and whether the window was shown. BtnGoTo opens the link behind a temporary screen lock.
 * If the claim flag is still false, it then grants the configured gold and gems on a timer, sets
 * the flag, saves and shows the award window.
 */
using System;
using CommonCode;
using UnityEngine;
using DataNet;
using Shimmer;
using Shimmer.Manager;
using System.Collections.Generic;
using Season2;

namespace JalmeDex
{
    [CreateAssetMenu(fileName = "GActivity_ImportSteam", menuName = "GameActivity/GActivity_ImportSteam")]
    public class GActivity_ImportSteam : ScriptableObject
    {
        private static GActivity_ImportSteam _instance;

        public static GActivity_ImportSteam instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = ResLoader.Load<GActivity_ImportSteam>("Config/GameActivity/GActivity_ImportSteam");
                    _instance.Init();
                }

                return _instance;
            }
        }

        [SerializeField] private GActivity_ImportSteamData _info;

        private void Init()
        {
            try
            {
                HotReadData();
            }
            catch
            {
            }
        }

        private void HotReadData()
        {
            string data = SG_HotFix.Instance.SynRead("cfgImportSteamData.txt");
            if (data.isNotNull())
            {
                var cfg = JsonRW.loadStr<GActivity_ImportSteamData>(data, false);
                if (cfg == null)
                {
                    return;
                }

                _info = cfg;
            }
        }

        public static GActivity_ImportSteamData rInfo { get { return instance._info; } }
    }

    [Serializable]
    public class GActivity_ImportSteamData : Game_Activity
    {
        public int GoldNum;
        public int GemNum;
        string _keyIsGetAward = "isGetAward";
        protected string _keyIsShowWindows = "isShowAD";

        /// <summary>
        /// Both flags are scoped by this save key; each getter and setter below reads or writes
        /// under it, and a getter returns false when nothing is stored.
        /// </summary>
        public GActivity_ImportSteamData()
        {
            _saveKey = "_key_ImportSteamData";
        }

        public void SetIsShowWindows(bool val)
        {
            Game_SaveLoad.SetActivitiesData(_saveKey, _keyIsShowWindows, val);
        }

        public bool GetIsShowWindows()
        {
            return Game_SaveLoad.GetActivitiesData(_saveKey, _keyIsShowWindows, false);
        }

        public void SetIsGetAward(bool val)
        {
            Game_SaveLoad.SetActivitiesData(_saveKey, _keyIsGetAward, val);
        }

        public bool GetIsGetAward()
        {
            return Game_SaveLoad.GetActivitiesData(_saveKey, _keyIsGetAward, false);
        }

        public void BtnGoTo(Action onEnd = null)
        {
            OpenUrl("https://store.steampowered.com/app/YOUR_STEAM_APP_ID");

            // The flag is read through the shared config instance's data. Once it is true, later
            // presses skip the reward and only run onEnd. It is set only inside the timer
            // callback, after the delay.
            if (!GActivity_ImportSteam.rInfo.GetIsGetAward())
            {
                TimeManager.I.CreateTimer(() =>
                {
                    //发奖
                    Game_SaveLoad.rwGold += GoldNum;
                    Game_SaveLoad.rwGem += GemNum;
                    // The claim flag is set and the game saved right after the currencies are
                    // added, so the grant and the flag go into the same save.
                    GActivity_ImportSteam.rInfo.SetIsGetAward(true);
                    Game_SaveLoad.save();

                    List<CompositeItemData> awardData = new List<CompositeItemData>();
                    awardData.Add(new CompositeItemData()
                    {
                        typeStr = Game_CompositeItem.eCompositeItem.gold.ToString(),
                        num = GoldNum
                    });
                    awardData.Add(new CompositeItemData()
                    {
                        typeStr = Game_CompositeItem.eCompositeItem.gem.ToString(),
                        num = GemNum
                    });

                    // onEnd is handed to the award window here instead of being invoked directly.
                    AComCanvas<Ui_AwardWindow>.instance.Show(awardData.ToArray(),
                        Ui_AwardWindow.eAwardLayer.low, onEnd, "ui_congratulationsOnGetting");
                  
                }, 500f, true);
            }
            else
            {
                onEnd?.Invoke();
            }
        }

        void OpenUrl(string url)
        {
            // The lock goes up before the link opens and is lifted by a separate delayed call
            // after 2, whether or not the link actually opened.
            Game_GlbFunc.screenLock(Ex.local("ui_loading"), true,
                eScreenLock.msgNotBlink);

            Game_SaveLoad.isUrlLinkLock = true;
            Ex.delayCallAbsLite(2, () =>
            {
                Game_GlbFunc.screenLock("", false,
                    eScreenLock.msgBlink);
            });

            // Opening is deferred by 0.1, after the lock and isUrlLinkLock are already set.
            Ex.delayCallAbsLite(0.1f, () => { Application.OpenURL(url); });
        }
    }
}
