// Stand-in for DOTween: the easing curves (Robert Penner's equations) that Ease names, and AnimationCurve eases.
using System;
using UnityEngine;

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        const float HalfPi = (float)(Math.PI / 2);
        const float TwoPi = (float)(Math.PI * 2);

        // Eased ratio (0 at the start, 1 at the end; Back/Elastic leave 0..1 on the way) for `time` of `duration`.
        internal static float Evaluate(Ease ease, float time, float duration, float overshootOrAmplitude, float period)
        {
            if (duration <= 0f) return 1f;
            float t = time / duration;
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float s = overshootOrAmplitude;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InOutQuad: return InOut(t, x => x * x);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return Out(t, x => x * x * x);
                case Ease.InOutCubic: return InOut(t, x => x * x * x);
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: return Out(t, x => x * x * x * x);
                case Ease.InOutQuart: return InOut(t, x => x * x * x * x);
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: return Out(t, x => x * x * x * x * x);
                case Ease.InOutQuint: return InOut(t, x => x * x * x * x * x);
                case Ease.InExpo: return ExpoIn(t);
                case Ease.OutExpo: return Out(t, ExpoIn);
                case Ease.InOutExpo: return InOut(t, ExpoIn);
                case Ease.InCirc: return CircIn(t);
                case Ease.OutCirc: return Out(t, CircIn);
                case Ease.InOutCirc: return InOut(t, CircIn);
                case Ease.InElastic: return Elastic(t, duration, s, period > 0f ? period : duration * 0.3f, 0);
                case Ease.OutElastic: return Elastic(t, duration, s, period > 0f ? period : duration * 0.3f, 1);
                case Ease.InOutElastic: return Elastic(t, duration, s, period > 0f ? period : duration * 0.45f, 2);
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: return Out(t, x => x * x * ((s + 1f) * x - s));
                case Ease.InOutBack:
                {
                    float s2 = s * 1.525f;
                    return InOut(t, x => x * x * ((s2 + 1f) * x - s2));
                }
                case Ease.InBounce: return 1f - BounceOut(1f - t);
                case Ease.OutBounce: return BounceOut(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - BounceOut(1f - t * 2f)) * 0.5f : BounceOut(t * 2f - 1f) * 0.5f + 0.5f;
                case Ease.INTERNAL_Zero: return 1f;
                case Ease.Unset: return Evaluate(DOTween.defaultEaseType == Ease.Unset ? Ease.OutQuad : DOTween.defaultEaseType, time, duration, overshootOrAmplitude, period);
                // Any Ease not listed above runs linear here, while DOTween gives its Flash eases
                // their own curves.
                default: return t;
            }
        }

        // An AnimationCurve ease: the curve is read across its own time span.
        internal static float EvaluateCurve(AnimationCurve curve, float time, float duration)
        {
            if (curve.length == 0) return duration <= 0f ? 1f : Mathf.Clamp01(time / duration);
            float perc = duration <= 0f ? 1f : Mathf.Clamp01(time / duration);
            float first = curve[0].time, last = curve[curve.length - 1].time;
            return curve.Evaluate(first + (last - first) * perc);
        }

        static float Out(float t, Func<float, float> inCurve) => 1f - inCurve(1f - t);
        static float InOut(float t, Func<float, float> inCurve) => t < 0.5f ? 0.5f * inCurve(t * 2f) : 1f - 0.5f * inCurve(2f - t * 2f);
        static float ExpoIn(float t) => t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1f));
        static float CircIn(float t) => 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));

        // kind: 0 in, 1 out, 2 in-out; t is 0..1, period in seconds of `duration`.
        static float Elastic(float t, float duration, float amplitude, float period, int kind)
        {
            float p = period / duration;
            float a = amplitude, shift;
            if (a < 1f) { a = 1f; shift = p / 4f; }
            else shift = p / TwoPi * (float)Math.Asin(1f / a);
            switch (kind)
            {
                case 0:
                    t -= 1f;
                    return -(a * (float)Math.Pow(2, 10 * t) * (float)Math.Sin((t - shift) * TwoPi / p));
                case 1:
                    return a * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - shift) * TwoPi / p) + 1f;
                default:
                    t = t * 2f - 1f;
                    if (t < 0f) return -0.5f * (a * (float)Math.Pow(2, 10 * t) * (float)Math.Sin((t - shift) * TwoPi / p));
                    return a * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - shift) * TwoPi / p) * 0.5f + 1f;
            }
        }

        static float BounceOut(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
