/*
 * Base for camera post-processing effects: rRtMat builds a Material from _shader on first use and
 * OnDestroy destroys it. The material is flagged DontSave so it is never written into a scene.
 * When the shader is missing or unsupported, genMat returns null, creation is retried on every
 * access and subclasses copy the image unchanged.
 */
using UnityEngine;

namespace CommonCode {
    [ExecuteInEditMode]
    [RequireComponent( typeof( Camera ) )]
    public class ScreenEffect : MonoBehaviour, IProduct {
        [SerializeField]
        protected Shader _shader;

        protected void OnDestroy() {
            if (_rtMat != null) {
                Object.DestroyImmediate( _rtMat );
            }
        }

        protected Material _rtMat;   // 材质

        public Material rRtMat {
            get {
                if (_rtMat == null) {
                    _rtMat = genMat( _shader );
                }
                return _rtMat;
            }
        }

        protected Material genMat(Shader shader) {
            if (shader == null) {
                return null;
            }
            if (!shader.isSupported) {
                return null;
            }
            return new Material( shader ) { hideFlags = HideFlags.DontSave };
        }
    }
}
