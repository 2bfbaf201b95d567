/*
 * Animates a dropped item icon as a textured quad: initDrop builds the quad mesh from the item
 * sprite, then tweens the object from its current position to a drop point while the inner
 * renderer hops and spins. When that tween ends, or when Fly is called later, flyToPack shakes the
 * camera, waits one second, reparents the object under the item target and tweens it into that
 * target while arcing and scaling, then destroys it. _tween holds whichever tween is running so
 * StopFly and OnDestroy can kill it, and the two static materials are shared by every instance.
 */
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
	public class Game_DropIcon : MonoBehaviour
	{
		[SerializeField] private MeshFilter _filter;
		[SerializeField] private Renderer _render;
		[SerializeField] private GameObject _spFx;
		[SerializeField] private GameObject _spFxLegendProp;

		[SerializeField] private Vector3 _dropShakePower;
		[SerializeField] private float _dropShakeTime = 0.6f;
		[SerializeField] private int _dropShakeRate = 20;
		[SerializeField] private float _flyHeight = 1024f;

		[SerializeField] private AnimationCurve _dropCurve;
		[SerializeField] private ValMinMax _flyScale;
		[SerializeField] private AnimationCurve _flyScaleCurve;

		private Transform _trans;
		private Transform _imgTrans;
		private Vector3 _dropPos;

		public Transform rTrans
		{
			get { return _trans; }
		}

		/// <summary>
		/// Fills missing serialized references from children; _render is required because its
		/// transform becomes _imgTrans, which carries the hop and spin separately from the root's
		/// travel.
		/// </summary>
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
			// Every icon starts under the 3D world UI root; flyToPack later moves it under the
			// target.
			_trans.SetParent(Ui_3dWorld.Inst.rRectTrans);
		}

		private void OnDestroy()
		{
			Glb.gcRemove(gameObject);
			// Each initDrop creates a new mesh, so it is destroyed along with the object; killing
			// the tween stops its setter from writing to this transform afterwards.
			if (_filter.mesh != null)
			{
				Destroy(_filter.mesh);
			}

			if ( _tween != null)
			{
				_tween.Kill();
			}
		}


		/// <summary>
		/// Half-width of the default quad, so it spans 2.4 units per side.
		/// </summary>
		private const float _size = 1.2f;

		private static readonly Vector3[] _quadVertices = new[]
		{
			new Vector3(-_size, -_size, 0),
			new Vector3(-_size, _size, 0),
			new Vector3(_size, _size, 0),
			new Vector3(_size, -_size, 0)
		};

		private static readonly Vector3[] _quadNormals = new[]
		{
			new Vector3(0, 0, -1),
			new Vector3(0, 0, -1),
			new Vector3(0, 0, -1),
			new Vector3(0, 0, -1)
		};

		/// <summary>
		/// Two triangles, (0,1,3) and (1,2,3), covering the quad corners in _quadVertices order.
		/// </summary>
		private static readonly int[] _quadIndices = new[] { 0, 1, 3, 1, 2, 3 };

		/// <summary>
		/// Index into _sharedMats of the material that rSharedMat returns; initDrop toggles it
		/// between 0 and 1.
		/// </summary>
		private static int _matId = 0;

		private static Material[] _sharedMats = new Material[2];

		private static Material _sharedMat;

		private static Material rSharedMat
		{
			get
			{
				// The materials are built on the first get and reused afterwards.
				if (_sharedMat == null)
				{
					_sharedMats[0] = new Material(ResLoader.Load<Material>("dropIcon"));
					_sharedMats[1] = new Material(ResLoader.Load<Material>("dropIcon2"));
					_sharedMat = _sharedMats[0];

					_sharedMats[0].hideFlags = HideFlags.DontSave;
					_sharedMats[1].hideFlags = HideFlags.DontSave;
				}

				// _sharedMat only marks that both materials exist; the returned material follows
				// _matId.
				return _sharedMats[_matId];
			}
		}

		private Tweener _tween;
		public void initDrop(Game_Item item, Vector3 dropPos, eItemQuality qua, bool useSpFx = false, bool isFly = true, bool useSpFxLegendProp = false)
		{
			_dropPos = dropPos;
			Sprite icon = item.rIcon;
			_render.sharedMaterial = rSharedMat;
			// All icons share these materials, so a new texture goes into the other of the two
			// materials instead of the current one. For example, icon A on slot 0 followed by icon
			// B moves to slot 1 and leaves slot 0 showing A, while a third distinct texture
			// switches back to slot 0 and overwrites A.
			if (_render.sharedMaterial.mainTexture != icon.texture)
			{
				_matId = (_matId + 1) % _sharedMats.Length;
				_render.sharedMaterial = rSharedMat;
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
			mesh.vertices = _quadVertices;
			mesh.normals = _quadNormals;
			mesh.uv = uv;
			mesh.triangles = _quadIndices;
			mesh.RecalculateBounds();
			_filter.mesh = mesh;

			// The legend effect takes precedence: the normal effect shows only when useSpFx is set
			// and useSpFxLegendProp is not.
			_spFx.to(useSpFx && useSpFxLegendProp == false);
			_spFxLegendProp.to(useSpFxLegendProp);

			Vector3 startPos = _trans.position;
			Vector3 disVec = dropPos - startPos;
			Vector3 iconPos = _imgTrans.localPosition;
			float startHeight = iconPos.y;

			Vals vals = Vals.Inst;

			// Tilts the icon 15 degrees on X with a random Y angle from Ex.rand(30f); the spin
			// below changes only Z.
			_imgTrans.localEulerAngles = new Vector3(15, Ex.rand(30f));
			Vector3 curAngles = _imgTrans.localEulerAngles;

			// The tweened value runs from 0 to 1 over 0.6 s with OutExpo. _dropCurve reshapes it
			// into the travel fraction f, and the hop height is the shared default curve at f
			// scaled by _dropIconFlyHeight.
			_tween = DOTween.To(
				delegate { return 0f; }
				,
				delegate(float val)
				{
					float f = _dropCurve.Evaluate(val);
					_trans.position = startPos + disVec * f;
					iconPos.y = startHeight + vals._curves._defCurve.Evaluate(f) * vals._dropIconFlyHeight;
					_imgTrans.localPosition = iconPos;
					
					// Three full turns over the tween; for example, val 0.5 gives -540 degrees.
					curAngles.z = -1080f * val;
					_imgTrans.localEulerAngles = curAngles;

				}, 1, 0.6f).SetEase(Ease.OutExpo).OnComplete(() =>
			{
				// With isFly false the icon rests at dropPos until Fly is called.
				if (isFly)
				{
					flyToPack();
				}
			});
		}

		/// <summary>
		/// Kills and clears the current tween so a later Fly starts from wherever the icon stopped.
		/// </summary>
		public void StopFly()
		{
			if ( _tween != null)
			{
				_tween.Kill();
				_tween = null;
			}
		}
		
		public void Fly()
		{
			Fly(_dropPos);
		}
		/// <summary>
		/// Replays the drop animation from the current position to dropPos and stores dropPos for a
		/// later Fly(). Unlike initDrop, it always continues into flyToPack.
		/// </summary>
		public void Fly(Vector3 dropPos)
		{
			StopFly();
			
			_dropPos = dropPos;
			
			Vector3 startPos = _trans.position;
			Vector3 disVec = _dropPos - startPos;
			Vector3 iconPos = _imgTrans.localPosition;
			float startHeight = iconPos.y;

			Vals vals = Vals.Inst;

			_imgTrans.localEulerAngles = new Vector3(15, Ex.rand(30f));
			Vector3 curAngles = _imgTrans.localEulerAngles;

			_tween = DOTween.To(
				delegate { return 0f; }
				,
				delegate(float val)
				{
					float f = _dropCurve.Evaluate(val);
					_trans.position = startPos + disVec * f;
					iconPos.y = startHeight + vals._curves._defCurve.Evaluate(f) * vals._dropIconFlyHeight;
					_imgTrans.localPosition = iconPos;
					
					curAngles.z = -1080f * val;
					_imgTrans.localEulerAngles = curAngles;

				}, 1, 0.6f).SetEase(Ease.OutExpo).OnComplete(() =>
			{
				flyToPack();
			});
		}
		
		public void flyToPack()
		{
			// The camera shake fires at once; the flight to the pack starts one second later.
			Glb<Game_CamMgr>.Inst.hitShake(_dropShakeTime, _dropShakePower, _dropShakeRate);
			this.delayCall(1f, () =>
			{
				RectTransform itemPos = Ex_FlyPosList.Inst.rItemPos;
				Vals vals = Vals.Inst;

				// Setting parent keeps the world position, so localPosition becomes the offset
				// from the target, and tweening it toward zero lands the icon on the target.
				_trans.parent = itemPos;

				Vector3 startPos = _trans.localPosition;
				Vector3 oriScale = _trans.localScale;
				float totalLen = startPos.magnitude;

				_tween = DOTween.To(
					delegate { return 1f; }
					,
					delegate(float val)
					{
						// val runs from 1 down to 0 with InExpo, so rate equals val here. For
						// example, val 0.5 halves the offset, gives rate 0.5, and adds the curve's
						// arc times _flyHeight to y.
						Vector3 disVec = startPos * val;
						float rate = disVec.magnitude / totalLen;
						disVec.y += vals._curves._defCurve.Evaluate(rate) * _flyHeight;
						_trans.localPosition = disVec;

						// The scale multiplier is the curve at rate times _flyScale.Dis plus
						// _flyScale._min, applied to the scale captured before the flight.
						float scale = _flyScaleCurve.Evaluate(rate) * _flyScale.Dis + _flyScale._min;
						Vector3 vScale = oriScale * scale;
						_trans.localScale = vScale;

					}, 0f, 0.6f).SetEase(Ease.InExpo).OnComplete(() =>
				{
					gameObject.safeDestory();
				});
			});
		}

		/// <summary>
		/// Chases the player's center, re-read every frame, easing from the start position to it
		/// over one second; without a player it targets a point 10 units above the start.
		/// </summary>
		private void flyToPlayer()
		{
			this.delayCall(1f, () =>
			{
				Game_Role player = Game_Level.rwInst.rPlayer;
				Vector3 playerPos = player != null ? player.rCenterPos : _trans.position + Vector3.up * 10f;

				Vector3 startPos = _trans.position;

				_ = Vals.Inst;


				_tween = DOTween.To(
					delegate { return 1f; }
					,
					delegate(float val)
					{
						if (player != null)
						{
							playerPos = player.rCenterPos;
						}

						Vector3 disVec = playerPos - startPos;
						_trans.position = playerPos - disVec * val;

					}, 0f, 1.0f).SetEase(Ease.InOutExpo).OnComplete(() =>
				{
					gameObject.safeDestory();
				});
			});
		}
	}
}
