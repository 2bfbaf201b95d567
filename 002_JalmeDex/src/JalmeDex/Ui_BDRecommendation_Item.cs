/*
 * Shows one recommended equipment entry and works out whether the player already wears it, holds
 * it in the backpack, or has neither. Init looks the item id up in the equipped slots first and
 * then in the backpack's equip group, caches the matching saved item string, and sets the UI state
 * to "equiped", "equip" or "acquire". ClickBtn then either equips the backpack copy through
 * BtnEquip or opens the handbook page that drops the item. ShowEquipDesc opens a description popup
 * for the saved copy, or for a generated sample when the player has none. Both BtnEquip and the
 * handbook's close callback re-run Init, so the shown state follows what the player now owns.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    
    public class Ui_BDRecommendation_Item : MonoBehaviour
    {
        [SerializeField] private Text _textName;

        [SerializeField] private Image _icon;

        [SerializeField] private Text _textEquipType;

        [SerializeField] private CustomUiState _uiState;

        /// <summary>
        /// Indexed by the integer value of the equip's rEquipType, so the order must follow that
        /// enum; it has seven entries, and a value of 7 or more would throw an index exception.
        /// </summary>
        private string[] _eqTypeNmae = new[]
            { "ui_equip_slotHandOne", "ui_equip_slotHandOther", "ui_equip_slotBody", "ui_equip_slotHead", "ui_equip_slotFeet", "ui_equip_slotMisc", "ui_equip_slotHandOne" };
        private string _itemId;
        private Game_ItemEquip _equipItem;

        private bool _isHas;

        private string _backItem;
        private bool _isEquiped;
        private string _curEquipedItem;
        private GameObject _descView;

        /// <summary>
        /// The description popup created by ShowEquipDesc is a separate object, so it is destroyed
        /// together with this entry.
        /// </summary>
        void OnDestroy()
        {
            if (_descView == null)
                return;
            Ex_GameObject.safeDestory(_descView);
        }

        public void Init(string itemId)
        {
            var equip = Game_Item.getPfb(itemId) as Game_ItemEquip;
            // Hides the entry when the id does not resolve to an equipment prefab, and returns
            // before any fields are reset, so they keep their earlier values.
            if (equip == null)
            {
                gameObject.SetActive(false);
                return;
            }
            _icon.sprite = equip.rIcon;
            Ex.textSetLocal(_textName, equip.rGameName, LangPack.rFontL);
            this._textName.MyBestFit();
            Ex.textSetLocal(_textEquipType, _eqTypeNmae[(int) equip.rEquipType]);
            this._textEquipType.MyBestFit();
            _isHas = false;
            _backItem = "";
            _itemId = itemId;
            _equipItem = equip;
            var equipedItems = Game_SaveLoad.rEquips;
            _isEquiped = false;
            
            // An equipped slot matches when the first field of its saved item data equals the
            // recommended id; the whole saved string is kept so the popup shows that exact copy.
            foreach (string it in equipedItems)
            {
                if (Ex.isNull(it))
                    continue;
                var eData = it.toItemData();
                var eEquip = Game_Item.getPfb(eData[0]) as Game_ItemEquip;
                if (eEquip == null)
                    continue;
                if (eData[0] == itemId)
                {
                    _isEquiped = true;
                    _curEquipedItem = it;
                    break;
                }
            }

            // The states are checked in a fixed order: equipped, then owned, then acquire. When
            // the item is equipped, _isHas stays false, so ClickBtn opens the handbook rather than
            // equipping.
            if (_isEquiped)
            {
                _uiState.Change("equiped");
                return;
            }
            // Searches only the backpack's Equip group; the first copy found becomes _backItem,
            // which BtnEquip moves into the slot.
            var itemArr = Game_SaveLoad.getGroupItems(ItemGroup.Equip,null);
            foreach (var it in itemArr)
            {
                if (Ex.isNull(it))
                    continue;
                var eData = it.toItemData();
                var eEquip = Game_Item.getPfb(eData[0]) as Game_ItemEquip;
                if (eEquip == null)
                    continue;
                if (eData[0] == itemId)
                {
                    _isHas = true;
                    _backItem = it;
                    break;
                }
            }

            if (_isHas)
            {
                _uiState.Change("equip");
                return;
            }
            _uiState.Change("acquire");
        }

        public void ShowEquipDesc()
        {
            if (_isEquiped)
            {

                _descView = Game_ExFunc.popItemDesc(_curEquipedItem, "shop").gameObject;
                return;
            }

            if (_isHas)
            {
                _descView = Game_ExFunc.popItemDesc(_backItem, "shop").gameObject;
                return;
            }
           
            // When the player owns no copy, a fresh equip is built from the id using the level and
            // quality from the recommendation demo data, so the popup can still show stats.
            var newItem =  Game_ItemEquip.genNewEquip(_itemId,Vals_BDRecommendation.Inst.rDemoData._equipLv,(eItemQuality)Vals_BDRecommendation.Inst.rDemoData._equipQuality);
            _descView = Game_ExFunc.popItemDesc(newItem, "shop").gameObject;

        }

        public void ClickBtn()
        {
            if (_isHas)
            {
                BtnEquip();
                return;
            }
            BtnShowHandBook();
        }
        public void BtnEquip()
        {
       
            // Backpack counts change first and the slot array is written afterwards; each branch
            // moves _backItem out of the backpack and puts whatever it displaces back in.
            if (_isHas && Ex.isNotNull(_backItem))
            {
                var equips = Game_SaveLoad.rEquips;
                int idx = (int) _equipItem.rEquipType;
                // A two-handed item always occupies slot index 0, and it is written into both hand
                // slots.
                if (_equipItem.rEquipType == eItemEquipType.hand_two)
                {
                    idx = 0;

                    var hand1 = equips[0] as string;
                    var hand2 = equips[1] as string;

                    // The same string in both hand slots means a two-handed item is worn; it
                    // returns to the backpack once, so a full backpack never blocks this swap.
                    if (hand1 != null && hand1 == hand2)
                    {
                        Game_SaveLoad.addItem(_backItem, -1);
                        Game_SaveLoad.addItem(hand1, 1);
                    }
                    else
                    {
                        // Two different one-hand items come back while one item leaves. For
                        // example, with A and B in hand and C equipped, the backpack ends up one
                        // item fuller, so the swap is refused when the Equip group is already
                        // full.
                        if (hand1 != null && hand2 != null && Bp_dataHelper.IsBackPackFull(ItemGroup.Equip))
                        {
                            Ex.showTip(Ex.local("packFull"), Color.yellow);
                            return;
                        }

                        Game_SaveLoad.addItem(_backItem, -1);
                        //把两个返回背包去
                        if (hand1 != null)
                            Game_SaveLoad.addItem(hand1, 1);
                        if (hand2 != null)
                            Game_SaveLoad.addItem(hand2, 1);

                    }

                    equips[0] = _backItem;
                    equips[1] = _backItem;
                }
                else if (_equipItem.rEquipType == eItemEquipType.hand_one || _equipItem.rEquipType == eItemEquipType.hand_other)
                {
                    //首先要理解一只手的操作
                    var hand1 = equips[0] as string;
                    var hand2 = equips[1] as string;
                    // Equipping a one-hand item over a two-handed one returns the two-handed item
                    // and clears both slots, so the other hand ends up empty.
                    if (hand1 != null && hand1 == hand2)
                    {
                        //双持的情况，将当前武器替换先装备进去，将预装备的东西放回背包，装备栏清空
                        Game_SaveLoad.addItem(_backItem, -1);
                        Game_SaveLoad.addItem(hand1, 1);
                        //清空
                        equips[0] = null;
                        equips[1] = null;
                    }
                    else
                    {
                        //非双持的情况，将当前武器返回背包，预装备的东西装备进去
                        Game_SaveLoad.addItem(_backItem, -1);
                        // A one-hand swap moves one item out and one item in, so no backpack-full
                        // check is needed here.
                        if (equips[idx] != null)
                            Game_SaveLoad.addItem(equips[idx] as string, 1);
                    }

                    //装备覆盖
                    equips[idx] = _backItem;
                }
                else
                {
                    Game_SaveLoad.addItem(_backItem, -1);
                    //把当前的装备返回背包
                    if (equips[idx] != null)
                        Game_SaveLoad.addItem(equips[idx] as string, 1);
                    //装备预选装备
                    equips[idx] = _backItem;
                }

                // Pushes the new slot contents to the player object. Init then runs again and
                // finds the item in the equipped slots, which switches the state to "equiped".
                Glb<Game_Level>.Inst.rPlayer.setEquip(idx, _backItem);
                Init(_itemId);
                Ex.showTip(Ex.local("hint_bdRecommendation_equiped"),Color.green);
                 // The backpack and equip-change panels are refreshed only if they currently
                 // exist.
                 if (Glb<Ui_Backpack>.hasInst)
                     Glb<Ui_Backpack>.Inst.refresh(true);
                 if (Glb<Ui_EquipChange>.hasInst)
                     Glb<Ui_EquipChange>.Inst.refresh();
            }
        }

        /// <summary>
        /// Scans every handbook type, tab and detail entry in order, and the first loot that yields
        /// this equip wins; the find flag breaks out of all four loops.
        /// </summary>
        public void BtnShowHandBook()
        {
            int tabIndex = -1;
            int xIndex = -1;
            bool find = false;

            HandbookType handbookType = HandbookType.Main;
            foreach (HandbookType type in Enum.GetValues(typeof(HandbookType)))
            {
                if (find)
                    break;
                var cfg = Vals.Inst.getHandbookCfg(type);
                var groups = cfg._handbookGroups;
                for (int ti = 0; ti < groups.Length; ti++)
                {
                    if (find)
                        break;
                    var tab = groups[ti];
                    for (int di = 0; di < tab._handbookCfgs.Length; di++)
                    {
                        if (find)
                            break;
                        var detail = tab._handbookCfgs[di];
                        HandbookItems item = cfg.getHandbookItem(ti, di);
                        // Random-shop entries list their items directly, while the other types
                        // resolve their equipment loot table from the detail's _loot key.
                        var loots = type == HandbookType.RandShop
                            ? new List<RefGameObject>(item._itemList)
                            : Vals.Inst.getEquipLoots(detail._loot);
                        if (loots != null)
                        {
                            foreach (var it in loots)
                            {
                                var load = it.loaded;
                                var gameItem = load.GetComponent<Game_Item>();
                                //书的话需要判断书里面的物品
                                if (gameItem.rType == eItemType.book)
                                {
                                    var itemBook = gameItem as Game_ItemBook;
                                    if (_equipItem.name != itemBook.rGenItem._itemId)
                                        continue;
                                    tabIndex = ti;
                                    xIndex = di;
                                    find = true;
                                    handbookType = type;
                                    break;
                                }
                                // For items that are not books, the match is on the prefab object
                                // name, not on the item id.
                                if (_equipItem.name == gameItem.name)
                                {
                                    tabIndex = ti;
                                    xIndex = di;
                                    find = true;
                                    handbookType = type;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // When nothing matches, tabIndex and xIndex stay -1 and the type stays Main, and the
            // handbook is still opened with those values.
            Glb<Ui_BDRecommendation>.Inst.gameObject.SetActive(false);
            var hand = Vals.Inst._ui_refs._uiHandbook.loaded;
            Glb.glbInst(hand);
            // When the handbook closes, ownership may have changed, so the state is rebuilt before
            // the recommendation panel is shown again.
            Glb<Ui_HandBook>.Inst.showHandnook(handbookType, tabIndex,xIndex, ()=>
            {
                Init(_itemId);
                Glb<Ui_BDRecommendation>.Inst.gameObject.SetActive(true);
            });
        }

    }
}
