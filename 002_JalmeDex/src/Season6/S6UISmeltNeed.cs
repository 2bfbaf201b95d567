/*
 * Shows one cost of a craft formula as an icon with a have/need count and records whether it is
 * covered. Show picks the icon, current amount and fit for the need's kind (inventory item, gold
 * or one of four ores) and toggles the fit or not-fit root; S6UISmeltCell reads fit to decide
 * whether making is allowed. OnPointerClick opens the description window that matches the need
 * from the last Show.
 */
using CommonCode;
using JalmeDex;
using Season2;
using UnityEngine;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace Season6
{
    public class S6UISmeltNeed : MonoBehaviour
    {
        public Image iconImg;
        public Text[] countTxts;

        public GameObject fitRoot;
        public GameObject noFitRoot;

        /// <summary>
        /// Size limit passed to SetNativeSize for item and gold icons; ore icons use the call
        /// without a limit.
        /// </summary>
        public Vector2Int maxIconSize = new Vector2Int(100,100);
        S6CraftFormulaNeed _need;

        /// <summary>
        /// Set by Show and false until Show has run.
        /// </summary>
        bool _fit;

        public bool fit => _fit;
        public void Show(S6CraftFormulaNeed need, int makeCount)
        {
            _need = need;
            if (need.type == S6CraftNeedType.Item)
            {
                var itemRef = need.item.loaded;
                var item = itemRef.GetComponent<Game_Item>();
                iconImg.sprite = item.rIcon;
                iconImg.SetNativeSize(maxIconSize);
                var count = Game_SaveLoad.getItemNumInAnyGroup(item.name);
                // The requirement scales with the craft count: count 5 with makeCount 3 needs 15,
                // and holding 12 shows "12/15" and no fit.
                var needCount = need.count * makeCount;
                foreach (var txt in countTxts)
                {
                    txt.text = count.ToString() + "/" + needCount.ToString();
                }

                _fit = count >= needCount;
            }
            else if (need.type == S6CraftNeedType.Gold)
            {
                var item = Game_CompositeItem.Inst.rGoldInfo;
                iconImg.sprite = item._icon;
                iconImg.SetNativeSize(maxIconSize);

                // The gold icon is shrunk to 60% of its fitted size, so 100×100 becomes 60×60.
                var iconRect = iconImg.transform as RectTransform;
                var size = iconRect.sizeDelta;
                size.x *= 0.6f;
                size.y *= 0.6f;
                iconRect.sizeDelta = size;

                var count = Game_SaveLoad.rwGold;
                var needCount = need.count * makeCount;
                foreach (var txt in countTxts)
                {
                    // Current gold goes through toKMBStr from CommonCode.Ex, per the alias above,
                    // while the required amount is shown in full.
                    txt.text = Ex.toKMBStr(count) + "/" + needCount.ToString();
                }

                _fit = count >= needCount;
            }
            else
            {
                // Ore1 to Ore3 map to indices 0 to 2, and any other type falls to 3; the index
                // selects both the icon and the stored ore count.
                var type = 0;
                if (need.type == S6CraftNeedType.Ore1)
                {
                    type = 0;
                }
                else if (need.type == S6CraftNeedType.Ore2)
                {
                    type = 1;
                }
                else if (need.type == S6CraftNeedType.Ore3)
                {
                    type = 2;
                }
                else
                {
                    type = 3;
                }
                iconImg.sprite = SingletonConfig<S6ResConfig>.instance.oreIcons[type];
                iconImg.SetNativeSize();
                var count = S6Data.Data.GetOreCount(type);
                var needCount = need.count * makeCount;
                foreach (var txt in countTxts)
                {
                    txt.text = count.ToString() + "/" + needCount.ToString();
                }

                _fit = count >= needCount;
            }

            fitRoot.SetActive(_fit);
            noFitRoot.SetActive(!_fit);
        }

        /// <summary>
        /// Acts on the need stored by the last Show, so Show must have been called at least once.
        /// </summary>
        public void OnPointerClick()
        {
            if (_need.type == S6CraftNeedType.Item)
            {
                S6OreDesShowCanvas.HideIfNotNull();
                var itemRef = _need.item.loaded;
                var item = itemRef.GetComponent<Game_Item>();
                var type = item.rType;
                Game_ExFunc.closeAllDesc();
                string itemName;
                // Equipment is described through a name generated with normal quality, the same
                // way as in S6UISmeltCell.ShowMakeItemDes.
                if (item.rType == eItemType.equip)
                {
                    itemName = Game_ItemEquip.genNewEquip(item.name, 1, eItemQuality.normal, "none", null, null, false);
                }
                else
                {
                    itemName = item.name;
                }
                Game_ExFunc.popItemDesc(itemName, "handbook_lock", null, true);
            }
            else if(_need.type == S6CraftNeedType.Gold)
            {
                Game_ExFunc.closeAllDesc();

                S6OreDesShowCanvas.HideIfNotNull();
                var itemInfo = Game_CompositeItem.Inst.rGoldInfo;
                Ui_Desc_ItemRune.ShowDesc(itemInfo._icon, itemInfo._name, itemInfo._desc);
            }
            else
            {
                //显示矿石页面

                Game_ExFunc.closeAllDesc();

                // The ore popup takes its index from the need's GetOreIndex, not from the type
                // mapping used in Show.
                var index = _need.GetOreIndex();
                Season2.AComCanvas<S6OreDesShowCanvas>.instance.Show(index);
            }
        }
    }
}
