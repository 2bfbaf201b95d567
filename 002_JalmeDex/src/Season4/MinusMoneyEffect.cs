/*
 * Shows a one-shot money-loss animation on a canvas drawn by the main camera. Each instance
 * destroys itself three seconds after Show.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Season4
{
    public class MinusMoneyEffect : MonoBehaviour
    {
        public S4PhyMinusAni minusAni;

        void Awake()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.worldCamera = Camera.main;
                canvas.planeDistance = 1;
            }
        }

        public void Show(Vector3 pos,int count)
        {
            gameObject.SetActive(true);
            minusAni.transform.position = pos;
            // Turning it off and then on re-runs its enable logic even when it is already active,
            // before Show starts the new count.
            minusAni.gameObject.SetActive(false);
            minusAni.gameObject.SetActive(true);
            minusAni.Show(count);
            StartCoroutine(DoHide());
        }

        System.Collections.IEnumerator DoHide()
        {
            yield return new WaitForSeconds(3f);
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
