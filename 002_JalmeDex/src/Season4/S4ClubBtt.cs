/*
 * Opens the club canvas when this object is clicked through Unity's pointer events.
 */
using JalmeDex;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season4
{
    public class S4ClubBtt : MonoBehaviour, IPointerClickHandler
    {
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            Season2.AComCanvas<ClubCanvas>.instance.Show();
        }
    }
}
