/*
 * A Drug for the Youthen item type that treats a GrowDrug on the same object as its mutex. Its
 * image accepts raycasts only while a Youthen or Grow item is being dragged.
 */
using JalmeDex;
using System; using global::System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season1
{
    public class YouthenDrug : Drug
    {
        private GrowDrug _drugMutex;
        protected override void Awake()
        {
            base.Awake();
            _lockType = eItemType_S1.Youthen;
            eItemType_S1 mixType = eItemType_S1.Grow;
            _drugMutex = GetComponent<GrowDrug>();
            // The base mutex is set only when a GrowDrug is present.
            if (_drugMutex != null) m_drugMutex = _drugMutex;

            Image img = GetComponent<Image>();
            if (img != null)
            {
                DragItem dragItem = SingletonUnity<ItemMgr>.Instance.CurDragItem;
                // Each drag-type notification updates raycastTarget, so the image blocks input
                // only for those two item types.
                dragItem.OnItemDrug += (eItemType_S1 type) =>
                {
                    img.raycastTarget = type == _lockType || type == mixType;
                };
            }
        }
    }
}
