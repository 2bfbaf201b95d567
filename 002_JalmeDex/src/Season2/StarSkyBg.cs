/*
 * Tiles a background horizontally with pooled StarSkyBgPage clones so pages always cover the
 * visible width around this object's canvas x, recomputed every Update. Pages drifting out of the
 * covered span are deactivated into _pool, and gaps are filled from the pool or by cloning
 * pagePre. The light-effect flag lives in _showLightEffect and is pushed to every live page,
 * including newly placed ones. instance is set in Awake, and the static ShowSkyLightEffect does
 * nothing before then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season2 {
	public class StarSkyBg : MonoBehaviour {
		private static StarSkyBg _instance;
		public static StarSkyBg instance {
			get {
				return _instance;
			}
		}
		public StarSkyBgPage pagePre;
		/// <summary>
		/// 单个页面的宽度
		/// </summary>
		public float pageWidth = 2000;
		public RectTransform contentRt;
		private List<StarSkyBgPage> _nowPages = new List<StarSkyBgPage>();
		private List<StarSkyBgPage> _pool = new List<StarSkyBgPage>();

		private Camera _cam;
		private Canvas _canvas;

		//控制小部门上的光效
		private void ShowSkyBgLightEffect(bool value)
        {
			_showLightEffect = value;
			foreach (var tmpPage in _nowPages)
            {
				tmpPage.ShowLightEffect(value);
			}
        }

		/// <summary>
		/// 用来控制背部分是否显示光效的显隐示
		/// </summary>
		public static void ShowSkyLightEffect(bool value)
        {
            if (_instance != null)
            {
				_instance.ShowSkyBgLightEffect(value);
			}
		}
		private void Awake()
        {
			_instance = this;
        }
        private void OnEnable()
        {
			_showLightEffect = false;
        }

        /// <summary>
        /// Reuses the first pooled page, or clones the prefab under this transform; the result is
        /// always activated.
        /// </summary>
        private StarSkyBgPage GetFromPool()
        {
			StarSkyBgPage result = null;
            if(_pool.Count > 0)
            {
				result = _pool[0];
				_pool.RemoveAt(0);
			}
            if(result == null)
            {
				result = Instantiate(pagePre, transform);
			}
			result.gameObject.SetActive(true);
			return result;
		}

		private void ReleaseToPool(StarSkyBgPage rt)
        {
            // Prevents a page from entering the pool twice, which would hand the same object out
            // twice.
            if (!_pool.Contains(rt))
            {
				rt.gameObject.SetActive(false);
				_pool.Add(rt);
			}
		}

		private Camera cam
        {
			get
            {
				if(_cam == null)
                {
					_cam = Camera.main;
				}
				return _cam;
            }
        }
		private Canvas canvas
        {
			get
            {
				if(_canvas == null)
                {
					_canvas = transform.root.GetComponent<Canvas>();
				}
				return _canvas;
            }
        }

		void Start() {
            pagePre.gameObject.SetActive(false);
			_cam = Camera.main;
			_canvas = transform.root.GetComponent<Canvas>();
		}

		private List<StarSkyBgPage> _tempList = new List<StarSkyBgPage>();
		/// <summary>
		/// Recomputes the strip every frame: works out how wide the visible span is at this layer's
		/// depth, drops pages outside it, then fills each empty page slot across it.
		/// </summary>
		[ContextMenu("RefreshPagePos")]
		private void RefreshPagePos()
        {
			//因为靠近摄像头的父节点可能会发生缩放，所以计算图片位置需要减掉父节点的缩放值
			Vector3 curSkyWorPos = transform.position;
			Vector3 curSkyCanvasPos = canvas.transform.InverseTransformPoint(curSkyWorPos);
			float curSkyFromCamDist = curSkyCanvasPos.z * transform.lossyScale.x;
			float camDist = canvas.planeDistance;
			// Layers behind the canvas plane need wider coverage. Example: planeDistance 100 and
			// depth 50 give factor 1.5, so totalWidth is 1920 × 1.5 × 1.1 = 3168 and the
			// half-length is 1584.
			float factor = (curSkyFromCamDist + camDist) / camDist;
			float totalWidth = 1920 * factor * 1.1f;
			//计算一个margin
			float left = curSkyCanvasPos.x - pageWidth * 0.5f;
			float length = totalWidth * 0.5f;
			// The page grid's phase against the left edge; C# % keeps the sign of the dividend, so
			// negatives are shifted into 0..pageWidth.
			float skyLeft = (-length - left) % pageWidth;
            if (skyLeft < 0)
            {
				skyLeft += pageWidth;
			}
			float minPageX = -length - skyLeft;
			float minOffset = pageWidth * 0.5f;

			_tempList.Clear();
			//最多可以显示n个
			for (int i = _nowPages.Count - 1; i >= 0; i--) {
				StarSkyBgPage nowPage = _nowPages[i];
				if(nowPage == null)
                {
					_nowPages.RemoveAt(i);
					continue;
				}
				nowPage.ShowLightEffect(_showLightEffect);
				RectTransform rt = nowPage.transform as RectTransform;
				float curX = rt.anchoredPosition.x + curSkyCanvasPos.x;
				// Released when the page's canvas x lies more than half a page past the left edge
				// or a full page past the right.
				if(curX < -length - minOffset || curX > length + pageWidth)
                {
					ReleaseToPool(nowPage);
					_nowPages.RemoveAt(i);
				}
			}

			// A slot counts as filled when a live page sits within half a page of it; new pages
			// are gathered in _tempList and only added after the loop.
			for (float pageX = minPageX; pageX < length; pageX += pageWidth) {
				float nowX = pageX - curSkyCanvasPos.x + minOffset;
				StarSkyBgPage nowPageRt = null;
				bool already = false;
				for (int i = 0; i < _nowPages.Count; i++) {
					var rt = _nowPages [i];
					float diff = Mathf.Abs ((rt.transform as RectTransform).anchoredPosition.x - nowX);
					if (diff < minOffset) {
						already = true;
						break;
					}
				}
				if (!already) {
					//创建新的
					nowPageRt = GetFromPool();

					((RectTransform)nowPageRt.transform).anchoredPosition = new Vector2(nowX, 0);
					_tempList.Add (nowPageRt);
				}
                if (nowPageRt)
                {
					nowPageRt.ShowLightEffect(_showLightEffect);
				}
			}
			_nowPages.AddRange(_tempList);
		}

		private bool _showLightEffect;

		void Update () {
			RefreshPagePos ();
		}
	}
}
