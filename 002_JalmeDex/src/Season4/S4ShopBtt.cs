/*
 * Click handler that opens the shop through the S4ShopCanvas singleton.
 */
using Season2;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season4
{
    public class S4ShopBtt : MonoBehaviour, IPointerClickHandler
    {
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            S4ShopCanvas.instance.Show();
        }
    }
}
