/*
 * Tints the main camera red through a GlobalBattleCamEffect while this component is enabled. Every
 * frame, Update copies red2Cure and redFactor to the effect. The effect is found or added on
 * Camera.main the first time it is needed, created disabled and given the three shaders. OnEnable
 * switches it on. OnDisable fades the red factor from its value at that moment down to 0 over
 * restoreTime, then switches the effect off.
 */
using CommonCode;
using UnityEngine;

namespace Season2
{
    public class GlobalSkyColorAni : MonoBehaviour
    {
        public AnimationCurve red2Cure;
        public float redFactor;
        public float restoreTime = 1;
        public Shader colorCorrectionCurvesShader;
        public Shader simpleColorCorrectionCurvesShader;
        public Shader colorCorrectionSelectiveShader;

        private Camera _cam;
        private Animator _ani;
        private GlobalBattleCamEffect _battleCamEffect;
        /// <summary>
        /// Creating the effect disabled keeps it off until OnEnable deliberately turns it on.
        /// </summary>
        private GlobalBattleCamEffect battleCamEffect
        {
            get
            {
                if (_battleCamEffect == null)
                {
                    _cam = Camera.main;
                    _battleCamEffect = _cam.GetComponent<GlobalBattleCamEffect>();
                    if (_battleCamEffect == null)
                    {
                        _battleCamEffect = _cam.gameObject.AddComponent<GlobalBattleCamEffect>();
                    }
                    _battleCamEffect.enabled = false;
                    _battleCamEffect.colorCorrectionCurvesShader = colorCorrectionCurvesShader;
                    _battleCamEffect.simpleColorCorrectionCurvesShader = simpleColorCorrectionCurvesShader;
                    _battleCamEffect.colorCorrectionSelectiveShader = colorCorrectionSelectiveShader;
                }
                return _battleCamEffect;
            }
        }

        void Awake()
        {
            _cam = Camera.main;
        }

        void OnEnable()
        {
            battleCamEffect.enabled = true;
        }

        void Update()
        {
            battleCamEffect.redChannel2 = this.red2Cure;
            battleCamEffect.redFactor= this.redFactor;
        }

        void OnDisable()
        {
            // The current factor is captured before the tween starts; for example, 0.8 at val 0.25
            // gives 0.6.
            var nowValue = redFactor;
            CommonCode.Ex.fromTo(0f, 1f, (val) =>
            {
                // If the camera is destroyed mid-fade, the effect is switched off at once instead
                // of being faded.
                if (_cam == null)
                {
                    if (_battleCamEffect != null)
                    {
                        _battleCamEffect.enabled = false;
                    }
                    return;
                }
                var fa = Mathf.Lerp(nowValue, 0, val);
                // Uses the backing field rather than the property, so the fade does nothing if no
                // effect was ever created and never adds one during shutdown.
                if (_battleCamEffect != null)
                {
                    _battleCamEffect.redFactor = fa;
                }
            }, restoreTime, null, () =>
            {
                if (_battleCamEffect != null)
                {
                    _battleCamEffect.enabled = false;
                }
            });
        }
    }
}
