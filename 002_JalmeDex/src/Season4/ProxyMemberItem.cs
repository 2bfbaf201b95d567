/*
 * One member row in the proxy list: Show stores the id and online flag, writes the name and a
 * localized online or offline status to every text, and resets the row to unselected. Select
 * switches among four roots so that exactly one is active, chosen by selected state and online
 * flag. A pointer click reports the row to onClickEvent.
 */
using DataNet;
using JalmeDex;
using System;
using UnityEngine;
using CommonCode;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Season4
{
    public class ProxyMemberItem : MonoBehaviour, IPointerClickHandler
    {
        public Action<ProxyMemberItem> onClickEvent;
        public Text[] nameTxts;
        public Text[] statusTxts;
        public GameObject offLineRoot;
        public GameObject onLineRoot;
        public GameObject selectOffLineRoot;
        public GameObject selectOnLineRoot;

        /// <summary>
        /// Excluded from Unity serialization, so it starts null on each instantiated row.
        /// </summary>
        [NonSerialized]
        public S4ClubProxyEntity proxy;

        private bool _onLine;
        private int _memberId;
        public int memberId
        {
            get { return _memberId; }
        }

        public void Show(int memberId, string nameStr, bool onLine)
        {
            _memberId = memberId;
            _onLine = onLine;

            foreach(var ele in nameTxts)
            {
                ele.text = nameStr;
            }

            string statys;
            if (onLine)
            {
                statys = CommonCode.Ex.local("s4_onLine");
            }
            else
            {
                statys = CommonCode.Ex.local("s4_offLine");
            }
            foreach (var ele in statusTxts)
            {
                ele.text = statys;
            }

            Select(false);
        }

        /// <summary>
        /// Uses _onLine from the last Show, so calling it before Show treats the row as offline.
        /// Example: selected and online activates only selectOnLineRoot; unselected and offline
        /// activates only offLineRoot.
        /// </summary>
        public void Select(bool value)
        {
            if (value)
            {
                offLineRoot.SetActive(false);
                onLineRoot.SetActive(false);
                if (_onLine)
                {
                    selectOffLineRoot.SetActive(false);
                    selectOnLineRoot.SetActive(true);
                }
                else
                {
                    selectOffLineRoot.SetActive(true);
                    selectOnLineRoot.SetActive(false);
                }
            }
            else
            {
                selectOnLineRoot.SetActive(false);
                selectOffLineRoot.SetActive(false);
                if (_onLine)
                {
                    onLineRoot.SetActive(true);
                    offLineRoot.SetActive(false);
                }
                else
                {
                    onLineRoot.SetActive(false);
                    offLineRoot.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Explicit interface implementation that Unity's event system calls on a click, which
        /// needs a raycast target under this object.
        /// </summary>
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if(onClickEvent != null)
            {
                onClickEvent(this);
            }
        }
    }
}
