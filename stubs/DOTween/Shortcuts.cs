// Stand-in for DOTween: the DO... shortcuts, tweens of a component's property with the component as their target.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Snap(DOTween.To(() => target.position, x => target.position = x, endValue, duration), snapping).SetTarget(target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Axis(DOTween.To(() => target.position, x => target.position = x, new Vector3(0f, endValue, 0f), duration), AxisConstraint.Y, snapping).SetTarget(target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Snap(DOTween.To(() => target.localPosition, x => target.localPosition = x, endValue, duration), snapping).SetTarget(target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => Axis(DOTween.To(() => target.localPosition, x => target.localPosition = x, new Vector3(endValue, 0f, 0f), duration), AxisConstraint.X, snapping).SetTarget(target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Axis(DOTween.To(() => target.localPosition, x => target.localPosition = x, new Vector3(0f, endValue, 0f), duration), AxisConstraint.Y, snapping).SetTarget(target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
            => Axis(DOTween.To(() => target.localPosition, x => target.localPosition = x, new Vector3(0f, 0f, endValue), duration), AxisConstraint.Z, snapping).SetTarget(target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration).SetTarget(target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
            => DOTween.To(() => target.localScale, x => target.localScale = x, new Vector3(endValue, endValue, endValue), duration).SetTarget(target);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotation(() => target.rotation, x => target.rotation = x, endValue, duration, mode).SetTarget(target);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotation(() => target.localRotation, x => target.localRotation = x, endValue, duration, mode).SetTarget(target);

        public static TweenerCore<Quaternion, Quaternion, NoOptions> DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
            => TweenManager.Add(new TweenerCore<Quaternion, Quaternion, NoOptions>(QuaternionPlug.I, () => target.localRotation, x => target.localRotation = x, endValue, duration)).SetTarget(target);

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            var t = DOTween.Punch(() => target.localPosition, x => target.localPosition = x, punch, duration, vibrato, elasticity).SetTarget(target);
            t.plugOptions.snapping = snapping;
            return t;
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => DOTween.Punch(() => target.localScale, x => target.localScale = x, punch, duration, vibrato, elasticity).SetTarget(target);

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
            => ShakeLocal(target, duration, new Vector3(strength, strength, strength), vibrato, randomness, true, snapping, fadeOut);

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
            => ShakeLocal(target, duration, strength, vibrato, randomness, false, snapping, fadeOut);

        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => DOTween.Shake(() => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), duration, strength, vibrato, randomness, false, fadeOut).SetTarget(target);

        /// <summary>
        /// gizmoColor is ignored in this stub. In DOTween it sets the colour used to draw the path
        /// as a gizmo in the editor.
        /// </summary>
        public static TweenerCore<Vector3, Path, PathOptions> DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
            => PathTween(() => target.position, x => target.position = x, path, duration, pathType, pathMode, resolution).SetTarget(target);

        public static TweenerCore<Vector3, Path, PathOptions> DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear,
            PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
            => PathTween(() => target.localPosition, x => target.localPosition = x, path, duration, pathType, pathMode, resolution).SetTarget(target);

        public static Tweener DOShakePosition(this Camera target, float duration, float strength = 3f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
            => DOTween.Shake(() => target.transform.localPosition, x => target.transform.localPosition = x, duration, new Vector3(strength, strength, strength),
                vibrato, randomness, true, fadeOut).SetTarget(target);

        /// <summary>
        /// This stub always builds the tween. DOTween first checks the material with HasProperty,
        /// and if the property is missing it logs the problem and returns null.
        /// </summary>
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Material target, float endValue, string property, float duration)
            => Alpha(DOTween.To(() => target.GetColor(property), x => target.SetColor(property, x), new Color(0f, 0f, 0f, endValue), duration)).SetTarget(target);

        internal static TweenerCore<Vector3, Vector3, VectorOptions> Snap(TweenerCore<Vector3, Vector3, VectorOptions> t, bool snapping)
        {
            t.plugOptions.snapping = snapping;
            return t;
        }

        internal static TweenerCore<Vector3, Vector3, VectorOptions> Axis(TweenerCore<Vector3, Vector3, VectorOptions> t, AxisConstraint axis, bool snapping)
        {
            t.plugOptions.axisConstraint = axis;
            t.plugOptions.snapping = snapping;
            return t;
        }

        internal static TweenerCore<Color, Color, ColorOptions> Alpha(TweenerCore<Color, Color, ColorOptions> t)
        {
            t.plugOptions.alphaOnly = true;
            return t;
        }

        static TweenerCore<Quaternion, Vector3, QuaternionOptions> Rotation(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration, RotateMode mode)
        {
            var t = TweenManager.Add(new TweenerCore<Quaternion, Vector3, QuaternionOptions>(EulerRotationPlug.I, getter, setter, endValue, duration));
            t.plugOptions.rotateMode = mode;
            return t;
        }

        static Tweener ShakeLocal(Transform target, float duration, Vector3 strength, int vibrato, float randomness, bool ignoreZAxis, bool snapping, bool fadeOut)
        {
            var t = DOTween.Shake(() => target.localPosition, x => target.localPosition = x, duration, strength, vibrato, randomness, ignoreZAxis, fadeOut).SetTarget(target);
            t.plugOptions.snapping = snapping;
            return t;
        }

        static TweenerCore<Vector3, Path, PathOptions> PathTween(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3[] path, float duration,
            PathType pathType, PathMode pathMode, int resolution)
        {
            var t = TweenManager.Add(new TweenerCore<Vector3, Path, PathOptions>(PathPlug.I, getter, setter, new Path(pathType, path, resolution), duration));
            t.plugOptions.mode = pathMode;
            return t;
        }
    }

    public static class ShortcutExtensions46
    {
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
            => ShortcutExtensions.Alpha(DOTween.To(() => target.color, x => target.color = x, new Color(0f, 0f, 0f, endValue), duration)).SetTarget(target);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
            => DOTween.To(() => target.color, x => target.color = x, endValue, duration).SetTarget(target);

        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
            => DOTween.To(() => target.fillAmount, x => target.fillAmount = x, Mathf.Clamp01(endValue), duration).SetTarget(target);

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
            => DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration).SetTarget(target);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Vector2Tween(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, AxisConstraint.None, snapping).SetTarget(target);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
            => Vector2Tween(() => target.anchoredPosition, x => target.anchoredPosition = x, new Vector2(endValue, 0f), duration, AxisConstraint.X, snapping).SetTarget(target);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
            => Vector2Tween(() => target.anchoredPosition, x => target.anchoredPosition = x, new Vector2(0f, endValue), duration, AxisConstraint.Y, snapping).SetTarget(target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration, bool snapping = false)
            => ShortcutExtensions.Snap(DOTween.To(() => target.anchoredPosition3D, x => target.anchoredPosition3D = x, endValue, duration), snapping).SetTarget(target);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Vector2Tween(() => target.sizeDelta, x => target.sizeDelta = x, endValue, duration, AxisConstraint.None, snapping).SetTarget(target);

        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            var t = DOTween.Shake(() => (Vector3)target.anchoredPosition, x => target.anchoredPosition = x, duration, new Vector3(strength, strength, 0f),
                vibrato, randomness, true, fadeOut).SetTarget(target);
            t.plugOptions.snapping = snapping;
            return t;
        }

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            var t = DOTween.To(() => target.horizontalNormalizedPosition, x => target.horizontalNormalizedPosition = x, endValue, duration).SetTarget(target);
            t.plugOptions.snapping = snapping;
            return t;
        }

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            var t = DOTween.To(() => target.verticalNormalizedPosition, x => target.verticalNormalizedPosition = x, endValue, duration).SetTarget(target);
            t.plugOptions.snapping = snapping;
            return t;
        }

        static TweenerCore<Vector2, Vector2, VectorOptions> Vector2Tween(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration,
            AxisConstraint axis, bool snapping)
        {
            var t = DOTween.To(getter, setter, endValue, duration);
            t.plugOptions.axisConstraint = axis;
            t.plugOptions.snapping = snapping;
            return t;
        }
    }

    public static class ShortcutExtensions43
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
            => DOTween.To(() => target.color, x => target.color = x, endValue, duration).SetTarget(target);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
            => ShortcutExtensions.Alpha(DOTween.To(() => target.color, x => target.color = x, new Color(0f, 0f, 0f, endValue), duration)).SetTarget(target);
    }
}
