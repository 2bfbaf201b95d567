/*
 * One entry of S7DADropList. It keeps its affix index, name and icon so the list can read them
 * back on click, and forwards clicks to onClickEvent. It also asks its owning list to show its
 * description at the tip icon.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season7
{
    public class S7DADropListItem : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Set by the list when it creates this entry. ShowDesPanel depends on it.
        /// </summary>
        [NonSerialized]
        public S7DADropList dropList;
        public Action<S7DADropListItem> onClickEvent;
        public Sprite icon { get; set; }
        public int index { get; private set; }
        public string affixNameStr { get; private set; }
        public GameObject desTipIcon;
        public Text labelTxt;

        public void Show(int index, string affixNameStr)
        {
            this.affixNameStr = affixNameStr;
            gameObject.SetActive(true);
            this.index = index;
            labelTxt.text = affixNameStr;
            // The "no affix" entry, which has a negative index, gets no tip icon because it has no
            // description to open.
            if (index < 0)
            {
                desTipIcon.SetActive(false);
            }
            else
            {
                desTipIcon.SetActive(true);
            }
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            onClickEvent?.Invoke(this);
        }

        public void ShowDesPanel(bool value)
        {
            dropList.ShowDesPanelAt(this.index, value, desTipIcon.transform.position);
        }
    }
}
