/*
 * Pushes a scene-wide fog, ambient light, camera colour and time setup to global shader properties
 * every frame, in edit mode as well. It takes over from the main camera's Game_ShaderVals, which
 * it disables while active and re-enables on disable. Listeners such as S7Bg subscribe to
 * onUpdateEvent, which is raised after each push. PlayAni cross-fades the Animator and applies the
 * result within the same call.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;

namespace Season7
{
    [ExecuteInEditMode]
    public class S7FogAndLight : MonoBehaviour
    {
        private static S7FogAndLight _instance;
        /// <summary>
        /// Found lazily in the scene if Start has not yet assigned it. It stays null when no such
        /// object exists.
        /// </summary>
        public static S7FogAndLight instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<S7FogAndLight>();
                }

                return _instance;
            }
        }

        public event Action onUpdateEvent;
        
        [Header("雾")]
        public Color fogColor;
        public Color bgColor = Color.white;
        public Color ambColor = new Color(1, 1, 1, 1);
        public Color cameraColor = new Color(1, 1, 1, 1);
        
        [Range(0, 3)]
        public float fogDensity = 1;
        public Vector4 fogRange = new Vector4(-2, 2, 25, 30);
        
        [Range(0, 1)]
        public float skyFogDensity;
        public Color skyFogColor;
        [Range(0, 1)]
        public float skyFogType;
        [Range(-10, 10)]
        public float skyFogSpd = 1;
        
        public Animator ani;

        Game_ShaderVals _shaderVals;
        Camera _cam;

        Vector4 _sinTime;
        Vector4 _absTime;

        private string _nowAniStateName;
        public string nowAniStateName
        {
            get
            {
                return _nowAniStateName;
            }
        }

        void OnDisable()
        {
            _nowAniStateName = null;
            if (_shaderVals != null)
            {
                _shaderVals.enabled = true;
            }
        }
        
        void OnEnable()
        {
            if (_shaderVals == null)
            {
                _shaderVals = Camera.main.GetComponent<Game_ShaderVals>();
            }
            if (_shaderVals != null)
            {
                _shaderVals.enabled = false;
            }
        }

        void Start()
        {
            _instance = this;
            _cam = Camera.main;
            _shaderVals = _cam.GetComponent<Game_ShaderVals>();
        }

        /// <summary>
        /// The disable of Game_ShaderVals is repeated every frame, not only in OnEnable.
        /// </summary>
        void Update()
        {
            if (_shaderVals != null)
            {
                _shaderVals.enabled = false;
            }
            
            RenderSettings.ambientLight = ambColor;
            if (_cam == null)
            {
                _cam = Camera.main;
                _shaderVals = _cam.GetComponent<Game_ShaderVals>();
            }
            _cam.backgroundColor = cameraColor;

            // Built from unscaled time, so the values keep advancing when Time.timeScale is near
            // zero. At unscaledTime 2, _gSinTime is (sin 2, sin 2.5, sin 3, sin 4) and _gAbsTime
            // is (2, 2.5, 3, 4).
            _sinTime.x = Mathf.Sin(Time.unscaledTime);
            _sinTime.y = Mathf.Sin(Time.unscaledTime * 1.25f);
            _sinTime.z = Mathf.Sin(Time.unscaledTime * 1.5f);
            _sinTime.w = Mathf.Sin(Time.unscaledTime * 2f);
            Shader.SetGlobalVector("_gSinTime", _sinTime);
            _absTime.x = Time.unscaledTime;
            _absTime.y = Time.unscaledTime * 1.25f;
            _absTime.z = Time.unscaledTime * 1.5f;
            _absTime.w = Time.unscaledTime * 2f;
            Shader.SetGlobalVector("_gAbsTime", _absTime);
            
            Shader.SetGlobalColor("_gCamClear", Camera.main.backgroundColor);
            Shader.SetGlobalFloat("_gFogDensity", fogDensity);
            Shader.SetGlobalVector("_gFogRange", fogRange);
            Shader.SetGlobalFloat("_gSkyFogDensity", skyFogDensity);
            Shader.SetGlobalColor("_gSkyFogColor", skyFogColor);
            Shader.SetGlobalFloat("_gSkyFogType", skyFogType);
            Shader.SetGlobalFloat("_gSkyFogSpd", skyFogSpd);
            
            onUpdateEvent?.Invoke();
        }

        /// <summary>
        /// The first call after enabling, when no state is stored, snaps with crossTime 0, and
        /// asking for the state already playing does nothing. ani.Update(0f) evaluates the animator
        /// immediately, then Update() pushes the values and raises onUpdateEvent without waiting a
        /// frame.
        /// </summary>
        public void PlayAni(string stateName, float crossTime = 0.2f)
        {
            if (_nowAniStateName == null)
            {
                crossTime = 0f;
            }
            else if (_nowAniStateName == stateName)
            {
                return;
            }
            
            _nowAniStateName = stateName;
            ani.CrossFade(stateName, crossTime);
            ani.Update(0f);
            Update();
        }
    }
}
