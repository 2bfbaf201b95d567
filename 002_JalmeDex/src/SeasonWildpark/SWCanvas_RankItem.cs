/*
 * Shows one row of the boss damage ranking, with name, rank and damage in short K/M/B form, and a
 * state chosen by rank. Selecting a row opens a role info panel that all rows share through a
 * static field. The player's own row shows local data. Other players come from a local rank cache
 * or, failing that, from a server request. A static counter makes sure that only the most recent
 * request writes into the shared panel.
 */
using CommonCode;
using DataNet;
using JalmeDex;
using System;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace SeasonWildpark
{
    public class SWCanvas_RankItem : MonoBehaviour
    {
        [SerializeField] private CustomUiState _uiState;
        [SerializeField] private Text _textName;
        [SerializeField] private Text _textRank;
        [SerializeField] private Text _textDamage;
        [SerializeField] private RefGameObject _refRoleInfoPanel;

        private Action<SWCanvas_RankItem> _onSelect;
        private BossRank _rankInfo;
        private int _rank;
        /// <summary>
        /// A single panel instance shared by every rank row. It is created on first use, and any
        /// row's OnDisable calls ui_destroy on it.
        /// </summary>
        private static Ui_Generic _roleInfoPanle;
        /// <summary>
        /// Goes up on each ShowRoleInfo. A request callback applies its result only if the value it
        /// captured is still current, so a slow reply for an earlier selection cannot overwrite a
        /// later one.
        /// </summary>
        private static int checkId = 0;
        private bool _isSelf = false;
        private void OnDisable()
        {
            if (_roleInfoPanle)
            {
                _roleInfoPanle.ui_destroy();
            }
        }

        public void Init(BossRank rankInfo, int rank, Action<SWCanvas_RankItem> onSelect)
        {
            _rankInfo = rankInfo;
            // A row is the player's own only when both the real role id and the server name match,
            // because the same user id can appear on different servers.
            _isSelf = _rankInfo.userId == JalmeDex.Game_SaveLoad.rwRoleId_real && _rankInfo.serverName == Ex_DataNetOp.getServerName();
            Ex.textSet(_textName, rankInfo.userName);
            TextBestFitExtention.MyBestFit(_textName);
            Ex.textSet(_textRank, rank.ToString());
            TextBestFitExtention.MyBestFit(_textRank);
            Ex.textSet(_textDamage, Ex.toKMBStr(rankInfo.damage));
            _onSelect = onSelect;
            _rank = rank;
            // Ranks 1 to 3 get their own states, and every other rank shares "other".
            if (rank == 1)
            {
                _uiState.Change("1");
            }
            else if (rank == 2)
            {
                _uiState.Change("2");
            }
            else if (rank == 3)
            {
                _uiState.Change("3");
            }
            else
            {
                _uiState.Change("other");
            }

            gameObject.SetActive(true);
        }

        public void BtnSelect()
        {
            _onSelect?.Invoke(this);
        }

        public void ShowRoleInfo()
        {
            // The panel is created on first use, or whenever the stored reference compares as
            // null.
            if (_roleInfoPanle == null)
            {
                _roleInfoPanle = Glb.glbInst(_refRoleInfoPanel.loaded).GetComponent<Ui_Generic>();
            }

            var m_state = _roleInfoPanle.GetComponent<Ui_SeasonRankRoleState>();
            _roleInfoPanle.gameObject.SetActive(true);
            checkId++;

            if (_isSelf)
            {
                m_state.setRole(false, false);
                _roleInfoPanle.exInit();
            }
            else
            {
                // Checks the local rank role cache first, and only goes to the server when the
                // role is not cached.
                var role = Season.SeasonDataOp.getLocalRankRole(_rankInfo.userId, _rankInfo.serverName);
                if(role != null)
                {
                    m_state.setRole(false, false);
                    ArenaRoleInfo arenaRoleInfo = new ArenaRoleInfo();
                    arenaRoleInfo._roleName = role.userName;
                    arenaRoleInfo._userId = role.userId;
                    arenaRoleInfo._arenaScore = role.score;
                    arenaRoleInfo._arenaTag = role.tag;
                    arenaRoleInfo._roleLv = role.roleLv;
                    arenaRoleInfo._arenaLv = role.lv;
                    // Stored role data may be GZIP-compressed. It is decompressed when detected
                    // and then passed through CheckArenaData.
                    arenaRoleInfo._roleData = Check.CheckArenaData(SG_GZIP.isGZIPData(role.data) ? SG_GZIP.Decompress(role.data): role.data);
                    arenaRoleInfo._serverName = _rankInfo.serverName;
                    _roleInfoPanle.exInit(arenaRoleInfo);
                }
                else
                {
                    m_state.setRole(true, true);
                    int curId = checkId;
                    Ex_DataNetOp.GetDataByUserId(_rankInfo.userId, _rankInfo.serverName, (infoData) =>
                    {
                        // Unity's overloaded null check is true for a destroyed row, so a reply
                        // that arrives after the row is gone does nothing.
                        if (this == null)
                        {
                            return;
                        }
                        if (infoData != null && infoData.data.isNotNull())
                        {
                            if (curId == checkId)
                            {
                                m_state.setRole(false, false);
                                ArenaRoleInfo info = new ArenaRoleInfo();
                                info._roleName = infoData.userName;
                                info._userId = infoData.userId;
                                info._arenaScore = infoData.score;
                                info._arenaTag = infoData.tag;
                                info._roleLv = infoData.roleLv;
                                info._roleData = Check.CheckArenaData(SG_GZIP.isGZIPData(infoData.data) ? SG_GZIP.Decompress(infoData.data) : infoData.data);
                                info._serverName = _rankInfo.serverName;
                                info._arenaLv = infoData.lv;
                                _roleInfoPanle.exInit(info);
                            }
                            // A successful reply is cached even when it is stale, so the next
                            // selection of that player takes the local path.
                            Season.SeasonDataOp.AddLocalRankRole(infoData);
                        }
                        else
                        {
                            JalmeDex.Ex.showTip(Ex.local("ui_tip_getRankRoleFail"), Color.yellow);
                            if (curId == checkId) {
                                m_state.setRole(false, true);
                            }
                        }
                    });
                    
                }


            }
        }

        public void ChangeSelectState(bool isSelect)
        {
            if (!isSelect)
            {
                _uiState.Change("notSelect");
                // Rows below rank 3 get an extra colour state on top of the base select or
                // notSelect state.
                if (_rank > 3)
                {
                    _uiState.Change("otherColorNotSelect");
                }
                // Deselecting hides the shared panel, whichever row last filled it.
                if (_roleInfoPanle)
                {
                    _roleInfoPanle.gameObject.SetActive(false);
                }
            }
            else
            {
                _uiState.Change("select");
                if (_rank > 3)
                {
                    _uiState.Change("otherColorSelect");
                }
                ShowRoleInfo();
            }
        }
    }
}
