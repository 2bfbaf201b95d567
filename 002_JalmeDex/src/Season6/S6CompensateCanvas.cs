/*
 * Shows the compensation count stored in cpNum2 when opened. Hide destroys the canvas object
 * rather than deactivating it.
 */
using Season2;
using UnityEngine;
using UnityEngine.UI;

namespace Season6
{
    [Path("Canvas_S6/S6CompensateCanvas", true, true)]
    public class S6CompensateCanvas : AComCanvas<S6CompensateCanvas>
    {
        public Text countTxt;

        public void Show()
        {
            gameObject.SetActive(true);
            countTxt.text = S6Data.Data.cpNum2.ToString();
        }

        public void Hide()
        {
            Destroy(this.gameObject);
        }
    }
}
