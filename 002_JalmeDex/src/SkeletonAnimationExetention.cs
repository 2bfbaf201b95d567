using System;
using DG.Tweening;
using Spine;
using Spine.Unity;

/// <summary>
/// Plays a clip on track 0 of a SkeletonAnimation or SkeletonGraphic and hands back the track
/// entry, so callers can hang Event or Complete handlers on it.
/// </summary>
public static class SkeletonAnimationExetention
{
    public static TrackEntry PlayAnimation(this SkeletonAnimation ani, string name, bool loop = true, Action onComplete = null)
    {
        return play(ani.AnimationState, name, loop, onComplete);
    }

    public static TrackEntry PlayAnimation(this SkeletonGraphic ani, string name, bool loop = true, Action onComplete = null)
    {
        return play(ani.AnimationState, name, loop, onComplete);
    }

    static TrackEntry play(Spine.AnimationState state, string name, bool loop, Action onComplete)
    {
        TrackEntry entry = state.SetAnimation(0, name, loop);
        if (onComplete != null && entry != null)
        {
            entry.Complete += (e) => onComplete();
        }
        return entry;
    }

    /// <summary>
    /// Tweens the alpha of the whole skeleton.
    /// </summary>
    public static Tweener DoFade(this SkeletonAnimation ani, float endAlpha, float duration)
    {
        Skeleton skeleton = ani.Skeleton;
        return DOTween.To(() => skeleton.A, (a) => skeleton.A = a, endAlpha, duration).SetTarget(ani);
    }
}
