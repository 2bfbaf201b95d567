/*
 * Opens the depth-change canvas whenever this UI element receives a pointer click.
 */
using Season2;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season6
{
    public class S6ChangeFloorBtt : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            AComCanvas<S6ChangeDepthCanvas>.instance.Show();
        }
    }
}
