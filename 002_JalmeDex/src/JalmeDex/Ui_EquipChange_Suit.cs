/*
 * Shows which special suits are active for the equipped items, and a tooltip listing the tiers of
 * one suit. refreshSuits takes a map from suit name to equipped piece count and fills the suit
 * icons in order. It records the same order in activeSuits, so suitPointDown can use an icon index
 * to find the suit name. suitPointDown places the tooltip over the pressed icon, lays out one text
 * per tier and sizes the content to fit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace JalmeDex
{
    public class Ui_EquipChange_Suit : MonoBehaviour
    {
        [SerializeField]
        private Image[] _img_Suits;
        [SerializeField]
        private Image[] _img_infos;
        [SerializeField]
        private suitInfoColors _color_active;
        [SerializeField]
        private suitInfoColors _color_lock;
        [SerializeField]
        private GameObject _info;
        [SerializeField]
        private Text[] _text_desc;
        [SerializeField]
        private RectTransform _rect_content;
        [SerializeField]
        private float _height = 50;
        /// <summary>
        /// Holds the caller's dictionary itself, not a copy; suitPointDown reads the equipped count
        /// from it.
        /// </summary>
        private Dictionary<string,int> spSuits = new Dictionary<string,int>();//已装备的特殊套装
        /// <summary>
        /// Index i here matches _img_Suits[i], the icon shown for that suit.
        /// </summary>
        private List<string> activeSuits = new List<string>();//满足条件的套装名

        private void Start()
        {
            _info.to(false);
        }

        public void refreshSuits(Dictionary<string,int> suits)
        {
            spSuits = suits;
            activeSuits.Clear();
            int index = 0;

            //刷新已激活和未激活套装
            foreach (var item in spSuits.Keys)
            {
                //至少装备两件特殊套装
                if (spSuits[item]>=2)
                {
                    var laidFiles = Vals.Inst._suitCfgs.getSuitCfg(item);
                    if (laidFiles!=null)
                    {
                        //套装规则是否激活
                        Data_SpSuitProp[] SpSuitProp = laidFiles._data_SpSuitProps;
                        // A suit is active once its count reaches the first tier's requirement;
                        // for example, 3 pieces against a first tier needing 2.
                        if (SpSuitProp.Length>0 && SpSuitProp[0]._needs <= spSuits[item])
                        {
                            activeSuits.Add(item);
                            _img_Suits[index].gameObject.to(true);
                            _img_Suits[index].sprite = laidFiles._icon;
                            index++;
                        }
                    }
                }
            }

            // Hides the icons left after the active suits; 2 active suits with 4 icons hide icons
            // 2 and 3.
            for (; index < _img_Suits.Length; index++)
            {
                _img_Suits[index].gameObject.to(false);
            }
        }
        
        public void suitPointDown(int id)
        {
            _info.to(true);

            _info.transform.localPosition = _img_Suits[id].transform.localPosition;

            var itemName = activeSuits[id];

            // Without a config the array stays empty, so every description text is hidden and the
            // content height stays _height.
            Data_SpSuitProp[] cfg = new Data_SpSuitProp[0];
            var cfgPair = Vals.Inst._suitCfgs.getSuitCfg(itemName);
            if (cfgPair != null)
            {
                cfg = cfgPair._data_SpSuitProps;
            }

            // Running vertical offset that starts one gap below the top and grows by each text's
            // height plus a gap.
            float pos = _height;

            //先设置text大小（所有），再通过text的位置调节_rect_content的大小
            for (int i = 0; i < _text_desc.Length; i++)
            {
                if (i < cfg.Length)
                {
                    _text_desc[i].gameObject.to(true);
                    _text_desc[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(_text_desc[i].GetComponent<RectTransform>().anchoredPosition.x, -pos);
                    _text_desc[i].textSet(Vals.Inst._suitCfgs.getSuitDesc(cfg[i], spSuits[itemName]), LangPack.rFontS);

                    var ico = _text_desc[i].GetComponentInChildren<Image>();

                    ico.sprite = _img_Suits[id].sprite;
                    ico.SetNativeSize();

                    // Tiers whose requirement exceeds the equipped count use the locked colours.
                    if (spSuits[itemName] < cfg[i]._needs)
                    {
                        _text_desc[i].color = _color_lock.desc;
                        ico.color = _color_lock.icon;
                    }
                    else
                    {
                        _text_desc[i].color = _color_active.desc;
                        ico.color = _color_active.icon;
                    }

                    // With _height 50 and texts 30 and 40 high, the texts sit at -50 and -130 and
                    // the content ends 220 high.
                    pos += (_text_desc[i].preferredHeight + _height);
                }
                else
                {
                    _text_desc[i].gameObject.to(false);
                }
            }
            
            _rect_content.sizeDelta = new Vector2(_rect_content.sizeDelta.x, pos);
        }

        public void suitPointUp(int id)
        {
            _info.to(false);
        }
    }

    /// <summary>
    /// Icon and description colour pair used for either active or locked suit tiers.
    /// </summary>
    [System.Serializable]
    public class suitInfoColors
    {
        public Color icon;
        public Color desc;
    }
}
