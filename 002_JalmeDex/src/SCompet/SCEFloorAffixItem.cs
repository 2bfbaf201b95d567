/*
 * Draws one affix row in the floor affix list. Show records the global index and count, splits the
 * index into tier and local index, and turns on only the root object for that tier. Select swaps
 * that root for the selection root and back. Pointer clicks and the OK button are forwarded to the
 * owner through the two event fields.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using CommonCode;

namespace SCompet
{
    public class SCEFloorAffixItem : MonoBehaviour, IPointerClickHandler
    {
        public int affixGIndex { get; private set; }
        public int count { get; private set; }

        public SCEndlessAffixType affixType { get { return _affixType; } }
        SCEndlessAffixType _affixType;
        int _affixLocalIndex;
        public int affixLocalIndex { get { return _affixLocalIndex; } }


        /// <summary>
        /// Set by the owning canvas; a click on the item reports it here, and the owner decides
        /// whether to highlight it.
        /// </summary>
        public Action<SCEFloorAffixItem> onSelectEvent;
        public Action<SCEFloorAffixItem> onOkBttClickEvent;

        public Text[] desTxts;
        public Text[] countTxts;

        public GameObject lowRoot;
        public GameObject midRoot;
        public GameObject highRoot;

        public GameObject selRoot;

        GameObject _nowRoot;

        public void Show(int affixGIndex,int count)
        {
            this.affixGIndex = affixGIndex;
            this.count = count;
            // Fills the backing fields directly; the tier drives the root choice and the count
            // display below.
            SCAffixUtil.ParseGlobalIndex(affixGIndex, out _affixType, out _affixLocalIndex);

            switch(affixType)
            {
                case SCEndlessAffixType.Low:
                    this._nowRoot = lowRoot;
                    break;

                case SCEndlessAffixType.Mid:
                    this._nowRoot = midRoot;
                    break;

                // Any type other than Low or Mid uses the high root.
                default:
                    this._nowRoot = highRoot;
                    break;
            }


            selRoot.SetActive(false);

            lowRoot.SetActive(lowRoot== _nowRoot);
            midRoot.SetActive(midRoot == _nowRoot);
            highRoot.SetActive(highRoot == _nowRoot);

            // Assumes the affix exists in the current difficulty mode's set; the canvas only
            // builds items for indexes it found there.
            var desStr = SingletonConfig<SCEndlessConfig>.instance.affixSet.GetAffixSet(SCBattleManager.difficultyMode).FindAffixByGlobalIndex(affixGIndex).GetDes().local();
            foreach(var t in desTxts)
            {
                t.text = desStr;
            } 

            foreach(var t in countTxts)
            {
                // Only Low affixes show their count, for example "x3"; the other tiers hide the
                // count text.
                if(affixType == SCEndlessAffixType.Low)
                {
                    t.gameObject.SetActive(true);
                    t.text = "x" + count;
                }else
                {
                    t.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Must come after Show, which sets _nowRoot.
        /// </summary>
        public void Select(bool value)
        {
            if (value)
            {
                _nowRoot.SetActive(false);
                selRoot.SetActive(true);
            }
            else
            {
                _nowRoot.SetActive(true);
                selRoot.SetActive(false);
            }
        }

        public void UI_OkBttClick()
        {
            // Does nothing if no handler was assigned.
            onOkBttClickEvent?.Invoke(this);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            onSelectEvent?.Invoke(this);
        }
    }
}
