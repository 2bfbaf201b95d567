using System.Collections;
using UnityEngine;
using UnityEngine.UI;


// 热更界面背景图控制器（位于热更 DLL）
// 运行时动态创建当前背景图和新背景图两个 Image 组件，
// 支持背景图替换时使用 0.5 秒淡入过渡动画。

public class BackgroundImage : MonoBehaviour
{
    // 淡入过渡时长（秒）
    private float m_fadeDuration = 0.5f;

    // 当前显示的背景图 Image 组件
    private Image m_currentImage;
    // 当前显示的背景图数据
    private Sprite m_currentSprite;

    // ===== 公共 API =====

    // 初始化背景图，显示默认主题图
    // parent: 背景图父容器（通常为 Bg RectTransform）
    public void Initialize(RectTransform parent)
    {
        // The first layer is created once here. CrossFade later reparents new layers under the
        // same parent as this one.
        m_currentImage = CreateImageObject(parent, "BgCurrent");

        // 从 Resources 加载默认背景图
        m_currentSprite = Resources.Load<Sprite>("HotUpdateBg");
        // If the Resources load fails, the layer shows solid black instead of an empty white
        // Image.
        if (m_currentSprite != null)
        {
            m_currentImage.sprite = m_currentSprite;
            m_currentImage.color = Color.white;
        }
        else
        {
            // 没有背景图数据时显示纯色背景
            m_currentImage.color = Color.black;
        }
    }

    // 使用新的背景图数据执行淡入替换（0.5 秒过渡）
    // newSprite: 新的背景图数据
    public void ReplaceImage(Sprite newSprite)
    {
        if (newSprite == null) return;
        StartCoroutine(CrossFade(newSprite));
    }

    // 淡入替换主协程
    private IEnumerator CrossFade(Sprite newSprite)
    {
        RectTransform parent = m_currentImage.rectTransform.parent as RectTransform;

        // 创建新背景图层，置于当前图层之上
        Image newImage = CreateImageObject(parent, "BgNew");
        // The new layer is placed right after the current layer among its siblings, which draws
        // it above the current layer. It fades in from alpha 0.
        newImage.rectTransform.SetSiblingIndex(m_currentImage.rectTransform.GetSiblingIndex() + 1);
        newImage.sprite = newSprite;
        newImage.color = new Color(1f, 1f, 1f, 0f);

        // 淡入过渡
        float elapsed = 0f;
        // Alpha is clamped so a long frame cannot overshoot 1. At a 0.5 s duration and 60 fps,
        // this takes about 30 frames.
        while (elapsed < m_fadeDuration)
        {
            elapsed += Time.deltaTime;
            float alpha = Mathf.Clamp01(elapsed / m_fadeDuration);
            newImage.color = new Color(1f, 1f, 1f, alpha);
            yield return null;
        }
        // Alpha is forced to exactly 1 in case the last frame stopped just short.
        newImage.color = new Color(1f, 1f, 1f, 1f);

        // 销毁旧背景图层
        if (m_currentImage != null)
        {
            // The old layer is destroyed only after the fade ends, so the screen never shows
            // through a gap.
            UnityEngine.Object.Destroy(m_currentImage.gameObject);
        }

        // 更新当前状态
        m_currentImage = newImage;
        m_currentSprite = newSprite;
    }

    // ===== 内部方法 =====

    // 动态创建一个 Image 对象并设置为全屏铺满
    private Image CreateImageObject(RectTransform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        // Layer 5 is Unity's built-in UI layer.
        go.layer = 5; // UI 层

        Image image = go.AddComponent<Image>();
        image.type = Image.Type.Simple;
        image.preserveAspect = false;
        // The background must not block clicks meant for the message boxes or progress UI above
        // it.
        image.raycastTarget = false;

        RectTransform rect = go.GetComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        // 添加 AspectRatioFitter 确保适应不同分辨率
        AspectRatioFitter fitter = go.AddComponent<AspectRatioFitter>();
        fitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
        // EnvelopeParent with a 16:9 ratio covers the whole parent on any screen shape. Edges are
        // cropped instead of letterboxed.
        fitter.aspectRatio = 16f / 9f;

        return image;
    }
}
