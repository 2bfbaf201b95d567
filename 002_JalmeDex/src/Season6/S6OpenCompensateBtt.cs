/*
 * A button that opens the compensate canvas when clicked. Its badge is visible only while
 * S6Data.Data.cpNum2 is above zero. Refresh runs once on enable and on every
 * S6Dao.onChangeCompensateNumEvent while the button is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season6
{
    public class S6OpenCompensateBtt : MonoBehaviour, IPointerClickHandler
    {
        public GameObject root;

        public Text countTxt;

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            Season2.AComCanvas<S6CompensateCanvas>.instance.Show();
        }

        private void OnEnable()
        {
            Refresh();
            S6Dao.onChangeCompensateNumEvent += Refresh;
        }

        private void OnDisable()
        {
            S6Dao.onChangeCompensateNumEvent -= Refresh;
        }

        private void Refresh()
        {
            // Unity's overloaded == treats a destroyed component as null, so an event that arrives
            // after destruction returns here.
            if(this == null || root == null)
            {
                return;
            }

            if (S6Data.Data.cpNum2 >0)
            {
                root.SetActive(true);

                countTxt.text = S6Data.Data.cpNum2.ToString();
            }
            else
            {
                root.SetActive(false);
            }
        }
    }
}
