/*
 * Tip that activates on Show and destroys itself on Hide, so it cannot be shown again.
 */
using UnityEngine;

namespace Season4
{
    public class TempMarkTip : MonoBehaviour
    {
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            Destroy(gameObject);
        }
    }
}
