// Stand-in for Unity's smaller namespaces that the game imports (UIElements, Playables, PlayerLoop, Animations, Sprites, Internal, Experimental.GlobalIllumination): a few holders and Unity's sprite UV math.
using System;

namespace UnityEngine.UIElements
{
    public class VisualElement
    {
        public string name { get; set; }
        public bool visible { get; set; } = true;
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    // A timeline director with no timeline: it plays for its duration on the frame clock.
    public class PlayableDirector : Behaviour
    {
        public double duration { get; set; }
        public double time { get; set; }
        public PlayState state { get; private set; }
        public void Play() => state = PlayState.Playing;
        public void Pause() => state = PlayState.Paused;
        public void Stop() { state = PlayState.Paused; time = 0; }

        void Update()
        {
            if (state != PlayState.Playing) return;
            time += Time.deltaTime;
            if (time >= duration) Stop();
        }
    }
}

namespace UnityEngine.PlayerLoop
{
    public struct Initialization { }
}

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }
}

namespace UnityEngine.Experimental.GlobalIllumination
{
    public enum FalloffType : byte { InverseSquared, InverseSquaredNoRangeAttenuation, Linear, Legacy, Undefined }
}

namespace UnityEngine.Internal
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class DefaultValueAttribute : Attribute
    {
        public DefaultValueAttribute(string value) => Value = value;
        public object Value { get; }
    }

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class ExcludeFromDocsAttribute : Attribute { }
}

namespace UnityEngine.Sprites
{
    // Unity's sprite UV helpers: the sprite's rect in its texture (outer), inside its border (inner), and its border sizes.
    public static class DataUtility
    {
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            if (sprite == null || sprite.texture == null || sprite.texture.width == 0 || sprite.texture.height == 0) return new Vector4(0, 0, 1, 1);
            var r = sprite.textureRect;
            float w = sprite.texture.width, h = sprite.texture.height;
            return new Vector4(r.xMin / w, r.yMin / h, r.xMax / w, r.yMax / h);
        }

        public static Vector4 GetInnerUV(Sprite sprite)
        {
            if (sprite == null || sprite.texture == null || sprite.texture.width == 0 || sprite.texture.height == 0) return new Vector4(0, 0, 1, 1);
            var r = sprite.textureRect;
            var b = sprite.border;
            float w = sprite.texture.width, h = sprite.texture.height;
            return new Vector4((r.xMin + b.x) / w, (r.yMin + b.y) / h, (r.xMax - b.z) / w, (r.yMax - b.w) / h);
        }

        public static Vector4 GetPadding(Sprite sprite) => Vector4.zero;

        public static Vector2 GetMinSize(Sprite sprite) => sprite == null ? Vector2.zero : new Vector2(sprite.border.x + sprite.border.z, sprite.border.y + sprite.border.w);
    }
}
