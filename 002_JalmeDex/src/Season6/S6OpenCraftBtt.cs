/*
 * A button that shows the craft canvas singleton when clicked; it keeps no state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season6
{
    public class S6OpenCraftBtt : MonoBehaviour,  IPointerClickHandler
    {
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            Season2.AComCanvas<S6CraftCanvas>.instance.Show();
        }
    }
}
