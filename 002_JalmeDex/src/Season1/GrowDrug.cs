/*
 * A Drug locked to the Grow item type that, on Awake, uses a YouthenDrug on the same object as its
 * mutex. It also makes its Image take raycasts only while the dragged item is Grow or Youthen.
 */
using UnityEngine.UI;

namespace Season1
{
    public class GrowDrug : Drug
    {
        private YouthenDrug _drugMutex;

        protected override void Awake()
        {
            base.Awake();
            _lockType = eItemType_S1.Grow;
            var mixType = eItemType_S1.Youthen;
            _drugMutex = GetComponent<YouthenDrug>();
            if (_drugMutex != null) m_drugMutex = _drugMutex;

            var img = GetComponent<Image>();
            if (img != null)
            {
                DragItem dragItem = SingletonUnity<ItemMgr>.Instance.CurDragItem;
                dragItem.OnItemDrug += (eItemType_S1 type) =>
                {
                    img.raycastTarget = type == _lockType || type == mixType;
                };
            }
        }
    }
}
