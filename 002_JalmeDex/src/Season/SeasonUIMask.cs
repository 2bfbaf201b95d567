/*
 * Gives static access to a SeasonUIMask found in the scene and shows or hides its target object.
 */
using UnityEngine;

namespace Season
{
    public class SeasonUIMask : MonoBehaviour
    {
        private static SeasonUIMask _instance;

        public static SeasonUIMask instance
        {
            get
            {
                // The scene is searched again whenever the cached reference is null or destroyed.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<SeasonUIMask>();
                }
                return _instance;
            }
        }

        public GameObject target;

        /// <summary>
        /// target must be assigned in the inspector before Show is called.
        /// </summary>
        public void Show(bool value)
        {
            target.SetActive(value);
        }
    }
}
