/*
 * A sprite node whose content is drawn by a delegate. OnGraphicUpdate runs on every update.
 * OnGraphicDrawing runs only when the sprite passes its visibility checks, and it receives a
 * factory that lazily creates one SGGraphicAction bound to a hidden "Content" child. That action
 * is reused on later frames and destroyed with the node.
 */
using System;
using FENNERA.Kit;
using FENNERA.Kit.Cassowary.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace FENNERA.Kit.render
{
    internal class SGGraphic : SGSprite
    {
        internal interface Delegate
        {
            void OnGraphicUpdate(int deltaTime);
            void OnGraphicDrawing(Func<SGGraphicAction> action);
        }
        /// <summary>
        /// Adapts two optional callbacks to Delegate; a null callback turns its method into a
        /// no-op.
        /// </summary>
        internal class DelegateItem : Delegate
        {
            public Action<int> OnGraphicUpdateAction;
            public Action<Func<SGGraphicAction>> OnGraphicDrawingAction;
            void Delegate.OnGraphicUpdate(int deltaTime)
            {
                if (OnGraphicUpdateAction != null)
                {
                    OnGraphicUpdateAction(deltaTime);
                }
            }

            void Delegate.OnGraphicDrawing(Func<SGGraphicAction> action)
            {
                if (OnGraphicDrawingAction != null)
                {
                    OnGraphicDrawingAction(action);
                }
            }
        }
        private Delegate dele;
        private RectTransform contentTransform;
        private SGGraphicAction graphicAction;
        
        public SGGraphic(string name, Delegate dele) : base(name)
        {
            this.dele = dele;
        }

        /// <summary>
        /// Created on first drawing. Sibling index 0 places it before any child nodes, so drawn
        /// output renders beneath them, and AddChildAt's index arithmetic counts it as a leading
        /// non-node child.
        /// </summary>
        private RectTransform GetContentTransform()
        {
            if (contentTransform == null)
            {
                GameObject obj = new GameObject("Content");
                obj.hideFlags = HideFlags.HideInHierarchy;
                contentTransform = obj.AddComponent<RectTransform>();
                contentTransform.sizeDelta = transform.sizeDelta;
                contentTransform.SetParent(transform, false);
                contentTransform.SetSiblingIndex(0);
            }
            return contentTransform;
        }

        private SGGraphicAction GetGraphicAction()
        {
            if (graphicAction == null)
            {
                graphicAction = new SGGraphicAction(GetContentTransform());
            }

            return graphicAction;
        }
        
        public override SGSize Size
        {
            get { return base.Size; }
            // Keeps the content rect matching the node once it exists; before that,
            // GetContentTransform copies the size when it creates the content.
            set
            {
                base.Size = value;
                if (contentTransform != null)
                {
                    contentTransform.sizeDelta = transform.sizeDelta;
                }
            }
        }
        
        protected override void OnUpdate(int deltaTime)
        {
            dele.OnGraphicUpdate(deltaTime);
        }
        
        protected override bool DrawSprite(int deltaTime)
        {
            if (!base.DrawSprite(deltaTime))
            {
                return false;
            }
            
            // Passing the method group instead of the action means no SGGraphicAction or content
            // object exists until the delegate actually calls it.
            dele.OnGraphicDrawing(GetGraphicAction);
            return true;
        }

        public override void Destroy()
        {
            if (graphicAction != null)
            {
                graphicAction.Destroy();
            }

            base.Destroy();
        }
    }
}
