/*
 * Shows one gang member as a mention row that can be selected. Show stores the member id and name
 * and fills two labels, and Select switches which of the two roots is visible. A pointer click
 * passes the row itself to whatever was assigned to onClickEvent.
 */
namespace Season7
{
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public class S7ChatAtItem : MonoBehaviour, IPointerClickHandler
    {
        public Action<S7ChatAtItem> onClickEvent;
        public GameObject selectRoot;
        public GameObject normalRoot;
        public Text normalTxt;
        public Text selectTxt;

        public string userGID { get; private set; }
        
        public string userName { get; private set; }

        public void Show(string userGID, string userName)
        {
            this.userGID = userGID;
            this.userName = userName;

            this.normalTxt.text = userName;
            // The selected look adds an "@" before the name, so a name X appears as "@X", while
            // the normal look shows X unchanged.
            this.selectTxt.text = "@" + userName;
        }

        public void Select(bool value)
        {
            selectRoot.SetActive(value);
            normalRoot.SetActive(!value);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            onClickEvent?.Invoke(this);
        }
    }
}
