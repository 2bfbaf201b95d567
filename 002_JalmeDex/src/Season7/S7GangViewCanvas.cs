/*
 * Shows one gang's details and member list and lets the player join. Show resets the apply flag,
 * stores the entity and the hide callback, then calls Refresh. Refresh fills the texts, builds
 * member rows from the entity or from a network load, and picks which join button to show. A join
 * click saves the current build first, then sends the apply request. The reply code decides
 * whether the panel hides, shows a tip, or flags a season-canvas reload for Hide. Hide does that
 * reload, or else reports to _onHide whether an application went out.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using Season2;
using JalmeDex;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Season7
{
    [Path("Canvas_S7/S7GangViewCanvas", true, true)]
    public class S7GangViewCanvas : AS7ComCanvas<S7GangViewCanvas>
    {
        public Text gangNameTxt;
        public Text gangIdTxt;
        public Text lvTxt;
        public Image lvBar;
        public Text expTxt;
        public Text memberCountTxt;
        public Text gangMasterTxt;
        public Text battleRecordTxt;
        public Text desTxt;
        /// <summary>
        /// Template row, hidden in Start. Each member row is a clone placed under the template's
        /// parent.
        /// </summary>
        public S7UIMemberItem memberItemPre;
        // 加入按钮
        public GameObject joinBtt;
        // 申请加入按钮
        public GameObject applyJoinBtt;
        
        /// <summary>
        /// Entity on display. LoadMembers and the join flow write back into it through gangMembers
        /// and isApplay.
        /// </summary>
        private GangInfoEntity _gangInfo;
        /// <summary>
        /// Receives _hasApplyJoin on hide, unless a reload on hide is pending.
        /// </summary>
        private Action<bool> _onHide;
        private List<S7UIMemberItem> _memberList = new List<S7UIMemberItem>();
        /// <summary>
        /// Cleared at each Show and sent to _onHide, so the caller can tell whether an application
        /// was made.
        /// </summary>
        private bool _hasApplyJoin = false;
        /// <summary>
        /// When true, Hide clears the load cache time, hides any join or create canvas and reshows
        /// the season canvas, and it skips _onHide. Being serialized, its start value can come from
        /// the inspector.
        /// </summary>
        [SerializeField]
        private bool _needRefreshOnHide = false;

        protected override void Start()
        {
            base.Start();
            // Keeps the template from showing as a row of its own.
            memberItemPre.gameObject.SetActive(false);
        }

        public override void Hide()
        {
            base.Hide();
            if (_needRefreshOnHide)
            {
                S7Data.Data.ClearLoadInfoCacheTime();
                AS7ComCanvas<S7JoinOrCreateCanvas>.HideIfNotNull();
                S7Canvas.instance.Show(-1);
                return;
            }
            _onHide?.Invoke(_hasApplyJoin);
        }

        public void Show(GangInfoEntity gangInfo, Action<bool> onHide)
        {
            // Reset before base.Show, so an earlier application does not carry over to this gang.
            _hasApplyJoin = false;
            base.Show();
            _onHide = onHide;
            _gangInfo = gangInfo;
            Refresh();
        }

        private void Refresh()
        {
            gangMasterTxt.text = _gangInfo.masterGUserName;
            gangNameTxt.text = _gangInfo.gangName;
            gangIdTxt.text = _gangInfo.gangId.ToString() ?? "";
            int gangMaxLvl = SingletonConfig<S7Config>.instance.data.gangLvExps.Length;
            // From the gang's total exp, this derives the level, whether it is the max level,
            // lvExp and the bar fill.
            SingletonConfig<S7Config>.instance.data.CalGangLv(_gangInfo.exp, out int gangLv, out bool isMax, out long lvExp, out float fillAmount);
            lvTxt.text = "LV:" + gangLv.ToString();
            // At max level the bar is full and the text reads MAX instead of a ratio.
            if (isMax)
            {
                lvBar.fillAmount = 1;
                expTxt.text = "MAX";
            }
            else
            {
                lvBar.fillAmount = fillAmount;
                // Total exp over lvExp, e.g. exp 350 and lvExp 500 show "350/500".
                expTxt.text = _gangInfo.exp.ToString() + "/" +  lvExp.ToString();
            }

            memberCountTxt.text = _gangInfo.gangCurNum.ToString() + "/" + _gangInfo.maxLimit.ToString();
            gangMasterTxt.text = _gangInfo.masterGUserName;
            string battleRecordStr = CommonCode.Ex.local("s7_gang_battleRecord");
            // The localized text is a format whose three slots take victorNum, failNum and tieNum
            // in that order.
            battleRecordStr = string.Format(battleRecordStr, _gangInfo.victorNum, _gangInfo.failNum, _gangInfo.tieNum);
            battleRecordTxt.text = battleRecordStr;
            desTxt.text = _gangInfo.introduce;
            // 显示列表
            foreach (S7UIMemberItem item in _memberList)
            {
                Destroy(item.gameObject);
            }
            _memberList.Clear();
            // A null or empty list triggers a request. Otherwise the members already on the entity
            // are drawn with no request.
            if (_gangInfo.gangMembers == null || _gangInfo.gangMembers.Count == 0)
            {
                LoadMembers();
            }
            else
            {
                RenderMembers();
            }
            
            // Both buttons are hidden when isApplay is 1 or the gang is full. Otherwise FREEENTER
            // shows the join button, PLAYENTER shows the apply button, and any other condition
            // shows neither.
            if (_gangInfo.isApplay == 1)
            {
                joinBtt.SetActive(false);
                applyJoinBtt.SetActive(false);
            }
            else
            {
                if (_gangInfo.gangCurNum >= _gangInfo.maxLimit)
                {
                    joinBtt.SetActive(false);
                    applyJoinBtt.SetActive(false);
                }
                else
                {
                    if (_gangInfo.enterGangCond == EnterGangCondtion.FREEENTER)
                    {
                        joinBtt.SetActive(true);
                        applyJoinBtt.SetActive(false);
                    }
                    else if(_gangInfo.enterGangCond == EnterGangCondtion.PLAYENTER)
                    {
                        joinBtt.SetActive(false);
                        applyJoinBtt.SetActive(true);
                    }
                    else
                    {
                        joinBtt.SetActive(false);
                        applyJoinBtt.SetActive(false);
                    }
                }

            }
        }

        private void LoadMembers()
        {
            // Captured so that a reply arriving after another gang has been shown is dropped.
            int expectGangId = _gangInfo.gangId;
            GangNetDao.getGangMemberList(expectGangId, (code, info) =>
            {
                if (code == 0)
                {
                    // The reply can arrive after the canvas is destroyed or hidden. Unity's
                    // overloaded this != null test and activeInHierarchy stop writes into such a
                    // view.
                    if (this != null && gameObject.activeInHierarchy && _gangInfo.gangId == expectGangId)
                    {
                        _gangInfo.gangMembers = info.rows;
                        RenderMembers();
                        if (info.rows != null)
                        {
                            // The first MASTER entry's name replaces the masterGUserName that
                            // Refresh showed.
                            foreach (GangMemberEntity member in info.rows)
                            {
                                if (member.identity == GangIdentity.MASTER)
                                {
                                    gangMasterTxt.text = member.gameUserName;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // On a failed load only a tip appears, and the list stays empty.
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_errorLoadMembers"));
                }
            });
        }
        
        private void RenderMembers()
        {
            // Old rows are removed first, so a second call does not double the list.
            foreach (S7UIMemberItem item in _memberList)
            {
                Destroy(item.gameObject);
            }
            _memberList.Clear();
            if (_gangInfo.gangMembers == null)
            {
                return;
            }
            for (int i = 0; i < _gangInfo.gangMembers.Count; i++)
            {
                GangMemberEntity member = _gangInfo.gangMembers[i];
                S7UIMemberItem item = Instantiate(memberItemPre, memberItemPre.transform.parent);
                // The row's index equals its position in gangMembers.
                item.index = i;
                item.gameObject.SetActive(true);
                item.Show(member);
                _memberList.Add(item);
            }
        }

        public void UI_JoinBttClick()
        {
            // Repeats the full and applied checks from Refresh, because the entity may have
            // changed since the buttons were set.
            if (_gangInfo.gangCurNum >= _gangInfo.maxLimit)
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_gangMemberFull"));
                return;
            }
            if (_gangInfo.isApplay == 1)
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_hasApplyJoin"));
                return;
            }
            // Everything below runs only from the confirm callback.
            Game_ExFunc.popMsgBox("hint", CommonCode.Ex.local("s7_joinGang_sure"), "ok", false, () =>
            {
                // The screen stays locked across both requests, and each result path below
                // releases it.
                Game_GlbFunc.screenLock("", true, eScreenLock.msgBlink, "", null);
                // The build is saved with the Attack AI type first. A non-zero result stops the
                // join before any apply request.
                S7Dao.SaveNowBD(SimulateAIType.Attack, result =>
                {
                    if (result == 0)
                    {
                        string gameUserName = Game_SaveLoad.rwRoleName;
                        string serverName = DataNetManager.nowServerName;
                        int level = Game_SaveLoad.rwRoleLv;
                        string headIconID = Game_SaveLoad.rwHeadIconId;
                        GangNetDao.applyEnterGang(_gangInfo.gangId, _gangInfo.gangName, gameUserName,
                            serverName, level, headIconID, code =>
                            {
                                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
                                if (code == 0)
                                {
                                    // Codes 0 and 10009 take the same path: the entity is marked
                                    // applied, and Hide reports true to _onHide.
                                    _gangInfo.isApplay = 1;
                                    _hasApplyJoin = true;
                                    Hide();
                                }
                                else if (code == 10009)
                                {
                                    _gangInfo.isApplay = 1;
                                    _hasApplyJoin = true;
                                    Hide();
                                }
                                else if (code == 10032)
                                {
                                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_gangMemberFull"));
                                }
                                else if (code == 10034)
                                {
                                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_cantJoin_inBattle"));
                                }
                                else if (code == 10003)
                                {
                                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_gangNotExist"));
                                }
                                else if (code == 10002)
                                {
                                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_existGang_cantJoin"));
                                    // For code 10002 the panel stays open, and the next Hide
                                    // reloads the season canvas instead of calling _onHide.
                                    _needRefreshOnHide = true;
                                }
                                else
                                {
                                    // Any other code still sets _hasApplyJoin, so a later Hide
                                    // reports true to _onHide.
                                    _hasApplyJoin = true;
                                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_joinGangFailed"));
                                }
                            });
                    }
                    else
                    {
                        Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
                        Debug.Log("创建公会前保存BD信息失败:" + result);
                        JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                    }
                });
            });
        }
    }
}
