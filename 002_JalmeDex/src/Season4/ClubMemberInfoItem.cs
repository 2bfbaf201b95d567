/*
 * One row of the member list, holding three views of the same user: offline, online and selected.
 * Show fills all three and leaves the row unselected, and Select swaps which view is visible and
 * resizes the row. Clicks and confirmed kicks go out through the onClick and onKickUser callbacks
 * that the list owner sets.
 */
using System;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season4
{
    public class ClubMemberInfoItem : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Row heights written to the RectTransform's sizeDelta.y for the unselected and selected
        /// states.
        /// </summary>
        public float noramlHeight = 100;
        public float selectHeight = 150;
        public Action<ClubMemberInfoItem> onClick;
        public Action<string> onKickUser;
        public ClubMemberInfoShow offLineRoot;
        public ClubMemberInfoShow onLineRoot;
        public ClubMemberInfoShow selectRoot;

        

        private DataNet.S4ClubUserEntity _user;
        public DataNet.S4ClubUserEntity user { get { return _user; } }

        public void Show(DataNet.S4ClubUserEntity user)
        {
            this._user = user;
            offLineRoot.Show(user);
            onLineRoot.Show(user);
            selectRoot.Show(user);
            this.Select(false);
        }

        /// <summary>
        /// Asks for confirmation with the user's name in place of ${value}; only the confirm
        /// callback calls onKickUser, passing the userGId.
        /// </summary>
        public void Kick()
        {
            string uiKey = "s4_kick_sure";
            string str = Ex.local(uiKey);
            str = str.Replace("${value}", _user.userName);
            Game_ExFunc.popMsgBox("hint", str, "ok", false, () =>
            {
                this.onKickUser?.Invoke(_user.userGId);
            });
        }


        /// <summary>
        /// Needs Show to have run first, since the unselected branch reads _user.onLine. A selected
        /// row shows only selectRoot at selectHeight; an unselected row shows the online or offline
        /// view, chosen by onLine, at noramlHeight. Only the height changes and the width stays as
        /// it was.
        /// </summary>
        public void Select(bool value)
        {
            if (value)
            {
                selectRoot.gameObject.SetActive(true);
                offLineRoot.gameObject.SetActive(false);
                onLineRoot.gameObject.SetActive(false);
                RectTransform rec = this.transform as RectTransform;
                var size = rec.sizeDelta;
                size.y = this.selectHeight;
                rec.sizeDelta = size;
            }
            else
            {
                selectRoot.gameObject.SetActive(false);
                if (_user.onLine)
                {
                    offLineRoot.gameObject.SetActive(false);
                    onLineRoot.gameObject.SetActive(true);
                }
                else
                {
                    offLineRoot.gameObject.SetActive(true);
                    onLineRoot.gameObject.SetActive(false);
                }

                RectTransform rec = this.transform as RectTransform;
                var size = rec.sizeDelta;
                size.y = this.noramlHeight;
                rec.sizeDelta = size;
            }
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            this.onClick?.Invoke(this);
        }

    }
}
