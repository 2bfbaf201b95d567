/*
 * Shows a localisation-driven text line by line in a fixed set of child Text objects. Awake
 * subscribes OnTextChange to the LangPack_Comp and renders once. Each change stores the message
 * and calls ShowTexts, which hides every child, splits the message at line breaks and fills one
 * child per line. It then sets alpha to 0 and restores it, along with the spacing, on a short
 * delayed callback.
 */
using CommonCode;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

/// <summary>
/// 关联LangPack，对已知固定文本进行换行展示
/// </summary>
public class Ui_text_spliteShow : MonoBehaviour
{
    [SerializeField] LangPack_Comp targetText;
    [SerializeField] bool _useFontL;
    [SerializeField] Text[] childTexts;
    [SerializeField] VerticalLayoutGroup _group;
    [SerializeField] CanvasGroup _alpha;
    /// <summary>
    /// Empty until the first change arrives, so the render in Awake splits an empty string into one
    /// empty line and shows only the first child.
    /// </summary>
    string origMsg = string.Empty;
    void Awake()
    {
        if (targetText!=null)
        {
            targetText.setOnTextChange(OnTextChange);
        }

        ShowTexts();
    }

    void ShowTexts()
    {
        foreach (var item in childTexts)
        {
            Ex_GameObject.to(item.gameObject, false);
        }

        // StringSplitOptions.None keeps empty entries, so a blank line still takes up a child.
        string[] lines = origMsg.Split(new[] { "\n", "\r", "\n\r" }, System.StringSplitOptions.None);
        for (int i = 0; i < lines.Length; i++)
        {
            // Lines beyond the number of children are dropped: five lines with three children show
            // only the first three.
            if (i == childTexts.Length)
            {
                break;
            }
            Ex_GameObject.to(childTexts[i].gameObject, true);
            Ex.textSetLocal(childTexts[i], lines[i],_useFontL?LangPack.rFontL:LangPack.rFontS);
        }

        // The group stays invisible until the delayed callback sets the spacing to 1.2 and alpha
        // back to 1; that callback runs later, so it checks both references for null first.
        _alpha.alpha = 0;
        Ex.delayCallAbsLite(0.0001f,()=> 
        {
            if(_group!=null)
            _group.spacing = 1.2f;
            if(_alpha!=null)
            _alpha.alpha = 1;
        });

    }
    public void OnTextChange(string newMsg)
    {
        origMsg = newMsg;
        ShowTexts();
    }
}
