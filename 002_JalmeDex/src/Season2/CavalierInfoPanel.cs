/*
 * Fills one cavalier's info card: alias, optional description, six property bars, a localized
 * creation-date line and the level text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Season2{
    public class CavalierInfoPanel:MonoBehaviour{

        public Text aliasTxt;
        public Text lvTxt;
        public Text desTxt;
        public Text timeTxt;

        CavalierPropertyBar[] _pBars;

        /// <summary>
        /// Cached on first access, so bars added to the hierarchy later are not picked up; six must
        /// be present for the loop below.
        /// </summary>
        CavalierPropertyBar[] pBars{
            get{
                if(_pBars==null){
                    _pBars=GetComponentsInChildren<CavalierPropertyBar>();
                }
                return _pBars;
            }
        }

        public void Show(CavalierEntity cavalier){
            float maxBarValue=SingletonConfig<Season2Config>.instance.data.cavalierSet.propertyBarMaxValue;
            if(cavalier.special){
                aliasTxt.text=cavalier.GetLocalName("");
            }else{
                // Normal cavalier aliases are split onto two lines here, unlike the single-line
                // form in the cage view.
                aliasTxt.text=cavalier.nameSet.GetPrefixAlias()+"\n"+cavalier.nameSet.GetSuffixAlias();
            }
            
            if(desTxt!=null){
                string des=cavalier.GetLocalDescription();
                desTxt.text=des;
            }

            for(int i=0;i<6;i++){
                CavalierPropertyType type=((CavalierPropertyType)i);
                string label=CommonCode.Ex.local(CavalierPropertyTypeUtil.GetLocalKey(type));
                pBars[i].Show(label,cavalier.property.GetValue(type),maxBarValue);
            }

            // The localized template carries a ${time} placeholder, which is replaced by the
            // parsed creation time formatted as yyyy/MM/dd.
            string time=CommonCode.Ex.local("s2_ghost_saveTime");
            var time0=DateUtil.ParseDateTimeOrNow(cavalier.createTime);
            string yearMonthDay=time0.ToString("yyyy/MM/dd");
            time=time.Replace("${time}",yearMonthDay);
            timeTxt.text=time;
            
            lvTxt.text="LV"+cavalier.lv.ToString();
        }
    }
}
