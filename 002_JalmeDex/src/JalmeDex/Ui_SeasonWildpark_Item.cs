/*
 * Shows one season event entry, chosen by _type, with its open time window, its shop items and an
 * enter action. Init runs on every enable. It loads the entry's info from SWConfig and deactivates
 * the object when there is none. It then fills the time text and shop icons and starts a coroutine
 * that refreshes the time every 0.1 real seconds. The state is 'close' before the start time,
 * 'open' until the end time and 'end' after that, and only the open state lets a click load the
 * boss and show SeasonWildparkCanvas.
 */
namespace JalmeDex
{
    using Season2;
    using SeasonWildpark;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using Object = UnityEngine.Object;

    public class Ui_SeasonWildpark_Item : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private eSWType _type;
        [SerializeField]
        private CustomUiState _uiState;
        [SerializeField]
        private Text _textEndTime;
        [SerializeField]
        private GameObject _item;
        [SerializeField]
        private Text _textOpenTime;

        public Transform _enterBtn;

        /// <summary>
        /// Config record for _type. When it is null, Init deactivates the object and IsOpen returns
        /// false.
        /// </summary>
        private SeasonWildpark.SWInfo _info;

        /// <summary>
        /// True only from the start time up to, but not including, the end time. RefreshTime sets
        /// it and BtnEnter reads it.
        /// </summary>
        private bool _isOpen;
        /// <summary>
        /// Upper bound on shop icons shown; matching items beyond this count are not displayed.
        /// </summary>
        private int _shopMaxShowCount = 8;

        /// <summary>
        /// Clones of _item, reused across refreshes and created only when more icons are needed
        /// than exist.
        /// </summary>
        private List<GameObject> _shopItems = new List<GameObject>();

        public void Init()
        {
            _isOpen = false;
            _info = SingletonConfig<SWConfig>.instance.GetInfo(_type);
            if (_info == null)
            {
                (gameObject).SetActive(false);
                return;
            }
            RefreshTime();
            RefreshAward();
            // Unity stops a MonoBehaviour's coroutines when its GameObject is deactivated, so each
            // enable starts a fresh loop.
            base.StartCoroutine(coRefreshTime());
        }

        private void OnEnable()
        {
            Init();
        }

        private void RefreshTime()
        {
            // Both bounds are parsed from config strings on every call, about ten times per second
            // through the coroutine.
            DateTime sTime = DateTime.Parse(_info._startTime);
            DateTime eTime = DateTime.Parse(_info._endTime);
            DateTime now = Game_SaveLoad.rDateNow;
            // Both comparisons use >=, so at exactly the start time the entry is open, and at
            // exactly the end time it has ended.
            bool bOpen = now >= sTime;
            bool bEnd = now >= eTime;
            _isOpen = bOpen && !bEnd;
            if (bOpen)
            {
                _uiState.Change(bEnd ? "end" : "open");
                if (!bEnd)
                {
                    // Time left until the end; GetTimeStr reduces it to its two largest units.
                    TimeSpan t = eTime - now;
                    String strTime  = GetTimeStr(t);
                    CommonCode.Ex.textSet(_textEndTime, strTime);
                    _textEndTime.MyBestFit();
                }
            }
            else
            {
                _uiState.Change("close");
                // Before opening, shows the start as month and day joined by a dot, without zero
                // padding, inside the localized ui_startTime format.
                String str = $"{sTime.Month}.{sTime.Day}";
                CommonCode.Ex.textSet(_textOpenTime, string.Format(CommonCode.Ex.local("ui_startTime"), str));
                _textOpenTime.MyBestFit();
            }
        }

        /// <summary>
        /// Runs the same open test as RefreshTime without touching _isOpen or the UI, and loads
        /// _info on demand so it works before Init.
        /// </summary>
        public bool IsOpen()
        {
            if (_info == null)
            {
                _info = SingletonConfig<SWConfig>.instance.GetInfo(_type);
            }
            if (_info == null)
            {
                return false;
            }
            DateTime sTime = DateTime.Parse(_info._startTime);
            DateTime eTime = DateTime.Parse(_info._endTime);
            DateTime now = Game_SaveLoad.rDateNow;
            bool bOpen = now >= sTime;
            bool bEnd = now >= eTime;
            return bOpen && !bEnd;
        }

