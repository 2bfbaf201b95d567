/*
 * Pins down the generic DOTween instantiations that the program's Vector3 and float tweens need,
 * so an IL2CPP ahead-of-time build has them. The calls name the concrete TweenerCore type
 * arguments for ease, callbacks, delay, loops, target, update mode and the DOTween.To factory.
 * Only the type arguments matter, so every value passed is null, zero or a default enum. If
 * execution reaches the end, it throws InvalidOperationException.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// This class contains a series of methods that are never called
    /// and that are useful only for making DOTween work when using
    /// code generation (like for example on iOS).
    /// For more info see: http://dotween.demigiant.com/documentation.php#AOTSupport
    /// </summary>
    public class DOTweenAOTHelper : MonoBehaviour
    {
        // This method is never called, it's used to prevent IL2CPP from stripping away unused code
        void UsedOnlyForAOTCodeGeneration()
        {
            // AOT support
            DOGetter<float> getter = null;
            // Typed null locals give DOTween.To its generic arguments without needing real
            // delegates.
            DOSetter<float> setter = null;
            DOSetter<Vector3> s_vectorSetter = null;
            // Most settings appear once for the Vector3 tweener and once for the float tweener;
            // From, OnStart, SetSpeedBased and SetRelative appear for Vector3 only.
            TweenSettingsExtensions.SetEase<TweenerCore<Vector3, Vector3, VectorOptions>>(null, Ease.Linear);
            TweenSettingsExtensions.SetEase<TweenerCore<float, float, FloatOptions>>(null, Ease.Linear);
            TweenSettingsExtensions.OnComplete<TweenerCore<Vector3, Vector3, VectorOptions>>(null, null);
            TweenSettingsExtensions.OnComplete<TweenerCore<float, float, FloatOptions>>(null, null);
            TweenSettingsExtensions.OnUpdate<TweenerCore<Vector3, Vector3, VectorOptions>>(null, null);
            TweenSettingsExtensions.OnUpdate<TweenerCore<float, float, FloatOptions>>(null, null);
            TweenSettingsExtensions.SetDelay<TweenerCore<Vector3, Vector3, VectorOptions>>(null, 0f);
            TweenSettingsExtensions.SetDelay<TweenerCore<float, float, FloatOptions>>(null, 0f);
            TweenSettingsExtensions.SetLoops<TweenerCore<Vector3, Vector3, VectorOptions>>(null, 0, LoopType.Restart);
            TweenSettingsExtensions.SetLoops<TweenerCore<float, float, FloatOptions>>(null, 0, LoopType.Restart);
            TweenSettingsExtensions.SetTarget<TweenerCore<Vector3, Vector3, VectorOptions>>(null, null);
            TweenSettingsExtensions.SetTarget<TweenerCore<float, float, FloatOptions>>(null, null);
            TweenSettingsExtensions.From<TweenerCore<Vector3, Vector3, VectorOptions>>(null);
            TweenSettingsExtensions.OnStart<TweenerCore<Vector3, Vector3, VectorOptions>>(null, null);
            TweenSettingsExtensions.SetUpdate<TweenerCore<Vector3, Vector3, VectorOptions>>(null, true);
            TweenSettingsExtensions.SetUpdate<TweenerCore<float, float, FloatOptions>>(null, true);
            TweenSettingsExtensions.SetSpeedBased<TweenerCore<Vector3, Vector3, VectorOptions>>(null);
            TweenSettingsExtensions.SetRelative<TweenerCore<Vector3, Vector3, VectorOptions>>(null);
            DOTween.To(getter, setter, 0f, 0f);
            // The cast selects the Vector3 overload of DOTween.To, because a bare null carries no
            // type.
            DOTween.To((DOGetter<Vector3>)null, s_vectorSetter, Vector3.zero, 0f);
            throw new InvalidOperationException("This method is used for AOT code generation only. Do not call it at runtime.");
        }
    }
}
