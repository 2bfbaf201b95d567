// Stand-in for Unity's UnityEngine.Rendering: the enums the game sets on renderers and materials, and SortingGroup as a holder of its sorting values.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided }

    public enum BlendMode { Zero, One, DstColor, SrcColor, SrcAlpha = 5, OneMinusSrcColor, OneMinusSrcAlpha = 10 }

    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
    }
}
