/*
 * Displays one team buff row: activates the clone, sets its text and icon, and sizes the icon to
 * its sprite.
 */
using CommonCode;
using JalmeDex;
using Season4;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class ClubBuffTeamItem : MonoBehaviour
    {
        public Text desTxt;
        public Image iconImg;

        public void Show(string desStr, Sprite icon)
        {
            this.gameObject.SetActive(true);
            desTxt.text = desStr;
            this.iconImg.sprite = icon;
            iconImg.SetNativeSize();
        }
    }
}
