/*
 * Opens the log info canvas through its shared instance whenever this element receives a pointer
 * click.
 */
using UnityEngine;

namespace Season2
{
    public class UITopLogBtt : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
    {
        void UnityEngine.EventSystems.IPointerClickHandler.OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            AComCanvas<LogInfoCanvas>.instance.Show();
        }
    }
}
