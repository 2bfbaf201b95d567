/*
 * Ring marker placed on a grid node. FadeHide hides it, waits two seconds, reports itself through
 * the callback and then destroys its GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using JalmeDex;
using UnityEngine;
namespace Season4
{
    public class S4Ring : MonoBehaviour
    {
        [NonSerialized]
        public Game_TileMap_Grid node;
        public Transform dirRoot;
        public SpriteRenderer footImg;
        public void Show()
        {
            gameObject.SetActive(true);
        }
        public void Hide()
        {

        }
        public void FadeHide(Action<S4Ring> onFinish)
        {
            // Runs only while the object is active, since Unity cannot start a coroutine on an
            // inactive object. An inactive ring is neither destroyed nor reported.
            if (gameObject.activeInHierarchy)
            {
                StopAllCoroutines();
                StartCoroutine(DoFadeHide(onFinish));
            }
        }
        IEnumerator DoFadeHide(Action<S4Ring> onFinish)
        {
            Hide();
            yield return new WaitForSeconds(2);
            onFinish?.Invoke(this);
            Destroy(gameObject);
        }
    }
}
