/*
 * Drives one row of the newcomer ranking list: it fills in rank, name and score, and picks colors
 * from Vals_SeasonInst._seasonRankColor. It also toggles an expanded state that shows player
 * details. SetRankData or SetNearbyData must run first, because the click handlers read the stored
 * entry and the self flag. Expanding moves the info frame under m_rtGraphic1 and asks
 * RankUI_NewComer to show the player; collapsing moves the frame under m_rtGraphic2 and asks
 * RankUI_NewComer to hide, with the self row always sent as id 0.
 */
using DataNet;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using System.Collections.Generic;

namespace Season
{
    public class NewComerRankProto : MonoBehaviour
    {
        [SerializeField] private RectTransform m_rtInfoFrame = null;
        [SerializeField] private RectTransform m_rtGraphic1 = null;
        [SerializeField] private Image m_imgGraphic1 = null;
        [SerializeField] private RectTransform m_rtGraphic2 = null;
        [SerializeField] private Image m_imgGraphic2 = null;
        [SerializeField] private Switch m_swhRank = null;
        [SerializeField] private Image m_imgTop3 = null;
        [SerializeField] private Text m_txtRank = null;
        [SerializeField] private Text m_txtName = null;
        [SerializeField] private Text m_txtLevel = null;


        /// <summary>
        /// Entry from the last SetRankData or SetNearbyData call; every other method reads it, so
        /// it is null until one of those runs.
        /// </summary>
        private GlobalRankUserEntity _info;
        /// <summary>
        /// When set, the row uses the self colors and reports user id 0 to RankUI_NewComer.
        /// </summary>
        private bool isSelf;
        /// <summary>
        /// Expanded state for the OnBtnClick path; m_rtGraphic1 shows while it is true and
        /// m_rtGraphic2 while it is false.
        /// </summary>
        private bool isClick;

        /// <summary>
        /// Colors come in three sets. The self row uses text index 5 and graphic index 3. Other
        /// top-three rows use text index 4 and graphic index rank - 1, so rank 2 reads index 1. All
        /// remaining rows use text index 7, with graphic index 6 on m_imgGraphic2 and 8 on
        /// m_imgGraphic1.
        /// </summary>
        public void SetRankData(GlobalRankUserEntity rankUser , bool bSelf = false)
        {
            _info = rankUser;
            isSelf = bSelf;
            //前三展示
            if (_info.rank <= 3)
            {
                // Ranks of 3 or less get a larger name and score and an icon instead of the rank
                // number; rank 1 reads icon index 0.
                m_txtName.resizeTextMaxSize = 40;
                m_txtLevel.fontSize = 40;
                if (bSelf)
                {
                    SetTextColor(5);
                    m_imgGraphic2.color = Vals_Season.Inst._seasonRankColor.getVal(3, default(Color));
                    m_imgGraphic1.color = Vals_Season.Inst._seasonRankColor.getVal(3, default(Color));
                }
                else
                {
                    SetTextColor(4);
                    m_imgGraphic2.color = Vals_Season.Inst._seasonRankColor.getVal(_info.rank - 1, default(Color));
                    m_imgGraphic1.color = Vals_Season.Inst._seasonRankColor.getVal(_info.rank - 1, default(Color));
                }
                m_imgTop3.sprite = Vals_Season.Inst._seasonRankTop3Icon.getVal(_info.rank - 1, null);
                m_imgTop3.SetNativeSize();
                m_imgTop3.gameObject.to( true);
                m_txtRank.gameObject.to(false);
            }
            else
            {
                m_txtRank.textSet(_info.rank.ToString(), null);
                m_txtRank.gameObject.to( true);
                m_imgTop3.gameObject.to(false);
                if (bSelf)
                {
                    SetTextColor(5);
                    m_imgGraphic2.color = Vals_Season.Inst._seasonRankColor.getVal(3, default(Color));
                    m_imgGraphic1.color = Vals_Season.Inst._seasonRankColor.getVal(3, default(Color));
                }
                else
                {
                    SetTextColor(7);
                    m_imgGraphic2.color = Vals_Season.Inst._seasonRankColor.getVal(6, default(Color));
                    m_imgGraphic1.color = Vals_Season.Inst._seasonRankColor.getVal(8, default(Color));
                }
            }

            // isClick is not reset here, so a row that was expanded stays expanded when it is
            // filled with new data.
            m_rtGraphic1.gameObject.SetActive(isClick);
            m_rtGraphic2.gameObject.SetActive(!isClick);
            
            m_txtName.textSet(rankUser.userName);
            m_txtLevel.textSet(_info.score.ToString());
        }


        /// <summary>
        /// Lighter fill for the nearby view: it sets only the rank text, the text colors and
        /// m_imgGraphic2. It leaves the top-three icon, m_imgGraphic1 and the expanded state
        /// untouched, and non-self rows use text index 4 with graphic index 6.
        /// </summary>
        public void SetNearbyData(GlobalRankUserEntity rankUser, bool bSelf = false)
        {

            _info = rankUser;
            isSelf = bSelf;
            m_txtRank.textSet(_info.rank.ToString(), null);
            m_txtRank.gameObject.to(true);
            if (bSelf)
            {
                SetTextColor(5);
                m_imgGraphic2.color = Vals_Season.Inst._seasonRankColor.getVal(3, default(Color));
            }
            else
            {
                SetTextColor(4);
                m_imgGraphic2.color = Vals_Season.Inst._seasonRankColor.getVal(6, default(Color));
            }

            m_txtName.textSet(rankUser.userName);
            m_txtLevel.textSet(rankUser.score.ToString());
        }

