/*
 * Sets a time label's text and shows the bar.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Season4
{
    public class ClubChatTimeBar : MonoBehaviour
    {
        public Text timeTxt;

        public void Show(string str)
        {
            this.timeTxt.text = str;
            this.gameObject.SetActive(true);
        }
    }
}
