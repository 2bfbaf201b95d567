/*
 * Estimates how many lines a Text needs from its average character width. It then sets the
 * RectTransform height to that line count times the text's preferred height, and can do this on
 * Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class Text_Fitter : MonoBehaviour
{
    [SerializeField]
    private bool isFitOnStart = false;
	
	void Start()
	{
        if (isFitOnStart)
        {
            fitText();
        }
	}
	

    public float fitText()
    {
        RectTransform rect = gameObject.GetComponent<RectTransform>();
        if(rect == null)
        {
            return 0;
        }

        Text text = gameObject.GetComponent<Text>();
        if(text == null)
        {
            return 0;
        }

        //1行的宽度=text的所有宽度/字符串长度
        float rowCount = 0;
        if(text.text.Length > 0)
        {
            float perWidth = text.preferredWidth / text.text.Length;
            //算出行数。父对象宽/1行的宽度=一行几个字，总长除以每行可放的数量 = 多少行字
            float charsPerLine = Mathf.Max(1f, Mathf.Floor(rect.sizeDelta.x / perWidth));
            rowCount = Mathf.Floor(text.text.Length / charsPerLine); //行数
            if(text.text.Length % charsPerLine > 0)
            {
                rowCount++;
            }
        }

        TextGenerator tg = text.cachedTextGeneratorForLayout;
        TextGenerationSettings settings = text.GetGenerationSettings(Vector2.zero);

        settings = text.GetGenerationSettings(new Vector2(text.rectTransform.rect.x, 0));

        float perHeight = tg.GetPreferredHeight(text.text, settings); //1行的总高度

        float height = rowCount * perHeight;

        if(text.verticalOverflow != VerticalWrapMode.Overflow)
        {
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
        }

        return height;
    }
}
