/*
 * Fills one legend-property row: the background colour is looked up by quality index in
 * Vals_LegendProp, and the text is set with the small font and then fitted.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// 传说属性
    /// </summary>
    public class Ui_Forge_LegendPropItem : MonoBehaviour
    {
        [SerializeField] Image _bg;
        [SerializeField] Text _msg;

        public void Init(int quality, string desc)
        {
            _bg.color = Vals_LegendProp.Inst._descBgColor[quality];
            CommonCode.Ex.textSet(_msg, desc, CommonCode.LangPack.rFontS);
			_msg.MyBestFit();
        }


    }
}