        private void RefreshAward()
        {
            // Only shop entries flagged _isEnterShow are shown.
            var items = CommonCode.Ex.findAll(SingletonConfig<SWConfig>.instance.GetShopInfo(_type)._itemInfo, (v)=>v._isEnterShow);
            
            var cnt = CommonCode.Ex.min(_shopMaxShowCount, items.Count);

            // The template _item stays hidden and serves only as the clone source. All pooled
            // clones are hidden before the needed ones are shown again.
            _item.SetActive(false);
            foreach (var go1 in _shopItems)
            {
                go1.SetActive(false);
            }
            for (int i = 0; i < cnt; i++)
            {
                Image goIcon;
                if (_shopItems.Count <= i)
                {
                    GameObject go = Object.Instantiate(_item, _item.transform.parent);
                    _shopItems.Add(go);
                }
                _shopItems[i].SetActive(true);
                // Each shown clone moves to sibling index 1, so later items land in front of
                // earlier ones. With three items, positions 1 to 3 hold item 2, item 1 and item 0.
                _shopItems[i].GetComponent<RectTransform>().SetSiblingIndex(1);
                goIcon = CommonCode.Ex.uiImage(_shopItems[i], "icon");
                goIcon.sprite = items[i]._itemData.GetIcon();
                // SetNativeSize uses the sprite's own size; the scale set below then shrinks it.
                goIcon.SetNativeSize();
                
                // Item and gem icons are scaled to 0.8 and every other reward type to 0.6.
                if (items[i]._itemData.rwType == Game_CompositeItem.eCompositeItem.item)
                {
                    goIcon.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                }
                else if(items[i]._itemData.rwType == Game_CompositeItem.eCompositeItem.gem)
                {
                    goIcon.transform.localScale = new Vector3(0.8f, 0.8f, 1);
                }
                else
                {
                    goIcon.transform.localScale = new Vector3(0.6f, 0.6f, 1);
                }
            }
        }

        public void RefreshSelectState(bool isSelect)
        {
            _uiState.Change(isSelect ? "select" : "unSelect");
        }

        /// <summary>
        /// Uses the two largest units that are nonzero: days and hours, else hours and minutes,
        /// else minutes and seconds, else seconds alone. For example, 1 day 5 hours 30 minutes
        /// gives 1 and 5 with the day and hour labels, and 45 seconds gives just 45 with the second
        /// label.
        /// </summary>
        public string GetTimeStr(TimeSpan time)
        {
            long dayTime = time.Days;
            long hourTime = time.Hours;
            long secondTime = time.Seconds;
            long minuteTime = time.Minutes;
            String str = "";
            if (dayTime > 0)
            {
                str = $"{dayTime}{CommonCode.Ex.local("ui_day")}{hourTime}{CommonCode.Ex.local("ui_hour")}";
            }else if (hourTime > 0)
            {
                str = $"{hourTime}{CommonCode.Ex.local("ui_hour")}{minuteTime}{CommonCode.Ex.local("ui_minute")}";
            }else if (minuteTime > 0)
            {
                str = $"{minuteTime}{CommonCode.Ex.local("ui_minute")}{secondTime}{CommonCode.Ex.local("ui_second")}";
            }
            else
            {
                str = $"{secondTime}{CommonCode.Ex.local("ui_second")}";
            }
            return str;
        }

        public IEnumerator coRefreshTime()
        {
            while (true)
            {
                RefreshTime();
                // A realtime wait keeps the countdown updating even when Time.timeScale is 0.
                yield return new WaitForSecondsRealtime(.1f);
            }
        }

        /// <summary>
        /// Does nothing unless the entry is open. A result of 0 from LoadBossInfo is the only case
        /// that shows the canvas.
        /// </summary>
        public void BtnEnter()
        {
            if (this._isOpen)
            {
                SWBattleManager.Instance.LoadBossInfo(this._info._bossId, this._info.rType, delegate (int result)
                {
                    if (result == 0)
                    {
                        AComCanvas<SeasonWildparkCanvas>.instance.Show(this._info);
                    }
                });
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Ignores a pointer release that ends a drag, so dragging across the item does not
            // enter it.
            if (!eventData.dragging)
            {
                this.BtnEnter();
                // The click sound plays whether or not BtnEnter acted.
                Ex.fmod_play("", "event:/UI/click_buttom", new Vector3(), null);
            }
        }
    }
}
