/*
 * Keeps one of several item-group panels in a backpack UI active and forwards list operations to
 * it. A tab click or ChangeToGroup sets the current index, shows only the matching panel, and
 * fires the group-change callback given to init. refreshBtns then sets each tab button's state
 * from that index and the forge globals. Unlock requests pass the current panel's group to the
 * second callback.
 */
using System;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class UI_Backpack_GroupManager : MonoBehaviour
    {
        /// <summary>
        /// Panels and buttons are matched by index: entry i stands for ItemGroup value i + 1, so
        /// both arrays must follow the enum order.
        /// </summary>
        [SerializeField] UI_ItemGroup_Base[] _ItemGroups;
        [SerializeField] ui_tool_groupChange[] _btns;

        Action _onGroupChange;
        Action<ItemGroup> _onSlotUnlock;

        public void init(Action onGroupChange,Action<ItemGroup> onSlotUnlock)
        {
            _onGroupChange = onGroupChange;
            _onSlotUnlock = onSlotUnlock;
        }

        int curGroupID = 0;
        /// <summary>
        /// Every property and forwarding method below reads through this index, so they all follow
        /// the last group switch.
        /// </summary>
        public UI_ItemGroup_Base _rCurGroupUI => _ItemGroups[curGroupID] ;
        public ScrollRect _rCurScrollRect => _rCurGroupUI._scrollRect ;
        public RectTransform _rContent => _rCurGroupUI._content ;

        public void OnGroupBtnClick(int groupID)
        {
            //切换道具组
            CommonCode.Ex.log($"开背包：{(ItemGroup)(groupID+1)}");
            // Re-selecting the current group changes nothing and fires no callback. Since the
            // index starts at 0, switching to group value 1 before any other switch is a no-op.
            if(groupID != curGroupID)
            {
                curGroupID = groupID ;
                foreach (var groupUI in _ItemGroups)
                {
                    groupUI.gameObject.SetActive(groupUI == _rCurGroupUI);
                }

                _onGroupChange?.Invoke();

            }
        }

        /// <summary>
        /// 强行切换到指定UI
        /// </summary>
        public void ChangeToGroup(ItemGroup group)
        {
            // Turns an enum value into a panel index, e.g. group value 2 gives index 1.
            int groupID = ((int)group ) -1 ;
            OnGroupBtnClick(groupID);
        }

        public void refresh()
        {
            refreshBtns();
        }

        void refreshBtns()
        {
            var isForge = Game_ExFunc.rwStayUi == "forge" ||  Game_ExFunc.rwStayUi == "legendPropForge";

            // This only logs the mismatch and leaves the current panel unchanged.
            if(Game_ExFunc.rwForgeStatue == "rune" && _rCurGroupUI.rGroup != ItemGroup.Rune)
            {
                CommonCode.Ex.logError("背包：熔炼符文未切换到符文背包");
            }

            for (int i = 0; i < _btns.Length; i++)
            {
                ItemGroup group = (ItemGroup)(i + 1);
                var rState = 0;
                // The current tab always gets state 0. Other tabs get 1, or 2 for the groups the
                // forge mode excludes.
                if (i == curGroupID)
                {
                    _btns[i].changeToID(0 + rState);
                }
                else if(isForge)
                {
                    // 符文： 装备页面 | 背包不显示 符文、 其他 
                    if (Game_ExFunc.rwForgeStatue == "rune" && group != ItemGroup.Rune )
                    {
                        _btns[i].changeToID(2);
                    }
                    // 装备：  符文页面、 背包不显示装备、 其他页面 全部 不显示 
                    else if (Game_ExFunc.rwForgeStatue == "equip" && (group == ItemGroup.Rune || group == ItemGroup.Other)) 
                    {
                        _btns[i].changeToID(2);
                    }
                    // 符石： 符文页面 背包只显示符石 熔炼页 不显示
                    else if (Game_ExFunc.rwForgeStatue != "equip" && (group == ItemGroup.Smelt || group == ItemGroup.Other)) // 其他
                    {
                        _btns[i].changeToID(2);
                    }
                    else
                    {
                        _btns[i].changeToID(1 + rState);
                    }
                }
                else
                {
                    _btns[i].changeToID(1 + rState);
                }
            }
        }

        public void showAll(int page)
        {
            _rCurGroupUI.showAll(page);

        }

        public void clear()
        {
            _rCurGroupUI.clear();
        }

        public Ui_Backpack_Slot[] rSlots => _rCurGroupUI._slots;

        public void checkSelItemShow()
        {
            _rCurGroupUI.checkSelItemShow();
        }


        public void ui_btnUnlockSlots()
        {
            CommonCode.Ex.log("解锁背包");
            // The current panel's group tells the callback which backpack's slots to unlock.
            _onSlotUnlock?.Invoke(_rCurGroupUI.rGroup);

        }
    } 

}
