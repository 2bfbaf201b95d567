/*
 * Implements the season leaderboard screen. It requests the total rank list or the race rank list,
 * fills SeasonRankProto rows cloned from one hidden prototype, and filters them by item tag
 * through the m_tags buttons. Rows come from _rankEntity and the filter from _openTag; the
 * GetRankList coroutine reads both and is restarted whenever either changes. Clicking a row
 * reaches ShowRoleInfo, which fills one shared detail panel from a local cache or a network reply,
 * and checkId drops replies that are no longer current. HideRoleInfo and ui_destroy close that
 * panel, and ui_destroy also runs the OnClose callback.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DataNet;
using Season2;
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Season
{
    public class SeasonRankUI : Ui_Generic_ex
    {
        /// <summary>
        /// Filled lazily by the instance getter; HideIfNotNull acts only through it.
        /// </summary>
        private static SeasonRankUI _instance;

        [SerializeField] RectTransform m_rtRankList;
        [SerializeField] Transform m_trfRankParent;
        [SerializeField] SeasonRankProto m_protoRank;
        [SerializeField] Text m_nullRankListDesc;
        [SerializeField] SeasonRankUI_TagItem[] m_tags;
        /// <summary>
        /// Pair i belongs to rank id i: RefreshRankPair calls Show(true) on the pair matching
        /// m_curRankId and Show(false) on every other pair.
        /// </summary>
        [SerializeField] rankUIPair[] m_rankPairs;
        [Serializable]
        public class rankUIPair
        {
            public Button _rankBtn;
            public Button _rankBtn2;
            public Button _giftBtn;
            public GameObject[] _rankRes;
            /// <summary>
            /// A shown pair turns on its non-null _rankRes objects and the gift button and hides
            /// both rank buttons; a hidden pair does the reverse.
            /// </summary>
            public void Show(bool isShow)
            {
                if (this == null)
                {
                    return;
                }
                foreach (var rankRes in _rankRes)
                {
                    if (rankRes == null)
                    {
                        continue;
                    }
                    rankRes.SetActive(isShow);
                }
                _rankBtn.gameObject.SetActive(!isShow);
                _rankBtn2.gameObject.SetActive(!isShow);
                _giftBtn.gameObject.SetActive(isShow);
            }
        }
        /// <summary>
        /// InitRankRace disables these buttons and sets their alpha to 0 until a current season
        /// competition is known.
        /// </summary>
        [SerializeField] GameObject[] _rankRaceBtn;
        List<SeasonRankProto> m_listRankInfo;
        private Action m_onClose;
        /// <summary>
        /// Key userId_serverName of the row whose details were last requested; a non-forced
        /// HideRoleInfo destroys the panel only when its key still equals this.
        /// </summary>
        string m_showId = "";
        /// <summary>
        /// 0 means the total list and any other value the race list; it chooses the reward window
        /// and the rule text key.
        /// </summary>
        int m_curRankId = 0;

        [SerializeField]
        private GameObject m_titleNode;

        [SerializeField]
        RefGameObject m_panelRef;
        /// <summary>
        /// One detail panel shared by all rows, created in ShowRoleInfo when missing; a destroyed
        /// panel compares equal to null under Unity, so the next ShowRoleInfo creates a new one.
        /// </summary>
        private Ui_Generic m_curPanel;

        [SerializeField] RefGameObject ui_seasonReward;

        public Sprite[] _tagImages;

        [SerializeField] RefGameObject uiRuleview;


        public static SeasonRankUI instance
        {
            get
            {
                if (_instance == null)
                {
                    // The copy's Start registers it as Glb<SeasonRankUI>.Inst.
                    _instance = Instantiate(ResLoader.Load<SeasonRankUI>("ui/SeasonRankUI"));
                }
                return _instance;
            }
        }

        public static void HideIfNotNull()
        {
            if (_instance != null)
            {
                _instance.ui_destroy();
            }
        }


        List<SeasonRankProto> RankInfoList
        {
            get
            {
                if (m_listRankInfo == null)
                {
                    m_listRankInfo = new List<SeasonRankProto>();
                }

                return m_listRankInfo;
            }
        }

        public Action OnClose
        {
            get { return m_onClose; }
            set { m_onClose = value; }
        }

        /// <summary>
        /// Activating the object runs OnEnable and so InitRankRace; onClose replaces any earlier
        /// callback and is invoked from ui_destroy.
        /// </summary>
        public void Show(Action onClose = null)
        {
            gameObject.SetActive(true);
            m_onClose = onClose;
        }

        void OnEnable()
        {
            m_titleNode.to(true);
            StartCoroutine(InitRankRace());
        }

        /// <summary>
        /// Handle of the running GetRankList, kept so new data or a new filter can stop the earlier
        /// build before starting another.
        /// </summary>
        IEnumerator _getRankList;

        // Start is called before the first frame update
        void Start()
        {
            // The prototype is hidden so that it only serves as the template for Instantiate in
            // GetRankList.
            m_protoRank.gameObject.to(false);
            Glb<SeasonRankUI>.Inst = this;
            _openTag = new List<int>();
        }

        /// <summary>
        /// Closes the season reward window and the race reward canvas if they exist, and stops
        /// every coroutine, so a half-built list or a pending InitRankRace does not resume on the
        /// next enable.
        /// </summary>
        void OnDisable()
        {
            Glb.glbInstDel(m_panelRef.loaded);
            if (Glb<Ui_SeasonReward>.hasInst)
            {
                Glb<Ui_SeasonReward>.Inst.ui_destroy();
            }
            if (AComCanvas<SCompet.SCERankRewardCanvas>.instance)
            {
                AComCanvas<SCompet.SCERankRewardCanvas>.instance.ui_destroy();
            }
            StopAllCoroutines();
        }
        /// <summary>
        /// newId 0 requests the total list and any other id the race list. The panel is closed and
        /// the filter cleared first, but the pair buttons and m_curRankId change only once the
        /// reply arrives; the this == null check drops a reply that arrives after the screen is
        /// destroyed.
        /// </summary>
        public void ui_clickRankBtn(int newId)
        {
            if (CommonCode.Ex.isLocked("ui_clickRankBtn", 0.2f)) return;

            if (m_curPanel != null)
            {
                m_curPanel.ui_destroy();
            }
            for (int i = 0;i<_openTag.Count;i++)
            {
                m_tags[_openTag[i]].InitState();
            }
            _openTag.Clear();

            if (newId == 0)
            {
                JalmeDex.Ex_DataNetOp.getTotalRankList(rankEntity =>
                {
                    if (this == null) return;
                    RefreshRankPair(newId);
                    InitRankList(rankEntity);
                });
            }
            else
            {
                JalmeDex.Ex_DataNetOp.getTotalRaceRankList(rankEntity =>
                {
                    if (this == null) return;
                    RefreshRankPair(newId);
                    InitRankList(rankEntity);
                });
            }
        }

        /// <summary>
        /// Runs on every enable. The race buttons start disabled and invisible, stay that way while
        /// season competitions are locked, and are enabled only once rCurCompet is non-null.
        /// </summary>
        private IEnumerator InitRankRace()
        {
            foreach ( var obj in _rankRaceBtn )
            {
              obj.GetComponent<Button>().enabled = false;
              obj.GetComponent<CanvasGroup>().alpha = 0.0f;
            }

            if (!JalmeDex.Check.isSeasonCompetUnlocked())
            {
                yield break;
            }

            // code -1 means a reply is pending, 0 success and 1 failure; the request repeats until
            // a success. Example: a failure followed by a success runs GetCompetList twice.
            if (JalmeDex.NetSeasonRace.rInst.rCurCompet == null)
            {
                int code;
                do
                {
                    code = -1;
                    yield return JalmeDex.NetSeasonRace.rInst.GetCompetList(() => { code = 0; }, () => { code = 1; });
                    while (code < 0)
                    {
                        yield return null;
                    }
                }
                while (code != 0);
            }

            // A success can still leave rCurCompet null, in which case the buttons stay hidden.
            if (JalmeDex.NetSeasonRace.rInst.rCurCompet != null)
            {
                foreach (var obj in _rankRaceBtn)
                {
                    obj.GetComponent<Button>().enabled = true;
                    obj.GetComponent<CanvasGroup>().alpha = 1.0f;
                }
            }
        }

        /// <summary>
        /// Id 0 instantiates a new season reward window; any other id shows the race reward canvas
        /// singleton.
        /// </summary>
        public void ui_clickRankReward()
        {
            if (CommonCode.Ex.isLocked("ui_clickRankReward", 0.2f)) return;

            if (m_curRankId == 0)
            {
                Instantiate(ui_seasonReward.loaded);
            }
            else
            {
                Season2.AComCanvas<SCompet.SCERankRewardCanvas>.instance.Show();
            }
        }

        /// <summary>
        /// Starting the coroutine runs GetRankList at once up to its first yield, which comes after
        /// row 0. By then a non-null list has been stored in _rankEntity, so RefreshTag below
        /// counts the new data.
        /// </summary>
        public void InitRankList(List<GlobalRankUserEntity> rankEntity)
        {
            if (this == null) return;

            if (_getRankList == null)
            {
                _getRankList = GetRankList(rankEntity);
            }
            else
            {
                StopCoroutine(_getRankList);
                _getRankList = GetRankList(rankEntity);
            }
            StartCoroutine(_getRankList);

            RefreshTag();
        }

        /// <summary>
        /// Hides every row, then reuses row i when it exists and clones m_protoRank otherwise. Rows
        /// are added but never destroyed, so rows past the end of a shorter list stay hidden. A
        /// null argument keeps the previous _rankEntity.
        /// </summary>
        public IEnumerator GetRankList(List<GlobalRankUserEntity> rankEntity)
        {
            foreach (SeasonRankProto protoRank in RankInfoList)
            {
                protoRank.gameObject.to(false);
            }
            if (rankEntity != null)
            {
                _rankEntity = rankEntity;
            }
            // Null entries count towards this check but produce no row.
            m_nullRankListDesc.gameObject.SetActive(_rankEntity.Count <= 0);
            for (int i = 0; i < _rankEntity.Count; i++)
            {
                if (_rankEntity[i] == null)
                {
                    continue;
                }
                // index is the position findIndex reports for this entry's tag label within
                // _tagNames; it is compared with the open tags below.
                int index = CommonCode.Ex.findIndex(_tagNames, @var => @var == Vals.Inst.getItemLabel(_rankEntity[i].tag));
                if (RankInfoList.Count > i)
                {
                    // An empty _openTag means no filter; otherwise a row is activated only when
                    // its tag index is in _openTag.
                    if (_openTag.Count == 0 || _openTag.IndexOf(index) >= 0)
                    {
                        RankInfoList[i].gameObject.to(true);
                    }
                    else
                    {
                        RankInfoList[i].gameObject.to(false);
                    }
                    // Both the role id and the server name must match, so an equal id from another
                    // server is not treated as the viewer's own row.
                    bool bSelf = JalmeDex.Game_SaveLoad.rwRoleId_real == _rankEntity[i].userId && _rankEntity[i].serverName == JalmeDex.Ex_DataNetOp.getServerName();
                    RankInfoList[i].SetRankData(_rankEntity[i], bSelf);
                    ResetRankScoreToTime(RankInfoList[i]);
                }
                else
                {
                    SeasonRankProto go = Instantiate(m_protoRank, m_trfRankParent);
                    if (_openTag.Count == 0 || _openTag.IndexOf(index) >= 0)
                    {
                        go.gameObject.to(true);
                    }
                    else
                    {
                        go.gameObject.to(false);
                    }
                    bool bSelf = JalmeDex.Game_SaveLoad.rwRoleId_real == _rankEntity[i].userId && _rankEntity[i].serverName == JalmeDex.Ex_DataNetOp.getServerName();
                    go.SetRankData(_rankEntity[i], bSelf);
                    ResetRankScoreToTime(go);
                    RankInfoList.Add(go);
                }
                // Because i starts at 0, the frame yields after row 0 and then after rows 10, 20
                // and so on.
                if (i % 10 == 0) //每10个yield一次
                    yield return null;
            }

        }

        private void ResetRankScoreToTime(SeasonRankProto _proto)
        {
        }

        /// <summary>
        /// Counts entries per tag label and turns each count into a share of the whole list, with
        /// null entries included in the divisor. Example: 3 sword entries out of 12 give 3 / 12 *
        /// 100 = 25. With an empty list every percentage stays 0.
        /// </summary>
        private void RefreshTag()
        {
            int[] arr = new int[_tagNames.Length];
            foreach (var rank in _rankEntity)
            {
                if (rank == null)
                {
                    continue;
                }
                int index = CommonCode.Ex.findIndex(_tagNames, @var => @var == Vals.Inst.getItemLabel(rank.tag));
                if (index != -1)
                {
                    arr[index]++;
                }
            }
            float[] percent = new float[_tagNames.Length];
            float total = 0;
            for (int i = 0; i < arr.Length; i++)
            {
                if (_rankEntity.Count > 0)
                {
                    percent[i] = arr[i] / (float)_rankEntity.Count * 100;
                    total += (float)Math.Round(percent[i], 0);
                }
                // The loop runs over all of _tagNames, so m_tags and _tagImages need at least
                // eight entries; each button's callback routes to ui_OnClickTag.
                m_tags[i].Init(i, (index, enabled) => ui_OnClickTag(index, enabled), _tagImages[i], percent[i]);
            }
        }

        /// <summary>
        /// This order fixes the tag index shared by m_tags, _tagImages, the percentages and
        /// _openTag.
        /// </summary>
        private string[] _tagNames = new string[] { "prop_sword", "prop_axe", "prop_hammer", "prop_dagger", "prop_equip_shield", "prop_wand", "prop_staff", "prop_bow" };
        List<int> _openTag = new List<int>();
        /// <summary>
        /// Last non-null list given to GetRankList; it starts empty so RefreshTag and ui_OnClickTag
        /// can run before any reply.
        /// </summary>
        List<GlobalRankUserEntity> _rankEntity = new List<GlobalRankUserEntity>();

        public void RefreshRankPair(int newId)
        {
            if (this == null)
            {
                return;
            }

            m_curRankId = newId;
            for (int i = 0;i<m_rankPairs.Length;i++)
            {
                m_rankPairs[i].Show(i == m_curRankId);
            }
        }

        /// <summary>
        /// At most one tag stays open. Earlier open buttons are reset, and the index is added only
        /// when enabled, so a click with enabled false removes the filter. The rows are then
        /// rebuilt from the stored _rankEntity without a new request.
        /// </summary>
        public void ui_OnClickTag(int index, bool enabled)
        {
            for (int i = 0; i < _openTag.Count; i++)
            {
                m_tags[_openTag[i]].InitState();
            }
            _openTag.Clear();
            if (enabled)
            {
                _openTag.Add(index);
            }
            
            if (_getRankList == null)
            {
                _getRankList = GetRankList(_rankEntity);
            }
            else
            {
                StopCoroutine(_getRankList);
                _getRankList = GetRankList(_rankEntity);
            }
            StartCoroutine(_getRankList);
        }

        public void ui_OnClickRankInfo()
        {
            if (CommonCode.Ex.isLocked("ui_OnClickRankInfo", 0.2f)) return;

            GameObject ui = Instantiate(uiRuleview.loaded);
            if (ui != null)
            {
                // The rule text key follows m_curRankId: the total-list description for 0, the
                // race description otherwise.
                ui.GetComponent<JalmeDex.Ui_RuleView>()?.SetRuleText(m_curRankId == 0 ? "ui_s_rankNew_desc" : "ui_s_rankRace_desc");
            }
        }

        /// <summary>
        /// Clears the global registration and closes descriptions. It then force-hides the open row
        /// and panel at once rather than after the delayed key check, and finally invokes OnClose.
        /// </summary>
        public override void ui_destroy()
        {
            base.ui_destroy();
            Glb<SeasonRankUI>.Inst = null;
            Game_ExFunc.closeAllDesc();
            HideRoleInfo(m_showId, true);
            m_onClose?.Invoke();
        }

        /// <summary>
        /// Incremented by each ShowRoleInfo; a reply updates the panel only if checkId still equals
        /// the value captured for its request. Example: open A (1), then B (2); A's reply sees 1 !=
        /// 2 and is only cached.
        /// </summary>
        private int checkId = 0;
        private SeasonRankProto _curRankItem;
        /// <summary>
        /// Closes the previously open row if it is a different one, records the key and makes sure
        /// the panel exists. It then fills the panel in one of three ways: without role info for
        /// the viewer (id 0 or equal to rwRoleId), from the SeasonDataOp cache, or from a
        /// GetDataByUserId reply after setRole(true, true).
        /// </summary>
        public void ShowRoleInfo(int userId, string serverName, string userName,SeasonRankProto item)
        {
            if (_curRankItem && _curRankItem != item)
            {
                _curRankItem.HideInfo();
            }
            _curRankItem = item;
            checkId++;
            m_showId = userId + "_" + serverName;

            if (m_curPanel == null)
            {
                GameObject ui = Glb.glbInst(m_panelRef.loaded);
                m_curPanel = ui.GetComponent<Ui_Generic>();
            }

            Ui_SeasonRankRoleState m_state = m_curPanel.GetComponent<Ui_SeasonRankRoleState>();
            // The panel's hide callback goes to the parameterless overload, which always
            // force-hides.
            m_state.onHideRoleInfo = HideRoleInfo;

            if (userId == 0 || userId.ToString() == JalmeDex.Game_SaveLoad.rwRoleId)
            {
                m_state.setRole(false, false);
                m_curPanel.exInit();
                return;
            }
            
            GlobalRankUserDataEntity localInfo = SeasonDataOp.getLocalRankRole(userId, serverName);
            if (localInfo != null)
            {

                m_state.setRole(false, false);
                ArenaRoleInfo roleInfo = new ArenaRoleInfo();
                roleInfo._roleName = localInfo.userName;
                roleInfo._userId = localInfo.userId;
                roleInfo._arenaScore = localInfo.score;
                roleInfo._arenaTag = localInfo.tag;
                roleInfo._roleLv = localInfo.roleLv;
                roleInfo._arenaLv = localInfo.lv;
                // Data is decompressed only when isGZIPData reports GZIP, then passed through
                // CheckArenaData.
                roleInfo._roleData = Check.CheckArenaData(SG_GZIP.isGZIPData(localInfo.data) ? SG_GZIP.Decompress(localInfo.data) : localInfo.data);
                roleInfo._serverName = serverName;

                m_curPanel.exInit(roleInfo);
            }
            else
            {
                m_state.setRole(true, true);
                int curId = checkId;
                Ex_DataNetOp.GetDataByUserId(userId, serverName, (infoData) =>
                {
                    if (this == null) return;
                    if (infoData != null&& CommonCode.Ex.isNotNull(infoData.data))
                    {
                        if (curId == checkId)
                        {
                            m_state.setRole(false, false);
                            ArenaRoleInfo roleInfo = new ArenaRoleInfo();
                            roleInfo._roleName = infoData.userName;
                            roleInfo._userId = infoData.userId;
                            roleInfo._arenaScore = infoData.score;
                            roleInfo._arenaTag = infoData.tag;
                            roleInfo._roleLv = infoData.roleLv;
                            roleInfo._roleData = Check.CheckArenaData(SG_GZIP.isGZIPData(infoData.data) ? SG_GZIP.Decompress(infoData.data) : infoData.data);
                            roleInfo._serverName = serverName;
                            roleInfo._arenaLv = infoData.lv;

                            m_curPanel.exInit(roleInfo);
                        }
                        // Every non-empty reply is cached, even one that is no longer current, so
                        // reopening that player takes the cached path.
                        SeasonDataOp.AddLocalRankRole(infoData);
                    }
                    else
                    {
                        // On failure a tip is shown, but setRole changes only if this request is
                        // still the latest.
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("ui_tip_getRankRoleFail"));
                        if (curId == checkId)
                        {
                            m_state.setRole(false, true);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// The empty key is never compared, because forceHide returns before the key check.
        /// </summary>
        private void HideRoleInfo()
        {
            HideRoleInfo("", true);
        }
        /// <summary>
        /// With forceHide the open row and the panel close at once. Otherwise only the panel is
        /// destroyed, inside the callback passed to delayCallAbsLite with 0.01f, and only if user
        /// equals m_showId when that callback runs. So a hide for row A that runs after row B
        /// opened leaves B's panel.
        /// </summary>
        public void HideRoleInfo(string user, bool forceHide = false)
        {
            if (forceHide)
            {
                if (_curRankItem != null)
                { 
                    _curRankItem.HideInfo();
                }
                if (m_curPanel != null)
                {
                    m_curPanel.ui_destroy();
                }
                return;
            }
            CommonCode.Ex.delayCallAbsLite(0.01f, () =>
            {
                if (m_curPanel!=null&&user == m_showId)
                {
                    m_curPanel.ui_destroy();
                }
            });
        }
    }
}
