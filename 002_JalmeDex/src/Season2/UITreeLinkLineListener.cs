/*
 * Each frame, including in edit mode, keeps root active only while every listed target is active;
 * an empty list leaves it active.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Season2
{
    [ExecuteInEditMode]
    public class UITreeLinkLineListener : MonoBehaviour
    {
        public List<GameObject> listenTargets;
        public GameObject root;

        private void Update()
        {
            if (root == null)
            {
                return;
            }

            bool isAllActive = true;
            foreach (var item in listenTargets)
            {
                if (!item.activeSelf)
                {
                    isAllActive = false;
                    break;
                }
            }
            root.SetActive(isAllActive);
        }
    }
}
