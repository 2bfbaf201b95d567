/*
 * Shows a timestamp separator row in the chat list by setting its text and activating it.
 */
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using Season1;
namespace Season7
{
    public class S7ChatTime : MonoBehaviour
    {
        public Text timeTxt;
        public void Show(string timeStr)
        {
            timeTxt.text = timeStr;
            this.gameObject.SetActive(true);
        }
    }
}
