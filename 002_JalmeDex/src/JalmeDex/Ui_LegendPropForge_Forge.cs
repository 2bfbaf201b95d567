/*
 * Runs the forge mode of a legend-property forging screen: the player puts an equipment item with
 * no legend random property into the equip slot, and one legend essence is spent to generate that
 * property. Show stores the owning screen and resets its widgets. SetEquipSlotData validates and
 * fills the slot. BtnOk checks the slot and the essence count, then opens a confirmation box and a
 * login check that lead to ForgeLegendProp. Forging rewrites the item's save string, saves, and
 * blocks UI input until a timer fires after the bomb effect, which resets the screen and opens the
 * item description.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
 
namespace JalmeDex
{
    public class Ui_LegendPropForge_Forge : LegendPropForgeUiBase
    {
        /// <summary>
        /// Item id of the consumable; it is used to count owned essence, to look up its display
        /// name, and one of it is removed per forge.
        /// </summary>
        private const string _smeltName = "equip_smelt_legendEssence";
 
        /// <summary>
        /// Set by Show; every other method dereferences it, so Show must run first.
        /// </summary>
        private Ui_LegendPropForge _ui = null;
 
        public override void Show(Ui_LegendPropForge ui) {
            _ui = ui;
            _systemType = eSystemType.forge;
            ResetUi();
        }
 
        protected void ResetUi() {
            _ui._bgState.Change("forge");
            // Read before the slot is cleared, so the backpack is refreshed only when the slot
            // held an item.
            bool existEquipSlot = _ui._equipSlot.rUserData.isNotNull();
 
            _ui._equipSlot.wUserData = "";
            _ui._equipSlotState.Change("noneState");
            _ui._equipHint.gameObject.SetActive(true);
            _ui.SetEquipHint("Ui_LegendPropForge_equipHint");
            _ui._smeltSlot.ShowLock(eSystemType.forge);
            _ui._btnOkState.Change("notClick");
            _ui._btnOkState.Change("notCost");
            if (existEquipSlot) {
                CommonCode.Glb<Ui_Backpack>.Inst.refresh(true);
            }
            _ui._btnOkText.textSetLocal("Ui_LegendPropForge_btnOkForge");
            _ui._btnOkText.MyBestFit();
            // The background effect is created on the first reset and only toggled afterwards;
            // Hide deactivates it without a null check.
            if (_ui._fxForgeRootBg == null) {
                _ui._fxForgeRootBg = _ui.CreateFx(_ui._refFxForgeRootBg, _ui._rootFx, true);
            }
            else {
                _ui._fxForgeRootBg.SetActive(true);
            }
        }
 
        public override void Hide() {
            _ui._smeltSlot.Hide();
            _ui._fxForgeRootBg.SetActive(false);
 
            // The bomb effect exists only after the first forge.
            if (_ui._fxBomb != null) {
                _ui._fxBomb.gameObject.SetActive(false);
            }
        }
 
        public override void BtnOk() {
            // Only checks that the slot is filled and essence is owned; item eligibility is
            // checked in SetEquipSlotData and again in ForgeLegendProp.
            if (_ui._equipSlot.rUserData.isNull()) {
                Ex.showTip(CommonCode.Ex.local("hint_legendProp_noEquip_forge"), Color.yellow);
                return;
            }
 
            Game_Item item = Game_Item.getPfb(_smeltName);
            int smeltNum = Game_SaveLoad.getItemNumInAnyGroup(_smeltName);
 
            if (smeltNum == 0) {
                Ex.showTip(string.Format(CommonCode.Ex.local("hint_legendPropForge_smeltDeficiency"), CommonCode.Ex.local(item.rGameName)), Color.yellow);
                return;
            }
 
            Game_ExFunc.popMsgBox("hint", "ui_hint_legendEssenceConfirm", "ok", false, () => {
                Ex_DataNetOp.checkIsLogin(() => {
                    ForgeLegendProp();
                });
            });
        }
 
        protected void ForgeLegendProp() {
            string itemStr = _ui._equipSlot.rUserData;
 
            // Returns silently when the item count is zero or less and isGroupEquiped reports -1.
            if (Game_SaveLoad.getItemNumInAnyGroup(itemStr) <= 0 && Game_SaveLoad.isGroupEquiped(itemStr) == -1) {
                return;
            }
            // Index 0 holds the prefab id and index 1 holds the equipment save text.
            string[] itemStrArray = Ex.toItemData(itemStr);
            Game_Item itemPfb = Game_Item.getPfb(itemStrArray[0]);
            if (itemPfb == null || itemPfb.rType != eItemType.equip) {
                return;
            }
 
            Game_ItemEquip item = itemPfb as Game_ItemEquip;
            if (item == null) {
                return;
            }
            Game_ItemEquip_Save saveEx = Game_ItemEquip_Save.loadStr(itemStrArray[1]);
            if (saveEx == null) {
                return;
            }
            // An item that already has a legend property is left unchanged, even if the slot was
            // filled earlier.
            if (saveEx.rRandPropLegend.isNotNull()) {
                return;
            }
            // Order: generate the property, rebuild the item string, replace the old save entry,
            // remove one essence, then persist.
            saveEx.genRandPropLegend(item, GenEquipType.Smelt);
            string newItemStr = Game_ItemEquip.updateSaveData(itemStr, saveEx);
            Check.UpdateEquipSave(itemStr, newItemStr);
            Game_SaveLoad.addItem(_smeltName, -1, true);
            Game_SaveLoad.save();
          
            // The first forge creates the effect; later forges re-enable it and replay it.
            if (_ui._fxBomb == null) {
                _ui._fxBomb = _ui.CreateFx(_ui._refFxBomb, _ui._root, true).GetComponent<ParticleSystem>();
            }
            else {
                _ui._fxBomb.gameObject.SetActive(true);
                _ui._fxBomb.Play();
            }
 
            Ex.fmod_eventPlay("", "UI/ui_essence_build");
            // Input stays off for _fxBombInterval; only the timer callback turns it back on.
            UIEventSystem.EnableInput = false;
            _ui.AddCreateTimer(() => {
                UIEventSystem.EnableInput = true;
                _ui._equipSlot.wUserData = "";
                ResetUi();
                CommonCode.Glb<Ui_Backpack>.Inst.refresh(true);
                _ui._equipItemPanel.gameObject.SetActive(true);
                _ui._forgeItemIcon.sprite = item.rIcon;
                _ui._forgeItemIcon.SetNativeSize();
                Material mat = CommonCode.ResLoader.Load<Material>("uiItemGlow");
                _ui._forgeItemIcon.material = mat;
                // The tint is chosen by indexing the bright quality colours with the quality cast
                // to int.
                _ui._forgeItemIcon.material.SetColor("_TintColor", Vals.Inst._itemQuaColorBright[(int)saveEx._quality]);
                Game_ExFunc.popItemDesc(newItemStr, "forge", () => {
                    try {
                        // The description closes later, possibly after the forge screen is gone,
                        // so the instance is checked and any exception is logged.
                        if (CommonCode.Glb<Ui_LegendPropForge>.hasInst) {
                            CommonCode.Glb<Ui_LegendPropForge>.Inst._equipItemPanel.gameObject.SetActive(false);
                        }
                    }
                    catch (Exception ex) {
                        Debug.LogError("Ui_LegendPropForge_" + ex.ToString());
                    }
                });
            }, _ui._fxBombInterval);
        }
 
        /// <summary>
        /// Returns false for an empty string, a non-equipment prefab, or unreadable save data. It
        /// also returns false, with a tip, when the item already has a legend property.
        /// </summary>
        protected bool CheckEquipSlotData(string itemStr) {
            if (itemStr.isNull()) {
                return false;
            }
 
            string[] itemStrArray = Ex.toItemData(itemStr);
            Game_Item itemPfb = Game_Item.getPfb(itemStrArray[0]);
            if (itemPfb == null || itemPfb.rType != eItemType.equip) {
                return false;
            }
 
            Game_ItemEquip_Save equipSave = Game_ItemEquip_Save.loadStr(itemStrArray[1]);
            if (equipSave == null) {
                return false;
            }
            if (equipSave.rRandPropLegend.isNotNull()) {
                Ex.showTip(CommonCode.Ex.local("ui_hint_cantLegendEssence1"), Color.yellow);
                return false;
            }
            return true;
        }
 
        public override void SetEquipSlotData(string itemStr) {
            // An empty string clears the slot. An invalid item returns early and leaves the
            // current slot contents as they were.
            if (itemStr.isNull()) {
                ResetUi();
                return;
            }
            if (CheckEquipSlotData(itemStr) == false) {
                return;
            }
            _ui._equipSlot.Refresh(itemStr, true);
            _ui._equipSlotState.Change("existState");
            Game_Item item = Game_Item.getPfb(_smeltName);
            int smeltNum = Game_SaveLoad.getItemNumInAnyGroup(_smeltName);
            _ui._smeltSlot.ShowUnlock(eSystemType.forge, item, smeltNum);
            // The button becomes clickable only with at least one essence; notCost is applied
            // after either branch.
            if (smeltNum > 0) {
                _ui._btnOkState.Change("canClick");
            }
            else {
                _ui._btnOkState.Change("notClick");
                Ex.showTip(string.Format(CommonCode.Ex.local("hint_legendPropForge_smeltDeficiency"), CommonCode.Ex.local(item.rGameName)), Color.yellow);
            }
            _ui._btnOkState.Change("notCost");
            _ui._equipHint.gameObject.SetActive(false);
            CommonCode.Glb<Ui_Backpack>.Inst.refresh(true);
        }
    }
}
