/*
 * Fills a description panel for one cavalier. ShowOneView picks the special or regular icon and
 * material, switches on the matching show effect, sets a "Lv title" line and fills one bar per
 * _info entry from the entity's properties, then shows the panel. ui_btnClose only hides the
 * panel.
 */
using CommonCode;
using Season2;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Desc_Ghost : Ui_Generic_ex
    {
        [SerializeField]
        private Image _showGhostIcon;
        [SerializeField]
        private Material _material;
        [SerializeField]
        private Material _specialMaterial;
        [SerializeField]
        private GameObject _fxShowGhost;
        [SerializeField]
        private GameObject _fxShowGhostSpecial;
        [SerializeField]
        private GhostDataDesc_Info[] _info;
        [SerializeField]
        private Text _title;

        public void ShowOneView(CavalierEntity entity)
        {
            if (entity.special)
            {
                var cfg = SingletonConfig<Season2Config>.instance.GetSpecialDesignByName(entity.name);
                _showGhostIcon.sprite = cfg.icon;
                _showGhostIcon.material = _specialMaterial;
            }
            else
            {
                _showGhostIcon.sprite = SingletonConfig<Season2Config>.instance.GetGhostIcon(entity.iconIndex, entity.nameSet.mainP);
                _showGhostIcon.material = _material;
            }
            _fxShowGhost.SetActive(!entity.special);
            _fxShowGhostSpecial.SetActive(entity.special);
            _showGhostIcon.SetNativeSize();
            CommonCode.Ex.textSet(_title, string.Format("Lv{0} {1}", entity.nameSet.lv, entity.GetLocalName()), null);
            _title.MyBestFit();
            for (int i = 0; i < _info.Length; i++)
            {
                // The _info index doubles as the CavalierPropertyType value, so the array order
                // must follow that enum.
                int value = entity.property.GetValue((CavalierPropertyType)i);
                int maxValue = entity.GetMaxPropertyValue();
                CommonCode.Ex.textSetLocal(_info[i].propertyType, CavalierPropertyTypeUtil.GetLocalKey((CavalierPropertyType)i), null);
                CommonCode.Ex.textSet(_info[i].value, value.ToString(), null);
                // A value above the maximum is capped at 1, so the bar never overfills.
                float ratio = CommonCode.Ex.min(value / (float)maxValue, 1);
                _info[i].bar.fillAmount = ratio;

                var rt = _info[i].value.rectTransform;
                var aPos = rt.anchoredPosition;
                float maxWidth = (_info[i].bar.transform as RectTransform).sizeDelta.x;
                // The value label follows the bar's end, 40 units back, and is kept between 20 and
                // the bar width minus 70. With a width of 300, a ratio of 0.5 gives 110, 0.05
                // gives 20 and 1 gives 230.
                aPos.x = maxWidth * ratio - 40;
                const float limtMin = 20;
                float limtMax = maxWidth - 70;
                if (aPos.x < limtMin) aPos.x = limtMin;
                else if (aPos.x > limtMax) aPos.x = limtMax;
                rt.anchoredPosition = aPos;

                var textShadow = _info[i].value.GetComponent<Shadow>();
                if (textShadow != null)
                {
                    // A zero value loses its shadow and outline.
                    textShadow.enabled = value != 0;
                }
                var textOutLine = _info[i].value.GetComponent<CustomOutline>();
                if (textOutLine != null)
                {
                    textOutLine.enabled = value != 0;
                }
            }

            gameObject.SetActive(true);
        }

        public void ui_btnClose()
        {
            gameObject.SetActive(false);
        }



    }
}
