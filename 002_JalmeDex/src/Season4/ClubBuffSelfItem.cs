/*
 * Shows one personal shop buff row with an icon, a description copied into every listed text, an
 * active or inactive state, and a remaining-time countdown. The end moment is stored against
 * realtimeSinceStartup, so the countdown does not depend on time scale. Update redraws the
 * countdown each frame only while the row is active. Clicking the activate button passes this row
 * to the owner's callback, which reads index.
 */
using CommonCode;
using JalmeDex;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class ClubBuffSelfItem : MonoBehaviour
    {
        public Action<ClubBuffSelfItem> onActiveClick;

        public Text[] desTxts;
        public Text timeTxt;
        public Image iconImg;
        public GameObject activeRoot;
        public GameObject noActiveRoot;

        private float _overTime;
        private bool _active;

        private int _index;
        public int index
        {
            get
            {
                return _index;
            }
        }

        public void Show(int index, string desStr, Sprite icon,  float leftTime, bool active)
        {
            this._index = index;
            this._active = active;
            this.gameObject.SetActive(true);
            // Turns the remaining seconds into an absolute real-time deadline; a leftTime of 0
            // shows 00:00 at once.
            this._overTime = Time.realtimeSinceStartup + leftTime;
            iconImg.sprite = icon;
            iconImg.SetNativeSize();
            foreach(var txt in desTxts)
            {
                txt.text = desStr;
            }

            if(active)
            {
                activeRoot.SetActive(true);
                noActiveRoot.SetActive(false);
            }
            else
            {
                activeRoot.SetActive(false);
                noActiveRoot.SetActive(true);
            }

            RefreshTime();
        }

        /// <summary>
        /// Formats whole remaining seconds as minutes:seconds, zero-padding the seconds but not the
        /// minutes. For example, 125.7 s becomes 125, which is 2 min 5 s, shown as "2:05"; 130 s
        /// shows "2:10". Once the deadline has passed it shows 00:00.
        /// </summary>
        private void RefreshTime()
        {
            float time = this._overTime - Time.realtimeSinceStartup;
            if(time <= 0)
            {
                timeTxt.text = "00:00";
                return;
            }
            var total = (int)time;
            var min = total / 60;
            var sec = total - (min * 60);
            if (sec > 9)
            {
                timeTxt.text = min.ToString() + ":" + sec.ToString();
            }
            else
            {
                timeTxt.text = min.ToString() + ":0" + sec.ToString();
            }
        }

        public void OnActiveBttClick()
        {
            // Null-conditional, so a row without a callback ignores clicks.
            this.onActiveClick?.Invoke(this);
        }

        void Update()
        {
            if (_active)
            {
                this.RefreshTime();
            }
        }
    }
}
