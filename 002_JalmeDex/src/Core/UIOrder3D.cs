/*
 * Keeps 3D renderers and particle systems placed under a UI canvas drawn in step with that canvas.
 * Each Renderer it owns gets the canvas sorting order plus an offset, and RectMask2D clipping
 * reaches their materials through the UNITY_UI_CLIP_RECT keyword and the _ClipRect vector. Init
 * finds the parent canvas, and RefreshRender records the owned renderers in _renders, which the
 * sorting, clipping, canvas-toggle and particle-cap code all walk. In edit mode OnEnable runs Init
 * and Update reapplies sorting every frame; in play mode Init runs from Start and again through
 * SetOrder.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Diagnostics;
namespace Core
{
    [ExecuteInEditMode]
    public class UIOrder3D : UIClip3D
    {
        /// <summary>
        /// Offset added to the canvas sortingOrder; for example, canvas 10 and order 1 give the
        /// renderers sortingOrder 11.
        /// </summary>
        public int order = 1;
        public bool isQuality = true;

        /// <summary>
        /// Static hooks, raised from Start after Init and from OnDestroy, for listeners that track
        /// live instances.
        /// </summary>
        public static Action<UIOrder3D> StartCall;
        public static Action<UIOrder3D> DestroyCall;

        public bool _depthClear;
        public GameObject _depthClearImage;
        
        private Canvas _canvas;
        
        /// <summary>
        /// Per-renderer snapshot: state holds the enabled flag to restore when the canvas is
        /// enabled again, and maxPractice holds the particle limit read at refresh time, which
        /// OnUpdateMaxParticle uses as its ceiling.
        /// </summary>
        private class RenderInfo 
        {
            public bool state;
            public Renderer r;
            public int maxPractice;
            public ParticleSystem particle;
        }
        private List<RenderInfo> _renders;
        /// <summary>
        /// Materials that clip values were written to with a valid rect; in play mode these are
        /// per-renderer copies from Renderer.materials, and OnDestroy destroys them.
        /// </summary>
        private HashSet<Material> _tempMats = new HashSet<Material>();

        private void Start()
        {
            Init();
            StartCall?.Invoke(this);
        }
        [Conditional("UNITY_EDITOR")]
        void OnEnable()
        {
            base.OnEnable();
            if (Application.isPlaying)
            {
                return;
            }
            Init();
        }

        public void CreateDepthClearImage()
        {
            if (_depthClearImage != null)
            {
            }
            else
            {
            }
        }
        
        public void DetoryDepthClearImage()
        {
            if (_depthClearImage)
            {
                Destroy(_depthClearImage);
                _depthClearImage = null;
            }
        }
        [Conditional("UNITY_EDITOR")]
        void Update ()
        {
            if (Application.isPlaying)
            {
                return;
            }
            OnSortingOrderChange();
        }
        /// <summary>
        /// Last canvas enabled state seen, so hierarchy notifications that bring no change return
        /// early.
        /// </summary>
        private bool _formState = false;
        
        protected override void OnCanvasHierarchyChanged()
        {
            base.OnCanvasHierarchyChanged();
            if (_renders == null || _canvas == null)
            {
                return;
            }
                if (_formState == _canvas.enabled)
                {
                    return;
                }

            _formState = _canvas.enabled;
            foreach (var item in _renders)
            {
                var _render = item.r;
                if (_render == null)
                {
                    continue;
                }

                // When the canvas goes off, each renderer's own flag is saved and the renderer is
                // switched off; when it comes back the saved flag is restored, so renderers that
                // were already off stay off.
                if (!_formState)
                {
                    item.state = _render.enabled;
                    _render.enabled = _canvas.enabled;
                }
                else
                {
                    _render.enabled = item.state;
                }
            }
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Only in play mode, where the collected materials are per-renderer copies; in edit
            // mode the set holds shared assets.
            if (Application.isPlaying)
            {
                foreach (var m in _tempMats)
                {
                    Destroy(m);
                }
            }
            DestroyCall?.Invoke(this);
        }

        int CanvasSortingOrder
        {
            get
            {
                // With no canvas found the base order is 0, so renderers get just the order
                // offset.
                return _canvas != null ? _canvas.sortingOrder : 0;
            }
        }

        void OnSortingOrderChange()
        {
            if (_renders == null)
            {
                return;
            }

            foreach (var item in _renders)
            {
                Renderer r = item.r;
                if (r == null)
                {
                    continue;
                }
                r.sortingOrder = CanvasSortingOrder + order;
                if (Application.isPlaying)
                {
                    for (int i = 0; i < r.materials.Length; i++)
                    {
                        // Any queue under 3000 is raised to 3000: 2000 becomes 3000 and 3100 is
                        // left as it is. Reading r.materials makes per-renderer material copies,
                        // which is why this runs only in play mode.
                        if (r.materials[i].renderQueue < 3000)
                        {
                            r.materials[i].renderQueue = 3000;
                        }
                    }
                }
            }
        }

        public void Init()
        {
            Canvas c = this.GetComponentInParent<Canvas>();

            // With no parent Canvas the previously found _canvas is kept.
            if (c != null)
            {
                _canvas = c;
                _formState = _canvas.enabled;
            }

            RefreshRender();
        }

        public void RefreshRender()
        {
            List<RenderInfo> list = new List<RenderInfo>();
            var renderers = GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                // Skips renderers whose nearest UIOrder3D is a nested one, so each subtree is
                // handled by exactly one UIOrder3D; the search also covers inactive objects.
                if (renderers[i].GetComponentInParent<UIOrder3D>() != this)
                {
                    continue;
                }
                RenderInfo mInfo = new RenderInfo();
                mInfo.state = renderers[i].enabled;
                mInfo.r = renderers[i];
                if (renderers[i] is ParticleSystemRenderer)
                {
                    var particle = renderers[i].GetComponent<ParticleSystem>();
                    mInfo.maxPractice = particle.main.maxParticles;
                    mInfo.particle = particle;
                }

                list.Add(mInfo);
            }

            _renders = list;
            OnSortingOrderChange();
        }

        #region Clip
        static int _ClipRectID = Shader.PropertyToID("_ClipRect");
        
        public void OnUpdateMaxParticle(int size)
        {
            if(!isQuality){return;}
            if (_canvas == null || _renders == null)
            {
                return;
            }
            foreach (var item in _renders)
            {
                ParticleSystem particle = item.particle;
                if (item.r == null || particle == null)
                {
                    continue;
                }
                int max = item.maxPractice;
                var main = particle.main;
                // Clamps to the recorded maximum: with max 50, size 20 gives 20 and size 80 gives
                // 50.
                main.maxParticles = size > max ? max : size;
            }
        }
        
        public override void SetClipRect(Rect value, bool validRect)
        {
            if (_renders == null || _canvas == null)
            {
                return;
            }
            // Converts the mask rect from canvas units to world space by scaling and then
            // offsetting by the root canvas position; xMin -100, scaleFactor 2 and pos.x 480 give
            // 280.
            Vector3 pos = _canvas.rootCanvas.transform.position;
            float fScale = _canvas.scaleFactor;
            float _xMin = value.xMin * fScale + pos.x;
            float _yMin = value.yMin * fScale + pos.y;
            float _xMax = value.xMax * fScale + pos.x;
            float _yMax = value.yMax * fScale + pos.y;
            Vector4 clamp = new Vector4(_xMin, _yMin, _xMax, _yMax);;

            foreach (var item in _renders)
            {
                Renderer r = item.r;
                if (r == null)
                {
                    continue;
                }
                foreach (var mat in GetModifyMat(validRect, r))
                {
                    if (mat == null)
                    {
                        continue;
                    }
                    // An invalid rect switches clipping off, and GetModifyMat then returns
                    // sharedMaterials, so the keyword change reaches every renderer sharing those
                    // materials.
                    if (!validRect)
                    {
                        mat.DisableKeyword("UNITY_UI_CLIP_RECT");
                    }
                    else
                    {
                        _tempMats.Add(mat);
                        mat.EnableKeyword("UNITY_UI_CLIP_RECT");
                        if (mat.IsKeywordEnabled("UNITY_UI_CLIP_RECT"))
                        {
                            mat.SetVector(_ClipRectID, clamp);
                        }   
                    }
                }
            }
        }
        #endregion

        Material[] GetModifyMat(bool validRect, Renderer r)
        {
            // Instance materials only while playing with a valid rect; in every other case the
            // shared material assets are changed.
            if (Application.isPlaying & validRect)
            {
                return r.materials;
            }
            else
            {
                return r.sharedMaterials;
            }
        }

        public void SetOrder(int _order)
        {
            order = _order;
            // Init reads the canvas and renderers again, and its RefreshRender call applies the
            // new order.
            Init();
        }
    }

}
