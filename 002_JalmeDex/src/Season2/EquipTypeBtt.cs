/*
 * Makes one tab in a single-selection row of equipment types, with its label localised from the
 * enum name. The selected tab is held in a static field shared by every instance, so selecting one
 * un-highlights the one before it. A click selects the tab and reports it through onSelectEvent.
 */
using System;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using DG.Tweening;
using Ex = CommonCode.Ex;

namespace Season2
{
    public class EquipTypeBtt : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Shared by all instances. It keeps pointing at the last selected button even after that
        /// button is destroyed.
        /// </summary>
        private static EquipTypeBtt _nowSelectBtt = null;
        public System.Action<EquipTypeBtt> onSelectEvent;
        public GameObject normal;
        public GameObject select;
        public Text label1;
        public Text label2;
        [NonSerialized]
        public EquipType equipType;
        public static EquipTypeBtt nowSelectBtt
        {
            get { return _nowSelectBtt; }
        }


        public void Init(EquipType equipType)
        {
            this.equipType = equipType;
            RefreshShow();
            // Highlight is restored from the shared selection, so a button that is re-initialised
            // keeps its selected look.
            if (_nowSelectBtt != this)
            {
                this.HighLight(false);
            }
            else
            {
                this.HighLight(true);
            }
        }

        private void RefreshShow()
        {
            // The localisation key is the prefix followed by the enum value's name.
            string equipName = Ex.local("s2_btt_equip_" + equipType.ToString());
            label1.text = equipName;
            label2.text = equipName;
        }

        private void OnEnable()
        {
            RefreshShow();
        }

        /// <summary>
        /// The value parameter is not read; calling this always selects.
        /// </summary>
        public void Select(bool value)
        {
            if (_nowSelectBtt != null && _nowSelectBtt != this)
            {
                _nowSelectBtt.HighLight(false);
            }
            _nowSelectBtt = this;
            this.HighLight(true);
        }

        public void HighLight(bool value)
        {
            normal.SetActive(!value);
            select.SetActive(value);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            this.Select(true);
            onSelectEvent?.Invoke(this);
        }

        private void OnDestroy()
        {
            this.transform.DOKill();
        }
    }
}
