/*
 * Shows and hides a global overlay by fading its CanvasGroup. Showing closes open descriptions and
 * the message box, gets or creates the instance and fades it in from transparent. Hiding touches
 * only an existing instance, fades it out and destroys it before calling onEnd. isCgMask reports
 * whether an instance exists, and showCgText writes to the overlay's first Text child.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_CgMode : Ui_Generic
    {
        [SerializeField]
        CanvasGroup _uiGrp;

        public static void showCgMask(bool bShow, float duration = 0.4f, System.Action onEnd = null)
        {
            if (bShow)
            {
                Game_ExFunc.closeAllDesc();
                Game_ExFunc.closeMsgBox();
                var inst = Glb.glbInst(Vals.Inst._ui_refs._uiCgMode.loaded).GetComponent<Ui_CgMode>();
                if (inst != null)
                {
                    inst.fadeIn(duration, onEnd);
                }
            }
            else
            {
                // Hiding looks up an existing instance instead of creating one, so hiding an
                // overlay that is not shown does nothing.
                var inst = Glb.getGlbInst(Vals.Inst._ui_refs._uiCgMode.loaded);
                if (inst != null)
                {
                    inst.GetComponent<Ui_CgMode>().fadeOut(duration, onEnd);
                }
            }
        }

        public static bool isCgMask()
        {
            return Glb.getGlbInst(Vals.Inst._ui_refs._uiCgMode.loaded) != null;
        }

        public static void showCgText(string content)
        {
            var inst = Glb.getGlbInst(Vals.Inst._ui_refs._uiCgMode.loaded);
            // Call this after showCgMask(true), because it only looks up an existing instance.
            CommonCode.Ex.textSet(inst.GetComponentInChildren<Text>(), content, LangPack.rFontS);
        }

        private void OnDestroy()
        {
            if (_uiGrp != null)
            {
                // Killing the tweens keeps a running fade from firing its callback after the
                // object is gone.
                _uiGrp.DOKill();
            }
        }

        public void fadeIn(float duration, System.Action onEnd = null)
        {
            if (_uiGrp == null)
            {
                return;
            }

            // Killing first cancels a running fade-out and its destroy callback, so a fade-in that
            // interrupts a fade-out keeps the overlay alive.
            _uiGrp.DOKill();
            // Starting from zero alpha makes every fade-in go from fully transparent, even if a
            // fade-out was cut off partway.
            _uiGrp.alpha = 0;
            _uiGrp.DOFade(1, duration).SetEase(Ease.InSine).OnComplete(() =>
            {
                onEnd?.Invoke();
            });
        }

        public void fadeOut(float duration, System.Action onEnd = null)
        {
            if(_uiGrp == null)
            {
                return;
            }

            // This also cancels a running fade-in and its onEnd, so only the fade-out's callback
            // runs.
            _uiGrp.DOKill();
            _uiGrp.DOFade(0, duration).SetEase(Ease.OutSine).OnComplete(() =>
            {
                gameObject.safeDestory();
                onEnd?.Invoke();
            });
        }
    }
}
