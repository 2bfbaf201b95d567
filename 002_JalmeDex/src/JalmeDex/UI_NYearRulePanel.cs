/*
 * Shows or hides the new-year rule panel by toggling its own game object.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class UI_NYearRulePanel : MonoBehaviour
    {
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
