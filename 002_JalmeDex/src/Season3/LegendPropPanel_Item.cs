/*
 * Fills one legendary property row: the background sprite, text colour and tag outline colour are
 * picked by the prop's allowed quality index, followed by a bracketed localized type tag and the
 * description, each text fitted to its box.
 */
using CommonCode;
using JalmeDex;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace Season3
{
    public class LegendPropPanel_Item : MonoBehaviour
    {
        [SerializeField]
        private Image _bg;
        [SerializeField]
        private Text _msg;
        [SerializeField]
        private GameObject _canDrop;
        [SerializeField]
        private Sprite[] _bgQuality;
        [SerializeField]
        private Color[] _msgQuality;

        [SerializeField]
        private Text _tag;
        [SerializeField]
        private Color[] _tagQuaOutLineColor;

        public void Init(Vals_LegendProp.legendProp data,bool isShowAll)
        {
            // The can-drop marker appears only in the single-boss view.
            _canDrop.gameObject.SetActive(!isShowAll);
            _bg.sprite = _bgQuality[(int) data._allowQuality];
            _msg.color = _msgQuality[(int) data._allowQuality];
            
            // The tag key is "ui_legendTag_" followed by the prop's _allowType.
            Ex.textSet(_tag,$"[{Ex.local("ui_legendTag_"+data._allowType)}]");
            TextBestFitExtention.MyBestFit(_tag);
            _tag.GetComponent<Outline2>().OutlineColor = _tagQuaOutLineColor[(int) data._allowQuality];
            var des = Vals_LegendProp.Inst.GetRandPropDes(data._id, -1, false, string.Empty, string.Empty);
            Ex.textSet(_msg,des,LangPack.rFontS);
            TextBestFitExtention.MyBestFit(_msg);
        }
    }
}
