/*
 * Drives one scene Light and the camera's fog from tagged presets, either set at once or blended
 * by coroutine tweens held in _tween and _fogTween, and any running tween is ended before a new
 * one starts. Light and fog presets are looked up by tag in serialized arrays. Each frame, while
 * no extra light tweens are stacked, the light eases toward a chase transform, or the camera look
 * point in cg mode, plus a camera-relative offset, and its positions are published as global
 * shader vectors. Setting a lock transform makes change requests from any other source do nothing.
 * A stack of ILightExTween entries ordered by getLv suspends chasing, and emptying it restores the
 * current light state.
 */
using CommonCode;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex {
    //灯光管理
    public class Game_LightMgr : MonoBehaviour {
        /// <summary>
        /// The single instance comes from Glb&lt;Game_LightMgr&gt;, not from a field of this class.
        /// </summary>
        public static Game_LightMgr Inst { get { return Glb<Game_LightMgr>.Inst; } }

        [SerializeField]
        private LightState[] _defLightState;
        [SerializeField]
        private FogState[] _defFogState;

        [SerializeField]
        private Vector3 _cloudsLightOff = new Vector3(2.0f, 1.5f, 2.5f);

        private Light _light;
        private Transform _lightTrans;
        private Transform _chaseTrans;
        /// <summary>
        /// Applied the same way as _cloudsLightOff but to the chase target; ChangeLightState blends
        /// it toward the preset's _offset.
        /// </summary>
        private Vector3 _offset; //偏移坐标
        [SerializeField]
        private float _chaseFactor = 0.15f;

        [SerializeField]
        private string _curLightStateTag;
        [SerializeField]
        private string _curFogStateTag;

        public string curLightStateTag { get { return _curLightStateTag; } }
        public string curFogStateTag { get { return _curFogStateTag; } }

        /// <summary>
        /// Kept sorted by getLv ascending, so the last entry is the top one; while it holds
        /// anything, Update stops moving the light.
        /// </summary>
        private List<ILightExTween> _lightStack = new List<ILightExTween>(8);
                                                                             //--------------------------------------------------------------
        private void Awake() {
            // Needs a Light on the same GameObject; without one, the next line throws.
            _light = this.GetComponent<Light>();
            _lightTrans = _light.transform;
        }

        private void Start() {
            // Sets the value once so shaders have a light position before the first Update runs.
            Shader.SetGlobalVector("_gLightPos", _lightTrans.position); //设置初始值			
        }

        [SerializeField]
        private Transform _lockFrom;
        public Transform lockFrom { get { return _lockFrom; } }
        /// <summary>
        /// While locked, only calls whose fromTrans equals this transform pass ChangeLightState and
        /// changeFog, and setExTween is ignored entirely. clear empties the stack and stops both
        /// tweens without restoring any values.
        /// </summary>
        public void Lock(Transform lockFrom) {
            _lockFrom = lockFrom;
            this.clear();
        }
        public void UnLock() { _lockFrom = null; }
        /// <summary>
        /// Values stay wherever a stopped tween left them; nothing is restored here.
        /// </summary>
        public void clear() {
            _lightStack.Clear();
            if (_tween != null) { Glb.endCo(_tween); }
            _tween = null;
            if (_fogTween != null) { Glb.endCo(_fogTween); }
            _fogTween = null;
        }

        //############################################################
        public Light rLight { get { return _light; } }                 //
        public Transform rLightTrans { get { return _lightTrans; } }   //
        public Transform rwChaseTrans {                                //
            get { return _chaseTrans; }                                //
            set { _chaseTrans = value; }                               //
        }                                                              //
        public Color rCurAmbColor {                                    //
            // findCommonLightState returns null for an unknown tag, so reading _ambColor then
            // throws NullReferenceException.
            get { return findCommonLightState(_curLightStateTag)._ambColor;}
        }                                                              //
        public LightState[] rwLightStateList {                         //
            get { return _defLightState; }                             //
            set { _defLightState = value; }                            //
        }                                                              //
        public FogState[] rwFogStateList {                             //
            get { return _defFogState; }                               //
            set { _defFogState = value; }                              //
        }                                                              //
        public Vector3 rwOffset {                                      //
            get { return _offset; }                                    //
            set { _offset = value; }                                   //
        }                                                              //
        public bool hasLightState(string tag) {                        //
            LightState target = _defLightState.find((val) => val._tag.Equals(tag));       //
            return target != null;                                     //
        }                                                              //
        public bool hasFogState(string tag) {                          //
            FogState target = _defFogState.find((val) => val._tag.Equals(tag));         //
            return target != null;                                     //
        }                                                              //
        //############################################################
        //=============================================================
        private void Update() {
            //-----------------------------
            //追逐效果在游戏模式才用
            if (!Glb<Game_CamMgr>.hasInst) {
                // Without a camera manager, the method also skips the _gLightPos update below.
                return;
            }
            //-----------------------------
            Game_CamMgr camMgr = Glb<Game_CamMgr>.Inst;

            // Chasing runs only with an empty stack, so stacked tweens keep control of the light
            // position.
            if (_lightStack.Count < 1) { //状态栈空了才追到位置上
                if (_chaseTrans != null || _cgMode) {
                    // In cg mode the camera look point is used even when no chase transform is
                    // set.
                    Vector3 tarPos = _cgMode ? camMgr.rLookPos : _chaseTrans.position;
                    Vector3 frontOff = camMgr.rTrans.right * _offset.x;
                    Vector3 upOff = new Vector3(0.0f, _offset.y, 0.0f);
                    Vector3 backOff = camMgr.rCamDirWithoutY * _offset.z;
                    // With _offset (1, 2, 3) the target is the base point plus camera right times
                    // 1, plus 2 up, plus the flattened camera direction times 3.
                    tarPos = tarPos + frontOff + upOff + backOff;

                    var chaseOff = tarPos - _lightTrans.position;
                    // This is a partial step toward the target, not a snap; chaseInstant does the
                    // snap.
                    _lightTrans.position = _lightTrans.position + chaseOff * _chaseFactor;

                    frontOff = Glb<Game_CamMgr>.Inst.rTrans.right * _cloudsLightOff.x;
                    upOff = new Vector3(0.0f, _cloudsLightOff.y, 0.0f);
                    backOff = Glb<Game_CamMgr>.Inst.rCamDirWithoutY * _cloudsLightOff.z;
                    // Derived from the light's new position, so the cloud light trails the same
                    // easing.
                    Shader.SetGlobalVector("_gCloudsLightPos", _lightTrans.position + frontOff + upOff + backOff);
                }
            }

            //基础位置
            Shader.SetGlobalVector("_gLightPos", _lightTrans.position);

        }

        /// <summary>
        /// Same target as in Update but placed at once, with no cg-mode branch. It reads
        /// Glb&lt;Game_CamMgr&gt;.Inst without the hasInst check; ChangeLightState checks hasInst
        /// before calling it.
        /// </summary>
        public void chaseInstant() {
            if(_chaseTrans == null) { return; }
            //追到位置上
            var tarPos = _chaseTrans.position;
            Vector3 frontOff = Glb<Game_CamMgr>.Inst.rTrans.right * _offset.x;
            Vector3 upOff = new Vector3(0.0f, _offset.y, 0.0f);
            Vector3 backOff = Glb<Game_CamMgr>.Inst.rCamDirWithoutY * _offset.z;
            tarPos = tarPos + frontOff + upOff + backOff;

            _lightTrans.position = tarPos;

            frontOff = Glb<Game_CamMgr>.Inst.rTrans.right * _cloudsLightOff.x;
            upOff = new Vector3(0.0f, _cloudsLightOff.y, 0.0f);
            backOff = Glb<Game_CamMgr>.Inst.rCamDirWithoutY * _cloudsLightOff.z;
            Shader.SetGlobalVector("_gCloudsLightPos", _lightTrans.position + frontOff + upOff + backOff);
        }

        /// <summary>
        /// Replaces the entry whose tag matches; otherwise the array is regrown through add and the
        /// result is stored back.
        /// </summary>
        public void AddLightState(LightState state) {
            //先看有没有已存在
            for (int i = 0; i < _defLightState.Length; i++) {
                LightState st = _defLightState[i];
                if (st._tag.Equals(state._tag)) {
                    _defLightState[i] = state;
                    return;
                }
            }
            _defLightState = _defLightState.add(state);
        }
        //============================================
        public void AddFogState(FogState state) {
            //先看有没有已存在
            for (int i = 0; i < _defFogState.Length; i++) {
                FogState st = _defFogState[i];
                if (st._tag.Equals(state._tag)) {
                    _defFogState[i] = state;
                    return;
                }
            }
            _defFogState = _defFogState.add(state);
        }

        //---------------------------------------
        private LightState findCommonLightState(string tag) {
            // Returns the first entry with a matching tag, or null when none matches.
            foreach (LightState state in _defLightState) {
                if (state._tag.Equals(tag)) { return state; }
            }//---------
            return null;
        }
        /// <summary>
        /// Same value as curLightStateTag.
        /// </summary>
        public string rCurStateTag { get { return _curLightStateTag; } }
        //--------------------------------------
        private void OnDisable() {
            // Stops both tweens but leaves the stack intact, so chasing stays suspended if entries
            // remain.
            if (_tween != null) { Glb.endCo(_tween); }
            _tween = null;
            if (_fogTween != null) { Glb.endCo(_fogTween); }
            _fogTween = null;
        }
        //--------------------------------------
        public void changeLightState(string tag, bool forceChange = false, float duration = 2.0f) {
            changeLightState(null, tag, forceChange, duration);
        }
        /// <summary>
        /// An unknown tag gives a null state, so ChangeLightState leaves everything unchanged.
        /// </summary>
        public void changeLightState(Transform fromTrans, string tag, bool forceChange = false, float duration = 2.0f) {
            LightState state = findCommonLightState(tag);
            ChangeLightState(fromTrans, state, tag, forceChange, duration);
        }
        //--------------------------------------
        public void ChangeLightState(LightState lightState, string tag, bool forceChange = false, float duration = 2.0f) {
            ChangeLightState(null, lightState, tag, forceChange, duration);
        }

        //-------------------------------------------------------------
        public void ChangeLightState(Transform fromTrans, LightState lightState, string tag, bool forceChange = false, float duration = 2.0f) {
            // Checks run in order: lock, missing state, same tag without forceChange, no camera
            // manager. Any failing check returns before the tag or any value changes.
            if (_lockFrom != null && _lockFrom != fromTrans) { return; }
            LightState ls = lightState;
            if (ls == null) { return; }
            // restoreLightState passes forceChange true so it can reapply the current tag.
            if (!forceChange && tag.Equals(_curLightStateTag)) { return; }
            if (!Glb<Game_CamMgr>.hasInst) { return; }

            if (_tween != null) { Glb.endCo(_tween); }

            Color startAmbColor = RenderSettings.ambientLight;
            Color startColor = _light.color;
            float startRange = _light.range;
            float startPower = _light.intensity;
            Vector3 startOffset = _offset;
            // The start offset is rebuilt from where the light actually is relative to the chase
            // target. The difference converts to Vector4 with w = 0, so the matrix applies only
            // rotation and scale. This way the blend starts from the light's real place, not from
            // a stale _offset.
            if (_chaseTrans && Glb<Game_CamMgr>.Inst.rChaseFlatTrans) {
                startOffset = Glb< Game_CamMgr>.Inst.rChaseFlatTrans.worldToLocalMatrix * (_lightTrans.position - _chaseTrans.position);
            }
            // A null or empty tag applies the preset but keeps the previous tag.
            if (!string.IsNullOrEmpty(tag)) {
                _curLightStateTag = tag;
            }

            // A duration above zero blends; zero or less applies the preset at once and snaps the
            // light with chaseInstant.
            if (duration > 0.0f) {
                _offset = startOffset;
                // Ex.fromTo calls back with val going from 0 to 1 over duration, and each value
                // moves every light setting from its captured start toward the preset.
                _tween = Ex.fromTo(0.0f, 1.0f,
                    (val) => {
                        RenderSettings.ambientLight = Color.Lerp(startAmbColor, ls._ambColor, val);
                        _light.color = Color.Lerp(startColor, ls._color, val);
                        _light.range = Mathf.Lerp(startRange, ls._range, val);
                        _light.intensity = Mathf.Lerp(startPower, ls._power, val);
                        _offset = Vector3.Lerp(startOffset, ls._offset, val);
                    }, duration);
            } else {
                RenderSettings.ambientLight = ls._ambColor;
                _light.color = ls._color;
                _light.range = ls._range;
                _light.intensity = ls._power;
                _offset = ls._offset;
                chaseInstant();
            }
        }

        //=============================================================
        //恢复光照状态
        //=============================================================
        public void restoreLightState(float outTime = 0.5f) {
            // Re-blends to the current tag's preset over outTime; setExTween calls this when its
            // stack empties.
            changeLightState(_curLightStateTag, true, outTime);
        }

        //=============================================================
        public void RestoreFogState(float time) {
            // Time at or below 0.01 applies the fog at once.
            changeFog(_curFogStateTag, time);
        }
        public void ChangeFogState(FogState fogState,string tag,float time) {
            ChangeFogState(null, fogState, tag, time);
        }
        public void ChangeFogState(Transform fromTrans,FogState fogState, string tag, float time) {
            //-----------------------------------------------------------
            FogState fs = fogState;
            if (fs == null) { return; }
            // An empty tag still applies the fog values but leaves _curFogStateTag as it was.
            if (!string.IsNullOrEmpty(tag)) {
                _curFogStateTag = tag;
            }
            //-----------------------------------------------------------
            changeFog(fromTrans, fs._color, fs._density, fs._range, fs._skyFogColor,
                fs._skyFogDensity, fs._skyFogType, fs._skyFogSpd, time);
        }


        /// <summary>
        /// The default of -1 makes the change instant.
        /// </summary>
        public void changeFog(string tag, float time = -1f) {
            FogState state = _defFogState.find((val) => val._tag.Equals(tag));
            ChangeFogState(state, tag,time);
        }
       
        public void changeFog(Transform fromTrans,string tag, float time) {
            FogState state = _defFogState.find((val) => val._tag.Equals(tag));
            ChangeFogState(fromTrans, state, tag, time);
        }
       
        //====================================
        private void changeFog(Transform fromTrans, Color color, float density, 
            Vector4 range,Color skyFogColor,float skyFogDensity,float skyFogType,float skyFogSpd, float time = -1.0f) {
            //------------------------
            if (_lockFrom != null && fromTrans != _lockFrom) { return; }
            // If the camera manager or its Game_ShaderVals is missing, the fog stays as it is and
            // no running fog tween is stopped.
            if (!Glb<Game_CamMgr>.hasInst) { return; }
            //------------------------
            Game_CamMgr camMgr = Glb<Game_CamMgr>.Inst;
            Game_ShaderVals shaderVals = camMgr.GetComponent<Game_ShaderVals>();
            if (shaderVals == null) { return; }
            //------------------------
            if (_fogTween != null) {
                Glb.endCo(_fogTween);
            }
            //------------------------
            Camera cam = camMgr.rCam;
            Color startColor = cam.backgroundColor;
            float startDensity = shaderVals.rwFogDensity;
            Vector4 startRange = shaderVals.rwFogRange;

            Color startSkyFogColor = shaderVals.rwSkyFogColor;
            float startSkyFogDensity = shaderVals.rwSkyFogDensity;
            float startSkyFogType = shaderVals.rwSkyFogType;
            float startSkyFogSpd = shaderVals.rwSkyFogSpd;
            // Times up to 0.01 are treated as instant.
            if (time > 0.01f) {
                if(cam != null && shaderVals != null) {
                    // Sky fog speed is set right away when the blend starts, not blended.
                    shaderVals.rwSkyFogSpd = skyFogSpd;
                }
                _fogTween = Ex.fromTo(0.0f, 1.0f,
                    (val) => {
                        // Unity's null check ends updates quietly if the camera or component is
                        // destroyed while the tween runs.
                        if (cam == null || shaderVals == null) { return; }
                        cam.backgroundColor = Color.Lerp(startColor, color, val);
                        shaderVals.rwFogDensity = Mathf.Lerp(startDensity, density, val);
                        shaderVals.rwFogRange = Vector4.Lerp(startRange, range, val);

                        shaderVals.rwSkyFogColor = Vector4.Lerp(startSkyFogColor, skyFogColor, val); ;
                        shaderVals.rwSkyFogDensity = Mathf.Lerp(startSkyFogDensity, skyFogDensity, val);
                        shaderVals.rwSkyFogType = Mathf.Lerp(startSkyFogType, skyFogType, val);
                    }, time);
            } else {
                cam.backgroundColor = color;
                shaderVals.rwFogDensity = density;
                shaderVals.rwFogRange = range;

                shaderVals.rwSkyFogColor = skyFogColor;
                shaderVals.rwSkyFogDensity = skyFogDensity;
                shaderVals.rwSkyFogType = skyFogType;
                shaderVals.rwSkyFogSpd = skyFogSpd;
            }
        }
        
        /// <summary>
        /// The top entry has the highest getLv, or the latest added among equal levels.
        /// </summary>
        public ILightExTween getTopLightTween() {
            if (_lightStack.Count < 1) { return null; }
            return _lightStack[_lightStack.Count - 1];
        }
        //状态栈符合优先级则覆盖
        public void setExTween(ILightExTween exTween, bool isEnable, float outTime = 0.6f) {
            // While locked, even removals are ignored, so entries added before Lock (Lock clears
            // them anyway) cannot be removed this way.
            if (_lockFrom != null) { return; }
            //-------------------------------------
            if (isEnable) {
                if (_lightStack.Count < 1) {
                    _lightStack.Add(exTween);
                    // The first entry stops any running light tween so it doesn't fight the entry.
                    if (_tween != null) { Glb.endCo(_tween); }
                } else {
                    int num = _lightStack.Count;
                    for (int i = 0; i < num; i++) {
                        if (exTween.getLv() < _lightStack[i].getLv()) {
                            // Inserted before the first entry with a higher level: with levels [1,
                            // 3], level 2 lands at index 1. It isn't on top, so the running light
                            // tween keeps going.
                            _lightStack.Insert(i, exTween);
                            return;
                        }
                    }//--------------
                     //没找到则直接顶替
                    _lightStack.Add(exTween);
                    // An entry with the highest level, including a tie with the top, goes to the
                    // end and becomes the top, stopping any light tween.
                    if (_tween != null) { Glb.endCo(_tween); }
                }
            } else {
                // Removing an entry that isn't in the stack does nothing. When the stack becomes
                // empty, the light state is reapplied over outTime.
                _lightStack.Remove(exTween);
                if (_lightStack.Count < 1) {
                   restoreLightState(outTime);
                }
            }
        }
        //-------------------------------------------
        private IEnumerator _tween = null;
        /// <summary>
        /// Handle of the running fog blend; it is ended before any new fog change and on OnDisable.
        /// </summary>
        private IEnumerator _fogTween = null;

        //-----------------------------------------------
        bool _cgMode = false;
        /// <summary>
        /// Makes Update chase the camera's look point instead of the chase transform.
        /// </summary>
        public void setCgMode(bool b) {
            _cgMode = b;
        }
        //-----------------------------------------------
    }

}
