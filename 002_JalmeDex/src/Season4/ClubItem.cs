/*
 * Renders one club row in the search list. Show fills every copy of the id, name and capacity
 * texts from a club record and picks the normal or full look. The owning panel assigns the click
 * and join callbacks and calls Select to switch the highlighted look on and off.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season4
{
    public class ClubItem : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
    {
        public System.Action<ClubItem> onClickEvent;

        public System.Action<ClubItem> onJoinBttClick;

        public UnityEngine.UI.Text[] idTxts;

        public UnityEngine.UI.Text[] nameTxts;

        public UnityEngine.UI.Text[] countTxts;

        public GameObject selectRoot;

        public GameObject normalRoot;

        public GameObject fullRoot;

        public GameObject selFullTip;

        public GameObject selJoinBtt;

        /// <summary>
        /// Position in the panel's list, set by the panel after instantiation and not saved with
        /// the prefab.
        /// </summary>
        [System.NonSerialized]
        public int index;

        private DataNet.S4ClubInfoEntity _club;

        public DataNet.S4ClubInfoEntity club => _club;
        
        /// <summary>
        /// A club counts as full once memberCount reaches clubMaxMember. For example, 30 of 30
        /// shows the full root and tip and hides the join button, while 12 members shows "12/30" in
        /// the normal look.
        /// </summary>
        public void Show(DataNet.S4ClubInfoEntity club)
        {
            _club = club;
            foreach (var txt in idTxts)
            {
                txt.text = club.id.ToString() ?? "";
            }

            foreach (var tmp in nameTxts)
            {
                tmp.text = club.clubName;
            }

            foreach (var tmp in countTxts)
            {
                tmp.text = club.memberCount + "/" + SingletonConfig<Season4Config>.instance.clubMaxMember;
            }

            if (club.memberCount < SingletonConfig<Season4Config>.instance.clubMaxMember)
            {
                normalRoot.SetActive(true);
                selectRoot.SetActive(false);
                fullRoot.SetActive(false);
                selFullTip.SetActive(false);
                selJoinBtt.SetActive(true);
            }
            else
            {
                normalRoot.SetActive(false);
                selectRoot.SetActive(false);
                fullRoot.SetActive(true);
                selFullTip.SetActive(true);
                selJoinBtt.SetActive(false);
            }
        }

        /// <summary>
        /// Needs Show to have stored a club first. Deselecting falls back to the full or normal
        /// look using the same full rule as Show.
        /// </summary>
        public void Select(bool value)
        {
            if (value)
            {
                normalRoot.SetActive(false);
                selectRoot.SetActive(true);
                fullRoot.SetActive(false);
            }
            else
            {
                if (_club.memberCount < SingletonConfig<Season4Config>.instance.clubMaxMember)
                {
                    normalRoot.SetActive(true);
                    selectRoot.SetActive(false);
                    fullRoot.SetActive(false);
                }
                else
                {
                    normalRoot.SetActive(false);
                    selectRoot.SetActive(false);
                    fullRoot.SetActive(true);
                }
            }
        }

        public void JoinBttClick()
        {
            onJoinBttClick?.Invoke(this);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            onClickEvent?.Invoke(this);
        }
    }
}
