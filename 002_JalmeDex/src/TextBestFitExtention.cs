using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Best fit on one line: for a Text with Best Fit on, picks the largest size between
/// resizeTextMinSize and resizeTextMaxSize at which the text fits its rect without wrapping.
/// </summary>
public static class TextBestFitExtention
{
    public static void MyBestFit(this Text text)
    {
        if (text == null || !text.resizeTextForBestFit) return;

        Vector2 extents = text.rectTransform.rect.size;
        if (extents.x <= 0f) return;

        var settings = text.GetGenerationSettings(new Vector2(extents.x, 0f));
        settings.resizeTextForBestFit = false;
        settings.horizontalOverflow = HorizontalWrapMode.Overflow;
        TextGenerator generator = text.cachedTextGeneratorForLayout;
        float pixelsPerUnit = text.pixelsPerUnit;
        string str = text.text;

        int low = text.resizeTextMinSize;
        int high = text.resizeTextMaxSize;
        if (fits(generator, str, settings, high, extents, pixelsPerUnit))
        {
            text.fontSize = high;
            return;
        }

        // low is taken to fit and high not; stops when they are one apart
        while (high - low > 1)
        {
            int size = low + (high - low) / 2;
            if (fits(generator, str, settings, size, extents, pixelsPerUnit))
                low = size;
            else
                high = size;
        }
        text.fontSize = low;
    }

    static bool fits(TextGenerator generator, string str, TextGenerationSettings settings, int size, Vector2 extents, float pixelsPerUnit)
    {
        settings.fontSize = size;
        if (generator.GetPreferredWidth(str, settings) / pixelsPerUnit > extents.x) return false;
        if (extents.y > 0f && generator.GetPreferredHeight(str, settings) / pixelsPerUnit > extents.y) return false;
        return true;
    }
}
