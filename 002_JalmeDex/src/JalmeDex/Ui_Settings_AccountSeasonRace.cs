/*
 * Season race section of the settings panel. On enable it hides its parts and stays off while a
 * season competition is running or still locked; otherwise it fetches the competition list from
 * NetSeasonRace. Once the list arrives, Refresh shows the scroll view and starts a countdown that
 * redraws the end time and, when the time runs out, clears the season data. The rank view is
 * created on demand, with a blocking mask kept up until it is destroyed. ClearServerSave blanks
 * the season race save slot on the server before clearing it locally.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using Season;

namespace JalmeDex
{
    public class Ui_Settings_AccountSeasonRace : MonoBehaviour
    {
        [SerializeField] private Text _textTitle;
        [SerializeField] private Text _text_endTime;
        [SerializeField] private GameObject _item;

        [Header("——Solt——")]
        [SerializeField] private GameObject _joinGo;
        [SerializeField] private GameObject _continueGo;

        [SerializeField] private Text _name;
        [SerializeField] private Text _lv;

        [SerializeField] private RefGameObject _rankView;

        [SerializeField] private RectTransform _scrollView;

        private SeasonRankUI m_uiSeasonRank;
        [SerializeField] private GameObject _rankZhezhao;

        [SerializeField] private GameObject _raceSlot;
        [SerializeField] private Sprite _gem;
        [SerializeField] private Sprite _gold;
        [SerializeField] private Sprite _coin;
        [SerializeField] private Sprite _seasonCoin;
        [SerializeField] private Text _UpRunkDescText;

        private void OnEnable()
        {
            _raceSlot.SetActive(false);
            _rankZhezhao.gameObject.SetActive(false);
            _scrollView.gameObject.SetActive(false);
            if (Game_SaveLoad.inSeasonCompet || Check.isSeasonCompetUnlocked() == false)
            {
                // Deactivating from inside OnEnable also runs OnDisable, which tears down the rank
                // view and extra items.
                gameObject.SetActive(false);
                return;
            }
            StartCoroutine(GetCompetList());
        }

        private void OnDisable()
        {
            // The rank view and every child of the item's parent except index 0 are destroyed.
            // Stopping coroutines halts the countdown and any pending fetch, so a later enable
            // starts fresh.
            if (m_uiSeasonRank)
                m_uiSeasonRank.gameObject.safeDestory();

            for (int i = 1; i < _item.transform.parent.childCount; i++)
            {
                _item.transform.parent.GetChild(i).gameObject.safeDestory();
            }
            StopAllCoroutines();
        }

        IEnumerator GetCompetList()
        {
            System.Action onOK = () =>
            {
                Refresh();
            };
            // Waits on the network coroutine, whose completion callback calls Refresh; nothing is
            // shown unless that callback runs.
            yield return StartCoroutine( NetSeasonRace.rInst.GetCompetList(()=>
            {
                onOK();
            }));
        }

        private void Refresh()
        {
            InitItem();
            _scrollView.gameObject.SetActive(true);
            StartCoroutine(coUpdateTime());
            gameObject.SetActive(true);
        }

        public void ClearServerSave(System.Action onOk = null, System.Action onError = null)
        {
            _scrollView.gameObject.SetActive(false);
            // The screen stays locked until the save reply arrives; on failure the scroll view
            // stays hidden.
            Game_GlbFunc.screenLock("", true);
            // An empty dictionary is serialized for the season race slot and uploaded, so the
            // server copy is blanked before the local save is cleared in the success callback.
            var saveStr = JsonRW.saveStr(new Dictionary<string, object>(),true, Game_SaveLoad.rSeasonRaceSlot);
            Ex_DataNetOp.SaveArchiveByOrder(Game_SaveLoad.rSeasonRaceSlot, saveStr, () =>
            {
                Game_SaveLoad.clearSave(Game_SaveLoad.rSeasonRaceSlot);
                // The analytics event carries the role id and the slot joined by '@' to the UTC
                // deletion time.
                Game_ExFunc.sendGa("data", new string[3] { "Role_Del", Game_SaveLoad.rwRoleId, Game_SaveLoad.rSeasonRaceSlot+"@"+System.DateTime.UtcNow});
                _scrollView.gameObject.SetActive(true);
                Game_GlbFunc.screenLock("", false);
                onOk?.Invoke();
            }, () => 
            {
                Game_GlbFunc.screenLock("", false);
                Ex.showTip(Ex.local("tip_net_failed"), Color.yellow);
                onError?.Invoke();
            });
        }

        public void InitItem()
        {
            _item.gameObject.SetActive(false);
        }

        IEnumerator coUpdateTime()
        {
            bool shown = false;
            while (true)
            {
                // A missing season or empty end time ends the loop, which clears the season data
                // and reruns the enable checks only if a countdown was shown before.
                if (NetSeasonRace.rInst.rCurCompet == null || NetSeasonRace.rInst.rCurCompet.endTime.isNull())
                    break;
                // Server time is read as ticks and compared with the parsed end time; the loop
                // stops once that time is passed.
                System.DateTime localTime = new System.DateTime(Game_SaveLoad.rTimeOnServer);
                System.DateTime target = System.DateTime.Parse(NetSeasonRace.rInst.rCurCompet.endTime);
                if (localTime > target)
                {
                    break;
                }
                System.TimeSpan totalTime = target - localTime;
                string timeStr = string.Empty;
                // At 24 hours or more the text shows days and hours, so 30h 15m left gives 1 day 6
                // hour. Below that it shows hours and minutes, for example 5 hour 20 minute.
                if (totalTime.TotalHours >= 24)
                {
                    timeStr = string.Format("{0}{1} {2}{3}", totalTime.Days, Ex.local("ui_day"), totalTime.Hours, Ex.local("ui_hour"));
                }
                else
                {
                    timeStr = string.Format("{0}{1} {2}{3}", totalTime.Hours, Ex.local("ui_hour"), totalTime.Minutes, Ex.local("ui_minute"));
                }
                Ex.textSetLocal(_text_endTime, string.Format(Ex.local("ui_seasonRace_endTime"), timeStr), LangPack.rFontL);
                shown = true;
                // A realtime wait keeps the countdown updating even when the game time scale is
                // zero.
                yield return new WaitForSecondsRealtime(5f);
            }
            NetSeasonRace.rInst.ClearData();
            if (shown)
                OnEnable();
            else
                _scrollView.gameObject.SetActive(false);
        }

        public void ui_btnShowRule()
        {
        }

        public void ui_btnCreatSlot(bool isClear)
        {
        }

        public void ui_btnRankView()
        {
            // The rank UI is instantiated from the loaded prefab only when none exists, then
            // reused.
            if (m_uiSeasonRank == null)
                m_uiSeasonRank = Glb.glbInst(_rankView.loaded).GetComponent<SeasonRankUI>();
            m_uiSeasonRank.RefreshRankPair(0);
            m_uiSeasonRank.ui_clickRankBtn(1);
            StartCoroutine(coCheckRankVeiwClose());
        }

        private IEnumerator coCheckRankVeiwClose()
        {
            _rankZhezhao.gameObject.SetActive(true);
            // Unity's null check treats a destroyed object as false, so the mask stays up exactly
            // until the rank UI is destroyed.
            while (m_uiSeasonRank)
            {
                yield return null;
            }
            _rankZhezhao.gameObject.SetActive(false);
        }
    }
}
