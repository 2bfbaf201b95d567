// Stand-in for Unity's Canvas and CanvasGroup: holders of the UI root's render settings and group alpha/interaction flags; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public Camera worldCamera { get; set; }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas { get { var c = this; for (var t = transform.parent; t != null; t = t.parent) { var p = t.GetComponent<Canvas>(); if (p != null) c = p; } return c; } }
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        public int renderOrder => sortingOrder;
        public static void ForceUpdateCanvases() { }
        public static event WillRenderCanvases willRenderCanvases;
        public delegate void WillRenderCanvases();
    }

    [Flags]
    public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
