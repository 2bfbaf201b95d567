/*
 * Lists the gang buffs and lets the player spend their personal gang-fight score to activate or
 * extend one. Refresh shows the gang level and score and rebuilds one item for each configured
 * buff, with both item buttons sent to one handler. That handler checks the cost, sends the
 * reduced score to the server, and on success applies the buff locally, saves and redraws that
 * item. _connecting blocks a second purchase while a request is pending.
 */
namespace Season7
{
    using CommonCode;
    using Season2;
    using DataNet;
    using JalmeDex;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class S7GangBuffPanel : AS7GangPanel
    {
        public Text lvTxt;
        public Text scoreTxt;
        public S7UIGangBuffItem itemPre;
        private List<S7UIGangBuffItem> _nowItems = new List<S7UIGangBuffItem>();
        private bool _connecting;

        private void Start()
        {
            this.itemPre.gameObject.SetActive(false);
        }

        public override void Show()
        {
            base.Show();
            this.Refresh();
        }

        public void Refresh()
        {
            string gangStr = CommonCode.Ex.local("s7_label_gangLv");
            // The level is computed from the gang's exp through the config each time, not read
            // from stored data.
            int lv = S7Config.instance.CalGangLv(S7Data.Data.gangInfo.exp);
            this.lvTxt.text = gangStr + "Lv" + lv;
            
            GangMemberEntity entity = S7Data.Data.GetMyMemberInfo();
            string scoreStr = CommonCode.Ex.local("s7_label_myScore");
            this.scoreTxt.text = scoreStr + entity.gangFightScoring;

            foreach (S7UIGangBuffItem item in _nowItems)
            {
                GameObject.Destroy(item.gameObject);
            }
            _nowItems.Clear();

            for (int i = 0; i < S7Config.instance.data.gangBuffs.Count; i++)
            {
                // Items are cloned from the hidden template under its parent, and item i shows
                // buff index i.
                S7UIGangBuffItem item = GameObject.Instantiate(this.itemPre, this.itemPre.transform.parent);
                item.gameObject.SetActive(true);
                item.Show(i);
                item.onActiveClick = OnActiveBttClick;
                // Activate and extend share one handler, so extending charges the same cost as
                // activating.
                item.onExtendClick = OnActiveBttClick;
                _nowItems.Add(item);
            }

            // Because Refresh clears _connecting, a refresh during a pending request allows
            // another purchase to start.
            _connecting = false;
        }

        private void OnActiveBttClick(S7UIGangBuffItem item)
        {
            if (_connecting)
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                return;
            }
            
            GangMemberEntity entity = S7Data.Data.GetMyMemberInfo();
            S7GangBuffDomain gangBuff = S7Config.instance.GetGangBuff(item.index);

            // With a score of 120 and a cost of 150 the not-enough tip is shown; with a score of
            // 200 the request sends 50.
            if (entity.gangFightScoring < (int)gangBuff.cost)
            {
                JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_tip_noEnoughScore"));
                return;
            }

            _connecting = true;
            Game_GlbFunc.screenLock("", true, eScreenLock.none, "", null);
            // The reduced score is computed here and sent as an absolute value, not as an amount
            // to subtract.
            int newScore = entity.gangFightScoring - (int)gangBuff.cost;
            GangNetDao.updateMemberScoring(newScore, delegate (int code) {
                _connecting = false;
                Game_GlbFunc.screenLock("", false, eScreenLock.msgBlink, "", null);
                Debug.Log("激活公会buff:" + code);
                if (code == 0)
                {
                    // The local score and the buff change only after code 0; codes 10003 and 10005
                    // clear the cached load time and return to the main season canvas.
                    entity.gangFightScoring = newScore;
                    
                    S7Dao.ActiveGangBuff(item.index);
                    Game_SaveLoad.save();
                    
                    item.Refresh();
                    string scoreStr = CommonCode.Ex.local("s7_label_myScore");
                    this.scoreTxt.text = scoreStr + entity.gangFightScoring;
                }
                else if (code == 10003 || code == 10005)
                {
                    S7Data.Data.ClearLoadInfoCacheTime();
                    AS7ComCanvas<S7GangCanvas>.HideIfNotNull();
                    S7Canvas.instance.Show(-1);
                }
                else
                {
                    JalmeDex.Ex.showTip(CommonCode.Ex.local("s7_optFailed"));
                }
            });
        }

        /// <summary>
        /// Shows the cached score right away, then fetches this member from the server, puts the
        /// fetched entity into the member list in place of the cached one, and shows its score.
        /// </summary>
        public void RefreshScore()
        {
            GangMemberEntity entity = S7Data.Data.GetMyMemberInfo();
            string scoreStr = CommonCode.Ex.local("s7_label_myScore");
            this.scoreTxt.text = scoreStr + entity.gangFightScoring;
            
            GangNetDao.getGangMemberById(S7Data.Data.self.memberId, (int code, GangMemberEntity member) => {
                if (code == 0)
                {
                    int index = S7Data.Data.gangInfo.gangMembers.IndexOf(entity);
                    S7Data.Data.gangInfo.gangMembers[index] = member;
                    
                    this.scoreTxt.text = scoreStr + member.gangFightScoring;
                }
            });
        }
    }
}
