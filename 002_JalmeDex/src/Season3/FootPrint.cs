/*
 * A footprint marker that picks a random sprite, faces a given direction, and plays show, hide and
 * trigger animations. The timed variants hide it, wait two seconds for the hide animation, notify
 * a callback, then destroy the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Season3
{
    public class FootPrint : MonoBehaviour
    {
        [NonSerialized]
        public JalmeDex.Game_TileMap_Grid node;
        public Transform dirRoot;
        public SpriteRenderer footImg;
        public Animation ani;
        public Sprite[] sprites;
        /// <summary>
        /// Same random sprite choice as Init, but with a free yaw angle in degrees.
        /// </summary>
        public void InitByAngle(float angle)
        {
            footImg.sprite = sprites[UnityEngine.Random.Range(0, sprites.Length)];
            dirRoot.localEulerAngles = new Vector3(0, angle, 0);
        }
        /// <summary>
        /// Yaw per direction is up 0, right 270 and down 180. Any other value gets 90.
        /// </summary>
        public void Init(JalmeDex.eGridDir dir)
        {
            footImg.sprite = sprites[UnityEngine.Random.Range(0, sprites.Length)];
            switch(dir)
            {
                case JalmeDex.eGridDir.up: dirRoot.localEulerAngles = new Vector3(0, 0, 0); break;
                case JalmeDex.eGridDir.right: dirRoot.localEulerAngles = new Vector3(0, 270, 0); break;
                case JalmeDex.eGridDir.down: dirRoot.localEulerAngles = new Vector3(0, 180, 0); break;
                default: dirRoot.localEulerAngles = new Vector3(0, 90, 0); break;
            }
        }
        public void Show()
        {
            this.gameObject.SetActive(true);
            ani.Play("show");
        }
        /// <summary>
        /// Plays the hide animation only; the object stays active.
        /// </summary>
        public void Hide()
        {
            ani.Play("hide");
        }
        public void Trigger()
        {
            ani.CrossFade("trigger");
        }
        public void ShowAndHide(float time, Action<FootPrint> onFinish)
        {
            // Stopping coroutines first cancels any pending hide and destroy, so a repeat call
            // restarts the timer.
            StopAllCoroutines();
            StartCoroutine(DoWaitToHide(time, onFinish));
        }
        private IEnumerator DoWaitToHide(float time, Action<FootPrint> onFinish)
        {
            Show();
            yield return new WaitForSeconds(time);
            Hide();
            yield return new WaitForSeconds(2);
            // The callback runs before Destroy, while the object is still valid.
            onFinish?.Invoke(this);
            UnityEngine.Object.Destroy(gameObject);
        }
        public void FadeHide(Action<FootPrint> onFinish = null)
        {
            StopAllCoroutines();
            StartCoroutine(DoFadeHide(onFinish));
        }
        private IEnumerator DoFadeHide(Action<FootPrint> onFinish)
        {
            Hide();
            yield return new WaitForSeconds(2);
            onFinish?.Invoke(this);
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
