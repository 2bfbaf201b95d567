/*
 * Builds a loading bar with a stage label under a given UI parent and eases its fill toward a
 * target value. Initialize must run first; the setters check for missing parts, so calls made
 * before it have no visible effect. SetTargetProgress only moves the target forward. Update moves
 * the shown value toward the target each frame unless paused, and ResetProgress is the only way
 * back to zero.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 启动加载进度显示
/// </summary>
public class ProgressBar : MonoBehaviour
{
    /// <summary>显示用字号</summary>
    public static int FontSize = 32;
    /// <summary>自定义字体（null 则使用内置字体）</summary>
    public static Font CustomFont = null;

    private RectTransform m_fillRect;
    private Text m_stageText;

    public bool IsPaused { get; set; }
    /// <summary>当前显示的平滑进度</summary>
    public float CurrentProgress => m_currentProgress;
    private float m_targetProgress;
    private float m_currentProgress;
    private float m_lerpSpeed = 5f;

    public void Initialize(RectTransform parent)
    {
        float fontSize = FontSize;

        var container = CreateRect("ProgressBarContainer", parent);
        container.anchorMin = new Vector2(0.1f, 0f);
        container.anchorMax = new Vector2(0.9f, 0f);
        container.pivot = new Vector2(0.5f, 0f);
        // Height is the font size plus 34: with size 32 the container is 66 units tall, sits 80
        // units above the parent's bottom and spans the middle 80% of its width.
        var totalHeight = fontSize + 4 + 30;
        container.anchoredPosition = new Vector2(0, 80);
        container.sizeDelta = new Vector2(0, totalHeight);

        // StageText
        var go = new GameObject("StageText");
        go.layer = 5;
        go.transform.SetParent(container, false);
        m_stageText = go.AddComponent<Text>();
        m_stageText.font = CustomFont != null ? CustomFont : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        m_stageText.fontSize = (int)fontSize;
        m_stageText.color = new Color(0.965f, 0.961f, 0.898f, 1f); // #F6F5E5
        m_stageText.alignment = TextAnchor.MiddleCenter;
        m_stageText.raycastTarget = false;
        m_stageText.text = "";

        var rect = go.GetComponent<RectTransform>();
        // Anchoring to the container's top with a bottom pivot places the label above the bar.
        rect.anchorMin = new Vector2(0f, 1f);
        rect.anchorMax = new Vector2(1f, 1f);
        rect.pivot = new Vector2(0.5f, 0f);
        var textHeight = fontSize + 20;
        rect.anchoredPosition = new Vector2(0, 0);
        rect.sizeDelta = new Vector2(0, textHeight);

        var padding = 6f;

        // BackgroundBar（外框边线，略大于 FillArea）
        var bgRect = CreateRect("BgBar", container);
        bgRect.anchorMin = Vector2.zero;
        bgRect.anchorMax = Vector2.one;
        bgRect.offsetMin = new Vector2(-padding, -padding);
        // The frame extends 6 units outward, but its top is pulled down by the font size. With a
        // 66-unit container and size 32 it runs from -6 to 40, which is 46 units; the fill area
        // inside is inset 6 units, leaving 34.
        bgRect.offsetMax = new Vector2(padding, padding - fontSize);
        var bgImage = bgRect.gameObject.AddComponent<Image>();
        bgImage.color = new Color(0.114f, 0.118f, 0.125f, 1f); // #1D1E20
        bgImage.raycastTarget = false;

        // FillArea
        var fillAreaRect = CreateRect("FillArea", bgRect);
        fillAreaRect.anchorMin = Vector2.zero;
        fillAreaRect.anchorMax = Vector2.one;
        fillAreaRect.offsetMin = new Vector2(padding, padding);
        fillAreaRect.offsetMax = new Vector2(-padding, -padding);

        // FillBar
        m_fillRect = CreateRect("FillBar", fillAreaRect);
        m_fillRect.anchorMin = Vector2.zero;
        // The fill's width comes from anchorMax.x, set to the current progress as a fraction of
        // the fill area.
        m_fillRect.anchorMax = new Vector2(0f, 1f);
        m_fillRect.offsetMin = Vector2.zero;
        m_fillRect.offsetMax = Vector2.zero;

        var fillImage = m_fillRect.gameObject.AddComponent<Image>();
        fillImage.color = new Color(0.075f, 0.455f, 0.424f, 1f); // #13746C
        fillImage.raycastTarget = false;
    }

    public void SetTargetProgress(float progress)
    {
        float value = Mathf.Clamp01(progress);
        // Lower values are ignored, so the bar never moves backward.
        if (value > m_targetProgress) m_targetProgress = value;
    }

    public void ResetProgress()
    {
        m_targetProgress = 0f;
        m_currentProgress = 0f;
        if (m_fillRect != null) m_fillRect.anchorMax = new Vector2(0f, 1f);
    }

    public void SetStageText(string text)
    {
        if (m_stageText != null) m_stageText.text = text ?? "";
    }

    /// <summary>字体加载完成后替换字体（确保 UI 文本正确显示）</summary>
    public void ReplaceFont(Font font)
    {
        if (font == null) return;
        if (m_stageText != null) m_stageText.font = font;
    }

    private void Update()
    {
        if (IsPaused) return;
        // Each frame closes deltaTime×5 of the remaining gap, about 8% per frame at 60 fps, so the
        // bar slows as it nears the target.
        m_currentProgress = Mathf.Lerp(m_currentProgress, m_targetProgress, Time.deltaTime * m_lerpSpeed);
        if (m_fillRect != null)
            m_fillRect.anchorMax = new Vector2(m_currentProgress, 1f);
    }

    private RectTransform CreateRect(string name, RectTransform parent)
    {
        var go = new GameObject(name);
        go.layer = 5;
        // Adding a RectTransform replaces the plain Transform so UI anchoring works.
        var rect = go.AddComponent<RectTransform>();
        rect.SetParent(parent, false);
        return rect;
    }
}
