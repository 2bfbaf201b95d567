/*
 * Points the attached Canvas at the main camera on Awake.
 */
using UnityEngine;

namespace Season3
{
    public class S3SpaceDebuffLightCanvas : MonoBehaviour
    {
        private void Awake()
        {
            GetComponent<Canvas>().worldCamera = Camera.main;
        }
    }
}
