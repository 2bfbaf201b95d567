/*
 * Places a world-space UI element beside a followed Transform each frame and turns it to face the
 * game camera. Awake parents the cell under the shared canvas's image container and fixes its
 * jitter. Update and the rwBaseTrans and rwPos setters all place it through updatePos. Only Update
 * then runs the one-shot _updateBuffOnce action. call_destroy notifies listeners, stops child
 * tweens and hands the cell back to the message pool.
 */
namespace JalmeDex
{
	public class Ui_3dWorld_Cell : CommonCode.Game_Cell
	{
		[UnityEngine.SerializeField]
		private UnityEngine.Transform _baseTrans;
		[UnityEngine.SerializeField]
		public UnityEngine.Vector3 _offset;
		[UnityEngine.SerializeField]
		private CommonCode.ValMinMax _randOffX;
		[UnityEngine.SerializeField]
		private CommonCode.ValMinMax _randOffY;
		[UnityEngine.SerializeField]
		private bool _baseOnView;
		[UnityEngine.SerializeField]
		private bool _dontFaceCam;
		protected UnityEngine.RectTransform _rectTrans;
		public System.Action<JalmeDex.Ui_3dWorld_Cell> onDestroy;
		private UnityEngine.Vector3 _rtRandOff;
		private UnityEngine.Vector3 _angles;
		protected System.Action _updateBuffOnce;
		protected void Awake()
		{
			CommonCode.Glb.gcReg(gameObject);
			_rectTrans = transform as UnityEngine.RectTransform;
			// Needs Ui_3dWorld.Inst to be set already; otherwise this dereferences null.
			_rectTrans.SetParent(JalmeDex.Ui_3dWorld.Inst.rRect_imgs);
			_rtRandOff.x = _randOffX.RandVal;
			_rtRandOff.y = _randOffY.RandVal;
			// Parks the cell at y = 100000 until Update or rwPos gives it a real position.
			_rectTrans.position = new UnityEngine.Vector3(0f, 100000f);
		}
		private void OnDestroy()
		{
			CommonCode.Glb.gcRemove(gameObject);
		}
		public UnityEngine.Transform rwBaseTrans
		{
			get
			{
				return _baseTrans;
			}
			set
			{
				_baseTrans = value;
				// Places the cell at once instead of waiting for the next frame.
				Update();
			}
		}
		public UnityEngine.Transform rTrans
		{
			get
			{
				return _rectTrans;
			}
		}
		public UnityEngine.Vector3 wOffset
		{
			set
			{
				_offset.x = value.x;
				_offset.y = value.y;
			}
		}
		public UnityEngine.Vector3 rwPos
		{
			get
			{
				return _rectTrans.position;
			}
			set
			{
				Game_CamMgr camMgr = CommonCode.Glb<Game_CamMgr>.Inst;
				updatePos(camMgr, value);
			}
		}
		private void Update()
		{
			if (!CommonCode.Glb<Game_CamMgr>.hasInst)
			{
				return;
			}
			Game_CamMgr camMgr = CommonCode.Glb<Game_CamMgr>.Inst;
			if (_baseTrans == null)
			{
				faceCam(camMgr);
				return;
			}
			updatePos(camMgr, _baseTrans.position);
			faceCam(camMgr);
			// Runs only on a frame where a base was placed, then is cleared so it fires once.
			_updateBuffOnce?.Invoke();
			_updateBuffOnce = null;
		}
		private void updatePos(Game_CamMgr camMgr, UnityEngine.Vector3 basePos)
		{
			if (!_baseOnView)
			{
				UnityEngine.Vector3 right = camMgr.rTrans.right * (_offset.x + _rtRandOff.x);
				UnityEngine.Vector3 up = new UnityEngine.Vector3(0f, _offset.y + _rtRandOff.y, 0f);
				UnityEngine.Vector3 forward = camMgr.rCamDirWithoutY * _offset.z;
				_rectTrans.position = basePos + right + up + forward;
				return;
			}
			UnityEngine.Vector3 localOffset = _offset + _rtRandOff;
			// The implicit Vector4 cast sets w to 0, so the camera matrix rotates and scales the
			// offset but adds no translation.
			UnityEngine.Vector4 worldOffset = camMgr.rTrans.localToWorldMatrix * (UnityEngine.Vector4)localOffset;
			_rectTrans.position = basePos + new UnityEngine.Vector3(worldOffset.x, worldOffset.y, worldOffset.z);
		}
		private void faceCam(Game_CamMgr camMgr)
		{
			if (_dontFaceCam)
			{
				return;
			}
			// Keeps the current local roll while copying the camera's facing.
			float angleZ = _rectTrans.localEulerAngles.z;
			_rectTrans.forward = camMgr.rTrans.forward;
			_angles = _rectTrans.localEulerAngles;
			_angles.z = angleZ;
			_rectTrans.localEulerAngles = _angles;
		}
		public stateMsgType _type;
		public void call_destroy()
		{
			onDestroy?.Invoke(this);
			foreach (object child in transform)
			{
				DG.Tweening.DOTween.Kill(child, false);
			}
			SingletonUnity<ui_pool_stateMsg>.Instance.recoveryMsg(this);
		}
		public CommonCode.Tween[] _tweens;
	}
}
