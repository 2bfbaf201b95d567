/*
 * Makes its GameObject a UI drop target for items dragged through ItemMgr. Each of the three
 * handlers acts only while ItemMgr reports IsCanDrag, and only then reads CurDragItem. A drop
 * hands this GameObject to the current drag item's DropObject. Pointer entry shows the item's
 * liquid only when the item type matches a drug component on this object, and pointer exit hides
 * it again.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season1
{
    public class DropObject : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
    {
        private GameObject m_goSelf;
        private void Start()
        {
            m_goSelf = this.gameObject;
        }
        public void OnDrop(PointerEventData evtData)
        {
            // The drop itself is left to the drag item, which receives this GameObject as its
            // target.
            if (SingletonUnity<ItemMgr>.Instance.IsCanDrag)
            {
                SingletonUnity<ItemMgr>.Instance.CurDragItem.DropObject(m_goSelf);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (SingletonUnity<ItemMgr>.Instance.IsCanDrag) 
            {
                // Item type and component must pair up: a Reality item over an object with
                // RealityDrug shows its liquid, but over one with only GrowDrug nothing changes.
                switch (SingletonUnity<ItemMgr>.Instance.CurDragItem.ItemType)
                {
                    // Develop items never show liquid on entry.
                    case eItemType_S1.Develop:

                        break;
                    case eItemType_S1.Reality:
                        if (GetComponent<RealityDrug>() != null) 
                        {
                            SingletonUnity<ItemMgr>.Instance.CurDragItem.ShowLiq(true);
                        }
                        break;

                    case eItemType_S1.Translate:
                        if (GetComponent<TranslateDrug>() != null)
                        {
                            SingletonUnity<ItemMgr>.Instance.CurDragItem.ShowLiq(true);
                        }
                        break;

                    case eItemType_S1.Youthen:
                        if (GetComponent<YouthenDrug>() != null)
                        {
                            SingletonUnity<ItemMgr>.Instance.CurDragItem.ShowLiq(true);
                        }
                        break;

                    case eItemType_S1.Grow:
                        if (GetComponent<GrowDrug>() != null)
                        {
                            SingletonUnity<ItemMgr>.Instance.CurDragItem.ShowLiq(true);
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (SingletonUnity<ItemMgr>.Instance.IsCanDrag)
            {
                // Hides the liquid whatever the item type, even when entry never showed it.
                SingletonUnity<ItemMgr>.Instance.CurDragItem.ShowLiq(false);
            }
        }
    }
}
