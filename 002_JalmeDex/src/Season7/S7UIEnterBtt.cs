/*
 * The Season 7 entry button. Every 0.1 s of real time it re-checks game state. It hides itself
 * during endless, season battle, arena, dungeon or boss-fight states, and otherwise shows a locked
 * or unlocked look. In the unlocked look it flags the battle day when the current time falls
 * inside a window computed from the battle info. A click opens the Season 7 canvas or, while
 * locked, shows the unlock requirement. The static instance refers to whichever button ran Awake
 * last.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season7 {
    public class S7UIEnterBtt : MonoBehaviour, IPointerClickHandler
    {
        private static S7UIEnterBtt _instance;
        public GameObject root;
        public GameObject lockedRoot;
        public GameObject unLockedRoot;
        public GameObject battleDayTip;
        /// <summary>
        /// Starts far in the past so the first Update refreshes immediately.
        /// </summary>
        private float _lastCheckTime = -10000;

        public static S7UIEnterBtt instance => _instance;
        /// <summary>
        /// While this is false, Refresh leaves root alone, so polling does not undo a caller's
        /// Show(false).
        /// </summary>
        private bool _isShow = true;
        

        void Awake()
        {
            _instance = this;
        }
        
        void Start()
        {
            Refresh();
        }

        public void Show(bool value)
        {
            _isShow = value;
            root.SetActive(value);
        }

        /// <summary>
        /// Bounds of the battle window in Time.realtimeSinceStartup seconds, so Refresh can compare
        /// them without date arithmetic.
        /// </summary>
        private float _battleDayBeginTime = 0;
        private float _battleDayOverTime = 0;

        /// <summary>
        /// The window is recomputed on enable and whenever S7Entity reports new battle info. The
        /// handler is removed on disable, so a disabled button is not updated.
        /// </summary>
        private void OnEnable()
        {
            RefreshBattleDayTime();
            S7Entity.onLoadBattleInfoEvent += RefreshBattleDayTime;
        }

        private void OnDisable()
        {
            S7Entity.onLoadBattleInfoEvent -= RefreshBattleDayTime;
        }

        /// <summary>
        /// The window begins after the ready interval from the creation time and ends after a
        /// further battle interval. Each bound becomes the current realtime plus its offset from
        /// the game's current date. Example: created 100 s ago with a 300 s ready interval and a
        /// 3600 s battle interval gives begin = realtime + 200 and over = realtime + 3800. Without
        /// valid info in status 1, both bounds are int.MaxValue, which real time never reaches, so
        /// the tip stays off.
        /// </summary>
        void RefreshBattleDayTime()
        {
            if (S7Data.Data.IsValidBattleInfo()&&S7Data.Data.battleInfo.battleStatus==1)
            {
                DateTime time = Season2.DateUtil.ParseTimeStamp(S7Data.Data.battleInfo.createTime);
                time = Season2.DateUtil.GetRealTimeFromGreen(time);
                long readyInterval = S7Data.Data.GetReadyInterval();
                long battleInterval = S7Data.Data.GetBatteInterval();
                time = time.AddSeconds(readyInterval);
                DateTime overTime = time.AddSeconds(battleInterval);
                DateTime now = JalmeDex.Game_SaveLoad.rDateNow;
                TimeSpan beginSpan = time - now;
                TimeSpan overSpan = overTime - now;
                _battleDayBeginTime = (float)(Time.realtimeSinceStartup + beginSpan.TotalSeconds);
                _battleDayOverTime = (float)(Time.realtimeSinceStartup + overSpan.TotalSeconds);
                
            }
            else
            {
                this._battleDayBeginTime = int.MaxValue;
                this._battleDayOverTime = int.MaxValue;
            }
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // Uses the same blocking conditions as Refresh; a click in any of those states only
            // hides the button.
            if (JalmeDex.Check.isInEndlessLevel||JalmeDex.Check.isS3Battle||JalmeDex.Check.isS4Battle||JalmeDex.Check.isS6Battle||JalmeDex.Check.isS7Battle||JalmeDex.Check.isInArena()||JalmeDex.Check.isDungeonLevel||(JalmeDex.Game_Level.rwInst!=null&&JalmeDex.Game_Level.rwInst.rIsInBossFight))
            {
                root.SetActive(false);
            }
            else
            {
                if (JalmeDex.Check.isS7Unlocked())
                {
                    S7Canvas.instance.Show(-1);
                }
                else
                {
                    // The requirement shown is the configured unlock value minus one.
                    JalmeDex.Ex.showTip(string.Format(CommonCode.Ex.local("s7_tip_locked"),(((int)Vals.Inst._exVals._unlockS7OnClear-1)+"")));
                }
            }
        }

        void Refresh()
        {
            if (!_isShow)
            {
                return;
            }
            // Any of these states hides the button and skips the rest of the refresh.
            if (JalmeDex.Check.isInEndlessLevel||JalmeDex.Check.isS3Battle||JalmeDex.Check.isS4Battle||JalmeDex.Check.isS6Battle||JalmeDex.Check.isS7Battle||JalmeDex.Check.isInArena()||JalmeDex.Check.isDungeonLevel||(JalmeDex.Game_Level.rwInst!=null&&JalmeDex.Game_Level.rwInst.rIsInBossFight))
            {
                root.SetActive(false);
                return;
            }
            root.SetActive(true);
            if (JalmeDex.Check.isS7Unlocked())
            {
                lockedRoot.SetActive(false);
                unLockedRoot.SetActive(true);
                // The window is exclusive: at exactly the begin or end time, the tip is off.
                if (Time.realtimeSinceStartup > this._battleDayBeginTime&&Time.realtimeSinceStartup<this._battleDayOverTime)
                {
                    battleDayTip.SetActive(true);
                }
                else
                {
                    battleDayTip.SetActive(false);
                }
            }
            else
            {
                lockedRoot.SetActive(true);
                unLockedRoot.SetActive(false);
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Polling every 0.1 s of real time rather than every frame keeps the checks cheap, and
            // it keeps working when the time scale is zero.
            if (_lastCheckTime+0.1f<Time.realtimeSinceStartup)
            {
                _lastCheckTime = Time.realtimeSinceStartup;
                Refresh();
            }
            
        }
    }
}
