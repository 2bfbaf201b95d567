/*
 * Runs the intensify mode of the legend-prop forge window. The player places a piece of equipment
 * that has a legend property, chooses how many material units to spend, and on confirmation the
 * property's stored value is raised while gold, materials and prop stock are deducted.
 * SetEquipSlotData validates the item through CheckEquipSlotData, which also decides whether the
 * normal value or the Ex value is raised, then fills the slots and the cost. SmeltNumChange
 * updates the preview as the count changes, and BtnOk checks stock, asks for confirmation and
 * login, then calls RefineLegendProp. Show must run first, because every method reads _ui.
 */
using System;
using CommonCode;
using DataNet;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_LegendPropForge_Intensify : LegendPropForgeUiBase
    {
        /// <summary>
        /// Item names of the two materials. _smeltName is used when the normal value is raised and
        /// _smeltExName when the Ex value is raised; both the stock lookups and the deduction go
        /// through these names.
        /// </summary>
        const string _smeltName = "equip_smelt_legendGrow";
        const string _smeltExName = "equip_smelt_legendCast";
        
        /// <summary>
        /// Host window, assigned only in Show. Every other method dereferences it.
        /// </summary>
        Ui_LegendPropForge _ui;
        protected int _propNum;
        protected int _smeltNum;

        /// <summary>
        /// Tells whether this session raises the Ex value instead of the normal one.
        /// CheckEquipSlotData sets it when an item is accepted and ResetUi sets it back to false,
        /// so it selects the cost, material, value range and effect in every later method.
        /// </summary>
        bool _isLegendPropEx = false;
        public override void Show(Ui_LegendPropForge ui)
        {
            _ui = ui;
            _systemType = LegendPropForgeUiBase.eSystemType.intensify;
            ResetUi();
        }

        /// <summary>
        /// Returns the panel to its empty state: no equipment, locked slots, button not clickable,
        /// normal cost shown. It is also called after an intensify finishes and when an empty item
        /// string is set.
        /// </summary>
        protected void ResetUi()
        {
            _ui._bgState.Change("intensify");
            // This is read before the next line clears rUserData, because after the clear it would
            // always be false and the backpack would never get the refresh below.
            bool needRefreshBackpackUi = Ex.isNotNull(_ui._equipSlot.rUserData);
            _ui._equipSlot.wUserData = "";
            _ui._equipSlotState.Change("noneState");
            _ui._equipHint.gameObject.SetActive(true);
            _ui.SetEquipHint("Ui_LegendPropForge_equipHint3");
            _ui._propSlot.ShowLock(LegendPropForgeUiBase.eSystemType.intensify);
            _ui._smeltSlot.ShowLock(LegendPropForgeUiBase.eSystemType.intensify);
            
            
            _ui._btnOkState.Change("notClick");
            _ui._btnOkState.Change("hasCost");
            _isLegendPropEx = false;
            // _isLegendPropEx was just reset to false, so the normal intensify cost is shown here,
            // not the Ex cost.
            int curCost = (int)Vals.Inst._exVals._legendPropForgeIntensifyCost;
            Ex.textSet(_ui._btnOkCostText, curCost.ToString());
            
            
            //由于isLegendPropEx默认会置为false，所以ui_backpack的状态异常要刷新
            //为了不多刷新一次（.Refresh()里有DelayAction延时刷新），需要在这里先判断一下
            //并把刷新代码块放到最后刷新
            if (needRefreshBackpackUi)
            {
                CommonCode.Glb<Ui_Backpack>.Inst.refresh();
            }
            
            Ex.textSetLocal(_ui._btnOkText, "Ui_LegendPropForge_btnOkIntensify");
            _ui._btnOkText.MyBestFit();
            
            // The background effect is created once and then only toggled. Any Ex background left
            // over from a previous item is hidden below.
            if (_ui._fxIntensifyRootBg == null)
            {
                _ui._fxIntensifyRootBg =
                    _ui.CreateFx(_ui._refFxIntensifyRootBg, _ui._rootFx);
            }
            else
            {
                _ui._fxIntensifyRootBg.SetActive(true);
            }
            
            if (_ui._fxIntensifyExRootBg != null)
            {
                _ui._fxIntensifyExRootBg.SetActive(false);
            }
            
            // Stops the looping sound that SetEquipSlotData starts under this key when an Ex item
            // is placed.
            Ex.fmod_stop("legendPropIntensify_setEquip");
        }

        /// <summary>
        /// Hides both slots and deactivates every intensify effect that exists. Each effect is
        /// created lazily, which is why most of them are null-checked first.
        /// </summary>
        public override void Hide()
        {
            _ui._propSlot.Hide();
            _ui._smeltSlot.Hide();
            
            _ui._fxIntensifyRootBg.SetActive(false);
            if (_ui._fxIntensifyExRootBg != null)
            {
                _ui._fxIntensifyExRootBg.SetActive(false);
            }
            if (_ui._fxIntensifySetEquip != null)
            {
                _ui._fxIntensifySetEquip.SetActive(false);
            }
            if (_ui._fxIntensifyExBomb != null)
            {
                _ui._fxIntensifyExBomb.gameObject.SetActive(false);
            }
            if (_ui._fxIntensifyUpgradeBomb != null)
            {
                _ui._fxIntensifyUpgradeBomb.gameObject.SetActive(false);
            }
            if (_ui._fxIntensifyBomb != null)
            {
                _ui._fxIntensifyBomb.gameObject.SetActive(false);
            }

            Ex.fmod_stop("legendPropIntensify_setEquip");
        }

        /// <summary>
        /// Runs the checks the player can see, in order: an equipment is placed, there is enough
        /// gold, there is enough prop stock and there are enough materials. Each failure shows a
        /// yellow tip and stops. Only after the confirmation box and the login check does
        /// RefineLegendProp run.
        /// </summary>
        public override void BtnOk()
        {
            if (Ex.isNull(_ui._equipSlot.rUserData))
            {
                Ex.showTip(Ex.local("hint_legendProp_noEquip_intensify"),
                    Color.yellow);
                return;
            }

            // The total cost scales with the chosen count. For example, a unit cost of 500 with
            // _curSmeltNum 3 needs at least 1500 gold.
            int curCost = (int)(_isLegendPropEx ? Vals.Inst._exVals._legendPropForgeIntensifyExCost : Vals.Inst._exVals._legendPropForgeIntensifyCost);
            if (curCost * _curSmeltNum > Game_SaveLoad.rwGold)
            {
                Ex.showTip(Ex.local("tip_needMoreGold"), Color.yellow);
                return;
            }
            if (LegendPropForgeSave.instance.GetPropNum(_ui._equipSlot.rEquipSave.rRandPropLegend) < _curSmeltNum)
            {
                Ex.showTip(Ex.local("hint_legendProp_propDeficiency"),
                    Color.yellow);
                return;
            }

            Game_Item curSmelt = null;
            int curSmeltNum = 0;
            // The material and its stock follow the same Ex choice as the cost, so the check
            // matches what RefineLegendProp will deduct.
            if (_isLegendPropEx)
            {
                curSmelt = Game_Item.getPfb(_smeltExName);
                curSmeltNum = Game_SaveLoad.getItemNumInAnyGroup(_smeltExName);
            }
            else
            {
                curSmelt = Game_Item.getPfb(_smeltName);
                curSmeltNum = Game_SaveLoad.getItemNumInAnyGroup(_smeltName);
            }
            if (curSmeltNum < _curSmeltNum)
            {
                Ex.showTip(string.Format(Ex.local("hint_legendPropForge_smeltDeficiency"),
                    Ex.local(curSmelt.rGameName)), Color.yellow);
                return;
            }

            Game_ExFunc.popMsgBox("hint", "ui_legendPropForge_btnOkMsg_intensify",
                "ok", false, () =>
                {
                    Ex_DataNetOp.checkIsLogin(() =>
                    {
                        RefineLegendProp();
                    });
                });
        }

        /// <summary>
        /// Raises the stored property value of the placed equipment and deducts the spending. It
        /// plays one of three effects, locks input, and after the effect time shows the result,
        /// resets the panel and sends analytics. The guard returns below leave without a tip and
        /// without any deduction.
        /// </summary>
        protected void RefineLegendProp()
        {
            //约定：传入的itemStr一定有key，并且为可强化词条的装备
            string itemStr = _ui._equipSlot.rUserData;

            // The item must still be held in some group or be equipped, with -1 meaning not
            // equipped. This is checked again because the confirmation and login callbacks run
            // later than BtnOk's checks.
            if (Game_SaveLoad.getItemNumInAnyGroup(itemStr) <= 0 && Game_SaveLoad.isGroupEquiped(itemStr) == -1)
            {
                return;
            }

            Game_Item item = _ui._equipSlot.rItem;
            if (item == null || item.rType != eItemType.equip)
            {
                return;
            }

            Game_ItemEquip equip = item as Game_ItemEquip;
            if (equip == null)
            {
                return;
            }

            Game_ItemEquip_Save save = _ui._equipSlot.rEquipSave;
            if (save == null)
            {
                return;
            }

            if (Ex.isNull(save.rRandPropLegend))
            {
                return;
            }

            string propLegendId = save.rRandPropLegend;
            
            var cfg = Vals_LegendProp.Inst.GetLegendPropCfg(propLegendId);

            // Only the first entry of the range list is used, matching CheckEquipSlotData and
            // SmeltNumChange.
            ValMinMax minMaxVal;
            if (_isLegendPropEx)
            {
                minMaxVal = cfg._valRangeEx[0];
            }
            else
            {
                minMaxVal = cfg._valRange[0];
            }

            float range = minMaxVal._max - minMaxVal._min;
            // The stored value is a fraction where 1 is the top, since GetPropValFloat(id, 1)
            // gives the maximum below. For example, _min 10 and _max 30 give a range of 20 and
            // 1/20 = 0.05 per step. That is passed through .max with the configured add value and
            // then multiplied by the count.
            float addVal = (1.0f / range).max(Vals.Inst._exVals._legendPropForgeIntensifyAddVal) * _curSmeltNum;
            float curVal = 0;
            float endVal = 0;
            // This is read before genRandPropLegend rewrites the save, so it reflects the state
            // before this intensify.
            bool isFirstIntensify = !save.rRandPropLegendIsIntensify;//是否是首次强化，用于GA埋点
            if (_isLegendPropEx)
            {
                curVal = save.rRandPropLegendExVal;
                // endVal is kept for the analytics bucket sent after the effect. The same capped
                // sum is passed to the gen call on the next line.
                endVal = (save.rRandPropLegendExVal + addVal).min(1f);
                save.genRandPropExLegend(equip, propLegendId,
                    (save.rRandPropLegendExVal + addVal).min(1f));
            }
            else
            {
                curVal = save.rRandPropLegendVal;
                endVal = (save.rRandPropLegendVal + addVal).min(1f);
                save.genRandPropLegend(equip, propLegendId,
                    (save.rRandPropLegendVal + addVal).min(1f));
            }
            
            // The item string embeds the save data, so a new string is built and swapped in for
            // the old one before the stock, gold and material deductions. A single
            // Game_SaveLoad.save() then persists all of it.
            string newItemStr = Game_ItemEquip.updateSaveData(_ui._equipSlot.rUserData, save);
            Check.UpdateEquipSave(_ui._equipSlot.rUserData, newItemStr);
            
            LegendPropForgeSave.instance.SubPropNum(propLegendId, _curSmeltNum);
            
            int curCost = (int)(_isLegendPropEx ? Vals.Inst._exVals._legendPropForgeIntensifyExCost : Vals.Inst._exVals._legendPropForgeIntensifyCost);
            string smeltName;
            if (_isLegendPropEx)
            {
                smeltName = _smeltExName;
            }
            else
            {
                smeltName = _smeltName;
            }
            
            Game_SaveLoad.rwGold -= curCost * _curSmeltNum;
            // One material unit is removed per step, by adding a negative count under the same
            // name that BtnOk checked.
            Game_SaveLoad.addItem(smeltName, -1 * _curSmeltNum);
            
            Game_SaveLoad.save();

            if (_isLegendPropEx)
            {
                Ex_DataNetOp.SendMergeLog(LogTag.Action, "神铸精华强化", string.Format("{0},{1},{2}", propLegendId,
                    _ui._equipSlot.rItemData[0], save._id));
            }
            else
            {
                Ex_DataNetOp.SendMergeLog(LogTag.Action, "精华强化", string.Format("{0},{1},{2}", propLegendId,
                    _ui._equipSlot.rItemData[0], save._id));
            }

            //播强化效果
            float oldPropMax;
            float newPropMax;
            bool isPropMax;
            
            bool isUpgrade;//强化过程是否是词条进阶

            float waitTime = 0;
            // These run after the gen call, so save.rRandPropLegendVal is already the new value.
            // isPropMax therefore tells whether this intensify reached the top.
            oldPropMax = Vals_LegendProp.Inst.GetPropValFloat(propLegendId, save.rRandPropLegendVal); 
            newPropMax = Vals_LegendProp.Inst.GetPropValFloat(propLegendId, 1); 
            isPropMax = Vals_LegendProp.Inst.rIsPropMax(cfg,oldPropMax,newPropMax);
            
            // On the normal path, reaching the top counts as an upgrade: the next placement of
            // this item makes CheckEquipSlotData pick Ex mode.
            isUpgrade = isPropMax && !_isLegendPropEx;
            
            if (_isLegendPropEx)
            {
                if (_ui._fxIntensifyExBomb == null)
                {
                    _ui._fxIntensifyExBomb =
                        _ui.CreateFx(_ui._refFxIntensifyExBomb, _ui._root).GetComponent<ParticleSystem>();
                }
                else
                {
                    _ui._fxIntensifyExBomb.gameObject.SetActive(true);
                    _ui._fxIntensifyExBomb.Play();
                }

                // waitTime is taken from the chosen effect and delays the result callback below,
                // so the tip and the reset come after the effect plays.
                waitTime = _ui._fxIntensifyExBombInterval;
                
                // In Ex mode, isPropMax is recomputed from the Ex value, so the tip reports
                // whether the Ex value reached its top.
                oldPropMax = Vals_LegendProp.Inst.GetPropExValFloat(propLegendId, save.rRandPropLegendExVal);
                newPropMax = Vals_LegendProp.Inst.GetPropExValFloat(propLegendId, 1);
                isPropMax = Vals_LegendProp.Inst.rIsPropMax(cfg,oldPropMax,newPropMax);

                //播放材料消耗的音效
                Ex.fmod_eventPlay("", "UI/ui_essence_streng_03");
            }
            else if (isUpgrade)
            {
                if (_ui._fxIntensifyUpgradeBomb == null)
                {
                    _ui._fxIntensifyUpgradeBomb =
                        _ui.CreateFx(_ui._refFxIntensifyUpgradeBomb, _ui._root).GetComponent<ParticleSystem>();
                }
                else
                {
                    _ui._fxIntensifyUpgradeBomb.gameObject.SetActive(true);
                    _ui._fxIntensifyUpgradeBomb.Play();
                }

                waitTime = _ui._fxIntensifyUpgradeBombInterval;
                
                //播放材料消耗的音效
                Ex.fmod_eventPlay("", "UI/ui_essence_streng_02");
            }
            else
            {
                if (_ui._fxIntensifyBomb == null)
                {
                    _ui._fxIntensifyBomb =
                        _ui.CreateFx(_ui._refFxIntensifyBomb, _ui._root).GetComponent<ParticleSystem>();
                }
                else
                {
                    _ui._fxIntensifyBomb.gameObject.SetActive(true);
                    _ui._fxIntensifyBomb.Play();
                }

                waitTime = _ui._fxIntensifyBombInterval;
                
                //播放材料消耗的音效
                Ex.fmod_eventPlay("", "UI/ui_essence_streng_01");
            }

            //当前播强化特效时一些逻辑应该禁用
            UIEventSystem.EnableInput = false;
            // Input stays disabled until this callback runs, which stops a second confirm or an
            // item change from starting while the effect plays.
            _ui.AddCreateTimer(() =>
            {
                UIEventSystem.EnableInput = true;
                if (isUpgrade)
                {
                    Ex.showTip(Ex.local("hint_ui_legendPropForge_intensify_upgrade"),Color.green);
                }
                else
                {
                    // These are read before ResetUi on the later line sets _isLegendPropEx back to
                    // false. The tip key is built from them, for example an Ex intensify that
                    // reached the top appends "ExMax".
                    string tmpStr1 = _isLegendPropEx ? "Ex" : "";
                    string tmpStr2 = (isPropMax? "Max" : "Add");
                    
                    Ex.showTip(Ex.local("hint_ui_legendPropForge_intensify_prop" + tmpStr1 + tmpStr2),Color.green);
                }
                //resetUi放强化特效播完之后调
                _ui._equipSlot.wUserData = "";
                ResetUi();
                Glb<Ui_Backpack>.Inst.refresh();
                //强化完红点消失刷新
                _ui.showGemGold();

                Ex.fmod_stop("legendPropIntensify_setEquip");

                //强化后显示词条介绍
                _ui._equipItemPanel.gameObject.SetActive(true);
                // The icon uses the equip captured before the reset, because the slot is already
                // empty by this point.
                _ui._forgeItemIcon.sprite = equip.rIcon;
                _ui._forgeItemIcon.SetNativeSize();
                Material mat = ResLoader.Load<Material>("uiItemGlow");
                _ui._forgeItemIcon.material = mat;
                // The tint comes from the bright quality color table, indexed by the save's
                // quality.
                _ui._forgeItemIcon.material.SetColor("_TintColor", Vals.Inst._itemQuaColorBright[(int)save._quality]);
                // The description popup uses newItemStr, so it shows the updated value. Its close
                // callback hides the panel only if the forge window still exists, and any error
                // there is only logged.
                Game_ExFunc.popItemDesc(newItemStr, "forge", () =>
                {
                    try
                    {
                        if (Glb<Ui_LegendPropForge>.hasInst)
                        {
                            Glb<Ui_LegendPropForge>.Inst._equipItemPanel.gameObject.SetActive(false);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Ui_LegendPropForge_" + e.ToString());
                    }
                }, true);

                // Values are bucketed by whole percent divided by 20. For example, curVal 0.45
                // gives 44 or 45, which divides to 2, and endVal 0.8 gives 80, which divides to 4,
                // so the result is "2_4".
                int startPct = (int)(curVal * 100) / 20;
                int endPct = (int)(endVal * 100) / 20;
                // The first-intensify event is sent in addition to the general one, which is
                // always sent.
                if (isFirstIntensify)
                {
                    Game_ExFunc.sendGa("LegendPropForge",
                        new []
                        {   "firstLegendPropUpgrade",
                            propLegendId, 
                            $"{smeltName}_{_curSmeltNum}",
                            $"{startPct}_{endPct}"});
                }
                Game_ExFunc.sendGa("LegendPropForge",
                    new []{
                        "legendPropUpgrade",
                        propLegendId, 
                        $"{smeltName}_{_curSmeltNum}",
                        $"{startPct}_{endPct}"});
                
            },waitTime);
        }

        /// <summary>
        /// Places an item in the equipment slot. Null clears the panel, and a rejected item leaves
        /// the current state untouched, including _isLegendPropEx. An accepted item fills both
        /// slots, the preview, the cost and the button state, and starts the count at 1.
        /// </summary>
        public override void SetEquipSlotData(string itemStr)
        {
            if (Ex.isNull(itemStr))
            {
                ResetUi();
                return;
            }

            // CheckEquipSlotData must run before anything below, because it sets _isLegendPropEx,
            // which every branch here reads.
            if (!CheckEquipSlotData(itemStr))
            {
                return;
            }
            
            
            //选择其他装备时，强化那边的特效也要重置
            Ex.fmod_stop("legendPropIntensify_setEquip");

            // The count returns to 1 for each newly placed item, so the gold check further down
            // compares with a single unit cost.
            _curSmeltNum = 1;
            _ui._equipSlot.Refresh(itemStr);
            _ui._equipSlotState.Change("existState");
            _ui._equipHint.gameObject.SetActive(false);
            // _propNum and _smeltNum are cached here and reused by SmeltNumChange, so they only
            // change when an item is placed again.
            _propNum = LegendPropForgeSave.instance.GetPropNum(_ui._equipSlot.rEquipSave.rRandPropLegend);
            var cfg = Vals_LegendProp.Inst.GetLegendPropCfg(_ui._equipSlot.rEquipSave.rRandPropLegend);
            Color textColor = Vals_LegendProp.Inst._descBgColor[(int)cfg._allowQuality];

            Game_Item curSmelt = null;
            float effectCurVal = 0;
            ValMinMax minMaxVal;
            if (_isLegendPropEx)
            {
                curSmelt = Game_Item.getPfb(_smeltExName);
                _smeltNum = Game_SaveLoad.getItemNumInAnyGroup(_smeltExName);
                effectCurVal = _ui._equipSlot.rEquipSave.rRandPropLegendExVal;
                minMaxVal = cfg._valRangeEx[0];
                
                if (_ui._fxIntensifyExRootBg == null)
                {
                    _ui._fxIntensifyExRootBg =
                        _ui.CreateFx(_ui._refFxIntensifyExRootBg, _ui._rootFx);
                }
                else
                {
                    // The background is turned off and on so that it starts again when it already
                    // exists.
                    _ui._fxIntensifyExRootBg.SetActive(false);
                    _ui._fxIntensifyExRootBg.SetActive(true);
                }

                if (_ui._fxIntensifySetEquip == null)
                {
                    _ui._fxIntensifySetEquip =
                        _ui.CreateFx(_ui._refFxIntensifySetEquip, _ui._equipSlot.transform);
                }
                else
                {
                    _ui._fxIntensifySetEquip.SetActive(true);
                    _ui._fxIntensifySetEquip.GetComponent<ParticleSystem>().Play();
                }
                
                // This sound is keyed, so ResetUi, Hide and the next placement can stop it. The
                // unkeyed sound on the following line cannot be stopped by key.
                Ex.fmod_eventPlay("legendPropIntensify_setEquip", "UI/ui_essence_electricity_01");
                
                Ex.fmod_eventPlay("", "UI/ui_essence_electricity");
            }
            else
            {
                curSmelt = Game_Item.getPfb(_smeltName);
                _smeltNum = Game_SaveLoad.getItemNumInAnyGroup(_smeltName);
                effectCurVal = _ui._equipSlot.rEquipSave.rRandPropLegendVal;
                minMaxVal = cfg._valRange[0];
                
                if (_ui._fxIntensifyExRootBg != null)
                {
                    _ui._fxIntensifyExRootBg.gameObject.SetActive(false);
                }
            }
            float range = minMaxVal._max - minMaxVal._min;
            float addEffectVal = 1.0f / range;
            addEffectVal = addEffectVal.max(Vals.Inst._exVals._legendPropForgeIntensifyAddVal);
            // SmeltNumChange is passed as the callback, so changing the count in the smelt slot
            // updates the preview, the cost and the button through it.
            _ui._smeltSlot.ShowUnlock(LegendPropForgeUiBase.eSystemType.intensify, curSmelt, _smeltNum, _curSmeltNum,
                effectCurVal, addEffectVal, SmeltNumChange);

            // The preview shows the value after spending _curSmeltNum units, without the .min(1f)
            // cap that RefineLegendProp applies.
            float endEffectVal = effectCurVal + (addEffectVal * _curSmeltNum);
            string desc = Vals_LegendProp.Inst.GetRandPropDesNotRangeVal(_ui._equipSlot.rEquipSave.rRandPropLegend,
                endEffectVal, _isLegendPropEx, _ui._equipSlot.rEquipSave.rRandPropLegendIsIntensify);
            _ui._propSlot.ShowUnlock(LegendPropForgeUiBase.eSystemType.intensify, _propNum, textColor,
                desc, _curSmeltNum);

            int curCost = (int)(_isLegendPropEx ? Vals.Inst._exVals._legendPropForgeIntensifyExCost : Vals.Inst._exVals._legendPropForgeIntensifyCost);
            // The button is clickable only when at least one material, at least one prop and one
            // unit of gold cost are available.
            if (_smeltNum > 0 && _propNum > 0 && Game_SaveLoad.rwGold >= curCost)
            {
                _ui._btnOkState.Change("canClick");
            }
            else
            {
                _ui._btnOkState.Change("notClick");
            }
            _ui._btnOkState.Change("hasCost");
            Ex.textSetLocal(_ui._btnOkText, "Ui_LegendPropForge_btnOkIntensify");
            _ui._btnOkText.MyBestFit();
            Ex.textSet(_ui._btnOkCostText, curCost.ToString());

            Glb<Ui_Backpack>.Inst.refresh();
        }

        /// <summary>
        /// Rejects a null string, a non-equipment item, unreadable save data, an item with no
        /// legend property, or a property whose first range is 0 to 0. The last two show a tip. It
        /// also picks the mode: when the normal value is already at its top the Ex value is used,
        /// and if that is also at its top the item is rejected.
        /// </summary>
        protected bool CheckEquipSlotData(string itemStr)
        {
            if (Ex.isNull(itemStr))
            {
                return false;
            }

            // itemData[0] is the item name and itemData[1] the serialized save, as loadStr below
            // reads it.
            string[] itemData = Ex.toItemData(itemStr);
            Game_Item item = Game_Item.getPfb(itemData[0]);
            if (item == null || item.rType != eItemType.equip)
            {
                return false;
            }

            Game_ItemEquip_Save save = Game_ItemEquip_Save.loadStr(itemData[1]);
            if (save == null)
            {
                return false;
            }

            if (Ex.isNull(save.rRandPropLegend))
            {
                Ex.showTip(Ex.local("hint_legendProp_noLegendProp_intensify"),
                    Color.yellow);
                return false;
            }

            var legendCfg = Vals_LegendProp.Inst.GetLegendPropCfg(save.rRandPropLegend);

            if (legendCfg._valRange[0]._min == 0 && legendCfg._valRange[0]._max == 0)
            {
                Ex.showTip(Ex.local("hint_legendProp_noValProp_intensify"),
                    Color.yellow);
                return false;
            }

            float oldPropMax = Vals_LegendProp.Inst.GetPropValFloat(save.rRandPropLegend, save.rRandPropLegendVal); 
            float newPropMax = Vals_LegendProp.Inst.GetPropValFloat(save.rRandPropLegend, 1); 
            bool isLegendPropEx = Vals_LegendProp.Inst.rIsPropMax(legendCfg,oldPropMax,newPropMax);
            if (isLegendPropEx)
            {
                oldPropMax = Vals_LegendProp.Inst.GetPropExValFloat(save.rRandPropLegend, save.rRandPropLegendExVal); 
                newPropMax = Vals_LegendProp.Inst.GetPropExValFloat(save.rRandPropLegend, 1); 
                if (Vals_LegendProp.Inst.rIsPropMax(legendCfg,oldPropMax,newPropMax))
                {
                    Ex.showTip(Ex.local("hint_legendProp_propValMax_intensify"),
                        Color.yellow);
                    return false;
                }
            }
            // The flag is written only on acceptance, so rejected items never change the mode.
            _isLegendPropEx = isLegendPropEx;
            
            return true;
        }

        /// <summary>
        /// The count of material units to spend. SetEquipSlotData sets it to 1, SmeltNumChange
        /// updates it, and BtnOk and RefineLegendProp multiply gold, material and prop use by it.
        /// </summary>
        int _curSmeltNum = 1;
        /// <summary>
        /// Called by the smelt slot when the player changes the count. Each slot is marked Adequate
        /// or LazyWeight by comparing its cached stock with the new count. The value preview and
        /// the cost are recomputed, and the button is enabled only if the materials, props and gold
        /// all cover the count.
        /// </summary>
        protected void SmeltNumChange(int newNum)
        {
            _curSmeltNum = newNum;
            if (_propNum >= _curSmeltNum)
            {
                _ui._propSlot.Adequate(_propNum, _curSmeltNum);
            }
            else
            {
                _ui._propSlot.LazyWeight(_propNum, _curSmeltNum);
            }

            if (_smeltNum >= _curSmeltNum)
            {
                _ui._smeltSlot.Adequate(_smeltNum, _curSmeltNum);
            }
            else
            {
                _ui._smeltSlot.LazyWeight(_smeltNum, _curSmeltNum);
            }
            
            // The current value and range follow the same Ex choice as RefineLegendProp, so the
            // preview matches what will be applied.
            float curEffectVal = 0;
            var legendCfg = Vals_LegendProp.Inst.GetLegendPropCfg(_ui._equipSlot.rEquipSave.rRandPropLegend);
            ValMinMax minMaxVal = null;
            if (_isLegendPropEx)
            {
                curEffectVal = _ui._equipSlot.rEquipSave.rRandPropLegendExVal;
                minMaxVal = legendCfg._valRangeEx[0];
            }
            else
            {
                curEffectVal = _ui._equipSlot.rEquipSave.rRandPropLegendVal;
                minMaxVal = legendCfg._valRange[0];
            }
            
            float range = minMaxVal._max - minMaxVal._min;
            float addEffectVal = 1.0f / range;
            addEffectVal = addEffectVal.max(Vals.Inst._exVals._legendPropForgeIntensifyAddVal);

            string desc = Vals_LegendProp.Inst.GetRandPropDesNotRangeVal(_ui._equipSlot.rEquipSave.rRandPropLegend, curEffectVal + (addEffectVal * _curSmeltNum), _isLegendPropEx, _ui._equipSlot.rEquipSave.rRandPropLegendIsIntensify);
            
            //强化的文本由于末尾可能是百分号% 所以长度会变长，需要长度自适应后再刷新表现
            Ex.textSet(_ui._propSlot._textPropDesc, desc, LangPack.rFontS);
            _ui._propSlot._textPropDesc.MyBestFit();
            
            int curCost = (int)(_isLegendPropEx ? Vals.Inst._exVals._legendPropForgeIntensifyExCost : Vals.Inst._exVals._legendPropForgeIntensifyCost);
            // The label shows the total cost. For example, a unit cost of 500 with a count of 4
            // shows 2000.
            Ex.textSet(_ui._btnOkCostText, (curCost * _curSmeltNum).ToString());
            
            if (_smeltNum >= _curSmeltNum && _propNum >= _curSmeltNum && Game_SaveLoad.rwGold >= (curCost * _curSmeltNum))
            {
                _ui._btnOkState.Change("canClick");
            }
            else
            {
                _ui._btnOkState.Change("notClick");
            }
        }
    }
}
