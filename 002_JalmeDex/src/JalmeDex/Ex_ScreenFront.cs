/*
 * Registers this canvas root as the global front-screen rect, reachable through rRoot, and points
 * its Canvas at the main camera.
 */
using UnityEngine;
using CommonCode;

namespace JalmeDex
{
    public class Ex_ScreenFront : MonoBehaviour
    {
        RectTransform _rectTrans;

        public static RectTransform rRoot { get { return Glb<Ex_ScreenFront>.Inst.rRectTrans; } }

        void Awake()
        {
            Glb<Ex_ScreenFront>.Inst = this;
            _rectTrans = transform as RectTransform;

            Canvas c = GetComponent<Canvas>();
            if (c != null)
            {
                // Camera.main is read only once here, so a camera created later is not picked up.
                c.worldCamera = Camera.main;
            }
        }

        public RectTransform rRectTrans { get { return _rectTrans; } }
    }
}
