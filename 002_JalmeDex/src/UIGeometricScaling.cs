/*
 * Rescales a UI RectTransform against a 1920x1080 reference so content fits on screens wider than
 * 2340:1080. It recomputes on Awake and whenever the rect's dimensions change. The factor s is
 * added to the original local scale as an offset (s - 1 per axis) rather than multiplied into it.
 */
using UnityEngine;
using CommonCode;

public class UIGeometricScaling : MonoBehaviour
{

    private RectTransform selfRectTransform;    //UI根节点
    private Vector2[] contentReferenceResolution;           //界面分辨率制表
    private Vector3 selfScale;
    /// <summary>
    /// This guards against a dimensions-change callback arriving before Awake has captured the
    /// original scale.
    /// </summary>
    private bool isInitSacle = false;
    private float _aspectRatio = 1080f/1920f;


    void Awake()
    {
        selfScale = transform.localScale;
        isInitSacle = true;
        RefreshContent();
    }

    void OnRectTransformDimensionsChange()
    {
        RefreshContent();
    }

    private void RefreshContent()
    {
        if (!isInitSacle)
            return;
        //根据子画面高度刷新总高度
        if (selfRectTransform == null)
            selfRectTransform = transform as RectTransform;
        if (selfRectTransform == null)
            return;
        float w = 1920;
        float h = 1080;
        // 判断我们是全面屏的屏幕吗？
        float refrenceSize = (float)Screen.height / Screen.width;
        float reference = 1080f / 2340f;
        // Only screens wider than 2340:1080 use their real size; otherwise the 1920x1080 defaults
        // make the ratios equal and s stays 1.
        if (reference > refrenceSize)
        {
            w = Screen.width;
            h = Screen.height;
        }

        var curW = w;   //当前宽度
        var curH = h;   //当前高度

        //根据宽确定比例
        var curRatio = curH/curW;
        var s = 1f;
        if (curRatio > _aspectRatio)
        {
            float scale = h / 1080f;
            curW /= scale;

            s = curW * _aspectRatio / 1080f;
        }
        else if (curRatio < _aspectRatio)
        {
            // For example, at 2400x1080 the ratio is 0.45, giving scale = 1.25, curH = 864 and s =
            // 864 / 0.5625 / 1920 = 0.8.
            float scale = w / 1920f;
            curH /= scale;

            s = curH / _aspectRatio / 1920f;
        }

       selfRectTransform.localScale = new Vector3(s - 1 + selfScale.x, s - 1 + selfScale.y, s - 1 + selfScale.z);

    }

}
