/*
 * A sprite node that adds opacity, background colour, corner radius and clipping. It creates the
 * CanvasGroup, SGRadiusCorner and Mask components only when a setter first needs them. Getters
 * read the backing fields and return defaults (alpha 1, clear colour, radius 0, no clipping) when
 * a component is absent. Setters that would not change the value return early, so untouched
 * sprites carry no extra components.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace FENNERA.Kit.render
{
    internal class SGSprite : SGNode
    {
        private CanvasGroup _canvasGroup;
        private CanvasGroup canvasGroup
        {
            get
            {
                if (_canvasGroup == null)
                {
                    // Not interactable and not blocking raycasts, so adding it for opacity leaves
                    // input handling unchanged.
                    _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                    _canvasGroup.interactable = false;
                    _canvasGroup.blocksRaycasts = false;
                    _canvasGroup.alpha = 1f;
                }

                return _canvasGroup;
            }
        }

        private SGRadiusCorner _radiusCorner;
        private SGRadiusCorner radiusCorner
        {
            get
            {
                if (_radiusCorner == null)
                {
                    _radiusCorner = gameObject.AddComponent<SGRadiusCorner>();
                    // Starts disabled and clear; BackgroundColor and ClipsToBounds are what enable
                    // it.
                    _radiusCorner.color = Color.clear;
                    _radiusCorner.enabled = false;
                    _radiusCorner.raycastTarget = false;
                }

                return _radiusCorner;
            }
        }

        private Mask _mask;
        private Mask mask
        {
            get
            {
                if (_mask == null)
                {
                    _mask = gameObject.AddComponent<Mask>();
                }

                return _mask;
            }
        }


        public SGSprite(string name) : base(name)
        {

        }

        override protected void OnUpdate(int deltaTime)
        {
            
        }

        override protected bool DrawSprite(int deltaTime)
        {
            if (!base.DrawSprite(deltaTime))
            {
                return false;
            }

            // Nearly transparent sprites report nothing to draw, which also skips their children
            // in PrepareTodraw.
            if (Alpha < 0.01)
            {
                return false;
            }
            return true;
        }
        
        public override SGSize Size
        {
            set
            {
                base.Size = value;
                if (ClipsToBounds)
                {
                    // Turning the mask off and on again rebuilds it for the new size.
                    mask.enabled = false;
                    mask.enabled = true;
                }
            }
        }
        
        public float Alpha
        {
            get
            {
                if (_canvasGroup == null)
                {
                    return 1f;
                }
                return _canvasGroup.alpha;
            }
            set
            {
                if (Alpha == value)
                {
                    return;
                }
                canvasGroup.alpha = value;
                // Below 0.01 (for example 0.005) the group is disabled, and DrawSprite returns
                // false for that alpha.
                canvasGroup.enabled = value >= 0.01;
            }
        }
        
        public bool ClipsToBounds
        {
            get
            {
                if (_mask == null)
                {
                    return false;
                }
                return _mask.enabled;
            }
            set
            {
                if (ClipsToBounds == value)
                {
                    return;
                }
                mask.enabled = value;
                radiusCorner.ClipsToBounds = value;
                // A Mask clips to the Graphic on its own object. With no background, the corner
                // graphic is therefore enabled at alpha 0.01, which gives the mask a shape while
                // staying nearly invisible.
                if (radiusCorner.ClipsToBounds && !radiusCorner.enabled)
                {
                    radiusCorner.enabled = true;
                    Color color = radiusCorner.color;
                    color.a = 0.01f;
                    radiusCorner.color = color;
                }
            }
        }
        
        public SGColor BackgroundColor
        {
            get
            {
                if (_radiusCorner == null)
                {
                    return SGColor.Clear;
                }
                else
                {
                    Color color = _radiusCorner.color;
                    // Reverses the setter's scaling: R, G and B go back to 0–255, and alpha stays
                    // 0–1.
                    return new SGColor(color.r * 255f, color.g * 255f, color.b * 255f, color.a);
                }
            }
            set
            {
                radiusCorner.enabled = value.A >= 0.01;
                // Keeps the corner graphic alive for clipping. With ClipsToBounds on, a colour
                // with A = 0 is stored with A = 0.01 instead of being disabled, and the getter
                // then reports 0.01.
                if (!radiusCorner.enabled && radiusCorner.ClipsToBounds)
                {
                    radiusCorner.enabled = true;
                    radiusCorner.color = new Color(value.R / 255f, value.G / 255f, value.B / 255f, 0.01f);
                } 
                else
                {
                    radiusCorner.color = new Color(value.R / 255f, value.G / 255f, value.B / 255f, value.A);
                }
            }
        }
        
        public float CornersRadius
        {
            get
            {
                if (_radiusCorner == null)
                {
                    return 0;
                }
                else
                {
                    return _radiusCorner.Radius;
                }
            }
            set
            {
                if (CornersRadius == value)
                {
                    return;
                }
                radiusCorner.Radius = value;
            }
        }
    }
}
