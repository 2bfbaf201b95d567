/*
 * Pushes fog, sky fog, a noise texture, the camera clear colour and time values into global shader
 * properties. Awake sends every stored value once, and each rw property setter stores and re-sends
 * its own value, so runtime changes must go through the properties to reach shaders. Update
 * refreshes the time vectors and the clear colour every frame, and ExecuteInEditMode makes this
 * run in the editor too.
 */
using UnityEngine;

namespace JalmeDex {
    [ExecuteInEditMode]
    public class Game_ShaderVals : MonoBehaviour {
        /// <summary>
        /// Global access resolved through CommonCode.Glb.
        /// </summary>
        public static Game_ShaderVals Inst { get { return CommonCode.Glb<Game_ShaderVals>.Inst; } }
        [SerializeField]
        [Range(0, 3)]
        private float _fogDensity = 1;

        [SerializeField]
        [Tooltip("x = heightStart / y = heightLen / z = disStart / w = disLen")]
        private Vector4 _fogRange = new Vector4(-2, 2, 30, 20);

        [SerializeField]
        [Range(0, 1)]
        private float _skyFogDensity;

        [SerializeField]
        private Color _skyFogColor;

        [SerializeField]
        [Range(0, 1)]
        private float _skyFogType;

        [SerializeField]
        [Range(-10, 10)]
        private float _skyFogSpd = 1;

        [SerializeField]
        private Texture2D _noiseTex;

        private Vector4 _sinTime;
        private Vector4 _absTime;
        private Camera _mainCam;

        private void Awake() {
            _mainCam = Camera.main;

            // The time vectors are still zero here; Update fills them from the first frame on.
            Shader.SetGlobalVector("_gSinTime", _sinTime);
            Shader.SetGlobalVector("_gAbsTime", _absTime);
            // Camera.main can be null, so the clear colour is skipped here and retried in Update.
            if (_mainCam != null) {
                Shader.SetGlobalColor("_gCamClear", _mainCam.backgroundColor);
            }
            Shader.SetGlobalTexture("_gNoiseTex", _noiseTex);
            Shader.SetGlobalFloat("_gFogDensity", _fogDensity);
            Shader.SetGlobalVector("_gFogRange", _fogRange);

            Shader.SetGlobalFloat("_gSkyFogDensity", _skyFogDensity);
            Shader.SetGlobalColor("_gSkyFogColor", _skyFogColor);
            Shader.SetGlobalFloat("_gSkyFogType", _skyFogType);
            Shader.SetGlobalFloat("_gSkyFogSpd", _skyFogSpd);
        }


        /// <summary>
        /// Changing the serialized field directly after Awake does not reach the shader globals;
        /// only this setter re-sends the value.
        /// </summary>
        public float rwFogDensity {
            get { return _fogDensity; }
            set {
                _fogDensity = value;
                Shader.SetGlobalFloat("_gFogDensity", value);
            }
        }


        public Vector4 rwFogRange {
            get { return _fogRange; }
            set {
                _fogRange = value;
                Shader.SetGlobalVector("_gFogRange", value);
            }
        }


        public float rwSkyFogDensity {
            get { return _skyFogDensity; }
            set {
                _skyFogDensity = value;
                Shader.SetGlobalFloat("_gSkyFogDensity", value);
            }
        }


        public Color rwSkyFogColor {
            get { return _skyFogColor; }
            set {
                _skyFogColor = value;
                Shader.SetGlobalColor("_gSkyFogColor", value);
            }
        }


        public float rwSkyFogType {
            get { return _skyFogType; }
            set {
                _skyFogType = value;
                Shader.SetGlobalFloat("_gSkyFogType", value);
            }
        }


        public float rwSkyFogSpd {
            get { return _skyFogSpd; }
            set {
                _skyFogSpd = value;
                Shader.SetGlobalFloat("_gSkyFogSpd", value);
            }
        }


        private void Update() {
            // Unscaled time keeps shader animation running when Time.timeScale is 0. The four
            // sines run at speeds 1, 1.25, 1.5 and 2; at t=2, x is sin 2 ≈ 0.909 and w is sin 4 ≈
            // -0.757.
            _sinTime.x = Mathf.Sin(Time.unscaledTime);
            _sinTime.y = Mathf.Sin(Time.unscaledTime * 1.25f);
            _sinTime.z = Mathf.Sin(Time.unscaledTime * 1.5f);
            _sinTime.w = Mathf.Sin(Time.unscaledTime * 2f);
            Shader.SetGlobalVector("_gSinTime", _sinTime);

            //_absTime
            _absTime.x = Time.unscaledTime;
            // Same four speeds without the sine, so t=2 gives (2, 2.5, 3, 4).
            _absTime.y = Time.unscaledTime * 1.25f;
            _absTime.z = Time.unscaledTime * 1.5f;
            _absTime.w = Time.unscaledTime * 2f;
            Shader.SetGlobalVector("_gAbsTime", _absTime);

            // Keeps querying Camera.main until one is found, then caches it.
            if (_mainCam == null) {
                _mainCam = Camera.main;
            }
            if (_mainCam != null) {
                Shader.SetGlobalColor("_gCamClear", _mainCam.backgroundColor);
            }
        }
    }
}
