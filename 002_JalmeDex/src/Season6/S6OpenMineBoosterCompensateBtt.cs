/*
 * A button that opens the mine-booster canvas. Its badge shows S6Data.Data.mineBoosterIapNum while
 * that value is above zero. The badge listens to the same onChangeCompensateNumEvent as the
 * compensate button. It refreshes only on enable or when that event fires.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season6
{
    public class S6OpenMineBoosterCompensateBtt : MonoBehaviour, IPointerClickHandler
    {
        public GameObject root;

        public Text countTxt;

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            Season2.AComCanvas<S6MineBoosterCanvas>.instance.Show();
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
            // A destroyed component compares equal to null under Unity's equality, so a late event
            // call stops here.
            if (this == null || root == null)
            {
                return;
            }

            if (S6Data.Data.mineBoosterIapNum > 0)
            {
                root.SetActive(true);

                countTxt.text = S6Data.Data.mineBoosterIapNum.ToString();
            }
            else
            {
                root.SetActive(false);
            }
        }
    }
}
