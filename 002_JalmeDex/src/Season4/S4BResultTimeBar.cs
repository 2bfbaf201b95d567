/*
 * Shows one time threshold as whole seconds with an "s" suffix.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Season4
{
    public class S4BResultTimeBar : MonoBehaviour
    {
        public Text timeTxt;
        public void SetTime(int time)
        {
            timeTxt.text = time.ToString() + "s";
        }
    }
}
