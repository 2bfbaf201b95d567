/*
 * A selectable list entry that summarizes a member entity's season data: stars, remaining battles
 * out of the configured maximum, name, AI type and assigned battle point. Show reads what S7Data
 * already holds. If the member's user data is not loaded yet, it requests it through
 * S7Dao.LoadUserBD and refreshes the point label once that succeeds. The point button opens the
 * point configuration on whichever of the ready-day or battle-day canvases is active, then hides
 * the floating member info canvas.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using CommonCode;
using DataNet;
using Season2;

namespace Season7
{
    public class S7UIFloatMemberItem : MonoBehaviour, IPointerClickHandler
    {
        public Action<S7UIFloatMemberItem> onClickEvent;

        /// <summary>
        /// The first starCount entries of both arrays are shown. The loop runs to
        /// normalStars.Length, so selectStars needs at least as many entries.
        /// </summary>
        public GameObject[] normalStars = new GameObject[10];
        public GameObject[] selectStars = new GameObject[10];
        public Text[] nameTxts;
        public Text[] actCountTxts;
        public Text[] aiTypeTxts;
        public Text[] pointTxts;
        public GameObject normalRoot;
        public GameObject selectRoot;
        public GameObject selectPointBtt;
        public GameObject selectPointTxt;
        GangMemberEntity _memberEntity;
        int _starCount;
        /// <summary>
        /// Zero-based point index, or negative for none. UI_PointBttClick reads it.
        /// </summary>
        int _pointIndex;

        public GangMemberEntity memberEntity
        {
            get
            {
                return _memberEntity;
            }
        }

        public int starCount
        {
            get
            {
                return _starCount;
            }
        }

        public void Show(GangMemberEntity memberEntity)
        {
            _memberEntity = memberEntity;
            _starCount = S7Data.Data.GetFriendStarByUserGId(memberEntity.globlId);
            int afCount = S7Data.Data.GetFriendBattleCount(memberEntity.globlId);
            // Remaining = max - used. With a max of 5 and 2 used, the text reads "3/5".
            var restCount = SingletonConfig<S7Config>.instance.maxBattleCount - afCount;
            string countStr = restCount.ToString() + "/" + (SingletonConfig<S7Config>.instance.maxBattleCount).ToString();
            foreach (var actCountTxt in actCountTxts)
            {
                actCountTxt.text = countStr;
            }
            for (int i = 0; i < normalStars.Length; i++)
            {
                if (i < _starCount)
                {
                    normalStars[i].SetActive(true);
                    selectStars[i].SetActive(true);
                }
                else
                {
                    normalStars[i].SetActive(false);
                    selectStars[i].SetActive(false);
                }
            }
            foreach (var nameTxt in nameTxts)
            {
                nameTxt.text = memberEntity.gameUserName;
            }

            // Attack is used until the member's user data exists. The load callback only refreshes
            // the point, so the AI text keeps this default until Show runs again.
            var aiType = JalmeDex.SimulateAIType.Attack;
            var userBD = S7Data.Data.GetUserBD(memberEntity.globlId);
            if (userBD != null)
            {
                aiType = (JalmeDex.SimulateAIType)userBD.type;
            }
            var aiTypeStr = aiType.Local();

            foreach (var aiTypeTxt in aiTypeTxts)
            {
                aiTypeTxt.text = aiTypeStr;
            }

            RefreshPoint();
            //---如果没有这个userBD的话，则加载
            if (S7Data.Data.GetUserBD(memberEntity.globlId) == null)
            {
                S7Dao.LoadUserBD(memberEntity.globlId, (code) =>
                {
                    // Code 0 is treated as success. Any other code leaves the point label as it
                    // was.
                    if (code == 0)
                        RefreshPoint();
                });
            }
        }

        private void RefreshPoint()
        {
            // Unity's equality makes a destroyed component compare equal to null, so a late load
            // callback after destruction does nothing.
            if (this == null) { return; }
            _pointIndex = S7Data.Data.GetFriendUserPoint(memberEntity.globlId);
            string pointNameStr;
            if (_pointIndex >= 0)
            {
                // The label is the localized battle-point text followed by _pointIndex + 1, so
                // index 2 shows it with "3". Only an assigned point gets the button.
                pointNameStr = Ex.local("s7_battlePoint") + (_pointIndex + 1).ToString();
                selectPointBtt.SetActive(true);
                selectPointTxt.SetActive(false);
            }
            else
            {
                pointNameStr = Ex.local("S7_noPoint");
                selectPointBtt.SetActive(false);
                selectPointTxt.SetActive(true);
            }
            foreach (var pointTxt in pointTxts)
            {
                pointTxt.text = pointNameStr;
            }
        }

        /// <summary>
        /// Shows either the normal or the selected root, never both.
        /// </summary>
        public void Select(bool value)
        {
            normalRoot.SetActive(!value);
            selectRoot.SetActive(value);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            onClickEvent?.Invoke(this);
        }

        public void UI_PointBttClick()
        {
            // The ready-day canvas is checked first. If neither canvas exists and is active, the
            // click does nothing.
            if (!AComCanvas<S7ReadyDayCanvas>.IsNullInstance() && AComCanvas<S7ReadyDayCanvas>.instance.gameObject.activeInHierarchy)
            {
                AComCanvas<S7ReadyDayCanvas>.instance.ShowPointConfig(_pointIndex);
                AComCanvas<S7FloatMemberInfoCanvas>.instance.Hide();
            }
            else if (!AComCanvas<S7BattleDayCanvas>.IsNullInstance() && AComCanvas<S7BattleDayCanvas>.instance.gameObject.activeInHierarchy)
            {
                AComCanvas<S7BattleDayCanvas>.instance.ShowPointConfig(_pointIndex, true);
                AComCanvas<S7FloatMemberInfoCanvas>.instance.Hide();
            }
        }
    }
}
