/*
 * Shows a popup that previews the rewards of a task. show reuses or clones a hidden template Text,
 * one per reward, under the template's parent, and writes a localized label into each slot. Three
 * reward types show only their description, and equip shows a quality-coloured description with
 * its amount. Every other type shows its name followed by the amount. ui_btnClick runs the
 * callback passed to show and then hides the popup.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using Season;
using Season1;
using UnityEngine;
using UnityEngine.UI;
using static CommonCode.Ex;
using static CommonCode.Ex_GameObject;

namespace JalmeDex
{
    public class UI_Task_PreviewTopAward : MonoBehaviour
    {
        [SerializeField] private Text _slot;

        /// <summary>
        /// Replaced on every show call and run by ui_btnClick before the popup hides.
        /// </summary>
        private System.Action _onClose;
        /// <summary>
        /// Grows to the longest reward list seen and never shrinks. Slot i always shows reward i of
        /// the current list.
        /// </summary>
        private List<Text> _listSlot = new List<Text>();
        public void show(Vals_Task.TaskRewardsCfg[] awardList,System.Action onClose = null)
        {
            gameObject.SetActive(true);
            // The template stays hidden; only its clones are displayed.
            _slot.gameObject.SetActive(false);
            _onClose = onClose;
            // Hide every pooled slot first, so a shorter list than the last one leaves no stale
            // rows showing.
            foreach (var slot in this._listSlot)
                slot.gameObject.SetActive(false);
            for (int i = 0; i < awardList.Length; i++)
            {
                // Clone only when the pool is short. For example, with 2 pooled slots and 3
                // rewards, one clone is made at i = 2.
                if (this._listSlot.Count <= i)
                    this._listSlot.Add(Instantiate(_slot, _slot.transform.parent));
                var slot = this._listSlot[i];
                CommonCode.Ex_GameObject.to(slot.gameObject, true);
                var curAward = awardList[i];
                ItemInfo info = null;
                switch (curAward._rewardType)
                {
                    case Vals_Task.eRewardType.highDropRate:
                    case Vals_Task.eRewardType.offline:
                    case Vals_Task.eRewardType.guideMan:
                        info = Game_CompositeItem.Inst.GetIconInfo(curAward._rewardType.ToString());
                        CommonCode.Ex.textSet(slot, info != null ? CommonCode.Ex.local(info._desc) : null, null);
                        // continue skips the shared name-and-amount label at the end of the loop.
                        continue;
                    case Vals_Task.eRewardType.dungeonShard:
                    case Vals_Task.eRewardType.freeRevive:
                    case Vals_Task.eRewardType.gold:
                    case Vals_Task.eRewardType.coin:
                    case Vals_Task.eRewardType.gem:
                    case Vals_Task.eRewardType.hole:
                        info = Game_CompositeItem.Inst.GetIconInfo(curAward._rewardType.ToString());
                        break;
                    case Vals_Task.eRewardType.potion:
                        var potionData = Vals_Season.Inst.getS1ItemData(curAward._item);
                        info = new ItemInfo() { _icon = potionData?.Icon, _desc = potionData.Desc, _name = potionData.Name };
                        break;
                    case Vals_Task.eRewardType.item:
                        var itemPfb = Game_Item.getPfb(curAward._item);
                        info = new ItemInfo() { _icon = itemPfb?.rIcon, _desc = itemPfb.rDesc, _name = itemPfb.rGameName };
                        break;
                    case Vals_Task.eRewardType.enchant:
                        info = Game_CompositeItem.Inst.GetIconInfo(curAward._item);
                        break;
                    case Vals_Task.eRewardType.equip:
                        // Wraps the localized quality name in a rich-text colour tag. The colour
                        // comes from the dark quality colour table, indexed by the quality enum
                        // value.
                        var qualityText = string.Format("<color=#{0}>{1}", CommonCode.Ex.colorToStr(Vals.Inst._itemQuaColorDark[(int)curAward._eqQuality]), CommonCode.Ex.local(curAward._eqQuality.ToString()) + "</color>");
                        var equipInfo = Game_CompositeItem.Inst.GetIconInfo(curAward._rewardType.ToString());
                        // The localized equip description is a format string that receives the
                        // coloured quality text as {0}.
                        info = new ItemInfo() { _icon = equipInfo._icon, _desc = string.Format(CommonCode.Ex.local(equipInfo._desc), qualityText), _name = equipInfo._name };
                        CommonCode.Ex.textSet(slot, info?._desc + " x " + curAward._rewardAmount, null);
                        continue;
                }
                // Name and amount are joined by "x" with no spaces. When info is null, only "x"
                // plus the amount is left, because a null string concatenates as empty.
                CommonCode.Ex.textSet(slot, (info != null ? CommonCode.Ex.local(info._name) : null) + "x" + curAward._rewardAmount, null);
            }
        }

        public void ui_btnClick()
        {
            _onClose?.Invoke();
            gameObject.SetActive(false);
        }
    }
}
