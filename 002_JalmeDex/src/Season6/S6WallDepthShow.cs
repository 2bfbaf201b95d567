/*
 * Shows a one-based depth label: a negative depth hides the object. Otherwise both texts get depth
 * + 1 and only one is visible, currentTxt when current is true and nomalTxt otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Season6
{
    public class S6WallDepthShow : MonoBehaviour
    {
        public Text nomalTxt;

        public Text currentTxt;

        public void Show(int depth, bool current)
        {
            if (depth < 0)
            {
                gameObject.SetActive(value: false);
                return;
            }
            gameObject.SetActive(value: true);
            // Example: depth 0 displays "1".
            nomalTxt.text = (depth + 1).ToString() ?? "";
            currentTxt.text = (depth + 1).ToString() ?? "";
            nomalTxt.gameObject.SetActive(!current);
            currentTxt.gameObject.SetActive(current);
        }
    }
}
