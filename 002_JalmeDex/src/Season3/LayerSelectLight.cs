/*
 * Show and Hide switch the root object's active state on and off.
 */
using UnityEngine;

namespace Season3
{
    public class LayerSelectLight : MonoBehaviour
    {
        public GameObject root;

        public void Show(bool locked)
        {
            root.SetActive(true);
        }

        public void Hide()
        {
            root.SetActive(false);
        }
    }
}
