/*
 * Passes move, pointer-enter and pointer-exit events straight to delegates. It never calls the
 * BaseTrigger forwarding and never checks the disable flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Shimmer.UI
{
    /// <summary>
    /// 没有做Disable，没有做中间点击连接，直接对点击对象进行处理
    /// </summary>
    public class MoveTrigger : BaseTrigger, IMoveHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public AxisEventHandler Move;
        public PointerEventHandler Enter;
        public PointerEventHandler Exit;

        public void OnMove(AxisEventData eventData)
        {
            if (Move != null)
            {
                // Move is assigned directly by TouchHelper.OnMove, so it carries no bound user
                // data.
                Move(gameObject, eventData);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (Enter != null)
            {
                Enter(gameObject, eventData);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (Exit != null)
            {
                Exit(gameObject, eventData);
            }
        }
        
        public override void Clear()
        {
            Move = null;
            Enter = null;
            Exit = null;
        }
    }

}
