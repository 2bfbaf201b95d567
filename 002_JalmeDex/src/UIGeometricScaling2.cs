/*
 * A variant that shrinks the RectTransform only on screens wider than 2340:1080, multiplying the
 * original local scale by the screen's height/width ratio divided by 1080/2340.
 */
using UnityEngine;
using CommonCode;

public class UIGeometricScaling2 : MonoBehaviour
{

    private RectTransform selfRectTransform;    //UI根节点
    private Vector2[] contentReferenceResolution;           //界面分辨率制表
    private Vector3 selfScale;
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

        // 判断我们是全面屏的屏幕吗？
        float refrenceSize = (float)Screen.height / Screen.width;
        float reference = 1080f / 2340f;
        // Narrower screens return without touching the scale.
        if (reference <= refrenceSize)
        {
            return;
        }

        // For example, a 2400x1080 screen gives 0.45 / 0.4615, or about 0.975.
        var s = refrenceSize / reference;
        selfRectTransform.localScale = selfScale*s;
    }

}
