// Stand-in for Unity's Canvas and CanvasGroup: holders of the UI root's render settings and group alpha/interaction flags; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public Camera worldCamera { get; set; }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        // A root overlay canvas sits at the screen's centre, so its world space is screen pixels, as in Unity.
        void OnEnable()
        {
            if (transform.parent == null) transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        }

        public Canvas rootCanvas { get { var c = this; for (var t = transform.parent; t != null; t = t.parent) { var p = t.GetComponent<Canvas>(); if (p != null) c = p; } return c; } }
    }

    [Flags]
    public enum AdditionalCanvasShaderChannels { TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
