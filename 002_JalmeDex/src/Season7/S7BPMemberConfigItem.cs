/*
 * A clickable list entry that shows one member in a battle-plan configuration list. It switches
 * between an empty slot, a normal row, the current player's own row and a selected row by toggling
 * root objects. Show fills the texts and picks the normal or self layout. Select swaps in the
 * selected layout, or restores the layout Show would pick. ShowAsNone shows a placeholder that
 * depends on whether today is a battle day. Clicks and the delete button only pass this item to
 * the owner's delegates. The owner must set index, userGId, isFriend and isNone before calling
 * Show or Select, because both read them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season7
{
    public class S7BPMemberConfigItem : MonoBehaviour, IPointerClickHandler
    {
        public Action<S7BPMemberConfigItem> onDelBttClickEvent;
        public Action<S7BPMemberConfigItem> onClickEvent;
        /// <summary>
        /// Every text in each of these arrays gets the same value, so one item can carry several
        /// styled copies of a label.
        /// </summary>
        public Text[] nameTxts;
        public Text[] aiTypeTxts;
        public Text[] posTxts;
        public GameObject normalRoot;
        public GameObject normalSelfRoot;
        public GameObject selRoot;
        public GameObject masterNoneRoot;
        public GameObject personalNoneRoot;

        /// <summary>
        /// Set by Show. For the current player it holds the locally saved role name instead of the
        /// name passed in.
        /// </summary>
        public string gameUserName { get; private set; }
        [NonSerialized]
        public List<GameObject> delSelfBtts = new List<GameObject>();
        [NonSerialized]
        public string userGId;
        [NonSerialized]
        public int index;
        [NonSerialized]
        public bool isFriend;
        [NonSerialized]
        public bool isNone;
        [NonSerialized]
        public int gangMemberBDId;

        /// <summary>
        /// On a battle day the master placeholder shows, otherwise the personal one. Every other
        /// root is hidden.
        /// </summary>
        public void ShowAsNone()
        {
            if (S7Data.Data.IsBattleDay())
            {
                masterNoneRoot.SetActive(true);
                personalNoneRoot.SetActive(false);
            }
            else
            {
                masterNoneRoot.SetActive(false);
                personalNoneRoot.SetActive(true);
            }
            normalRoot.SetActive(false);
            selRoot.SetActive(false);
            normalSelfRoot.SetActive(false);
        }

        public void Show(string nameStr, string aiStr)
        {
            //---如果是自己，则读取自己的名字
            if (userGId == S7Dao.myUserGID)
            {
                nameStr = JalmeDex.Game_SaveLoad.rwRoleName;
            }
            // Name, AI and position texts are all written before any roots are toggled.
            gameUserName = nameStr;
            gameObject.SetActive(true);
            foreach (var nameTxt in nameTxts)
            {
                nameTxt.text = nameStr;
            }
            foreach (var aiTypeTxt in aiTypeTxts)
            {
                aiTypeTxt.text = aiStr;
            }
            foreach (var posTxt in posTxts)
            {
                posTxt.text = (index + 1).ToString();
            }
            masterNoneRoot.SetActive(false);
            personalNoneRoot.SetActive(false);
            selRoot.SetActive(false);

            // The self layout needs both isFriend and a matching userGId. A matching id without
            // isFriend falls through to the normal row.
            if (isFriend && userGId == S7Dao.myUserGID)
            {
                normalRoot.SetActive(false);
                normalSelfRoot.SetActive(true);
                // The own row's delete buttons are visible only on days that are not battle days.
                if (S7Data.Data.IsBattleDay())
                {
                    foreach (var delBtt in delSelfBtts)
                    {
                        delBtt.SetActive(false);
                    }
                }
                else
                {
                    foreach (var delBtt in delSelfBtts)
                    {
                        delBtt.SetActive(true);
                    }
                }
            }
            else
            {
                normalRoot.SetActive(true);
                normalSelfRoot.SetActive(false);
                foreach (var delBtt in delSelfBtts)
                {
                    delBtt.SetActive(false);
                }
            }
        }

        /// <summary>
        /// On deselect, this repeats Show's choice between the normal and self rows but leaves the
        /// delete buttons untouched.
        /// </summary>
        public void Select(bool value)
        {
            if (isNone) { return; }
            if (value)
            {
                masterNoneRoot.SetActive(false);
                personalNoneRoot.SetActive(false);
                normalRoot.SetActive(false);
                selRoot.SetActive(true);
                normalSelfRoot.SetActive(false);
            }
            else
            {
                masterNoneRoot.SetActive(false);
                personalNoneRoot.SetActive(false);
                selRoot.SetActive(false);
                if (isFriend && userGId == S7Dao.myUserGID)
                {
                    normalRoot.SetActive(false);
                    normalSelfRoot.SetActive(true);
                }
                else
                {
                    normalRoot.SetActive(true);
                    normalSelfRoot.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The event system calls this on a pointer click. It only forwards this item and does
        /// nothing if no handler is attached.
        /// </summary>
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            onClickEvent?.Invoke(this);
        }

        /// <summary>
        /// Passes this item to onDelBttClickEvent. The owner decides what deleting means.
        /// </summary>
        public void UI_DelBttClick()
        {
            onDelBttClickEvent?.Invoke(this);
        }
    }
}
