/*
 * Battle tab of the mode's main canvas, driven by the static SeasonWildparkCanvas._info. It lists
 * that info's bosses, the leaderboard in SWBattleManager._dicRankList for its type, the player's
 * own rank and score, and the blessing skill description. Templates are hidden in Start; clones
 * are created on demand and reused on later refreshes. BtnRefresh reloads boss data through
 * SWBattleManager and redraws on result 0, and rank rows can be selected one at a time.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using DataNet;
using UnityEngine;
using UnityEngine.UI;

namespace SeasonWildpark {
    public class SWCanvas_BattleView : MonoBehaviour {
        [SerializeField]
        SWCanvas_BattleView_BossItem _bossItem;
        [SerializeField]
        SWCanvas_RankItem _rankItem;
        [SerializeField]
        Text _textSelfName;
        [SerializeField]
        Text _textSelfRank;
        [SerializeField]
        Text _textSelfDamage;
        [SerializeField]
        GameObject _nullRankListDesc;
        [SerializeField]
        GameObject _textBlessingSkillTitle;
        [SerializeField]
        Text _textBlessingSkillDesc;

        List<SWCanvas_BattleView_BossItem> _bossList = new List<SWCanvas_BattleView_BossItem>();
        List<SWCanvas_RankItem> _rankItemList = new List<SWCanvas_RankItem>();
        SWBossInfo _curBossInfo;
        SWCanvas_RankItem _curSelectRankItem;

        /// <summary>
        /// Hides both templates and shows the empty-leaderboard note until RefreshRankItem finds
        /// rows; the templates are only cloned, never shown.
        /// </summary>
        void Start() {
            _rankItem.gameObject.SetActive(false);
            _bossItem.gameObject.SetActive(false);
            _nullRankListDesc.SetActive(true);
            Refresh();
        }

        /// <summary>
        /// Redraws the boss list, the leaderboard with the player's own row, and the blessing text,
        /// in that order; it is called at start and after a successful BtnRefresh.
        /// </summary>
        public void Refresh() {
            RefreshBoss();
            RefreshBossInfo();
            RefreshBlessingSkillDesc();
        }

        /// <summary>
        /// skillDesc stays empty unless the blessing's loaded object has a Game_RoleSkill; the
        /// title's visibility follows the result of Ex.isNotNull on that text.
        /// </summary>
        public void RefreshBlessingSkillDesc() {
            SWInfo info = SeasonWildparkCanvas._info;
            string skillDesc = string.Empty;
            var blessing = info.rBlessingSkill;
            if (blessing.loaded != null) {
                var skillCom = blessing.loaded.GetComponent<JalmeDex.Game_RoleSkill>();
                if (skillCom != null) {
                    skillDesc = Ex.local(skillCom.rDesc);
                }
            }
            Ex.textSet(_textBlessingSkillDesc, skillDesc, LangPack.rFontS);
            _textBlessingSkillDesc.MyBestFit();

            _textBlessingSkillTitle.SetActive(Ex.isNotNull(skillDesc));
        }

        #region Boss
        /// <summary>
        /// Hides every pooled item first, then clones items until there is one per boss id and
        /// reinitialises each in order. The length test holds only at the final index, so
        /// _curBossInfo ends as the last boss's info, or stays null for an empty id array.
        /// </summary>
        public void RefreshBoss() {
            foreach (var item in _bossList) {
                item.gameObject.SetActive(false);
            }

            bool last = false;
            _curBossInfo = null;
            for (int i = 0; i < SeasonWildparkCanvas._info._bossId.Length; i++) {
                int bossId = SeasonWildparkCanvas._info._bossId[i];
                SWBossInfo bossInfo = SingletonConfig<SWConfig>.instance.GetBossInfo(bossId);
                if (_bossList.Count <= i) {
                    var item = UnityEngine.Object.Instantiate(_bossItem, _bossItem.transform.parent);
                    _bossList.Add(item);
                }
                _bossList[i].Init(last, bossInfo, SeasonWildparkCanvas._info.rType);
                if (_curBossInfo == null && SeasonWildparkCanvas._info._bossId.Length - i == 1) {
                    last = true;
                    _curBossInfo = bossInfo;
                }
            }
        }
        #endregion

        #region RankInstance
        public void RefreshBossInfo() {
            RefreshRank();
        }
        public void RefreshRank() {
            RefreshRankItem();
            RefreshRankSelf();
        }
        /// <summary>
        /// Needs the container, the entry for this type and a non-empty rows list; otherwise it
        /// shows the empty note and leaves existing items untouched.
        /// </summary>
        public void RefreshRankItem() {
            //当前赛季无任何排行榜信息, 显示无排行榜显示.
            if (SWBattleManager._dicRankList == null || SWBattleManager._dicRankList[(int)SeasonWildparkCanvas._info.rType] == null ||
                SWBattleManager._dicRankList[(int)SeasonWildparkCanvas._info.rType].rows == null || SWBattleManager._dicRankList[(int)SeasonWildparkCanvas._info.rType].rows.Count <= 0) {
                _nullRankListDesc.SetActive(true);
                return;
            }
            //将排名处理好
            for (int i = 0; i < SWBattleManager._dicRankList[(int)SeasonWildparkCanvas._info.rType].rows.Count; i++) {
                if (_rankItemList.Count <= i) {
                    var item = UnityEngine.Object.Instantiate(_rankItem, _rankItem.transform.parent);
                    _rankItemList.Add(item);
                }
                var rank = SWBattleManager._dicRankList[(int)SeasonWildparkCanvas._info.rType].rows[i];
                if (rank != null) {
                    _rankItemList[i].Init(rank, i + 1, BtnSelectRankItem);
                }
            }
            _nullRankListDesc.SetActive(false);
        }

        /// <summary>
        /// Starts from the saved per-type record. If a row matches both the player's real id and
        /// server name, it shows that row's one-based position and damage instead; for example,
        /// index 2 shows "3". With no match it shows the "ui_notRank" text.
        /// </summary>
        public void RefreshRankSelf() {
            Ex.textSet(_textSelfName, JalmeDex.Game_SaveLoad.rwRoleName);
            _textSelfName.MyBestFit();
            long rankDamage = JalmeDex.Game_SaveLoad.GetSWTypeDamageRecord(SeasonWildparkCanvas._info.rType);
            int rankIndex = -1;
            if (SWBattleManager._dicRankList != null && SWBattleManager._dicRankList[(int)SeasonWildparkCanvas._info.rType] != null &&
                SWBattleManager._dicRankList[(int)SeasonWildparkCanvas._info.rType].rows != null && SWBattleManager._dicRankList[(int)SeasonWildparkCanvas._info.rType].rows.Count > 0) {
                rankIndex = SWBattleManager._dicRankList[(int)SeasonWildparkCanvas._info.rType].rows.FindIndex(val => {
                    return val.userId == JalmeDex.Game_SaveLoad.rwRoleId_real && val.serverName == JalmeDex.Ex_DataNetOp.getServerName();
                });
            }
            if (rankIndex < 0) {
                Ex.textSetLocal(_textSelfRank, "ui_notRank");
                _textSelfRank.MyBestFit();
            }
            else {
                Ex.textSetLocal(_textSelfRank, (rankIndex + 1).ToString());
                _textSelfRank.MyBestFit();
                rankDamage = SWBattleManager._dicRankList[(int)SeasonWildparkCanvas._info.rType].rows[rankIndex].damage;
            }
            Ex.textSet(_textSelfDamage, Ex.toKMBStr(rankDamage));
            _textSelfDamage.MyBestFit();
        }

        /// <summary>
        /// The current selection is always cleared first. Pressing the same item again leaves
        /// nothing selected; pressing another item selects it.
        /// </summary>
        public void BtnSelectRankItem(SWCanvas_RankItem item) {
            if (_curSelectRankItem != null) {
                _curSelectRankItem.ChangeSelectState(false);
            }
            if (item != _curSelectRankItem) {
                _curSelectRankItem = item;
                _curSelectRankItem.ChangeSelectState(true);
            }
            else {
                _curSelectRankItem = null;
            }
        }
        #endregion

        #region BtnEvents
        public void BtnRefresh() {
            // Ex.isLocked is given the key "ui_SWRefresh_btn" with 2f, and a true result ends the
            // press here.
            if (Ex.isLocked("ui_SWRefresh_btn", 2f)) {
                return;
            }
            SingletonUnity<SWBattleManager>.Instance.LoadBossInfo(SeasonWildparkCanvas._info._bossId, SeasonWildparkCanvas._info.rType, (result) => {
                // A non-zero result leaves the current view as it is.
                if (result != 0) {
                    return;
                }
                Refresh();
            });
        }

        /// <summary>
        /// Opens the shared rank reward presentation for this type's configured awards; it does
        /// nothing when SWConfig has none for the type.
        /// </summary>
        public void BtnShowAwardView() {
            var rankData = SingletonConfig<SWConfig>.instance.GetRankAwardInfo(SeasonWildparkCanvas._info.rType);
            if (rankData == null) {
                return;
            }
            JalmeDex.Ui_RankRewardPresentation.instance.Show(rankData, "ui_seasonWildpark_rankTitle");
        }
        #endregion
    }
}
