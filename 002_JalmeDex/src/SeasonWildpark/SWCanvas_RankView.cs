/*
 * Shows the season-wide boss damage ranking and the player's own rank. OnEnable loads the list
 * into a static cache. A fresh server request, with a retry dialog on failure, is made unless
 * isLocked for the "SWAllRankLoad" key answers true while a list is cached. Refresh reuses pooled
 * copies of a template row and numbers them from 1. The player's rank and damage come from the
 * list when the player is found, and otherwise from the local damage record. Row clicks come back
 * through BtnSelectRankItem, which keeps at most one row selected.
 */
using CommonCode;
using DataNet;
using JalmeDex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static JalmeDex.Ex;
using static JalmeDex.Game_ExFunc;
using static JalmeDex.Game_GlbFunc;
using static JalmeDex.Ex_DataNetOp;
using System;
using Ex = CommonCode.Ex;

namespace SeasonWildpark
{
    public class SWCanvas_RankView : MonoBehaviour
    {
        [SerializeField] private SWCanvas_RankItem _rankItem;
        [SerializeField] private Text _textSelfName;
        [SerializeField] private Text _textSelfRank;
        [SerializeField] private Text _textSelfDamage;
        [SerializeField] private GameObject _nullRankListDesc;
        private List<SWCanvas_RankItem> _rankItemList = new List<SWCanvas_RankItem>();
        private SWCanvas_RankItem _curSelectRankItem;
        /// <summary>
        /// Static, so the last loaded list outlives this view and is reused by LoadRankData on a
        /// later enable.
        /// </summary>
        public static BossRankList _rankList;

        private void OnEnable()
        {
            LoadRankData();
        }

        private void Start()
        {
            _rankItem.gameObject.SetActive(false);
        }

        public void Refresh()
        {
            if (_rankList == null || _rankList.rows == null || _rankList.rows.Count <= 0)
            {
                _nullRankListDesc.SetActive(true);
            }
            else
            {
                for (int i = 0; i < _rankList.rows.Count; i++)
                {
                    // The pool only grows. Existing rows are re-initialised, and a null entry
                    // leaves that row's previous content in place.
                    if (_rankItemList.Count <= i)
                    {
                        SWCanvas_RankItem item = Instantiate(_rankItem, _rankItem.transform.parent);
                        _rankItemList.Add(item);
                    }

                    var data = _rankList.rows[i];
                    if (data != null)
                    {
                        _rankItemList[i].Init(data, i + 1, BtnSelectRankItem);
                    }
                }
                _nullRankListDesc.SetActive(false);
            }

            RefreshRankSelf();
        }

        public void RefreshRankSelf()
        {
            Ex.textSet(_textSelfName, Game_SaveLoad.rwRoleName);
            TextBestFitExtention.MyBestFit(_textSelfName);
            //排名
            int findIndex = -1;
            //伤害量
            long damage = Game_SaveLoad.GetSWAlleDamageRecord();
            if (_rankList != null && _rankList.rows != null && _rankList.rows.Count > 0)
            {
                // Matches on both role id and server name. The displayed rank is the index plus
                // one, so index 0 shows "1".
                findIndex = _rankList.rows.FindIndex(val => val.userId == Game_SaveLoad.rwRoleId_real && val.serverName == Ex_DataNetOp.getServerName());
            }

            if (findIndex < 0)
            {
                textSetLocal(_textSelfRank, "ui_notRank");
                TextBestFitExtention.MyBestFit(_textSelfRank);
            }
            else
            {
                textSetLocal(_textSelfRank, (findIndex + 1).ToString());
                TextBestFitExtention.MyBestFit(_textSelfRank);
                damage = _rankList.rows[findIndex].damage;
            }

            Ex.textSet(_textSelfDamage, Ex.toKMBStr(damage));
            TextBestFitExtention.MyBestFit(_textSelfDamage);
        }

        /// <summary>
        /// Clicking the selected row again deselects it. Clicking a different row deselects the old
        /// one and selects the new one.
        /// </summary>
        public void BtnSelectRankItem(SWCanvas_RankItem item)
        {
            if (_curSelectRankItem != null)
            {
                _curSelectRankItem.ChangeSelectState(false);
            }

            if (item != _curSelectRankItem)
            {
                _curSelectRankItem = item;
                _curSelectRankItem.ChangeSelectState(true);
            }
            else
            {
                _curSelectRankItem = null;
            }
        }

        public void BtnShowAwardView()
        {
            var datas = SWConfig.instance.GetAllRankAwardInfo();
            if (datas == null)
            {
                return;
            }
            Season2.AComCanvas<Ui_RankRewardPresentation>.instance.Show(datas, "ui_seasonWildpark_allRankTitle");
        }

        public void LoadRankData()
        {
            if (_rankList != null && isLocked("SWAllRankLoad", 60f))
            {
                Refresh();
                return;
            }

            StartCoroutine(coLoadRankData());
        }

        public IEnumerator coLoadRankData()
        {
            Game_GlbFunc.screenLock("ui_loading");

            bool isFail = false;
            bool isWait = false;
            while (true)
            {
                isWait = true;
                isFail = false;
                // The callback sets isFail for a non-zero result and always clears isWait, so the
                // loop below never waits forever on a reply.
                HuntingBossDao.GetBossRankAll(Vals_Season.Inst._seasonID, (result, rankList) =>
                {
                    if (result == 0)
                    {
                        SWCanvas_RankView._rankList = rankList;
                    }
                    else
                    {
                        isFail = true;
                    }
                    isWait = false;
                });

                while (isWait)
                {
                    yield return null;
                }

                if (isFail)
                {
                    bool isReload = false;
                    isWait = true;

                    Game_ExFunc.popMsgBox("error", "tip_account_check_fail", "retry", false, () =>
                    {
                        isReload = true;
                        isWait = false;
                    }, () =>
                    {
                        isWait = false;
                    });

                    while (isWait)
                    {
                        yield return null;
                    }

                    // Retry loops back and sends a fresh request. Cancel breaks out with _rankList
                    // unchanged, so Refresh shows the last cached list, or the empty-list hint if
                    // there is none.
                    if (isReload)
                    {
                        continue;
                    }
                }

                break;
            }

            // The screen lock taken at the start is released only here, after the loop ends.
            Refresh();
            Game_GlbFunc.screenLock("ui_loading", false);
        }
    }
}
