/*
 * Drives a follow camera that trails a target transform through a hidden "chase" transform placed
 * on the target each frame. LateUpdate rotates that chase transform from the active camera state's
 * angles, biasing yaw left or right by which way a Game_Role faces on screen. It then moves the
 * stored camera and look positions a fraction of the way toward their goals, and updateShake
 * writes them to the real transform with any shake offset. Camera states are found by tag, and
 * changeCamState swaps their offsets and tweens the chase factor. camTween runs a
 * priority-levelled override tween that pauses the chase and restores it when finished. Viewport
 * cut-off, shake, screen effects and culling masks are handled here too.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CommonCode;
using DG.Tweening;
using Spine;

namespace JalmeDex
{
	/// <summary>
	/// Needs a Camera on the same GameObject and at least one entry in _defCamState, because Awake
	/// reads index 0 without checking.
	/// </summary>
	public class Game_CamMgr : MonoBehaviour
	{
		public static Game_CamMgr Inst { get { return Glb<Game_CamMgr>.Inst; } }
		public static bool hasInst { get { return Glb<Game_CamMgr>.hasInst; } }
	    /// <summary>
	    /// While true, LateUpdate returns at once, so the camera stays where it is.
	    /// </summary>
	    public bool xx = false;
		[SerializeField]
		private List<Game_CamState> _defCamState;

		[SerializeField]
		private Transform _lookTrans;

        [SerializeField]
        private eLayerBit _visibleOnUiCover;

        /// <summary>
        /// _chaseOffset is (0, 0, -distance) in chase-transform space, so rotating it by the chase
        /// rotation puts the camera behind the target; _chaseLookOffset is rotated the same way to
        /// give the look point.
        /// </summary>
        private Vector3 _chaseOffset, _chaseLookOffset;

		/// <summary>
		/// Fraction of the remaining gap covered per LateUpdate: with a gap of 10 and 0.05 the
		/// camera moves 0.5 and 9.5 remains; 1 snaps in one frame.
		/// </summary>
		private float _chaseFactor = 0.05f;

		private bool _disableBtCam = false;
		/// <summary>
		/// When false, LateUpdate always uses the positive state yaw instead of choosing by the
		/// role's facing.
		/// </summary>
		public bool rwIsDynamicRot
		{
			get =>_isDynamicRot;
			set => _isDynamicRot = value;
		}
		private bool _isDynamicRot = true;
		private Camera _cam;
		private Transform _trans;
		private Transform _chaseTrans;
		private Transform _chaseFlatTrans;
		private Vector3 _chasePos;
		/// <summary>
		/// _camPos and _lookPos are the smoothed values written to the transform; camTween
		/// overwrites them through refreshVals so smoothing resumes from the tweened pose.
		/// </summary>
		private Vector3 _camPos;
		private Vector3 _lookPos;
		/// <summary>
		/// Set by the hitShake tweens and applied in camera-local axes to the look point only.
		/// </summary>
		private Vector3 _shakeOffset;

		[SerializeField]
		private string _curStateTag;
		/// <summary>
		/// Culling mask as first read from the camera; setCull(true) restores it.
		/// </summary>
		private int _visibleNormal;
		private GameObject _camBg;
		/// <summary>
		/// Applies state 0 directly, without a tween, and hooks the screen cut-off callback before
		/// FENNERA_toOS.init runs.
		/// </summary>
		private void Awake()
		{
			
            _cam = GetComponent<Camera>();
            _visibleNormal = _cam.cullingMask;

            _trans = transform;

			_chaseTrans = new GameObject("camChase").transform;
			_chaseFlatTrans = new GameObject("camChaseFlat").transform;

			var chaseState = _defCamState[0];
			_curStateTag = chaseState._tag;
			_chaseOffset = new Vector3(0f, 0f, -chaseState._chaseDis);
			_chaseLookOffset = chaseState._lookOffset;
			_chaseFactor = chaseState._chaseFactorTo;

			// The state's angles are a Vector2 plus a -45 yaw base, widened to a Vector3 with z =
			// 0; for example (30, 10) becomes (30, -35, 0).
			_chaseTrans.localEulerAngles = chaseState._chaseEuler + new Vector2(0, -45);
            // A factor below 0.01 is raised to 0.01 so the camera always keeps closing the gap.
            if (_chaseFactor < 0.01f) {
                _chaseFactor = 0.01f;
            }

            FENNERA_toOS.Instance.onScreenCutOff = (rate) => {
                // The callback can fire after this component is gone, so it goes through the
                // shared instance only if one exists.
                if (Glb<Game_CamMgr>.hasInst) {
                    Glb<Game_CamMgr>.Inst.screenCutOff(rate);
                }
            };
            FENNERA_toOS.Instance.init();

            StartCoroutine(delayCutOff());
        }

        /// <summary>
        /// Waits one frame, then applies a fixed 0.04 cut if FENNERA_toOS reports one is needed.
        /// </summary>
        private IEnumerator delayCutOff() {
            yield return null;
            if (FENNERA_toOS.Instance.ifNeedCutOffScreen()) {
                screenCutOff(0.04f);
            }
        }
        
        // 切割屏幕
        public void screenCutOff(float rate) {
            Debug.Log(string.Format("剪裁：{0} => {1}", rate, Input.deviceOrientation));
            FENNERA_toOS.Instance.LogToXcode(string.Format("剪裁：{0} => {1}", rate, Input.deviceOrientation));
            var offset = Vector2.zero;
            switch (Input.deviceOrientation) {
                case DeviceOrientation.LandscapeLeft:
                    offset.x = rate;
                    break;
                case DeviceOrientation.LandscapeRight:
                    offset.x = -rate;
                    break;
                default: {
                    switch (FENNERA_toOS.Instance.LastOrientation) {
                        case DeviceOrientation.LandscapeLeft:
                            offset.x = rate;
                            break;
                        case DeviceOrientation.LandscapeRight:
                            offset.x = -rate;
                            break;
                    }
                    break;
                }
            }
                
            _cam.rect = new Rect(offset, Vector2.one);
            // The background object is instantiated on the first cut-off only and reused by later
            // calls.
            if (_camBg == null) {
                _camBg = Object.Instantiate(ResLoader.Load<GameObject>("CameraBG"));
            }
        }

		/// <summary>
		/// Seeds the smoothed positions from the current transforms so the first LateUpdate blends
		/// from there.
		/// </summary>
		private void Start()
		{
			if (_chaseTrans != null)
			{
				_chasePos = _chaseTrans.position;
				_camPos = _trans.position;
				_lookPos = _chaseTrans.position;
			}
		}

        public void setCull(bool bNormal)
        {
            // true restores the mask captured at Awake; false shows only the layers in
            // _visibleOnUiCover.
            rCam.cullingMask = bNormal ? _visibleNormal : (int)_visibleOnUiCover;
        }

		public Camera rCam
		{
			// Fetches the camera lazily if this is read before Awake, capturing the normal mask at
			// the same time.
			get
			{
                if (_cam == null) {
                    _cam = GetComponent<Camera>();
                    _visibleNormal = _cam.cullingMask;
                }
				return _cam;
			}
		}

		private Transform _lockedObj;
		public Transform lockedObj { get => _lockedObj; }

		public Transform rTrans{
			get { return _trans; }
		}

		public Transform rwLookTrans
		{
			// While any lock is held this setter does nothing, even for the lock owner;
			// SetLookTrans lets the owner through.
			set
			{
				if (_lockedObj != null)
				{
					return;
				}
				_lookTrans = value;
			}
			get { return _lookTrans; }
		}
		public Transform rChaseTrans
		{
			get { return _chaseTrans; }
		}

		public Transform rChaseFlatTrans
		{
			get { return _chaseFlatTrans; }
		}

		public Vector3 rLookPos
		{
			get { return _lookPos; }
		}

		public float rwChaseFactor
		{
			set { _chaseFactor = value; }
			get { return _chaseFactor; }
		}

		public bool wDisableBtCam
		{
			set { _disableBtCam = value; }
		}

		private Vector3 _camDirWithoutY;
		public Vector3 rCamDirWithoutY { get { return _camDirWithoutY; } }

		/// <summary>
		/// First match wins and an unknown tag returns null; LateUpdate, chaseInstant and
		/// DirectMoveToLookTrans use the result without a check, so _curStateTag must name a state
		/// in the list.
		/// </summary>
		public Game_CamState FindCamStateByTag(string tag)
		{
			foreach (var state in _defCamState)
			{
				if (state._tag.Equals(tag))
				{
					return state;
				}
			}
			return null;
		}

		public void SetLookTrans(Transform fromObj, Transform lookTrans)
		{
			if (_lockedObj == null || _lockedObj == fromObj)
			{
				_lookTrans = lookTrans;
			}
		}

		/// <summary>
		/// Snaps the camera to the current target. clearTween cancels any override, then the state
		/// tween is killed and yaw is set from the role's facing. LateUpdate is then run once with
		/// factor 1 so the smoothed positions jump to their goals. Requires a non-null look target.
		/// </summary>
		public void DirectMoveToLookTrans()
		{
			clearTween();
			
			if(_tween != null)
			{
				_tween.Kill(false);
				_tween = null;
			}
			
			var state = FindCamStateByTag(_curStateTag);

			var role = _lookTrans.GetComponent<Game_Role>();
			if(role != null)
			{
				// The camera's world-to-local matrix maps the role's direction into camera space,
				// so x > 0.1 means it faces screen-right; the ±0.1 dead zone keeps yaw at -45 when
				// it faces roughly toward or away from the camera.
				var tm = _trans.worldToLocalMatrix * role.rwDir;
				if (tm.x > 0.1f)
				{
					_chaseTrans.localEulerAngles = new Vector3(state._chaseEuler.x, -45 + state._chaseEuler.y);
				}
				else if (tm.x < -0.1f)
				{
					_chaseTrans.localEulerAngles = new Vector3(state._chaseEuler.x, -45 - state._chaseEuler.y);
				}
				else
				{
					_chaseTrans.localEulerAngles = new Vector3(state._chaseEuler.x, -45);
				}
			}
			else
			{
				_chaseTrans.localEulerAngles = new Vector3(state._chaseEuler.x, -45 + state._chaseEuler.y);
			}

			var originCDFactor = _chaseFactor;

			_chaseFactor = 1f;
			LateUpdate();
			_chaseFactor = originCDFactor;
			_chaseFactor = state._chaseFactorTo;
		}
	    
        /// <summary>
        /// Besides locking, cancels a running camTween override without its restore and resets its
        /// level so any level can start after UnLockState.
        /// </summary>
        public void LockState(Transform obj)
	    {
	        _lockedObj = obj;
	        if (_exTween != null) {
	        	_exTween.Kill(false);
	        	_exTween = null;
	        	_exTweenLv = -1;
	        }
	    }
	    
	    public void UnLockState()
	    {
	        _lockedObj = null;
	    }

	    public void AddCamState(Game_CamState camState)
        {
            var state = FindCamStateByTag(camState._tag);
            if (state != null)
            {
                return;
            }
            _defCamState.Add(camState);
        }

	    void OnDisable()
	    {
	    	clearTween();
	    }
	    
        /// <summary>
        /// Runs after all Updates so the target has already moved this frame. It does nothing while
        /// time is paused, and with no target it adopts the level player when one exists.
        /// </summary>
        void LateUpdate()
		{
			if (xx) {
				return;
            }

			if(Time.timeScale == 0)
			{
				return;
			}

			_camDirWithoutY = _trans.forward;
			_camDirWithoutY.y = 0;
			_camDirWithoutY.Normalize();

			if (_lookTrans == null)
            {
	            if (Game_Level.rIsInLevel && Game_Level.rwInst.rPlayer != null) {
		            _lookTrans = Game_Level.rwInst.rPlayer.rTrans;	    
	            }
	            
	            updateShake();
	            return;
            }
            
            // The chase point follows the target even during a camTween override, since that tween
            // reads chaseTrans.position every step.
            _chaseTrans.position = _lookTrans.position;

	        // While an override tween runs it owns the camera pose; only the shake is reapplied.
	        if (_exTween != null) {
	        	updateShake();
		        return;
	        }

            _chaseFlatTrans.position = _lookTrans.position;
            // Copy of the chase point that keeps only its yaw.
            _chaseFlatTrans.eulerAngles = new Vector3(0, _chaseTrans.eulerAngles.y, 0);

            var role = _lookTrans.GetComponent<Game_Role>();
			var state = FindCamStateByTag(_curStateTag);

            role = _lookTrans.GetComponent<Game_Role>();
			if (role != null)
			{
				// A state yaw of 0 means no sideways bias, so the facing test is skipped.
				if (state._chaseEuler.y != 0)
				{
					if (_isDynamicRot)
					{
						var tm = _trans.worldToLocalMatrix * role.rwDir;
						if (tm.x > 0.1f)
						{
							_chaseTrans.localEulerAngles = new Vector3(state._chaseEuler.x, -45 + state._chaseEuler.y);
						}
						else if (tm.x < -0.1f)
						{
							_chaseTrans.localEulerAngles = new Vector3(state._chaseEuler.x, -45 - state._chaseEuler.y);
						}
						else
						{
							_chaseTrans.localEulerAngles = new Vector3(state._chaseEuler.x, -45);
						}
					}
					else
					{
						_chaseTrans.localEulerAngles = new Vector3(state._chaseEuler.x, -45 + state._chaseEuler.y);
					}
				}
				else
				{
					_chaseTrans.localEulerAngles = new Vector3(state._chaseEuler.x, -45);
				}
			}

			var chaseQuat = _chaseTrans.rotation;
			var chasePos = _chaseTrans.position;
			var battleOffset = Vector3.zero;
			// Only when following the level's player: the camera backs off a further 8 units,
			// minus the extra distance built up in chaseInstant. With a distance of 10 and an
			// extra of 5 the local z is -10 - 8 + 5 = -13.
			if (!_disableBtCam && role != null)
			{
				if (Glb<Game_Level>.hasInst 
				&& Glb<Game_Level>.Inst.rPlayer == role) {
					battleOffset.z = -8f;
					battleOffset.z += _battleCamExDis;
				}
			}

			var newPos = chaseQuat * (_chaseOffset + battleOffset) + chasePos;
			var newLookPos = chaseQuat * _chaseLookOffset + chasePos;
			
			// Exponential approach: each frame covers _chaseFactor of what remains, so the camera
			// never overshoots for factors up to 1.
			var targetDif = newPos - _camPos;
			targetDif *= _chaseFactor;
			_camPos += targetDif;

			var lookDif = newLookPos - _lookPos;
			lookDif *= _chaseFactor;
			_lookPos += lookDif;
			
			updateShake();
			
		}

	    /// <summary>
	    /// The offset is rotated by the camera's rotation and added only to the look point, so the
	    /// shake tilts the view while the position stays put; offsets under about 0.001 in length
	    /// are ignored. The final look point is also published as the global shader vector
	    /// _gLookPos.
	    /// </summary>
	    private void updateShake() {
		    if (_shakeOffset.sqrMagnitude > 0.000001f)
		    {
			    var shakeLookPos = _lookPos + _trans.rotation * _shakeOffset;
			    _trans.position = _camPos;
			    _trans.LookAt(shakeLookPos);
			    Shader.SetGlobalVector("_gLookPos", shakeLookPos);
		    }
		    else
		    {
			    _trans.position = _camPos;
			    _trans.LookAt(_lookPos);
			    Shader.SetGlobalVector("_gLookPos", _lookPos);
		    }
	    }

		/// <summary>
		/// Both are advanced only in chaseInstant; LateUpdate only reads the extra distance.
		/// </summary>
		private float _battleCamTime;
		private float _battleCamExDis;

		 /// <summary>
		 /// Zeroing the timer makes later chaseInstant calls shrink the extra distance back toward
		 /// 0.
		 /// </summary>
		 public void battleCamEnd() {
			 _battleCamTime = 0f;
		 }

        /// <summary>
        /// Same pose math as LateUpdate but snapping fully, ignoring rwIsDynamicRot and the shake,
        /// and also advancing the battle extra distance.
        /// </summary>
        public void chaseInstant()
		{
			if (_lookTrans == null)
			{
				return;
			}
			
			if (_chaseTrans == null)
			{
				return;
			}
			if (_trans == null)
			{
				return;
			}
			
			_chaseTrans.position = _lookTrans.position;

			var state = FindCamStateByTag(_curStateTag);

			var role = _lookTrans.GetComponent<Game_Role>();

			 if (role != null)
			{
				if (state._chaseEuler.y != 0)
				{
					var tm = _trans.worldToLocalMatrix * role.rwDir;
					if (tm.x > 0.1f)
					{
						_chaseTrans.localEulerAngles = new Vector3(state._chaseEuler.x, -45 + state._chaseEuler.y);
					}
					else if (tm.x < -0.1f)
					{
						_chaseTrans.localEulerAngles = new Vector3(state._chaseEuler.x, -45 - state._chaseEuler.y);
					}
					else
					{
						_chaseTrans.localEulerAngles = new Vector3(state._chaseEuler.x, -45);
					}
				}
				else
				{
					_chaseTrans.localEulerAngles = new Vector3(state._chaseEuler.x, -45);
				}
			}

			var chaseQuat = _chaseTrans.rotation;
			var chasePos = _chaseTrans.position;
			var battleOffset = Vector3.zero;
			if (!_disableBtCam && role != null)
			{
				if (!_disableBtCam
				 && role != null
				 && Glb<Game_Level>.hasInst 
				 && Glb<Game_Level>.Inst.rPlayer == role) {
					battleOffset.z = -8f;
				
					// A role using a skill resets the timer to 2 s. While the timer runs, the
					// extra distance grows 2.5 per second up to 5, which takes 2 s; after that it
					// shrinks at the same rate to 0. At a smoothDeltaTime of 0.02 each call
					// changes it by 0.05.
					if (role.rActionSkill != null) {
						_battleCamTime = 2f;
					}
					if (_battleCamTime > 0f) {
						_battleCamTime -= Time.smoothDeltaTime;
						_battleCamExDis += Time.smoothDeltaTime * 2.5f;
						_battleCamExDis = Mathf.Min(_battleCamExDis, 5f);
						battleOffset.z += _battleCamExDis;
					} else {
						_battleCamExDis -= Time.smoothDeltaTime * 2.5f;
						_battleCamExDis = Mathf.Max(_battleCamExDis, 0f);
						battleOffset.z += _battleCamExDis;
					}
				}
			}

			var newPos = chaseQuat * (_chaseOffset + battleOffset) + chasePos;
			var newLookPos = chaseQuat * _chaseLookOffset + chasePos;
			
			// The whole difference is applied, so the camera lands exactly on the goal.
			var targetDif = newPos - _camPos;
			_camPos += targetDif;

			var lookDif = newLookPos - _lookPos;
			_lookPos += lookDif;
			
			_trans.position = _camPos;
			_trans.LookAt(_lookPos);
		}

        public string rCurStateTag { get { return _curStateTag; } }

        /// <summary>
        /// Passes a null owner, so this overload does nothing while any lock is held.
        /// </summary>
        public void changeCamState(string tag, float duration = -1f, bool chaseFactorFromNow = false, System.Action onChangeEnd = null) {
            changeCamState(null, tag, duration, chaseFactorFromNow, onChangeEnd);
        }
        /// <summary>
        /// Returns silently if another object holds the lock, there is no target or chase
        /// transform, or the tag is unknown. onChangeEnd runs only when a duration tween completes;
        /// immediate changes and early returns never call it.
        /// </summary>
        public void changeCamState(Transform fromObj, string tag, float duration = -1f, bool chaseFactorFromNow = false, System.Action onChangeEnd = null) {
		    if (_lockedObj != null)
		    {
		        if (fromObj != _lockedObj)
		        {
		            return;
		        }
		    }

			if (_lookTrans == null)
			{
				return;
			}

			if(_chaseTrans == null)
			{
				return;
			}

			var camState = FindCamStateByTag(tag);
			if (camState == null)
			{
				return;
			}

	        _curStateTag = tag;
	        
            _chaseOffset = new Vector3(0f, 0f, -camState._chaseDis);
            _chaseLookOffset = camState._lookOffset;
            
			var role = _lookTrans.GetComponent<Game_Role>();
			if(role != null)
			{
				var tm = _trans.worldToLocalMatrix * role.rwDir;
				if (tm.x > 0.1f)
				{
					_chaseTrans.localEulerAngles = new Vector3(camState._chaseEuler.x, -45 + camState._chaseEuler.y);
				}
				else if (tm.x < -0.1f)
				{
					_chaseTrans.localEulerAngles = new Vector3(camState._chaseEuler.x, -45 - camState._chaseEuler.y);
				}
				else
				{
					_chaseTrans.localEulerAngles = new Vector3(camState._chaseEuler.x, -45);
				}
			}
			else
			{
				// Without a Game_Role the positive yaw is always used.
				_chaseTrans.localEulerAngles = new Vector3(camState._chaseEuler.x, -45 + camState._chaseEuler.y);
			}

			// Kill(false) skips the old tween's OnComplete, so its onChangeEnd callback never
			// runs.
			if (_tween != null) {
				_tween.Kill(false);
			}

			// Ramps the factor from 0, or from the current value, to the state's target on an
			// InCirc curve in unscaled time, so it also runs while paused. Midway through a
			// 0-to-0.1 ramp the eased value 0.5 gives 0.05. The 0.01 floor is not applied on this
			// path.
			if (duration > 0f) {
				var valStart = chaseFactorFromNow ? _chaseFactor : 0f;
				_chaseFactor = valStart;

				_tween = DOTween.To(() => { return 0f; },
				                    (val) => {
				                        _chaseFactor = Mathf.Lerp(valStart, camState._chaseFactorTo, val);
				                    },
				                    1f,
				                    duration)
				                .SetEase(Ease.InCirc)
				                .SetUpdate(true)
				                .OnComplete(() => {
					                if (onChangeEnd != null) {
						                onChangeEnd();
					                }
				                });
			} else {
				_chaseFactor = camState._chaseFactorTo;

				if (_chaseFactor < 0.01f) {
					_chaseFactor = 0.01f;
				}
			}
		}

		/// <summary>
		/// Plays a timed camera move that overrides the chase. Requests with a lower lv than the
		/// running one are ignored, and equal or higher ones replace it. It is refused while locked
		/// or while this component is disabled. lv == int.MaxValue cancels the override and
		/// restores the state, instantly when restoreTime is under 0.01.
		/// </summary>
		public void camTween(int lv, Game_Role role, 
		                     Vector3 lookOffsetFrom, Vector3 lookOffsetTo, 
		                     Vector2 anglesFrom, Vector2 anglesTo, 
		                     float time, AnimationCurve curve, float restoreTime) {
	        if (_lockedObj != null) {
	            return;
	        }

			if (lv < _exTweenLv) {
				return;
			}

			if (!enabled) {
				return;
			}

			if (_exTween != null) {
				_exTween.Kill(false);
				_exTween = null;
			}

			_exTweenLv = -1;

			if (_mixTween != null) {
				_mixTween.Kill(false);
				_mixTween = null;
			}

			if (lv == int.MaxValue) {
				if (restoreTime < 0.01f) {
					chaseInstant();
				} else {
					changeCamState(_curStateTag, restoreTime);
				}
				return;
			}
			_exTweenLv = lv;

			var camTrans = rTrans;
			var chaseTrans = rChaseTrans;
			
			// Pitch is added to the chase transform's world pitch at the start, and the facing
			// side is sampled once, so the side cannot flip mid-tween; this test uses ±0.01, not
			// ±0.1.
			var startAngles = chaseTrans.eulerAngles;
			var dirOnScreen = camTrans.worldToLocalMatrix * role.rwDir;

			var camStartPos = camTrans.position;
			var lookStartPos = rLookPos;

			// Fades from 1 to 0 over 0.4 s and blends from the starting pose into the tweened one:
			// at 0.5 the camera sits halfway between them.
			var mixRate = 1f;
			_mixTween = DOTween.To(() => {
				return 1f;
			}, (val) => {
				mixRate = val;
			}, 0f, 0.4f)
				.SetEase(Ease.OutSine)
				.OnComplete(() => {
					_mixTween = null;
				});

			_exTween = DOTween.To(() => { 
				return 0f; 
			}, (val) => {
				// The z of the interpolated look offset is the camera distance: (0, 1, 6) puts the
				// camera at local (0, 0, -6) and the look point at (0, 1, 0).
				var lookOffset = Vector3.Lerp(lookOffsetFrom, lookOffsetTo, val);
				var zDis = lookOffset.z;
				lookOffset.z = 0f;
				var camOffset = new Vector3(0f, 0f, -zDis);
				var angles = Vector2.Lerp(anglesFrom, anglesTo, val);
				if (dirOnScreen.x > 0.01f) {
					chaseTrans.localEulerAngles = new Vector3(startAngles.x + angles.x, -45 +angles.y);
				} else if (dirOnScreen.x < -0.01f) {
					chaseTrans.localEulerAngles = new Vector3(startAngles.x + angles.x, -45 - angles.y);
				} else {
					chaseTrans.localEulerAngles = new Vector3(startAngles.x + angles.x, -45);
				}

				var chaseQuat = chaseTrans.rotation;
				var chasePos = chaseTrans.position;
				var newPos = chaseQuat * camOffset + chasePos;
				var newLookPos = chaseQuat * lookOffset + chasePos;
				var mixedPos = newPos + (camStartPos - newPos) * mixRate;
				var mixedLook = newLookPos + (lookStartPos - newLookPos) * mixRate;
				
				camTrans.position = mixedPos;
				camTrans.LookAt(mixedLook);
				refreshVals(mixedPos, mixedLook);
			}, 1f, time)
				.SetEase(curve)
				.OnComplete(() => {
					_exTween = null;
					_exTweenLv = -1;
					
					if (restoreTime < 0.01f) {
						chaseInstant();
					} else {
						changeCamState(_curStateTag, restoreTime);
					}
				});
		}

		private Tweener _tween;
		private Tweener _exTween;
		private Tweener _mixTween;
		private int _exTweenLv = -1;
		/// <summary>
		/// Kills the override and blend tweens without their completion handlers, then snaps back
		/// to the chase pose.
		/// </summary>
		public void clearTween()
		{
			if (_exTween != null) {
				_exTween.Kill(false);
				_exTween = null;
				_exTweenLv = -1;
			}

			if (_mixTween != null) {
				_mixTween.Kill(false);
				_mixTween = null;
			}
			if(null == _exTween) {
				chaseInstant();
			}
		}

		public void refreshVals(Vector3 camPos, Vector3 lookAt)
		{
			_camPos = camPos;
			_lookPos = lookAt;
		}

		private Tweener _tweenShake;
		/// <summary>
		/// Any running shake is killed first and its offset zeroed, because Kill(false) skips the
		/// OnComplete that would reset it. This overload shakes on X and Y only with fade-out. With
		/// unScaleTime it also sets the global DOTween.timeScale to 1, which affects every DOTween
		/// tween.
		/// </summary>
		public void hitShake(float time, float power = 0.6f, int rate = 18, AnimationCurve curve = null, bool unScaleTime = false) {
			if (_tweenShake != null) {
				_shakeOffset = Vector3.zero;
				_tweenShake.Kill(false);
			}
			if (curve != null) {
				_tweenShake = DOTween.Shake(() => { 
					return _shakeOffset; 
				}, 
											(val) => { 
					_shakeOffset = val; 
				}, 
											time, 
											power, 
											rate,
											90f, true, true)
					.SetEase(curve);
			} else {
				_tweenShake = DOTween.Shake(() => { 
					return _shakeOffset; 
				}, 
				(val) => { 
					_shakeOffset = val; 
				}, 
				time, 
				power, 
				rate,
				90f, true, true)
					.SetEase(Ease.OutSine);
			}
			_tweenShake.OnComplete(() => {
				_shakeOffset = Vector3.zero;
				_tweenShake = null;
			});
			if (unScaleTime) {
				_tweenShake.SetUpdate(true);
				DOTween.timeScale = 1f;
			}
		}
		/// <summary>
		/// Per-axis strength version; fadeOut is passed through and the shake always runs in scaled
		/// time.
		/// </summary>
		public void hitShake(float time, Vector3 power, int rate = 18, AnimationCurve curve = null, bool fadeOut = true) {
			if (_tweenShake != null) {
				_shakeOffset = Vector3.zero;
				_tweenShake.Kill(false);
			}
			if (curve != null) {
				_tweenShake = DOTween.Shake(() => { return _shakeOffset; }, (val) => { _shakeOffset = val; }, time, power, rate, 90f, fadeOut)
					.SetEase(curve);
			} else {
				_tweenShake = DOTween.Shake(() => { return _shakeOffset; }, (val) => { _shakeOffset = val; }, time, power, rate, 90f, fadeOut).
					SetEase(Ease.OutSine);
			}
			_tweenShake.OnComplete(() => {
				_shakeOffset = Vector3.zero;
				_tweenShake = null;
			});
		}

        private CommonCode.ScreenEffect _screenEffect;
        /// <summary>
        /// The effect component is created once from "ScreenEffect_" plus the first id and reused
        /// afterwards, even for a different id. Values missing from data take defaults: ColorPassX
        /// uses 1, 1, 1, and Hsb uses 0, 1, 1. Any other id creates the effect but sets no fields.
        /// </summary>
        public void screenEffect(string id, params object[] data) {
            if (_screenEffect == null) {
                _screenEffect = Factory.create("ScreenEffect_" + id, gameObject) as ScreenEffect;
            }
            if (_screenEffect == null) {
                return;
            }
            switch (id) {
            case "ColorPassX": {
                    var r = data.getVal<float>(0, 1f);
                    var g = data.getVal<float>(1, 1f);
                    var b = data.getVal<float>(2, 1f);
                    _screenEffect.rawSetField("_r", r);
                    _screenEffect.rawSetField("_g", g);
                    _screenEffect.rawSetField("_b", b);
                }
                break;
            case "Hsb": {
                    var h = data.getVal<float>(0, 0f);
                    var s = data.getVal<float>(1, 1f);
                    var b = data.getVal<float>(2, 1f);
                    _screenEffect.rawSetField("_h", h);
                    _screenEffect.rawSetField("_s", s);
                    _screenEffect.rawSetField("_b", b);
                }
                break;
            default:
                break;
            }
        }

        public void screenEffectOff() {
            if (_screenEffect != null) {
                // Once Unity finishes destroying the component, the field compares equal to null,
                // so the next screenEffect call creates a new one.
                Object.Destroy(_screenEffect);
            }
        }

		/// <summary>
		/// Turns the given transform to share the camera's forward direction, so it lies parallel
		/// to the view.
		/// </summary>
		public void faceCam(Transform _rect) {
					var oriEuler = _rect.localEulerAngles;
					_rect.forward = rTrans.forward;
					var euler = _rect.localEulerAngles;
					_rect.localEulerAngles = euler;
		}
	}
}
