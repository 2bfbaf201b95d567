/*
 * Shows a localized rule text and sets the content height to the text's preferred height, so an
 * enclosing scroll area fits the whole text.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_RuleView : Ui_Generic_ex
    {
        [SerializeField] private Text _text;
        [SerializeField] private RectTransform _content;
        public void SetRuleText(string ruleText)
        {
            _text.textSetLocal(ruleText);
            Vector2 size = _content.sizeDelta;
            size.y = _text.preferredHeight;
            _content.sizeDelta = size;
        }
    }
}
