/*
 * A tab button that reports clicks through onClickEvent. On Select it swaps between its normal and
 * selected roots and sets its RectTransform width to normalWidth or selectWidth. Select is
 * virtual, so subclasses can extend it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season4
{
    public class ComTabBtt : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
    {
        public System.Action<ComTabBtt> onClickEvent;

        public int index;

        public GameObject normalRoot;

        public GameObject selectRoot;

        public float normalWidth;

        public float selectWidth;
        
        public virtual void Select(bool value)
        {
            normalRoot.SetActive(!value);
            selectRoot.SetActive(value);
            var trans = transform as RectTransform;
            
            var size = trans.sizeDelta;
            if (value)
            {
                size.x = selectWidth;
            }
            else
            {
                size.x = normalWidth;
            }

            trans.sizeDelta = size;
        }
        
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            onClickEvent?.Invoke(this);
        }
    }
}
