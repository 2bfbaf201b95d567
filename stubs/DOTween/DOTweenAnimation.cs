// Stand-in for DOTween: the DOTweenAnimation component, one tween set up from its fields and played by its DO... methods.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public enum AnimationType { Move = 1, LocalMove, Rotate, LocalRotate, Scale, Color, Fade }

        public AnimationType animationType;
        public Component target;
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType;
        public bool isRelative, isFrom, isIndependentUpdate;
        public bool autoPlay = true, autoKill = true;
        public float endValueFloat;
        public Vector3 endValueV3;
        public Color endValueColor = Color.white;

        Tween m_tween;

        void Awake() => CreateTween();

        public void DOPlayForward()
        {
            if (m_tween == null || !m_tween.active) CreateTween();
            m_tween?.PlayForward();
        }

        public void DOPause() => m_tween?.Pause();

        void CreateTween()
        {
            var tr = transform;
            var comp = target != null ? target : tr;
            Tween t;
            switch (animationType)
            {
                case AnimationType.Move: t = tr.DOMove(endValueV3, duration); break;
                case AnimationType.LocalMove: t = tr.DOLocalMove(endValueV3, duration); break;
                case AnimationType.Rotate: t = tr.DORotate(endValueV3, duration); break;
                case AnimationType.LocalRotate: t = tr.DOLocalRotate(endValueV3, duration); break;
                case AnimationType.Scale: t = tr.DOScale(endValueV3, duration); break;
                // Only a Graphic gets a color tween here, so a SpriteRenderer target gives none,
                // while DOTween's own component also colors sprites.
                case AnimationType.Color: t = comp is Graphic g ? g.DOColor(endValueColor, duration) : null; break;
                case AnimationType.Fade:
                    t = comp is Graphic fg ? fg.DOFade(endValueFloat, duration)
                        : comp is CanvasGroup cg ? cg.DOFade(endValueFloat, duration)
                        : comp is SpriteRenderer sr ? sr.DOFade(endValueFloat, duration) : null;
                    break;
                default: t = null; break;
            }
            m_tween = t;
            if (t == null) return;
            t.SetTarget(gameObject).SetDelay(delay).SetLoops(loops, loopType).SetEase(easeType).SetUpdate(isIndependentUpdate);
            t.autoKill = autoKill;
            if (isRelative) t.SetRelative();
            if (isFrom && t is Tweener tw) tw.SetFrom(isRelative);
            if (!autoPlay) t.Pause();
        }
    }
}
