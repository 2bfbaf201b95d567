/*
 * Fills one reward slot of a task row: it shows the reward amount and resolves an ItemInfo (icon,
 * name, description), then shows that info in a popup on click. Init picks the lookup by reward
 * type: the composite icon table keyed by the type name, season item data, the item prefab (runes
 * use a per-level description), or the composite table keyed by the item. The result stays in
 * _selfInfo for btn_clickShow.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_TaskAwardItem : MonoBehaviour
    {
        [SerializeField]
        private Text _textNum;
        [SerializeField]
        private Image _icon;
        /// <summary>
        /// Icon, name and description resolved by Init; it stays null for reward types the switch
        /// does not handle, so the icon is cleared and the popup gets null texts.
        /// </summary>
        private ItemInfo _selfInfo;
        public void Init(Vals_Task.TaskRewardsCfg cfg)
        {
            // Default label is the amount in abbreviated form; the three time-based cases below
            // overwrite it.
            _textNum.textSet(((int)cfg._rewardAmount).toKMBStr());
            _textNum.MyBestFit();
            switch (cfg._rewardType)
            {
                case Vals_Task.eRewardType.highDropRate:
                case Vals_Task.eRewardType.offline:
                case Vals_Task.eRewardType.guideMan:
                    _selfInfo = Game_CompositeItem.Inst.GetIconInfo(cfg._rewardType.ToString());
                    // These amounts are divided by 60 as whole numbers, e.g. 150 shows as 2.
                    _textNum.textSet(string.Format("{0}", (int)cfg._rewardAmount / 60));
                    break;
                case Vals_Task.eRewardType.dungeonShard:
                case Vals_Task.eRewardType.freeRevive:
                case Vals_Task.eRewardType.gold:
                case Vals_Task.eRewardType.coin:
                case Vals_Task.eRewardType.gem:
                case Vals_Task.eRewardType.equip:
                case Vals_Task.eRewardType.hole:
                    _selfInfo = Game_CompositeItem.Inst.GetIconInfo(cfg._rewardType.ToString());
                    break;
                case Vals_Task.eRewardType.potion:
                    var potionData = Vals_Season.Inst.getS1ItemData(cfg._item);
                    _selfInfo = new ItemInfo()
                    {
                        _icon = potionData?.Icon,
                        _desc = potionData.Desc,
                        _name = potionData.Name
                    };
                    break;
                case Vals_Task.eRewardType.item:
                    var itemData = Game_Item.getPfb(cfg._item);
                    // Runes carry one description per level; _itemLv is 1-based, so level 1 reads
                    // rLvDesc[0].
                    if (itemData is Game_ItemRune runeData)
                    {
                        _selfInfo = new ItemInfo()
                        {
                            _icon = runeData?.rIcon,
                            _desc = runeData.rLvDesc[cfg._itemLv - 1],
                            _name = itemData.rGameName
                        };
                    }
                    else
                    {
                        _selfInfo = new ItemInfo()
                        {
                            _icon = itemData?.rIcon,
                            _desc = itemData.rDesc,
                            _name = itemData.rGameName
                        };
                    }
                    break;
                case Vals_Task.eRewardType.enchant:
                    // Enchant rewards look up the icon by the item key rather than by the reward
                    // type name.
                    _selfInfo = Game_CompositeItem.Inst.GetIconInfo(cfg._item);
                    break;
                default:
                    break;
            }
            _icon.sprite = _selfInfo?._icon;
        }

        public void btn_clickShow()
        {
            // Passes the sprite currently shown rather than _selfInfo._icon.
            Ui_Desc_ItemRune.ShowDesc(_icon.sprite, _selfInfo?._name, _selfInfo?._desc);
        }
    }
}
