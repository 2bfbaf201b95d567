/*
 * Base for the season pass main view tabs. Each tab exposes a get-all button toggle callback and
 * implements claim-all, refresh and red dot checks.
 */
using UnityEngine;

namespace JalmeDex
{
    public abstract class Ui_SeasonCard_MainView_Child : MonoBehaviour
    {
        public System.Action<bool> onShowGetAllBtn;

        public RectTransform rectTransform
        {
            get
            {
                return transform as RectTransform;
            }
        }

        public abstract void BtnGetAll();
        public abstract void Refresh();
        public abstract bool CheckRedState();
    }
}
