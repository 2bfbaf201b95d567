/*
 * Base for Season 7 canvases that runs the show and hide flow. On init it points every child
 * Canvas at the main camera, and on Start it moves itself under the shared S7Canvas root. Show and
 * Hide toggle the object and, when an Animator is assigned, play its "show" or "hide" state. The
 * animator stays enabled only for a real-time wait and is then turned off. Hide fires onHideEvent
 * once and then clears it, so each subscriber has to register again after every hide.
 */
using Season2;
using UnityEngine;

namespace Season7
{
    public abstract class AS7ComCanvas<T> : AComCanvas<T>, IS7Canvas where T : AS7ComCanvas<T>, IS7Canvas
    {
        public Animator ani;
        /// <summary>
        /// Seconds of real time the hide animation is given before the object is deactivated.
        /// </summary>
        public float hideAniTime = 0.33f;

        /// <summary>
        /// One-shot callback, invoked and cleared by every Hide call.
        /// </summary>
        public System.Action onHideEvent;

        protected override void onInit()
        {
            base.onInit();
            var canvasArr = GetComponentsInChildren<Canvas>();
            var cam = Camera.main;
            foreach (var canvas in canvasArr)
            {
                canvas.worldCamera = cam;
            }
        }

        public static void DestroyIfNotNull()
        {
            if (_instance != null)
            {
                Destroy(_instance.gameObject);
            }
        }

        protected override float planeDistance => -1;

        protected virtual void Start()
        {
            transform.SetParent(S7Canvas.instance.transform);
        }

        public static void HideIfNotNull()
        {
            if (_instance != null)
            {
                _instance.Hide();
            }
        }

        public virtual void Show()
        {
            gameObject.SetActive(true);
            if (ani != null)
            {
                PlayShowAni();
            }
        }

        public virtual void Hide()
        {
            if (ani != null)
            {
                PlayHideAni(() =>
                {
                    // Unity's overloaded == reports a destroyed component as null, so the delayed
                    // callback does nothing if the canvas was destroyed during the animation.
                    if (this == null)
                    {
                        return;
                    }
                    gameObject.SetActive(false);
                });
            }
            else
            {
                gameObject.SetActive(false);
            }
            // Runs at once, before any hide animation has finished.
            onHideEvent?.Invoke();
            onHideEvent = null;
        }

        protected void PlayShowAni()
        {
            ani.enabled = true;
            ani.Play("show");
            // Cancels a pending show or hide timer so an earlier callback cannot disable the
            // animator or deactivate the object after this call; it also stops any other coroutine
            // on this behaviour.
            StopAllCoroutines();
            // The animator is switched off after a fixed 1 second of real time, whatever the clip
            // length.
            StartCoroutine(WaitTime(1, () =>
            {
                ani.enabled = false;
            }));
        }

        private System.Collections.IEnumerator WaitTime(float time, System.Action onFinish)
        {
            // Real-time wait, so a paused or scaled Time.timeScale does not stretch the animation
            // timers.
            yield return new WaitForSecondsRealtime(time);
            onFinish?.Invoke();
        }

        protected void PlayHideAni(System.Action onFinish)
        {
            // Coroutines cannot start on an inactive object; in that case onFinish is never called
            // and the object's own active flag is left as it is.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            ani.enabled = true;
            ani.Play("hide");
            StopAllCoroutines();
            StartCoroutine(WaitTime(hideAniTime, () =>
            {
                ani.enabled = false;
                onFinish?.Invoke();
            }));
        }

    }

}
