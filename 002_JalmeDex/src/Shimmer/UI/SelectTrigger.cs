/*
 * Calls the select and update-selected delegates directly, with no forwarding and no disable
 * check. Each delegate is called only when set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Shimmer.UI
{
    public class SelectTrigger : BaseTrigger, ISelectHandler, IUpdateSelectedHandler
    {
        public BaseEventHandler Select;
        public BaseEventHandler UpdateSelect;

        public void OnSelect(BaseEventData eventData)
        {
            if (Select != null)
            {
                Select(gameObject, eventData);
            }
        }

        public void OnUpdateSelected(BaseEventData eventData)
        {
            if (UpdateSelect != null)
            {
                UpdateSelect(gameObject, eventData);
            }
        }

        public override void Clear()
        {
            Select = null;
            UpdateSelect = null;
        }
    }

}
