/*
 * Draws one selectable row of the lineup editor with a member's name, AI type, current point and
 * pick number, and passes clicks to onClickEvent while playing a select sound.
 */
using System;
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Ex = JalmeDex.Ex;

namespace Season7
{
    public class S7MasterBDSetPanelItem : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// 玩家userGId
        /// </summary>
        [NonSerialized]
        public string userGId;

        public Action<S7MasterBDSetPanelItem> onClickEvent;

        public Text[] nameTxts;

        public Text[] aiTypeTxts;

        public Text[] posTxts;

        public Text[] pointTxts;

        public GameObject normalRoot;

        public GameObject selRoot;

        /// <summary>
        /// Point the member defends, set by Show; negative means none.
        /// </summary>
        int _pointIndex;

        public int pointIndex
        {
            get { return this._pointIndex; }
        }

        /// <summary>
        /// Zero-based pick position, used by the panel as the slot position.
        /// </summary>
        public int index { get; private set; }


        /// <summary>
        /// Stores the position and shows it one-based, so index 0 displays "1".
        /// </summary>
        public void SetIndex(int index)
        {
            this.index = index;
            foreach (var item in posTxts)
            {
                item.text = (index + 1).ToString();
            }
        }

        public void Show(string nameStr, string aiTypeStr, int pointIndex)
        {
            foreach (var item in nameTxts)
            {
                item.text = nameStr;
            }

            foreach (var item in aiTypeTxts)
            {
                item.text = aiTypeStr;
            }
            _pointIndex = pointIndex;

            // A negative point hides every point label instead of showing a number.
            if (_pointIndex >= 0)
            {
                string pointTxt = "s7_battlePoint".local();
                pointTxt += (pointIndex + 1).ToString();
                foreach (var item in pointTxts)
                {
                    item.gameObject.SetActive(true);
                    item.text = pointTxt;
                }
            }
            else
            {
                foreach (var item in pointTxts)
                {
                    item.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Shows exactly one of the two roots, so the row is either normal or selected.
        /// </summary>
        public void Select(bool value)
        {
            normalRoot.SetActive(!value);
            selRoot.SetActive(value);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            this.onClickEvent?.Invoke(this);
            Ex.fmod_play("", "event:/UI/ui_Select_Member");
        }
    }
}
