/*
 * Fills one entry of a versions list with a localised title and message, and hides the entry when
 * either text is empty. The int overload builds keys by appending the index to fixed prefixes. The
 * string overload takes keys directly and also resizes the entry to fit its texts through
 * UpdateHeight.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

public class UI_Settings_VersionsItem:MonoBehaviour
{
    [SerializeField] Text _title;        
    [SerializeField] Text _msg;
    public void InitSet(int index)
    {
        // Example: index 3 reads the keys ui_settings_guide_versionsItemTitle3 and
        // ui_settings_guide_versionsItemMsg3.
        Ex.textSetLocal(_title, "ui_settings_guide_versionsItemTitle" + index.ToString(), LangPack.rFontS);
        Ex.textSetLocal(_msg, "ui_settings_guide_versionsItemMsg" + index.ToString(), LangPack.rFontS);
        if(Ex.isNull(_msg.text) || Ex.isNull(_title.text))
        {
            Ex_GameObject.to(gameObject, false);
        }
        else
        {
            Ex_GameObject.to(gameObject, true);
        }

        // Forces the layout to rebuild at once so sizes are current within this frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.GetComponent<RectTransform>());
    }

    public void InitSet(string title,string msg)
    {
        Ex.textSetLocal(_title, title, LangPack.rFontS);
        Ex.textSetLocal(_msg, msg, LangPack.rFontS);
        if (Ex.isNull(_msg.text) || Ex.isNull(_title.text))
        {
            Ex_GameObject.to(gameObject, false);
        }
        else
        {
            Ex_GameObject.to(gameObject, true);
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.GetComponent<RectTransform>());
        UpdateHeight();
    }

    public void UpdateHeight()
    {
        // Geometry is refreshed first so preferredHeight reflects the text that was just set.
        Ex.uiUpdateGeometry(_title);
        Ex.uiUpdateGeometry(_msg);
        // Height is both texts' preferred heights plus 15, so 40 and 60 give 115; only the y size
        // is changed.
        float allHegiht = _title.preferredHeight + _msg.preferredHeight + 15;
        var rSizeDelta = gameObject.GetComponent<RectTransform>().sizeDelta;
        rSizeDelta.y = allHegiht;
        gameObject.GetComponent<RectTransform>().sizeDelta = rSizeDelta;
    }
}
