/*
 * Base of the render tree. Each node owns a hidden GameObject that survives scene loads, has a
 * top-left-anchored RectTransform, and keeps an ordered list of child nodes mirrored as trailing
 * Unity children. PrepareTodraw walks the tree depth first, calling OnUpdate and then DrawSprite
 * on each active node, and descends only when DrawSprite returns true. Geometry is kept in a
 * y-down SGRect and converted to Unity layout whenever a setter runs.
 */
using System;
using System.Collections.Generic;
using FENNERA.Kit;
using FENNERA.Kit.Cassowary.Extensions;
using UnityEngine;

namespace FENNERA.Kit.render
{
    internal abstract class SGNode
    {
        protected GameObject gameObject;
        protected RectTransform transform;
        private bool isDestroy = false;

        /// <summary>
        /// Goes through SGNodeMonitor's locked queue, which its Update drains, so the finalizer
        /// itself destroys no Unity object.
        /// </summary>
        ~SGNode()
        {
            if (isDestroy)
            {
                return;
            }
            SGNodeMonitor.Destroy(gameObject);
        }
        
        internal SGNode(string name)
        {
            gameObject = new GameObject(name);
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            gameObject.hideFlags = HideFlags.HideInHierarchy;
            transform = gameObject.AddComponent<RectTransform>();
            transform.anchorMin = new Vector2(0f, 1f);
            transform.anchorMax = new Vector2(0f, 1f);
            transform.pivot = new Vector2(0.5f, 0.5f);
        }

        protected List<SGNode> childrens = new List<SGNode>();
        
        virtual protected void PrepareTodraw(int deltaTime)
        {
            if (!IsActive)
            {
                return;
            }
            
            OnUpdate(deltaTime);
            
            // A false result skips the whole subtree, including the children's OnUpdate calls.
            if (DrawSprite(deltaTime))
            {
                for (int i = 0; i < childrens.Count; i++)
                {
                    childrens[i].PrepareTodraw(deltaTime);
                }
            }
        }

        virtual protected void OnUpdate(int deltaTime)
        {
            
        }

        virtual protected bool DrawSprite(int deltaTime)
        {
            return IsActive && !isDestroy;
        }
        
        private SGRect rect = SGRect.Zero;
        private Vector3 rotate = new Vector3(0, 0, 0);
        private Vector3 scale = new Vector3(1, 1, 1);

        public virtual bool IsActive
        {
            get
            {
                return !isDestroy && gameObject.activeSelf;
            }
            set
            {
                gameObject.SetActive(value);
            }
        }

        public virtual SGPoint Position
        {
            get
            {
                return new SGPoint(rect.X, rect.Y);
            }
            set
            {
                // With pivot (0.5, 0.5) and a 100×40 rect at X = 10, Y = 20, anchoredPosition
                // becomes (60, -40). The offset uses the current size and pivot, and neither Size
                // nor Anchor recomputes it, so set Position after setting them.
                rect.X = value.X;
                rect.Y = value.Y;
                float x = rect.X + transform.pivot.x * rect.Width;
                float y = -rect.Y - (1f - transform.pivot.y) * rect.Height;
                transform.anchoredPosition = new Vector3(x, y);
            }
        }

        public virtual SGPoint Anchor
        {
            get
            {
                return new SGPoint(transform.pivot.x, transform.pivot.y);
            }
            set
            {
                transform.pivot = new Vector2(value.X, value.Y);
            }
        }
        
        public virtual SGSize Size
        {
            get
            {
                return new SGSize(rect.Width, rect.Height);
            }
            set
            {
                rect.Width = value.Width;
                rect.Height = value.Height;
                transform.sizeDelta = new Vector2(value.Width, value.Height);
            }
        }

        public virtual float Rotate
        {
            get
            {
                return -rotate.z;
            }
            set
            {
                // Stored negated, so a positive Rotate turns the node clockwise on screen.
                rotate.z = -value;
                transform.eulerAngles = rotate;
            }
        }

        public virtual float ScaleX
        {
            get
            {
                return scale.x;
            }
            set
            {
                scale.x = value;
                transform.localScale = scale;
            }
        }

        public virtual float ScaleY
        {
            get
            {
                return scale.y;
            }
            set
            {
                scale.y = value;
                transform.localScale = scale;
            }    
        }

        public virtual void AddChildAt(SGNode node, int index)
        {
            // Clamps the index to 0..Count: with 3 children, 7 becomes 3 and -2 becomes 0.
            index = Math.Min(Math.Max(0, index), childrens.Count);
            childrens.Insert(index, node);

            node.transform.SetParent(transform, false);
            // Node children sit after any other Unity children, such as SGGraphic's content, so
            // the index is offset by the number of those. With one such child and 3 nodes after
            // inserting at 1, childCount is 4 and the sibling index is 4 - 3 + 1 = 2.
            node.transform.SetSiblingIndex(transform.childCount - childrens.Count + index);
        }

        public void RemoveChild(SGNode node)
        {
            childrens.Remove(node);
            node.transform.SetParent(null, false);
        }

        public void RemoveAllChild()
        {
            // Detaches only the last childrens.Count transforms, starting from the end, and leaves
            // leading non-node children in place.
            for (int i = transform.childCount - childrens.Count, j = transform.childCount - 1; j >= i; --j)
            {
                transform.GetChild(j).SetParent(null, false);
            }
            childrens.Clear();
        }
        
        public virtual void Destroy()
        {
            if (isDestroy)
            {
                return;
            }
            
            isDestroy = true;
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
