/*
 * Makes a DOTween tween run at normal speed on unscaled time, so it ignores Unity's
 * Time.timeScale.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

namespace Season2 {
    public static class TweenExtend {

        public static Tweener UseCustomTimeScale(this Tweener t) {
            // This resets the global DOTween scale, which affects every tween, not only this one.
            DOTween.timeScale = 1f;
            t.timeScale = 1f;
            t.SetUpdate(true);

            return t;
        }
    }
}
