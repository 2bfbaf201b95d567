/*
 * Drives the newcomer ranking window. Start hides the row template, registers the instance, fills
 * the player's own row from cache or the server, and starts a countdown chosen by the ranking
 * state. InitRankList redraws the list in a coroutine, reusing pooled row objects and cloning more
 * as needed. ShowRoleInfo opens one shared role panel for a clicked row, filled from the player's
 * own data, a local cache or a server request; a click counter drops replies that arrive after a
 * newer click. ui_destroy hides that panel and then calls the close callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using Season;
using JalmeDex;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using static CommonCode.Ex_GameObject;
using static JalmeDex.Check;
using Ex = CommonCode.Ex;

/// <summary>
/// 排行榜界面
/// </summary>
public class RankUI_NewComer : Ui_Generic_ex
{
    /// <summary>
    /// Set only by the instance getter; hasInst and Inst read it without creating anything.
    /// </summary>
    static RankUI_NewComer _instance;

    public static bool hasInst { get { return _instance != null; } }
    public static RankUI_NewComer Inst { get { return _instance; } }

    /// <summary>
    /// Loads and instantiates the "ui/RankUI_NewComer" resource on first access. Because Unity's
    /// null comparison treats a destroyed object as null, a new window is created after the old one
    /// is destroyed.
    /// </summary>
    public static RankUI_NewComer instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Instantiate(ResLoader.Load<RankUI_NewComer>("ui/RankUI_NewComer"));
            }
            return _instance;
        }
    }

    [SerializeField] RectTransform m_rtRankList;
    [SerializeField] Transform m_trfRankParent;
    [SerializeField] NewComerRankProto m_protoRank;
    [SerializeField] NewComerRankProto m_mySelfRank;
    [SerializeField] Text m_nullRankListDesc;
    [SerializeField] RefGameObject uiRankAward;
    [SerializeField] RefGameObject uiRuleview;
    [SerializeField] SkeletonAnimation roleAnimation;

    /// <summary>
    /// Pooled row objects; row i always shows entry i of _rankEntity, and extra rows stay hidden.
    /// </summary>
    List<NewComerRankProto> m_listRankInfo;

    /// <summary>
    /// The last list drawn; a null argument to InitRankList keeps it, so calling it with null
    /// redraws the previous data.
    /// </summary>
    List<DataNet.GlobalRankUserEntity> _rankEntity = new List<DataNet.GlobalRankUserEntity>();

    [SerializeField] RefGameObject m_panelRef;
    /// <summary>
    /// A single role panel instance reused across clicks; it is created in ShowRoleInfo and
    /// destroyed through HideRoleInfo.
    /// </summary>
    Ui_Generic m_curPanel;
    [SerializeField] Text m_textTimer;
    [SerializeField] GameObject m_textEnding;

    List<NewComerRankProto> RankInfoList
    {
        get
        {
            if (m_listRankInfo == null)
            {
                m_listRankInfo = new List<NewComerRankProto>();
            }
            return m_listRankInfo;
        }
    }

    System.Action m_onClose;
    public System.Action OnClose
    {
        get { return m_onClose; }
        set { m_onClose = value; }
    }

    /// <summary>
    /// Sends the open-board analytics event, activates the window and replaces any earlier close
    /// callback, which ui_destroy invokes.
    /// </summary>
    public void Show(System.Action onClose = null)
    {
        string evenId = "rookie_board_interact";
        var eventParam = new Dictionary<string, object>();
        eventParam.Add("action_type", "open_board");
        JalmeDex.Game_ExFunc.SendBI(evenId, eventParam);
        gameObject.SetActive(true);
        m_onClose = onClose;
    }
    void Start()
    {
        // The template row is hidden so it never appears as an entry; clones made from it are
        // activated individually.
        CommonCode.Ex_GameObject.to(m_protoRank.gameObject, false);
        Glb<RankUI_NewComer>.Inst = this;
        LoadSelfRank();
        InitTimerDisplay();
    }

    /// <summary>
    /// 初始化倒计时显示
    /// </summary>
    void InitTimerDisplay()
    {
        // The ending marker shows only in Showing. In Active, the end time comes from the server;
        // in Showing, it comes from the saved showing end; in any other state, the timer text is
        // hidden.
        var state = NewcomerRankState.rwState;

        if (m_textEnding != null)
            m_textEnding.SetActive(state == eNewcomerRankState.Showing);

        if (m_textTimer == null)
            return;

        if (state == eNewcomerRankState.Active)
        {
            roleAnimation.PlayAnimation( "sp_shangdian", true, null);
            NewComerRankDao.GetNewComerRankInfo(
                (result, reportEndAt) =>
                {
                    // The reply may arrive after the window is destroyed; Unity's null check on
                    // this returns false then, so the dead component is not touched.
                    if (this != null)   
                    {
                        if (result == 0 && reportEndAt > 0)
                        {
                            DateTime reportEndTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(reportEndAt).ToLocalTime();
                            m_textTimer.gameObject.SetActive(true);
                            StartCoroutine(CoRefreshTimer(reportEndTime, "ui_rank_newcomer_timer"));
                        }
                    }
                });
        }
        else if (state == eNewcomerRankState.Showing)
        {
            long showingEndTicks = JalmeDex.Game_SaveLoad.GetNewcomerRankShowingEndTime();
            if (showingEndTicks > 0)
            {
                DateTime showingEndTime = new DateTime(showingEndTicks);
                m_textTimer.gameObject.SetActive(true);
                StartCoroutine(CoRefreshTimer(showingEndTime, "ui_rank_newcomer_showTimer"));
            }
            SkeletonAnimationExetention.PlayAnimation(roleAnimation, "rod", true, null);
        }
        else
        {
            m_textTimer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Updates the text once per second in real time, so it is unaffected by time scale. When the
    /// active countdown reaches zero, it shows zero, rechecks the ranking state, waits 0.5 seconds
    /// and rebuilds the display, so a switch to Showing starts the showing countdown; if the state
    /// is still Active, InitTimerDisplay asks the server again. When the showing countdown ends, it
    /// rechecks the state and hides the text.
    /// </summary>
    IEnumerator CoRefreshTimer(DateTime endTime, string langId)
    {
        while (true)
        {
            TimeSpan remain = endTime - JalmeDex.Game_SaveLoad.rDateNow;
            if (remain.TotalSeconds <= 0)
            {
                if (langId == "ui_rank_newcomer_timer")
                {
                    Ex.textSet(m_textTimer, string.Format(Ex.local(langId), FormatRemainTime(TimeSpan.Zero)));
                    NewcomerRankState.CheckNewcomerRankState();
                    yield return new WaitForSecondsRealtime(0.5f);
                    InitTimerDisplay();
                }
                else
                {
                    NewcomerRankState.CheckNewcomerRankState();
                    m_textTimer.gameObject.SetActive(false);
                }
                yield break;
            }
            Ex.textSet(m_textTimer, string.Format(Ex.local(langId), FormatRemainTime(remain)));
            yield return new WaitForSecondsRealtime(1f);
        }
    }

    /// <summary>
    /// Shows only the two largest nonzero units: 1 day 5 hours 30 minutes gives days and hours,
    /// while 45 seconds gives seconds alone. TimeSpan.Zero falls through to "0" seconds.
    /// </summary>
    string FormatRemainTime(TimeSpan time)
    {
        if (time.Days > 0)
            return $"{time.Days}{Ex.local("ui_day")}{time.Hours}{Ex.local("ui_hour")}";
        else if (time.Hours > 0)
            return $"{time.Hours}{Ex.local("ui_hour")}{time.Minutes}{Ex.local("ui_minute")}";
        else if (time.Minutes > 0)
            return $"{time.Minutes}{Ex.local("ui_minute")}{time.Seconds}{Ex.local("ui_second")}";
        else
            return $"{time.Seconds}{Ex.local("ui_second")}";
    }

    /// <summary>
    /// The self row starts hidden and is shown only from a cached self rank that IsSelfInCachedList
    /// confirms. Otherwise it is requested from the server, cached and shown only if the rank is
    /// above 0.
    /// </summary>
    void LoadSelfRank()
    {
        if (m_mySelfRank == null) return;
        CommonCode.Ex_GameObject.to(m_mySelfRank.gameObject, false);
        if (NewComerRankCache.IsSelfInCachedList() && NewComerRankCache.selfRank != null)
        {
            CommonCode.Ex_GameObject.to(m_mySelfRank.gameObject, true);
            m_mySelfRank.SetRankData(NewComerRankCache.selfRank, true);
        }
        else
        {
            NewComerRankDao.GetMyNewComerRank((result, selfEntity) =>
            {
                if (this == null) return;
                Ex.log($"获取自己排行： {result} - {selfEntity} - {selfEntity?.rank}:");
                if (result == 0 && selfEntity != null && selfEntity.rank > 0)
                {
                    NewComerRankCache.selfRank = selfEntity;
                    CommonCode.Ex_GameObject.to(m_mySelfRank.gameObject, true);
                    m_mySelfRank.SetRankData(selfEntity, true);
                }
            });
        }
    }

    void OnDisable()
    {
        // Passes the panel prefab to Glb.glbInstDel, the counterpart of the Glb.glbInst call in
        // ShowRoleInfo, and stops this component's timer and list-filling coroutines.
        Glb.glbInstDel(m_panelRef.loaded);
        StopAllCoroutines();
    }

    private IEnumerator _getRankList;

    /// <summary>
    /// Stops any list fill already running before starting a new one, so two coroutines never write
    /// to the same rows.
    /// </summary>
    public void InitRankList(List<DataNet.GlobalRankUserEntity> rankEntity)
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
    }

    /// <summary>
    /// Hides every pooled row, then activates row i for entry i, cloning the template under
    /// m_trfRankParent when the pool runs short. Null entries are skipped and their rows stay
    /// hidden. It yields a frame after entries 0, 10, 20 and so on, so 50 entries span six frames.
    /// </summary>
    public IEnumerator GetRankList(List<DataNet.GlobalRankUserEntity> rankEntity)
    {
        foreach (var protoRank in RankInfoList)
        {
            CommonCode.Ex_GameObject.to(protoRank.gameObject, false);
        }

        if (rankEntity != null)
            _rankEntity =  rankEntity;

        // The empty-list text shows only when there are no entries.
        m_nullRankListDesc.gameObject.SetActive(_rankEntity.Count <= 0);

        for (int i = 0; i < _rankEntity.Count; ++i)
        {
            if (_rankEntity[i] == null)
                continue;

            if (RankInfoList.Count > i)
            {
                CommonCode.Ex_GameObject.to(RankInfoList[i].gameObject, true);
                // Marks the local player's own row, which matches both the real role id and the
                // server name.
                bool isArea = Game_SaveLoad.rwRoleId_real == _rankEntity[i].userId && _rankEntity[i].serverName == Ex_DataNetOp.getServerName();
                RankInfoList[i].SetRankData(_rankEntity[i], isArea);
            }
            else
            {
                var go = UnityEngine.Object.Instantiate(m_protoRank, m_trfRankParent);
                CommonCode.Ex_GameObject.to(go.gameObject, true);
                bool isArea = Game_SaveLoad.rwRoleId_real == _rankEntity[i].userId &&
                              _rankEntity[i].serverName == Ex_DataNetOp.getServerName();
                go.SetRankData(_rankEntity[i], isArea);
                RankInfoList.Add(go);
            }

            if (i % 10 == 0)
                yield return null;
        }
    }

    /// <summary>
    /// Unregisters the global instance, closes open descriptions and force-hides the role panel
    /// before the close callback runs.
    /// </summary>
    public override void ui_destroy()
    {
        base.ui_destroy();
        Glb<RankUI_NewComer>.Inst = null;
        JalmeDex.Game_ExFunc.closeAllDesc();
        HideRoleInfo(m_showId, true);
        OnClose?.Invoke();
    }

    /// <summary>
    /// Key in the form "userId_serverName"; for example, user 123 on "s1" gives "123_s1". A
    /// non-forced HideRoleInfo closes the panel only if its key still matches.
    /// </summary>
    string m_showId = "";
    /// <summary>
    /// Closes the previously clicked row's info and bumps checkId so that replies to earlier clicks
    /// are ignored. The panel is created once and reused. User id 0, or the local role id, opens
    /// the panel with no data; a locally cached role is shown at once; any other role is fetched
    /// from the server.
    /// </summary>
    public void ShowRoleInfo(int userId, string serverName, string userName, NewComerRankProto item)
    {
        if (_curRankItem && _curRankItem != item)
        {
            _curRankItem.HideInfo();
        }

        _curRankItem = item;
        checkId++;

        m_showId = userId.ToString() + "_" + serverName;

        if (m_curPanel == null)
        {
            var go = Glb.glbInst(m_panelRef.loaded);
            m_curPanel = go.GetComponent<Ui_Generic>();
        }

        var m_state = m_curPanel.GetComponent<Ui_SeasonRankRoleState>();
        m_state.onHideRoleInfo = HideRoleInfo;

        if (userId == 0 || userId.ToString() == Game_SaveLoad.rwRoleId)
        {
            m_state.setRole(false, false);
            m_curPanel.exInit();
        }
        else
        {
            var loadData = Season.SeasonDataOp.getLocalRankRole(userId, serverName);
            if (loadData != null)
            {
                m_state.setRole(false, false);
                var roleData = new ArenaRoleInfo();
                roleData._roleName = loadData.userName;
                roleData._userId = loadData.userId;
                roleData._arenaScore = loadData.score;
                roleData._arenaTag = loadData.tag;
                roleData._roleLv = loadData.roleLv;
                roleData._arenaLv = loadData.lv;
                // The stored data may be GZIP-compressed and is decompressed when detected before
                // CheckArenaData.
                roleData._roleData = JalmeDex.Check.CheckArenaData(SG_GZIP.isGZIPData(loadData.data)
                    ? SG_GZIP.Decompress(loadData.data)
                    : loadData.data);
                roleData._serverName = serverName;

                m_curPanel.exInit(roleData);
            }
            else
            {
                // Switches the state component to its (true, true) setting while the request runs;
                // success returns it to (false, false) and failure to (false, true).
                m_state.setRole(true, true);
                // Captures the click number. For example, clicking A (checkId 1) then B (checkId
                // 2) means A's reply, carrying curId 1, is not shown.
                var curId = checkId;

                Ex_DataNetOp.GetDataByUserId(userId, serverName, delegate(GlobalRankUserDataEntity entity)
                {
                    if (this == null) return;
                    if (entity != null && entity.data.isNotNull())
                    {

                        if (curId == checkId)
                        {
                            m_state.setRole(false, false);

                            var roleData = new ArenaRoleInfo();
                            roleData._roleName = entity.userName;
                            roleData._userId = entity.userId;
                            roleData._arenaScore = entity.score;
                            roleData._arenaTag = entity.tag;
                            roleData._roleLv = entity.roleLv;

                            roleData._roleData = JalmeDex.Check.CheckArenaData(SG_GZIP.isGZIPData(entity.data)
                                ? SG_GZIP.Decompress(entity.data)
                                : entity.data);
                            roleData._serverName = serverName;
                            roleData._arenaLv = entity.lv;
                            m_curPanel.exInit(roleData);
                        }

                        // Cached even when the reply is stale, so a later click on that role skips
                        // the request.
                        Season.SeasonDataOp.AddLocalRankRole(entity);
                    }
                    else
                    {
                        JalmeDex.Ex.showTip(Ex.local("ui_tip_getRankRoleFail"), Color.yellow, true, false, default(Color));
                        if (curId == checkId)
                        {
                            m_state.setRole(false, true);
                        }
                    }
                });
            }
        }
    }

    /// <summary>
    /// Assigned to the panel's onHideRoleInfo; it always force-hides.
    /// </summary>
    void HideRoleInfo()
    {
        HideRoleInfo("", true);
    }

    /// <summary>
    /// A forced hide closes the row info and destroys the panel at once. Otherwise, after 0.01
    /// seconds, the panel is destroyed only if user still equals m_showId. Hiding "123_s1" and then
    /// showing "456_s1" within that delay therefore keeps the new panel open.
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
        }
        else
        {
            Ex.delayCallAbsLite(0.01f, () =>
            {
                if (m_curPanel != null && user == m_showId)
                {
                    m_curPanel.ui_destroy();
                }
            });
        }
    }

    /// <summary>
    /// Incremented on every ShowRoleInfo call; in-flight requests compare it with their captured
    /// value.
    /// </summary>
    int checkId = 0;

    NewComerRankProto _curRankItem = null;
    public void ui_clickRankAward()
    {
        // Returns early when Ex.isLocked reports this key as locked; otherwise it opens the reward
        // view and sends the view-rewards analytics event.
        if (Ex.isLocked("ui_clickRankAward"))
            return;
        
        Instantiate(uiRankAward.loaded);
        string evenId = "rookie_board_interact";
        var eventParam = new Dictionary<string, object>();
        eventParam.Add("action_type", "view_rewards");
        JalmeDex.Game_ExFunc.SendBI(evenId, eventParam);
    }
    public void ui_clickRuleView()
    {
        if (Ex.isLocked("ui_clickRuleView"))
            return;

        var go = Instantiate(uiRuleview.loaded);
        if (go != null)
        {
            // The rule view is optional on the prefab; the text key is set only if that component
            // exists.
            go.GetComponent<JalmeDex.Ui_RuleView>()?.SetRuleText("ui_newcomer_rank_ruleDesc");
        }
    }
}
