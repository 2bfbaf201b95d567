/*
 * Drives one affix slot in the battle HUD. Show stores the affix index, hides every part for a
 * negative index, and otherwise shows the domain icon with either a level label or a max-level
 * tip, chosen by comparing the floor's pick count with the number of levels the domain defines.
 * Pointer down and up are forwarded to callbacks that the owning UI assigns.
 */
using CommonCode;
using SCompet;
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SCTrial
{
    public class SCTrialAffixUI : MonoBehaviour, IPointerDownHandler,IPointerUpHandler
    {
        public Image iconImg;
        /// <summary>
        /// Slot position, assigned by the owner, which uses it to choose the side on which the
        /// description panel opens.
        /// </summary>
        public int index { get; set; }

        public Text lvTxt;

        public GameObject maxLvTip;

        public int affixIndex { get; private set; }
        public void Show(int affixIndex, int floor)
        {
            // Stored before the empty check so click handlers can see the -1 of an empty slot and
            // ignore it.
            this.affixIndex = affixIndex;
            
            if (affixIndex < 0)
            {
                lvTxt.gameObject.SetActive(false);
                maxLvTip.SetActive(false);
                iconImg.gameObject.SetActive(false);
                return;
            }

            SCTrialAffixDomain domain = SingletonConfig<SCTrialConfig>.instance.affixSet.GetFloorAffix(affixIndex);
            int count = SCData.Data.trialData.GetAffixCount(affixIndex, floor);

            // Example: a domain with 3 affixes shows Lv0 to Lv2 for counts 0 to 2, and the max tip
            // from count 3 on.
            if (count < domain.affixes.Count)
            {
                lvTxt.text = "Lv" + count;
                lvTxt.gameObject.SetActive(true);
                maxLvTip.SetActive(false);
            }
            else
            {
                lvTxt.gameObject.SetActive(false);
                maxLvTip.SetActive(true);
            }

            iconImg.gameObject.SetActive(true);
            iconImg.sprite = domain.icon;
            // Matches the image rect to the sprite's bounds size so each icon keeps its own
            // proportions.
            iconImg.rectTransform.sizeDelta = domain.icon.bounds.size;
        }

        public System.Action<SCTrialAffixUI> onClickDownEvent;
        public void OnPointerDown(PointerEventData eventData)
        {
            onClickDownEvent?.Invoke(this);
        }

        public System.Action<SCTrialAffixUI> onClickUpEvent;
        public void OnPointerUp(PointerEventData eventData)
        {
            onClickUpEvent?.Invoke(this);
        }
    }
}
