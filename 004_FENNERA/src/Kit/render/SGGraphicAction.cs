/*
 * A retained drawing surface over a RectTransform. Each Fill or Draw call adds a positioned UI
 * object (rounded rect, text or image) under the surface, and nothing is removed except by
 * ClearRect, so every call adds to what is already shown. ClearRect detaches all objects into a
 * pool keyed by GameObject name, and later calls reuse them instead of creating new ones. Callers
 * pass top-left-origin, y-down coordinates, and every object is anchored and pivoted at its
 * top-left and placed at (x, -y).
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using FENNERA.Kit.Cassowary.Extensions;

namespace FENNERA.Kit.render
{
    public class SGGraphicAction
    {
        private RectTransform transform;
        /// <summary>
        /// Maps a GameObject name ("Graphic", "FillText" or "DrawImage") to detached objects
        /// waiting for reuse; FillRect and FillCircle share the "Graphic" list.
        /// </summary>
        private Dictionary<string, List<GameObject>> nodePool = new Dictionary<string, List<GameObject>>();
        internal SGGraphicAction(RectTransform transform)
        {
            this.transform = transform;
        }

        /// <summary>
        /// Returns null when no object of that name has ever been pooled; otherwise the result
        /// comes from the list's Pop extension.
        /// </summary>
        private GameObject GetNode(string name)
        {
            if (!nodePool.ContainsKey(name))
            {
                return null;
            }

            return nodePool[name].Pop();
        }

        ~SGGraphicAction()
        {
            Destroy();
        }
        
        /// <summary>
        /// Queues only pooled objects, the ones ClearRect detached, with SGNodeMonitor, whose
        /// Update destroys them later; objects still under the surface stay attached.
        /// </summary>
        public virtual void Destroy()
        {
            foreach (KeyValuePair<string, List<GameObject>> kvp in nodePool)
            {
                foreach (GameObject node in kvp.Value)
                {
                    SGNodeMonitor.Destroy(node);
                }
            }
            nodePool.Clear();
        }
        
        public void ClearRect()
        {
            // Walks backwards because SetParent(null) removes the child from this transform and
            // shifts the indices of later children.
            for (int i = transform.childCount - 1; i >= 0; --i)
            {
                Transform child = transform.GetChild(i);
                child.SetParent(null, false);
                if (!nodePool.ContainsKey(child.gameObject.name))
                {
                    nodePool.Add(child.gameObject.name, new List<GameObject>());
                }
                // The name selects the pool, so each Fill or Draw method gets back only objects
                // that carry its own component set.
                nodePool[child.gameObject.name].Add(child.gameObject);
            }
        }

        public void FillRect(SGColor color, float x, float y, float width, float height)
        { 
            GameObject obj = GetNode("Graphic");
            RectTransform tran;
            SGRadiusCorner graphic;
            if (obj == null)
            {
                obj = new GameObject("Graphic");
                UnityEngine.Object.DontDestroyOnLoad(obj);
                tran = obj.AddComponent<RectTransform>();
                graphic = obj.AddComponent<SGRadiusCorner>();
                obj.hideFlags = HideFlags.HideInHierarchy;
                // Anchors and pivot at (0, 1) make anchoredPosition the object's top-left corner,
                // measured from the parent's top-left.
                tran.anchorMin = new Vector2(0f, 1f);
                tran.anchorMax = new Vector2(0f, 1f);
                tran.pivot = new Vector2(0f, 1f);
                graphic.raycastTarget = false;
            }
            else
            {
                tran = obj.GetComponent<RectTransform>();
                graphic = obj.GetComponent<SGRadiusCorner>();
            }

            // Reset because a pooled "Graphic" object may come back from FillCircle with a radius
            // still set.
            graphic.Radius = 0;
            // R, G and B arrive as 0–255 and are scaled to 0–1, while A is already 0–1; for
            // example (255, 128, 0, 0.5) becomes (1, 0.502, 0, 0.5).
            graphic.color = new Color(color.R / 255f, color.G / 255f, color.B / 255f, color.A);

            tran.sizeDelta = new Vector2(width, height);
            // Flips the y axis: x = 10 and y = 20 put the top-left corner 10 right of and 20 below
            // the parent's top-left.
            tran.anchoredPosition = new Vector2(x, -y);
            tran.SetParent(transform, false);
        }

        public void FillCircle(SGColor color, float x, float y, float width, float height, float radius)
        {
            GameObject obj = GetNode("Graphic");
            RectTransform tran;
            SGRadiusCorner graphic;
            if (obj == null)
            {
                obj = new GameObject("Graphic");
                UnityEngine.Object.DontDestroyOnLoad(obj);
                tran = obj.AddComponent<RectTransform>();
                graphic = obj.AddComponent<SGRadiusCorner>();
                obj.hideFlags = HideFlags.HideInHierarchy;
                tran.anchorMin = new Vector2(0f, 1f);
                tran.anchorMax = new Vector2(0f, 1f);
                tran.pivot = new Vector2(0f, 1f);
                graphic.raycastTarget = false;
            }
            else
            {
                tran = obj.GetComponent<RectTransform>();
                graphic = obj.GetComponent<SGRadiusCorner>();
            }

            // Same pool and setup as FillRect; only the radius passed to SGRadiusCorner differs.
            graphic.Radius = radius;
            graphic.color = new Color(color.R / 255f, color.G / 255f, color.B / 255f, color.A);

            tran.sizeDelta = new Vector2(width, height);
            tran.anchoredPosition = new Vector2(x, -y);
            tran.SetParent(transform, false);
        }

        public void FillText(SGColor color, SGFont font, string content, float x, float y, float width, float height)
        {
            GameObject obj = GetNode("FillText");
            RectTransform tran;
            Text graphic;
            if (obj == null)
            {
                obj = new GameObject("FillText");
                UnityEngine.Object.DontDestroyOnLoad(obj);
                tran = obj.AddComponent<RectTransform>();
                graphic = obj.AddComponent<Text>();
                obj.hideFlags = HideFlags.HideInHierarchy;
                // Set only at creation, so a later change to SGFontAdapter.Font reaches only newly
                // created text objects, not pooled ones.
                graphic.font = SGFontAdapter.Font;
                graphic.raycastTarget = false;
                graphic.alignment = TextAnchor.MiddleLeft;
                graphic.horizontalOverflow = HorizontalWrapMode.Overflow;
                graphic.verticalOverflow = VerticalWrapMode.Overflow;
                graphic.supportRichText = false;

                tran.anchorMin = new Vector2(0f, 1f);
                tran.anchorMax = new Vector2(0f, 1f);
                tran.pivot = new Vector2(0f, 1f);
            }
            else
            {
                tran = obj.GetComponent<RectTransform>();
                graphic = obj.GetComponent<Text>();
            }
            
            graphic.color = new Color(color.R / 255f, color.G / 255f, color.B / 255f, color.A);
            // Reapplied on every call because a pooled object keeps the values from its last use.
            graphic.fontSize = font.FontSize;
            graphic.fontStyle = font.IsBold ? FontStyle.Bold : FontStyle.Normal;
            graphic.text = content;
            tran.sizeDelta = new Vector2(width, height);
            tran.anchoredPosition = new Vector2(x, -y);
            tran.SetParent(transform, false);
        }

        public void StrokeText(SGColor color, SGFont font, string content, float x, float y, float width, float height)
        {

        }

        public void DrawImage(SGImage source, float sx, float sy, float sw, float sh, float dx, float dy, float dw, float dh)
        {
            // Returns without drawing while the texture is not cached, which is the case on the
            // first request for any image.
            Texture2D texture = SGImageLoader.GetTexture(source);
            if (texture == null)
            {
                return;
            }
            GameObject obj = GetNode("DrawImage");
            RectTransform tran;
            Image graphic;
            if (obj == null)
            {
                obj = new GameObject("DrawImage");
                UnityEngine.Object.DontDestroyOnLoad(obj);
                tran = obj.AddComponent<RectTransform>();
                graphic = obj.AddComponent<Image>();
                obj.hideFlags = HideFlags.HideInHierarchy;
                graphic.raycastTarget = false;
                tran.anchorMin = new Vector2(0f, 1f);
                tran.anchorMax = new Vector2(0f, 1f);
                tran.pivot = new Vector2(0f, 1f);
            }
            else
            {
                tran = obj.GetComponent<RectTransform>();
                graphic = obj.GetComponent<Image>();
            }
            
            // Sprite.Create makes a new sprite on each call, so the sprite left on a reused object
            // is destroyed first; the texture itself stays in SGImageLoader's cache.
            if (graphic.sprite != null)
            {
                UnityEngine.Object.Destroy(graphic.sprite);
            }
            // Source coordinates are top-left based and Unity textures are bottom-left based. With
            // texture height 100, sy = 10 and sh = 30, the rect starts at y = 60, which covers
            // rows 10–40 from the top.
            graphic.sprite = Sprite.Create(texture, new Rect(sx, texture.height - sy - sh, sw, sh), new Vector2(0.5f, 0.5f));
            tran.sizeDelta = new Vector2(dw, dh);
            tran.anchoredPosition = new Vector2(dx, -dy);
            tran.SetParent(transform, false);
        }
    }
}
