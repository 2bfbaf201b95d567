/*
 * Fills one description line from the high gift of the root panel's current offer. When enabled,
 * it finds the first gold or gem reward and formats its amount and localised type name into a
 * localised template. The object's own name chooses the template: "iap1001" uses one key, and any
 * other name uses another. If no gold or gem entry exists, the text is left unchanged.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Shop_SuitSkinIapPanel_GiftExInfo : MonoBehaviour
    {
        [SerializeField] Ui_Shop_SuitSkinIapPanel _root = default;
        [SerializeField] Text textDesc1 = default;

        private void OnEnable()
        {
            // There is no data to read before the root panel's Show has run.
            if (_root.rSuitSkinIapData == null)
                return;
            
            if (gameObject.name == "iap1001")
            {  
                //iap1001礼盒特殊处理
                var gifts = _root.rSuitSkinIapData._highGift._exItem;
                for (int i = 0; i < gifts.Length; i++)
                {
                    if (gifts[i].rwType == Game_CompositeItem.eCompositeItem.gold ||
                        gifts[i].rwType == Game_CompositeItem.eCompositeItem.gem)
                    {
                        // The first format argument is the amount and the second is the localised
                        // name of the reward type, and the search stops at the first match.
                        textDesc1.textSet(string.Format(Ex.local("ui_newYearWelfare"), gifts[i].num, Ex.local(gifts[i].rwType.ToString())));
                        textDesc1.MyBestFit();
                        return;
                    }
                }
                return;
            }

            {
                //普通皮肤礼盒
                var gifts = _root.rSuitSkinIapData._highGift._exItem;
                for (int i = 0; i < gifts.Length; i++)
                {
                    if (gifts[i].rwType == Game_CompositeItem.eCompositeItem.gold ||
                        gifts[i].rwType == Game_CompositeItem.eCompositeItem.gem)
                    {
                        textDesc1.textSet(string.Format(Ex.local("ui_skinIapDesc1002_3"), gifts[i].num, Ex.local(gifts[i].rwType.ToString())));
                        textDesc1.MyBestFit();
                        return;
                    }
                }
            }
        }
    }
}
