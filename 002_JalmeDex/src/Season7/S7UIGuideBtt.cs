/*
 * Component that shows the S7RuleCanvas through the Season2 canvas singleton whenever its object
 * receives a pointer click.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Season2;

namespace Season7
{
    /// <summary>
    /// 打开公会规则的按钮
    /// </summary>
    public class S7UIGuideBtt : MonoBehaviour,IPointerClickHandler
    {
        /// <summary>
        /// 点击
        /// </summary>
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            Season2.AComCanvas<S7RuleCanvas>.instance.Show();
        }
    }
}
