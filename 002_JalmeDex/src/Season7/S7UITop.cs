/*
 * In Awake, points the Canvas on this object at the main camera so the canvas renders with that
 * camera.
 */
using UnityEngine;

namespace Season7 {
    public class S7UITop : MonoBehaviour {
        
        
        void Awake()
        {
        
            GetComponent<Canvas>().worldCamera = Camera.main;
        }

    }
}
