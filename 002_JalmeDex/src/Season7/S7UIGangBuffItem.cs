/*
 * One row of the gang buff list, for a single buff index. Refresh reads the player's buff entry
 * for that index and counts it as active only if its expiry is still in the future. It then shows
 * either the active view with a countdown and the extend cost, or the normal view with an activate
 * button or an unlock-level hint, and resizes the row. While the buff is active, Update counts
 * down to a realtime deadline and calls Refresh again at zero. The buttons only pass the row to
 * the owner's callbacks.
 */
namespace Season7
{
    using CommonCode;
    using Season2;
    using DataNet;
    using JalmeDex;
    using System;
    using UnityEngine;
    using UnityEngine.UI;


    public class S7UIGangBuffItem : MonoBehaviour
    {
        /// <summary>
        /// Row height is the description's preferred height plus addH, never less than minH; 120
        /// gives 141, and 60 gives 81, which is raised to 106.
        /// </summary>
        public float minH = 106f;
        public float addH = 21f;
        public Action<S7UIGangBuffItem> onActiveClick;
        public Action<S7UIGangBuffItem> onExtendClick;
        public Text activeDesTxt;
        public Text normalDesTxt;
        public Text timeTxt;
        public Text activeCostTxt;
        public Text extendCostTxt;
        public Text unlockLvTxt;
        public GameObject activeBtt;
        public GameObject normalRoot;
        public GameObject activeRoot;

        /// <summary>
        /// Deadline on the realtimeSinceStartup clock; with no time left it equals the moment of
        /// Refresh, so the countdown reads zero at once.
        /// </summary>
        private float _overTime;
        private bool _active;

        public int index { get; private set; }
        
        public void Show(int index)
        {
            this.index = index;
            gameObject.SetActive(true);
            Refresh();
        }

        public void Refresh()
        {
            float leftTime = 0;
            _active = false;
            // A null result means there is no buff entry; an entry whose expiry has already passed
            // is also treated as inactive.
            S7GangBuffEntity entity = S7Data.Data.self.GetGangBuff(this.index);
            if (entity != null)
            {
                _active = true;
                DateTime now = JalmeDex.Game_SaveLoad.rDateNow;
                DateTime expireTime = Season2.DateUtil.ParseTimeStamp(entity.expiredTime);
                if (expireTime.Ticks > now.Ticks)
                {
                    leftTime = (float) (expireTime - now).TotalSeconds;
                }
                else
                {
                    _active = false;
                }
            }

            S7GangBuffDomain gangBuff = S7Config.instance.GetGangBuff(this.index);
            AS7GangBuff buff = gangBuff.buff;
            string des;
            if (buff != null)
            {
                des = CommonCode.Ex.local(buff.rDesc);
            }
            else
            {
                // A missing buff definition still draws the row, with "none" as the description
                // and an error in the log.
                des = "none";
                Debug.LogError("未找到buff");
            }

            this.normalDesTxt.text = des;
            this.activeDesTxt.text = des;
            
            _overTime = Time.realtimeSinceStartup + leftTime;

            // The active view needs both an entry and positive remaining time.
            if (_active && leftTime > 0)
            {
                this.activeRoot.SetActive(true);
                this.normalRoot.SetActive(false);
                this.extendCostTxt.text = "-" + gangBuff.cost;
            }
            else
            {
                this.normalRoot.SetActive(true);
                this.activeRoot.SetActive(false);
                
                // If the gang level computed from exp is below the buff's unLockedLv, the activate
                // button is hidden and the required level is shown in its place.
                if (S7Config.instance.CalGangLv(S7Data.Data.gangInfo.exp) < gangBuff.unLockedLv)
                {
                    this.activeBtt.SetActive(false);

                    string unlockStr = CommonCode.Ex.local("s7_gangBuff_unLockLv");
                    unlockStr = String.Format(unlockStr, gangBuff.unLockedLv);
                    unlockLvTxt.text = unlockStr;
                    
                    this.unlockLvTxt.gameObject.SetActive(true);
                }
                else
                {
                    this.activeBtt.SetActive(true);
                    this.unlockLvTxt.gameObject.SetActive(false);
                    this.activeCostTxt.text = "-" + gangBuff.cost;
                }

            }
            
            
            CalHeight();
        }

        private void CalHeight()
        {
            Text nowT;
            // Measures whichever description sits in the visible root, because the two text fields
            // can have different widths and so wrap differently.
            if (normalRoot.activeSelf)
            {
                nowT = normalDesTxt;
            }
            else
            {
                nowT = activeDesTxt;
            }
            
            Vector2 sizeDelta; 

                    
            sizeDelta = nowT.rectTransform.sizeDelta;
            // The text rect is resized to its preferred height first, and the row height is then
            // based on that same height.
            sizeDelta.y = nowT.preferredHeight;
            nowT.rectTransform.sizeDelta = sizeDelta;

            RectTransform rt = this.transform as RectTransform;
            sizeDelta = rt.sizeDelta;
            float h = nowT.preferredHeight;
            h += addH;
            h = Mathf.Max(minH, h);
            sizeDelta.y = h;

            rt.sizeDelta = sizeDelta;
        }

        private void RefreshTime()
        {
            float leftTime = _overTime - Time.realtimeSinceStartup;
            if (leftTime <= 0)
            {
                // At zero the row stops ticking, and Refresh finds the expiry has passed and
                // switches to the normal view.
                this.timeTxt.text = "00:00";
                this._active = false;
                Refresh();
            }
            else
            {
                int leftS = (int)leftTime;
                int m = leftS / 60;
                int s = leftS - m * 60;
                // 125.7 seconds left becomes 125, which gives m 2 and s 5, shown as "2:05";
                // minutes are not limited to 59, so 600 seconds shows "10:00".
                if (s > 9)
                {
                    this.timeTxt.text = m + ":" + s;
                }
                else
                {
                    this.timeTxt.text = m + ":0" + s;
                }
            }
        }

        public void UI_ActiveBttClick()
        {
            onActiveClick?.Invoke(this);
        }

        public void UI_ExtendBttClick()
        {
            onExtendClick?.Invoke(this);
        }

        private void Update()
        {
            // Only active rows tick, and Refresh sets _active from the entry's expiry each time it
            // runs.
            if (_active)
            {
                RefreshTime();
            }
        }
    }
}
