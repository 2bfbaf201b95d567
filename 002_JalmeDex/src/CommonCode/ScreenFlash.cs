/*
 * Fades a full-screen Image in to an opaque color and back out, and stores itself in
 * Glb<ScreenFlash>.Inst on Awake. fadeIn starts from the given color at zero alpha, while fadeOut
 * keeps the current color and fades only alpha to zero before hiding the object. Each call first
 * kills the image's running tweens, so a later call takes over from an earlier one.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace CommonCode {
    public class ScreenFlash : MonoBehaviour {
        [SerializeField]
        private Image _img;

        private System.Collections.IEnumerator _coFadeOut;

        private void Awake() {
            Glb<ScreenFlash>.Inst = this;
            this.gameObject.to(false);
        }


        public void fadeIn(Color color, float duration, System.Action endFunc = null) {
            // Killing without completing means an interrupted fadeOut never runs its hiding
            // callback, so the object stays shown for the new fade.
            _img.DOKill(false);
            if (_coFadeOut != null) Glb.endCo(_coFadeOut);
            this.gameObject.to(true);
            color.a = 0f;
            _img.color = color;
            color.a = 1f;
            _img.DOColor(color, duration).SetEase(Ease.InSine)
                .OnComplete(() => { endFunc?.Invoke(); });
        }

        public void fadeOut(float duration, bool abs = false) {
            _img.DOKill(false);
            Color col = _img.color;
            col.a = 0;

            if (!abs) {
                _img.DOColor(col, duration).SetEase(Ease.OutSine)
                    .OnComplete(() => { this.gameObject.to(false); });
            }
            else {
                // With abs the image is updated through Ex.fromTo instead of a DOTween tween, and
                // the handle is kept so fadeIn can end it. Each step lerps from the image's
                // current color, not from a fixed start.
                _coFadeOut = Ex.fromTo(0f, 1f, rate => {
                    _img.color = Color.Lerp(_img.color, col, rate);
                }, duration, null, () => {
                    this.gameObject.to(false);
                });
            }
        }
    }
}
