// Stand-in for 2D Toolkit: sprite animation clips (frames at an fps, wrap modes, frame events) played on the frame clock by tk2dSpriteAnimator, which sets its sprite's id per frame.
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteAnimationFrame
{
    public tk2dSpriteCollectionData spriteCollection;
    public int spriteId;
    public bool triggerEvent;
}

[Serializable]
public class tk2dSpriteAnimationClip
{
    /// <summary>
    /// The enum has no member for 2, which is tk2d's Once. A clip holding that value takes the
    /// default branch of UpdateAnimation, so it stops on its last frame and raises
    /// AnimationCompleted.
    /// </summary>
    public enum WrapMode { Loop, LoopSection, PingPong = 3, RandomFrame, RandomLoop, Single }

    public string name = "Default";
    public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
    public float fps = 30.0f;
    public int loopStart;
    public WrapMode wrapMode = WrapMode.Loop;

    public bool Empty => name.Length == 0 || frames == null || frames.Length == 0;
}

public class tk2dSpriteAnimation : MonoBehaviour
{
    public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

    public tk2dSpriteAnimationClip GetClipById(int id) => id >= 0 && id < clips.Length && clips[id] != null && !clips[id].Empty ? clips[id] : null;
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    [SerializeField] tk2dSpriteAnimation library;
    [SerializeField] int defaultClipId = 0;
    public bool playAutomatically;

    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggered;

    tk2dSpriteAnimationClip currentClip;
    float clipTime, clipFps = -1;
    int previousFrame = -1;
    bool playing, paused;
    tk2dBaseSprite sprite;

    public tk2dSpriteAnimationClip DefaultClip => library == null ? null : library.GetClipById(defaultClipId);
    public tk2dBaseSprite Sprite => sprite ??= GetComponent<tk2dBaseSprite>();

    void Start()
    {
        if (playAutomatically) Play(DefaultClip);
    }

    public void Play(tk2dSpriteAnimationClip clip) => Play(clip, 0, -1);

    public void Play(tk2dSpriteAnimationClip clip, float clipStartTime, float overrideFps)
    {
        if (clip == null || clip.Empty) return;
        currentClip = clip;
        clipFps = overrideFps > 0 ? overrideFps : clip.fps;
        paused = false;
        previousFrame = -1;
        if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Single)
        {
            // A Single clip shows its first frame and stops there.
            clipTime = 0;
            SetFrameInternal(0);
            playing = false;
            return;
        }
        playing = true;
        clipTime = clipStartTime * clipFps;
        if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.RandomFrame || clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.RandomLoop)
            clipTime = UnityEngine.Random.Range(0, clip.frames.Length);
        UpdateAnimation(0);
    }

    void LateUpdate() => UpdateAnimation(Time.deltaTime);

    // Advances the clip by deltaTime seconds at the clip's fps: sets the frame's sprite, raises each frame event passed
    // (in order, also across a loop), and at the end of a Once clip stops and raises AnimationCompleted.
    public void UpdateAnimation(float deltaTime)
    {
        if (!playing || paused || currentClip == null) return;
        var clip = currentClip;
        int n = clip.frames.Length;
        clipTime += deltaTime * clipFps;
        int prev = previousFrame;
        switch (clip.wrapMode)
        {
            case tk2dSpriteAnimationClip.WrapMode.Loop:
            case tk2dSpriteAnimationClip.WrapMode.RandomLoop:
            {
                int frame = (int)clipTime % n;
                SetFrameInternal(frame);
                ProcessEvents(prev, frame, true, 0);
                break;
            }
            case tk2dSpriteAnimationClip.WrapMode.LoopSection:
            {
                int t = (int)clipTime;
                int loopStart = Mathf.Clamp(clip.loopStart, 0, n - 1);
                int frame = t < loopStart ? t : loopStart + (t - loopStart) % (n - loopStart);
                SetFrameInternal(frame);
                ProcessEvents(prev, frame, t >= loopStart, loopStart);
                break;
            }
            case tk2dSpriteAnimationClip.WrapMode.PingPong:
            {
                int period = Math.Max(1, n * 2 - 2);
                int t = (int)clipTime % period;
                int frame = t < n ? t : period - t;
                SetFrameInternal(frame);
                if (frame != prev) ProcessEvents(frame - 1, frame, false, 0);
                break;
            }
            case tk2dSpriteAnimationClip.WrapMode.RandomFrame:
                SetFrameInternal(Mathf.Clamp((int)clipTime % n, 0, n - 1));
                break;
            default:
            {
                int frame = (int)clipTime;
                if (frame >= n)
                {
                    SetFrameInternal(n - 1);
                    ProcessEvents(prev, n - 1, false, 0);
                    playing = false;
                    AnimationCompleted?.Invoke(this, clip);
                }
                else
                {
                    SetFrameInternal(frame);
                    ProcessEvents(prev, frame, false, 0);
                }
                break;
            }
        }
    }

    void ProcessEvents(int start, int last, bool looping, int loopStart)
    {
        if (AnimationEventTriggered == null || start == last) return;
        var clip = currentClip;
        int n = clip.frames.Length;
        if (last < start && looping)
        {
            for (int i = start + 1; i < n && clip == currentClip; i++) Fire(i);
            for (int i = loopStart; i <= last && clip == currentClip; i++) Fire(i);
        }
        else
            for (int i = start + 1; i <= last && clip == currentClip; i++) Fire(i);

        void Fire(int i)
        {
            if (clip.frames[i].triggerEvent) AnimationEventTriggered?.Invoke(this, clip, i);
        }
    }

    void SetFrameInternal(int frame)
    {
        previousFrame = frame;
        var f = currentClip.frames[frame];
        var s = Sprite;
        if (s == null || f == null) return;
        if (f.spriteCollection != null && s.Collection != f.spriteCollection) s.SetSprite(f.spriteCollection, f.spriteId);
        else s.SetSprite(f.spriteId);
    }
}
