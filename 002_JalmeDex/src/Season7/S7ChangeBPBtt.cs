/*
 * Toggles between two looks: Show(true) activates validRoot and hides inValidRoot, and Show(false)
 * does the reverse.
 */
using UnityEngine;

namespace Season7
{
    public class S7ChangeBPBtt : MonoBehaviour
    {
        public GameObject validRoot;
        public GameObject inValidRoot;

        public void Show(bool value)
        {
            validRoot.SetActive(value);
            inValidRoot.SetActive(!value);
        }
    }
}
