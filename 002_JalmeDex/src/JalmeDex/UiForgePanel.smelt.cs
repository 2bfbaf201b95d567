/*
 * Two serializable records, each keyed by a string: one holds a sprite, the other four colors.
 */
using UnityEngine;

namespace JalmeDex
{
    [System.Serializable]
    class Ui_Forge_SmeltBonusIc
    {
        public string _key;
        public Sprite _val;
    }

    [System.Serializable]
    class Ui_Forge_ColorStyle
    {
        public string _key;
        public Color _bg;
        public Color _frame;
        public Color _textBg;
        public Color _text;
    }
}
