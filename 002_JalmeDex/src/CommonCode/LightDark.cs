/*
 * Exposes a camera's brightness render texture and shows it on a RawImage.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CommonCode {
[RequireComponent(typeof(Camera))]
public class LightDark : MonoBehaviour {
    [SerializeField] private JalmeDex.eLayer[] _layer;
    [SerializeField] private Vector2I _sampleSize;
    private RenderTexture _renderTex;       //此物件控制的图片 亮度图

    void Awake() {
    }

    /// <summary>
    /// The texture is destroyed together with this component.
    /// </summary>
    private void OnDestroy() {
        if (this._renderTex != null)
            Destroy(this._renderTex);
    }

    //外部访问unity用图片 影响 光迹图片
    public RenderTexture rRenderTex {
        get { return this._renderTex; }
    }
}

[RequireComponent(typeof(RawImage))]
public class LightDark_ToImage : MonoBehaviour {
    private void Start() {
        // Reads the texture from the LightDark found through Glb<LightDark> once, at Start, and
        // keeps that reference afterwards.
        GetComponent<RawImage>().texture = Glb<LightDark>.Inst.rRenderTex;    //赋值光迹图
    }
}

}
