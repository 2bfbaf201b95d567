using UnityEngine;

namespace Season2
{
    /// <summary>
    /// Color-correction effect on the battle camera: the red channel is remapped by redChannel2,
    /// blended in by redFactor (0 leaves the picture as it is). Nothing is drawn here, so the
    /// component only holds its shaders and settings.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class GlobalBattleCamEffect : MonoBehaviour
    {
        public Shader colorCorrectionCurvesShader;
        public Shader simpleColorCorrectionCurvesShader;
        public Shader colorCorrectionSelectiveShader;

        public AnimationCurve redChannel2 = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        [Range(0f, 1f)]
        public float redFactor;
    }
}
