/*
 * Routes UI clicks and drag-and-drop between the inventory panels (backpack, equipment frame,
 * forge, item description, item book, warehouse and legend-prop forge) to static handlers, and
 * pushes replaced item strings out to every place that holds them. onClick and onDrop build their
 * Hashtables on first use, key them by the concrete component type name (one name for clicks,
 * "Drag_Drop" for drops), and call the registered handler; a type or pair with no entry does
 * nothing. Most handlers check the drag state and slot contents, change the save through
 * Game_SaveLoad, write into the array returned by Game_SaveLoad.rEquips, refresh the affected
 * panels, play a sound, update the player's worn equipment and report a count to Vals_Task.
 * glb_updateItem and updateRuneOnEquip are entry points for when an item or rune string changes.
 * They carry the new string into the forge, the legend-prop forge, the saved equipment groups and
 * the player.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using CommonCode;

namespace JalmeDex
{
    /// <summary>
    /// Every member is static, and both dispatch tables stay in place once built, so the handler
    /// registrations are fixed for as long as the class is loaded.
    /// </summary>
    public static class UiEvt
    {
        /// <summary>
        /// 装备系统 => 所有新旧道具的状态更新入口
        /// </summary>
        /// <param name="oldItemStr">旧的道具</param>
        /// <param name="newItemStr">新的道具</param>
        /// <param name="refreshSkin">是否更新Player外观</param>
        public static void glb_updateItem(string oldItemStr, string newItemStr, bool refreshSkin = false)
        {
            // 万能-检测道具是否装备中
            int equipSlotID = Game_SaveLoad.isEquiped(oldItemStr);

            // 万能-更新锻造界面的道具
            if (Glb<Ui_Forge>.hasInst && Glb<Ui_Forge>.Inst.isMatItem(oldItemStr))
            {
                // equipSlotID was taken from the old string before this swap, so the player update
                // below can still find the worn slot after the forge has moved to the new string.
                Glb<Ui_Forge>.Inst.updateForgeAndMat(oldItemStr, newItemStr);
            }

            // 更新装备角色身上的装备
            if (equipSlotID != -1)
            {
                // isEquiped returns -1 for an item that is not worn; any other value is reused as
                // the player's equip slot, and refreshSkin decides whether the appearance is
                // rebuilt.
                Glb<Game_Level>.Inst.rPlayer.setEquip(equipSlotID, newItemStr, refreshSkin, -1);
            }
            // When the legend-prop forge has the old item in its smelt, its equip slot is emptied
            // by passing null rather than switched to the new string.
            if (Glb<Ui_LegendPropForge>.hasInst && Glb<Ui_LegendPropForge>.Inst.isInSmelt(oldItemStr))
            {
                Glb<Ui_LegendPropForge>.Inst.SetEquipSlotData(null);
            }
        }

        /// <summary>
        /// 装备系统 => 组装在装备身上的符文的状态更新入口
        /// </summary>
        public static bool updateRuneOnEquip(string oldRuneStr, string newRuneStr)
        {
            // 万能-检测道具是否组中
            int equipSlotID = Game_SaveLoad.FindRuneInGroupEquipID(oldRuneStr);

            // isAttached is true when isRuneAttached gives anything other than -1. It is read
            // before the save is rewritten and only decides, at the end, whether the player is
            // re-equipped.
            bool isAttached = !(Game_SaveLoad.isRuneAttached(oldRuneStr) == -1);

            // A rune found in no equipment group returns false at once, and nothing in the save or
            // on the player changes.
            if (equipSlotID == -1)
            {
                return false;
            }

            // 获取背包内的装备信息
            object[] backupEquips = Game_SaveLoad.rwEquipsGroup(equipSlotID);

            // 检测背包内的装备组内的装备列表(只替换其中的一个组)
            int idx = Game_SaveLoad.isGroupRuneAttached(backupEquips, oldRuneStr);
            // idx is the position, inside this group's array, of the equipment whose save lists
            // the rune; it indexes backupEquips directly.
            string oldEquipStr = backupEquips[idx] as string;

            // 修改背包组的所有的物品的字段
            Game_ItemEquip_Save equipSave = Game_ItemEquip_Save.loadStr(oldEquipStr.toItemData()[1]);
            // The loop replaces only the first socket whose string equals the old rune, and break
            // stops there, so other sockets holding the same rune keep the old string.
            for (int i = 0; i < equipSave._rune.Length; i++)
            {
                if (oldRuneStr == equipSave._rune[i])
                {
                    equipSave._rune[i] = newRuneStr;
                    break;
                }
            }

            // updateSaveData rebuilds the whole item string around the edited save, which gives
            // the equipment a new string that differs from oldEquipStr.
            string newEquipStr = Game_ItemEquip.updateSaveData(oldEquipStr, equipSave);

            string[] its = newEquipStr.toItemData();
            // removeCache gets the new save text, and it is skipped when the new string has no
            // second part.
            if (its.Length > 1)
                Game_ItemEquip_Save.removeCache(its[1]);

            // Positions 0 and 1 hold the same string when one item fills both hands. In that case
            // both get the new string so the pair stays identical; for example [A, A] with idx 0
            // becomes [A', A'].
            if (idx == 0)
            {
                string e1 = backupEquips[0] as string;
                string e2 = backupEquips[1] as string;

                if (e1 == e2)
                {
                    backupEquips[0] = newEquipStr;
                    backupEquips[1] = newEquipStr;
                }
                else
                {
                    // The two hand positions differ here, so only position 0 changes; for example
                    // [A, B] with idx 0 becomes [A', B].
                    backupEquips[idx] = newEquipStr;
                }
            }
            else
            {
                // Outside position 0 only the matched entry changes; for example [A, B] with the
                // rune on B (idx 1) becomes [A, B'].
                backupEquips[idx] = newEquipStr;
            }

            // The edited array is written back under the same group id it was read from.
            Game_SaveLoad.SetEquips(backupEquips, equipSlotID);

            if (isAttached)
            {
                // The position inside the group is reused as the player's equip slot, and the skin
                // is not refreshed.
                Glb<Game_Level>.Inst.rPlayer.setEquip(idx, newEquipStr, false, -1);
            }

            // true is returned once the group was found, whether or not the loop above matched a
            // socket.
            return true;
        }

        /// <summary>
        /// Maps a click component's Type.Name to its handler. It is null until onClick first runs
        /// and builds it, and two classes with the same short name in different namespaces would
        /// share one key.
        /// </summary>
        private static System.Collections.Hashtable _funcClick = null;
        /// <summary>
        /// Maps "DragTypeName_DropTypeName" to a drop handler; it is null until onDrop first runs
        /// and builds it.
        /// </summary>
        private static System.Collections.Hashtable _funcDrop = null;

        public static void onClick(GameObject clickObj)
        {
            // The table is built on the first click, so every registration is in place before the
            // first lookup.
            if (_funcClick == null)
                initFuncClick();

            // clickObj must carry an IPointerClickHandler component, because GetType is called on
            // the result directly; the runtime type, not the interface, becomes the lookup key.
            IPointerClickHandler click = clickObj.GetComponent<IPointerClickHandler>();
            Type clickType = click.GetType();

            // The Hashtable indexer returns null for a missing key and the as cast keeps it null,
            // so an unregistered type skips the call.
            Action<IPointerClickHandler> func = getFuncClick(clickType);
            if (func != null)
                func(click);
        }

        private static void addFuncClick(Type clickType, Action<IPointerClickHandler> func)
        {
            // Assigning through the indexer replaces an earlier entry with the same name, where
            // Hashtable.Add would throw.
            _funcClick[clickType.Name] = func;
        }

        private static Action<IPointerClickHandler> getFuncClick(Type clickType)
        {
            return _funcClick[clickType.Name] as Action<IPointerClickHandler>;
        }

        private static void initFuncClick()
        {
            // The capacity of 128 only presizes the table; seven click handlers are registered
            // below.
            _funcClick = new System.Collections.Hashtable(128);
            addFuncClick(typeof(Ui_Backpack_Slot), onClick_backpackSlot);
            addFuncClick(typeof(Ui_EquipChange_Slot), onClick_equipSlot);
            addFuncClick(typeof(Ui_Forge_BaseSlot), onClick_baseSlot);
            addFuncClick(typeof(Ui_Forge_SmeltSlot), onClick_smeltSlot);
            addFuncClick(typeof(Ui_Perks_CategoryItem), onClick_perkCategoryItem);
            addFuncClick(typeof(Ui_WareHouse_Slot), onClick_warehouseSlot);
            addFuncClick(typeof(Ui_LegendProp_EquipSlot), onClick_LegendPropEquipSlot);
        }

        // ---------------------------------------------------------------------
        // 点击: 背包装备槽
        private static void onClick_backpackSlot(IPointerClickHandler click)
        {
            // The early returns cover a component that is not a backpack slot and an empty slot
            // (_userData null).
            Ui_Backpack_Slot slot = click as Ui_Backpack_Slot;
            if (slot == null) return;
            if (slot._userData == null) return;

            string itemStr = slot._userData as string;
            // toItemData splits the item string: element 0 is the prefab id given to getPfb, and
            // other handlers read element 1 as the save text.
            string[] itemData = Ex.toItemData(itemStr);
            Game_Item item = Game_Item.getPfb(itemData[0]);

            // 技能书描述检测
            bool isBookDesc = Glb<Ui_Desc_ItemBook>.hasInst && Glb<Ui_Desc_ItemBook>.Inst.rIsAllMatOk;

            // The description popup opens in the current stay-UI context. The fifth argument is 0
            // here and 1 in the warehouse handler, and isBookDesc is true only while the item-book
            // panel exists and reports all materials satisfied.
            Game_Cell uiDesc = Game_ExFunc.popItemDesc(itemStr, Game_ExFunc.rwStayUi, null, false, 0, isBookDesc);
            // The callback is registered under "ui_desc_del". While uiDesc compares non-null it
            // returns false. Once uiDesc compares null, it clears the backpack selection and
            // returns true.
            CommonCode.Ex.coFunc("ui_desc_del", () =>
            {
                if (uiDesc != null)
                    return false;

                if (Glb<Ui_Backpack>.hasInst)
                {
                    // The selection is cleared only if the backpack panel still exists when the
                    // callback runs.
                    Glb<Ui_Backpack>.Inst.cancelSelect();
                }
                return true;
            });
        }

        private static void onClick_warehouseSlot(IPointerClickHandler click)
        {
            Ui_WareHouse_Slot slot = click as Ui_WareHouse_Slot;
            if (slot == null) return;
            // rUserData is used as a string directly, so no cast is needed, unlike the backpack
            // slot's _userData.
            if (slot.rUserData == null) return;

            string itemStr = slot.rUserData;
            string[] itemData = Ex.toItemData(itemStr);
            Game_Item item = Game_Item.getPfb(itemData[0]);

            // 技能书描述检测
            bool isBookDesc = Glb<Ui_Desc_ItemBook>.hasInst && Glb<Ui_Desc_ItemBook>.Inst.rIsAllMatOk;

            // The flow matches the backpack handler except that 1 is passed as the fifth argument
            // and the callback clears the warehouse selection.
            Game_Cell uiDesc = Game_ExFunc.popItemDesc(itemStr, Game_ExFunc.rwStayUi, null, false, 1, isBookDesc);
            CommonCode.Ex.coFunc("ui_desc_del", () =>
            {
                if (uiDesc != null)
                    return false;

                if (Glb<Ui_WareHouse>.hasInst)
                {
                    Glb<Ui_WareHouse>.Inst.cancelSelect();
                }
                return true;
            });
        }

        // 点击: 装备框装备槽
        private static void onClick_equipSlot(IPointerClickHandler click)
        {
            Ui_EquipChange_Slot slot = click as Ui_EquipChange_Slot;
            if (slot == null)
                return;

            if (slot._userData == null)
                return;

            string itemStr = slot._userData as string;
            // The equipment slot opens its description in the "equip" context; the two forge slot
            // handlers below use "forge".
            Game_ExFunc.popItemDesc(itemStr, "equip");
        }

        // 点击: 锻造主槽
        private static void onClick_baseSlot(IPointerClickHandler click)
        {
            Ui_Forge_BaseSlot slot = click as Ui_Forge_BaseSlot;
            if (slot == null)
                return;

            if (slot._userData == null)
                return;

            string itemStr = slot._userData as string;
            Game_ExFunc.popItemDesc(itemStr, "forge");
        }

        private static void onClick_LegendPropEquipSlot(IPointerClickHandler click)
        {
            Ui_LegendProp_EquipSlot slot = click as Ui_LegendProp_EquipSlot;
            if (slot == null) return;
            if (slot.rUserData == null) return;
            // The legend-prop equip slot shares the "equip" description context with the equipment
            // frame.
            Game_ExFunc.popItemDesc(slot.rUserData, "equip");
        }

        // 点击: 锻造精华槽 
        private static void onClick_smeltSlot(IPointerClickHandler click)
        {
            Ui_Forge_SmeltSlot slot = click as Ui_Forge_SmeltSlot;
            if (slot == null)
                return;

            if (slot._userData == null)
                return;

            string itemStr = slot._userData as string;
            Game_ExFunc.popItemDesc(itemStr, "forge");
        }

        // 点击: 天赋分类选中项 
        private static void onClick_perkCategoryItem(IPointerClickHandler click)
        {
            Ui_Perks_CategoryItem slot = click as Ui_Perks_CategoryItem;
            if (slot == null)
                return;

            // 查询计划
            Data_Perk perk = Vals.Inst.getPerk(slot.name);
            // The slot's GameObject name serves as the perk id passed to getPerk, and the result
            // goes straight to the owning perks UI.
            slot._ui.setSelectPerk(perk);
        }
        
        // ---------------------------------------------------------------------
        // 拖放
        public static void onDrop(GameObject dragObj, GameObject dropObj)
        {
            // The table is built on the first drop, so every registration is in place before the
            // first lookup.
            if (_funcDrop == null)
                initFuncDrop();

            // Both objects must carry the matching handler components, because GetType is called
            // on each result. The pair of concrete types picks the handler, so one drag source can
            // go to a different handler for each target.
            IDragHandler drag = dragObj.GetComponent<IDragHandler>();
            IDropHandler drop = dropObj.GetComponent<IDropHandler>();
            Type dragType = drag.GetType();
            Type dropType = drop.GetType();

            Action<IDragHandler, IDropHandler> func = getFuncDrop(dragType, dropType);
            // A pair with no registration returns null through the as cast and the drop is
            // ignored.
            if (func != null)
                func(drag, drop);
        }

        private static void addFuncDrop(Type dragType, Type dropType, Action<IDragHandler, IDropHandler> func)
        {
            // For example, a Ui_Backpack_Slot dropped on Ui_Forge gives the key
            // "Ui_Backpack_Slot_Ui_Forge"; getFuncDrop must build keys in the same format.
            string key = string.Format("{0}_{1}", dragType.Name, dropType.Name);
            _funcDrop[key] = func;
        }

        private static Action<IDragHandler, IDropHandler> getFuncDrop(Type dragType, Type dropType)
        {
            string key = string.Format("{0}_{1}", dragType.Name, dropType.Name);
            return _funcDrop[key] as Action<IDragHandler, IDropHandler>;
        }

        private static void initFuncDrop()
        {
            // Several targets can share one handler, so dropping a slot anywhere on its own panel,
            // on the backpack panel or on a backpack slot runs the same remove.
            _funcDrop = new System.Collections.Hashtable(128);

            // A backpack item dropped on the forge panel as a whole goes to AddSmelt, while a drop
            // on a particular forge slot uses the next two entries.
            addFuncDrop(typeof(Ui_Backpack_Slot), typeof(Ui_Forge), onDrop_backpackSlot_forge);
            addFuncDrop(typeof(Ui_Backpack_Slot), typeof(Ui_Forge_BaseSlot), onDrop_backpackSlot_forgeBaseSlot);
            addFuncDrop(typeof(Ui_Backpack_Slot), typeof(Ui_Forge_SmeltSlot), onDrop_backpackSlot_smeltSlot);
            addFuncDrop(typeof(Ui_Forge_BaseSlot), typeof(Ui_Forge), onDrop_baseSlot_remove);
            addFuncDrop(typeof(Ui_Forge_BaseSlot), typeof(Ui_Backpack), onDrop_baseSlot_remove);
            addFuncDrop(typeof(Ui_Forge_BaseSlot), typeof(Ui_Backpack_Slot), onDrop_baseSlot_remove);
            addFuncDrop(typeof(Ui_Forge_SmeltSlot), typeof(Ui_Forge), onDrop_smeltSlot_remove);
            addFuncDrop(typeof(Ui_Forge_SmeltSlot), typeof(Ui_Backpack), onDrop_smeltSlot_remove);
            addFuncDrop(typeof(Ui_Forge_SmeltSlot), typeof(Ui_Backpack_Slot), onDrop_smeltSlot_remove);
            // A drop on the whole equipment frame is sent to the slot that matches the item's
            // equip type.
            addFuncDrop(typeof(Ui_Backpack_Slot), typeof(Ui_EquipChange), onDrop_backpackSlot_equipFrame);
            addFuncDrop(typeof(Ui_Backpack_Slot), typeof(Ui_EquipChange_Slot), onDrop_backpackSlot_equipSlot);
            addFuncDrop(typeof(Ui_EquipChange_Slot), typeof(Ui_EquipChange), onDrop_equipSlot_remove);
            addFuncDrop(typeof(Ui_EquipChange_Slot), typeof(Ui_Backpack), onDrop_equipSlot_remove);
            addFuncDrop(typeof(Ui_EquipChange_Slot), typeof(Ui_Backpack_Slot), onDrop_equipSlot_remove);
            // A drop on the description panel lets the panel choose a rune socket, while a drop on
            // a single rune slot (next line) targets that socket.
            addFuncDrop(typeof(Ui_Backpack_Slot), typeof(Ui_Desc_ItemEquip), onDrop_backpackSlot_desc);
            addFuncDrop(typeof(Ui_Backpack_Slot), typeof(Ui_Desc_ItemEquip_RuneSlot), onDrop_backpackSlot_descRuneSlot);
            addFuncDrop(typeof(Ui_Desc_ItemEquip_RuneSlot), typeof(Ui_Desc_ItemEquip), onDrop_descRuneSlot_remove);
            addFuncDrop(typeof(Ui_Desc_ItemEquip_RuneSlot), typeof(Ui_Backpack), onDrop_descRuneSlot_remove);
            addFuncDrop(typeof(Ui_Desc_ItemEquip_RuneSlot), typeof(Ui_Backpack_Slot), onDrop_descRuneSlot_remove);
            addFuncDrop(typeof(Ui_Backpack_Slot), typeof(Ui_Desc_ItemBook_Slot), onDrop_backpackSlot_bookSlot);

            // Both a warehouse slot and the warehouse panel take backpack items through the same
            // handler, which checks for either target type.
            addFuncDrop(typeof(Ui_Backpack_Slot), typeof(Ui_WareHouse_Slot), onDrop_backpackSlot_toWarehouse);
            addFuncDrop(typeof(Ui_Backpack_Slot), typeof(Ui_WareHouse), onDrop_backpackSlot_toWarehouse);
            addFuncDrop(typeof(Ui_WareHouse_Slot), typeof(Ui_Backpack_Slot), onDrop_WarehouseSlot_toBackpack);
            addFuncDrop(typeof(Ui_Backpack_Slot), typeof(Ui_LegendProp_EquipSlot), onDrop_backpackSlot_toLegendPropEquipSlot);
            addFuncDrop(typeof(Ui_LegendProp_EquipSlot), typeof(Ui_Backpack_Slot), onDrop_legendPropEquipSlot_toackpackSlotIDragHandler);
        }

        // ---------------------------------------------------------------------
        // 拖放: 背包 => 锻造

        private static void onDrop_backpackSlot_forge(IDragHandler drag, IDropHandler drop)
        {
            // The handler goes on only while the backpack reports an active item drag
            // (rIsDragItem).
            Ui_Backpack_Slot from = drag as Ui_Backpack_Slot;
            Ui_Forge to = drop as Ui_Forge;

            // -------------------------------
            // 堵TEST版-拖动BUG
            if (!from._ui.rIsDragItem)
                return;
            // -------------------------------

            if (from == null)
                return;

            if (to == null)
                return;

            // The dragged item string is handed to the forge panel's AddSmelt.
            to.AddSmelt(from._userData as string);
        }

        //  拖放去主槽：背包 => 锻造
        private static void onDrop_backpackSlot_forgeBaseSlot(IDragHandler drag, IDropHandler drop)
        {
            Ui_Backpack_Slot from = drag as Ui_Backpack_Slot;
            Ui_Forge_BaseSlot to = drop as Ui_Forge_BaseSlot;

            // -------------------------------
            // 堵TEST版-拖动BUG
            if (!from._ui.rIsDragItem)
                return;
            // -------------------------------

            if (from == null)
                return;

            if (to == null)
                return;


            // ClearSmeltItemSave runs before setBaseItem, so smelt data from the previous base
            // item is cleared before the new base is set.
            to._ui.ClearSmeltItemSave();

            // 防呆
            to._ui.setBaseItem(from._userData as string, true);

            // rwForgeStatue chooses the type filter the backpack is redrawn with. The forge's
            // canBeSmeltMat, isInSmelt and SeasonRaceCheckBack members are passed through in every
            // branch.
            if (Game_ExFunc.rwForgeStatue == "equip")
            {
                from._ui.showPage(Ex.toBit(eItemType.equip), true, false, to._ui.canBeSmeltMat,
                    to._ui.isInSmelt, to._ui.SeasonRaceCheckBack, null, true, ItemGroup.Equip);
            }
            else if(Game_ExFunc.rwForgeStatue == "rune")
            {
                // In rune forge mode only runes are shown; ItemGroup.Equip is still passed as the
                // last argument.
                from._ui.showPage(Ex.toBit(eItemType.rune), true, false, to._ui.canBeSmeltMat,
                    to._ui.isInSmelt, to._ui.SeasonRaceCheckBack, null, true, ItemGroup.Equip);
            }
            else
            {
                // Any other forge state ORs the toBit flags for equipment and runes into one mask,
                // so both types show.
                from._ui.showPage(Ex.toBit(eItemType.equip) | Ex.toBit(eItemType.rune), true, false, to._ui.canBeSmeltMat,
                    to._ui.isInSmelt, to._ui.SeasonRaceCheckBack, null, true, ItemGroup.Equip);
            }

            
            // The backpack is refreshed last so it shows the new filter along with the item now in
            // the base slot.
            from._ui.refresh(true);
        }

        // 拖放去精华槽：背包 => 锻造
        private static void onDrop_backpackSlot_smeltSlot(IDragHandler drag, IDropHandler drop)
        {
            Ui_Backpack_Slot from = drag as Ui_Backpack_Slot;
            Ui_Forge_SmeltSlot to = drop as Ui_Forge_SmeltSlot;

            // -------------------------------
            // 堵TEST版-拖动BUG
            if (!from._ui.rIsDragItem)
                return;
            // -------------------------------

            if (from == null)
                return;

            if (to == null)
                return;

            // Dropping the string that is already in this slot does nothing; Equals is called on
            // from._userData, so the source must be non-null here.
            if (from._userData.Equals(to._userData))
                return;

            string dragItemStr = from._userData as string;
            string[] itemAttr = Ex.toItemData(dragItemStr);
            // The prefab's rType splits the handler: equipment takes branch A below, and every
            // other type (runes and essences) takes the else branch.
            Game_Item dragItem = Game_Item.getPfb(itemAttr[0]);

            // A: 源道具为装备

            if (dragItem.rType == eItemType.equip)
            {
                // 精华升级：检测待投入的升级都是同类型
                foreach (var slot in to._ui.rSmeltSlots)
                {
                    // Equipment is refused, with the "ui_hint_notOnlyType" tip, while any filled
                    // smelt slot holds an essence whose bonus is "up_quality".
                    if (slot._userData != null)
                    {
                        Game_Item item = Game_Item.getPfb(Ex.toItemData(slot._userData as string)[0]);
                        if (item.rType == eItemType.smelt && item.rSmeltBonus == "up_quality")
                        {
                            Ex.showTip(Ex.local("ui_hint_notOnlyType"), Color.yellow, true);
                            return;
                        }
                    }
                }

                // The save is parsed once here; the checks below and the onOk closure all read
                // this one object.
                Game_ItemEquip_Save dragItemSave = Game_ItemEquip_Save.loadStr(itemAttr[1]);

                // 检测无法放入已被锻造的装备
                if (to._ui.getMatIndex(dragItemStr) != -1)
                    return;

                // 检测无法放入装备穿戴中
                if (Game_SaveLoad.isGroupEquiped(dragItemStr) != -1)
                    return;

                // 检测锻造条件
                if (Glb<Ui_Forge>.hasInst && !Glb<Ui_Forge>.Inst.canBeSmeltMat(dragItemStr))
                    return;

                // The forge mode is read now, before any confirm dialog, and onOk captures it. The
                // modes "equipUpg", "equip" and "rune" style the slot in different ways.
                string uiMode = to._ui.getForgeMode();

                // 宝物品质加成不可用
                if (to._ui.checkBonusHint(dragItem))
                    return;

                // checkDoQuality is called with true for equipment; the essence branch calls it
                // with false.
                if (!to._ui.checkDoQuality(dragItem, true))
                    return;

                // onOk holds every visual and data change, so it can run at once or as the confirm
                // callback of the rune-loss box. A return inside it leaves the slot untouched.
                System.Action onOk = () =>
                {
                    {
                        // In upgrade mode, an item with an empty rSmeltBonus must match the base
                        // item's quality and be at the highest level for that quality. For
                        // example, if getItemLvMax gives 30, a Lv29 item is refused without a tip.
                        if (uiMode == "equipUpg")
                        {
                            if (dragItem.rType != eItemType.equip)
                                return;

                            // 品质奖励类型的才需要检测
                            if (dragItem.rSmeltBonus.isNull())
                            {
                                // 检测装备满等且满品
                                var baseItemQuality = to._ui.getBaseItemQuality();
                                if (dragItemSave._quality != baseItemQuality)
                                    return;

                                int equipLvMax = Vals.getItemLvMax(dragItemSave._quality);
                                if (dragItemSave._lv < equipLvMax)
                                    return;
                            }
                            
                            to._quality.to(true);
                            // The dark quality color table is indexed by the save's quality enum
                            // value.
                            to._quality.color = Vals.Inst._itemQuaColorDark.getVal<Color>((int)dragItemSave._quality);
                            to._lv.gameObject.to(true);
                            // max(1) makes a stored level of 0 show as "Lv1".
                            to._lv.textSet(string.Format("Lv{0}", dragItemSave._lv.max(1)), LangPack.rFontL);
                        }
                        else if (uiMode == "equip")
                        {
                            if (dragItem.rType != eItemType.equip)
                                return;

                            // 测试专用
                            to._quality.to(true);
                            to._quality.color = Vals.Inst._itemQuaColorDark.getVal<Color>((int)dragItemSave._quality);
                            to._lv.gameObject.to(true);
                            to._lv.textSet(string.Format("Lv{0}", dragItemSave._lv.max(1)), LangPack.rFontL);
                        }

                        // 符文
                        else if (uiMode == "rune")
                        {
                            if (dragItem.rType != eItemType.rune)
                                return;

                            // 检测无法放入装备组上的符文
                            if (Game_SaveLoad.isGroupRuneAttached(dragItemStr) != -1)
                                return;


                            string[] tempData = dragItemStr.Split('+');
                            // The level is the third '+'-separated field of the item string, read
                            // with 1 given as the fallback; for example a string with fields
                            // "a+b+4" gives Lv4.
                            int lv = tempData.getVal<int>(2, 1);

                            to._quality.to(true);
                            to._quality.color = Vals.Inst._runeFrameColor;
                            to._lv.gameObject.to(true);
                            to._lv.textSet(string.Format("Lv{0}", lv), LangPack.rFontL);
                        }

                    }
                    // This point is reached in every mode once no inner check has returned: the
                    // slot shows the dragged icon and its blank frame.
                    to._icon.sprite = from._icon.sprite;
                    to._icon.gameObject.to(true);

                    to._blank.gameObject.SetActive(true);


                    // 精华+属性槽显示属性图标
                    if(!dragItemSave.rRandPropLegend.isNull())
                    {
                        // Items with a legend random property show a quality-indexed effect prefab
                        // in place of the plain quality frame; the config array is indexed by the
                        // quality enum value.
                        var cfgqua = Vals_LegendProp.Inst._fxForgeIconQualiay[(int)dragItemSave._quality];
                        if (cfgqua == null || cfgqua.rwAssetPath.isNull())
                            Debug.LogError("未找到对应品质的精华属性特效");
                        else
                        {
                            // An existing effect is destroyed only when its name differs from the
                            // configured resource name, and a new one is then created under the
                            // icon's parent; otherwise the existing object is reused.
                            if (to._fxLegendQualiay != null && cfgqua.rResName != to._fxLegendQualiay.name)
                            {
                                to._fxLegendQualiay.safeDestory();
                                to._fxLegendQualiay = null;
                            }
                            if (to._fxLegendQualiay == null)
                            {
                                to._fxLegendQualiay = GameObject.Instantiate(cfgqua.loaded, to._icon.transform.parent);
                            }

                            // While the effect shows, the quality frame and blank are hidden; the
                            // else branch further down shows them again for items without the
                            // property.
                            to._fxLegendQualiay.SetActive(true);
                            to._quality.gameObject.SetActive(false);
                            to._blank.gameObject.SetActive(false);
                        }

                        //超上限显示额外特效
                        if(Vals_LegendProp.Inst.rIsPropMax(dragItemSave))
                        {
                            // The extra effect for a property over its cap reads the same
                            // quality-indexed config entry and uses the same destroy-or-reuse rule
                            // with its own field.
                            cfgqua = Vals_LegendProp.Inst._fxForgeIconQualiay[(int)dragItemSave._quality];
                            if (cfgqua == null || cfgqua.rwAssetPath.isNull())
                                Debug.LogError("未找到对应品质的精华属性特效");
                            else
                            {
                                if (to._fxLegendQualiayEx != null && cfgqua.rResName != to._fxLegendQualiayEx.name)
                                {
                                    to._fxLegendQualiayEx.safeDestory();
                                    to._fxLegendQualiayEx = null;
                                }
                                if (to._fxLegendQualiayEx == null)
                                {
                                    to._fxLegendQualiayEx = GameObject.Instantiate(cfgqua.loaded, to._icon.transform.parent);
                                }

                                to._fxLegendQualiayEx.SetActive(true);
                            }
                        }
                        else
                        {
                            if (to._fxLegendQualiayEx != null)
                            {
                                // Items under the cap hide any extra effect left over from an
                                // earlier placement, but the object is kept.
                                to._fxLegendQualiayEx.gameObject.SetActive(false);
                            }
                        }
                    }

                    else
                    {
                        if(to._fxLegendQualiay != null)
                        {
                            // Items without a legend property hide the main effect if one exists
                            // and show the plain quality frame and blank again.
                            to._fxLegendQualiay.gameObject.SetActive(false);
                        }
                        to._quality.gameObject.SetActive(true);
                        to._blank.gameObject.SetActive(true);
                    }

                    // The enchant highlight follows whether the save has a non-empty _enchant.
                    Game_ExEffect.Inst.SetEnchant(to._icon, !dragItemSave._enchant.isNull());

                    // placeSnd runs before _userData is set. The forge refreshes first, then the
                    // backpack with true, and both see the new item in the slot.
                    to._ui.placeSnd(to, dragItemStr);
                    to._userData = from._userData;

                    to._ui.refresh();
                    from._ui.refresh(true);
                };

                // 精华的锁定态提示
                if (dragItemSave._isLocked)
                {
                    // Locked equipment is refused with a tip before any dialog, so onOk never runs
                    // for it.
                    Ex.showTip(Ex.local("ui_hint_lockItemSmelt"), Color.yellow, true);
                    return;
                }

                if (!dragItemSave.rCanRebuild)
                {
                    // Equipment that cannot be rebuilt only gets a warning tip; placement still
                    // goes ahead.
                    Ex.showTip(Ex.local("ui_hint_rebuildItemSmelt"), Color.yellow);
                }

                if (!dragItemSave.rRandPropLegend.isNull())
                {
                    // Equipment with a legend random property likewise gets only a warning tip
                    // before placement.
                    Ex.showTip(Ex.local("ui_hint_randPropLegendItemSmelt"), Color.yellow);
                }

                // 精英的孔洞槽提示
                if (dragItemSave.hasRune())
                {
                    // Equipment with runes first shows the rune-loss confirm box with onOk as its
                    // callback; without runes onOk runs at once.
                    Game_ExFunc.popMsgBox("hint", "ui_msgBox_msg_runeLostConfirm", "ok", false, onOk);
                }
                else
                    onOk();
            }
            else
            {
                // 精华道具的检测
                if (to._ui.getMatIndex(dragItemStr) != -1)
                {
                    // A string that is already a material may be placed again only if it is an
                    // essence and the save holds more copies than are placed. For example, 3 owned
                    // and 2 placed leaves 1, so it is allowed; 3 owned and 3 placed leaves 0, so
                    // it is refused.
                    if (dragItem.rType == eItemType.smelt)
                    {
                        var uiForge = Glb<Ui_Forge>.Inst;
                        if (uiForge == null)
                            return;

                        int existedCnt = 0;
                        existedCnt = uiForge.getMatPutCount(dragItemStr);

                        if ((Game_SaveLoad.getItemNum(dragItemStr, ItemGroup.Smelt) - existedCnt) < 1)
                            return;
                    }
                    else
                        return;
                }

                // 符文不会产生重复提示的问题,所以无视它 || 玩家施放符文的时候回触发这条
                if (dragItem.rType == eItemType.smelt && dragItem.rSmeltBonus != "up_runeLv" && to._ui.checkBonusHint(dragItem))
                    return;

                // 符文！Debug！
                if (dragItem.rType != eItemType.smelt)
                {
                    // 待锻造符文
                    if (to._ui.getForgeMode() == "rune")
                    {
                        // In rune mode only runes are accepted. Runes still attached to an
                        // equipment group are refused, and so are locked runes, which show a tip.
                        if (dragItem.rType != eItemType.rune)
                            return;


                        // 检测无法放入装备组上的符文
                        if (Game_SaveLoad.isGroupRuneAttached(dragItemStr) != -1)
                            return;


                        string[] tempData = dragItemStr.Split('+');
                        int lv = tempData.getVal<int>(2, 1);

                        // B: 符文数据
                        Game_ItemRune_Save runeSave = new Game_ItemRune_Save(dragItemStr);
                        if (runeSave != null && runeSave._isLocked)
                        {
                            Ex.showTip(Ex.local("ui_hint_lockItemSmelt"), Color.yellow, true);
                            return;
                        }

                        // The rune frame color and level label are set here, before onOk runs.
                        to._quality.to(true);
                        to._quality.color = Vals.Inst._runeFrameColor;
                        to._lv.gameObject.to(true);
                        to._lv.textSet(string.Format("Lv{0}", lv), LangPack.rFontL);

                    }
                    // 被[符文]汇入的道具精华 : 当道具是符文时，不需要检测 ： 现阶段有正确的道具类型 和 空的符文书UI显示
                    else
                    {
                        // For non-rune, non-essence items outside rune mode, a locked item
                        // shows a tip and is not placed.
                        if (Game_SaveLoad.IsItemLocked(itemAttr[0]))
                        {
                            Ex.showTip(Ex.local("ui_hint_lockItemSmelt"), Color.yellow, true);
                            return;
                        }
                    }

                }


                // 执行操作的显示内容
                System.Action onOk = () =>
                {
                    // This onOk shows the icon and quality frame, hides every rune image on the
                    // slot, then stores the string and refreshes the forge and the backpack.
                    to._icon.sprite = from._icon.sprite;
                    to._quality.gameObject.SetActive(true);
                    to._icon.gameObject.to(true);

                    foreach (UnityEngine.UI.Image img in to._runes)
                    {
                        img.gameObject.SetActive(false);
                    }
                    to._ui.placeSnd(to, dragItemStr);
                    to._userData = from._userData;
                    {
                        to._ui.refresh();

                        from._ui.refresh(true);
                    }
                };

                // 史诗精华
                if (dragItem.rType == eItemType.smelt)
                {
                    if (!to._ui.checkDoQuality(dragItem, false))
                    {
                        // When checkDoQuality fails for an essence, a confirm box opens. Its text
                        // key depends on whether the bonus is "legendEssence".
                        string sr = dragItem.rSmeltBonus == "legendEssence" ? "ui_msgbox_forgeCheckAdvanced_legendEssence" : "ui_msgbox_forgeCheckAdvanced";
                        Game_ExFunc.popMsgBox("hint", sr, "ok", false, () =>
                        {
                            // On confirm, every smelt slot holding equipment is cleared (icon,
                            // hints, enchant, runes and _userData), and then the essence is
                            // placed; slots holding other types keep their contents.
                            for (int i = 0; i < to._ui.rSmeltSlots.Length; i++)
                            {
                                Ui_Forge_SmeltSlot slot = to._ui.rSmeltSlots[i];
                                if (slot._userData != null)
                                {
                                    if (Game_Item.getPfb(Ex.toItemData(slot._userData as string)[0]).rType == eItemType.equip)
                                    {
                                        slot._icon.sprite = null;
                                        slot._icon.gameObject.to(false);
                                        slot._hintMax.gameObject.to(false);
                                        Game_ExEffect.Inst.SetEnchant(slot._icon, false, false);
                                        slot._hintMat.gameObject.to(false);
                                        foreach (var img in slot._runes)
                                        {
                                            img.gameObject.to(false);
                                        }

                                        slot.hideSpHint();
                                        slot._rebuildHint.SetActive(false);
                                        slot._addPower.to(false);
                                        slot._userData = null;
                                    }
                                }
                            }
                            // Essences show no level text and use the rune frame color, whether or
                            // not the confirm box was needed.
                            to._lv.textSet("", null);
                            to._quality.color = Vals.Inst._runeFrameColor;
                            onOk();
                        });
                    }
                    else
                    {
                        to._lv.textSet("", null);
                        to._quality.color = Vals.Inst._runeFrameColor;
                        onOk();
                    }

                }
                else
                    onOk();
            }
        }

        private static void onDrop_baseSlot_remove(IDragHandler drag, IDropHandler drop)
        {
            Ui_Forge_BaseSlot from = drag as Ui_Forge_BaseSlot;
            // The drop target is not checked: every registered target removes the base slot
            // through the forge UI that owns it.
            from._ui.RemoveSmelt(from);
        }

        private static void onDrop_smeltSlot_remove(IDragHandler drag, IDropHandler drop)
        {
            Ui_Forge_SmeltSlot from = drag as Ui_Forge_SmeltSlot;
            // Smelt slots are removed the same way, through the owning forge's RemoveSmelt.
            from._ui.RemoveSmelt(from);
        }

        // 当背包内的道具需要被穿戴时，可能是上下左右不定的slot格子的情况
        private static void onDrop_backpackSlot_equipSlot(IDragHandler drag, IDropHandler drop)
        {
            Ui_Backpack_Slot from = drag as Ui_Backpack_Slot;
            Ui_EquipChange_Slot to = drop as Ui_EquipChange_Slot;

            // -------------------------------
            // 堵TEST版-拖动BUG
            if (from == null)
                return;

            if (!from._ui.rIsDragItem)
                return;

            if (to == null)
                return;

            if (from._userData == null)
                return;
            // -------------------------------

            string itemStr = from._userData as string;
            // The prefab type picks the path: equipment goes to the typed equip overload, runes to
            // the rune overload, and anything else is ignored.
            Game_Item item = Game_Item.getPfb(Ex.toItemData(itemStr)[0]);
            Game_ItemEquip itemPfbToEquip = item as Game_ItemEquip;

            if (itemPfbToEquip != null)
            {
                // The arguments are typed Ui_Backpack_Slot and Ui_EquipChange_Slot, so overload
                // resolution calls the private typed overload rather than this handler.
                onDrop_backpackSlot_equipSlot(from, to);
            }
            else if (item as Game_ItemRune != null)
                onDrop_backpackSlot_runeSlot(from, to);

        }


        /// <summary>
        /// 拖放装备框的时候，UI处传递的是整个栏，配合这个函数再次传至一个正确的插槽SLOT
        /// </summary>
        private static void onDrop_backpackSlot_equipFrame(IDragHandler drag, IDropHandler drop)
        {
            Ui_Backpack_Slot from = drag as Ui_Backpack_Slot;
            Ui_EquipChange to = drop as Ui_EquipChange;
            if (from == null)
                return;

            if (!from._ui.rIsDragItem)
                return;

            if (to == null)
                return;


            if (from._userData == null)
                return;

            string itemStr = from._userData as string;
            Game_Item item = Game_Item.getPfb(Ex.toItemData(itemStr)[0]);
            Game_ItemEquip itemPfbToEquip = item as Game_ItemEquip;

            if (itemPfbToEquip != null)
            {
                // A two-handed item is sent to the hand_one slot; every other type uses its enum
                // value as the index, so a type with value 3 lands in rEquipSlots[3].
                int idx = (int)(itemPfbToEquip.rEquipType == eItemEquipType.hand_two ? eItemEquipType.hand_one : itemPfbToEquip.rEquipType);
                Ui_EquipChange_Slot slotTo = to.rEquipSlots[idx];
                onDrop_backpackSlot_equipSlot(from, slotTo);
            }

        }


        // 背包=>装备槽
        private static void onDrop_backpackSlot_equipSlot(Ui_Backpack_Slot drag, Ui_EquipChange_Slot drop)
        {
            Ui_Backpack_Slot from = drag;
            Ui_EquipChange_Slot to = drop;

            // Dropping the string that is already in the target slot does nothing.
            if (from._userData.Equals(to._userData))
                return;

            string itemStr = from._userData as string;
            // Both callers reach this only after checking that the prefab is a Game_ItemEquip, so
            // the cast is used without a null check.
            Game_ItemEquip itemPfbToEquip = Game_Item.getPfb(Ex.toItemData(itemStr)[0]) as Game_ItemEquip;


            // 检测物品和装备栏位类型匹配
            if (itemPfbToEquip.rEquipType == eItemEquipType.hand_two)
            {
                // A two-handed item fits either hand slot (hand_one or hand_other); every other
                // item needs an exact type match with the slot.
                if (to._equipTpye != eItemEquipType.hand_one && to._equipTpye != eItemEquipType.hand_other)
                    return;
            }
            else
            {
                if (to._equipTpye != itemPfbToEquip.rEquipType)
                    return;
            }

            // The slot's enum value is also the index into the equip array and the player's equip
            // slot.
            int equipToTypeIndex = (int)to._equipTpye;

            // ?_? [注意]装备存储绑定->重复装备问题会引发 [ 穿戴 <-> 卸掉 ]装备后 [背包ID不一致]的问题 [无限装备]

            object[] s_equipMap = Game_SaveLoad.rEquips;
            // Equip positions 0 and 1 are the hands. A two-handed item sits in both with the same
            // string, and that equality is how the code recognises it in each branch.
            if (itemPfbToEquip.rEquipType == eItemEquipType.hand_two)
            {
                string s_equipSaveLeft = s_equipMap[0] as string;
                string s_equipSaveRight = s_equipMap[1] as string;
                // 交换手持武器
                if (s_equipSaveLeft != null && s_equipSaveLeft == s_equipSaveRight) // 替换手持的组装备
                {
                    // 道具 -1
                    Game_SaveLoad.addItem(itemStr, -1, true);
                    // 手持组物品 +1
                    Game_SaveLoad.addItem(s_equipSaveLeft, 1, false);
                }
                else
                {

                    // 如果原本就有装备，但是装备数据不一样的情况，需要检测背包是否满了才行啊
                    if (s_equipSaveLeft != null && s_equipSaveRight != null && Bp_dataHelper.IsBackPackFull(ItemGroup.Equip))
                    {
                        // The pack-full check applies only when both hands hold different items,
                        // because one item leaves the pack and two return. With the same item in
                        // both hands, or with at most one hand filled, the pack count does not
                        // rise.
                        Ex.showTip(Ex.local("packFull"), Color.yellow, true);
                        return;
                    }

                    // 道具 -1
                    Game_SaveLoad.addItem(itemStr, -1, true);
                    // 手持组物品 +1 -1
                    if (s_equipSaveLeft != null)
                    {
                        // Each occupied hand returns its item to the pack before both positions
                        // are overwritten.
                        Game_SaveLoad.addItem(s_equipSaveLeft, 1, false);
                    }
                    if (s_equipSaveRight != null)
                    {
                        Game_SaveLoad.addItem(s_equipSaveRight, 1, false);
                    }
                }

                // Both hands get the same string, so later code, including the count below, treats
                // the pair as one item.
                s_equipMap[0] = itemStr;
                s_equipMap[1] = itemStr;

            }
            else
            {
                // Equipping a one-handed item over a two-handed one sends the two-handed item back
                // and clears both hands; otherwise only the target hand's old item returns.
                if (itemPfbToEquip.rEquipType == eItemEquipType.hand_one ||
                    itemPfbToEquip.rEquipType == eItemEquipType.hand_other)
                {
                    string s_equipSaveLeft = s_equipMap[0] as string;
                    string s_equipSaveRight = s_equipMap[1] as string;

                    // 交换手持武器
                    if (s_equipSaveLeft != null && s_equipSaveLeft == s_equipSaveRight) // 替换手持的组装备
                    {
                        // 道具 -1
                        Game_SaveLoad.addItem(itemStr, -1, true);
                        // 手持组物品 +1
                        Game_SaveLoad.addItem(s_equipSaveLeft, 1, false);
                        s_equipMap[0] = null;
                        s_equipMap[1] = null;
                    }
                    else
                    {
                        // 道具 -1
                        Game_SaveLoad.addItem(itemStr, -1, true);
                        // 手持组物品 +1 -1
                        if (s_equipMap[equipToTypeIndex] != null)
                        {
                            Game_SaveLoad.addItem(s_equipMap[equipToTypeIndex] as string, 1, false);
                        }
                    }


                    // The new item then fills only its own hand, so equipping one hand over a
                    // two-handed item leaves the other hand empty.
                    s_equipMap[equipToTypeIndex] = itemStr;
                }
                else
                {
                    // 道具 -1
                    Game_SaveLoad.addItem(itemStr, -1, true);
                    // 手持组物品 +1 -1
                    if (s_equipMap[equipToTypeIndex] != null)
                    {
                        // Non-hand slots just swap: the old item returns to the pack and the new
                        // one takes the position.
                        Game_SaveLoad.addItem(s_equipMap[equipToTypeIndex] as string, 1, false);
                    }
                    s_equipMap[equipToTypeIndex] = itemStr;
                }
            }


            // The backpack refresh gets true and the equipment frame none, the same split as the
            // forge handlers.
            from._ui.refresh(true);
            to._ui.refresh();

            // 装备更换音效
            Ex.fmod_play("", Vals_Audio.Inst["onEquipChange"]);

            // 角色穿戴的装备
            Glb<Game_Level>.Inst.rPlayer.setEquip(equipToTypeIndex, itemStr, true);

            // cardCnt counts distinct worn items; position 1 is skipped when it equals position 0,
            // so a two-handed item counts once. For example [S, S, H, null] gives 2.
            int cardCnt = 0;
            for (int i = 0; i < s_equipMap.Length; i++)
            {
                string eq = s_equipMap[i] as string;
                if (i == 1 && s_equipMap[0] as string == eq)
                    continue;
                
                if (eq.isNotNull())
                    cardCnt++;
            }
            // The count is reported as a useEquip task event after each equip.
            Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.useEquip, 0, cardCnt);
        }

        private static void onDrop_backpackSlot_runeSlot(Ui_Backpack_Slot drag, Ui_EquipChange_Slot drop)
        {
            Ui_Backpack_Slot from = drag;
            Ui_EquipChange_Slot to = drop;

            if (from._userData.Equals(to._userData))
                return;

            // 无法放置空槽位
            Game_ItemRune itemRune = Game_Item.getPfb(Ex.toItemData(from._userData as string)[0]) as Game_ItemRune;
            // A prefab that is not a Game_ItemRune stops here.
            if (itemRune == null)
                return;

            // 存在数据的时候才替换
            if (drop._userData != null)
            {
                // A rune is passed to the slot's OnDropRune only when the equipment slot is
                // occupied; dropping a rune on an empty slot does nothing.
                drop.OnDropRune(drag);
            }

        }


        // ---------------------------------------------------------------------
        // 拖放: 装备槽 => 背包
        private static void onDrop_equipSlot_remove(IDragHandler drag, IDropHandler drop)
        {
            Ui_EquipChange_Slot from = drag as Ui_EquipChange_Slot;

            if (from == null)
                return;

            if (from._userData == null)
                return;

            string itemStr = from._userData as string;
            int equipToTypeIndex = (int)from._equipTpye;

            //先确认背包是否已满
            object[] e_equipMap = Game_SaveLoad.rEquips;
            // Unequipping is refused with a tip when the equipment pack is full, before any sound
            // or data change.
            if (Bp_dataHelper.IsBackPackFull(ItemGroup.Equip))
            {
                Ex.showTip(Ex.local("packFull"), Color.yellow, true);
                return;
            }

            Ex.fmod_play("", Vals_Audio.Inst["onUnEquipItem"]);

            // 将卸下的装备放至背包
            Game_SaveLoad.addItem(itemStr, 1, false);


            // 将装备槽的引用数据抹掉
            if (from._equipTpye == eItemEquipType.hand_one || from._equipTpye == eItemEquipType.hand_other)
            {
                // A two-handed item stored in both hand positions clears both; a one-handed item
                // clears only its own position.
                string eq1 = e_equipMap[0] as string;

                string eq2 = e_equipMap[1] as string;

                if (eq1 != null && eq1 == eq2)
                {
                    // 单手武器不能直接置空
                    e_equipMap[0] = null;
                    e_equipMap[1] = null;
                }
                else
                {
                    e_equipMap[equipToTypeIndex] = null;
                }
            }
            else
            {
                e_equipMap[equipToTypeIndex] = null;
            }

            from._ui.refresh();

            // Glb<Ui_Backpack>.Inst is used without a hasInst check, so the backpack panel must
            // exist whenever this handler runs.
            Glb<Ui_Backpack>.Inst.refresh(true);

            // 角色穿戴的装备
            Glb<Game_Level>.Inst.rPlayer.setEquip(equipToTypeIndex, null, true);

            // The same distinct-item count as in the equip handler is reported after unequipping,
            // so the task sees the lower total.
            int cardCnt = 0;
            for (int i = 0; i < e_equipMap.Length; i++)
            {
                string eq = e_equipMap[i] as string;
                if (i == 1 && e_equipMap[0] as string == eq)
                    continue;

                if (eq.isNotNull())
                    cardCnt++;
            }

            Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.useEquip, 0, cardCnt);
        }

        // ---------------------------------------------------------------------
        // 拖放: 背包 => 属性面板槽
        private static void onDrop_backpackSlot_desc(IDragHandler drag, IDropHandler drop)
        {
            Ui_Backpack_Slot from = drag as Ui_Backpack_Slot;
            Ui_Desc_ItemEquip to = drop as Ui_Desc_ItemEquip;

            if (from == null)
                return;

            if (to == null)
                return;

            if (from._userData == null)
                return;


            // --------------------------
            string itemStr = from._userData as string;
            string[] itemData = Ex.toItemData(itemStr);
            // The cast yields null for any non-rune prefab, and the negated test then returns
            // early.
            Game_Item item = Game_Item.getPfb(itemData[0]);

            // 源道具不是符文就无视
            if (!(item as Game_ItemRune))
                return;


            // 检测目标装备是否被装备中, 如果被装备中，要要更新角色身上的穿戴信息
            string forgeItem = to.rForgeItem;
            // isEquiped and isInSmelt are read with the old string, because autoPlaceRune changes
            // rForgeItem and the old string is needed to find the worn slot and the forge
            // material.
            int idx = Game_SaveLoad.isEquiped(forgeItem);

            // 目标装备穿戴中，且在锻造槽中案
            bool isInSmelt = Glb<Ui_Forge>.hasInst && Glb<Ui_Forge>.Inst.isMatItem(forgeItem);

            // autoPlaceRune returns "ok" on success; any other string is an error code that
            // hintRuneError turns into a tip.
            string notice = to.autoPlaceRune(itemStr);
            if (notice == "ok")
            {
                from._ui.refresh(true);
                to.refresh();

                // 符文手动放入可能会出现装备栏刷新不到的情况->所以全体刷新下->如果手动放入能刷新到，就不需要全体刷，BUG记录：点击符文手动放入没有刷新
                if (Glb<Ui_EquipChange>.hasInst)
                    Glb<Ui_EquipChange>.Inst.refresh();

                // 同步到锻造槽去
                if (isInSmelt)
                {
                    // The forge swaps its old material string for the equipment's new one.
                    Glb<Ui_Forge>.Inst.updateForgeAndMat(forgeItem, to.rForgeItem);
                }

                if (idx != -1)
                {
                    // A worn target is pushed to the player again at its slot with its new string,
                    // without a skin refresh.
                    Glb<Game_Level>.Inst.rPlayer.setEquip(idx, to.rForgeItem, false);
                }

                // 符文更换成功音效
                Ex.fmod_play("", Vals_Audio.Inst["onRunePlaceSucc"]);
            }
            else
            {
                hintRuneError(notice);
                // 符文更换失败音效
                Ex.fmod_play("", Vals_Audio.Inst["onRunePlaceFail"]);
            }

            // The backpack hint is cleared after success and failure alike.
            from._ui.notifyHint(null);
        }

        // 拖放: 装备符文槽 => 背包
        private static void onDrop_descRuneSlot_remove(IDragHandler drag, IDropHandler drop)
        {
            Ui_Desc_ItemEquip_RuneSlot from = drag as Ui_Desc_ItemEquip_RuneSlot;

            if (from == null)
                return;

            if (from._userData == null)
                return;

            // Nothing happens in the panel's lock mode or while the warehouse panel is open.
            if (from._ui.rIsLockMode)
                return;

            if (Glb<Ui_WareHouse>.hasInst)
                return;

            // The pack-full check runs only when no copy of this rune is held. With at least one
            // copy already in the save, removal goes ahead even when the rune pack is full.
            if (Game_SaveLoad.getItemNum(from._userData as string, ItemGroup.Rune) == 0)
            {
                if (Bp_dataHelper.IsBackPackFull(ItemGroup.Rune))
                {
                    Ex.showTip(Ex.local("packFull"), Color.yellow, true);
                    return;
                }
            }

            // --------------------------

            string forgeItem = from._ui.rForgeItem;
            int idx = Game_SaveLoad.isEquiped(forgeItem);
            // The worn slot and forge membership are read before removeRune, which changes
            // rForgeItem.
            bool isInSmelt = Glb<Ui_Forge>.hasInst && Glb<Ui_Forge>.Inst.isMatItem(forgeItem);

            // The rune at this slot's _index is removed. Afterwards rForgeItem holds the new
            // equipment string, which the forge and the player receive below.
            from._ui.removeRune(from._index);
            from._ui.refresh();

            if (Glb<Ui_Backpack>.hasInst)
                Glb<Ui_Backpack>.Inst.refresh(true);

            // 符文手动取下可能会出现装备栏刷新不到的情况->所以全体刷新下->如果手动放入能刷新到，就不需要全体刷，BUG记录：点击符文手动放入没有刷新
            if (Glb<Ui_EquipChange>.hasInst)
                Glb<Ui_EquipChange>.Inst.refresh();

            // 同步到锻造槽去
            if (isInSmelt)
            {
                Glb<Ui_Forge>.Inst.updateForgeAndMat(forgeItem, from._ui.rForgeItem);
            }

            // 卸下孔洞音效
            Ex.fmod_play("", Vals_Audio.Inst["onEquipChange"]);

            if (Glb<Ui_Desc_ItemBook>.hasInst)
            {
                Glb<Ui_Desc_ItemBook>.Inst.refresh();
            }

            if (idx != -1)
            {
                // A worn target is pushed to the player again at its slot with its new string.
                Glb<Game_Level>.Inst.rPlayer.setEquip(idx, from._ui.rForgeItem, false);
            }

            // 更新总孔洞数的任务
            object[] equips = Game_SaveLoad.rAllGroupEquips;
            // Filled rune sockets are counted across all group equipment. mark skips an entry
            // equal to the one just counted, so a two-handed item stored twice in a row counts
            // once. For example [W, W, H], with 2 runes on W and 1 on H, gives 3.
            if (equips != null && equips.Length > 0)
            {
                int runeCnt = 0;
                string mark = string.Empty;
                foreach (var e in equips)
                {
                    string equip = e as string;
                    if (mark == equip || equip.isNull())
                        continue;

                    foreach (var rune in Game_ItemEquip_Save.loadStr(equip.toItemData()[1])._rune)
                    {
                        if (rune.isNotNull())
                            runeCnt++;
                    }
                    mark = equip;
                }

                // The total is reported as an inlayRune task event.
                Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.inlayRune, 0, runeCnt);
            }
        }

        // ---------------------------------------------------------------------
        // 将装备放进技能书

        private static void onDrop_backpackSlot_bookSlot(IDragHandler drag, IDropHandler drop)
        {
            Ui_Backpack_Slot from = drag as Ui_Backpack_Slot;
            Ui_Desc_ItemBook_Slot to = drop as Ui_Desc_ItemBook_Slot;

            // -------------------------------
            // 堵TEST版-拖动BUG
            if (!from._ui.rIsDragItem)
                return;
            // -------------------------------

            if (from == null)
                return;

            if (to == null)
                return;

            // 一些状态的排除--仓库界面打开时无法进行召唤书的操作
            if (Glb<Ui_WareHouse>.hasInst)
            {
                // While the warehouse panel is open, the item book takes no drops.
                return;
            }

            // 相同道具拖动的屏蔽
            if (from._userData.Equals(to._itemStrInSlot))
                return;

            string itemStr = from._userData as string;


            // 如果放入过的物品尝试重放
            if (to._ui.isInSlot(itemStr))
            {
                // An item string that the book panel already reports as placed in one of its slots
                // is refused.
                return;
            }


            string[] itemData = Ex.toItemData(itemStr);
            Game_Item forgeItem = Game_Item.getPfb(itemData[0]);

            // --------------------------
            // 检测道具是否匹配 : 这里检测过于苛刻，解锁了一个召唤书，但是其他的碎片匹配的时候就为false了
            BookItemCfg bookCfg = to._itemCfg;
            // The slot's config sets the required id, level and quality; a dragged item must have
            // exactly the configured id.
            Game_Item bookItem = Game_Item.getPfb(bookCfg._itemId);

            // 名称必须为系统配置的名称
            if (forgeItem.name != bookCfg._itemId)
                return;

            // 召唤书不检测稀有度
            {
                // 道具类型匹配
                if (forgeItem.rType == eItemType.equip)
                {
                    Game_ItemEquip_Save s_equip = Game_ItemEquip_Save.loadStr(itemData[1]);
                    // Equipment must reach the configured level and quality; only then does the
                    // slot show the level and store the string.
                    if (s_equip._lv < bookCfg._itemLv)
                        return;

                    if (s_equip._quality < bookCfg._quality)
                        return;

                    to._lv.textSet(Ex.rich("lv", 20) + s_equip._lv, LangPack.rFontL);
                    to._itemStrInSlot = itemStr;
                }
                else if (forgeItem.rType == eItemType.rune)
                {
                    string[] tempData = itemStr.Split('+');

                    // A rune's level is the third '+' field, 1 if absent, and only the level is
                    // compared; quality is not checked for runes.
                    int lv = tempData.getVal<int>(2, 1);
                    if (lv < bookCfg._itemLv)
                        return;

                    to._lv.textSet(Ex.rich("lv", 20) + lv, LangPack.rFontL);
                    to._itemStrInSlot = itemStr;
                }
            }

            // Any check that fails returns before this refresh. An item of another type with a
            // matching id still gets here without the slot changing.
            from._ui.refresh(true);
        }

        // ---------------------------------------------------------------------
        // 拖放: 背包 => 仓库
        private static void onDrop_backpackSlot_toWarehouse(IDragHandler drag, IDropHandler drop)
        {
            Ui_Backpack_Slot from = drag as Ui_Backpack_Slot;

            if (from == null)
                return;

            // 掉落的点不是仓库就无视
            if (drop as Ui_WareHouse_Slot == null && drop as Ui_WareHouse == null)
                return;
            
            if (!from._ui.rIsDragItem)
                return;

            if (from._userData == null)
                return;

            // The item string is handed to the warehouse panel's BackpackToWareHouseSlot.
            Glb<Ui_WareHouse>.Inst.BackpackToWareHouseSlot(from._userData as string); 
        }

        // 拖放: 仓库 => 背包
        private static void onDrop_WarehouseSlot_toBackpack(IDragHandler drag, IDropHandler drop)
        {
            // 界面不存在
            if (!Glb<Ui_WareHouse>.hasInst)
                return;

            // Panel existence is checked first, because the drag state for this direction comes
            // from the warehouse's rSlotMrg, not from the backpack.
            Ui_WareHouse_Slot from = drag as Ui_WareHouse_Slot;
            Ui_Backpack_Slot to = drop as Ui_Backpack_Slot;

            // 系统状态不对
            if (!Glb<Ui_WareHouse>.Inst.rSlotMrg.rIsDragItem)
                return;

            if (from == null)
                return;

            if (to == null)
                return;
            
            if (from.rUserData == null)
                return;

            // The warehouse slot's string is handed to WareHouseToBackpackSlot.
            Glb<Ui_WareHouse>.Inst.WareHouseToBackpackSlot(from.rUserData);
        }

        // 拖放：背包 => 限定道具的装备格子
        private static void onDrop_backpackSlot_toLegendPropEquipSlot(IDragHandler drag, IDropHandler drop)
        {
            
            Ui_Backpack_Slot from = drag as Ui_Backpack_Slot;
            Ui_LegendProp_EquipSlot to = drop as Ui_LegendProp_EquipSlot;

            //无源就无视
            if (from == null)
                return;

            //掉落点不是限定槽就无视
            if (drop as Ui_LegendProp_EquipSlot == null)
                return;


            //不在拖动就无视
            if (!from._ui.rIsDragItem)
                return;

            if (from._userData == null)
                return;

            // The dragged string becomes the legend-prop forge's equip slot data, and a drop sound
            // plays.
            Glb<Ui_LegendPropForge>.Inst.SetEquipSlotData(from._userData as string);
            //拖动音效
            Ex.fmod_play("", Vals_Audio.Inst["onForgeSlotDrop"]);
        }

        //拖动：限定格子 => 背包
        private static void onDrop_legendPropEquipSlot_toackpackSlotIDragHandler(IDragHandler drag, IDropHandler drop)
        {
            Ui_LegendProp_EquipSlot from = drag as Ui_LegendProp_EquipSlot;

            // 无源就无视
            if (from == null)
                return;

            // 掉落点不是背包槽就无视
            if (drop as Ui_Backpack_Slot == null)
                return;
            
            if (from.rUserData == null)
                return;

            // Clearing passes null to SetEquipSlotData, the same call glb_updateItem makes when
            // the old item is in the smelt.
            Glb<Ui_LegendPropForge>.Inst.SetEquipSlotData(null);

            //拖动音效
            Ex.fmod_play("", Vals_Audio.Inst["onUnEquipItem"]);
        }

        /// <summary>
        /// Maps a rune placement result to a localized tip. "rune mutex slot" is matched as a
        /// substring, the other codes exactly, and an unknown code shows nothing.
        /// </summary>
        private static void hintRuneError(string res)
        {
            // A null or empty result shows no tip.
            if (res.isNull())
                return;

            if (res.Contains("rune mutex slot"))
            {
                Ex.showTip(Ex.local("tip_runeMutex"), Color.yellow, true);
            }
            else if (res == "not_match")
            {
                Ex.showTip(Ex.local("tip_runeNotMatch"), Color.yellow, true);
            }
            else if (res == "singleton_rune")
            {
                Ex.showTip(Ex.local("tip_runeSingleton"), Color.yellow, true);
            }
            else if (res == "full")
            {
                Ex.showTip(Ex.local("tip_noRuneSlot"), Color.yellow, true);
            }
        }

        // 拖放并自动更换符文
        public static void onDrop_backpackSlot_descRuneSlot(IDragHandler drag, IDropHandler drop)
        {
            Ui_Backpack_Slot from = drag as Ui_Backpack_Slot;
            Ui_Desc_ItemEquip_RuneSlot to = drop as Ui_Desc_ItemEquip_RuneSlot;

            // --------------------------
            if (from == null)
                return;

            // 必须放在技巧面板槽里
            if (to == null)
                return;

            if (from._userData == null)
                return;

            // A slot with its lock overlay active, or a panel in lock mode, takes no drops.
            if (to._lock.gameObject.activeSelf)
                return;

            if (to._ui.rIsLockMode)
                return;

            if (from._userData.Equals(to._userData))
                return;

            // 仓库界面存在时不处理
            if (Glb<Ui_WareHouse>.hasInst)
            {
                return;
            }

            // --------------------------
            string itemStr = from._userData as string;
            string[] itemData = Ex.toItemData(itemStr);
            Game_Item item = Game_Item.getPfb(itemData[0]);

            // 源道具不是符文就无视
            if (!(item as Game_ItemRune))
                return;


            // 检测目标装备是否被装备中, 如果被装备中，要要更新角色身上的穿戴信息
            string forgeItem = to._ui.rForgeItem;
            int idx = Game_SaveLoad.isEquiped(forgeItem);

            // 目标装备穿戴中，且在锻造槽中案
            bool isInSmelt = Glb<Ui_Forge>.hasInst && Glb<Ui_Forge>.Inst.isMatItem(forgeItem);

            // This places the rune at this slot's own _index, while a drop on the whole panel lets
            // autoPlaceRune choose the socket.
            string notice = to._ui.addRune(itemStr, to._index, false);
            if (notice == "ok")
            {
                // 符文手动放入可能会出现装备栏刷新不到的情况->所以全体刷新下->如果手动放入能刷新到，就不需要全体刷，BUG记录：点击符文手动放入没有刷新
                if (Glb<Ui_EquipChange>.hasInst)
                    Glb<Ui_EquipChange>.Inst.refresh();

                // 同步到锻造槽去
                if (isInSmelt)
                {
                    // The forge replaces the material string it held for the old equipment string.
                    Glb<Ui_Forge>.Inst.updateForgeAndMat(forgeItem, to._ui.rForgeItem);
                }

                if (Glb<Ui_Desc_ItemBook>.hasInst)
                {
                    Glb<Ui_Desc_ItemBook>.Inst.refresh();
                }

                if (idx != -1)
                {
                    Glb<Game_Level>.Inst.rPlayer.setEquip(idx, to._ui.rForgeItem, false);
                }

                // Both panels refresh only on success; after a failure only the backpack hint is
                // cleared.
                from._ui.refresh(true);
                to._ui.refresh();

                // 符文更换成功音效
                Ex.fmod_play("", Vals_Audio.Inst["onRunePlaceSucc"]);
            }
            else
            {
                hintRuneError(notice);
                // 符文更换失败音效
                Ex.fmod_play("", Vals_Audio.Inst["onRunePlaceFail"]);

                // On failure the result code is also logged after the tip and the fail sound.
                Ex.log(notice, Color.white, "add rune faile : ");
            }

            from._ui.notifyHint(null);


            // 更新总孔洞数的任务
            object[] equips = Game_SaveLoad.rAllGroupEquips;
            // The inlay count is recomputed after every attempt, success or failure, with the same
            // rule that skips an entry equal to the one before it.
            if (equips != null && equips.Length > 0)
            {
                int runeCnt = 0;
                string mark = string.Empty;
                foreach (var e in equips)
                {
                    string equip = e as string;
                    if (mark == equip || equip.isNull())
                        continue;

                    foreach (var rune in Game_ItemEquip_Save.loadStr(equip.toItemData()[1])._rune)
                    {
                        if (rune.isNotNull())
                            runeCnt++;
                    }
                    mark = equip;
                }

                Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.inlayRune, 0, runeCnt);
            }
        }
    }
}
