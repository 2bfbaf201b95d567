/*
 * Displays one season leaderboard row. SetRankData or SetNearbyData stores the entity, passes
 * rank, name and score to the row's texts, and tints texts and graphics by passing indexes into
 * Vals_Season.Inst._seasonRankColor. The viewer's own row, the top three and the other rows each
 * use different indexes. The row keeps the entity, a self flag and an open flag (isClick). Its
 * click handlers read these to reparent m_rtInfoFrame between the two graphic roots and to ask the
 * global SeasonRankUI to show or hide that player's details. HideInfo lets SeasonRankUI close the
 * row from outside without calling back into it.
 */
using CommonCode;
using DataNet;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Season
{
    public class SeasonRankProto : MonoBehaviour
    {
        /// <summary>
        /// Reparented between the two graphic roots on every toggle; zeroing both offsets
        /// afterwards stretches it to fill its new parent.
        /// </summary>
        [SerializeField] RectTransform m_rtInfoFrame;

        /// <summary>
        /// Root active while the row is open (isClick true); m_rtGraphic2 is the root active while
        /// it is closed.
        /// </summary>
        [SerializeField] RectTransform m_rtGraphic1;
        [SerializeField] Image m_imgGraphic1;

        [SerializeField] RectTransform m_rtGraphic2;
        [SerializeField] Image m_imgGraphic2;

        /// <summary>
        /// Only OnClick reads its On state; OnBtnClick decides from isClick instead.
        /// </summary>
        [SerializeField] Switch m_swhRank;
        [SerializeField] Image m_imgTop3;

        [SerializeField] Text m_txtRank;
        [SerializeField] GameObject m_goPlayerIcon;
        [SerializeField] Text m_txtName;
        [SerializeField] Text m_txtLevel;
        /// <summary>
        /// Last entity passed to SetRankData or SetNearbyData; the click handlers read userId and
        /// serverName from it, so a row must be filled before it is clicked.
        /// </summary>
        GlobalRankUserEntity _info;
        /// <summary>
        /// When true the click handlers send 0 instead of the real user id, which
        /// SeasonRankUI.ShowRoleInfo treats as the viewer's own role.
        /// </summary>
        private bool isSelf;
        /// <summary>
        /// Open state, flipped by OnBtnClick and cleared by HideInfo; OnClick leaves it unchanged.
        /// </summary>
        private bool isClick = false;

        /// <summary>
        /// Ranks up to 3 get name max size 40, score font size 40, a per-rank icon and a hidden
        /// rank text; other ranks show the rank number. Example: rank 2 of another player passes
        /// index 4 for both texts and 1 for both graphics and the icon; rank 15 of another player
        /// passes 7 for the texts, 6 for m_imgGraphic2 and sets m_imgGraphic1 to plain white.
        /// </summary>
        public void SetRankData(GlobalRankUserEntity rankUser, bool bSelf = false)
        {
            _info = rankUser;
            isSelf = bSelf;
            m_goPlayerIcon.to(bSelf);
            if (_info.rank <= 3)
            {
                m_txtName.resizeTextMaxSize = 40;
                m_txtLevel.fontSize = 40;
                // The viewer's own top-three row passes 5 for name, score and rank text and 3 for
                // both graphics, so its own colour replaces the per-rank graphic colour.
                if (bSelf)
                {
                    m_txtName.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 5, default(Color));
                    m_txtLevel.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 5, default(Color));
                    m_txtRank.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 5, default(Color));
                    m_imgGraphic2.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 3, default(Color));
                    m_imgGraphic1.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 3, default(Color));
                }
                else
                {
                    m_txtName.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 4, default(Color));
                    m_txtLevel.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 4, default(Color));
                    m_imgGraphic2.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, _info.rank - 1, default(Color));
                    m_imgGraphic1.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, _info.rank - 1, default(Color));
                }
                // Icon index is rank - 1, so rank 1 takes entry 0; SetNativeSize then sizes the
                // image to that sprite.
                m_imgTop3.sprite = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankTop3Icon, _info.rank - 1, (Sprite)null);
                m_imgTop3.SetNativeSize();
                m_imgTop3.gameObject.to(true);
                m_txtRank.gameObject.to(false);
            }
            else
            {
                // Below the top three, the rank text is the only rank indicator; the top-three
                // icon is hidden.
                CommonCode.Ex.textSet(m_txtRank, _info.rank.ToString(), null);
                m_txtRank.gameObject.to(true);
                m_imgTop3.gameObject.to(false);
                if (bSelf)
                {
                    m_txtName.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 5, default(Color));
                    m_txtLevel.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 5, default(Color));
                    m_txtRank.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 5, default(Color));
                    m_imgGraphic2.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 3, default(Color));
                    m_imgGraphic1.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 3, default(Color));
                }
                else
                {
                    m_txtName.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 7, default(Color));
                    m_txtLevel.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 7, default(Color));
                    m_txtRank.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 7, default(Color));
                    m_imgGraphic2.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 6, default(Color));
                    m_imgGraphic1.color = Color.white;
                }
            }
            // The roots follow isClick instead of being reset, so a reused row that was open when
            // refilled keeps its open look.
            m_rtGraphic1.gameObject.SetActive(isClick);
            m_rtGraphic2.gameObject.SetActive(!isClick);
            CommonCode.Ex.textSet(m_txtName, rankUser.userName, null);
            CommonCode.Ex.textSet(m_txtLevel, _info.score.ToString(), null);
        }

        /// <summary>
        /// Always shows the rank number, and passes 4 for every text of other players and 6 for
        /// m_imgGraphic2. It does not touch the top-three icon, the font sizes, m_imgGraphic1 or
        /// which graphic root is active.
        /// </summary>
        public void SetNearbyData(GlobalRankUserEntity rankUser, bool bSelf = false)
        {
            _info = rankUser;
            isSelf = bSelf;
            CommonCode.Ex.textSet(m_txtRank, _info.rank.ToString(), null);
            m_txtRank.gameObject.to(true);
            m_goPlayerIcon.to(bSelf);
            if (bSelf)
            {
                m_txtName.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 5, default(Color));
                m_txtLevel.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 5, default(Color));
                m_txtRank.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 5, default(Color));
                m_imgGraphic2.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 3, default(Color));
            }
            else
            {
                m_txtName.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 4, default(Color));
                m_txtLevel.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 4, default(Color));
                m_txtRank.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 4, default(Color));
                m_imgGraphic2.color = CommonCode.Ex.getVal(Vals_Season.Inst._seasonRankColor, 6, default(Color));
            }
            CommonCode.Ex.textSet(m_txtName, rankUser.userName, null);
            CommonCode.Ex.textSet(m_txtLevel, rankUser.score.ToString(), null);
        }

        /// <summary>
        /// When m_swhRank is on, the frame moves under m_rtGraphic1 and details are requested.
        /// Otherwise it moves under m_rtGraphic2 and SeasonRankUI is asked to hide the key
        /// userId_serverName.
        /// </summary>
        public void OnClick()
        {
            if (m_swhRank.On)
            {
                m_rtInfoFrame.SetParent(m_rtGraphic1);
                m_rtInfoFrame.offsetMax = Vector2.zero;
                m_rtInfoFrame.offsetMin = Vector2.zero;
                CommonCode.Ex.log($"展示玩家，昵称:{m_txtName.text},UserID:{_info.userId},服务器:{_info.serverName}", Color.red);
                // SeasonRankUI sets Glb<SeasonRankUI>.Inst in Start and clears it in ui_destroy;
                // the call is skipped while hasInst is false.
                if (Glb<SeasonRankUI>.hasInst)
                {
                    // Passing this lets SeasonRankUI call HideInfo on this row when a different
                    // row opens later.
                    Glb<SeasonRankUI>.Inst.ShowRoleInfo(isSelf ? 0 : _info.userId, _info.serverName, m_txtName.text, this);
                }
            }
            else
            {
                m_rtInfoFrame.SetParent(m_rtGraphic2);
                m_rtInfoFrame.offsetMax = Vector2.zero;
                m_rtInfoFrame.offsetMin = Vector2.zero;
                CommonCode.Ex.log($"关闭玩家，昵称:{m_txtName.text},UserID:{_info.userId},服务器:{_info.serverName}", Color.red);
                if (Glb<SeasonRankUI>.hasInst)
                {
                    // The key here uses 0 for the viewer's own row, matching the id that
                    // ShowRoleInfo stored.
                    Glb<SeasonRankUI>.Inst.HideRoleInfo($"{(isSelf ? 0 : _info.userId)}_{_info.serverName}");
                }
            }
        }

        /// <summary>
        /// The branch uses isClick from before the flip. Starting closed, the first click puts the
        /// frame under m_rtGraphic1, requests details and leaves isClick true with m_rtGraphic1
        /// active; the second click does the reverse.
        /// </summary>
        public void OnBtnClick()
        {
            if (!isClick)
            {
                m_rtInfoFrame.SetParent(m_rtGraphic1);
                m_rtInfoFrame.offsetMax = Vector2.zero;
                m_rtInfoFrame.offsetMin = Vector2.zero;
                CommonCode.Ex.log($"展示玩家，昵称:{m_txtName.text},UserID:{_info.userId},服务器:{_info.serverName}", Color.red);
                if (Glb<SeasonRankUI>.hasInst)
                {
                    Glb<SeasonRankUI>.Inst.ShowRoleInfo(isSelf ? 0 : _info.userId, _info.serverName, m_txtName.text, this);
                }
            }
            else
            {
                m_rtInfoFrame.SetParent(m_rtGraphic2);
                m_rtInfoFrame.offsetMax = Vector2.zero;
                m_rtInfoFrame.offsetMin = Vector2.zero;
                CommonCode.Ex.log($"关闭玩家，昵称:{m_txtName.text},UserID:{_info.userId},服务器:{_info.serverName}", Color.red);
                if (Glb<SeasonRankUI>.hasInst)
                {
                    // The key is built like ShowRoleInfo's m_showId, so HideRoleInfo only destroys
                    // the panel while it still belongs to this row.
                    Glb<SeasonRankUI>.Inst.HideRoleInfo($"{(isSelf ? 0 : _info.userId)}_{_info.serverName}");
                }
            }

            isClick = !isClick;
            m_rtGraphic1.gameObject.SetActive(isClick);
            m_rtGraphic2.gameObject.SetActive(!isClick);

        }

        /// <summary>
        /// Resets only this row's look (flag, roots, frame parent) and never calls back into
        /// SeasonRankUI. SeasonRankUI uses it when another row opens or on a forced hide.
        /// </summary>
        public void HideInfo()
        {
            isClick = false;
            m_rtGraphic1.gameObject.SetActive(isClick);
            m_rtGraphic2.gameObject.SetActive(!isClick);

            // The frame returns under m_rtGraphic2, the root that is active while the row is
            // closed.
            m_rtInfoFrame.SetParent(m_rtGraphic2);
            m_rtInfoFrame.offsetMax = Vector2.zero;
            m_rtInfoFrame.offsetMin = Vector2.zero;
        }
    }
}
