/*
 * A Drug whose image accepts raycasts only while an item of its lock type is being dragged. After
 * Clear it ignores UseDrug until ResetStatus.
 */
using Season1;
using Season;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Season1
{
    public class RealityDrug : Drug
    {
        bool m_bReality;
        public bool IsReality { get { return m_bReality; } }

        protected override void Awake()
        {
            base.Awake();

            // Setting the lock type right after base.Awake means the drag handler below compares
            // against Reality.
            _lockType = eItemType_S1.Reality;

            Image img = GetComponent<Image>();
            if (img != null)
            {
                DragItem dragItem = SingletonUnity<ItemMgr>.Instance.CurDragItem;
                // The handler is added to the current drag item on every Awake. It turns raycasts
                // on only when the dragged type equals the lock type.
                dragItem.OnItemDrug += (eItemType_S1 type) =>
                {
                    img.raycastTarget = (type == _lockType);
                };
            }
        }

        public override void UseDrug(Image imgLiquidL, Image imgLiquidR, eItemType_S1 type, int index)
        {
            // Once Clear sets m_bReality, each further use is ignored until ResetStatus clears the
            // flag.
            if (!m_bReality)
                base.UseDrug(imgLiquidL, imgLiquidR, type, index);
        }

        protected override void onTrigger()
        {
            base.onTrigger();
        }

        public override void Clear()
        {
            m_bReality = true;
            base.Clear();
        }

        public override void ResetStatus()
        {
            m_bReality = false;
            base.ResetStatus();
        }
    }
}
