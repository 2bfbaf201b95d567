/*
 * Shows a dropped shard as a textured quad with a name label. initDrop builds the quad from the
 * sprite, optionally fitted to its aspect ratio, and tweens the object to dropPos while the inner
 * renderer hops. When that tween ends, flyToPack waits two seconds, reparents the object under the
 * target chosen by _posID, shrinks it into that target and destroys it. Unlike Game_DropIcon, each
 * instance owns its material, which OnDestroy destroys, and subclasses pick the material by
 * overriding rSharedMat.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
	public class Game_DropShard : MonoBehaviour
	{
		[SerializeField] private MeshFilter _filter;
		[SerializeField] private Renderer _render;

		[SerializeField] private Text _shardName;

		private Transform _trans;
		private Transform _imgTrans;

		public Transform rTrans
		{
			get { return _trans; }
		}

		private void Awake()
		{
			Glb.gcReg(gameObject);
			if (_filter == null)
			{
				_filter = GetComponentInChildren<MeshFilter>();
			}

			if (_render == null)
			{
				_render = GetComponentInChildren<Renderer>();
			}

			_trans = transform;
			_imgTrans = _render.transform;
			_trans.SetParent(Ui_3dWorld.Inst.rRectTrans);
		}

		private void OnDestroy()
		{
			Glb.gcRemove(gameObject);
			if (_filter.mesh != null)
			{
				Destroy(_filter.mesh);
			}

			if (_sharedMat != null)
			{
				Destroy(_sharedMat);
			}

			if ( _tween != null)
			{
				_tween.Kill();
			}
		}


		/// <summary>
		/// Half-width of the default quad, so it spans 1.2 units per side; it is also the longer
		/// half-extent when resizing.
		/// </summary>
		private static float scale = 0.6f; 
		private static readonly Vector3[] _quadVertices = new[]
		{
			new Vector3(-scale, -scale, 0),
			new Vector3(-scale, scale, 0),
			new Vector3(scale, scale, 0),
			new Vector3(scale, -scale, 0)
		};

		private static readonly Vector3[] _quadNormals = new[]
		{
			new Vector3(0, 0, -1),
			new Vector3(0, 0, -1),
			new Vector3(0, 0, -1),
			new Vector3(0, 0, -1)
		};

		private static readonly int[] _quadIndices = new[] { 0, 1, 3, 1, 2, 3 };

		/// <summary>
		/// Per-instance despite its name; built on first use by rSharedMat and destroyed in
		/// OnDestroy.
		/// </summary>
		protected Material _sharedMat;

		protected virtual Material rSharedMat
		{
			get
			{
				if (_sharedMat == null)
				{
					_sharedMat = new Material(ResLoader.Load<Material>("dropIcon"));;
					_sharedMat.hideFlags = HideFlags.DontSave;
				}

				return _sharedMat;
			}
		}

		private Tweener _tween;
		int _posID;
		public void initDrop(Sprite icon, string shardName, Vector3 dropPos, bool needResize = false, int posID = 0)
		{
			_posID = posID;
			_render.sharedMaterial = rSharedMat;
			if (_render.sharedMaterial.mainTexture != icon.texture)
			{
				_render.sharedMaterial.mainTexture = icon.texture;
			}

			_render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;

			var uv = new Vector2[4];

			// 翻转图片（注意要与网格微调一下）
			uv[0] = icon.uv[2];
			uv[1] = icon.uv[0];
			uv[2] = icon.uv[1];
			uv[3] = icon.uv[3];

			var mesh = new Mesh();
			mesh.hideFlags = HideFlags.DontSave;
			// Fits the quad to the sprite rect. Rate 2 (wide) gives half-extents of 0.6 by 0.3,
			// rate 0.5 (tall) gives 0.3 by 0.6, and a square keeps the default quad.
			if (needResize)
			{
				float rate = icon.rect.width / icon.rect.height;
				if (rate > 1)
				{
					mesh.vertices = new[]
					{
						new Vector3(-scale, -scale / rate, 0),
						new Vector3(-scale, scale / rate, 0),
						new Vector3(scale, scale / rate, 0),
						new Vector3(scale, -scale / rate, 0)
					};
				}
				else if (rate < 1)
				{
					mesh.vertices = new[]
					{
						new Vector3(-scale * rate, -scale, 0),
						new Vector3(-scale * rate, scale, 0),
						new Vector3(scale * rate, scale, 0),
						new Vector3(scale * rate, -scale, 0)
					};
				}
				else
				{
					mesh.vertices = _quadVertices;
				}
			}
			else
			{
				mesh.vertices = _quadVertices;
			}

			mesh.normals = _quadNormals;
			mesh.uv = uv;
			mesh.triangles = _quadIndices;
			mesh.RecalculateBounds();
			_filter.mesh = mesh;
			
			_shardName.textSetLocal(shardName, LangPack.rFontS);

			Vector3 startPos = _trans.position;
			Vector3 disVec = dropPos - startPos;
			Vector3 iconPos = _imgTrans.localPosition;
			float startHeight = iconPos.y;

			Vals vals = Vals.Inst;

			// Travel to dropPos is linear in val, with no curve reshaping it. The hop is the
			// shared default curve times _dropIconFlyHeight, run over 0.6 s with OutExpo.
			_tween = DOTween.To(
			delegate { return 0f; }
			, delegate(float val)
			{
				_trans.position = startPos + disVec * val;
				iconPos.y = startHeight + vals._curves._defCurve.Evaluate(val) * vals._dropIconFlyHeight;
				_imgTrans.localPosition = iconPos;
			}, 1, 0.6f).SetEase(Ease.OutExpo).OnComplete(flyToPack);
		}

		private void flyToPack()
		{
			this.delayCall(2f, () =>
			{
				RectTransform itemPos = null;

				// _posID picks the target: 0 and 2 use the shard position, 1 and any unlisted
				// value the item position, 3 the loot time position and 4 the game activity
				// position.
				if (_posID == 0)
				{
					itemPos = Ex_FlyPosList.Inst.rShardPos;
				}
				else if (_posID == 1)
				{
					itemPos = Ex_FlyPosList.Inst.rItemPos;
				}
				else if (_posID == 2)
				{
					itemPos = Ex_FlyPosList.Inst.rShardPos;
				}
				else if (_posID == 3)
				{
					itemPos = Ex_FlyPosList.Inst.rLootTimePos;
				}
				else if (_posID == 4)
				{
					itemPos = Ex_FlyPosList.Inst.rGameActivity;
				}
				else
				{
					itemPos = Ex_FlyPosList.Inst.rItemPos;
				}
				Vals vals = Vals.Inst;

				// Reparenting keeps the world position; the local offset to the target then tweens
				// from full to zero over one second.
				_trans.parent = itemPos;

				Vector3 startPos = _trans.localPosition;
				Vector3 oriScale = _trans.localScale;
				float totalLen = startPos.magnitude;

				_tween = DOTween.To(
					delegate { return 1f; }
					,
					delegate(float val)
					{
						Vector3 disVec = startPos * val;
						_trans.localPosition = disVec;

						// Scale falls linearly with the remaining distance, from 1 down to 0.1;
						// halfway gives 0.5 * 0.9 + 0.1 = 0.55 of the original scale.
						float scale = _trans.localPosition.magnitude / totalLen * 0.9f + 0.1f;
						Vector3 vScale = oriScale * scale;
						_trans.localScale = vScale;

					}, 0f, 1f).SetEase(Ease.InExpo).OnComplete(() =>
				{
					gameObject.safeDestory();
				});
			});
		}
	}
}