        /// <summary>
        /// 临时方案
        /// </summary>
        public void OnClick()
        {
            // Unlike OnBtnClick, this follows the m_swhRank switch state rather than isClick, and
            // it changes neither the colors nor the graphic visibility.
            if (m_swhRank.On)
            {
                // SetParent keeps the world position by default, so the offsets are then zeroed to
                // snap the frame's edges onto its anchors inside the new parent.
                m_rtInfoFrame.SetParent(m_rtGraphic1);
                m_rtInfoFrame.offsetMax = Vector2.zero;
                m_rtInfoFrame.offsetMin = Vector2.zero;
                Ex.log(string.Format("展示玩家，昵称:{0},UserID:{1},服务器:{2}", m_txtName.text, _info.userId, _info.serverName), Color.red);
                if (RankUI_NewComer.hasInst)
                {
                    RankUI_NewComer.Inst.ShowRoleInfo(isSelf?0:_info.userId, _info.serverName, m_txtName.text, this);
                }
                OnShowRoleInfoEvent();
            }
            else
            {
                m_rtInfoFrame.SetParent(m_rtGraphic2);
                m_rtInfoFrame.offsetMax = Vector2.zero;
                m_rtInfoFrame.offsetMin = Vector2.zero;

                Ex.log(string.Format("关闭玩家，昵称:{0},UserID:{1},服务器:{2}", m_txtName.text, _info.userId, _info.serverName), Color.red);
                if (RankUI_NewComer.hasInst)
                {                 
                    // The hide key joins the id and the server name with an underscore, using the
                    // same id passed to ShowRoleInfo. For example, user 1024 on server S1 gives
                    // "1024_S1", and the self row gives "0_S1".
                    RankUI_NewComer.Inst.HideRoleInfo((isSelf ? 0 : _info.userId).ToString()+"_"+_info.serverName);
                }
            }
        }

        /// <summary>
        /// The name, score and rank texts always share one color index.
        /// </summary>
        private void SetTextColor(int index)
        {
            m_txtName.color = Vals_Season.Inst._seasonRankColor.getVal(index, default(Color));
            m_txtLevel.color = Vals_Season.Inst._seasonRankColor.getVal(index, default(Color));
            m_txtRank.color = Vals_Season.Inst._seasonRankColor.getVal(index, default(Color));
        }

        /// <summary>
        /// The state before toggling decides the direction. For rows below the top three that are
        /// not the self row, the text color switches to index 4 while expanded and back to 7, the
        /// SetRankData color, when collapsed.
        /// </summary>
        public void OnBtnClick()
        {
            if (!isClick)
            {
                m_rtInfoFrame.SetParent(m_rtGraphic1);
                m_rtInfoFrame.offsetMax = Vector2.zero;
                m_rtInfoFrame.offsetMin = Vector2.zero;
                if (_info.rank > 3 && !isSelf)
                {
                    SetTextColor(4);
                }
                Ex.log(string.Format("展示玩家，昵称:{0},UserID:{1},服务器:{2}", m_txtName.text, _info.userId, _info.serverName), Color.red);
                if (RankUI_NewComer.hasInst)
                {
                    RankUI_NewComer.Inst.ShowRoleInfo(isSelf ? 0 : _info.userId, _info.serverName, m_txtName.text, this);
                }
                OnShowRoleInfoEvent();
            }
            else
            {
                m_rtInfoFrame.SetParent(m_rtGraphic2);
                m_rtInfoFrame.offsetMax = Vector2.zero;
                m_rtInfoFrame.offsetMin = Vector2.zero;
                if (_info.rank > 3 && !isSelf)
                {
                    SetTextColor(7);
                }

                Ex.log(string.Format("关闭玩家，昵称:{0},UserID:{1},服务器:{2}", m_txtName.text, _info.userId, _info.serverName), Color.red);
                if (RankUI_NewComer.hasInst)
                {
                    RankUI_NewComer.Inst.HideRoleInfo((isSelf ? 0 : _info.userId).ToString() + "_" + _info.serverName);
                }
            }
            // Flipped only after the show or hide call, and then the graphics are switched to
            // match.
            isClick = !isClick;
            m_rtGraphic1.gameObject.SetActive(isClick);
            m_rtGraphic2.gameObject.SetActive(!isClick);
        }

        /// <summary>
        /// Forces the collapsed look without calling HideRoleInfo, so it only resets this row.
        /// </summary>
        public void HideInfo()
        {
            isClick = false;
            m_rtGraphic1.gameObject.SetActive(isClick);
            m_rtGraphic2.gameObject.SetActive(!isClick);
            m_rtInfoFrame.SetParent(m_rtGraphic2);
            if (_info.rank > 3 && !isSelf)
            {
                SetTextColor(7);
            }
            m_rtInfoFrame.offsetMax = Vector2.zero;
            m_rtInfoFrame.offsetMin = Vector2.zero;
        }

        /// <summary>
        /// Skipped for the self row. Otherwise it sends two separate events under action type
        /// rookie_board_interact, one marking a view and one carrying the viewed rank.
        /// </summary>
        private void OnShowRoleInfoEvent()
        {
            if (isSelf)
            {
                return;
            }
            var action_type = "rookie_board_interact";
            var para = new Dictionary<string, object>() {
                {"action_type","view_bd"}
            };
            JalmeDex.Game_ExFunc.SendBI(action_type, para);

            var action_typeEvent = "rookie_board_interact";
            var rankParam = new Dictionary<string, object>() {
                {"target_rank",_info.rank},
            };
            JalmeDex.Game_ExFunc.SendBI(action_typeEvent, rankParam);
        }
    }
}
