/*
 * Runs the mintmark mode of the legend prop forge panel, where an essence the player owns is
 * stamped onto an equipment item that has no legend prop yet, at a gold cost. All shared state
 * lives on the Ui_LegendPropForge passed to Show, so Show must run before any other method here.
 * SetEquipSlotData checks the dropped item and builds _propList. ShowPropListView opens a chooser
 * whose SelectProp callback fills the two selection fields. BtnOk checks the item, the selection,
 * the essence stock and the gold, then asks for confirmation and a login before RefineLegendProp.
 * RefineLegendProp rewrites the item's save string, spends one essence and the cost, saves, plays
 * effects and resets the panel after a timer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

namespace JalmeDex
{
    public class Ui_LegendPropForge_Mintmark : LegendPropForgeUiBase
    {
        /// <summary>
        /// Set only by Show. Every other method dereferences it, so calling them first fails.
        /// </summary>
        private Ui_LegendPropForge _ui;

        /// <summary>
        /// Chosen essence config and its saved record, which holds the stock _num and the _maxVal
        /// stamped onto the item. Both stay null until SelectProp runs, and ResetUi, Hide and
        /// SetEquipSlotData clear them again. BtnOk refuses to proceed unless both are set.
        /// </summary>
        protected Vals_LegendProp.legendProp _selectPropData;
        protected LegendPropForgeSaveData _selectPropSaveData;

        /// <summary>
        /// Essences that are valid for the current item and have a stock above zero. It is rebuilt
        /// on each SetEquipSlotData and handed to the chooser view.
        /// </summary>
        List<Vals_LegendProp.legendProp> _propList = new List<Vals_LegendProp.legendProp>();

        public override void Show(Ui_LegendPropForge ui)
        {
            _ui = ui;
            _systemType = eSystemType.mintmark;

            ResetUi();
        }

        /// <summary>
        /// Returns the panel to its empty state: no item, prop slot locked, OK button disabled but
        /// showing the gold cost, and background effect visible.
        /// </summary>
        protected void ResetUi()
        {
            _ui._bgState.Change("mintmark");

            //管理物品栏
            bool isEquipSlotHasData = CommonCode.Ex.isNotNull(_ui._equipSlot.rUserData);

            // The slot was read into isEquipSlotHasData just above, before this clear. After the
            // clear there would be no way to tell whether the backpack needs redrawing.
            _ui._equipSlot.wUserData = "";
            _ui._equipSlotState.Change("noneState");
            _ui._equipHint.gameObject.SetActive(true);
            _ui.SetEquipHint("Ui_LegendPropForge_equipHint");
            // These are two separate state changes. The first disables the button, and the second
            // picks the variant that shows the gold cost written on the next line.
            _ui._btnOkState.Change("notClick");
            _ui._btnOkState.Change("hasCost");
            CommonCode.Ex.textSet(_ui._btnOkCostText, Vals.Inst._exVals._legendPropForgeMintmarkCost.ToString());

            //装备栏存在物品
            if (isEquipSlotHasData)
            {
                CommonCode.Glb<Ui_Backpack>.Inst.refresh();
            }

            //道具栏关闭
            _ui._propSlot.ShowLock(LegendPropForgeUiBase.eSystemType.mintmark);

            //选择数据清除
            _selectPropSaveData = null;
            _selectPropData = null;

            CommonCode.Ex.textSetLocal(_ui._btnOkText, "Ui_LegendPropForge_btnOkMintmark");
            _ui._btnOkText.MyBestFit();

            // The background effect is created on first use and only reactivated afterwards. Hide
            // relies on it existing.
            if (_ui._fxMintmarkRootBg == null)
            {
                _ui._fxMintmarkRootBg = _ui.CreateFx(_ui._refFxMintmarkRootBg, _ui._rootFx, true);
            }
            else
            {
                _ui._fxMintmarkRootBg.SetActive(true);
            }
        }

        public override void Hide()
        {
            _selectPropSaveData = null;
            _selectPropData = null;

            _ui._propSlot.Hide();

            // Assumes ResetUi already created this effect through Show.
            _ui._fxMintmarkRootBg.SetActive(false);

            // The explosion effect exists only after a first successful mintmark.
            if (_ui._fxBomb != null)
            {
                _ui._fxBomb.gameObject.SetActive(false);
            }
        }

        public override void BtnOk()
        {
            if (CommonCode.Ex.isNull(_ui._equipSlot.rUserData))
            {
                Ex.showTip(CommonCode.Ex.local("hint_legendProp_noEquip_mintmark"), Color.yellow);
                return;
            }

            if (_selectPropSaveData == null || _selectPropData == null)
            {
                Ex.showTip(CommonCode.Ex.local("hint_legendProp_nullSelectProp_mintmark"), Color.yellow);
                return;
            }

            // Stock is checked again at click time instead of relying on the count seen when the
            // essence was selected.
            if (LegendPropForgeSave.instance.GetPropNum(_selectPropData._id) <= 0)
            {
                Ex.showTip(CommonCode.Ex.local("hint_legendProp_propDeficiency"), Color.yellow);
                return;
            }

            //钱不够
            if (Vals.Inst._exVals._legendPropForgeMintmarkCost > Game_SaveLoad.rwGold)
            {
                Ex.showTip(CommonCode.Ex.local("tip_needMoreGold"), Color.yellow);
                return;
            }

            // The mintmark runs only after the user confirms and the login check passes, through
            // the nested callbacks.
            Game_ExFunc.popMsgBox("hint", "ui_legendPropForge_btnOkMsg_mintmark", "ok", false,
                () =>
                {
                    Ex_DataNetOp.checkIsLogin(
                        () =>
                        {
                            RefineLegendProp();
                        });
                });
        }

        protected void RefineLegendProp()
        {
            string itemStr = _ui._equipSlot.rUserData;
            // Proceeds if the item is either still in a backpack group or equipped. For example, a
            // count of 0 with an equipped group index of 2 still continues.
            if (Game_SaveLoad.getItemNumInAnyGroup(itemStr) <= 0 && Game_SaveLoad.isGroupEquiped(itemStr) == -1)
            {
                return;
            }

            string[] itemStrSplit = Ex.toItemData(itemStr);
            Game_Item playerItem = Game_Item.getPfb(itemStrSplit[0]);
            if (playerItem == null || (playerItem.rType != eItemType.equip))
            {
                return;
            }

            Game_ItemEquip playerItemEquip = playerItem as Game_ItemEquip;
            if (playerItemEquip == null)
            {
                return;
            }

            Game_ItemEquip_Save equipSave = Game_ItemEquip_Save.loadStr(itemStrSplit[1]);
            if (equipSave == null)
            {
                return;
            }

            // An item that already has a legend prop stops here silently. CheckEquipSlotData shows
            // a tip for this case earlier.
            if (CommonCode.Ex.isNotNull(equipSave.rRandPropLegend))
            {
                return;
            }

            string propLegendId = _selectPropData._id;
            // Stamps the chosen essence with the saved _maxVal. The new save is then packed into a
            // new item string, and Check.UpdateEquipSave replaces the old string with it.
            equipSave.genRandPropLegend(playerItemEquip, propLegendId, _selectPropSaveData._maxVal);
            string newItemStr = Game_ItemEquip.updateSaveData(itemStr, equipSave);
            Check.UpdateEquipSave(itemStr, newItemStr);

            LegendPropForgeSave.instance.SubPropNum(propLegendId, 1);

            Game_SaveLoad.rwGold -= Vals.Inst._exVals._legendPropForgeMintmarkCost;

            // Saving happens after the item, essence and gold changes, so one write holds all
            // three.
            Game_SaveLoad.save(true);
            Ex_DataNetOp.SendMergeLog(DataNet.LogTag.Action, "精华刻印", string.Format("{0},{1},{2}", propLegendId, itemStrSplit[0], equipSave._id));

            Ex.fmod_eventPlay("", "UI/ui_essence_build");

            // The first run creates and places the particle system. Later runs reactivate it and
            // call Play.
            if (_ui._fxBomb == null)
            {
                _ui._fxBomb = _ui.CreateFx(_ui._refFxBomb, _ui._root, true).GetComponent<ParticleSystem>();
            }
            else
            {
                _ui._fxBomb.gameObject.SetActive(true);
                _ui._fxBomb.Play();
            }

            // Input stays blocked for _fxBombInterval until the timer callback below turns it back
            // on.
            UIEventSystem.EnableInput = false;
            _ui.AddCreateTimer(() =>
            {
                UIEventSystem.EnableInput = true;

                // Clearing the slot first makes ResetUi see an empty slot and skip its own
                // backpack refresh, which is why the refresh is done explicitly below.
                _ui._equipSlot.wUserData = "";

                ResetUi();

                CommonCode.Glb<Ui_Backpack>.Inst.refresh();

                _ui.showGemGold();

                _ui._equipItemPanel.gameObject.SetActive(true);
                _ui._forgeItemIcon.sprite = playerItemEquip.rIcon;
                _ui._forgeItemIcon.SetNativeSize();

                // Shows the forged item's icon with a glow material, tinted by the colour indexed
                // by the item's quality.
                var iconMat = CommonCode.ResLoader.Load<Material>("uiItemGlow");
                _ui._forgeItemIcon.material = iconMat;
                _ui._forgeItemIcon.material.SetColor("_TintColor",
                    Vals.Inst._itemQuaColorBright[(int)equipSave._quality]);

                // The close callback hides the item panel only if the forge UI still exists. Any
                // exception is logged and not propagated.
                Game_ExFunc.popItemDesc(newItemStr, "forge", () =>
                {
                    try
                    {
                        if (CommonCode.Glb<Ui_LegendPropForge>.hasInst)
                        {
                            CommonCode.Glb<Ui_LegendPropForge>.Inst._equipItemPanel.gameObject.SetActive(false);
                        }
                    }
                    catch (System.Exception e)
                    {
                        UnityEngine.Debug.LogError("Ui_LegendPropForge_" + e);
                    }
                }, true);

                Game_ExFunc.sendGa("LegendPropForge", new string[] { "legendPropUse", propLegendId });
            }, _ui._fxBombInterval);
        }

        /// <summary>
        /// An empty string resets the panel. An item that fails the checks leaves the panel
        /// unchanged.
        /// </summary>
        public override void SetEquipSlotData(string itemStr)
        {
            if (CommonCode.Ex.isNull(itemStr))
            {
                ResetUi();
                return;
            }

            if (!CheckEquipSlotData(itemStr))
            {
                return;
            }

            _ui._equipSlot.Refresh(itemStr);
            _ui._equipSlotState.Change("existState");
            _ui._equipHint.gameObject.SetActive(false);

            //检查是否有属性精华可以刻印
            _propList.Clear();
            // Keeps only the valid essences with stock. For example, three valid essences with one
            // at 0 gives a list of two, so isCanSelect is true.
            var propDataList = Vals_LegendProp.Inst.getValidLegendProp(itemStr);
            foreach (var propData in propDataList)
            {
                if (LegendPropForgeSave.instance.GetPropNum(propData._id) > 0)
                {
                    _propList.Add(propData);
                }
            }
            var isCanSelect = _propList.Count > 0;

            // The slot wires ShowPropListView as its click handler only when something can be
            // selected.
            _ui._propSlot.ShowAdd(eSystemType.mintmark, isCanSelect, ShowPropListView);

            // Any earlier selection is dropped because it belonged to the previous item.
            _selectPropSaveData = null;
            _selectPropData = null;
            _ui._btnOkState.Change("notClick");
            _ui._btnOkState.Change("hasCost");
            CommonCode.Glb<Ui_Backpack>.Inst.refresh();
        }

        /// <summary>
        /// Returns false without a tip for a non-equipment item or an unreadable save. A tip is
        /// shown only when a legend prop is already present.
        /// </summary>
        protected bool CheckEquipSlotData(string itemStr)
        {
            if (CommonCode.Ex.isNull(itemStr))
            {
                return false;
            }

            string[] itemStrSplit = Ex.toItemData(itemStr);
            Game_Item playerItem = Game_Item.getPfb(itemStrSplit[0]);
            if (playerItem == null || playerItem.rType != eItemType.equip)
            {
                return false;
            }

            Game_ItemEquip_Save equipSave = Game_ItemEquip_Save.loadStr(itemStrSplit[1]);
            if (equipSave == null)
            {
                return false;
            }

            if(CommonCode.Ex.isNotNull(equipSave.rRandPropLegend))
            {
                Ex.showTip(CommonCode.Ex.local("ui_hint_cantLegendEssence1"), Color.yellow);
                return false;
            }

            return true;
        }

        protected void ShowPropListView()
        {
            // An empty list opens nothing.
            if(_propList.Count <= 0)
            {
                return;
            }

            // Instantiates the list prefab and passes it the shared _propList and the SelectProp
            // callback.
            CommonCode.Glb.glbInst(Vals_LegendProp.Inst._uiLegendPropList.loaded).GetComponent<Ui_LegendProp_EquipPropList>().
                Init(_propList, Ui_LegendProp_EquipPropList.eEquipPropListType.Mintmark, CommonCode.Ex.local("ui_legendProp_EquipPropList_select"), SelectProp);
        }

        protected void SelectProp(Vals_LegendProp.legendProp propData)
        {
            _selectPropData = propData;
            _selectPropSaveData = LegendPropForgeSave.instance.GetPropData(propData._id);

            // The icon background colour is indexed by the essence's allowed quality.
            Color iconBgColor = Vals_LegendProp.Inst._descBgColor[(int)propData._allowQuality];
            string desMsg = Vals_LegendProp.Inst.GetRandPropDesNotRangeVal(_selectPropData._id, _selectPropSaveData._maxVal);

            // Stock is passed as maxNum and curNum defaults to 1. A stock of 3 shows "3/1" in the
            // sufficient colour.
            _ui._propSlot.ShowUnlock(eSystemType.mintmark, _selectPropSaveData._num, iconBgColor, desMsg);

            // The button is enabled only when gold covers the cost. Otherwise it stays in the
            // notClick state set earlier.
            if (Vals.Inst._exVals._legendPropForgeMintmarkCost <= Game_SaveLoad.rwGold)
            {
                _ui._btnOkState.Change("canClick");
            }
        }
    }
}
