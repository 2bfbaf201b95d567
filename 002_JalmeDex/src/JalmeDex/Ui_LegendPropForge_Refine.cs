/*
 * Runs the refine mode of the legend prop forge panel. An unlocked, unequipped item carrying a
 * legend prop that is not intensified is consumed together with one smelt item, and its prop and
 * value go into the essence store. SetEquipSlotData validates through CheckEquipSlotData, asks for
 * confirmation when the item has runes, then fills the slot and shows the smelt count. BtnOk
 * checks again, then asks for confirmation and a login before RefineLegendProp. That method
 * removes both items, saves, and starts two timers: one at 600 ms reports the result and resets
 * the panel, the other at _fxBomb2Interval launches FxFlyTween toward the handbook button.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_LegendPropForge_Refine : LegendPropForgeUiBase
    {
        private Ui_LegendPropForge _ui;

        /// <summary>
        /// Item id of the smelt material, used both for the prefab lookup and for counting and
        /// removing the material.
        /// </summary>
        private const string _smeltName = "equip_smelt_legendRefine";

        public override void Show(Ui_LegendPropForge ui)
        {
            _ui = ui;
            _systemType = eSystemType.refine;

            ResetUi();
        }

        /// <summary>
        /// Clears the slot, locks the smelt slot, disables the OK button without a cost, and shows
        /// the background effect.
        /// </summary>
        protected void ResetUi()
        {
            _ui._bgState.Change("refine");

            //管理物品栏
            bool isEquipSlotHasData = CommonCode.Ex.isNotNull(_ui._equipSlot.rUserData);

            // The slot was read into isEquipSlotHasData just above. After this clear the backpack
            // refresh could not be decided.
            _ui._equipSlot.wUserData = "";
            _ui._equipSlotState.Change("noneState");
            _ui._equipHint.gameObject.SetActive(true);
            _ui.SetEquipHint("Ui_LegendPropForge_equipHint2");

            //关闭精华格子
            _ui._smeltSlot.ShowLock(LegendPropForgeUiBase.eSystemType.refine);

            _ui._btnOkState.Change("notClick");
            // Refine spends an item, not gold, so the cost variant is turned off.
            _ui._btnOkState.Change("notCost");

            //装备栏存在物品
            if (isEquipSlotHasData)
            {
                CommonCode.Glb<Ui_Backpack>.Inst.refresh();
            }

            CommonCode.Ex.textSetLocal(_ui._btnOkText, "Ui_LegendPropForge_btnOkRefine");
            _ui._btnOkText.MyBestFit();

            if (_ui._fxRefineRootBg == null)
            {
                _ui._fxRefineRootBg = _ui.CreateFx(_ui._refFxRefineRootBg, _ui._rootFx, true);
            }
            else
            {
                _ui._fxRefineRootBg.SetActive(true);
            }
        }

        public override void Hide()
        {
            _ui._smeltSlot.Hide();

            // Assumes ResetUi already created this effect through Show.
            _ui._fxRefineRootBg.SetActive(false);

            if (_ui._fxBomb2 != null)
                _ui._fxBomb2.gameObject.SetActive(false);
        }

        public override void BtnOk()
        {
            if (CommonCode.Ex.isNull(_ui._equipSlot.rUserData))
            {
                Ex.showTip(CommonCode.Ex.local("hint_legendProp_noEquip_refine"), Color.yellow);
                return;
            }

            // The prefab is fetched only to name the material in the shortage tip.
            Game_Item playerItem = Game_Item.getPfb(_smeltName);
            if (Game_SaveLoad.getItemNumInAnyGroup(_smeltName) == 0)
            {
                Ex.showTip(string.Format(CommonCode.Ex.local("hint_legendPropForge_smeltDeficiency"), CommonCode.Ex.local(playerItem.rGameName)), Color.yellow);
                return;
            }

            // The lock flag is checked again at click time using the slot's loaded save.
            if (_ui._equipSlot.rEquipSave._isLocked)
            {
                Ex.showTip(CommonCode.Ex.local("hint_legendProp_locakEquip_refine"), Color.yellow);
                return;
            }

            Game_ExFunc.popMsgBox("hint", "ui_legendPropForge_btnOkMsg_refine", "ok", false,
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
            // Passes if the item is in any backpack group or equipped. Only both failing stops the
            // refine.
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
            // A missing save or an empty legend prop ends the refine silently.
            if (equipSave == null || CommonCode.Ex.isNull(equipSave.rRandPropLegend))
            {
                return;
            }

            // Intensified props are excluded here as well as in CheckEquipSlotData.
            if (equipSave.rRandPropLegendIsIntensify)
            {
                return;
            }

            string propLegendId = equipSave.rRandPropLegend;

            // Read before AddPropData records this prop, so it reflects the store as it was before
            // this refine. The return value of AddPropData then decides whether the value counts
            // as new.
            bool isNewProp = !LegendPropForgeSave.instance.hasProp(propLegendId);
            bool isNewVal = LegendPropForgeSave.instance.AddPropData(equipSave.rRandPropLegend, equipSave.rRandPropLegendVal, 1);

            // Removes one of the refined item and one smelt material, then saves both removals in
            // one write.
            Game_SaveLoad.addItem(itemStr, -1);
            Game_SaveLoad.addItem(_smeltName, -1);
            Game_SaveLoad.save(true);

            Ex.fmod_eventPlay("", "UI/ui_essence_refine");

            if (_ui._fxBomb2 == null)
            {
                _ui._fxBomb2 = _ui.CreateFx(_ui._refFxBomb2, _ui._root, true).GetComponent<ParticleSystem>();
            }
            else
            {
                _ui._fxBomb2.gameObject.SetActive(true);
                _ui._fxBomb2.Play();
            }

            // Input is blocked until the 600 ms result timer fires.
            UIEventSystem.EnableInput = false;
            _ui.AddCreateTimer(() =>
            {
                UIEventSystem.EnableInput = true;

                Vals_LegendProp.legendProp propData = Vals_LegendProp.Inst.GetLegendPropCfg(propLegendId);
                // A prop whose first value range is 0 to 0 has no value. The tips follow a fixed
                // priority: new prop, then valueless prop, then new value, then count only. For
                // example, a new prop with a 0 to 0 range still shows the new-prop tip.
                bool isNullProp = (propData._valRange[0]._min == 0 && propData._valRange[0]._max == 0);

                if (isNewProp)
                {
                    Ex.showTip(CommonCode.Ex.local("hint_legendProp_refine_succeedNewProp"), Color.green);
                }
                else if (isNullProp)
                {
                    Ex.showTip(CommonCode.Ex.local("hint_legendProp_refine_succeedNoValProp"), Color.green);
                }
                else if (isNewVal)
                {
                    Ex.showTip(CommonCode.Ex.local("hint_legendProp_refine_succeedNewVal"), Color.green);
                }
                else
                {
                    Ex.showTip(CommonCode.Ex.local("hint_legendProp_refine_succeedAddNum"), Color.green);
                }

                // Clearing the slot first means ResetUi skips its own refresh, so the backpack is
                // refreshed explicitly next.
                _ui._equipSlot.wUserData = "";

                ResetUi();

                CommonCode.Glb<Ui_Backpack>.Inst.refresh();

                Game_ExFunc.sendGa("LegendPropForge", new string[] { "legendPropCollect", propLegendId });
            }, 600);

            // The flight effect runs on its own timer, separate from the result timer above.
            _ui.AddCreateTimer(() =>
            {
                FxFlyTween();
            }, _ui._fxBomb2Interval);
        }

        /// <summary>
        /// Rejects a missing item string, a non-equipment item or an unreadable save without a tip.
        /// Locked, equipped, no-legend-prop and intensified items are rejected with a tip, in that
        /// order.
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

            if (equipSave._isLocked)
            {
                Ex.showTip(CommonCode.Ex.local("hint_legendProp_locakEquip_refine"), Color.yellow);
                return false;
            }

            if (Game_SaveLoad.isGroupEquiped(itemStr) != -1)
            {
                Ex.showTip(CommonCode.Ex.local("hint_legendProp_cannotEquip_refine"), Color.yellow);
                return false;
            }

            if (CommonCode.Ex.isNull(equipSave.rRandPropLegend))
            {
                Ex.showTip(CommonCode.Ex.local("hint_legendProp_noLegendProp_refine"), Color.yellow);
                return false;
            }

            if (equipSave.rRandPropLegendIsIntensify)
            {
                Ex.showTip(CommonCode.Ex.local("hint_legendProp_isIntensify_refine"), Color.yellow);
                return false;
            }

            return true;
        }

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

            // The item is parsed again so the save can be checked for runes below.
            string[] itemStrSplit = Ex.toItemData(itemStr);
            Game_Item playerItem = Game_Item.getPfb(itemStrSplit[0]);
            Game_ItemEquip_Save equipSave = Game_ItemEquip_Save.loadStr(itemStrSplit[1]);

            //受符文
            System.Action OnOk = () =>
            {
                // Fills the slot and shows the smelt count. The button becomes clickable only when
                // at least one smelt is owned, and otherwise a shortage tip is shown.
                _ui._equipSlot.Refresh(itemStr, false);
                _ui._equipSlotState.Change("existState");

                Game_Item smeltPlayerItem = Game_Item.getPfb(_smeltName);
                int smeltNum = Game_SaveLoad.getItemNumInAnyGroup(_smeltName);
                _ui._smeltSlot.ShowUnlock(LegendPropForgeUiBase.eSystemType.refine, smeltPlayerItem, smeltNum);
                if (smeltNum > 0)
                {
                    _ui._btnOkState.Change("canClick");
                }
                else
                {
                    _ui._btnOkState.Change("notClick");
                    Ex.showTip(string.Format(CommonCode.Ex.local("hint_legendPropForge_smeltDeficiency"), CommonCode.Ex.local(smeltPlayerItem.rGameName)), Color.yellow);
                }
                _ui._btnOkState.Change("notCost");
                _ui._equipHint.gameObject.SetActive(false);
            };

            // An item with runes needs confirmation. Cancelling clears the slot and resets the
            // panel, so OnOk runs only on confirm.
            if (equipSave.hasRune())
            {
                Game_ExFunc.popMsgBox("hint", "ui_legendPropForge_hasRune_refine", "ok", false,
                OnOk.Invoke, () =>
                {
                    _ui._equipSlot.wUserData = "";
                    ResetUi();
                    CommonCode.Glb<Ui_Backpack>.Inst.refresh();
                });
            }
            else
            {
                OnOk.Invoke();
            }

            // Runs right away, before any rune dialog is answered.
            CommonCode.Glb<Ui_Backpack>.Inst.refresh();
        }

        public void FxFlyTween()
        {
            Ex.fmod_eventPlay("", "UI/ui_essence_refine_01");

            // Launches three particles along slightly different random curves.
            for (int i = 0; i < 3; i++)
            {
                //创建背包飞行特效
                GameObject flyFx = GameObject.Instantiate(_ui._refFxBomb2Fly.loaded, _ui._root);
                Transform fxTrans = flyFx.transform;

                Vector3 startPos = _ui._equipSlot.transform.position;
                fxTrans.transform.position = startPos;

                Vector3[] path = new Vector3[3];
                path[0] = startPos;

                path[2] = _ui._btnHandBook.transform.position;
                float fGarma = Random.Range(0.5f, 0.8f);
                // The middle point lies between start and end, weighted toward the start by fGarma
                // in 0.5 to 0.8, plus a vertical nudge. The integer Random.Range(0, 2) gives 0 or
                // 1, so the factor is -0.55 or 0.45. For example, fGarma 0.6 with 1 and 0.2 puts
                // the point 60% start, 40% end, and 0.09 up.
                path[1] = path[0] * fGarma + path[2] * (1 - fGarma) + Vector3.up * Random.Range(0.1f, 0.3f) * (Random.Range(0, 2) - 0.55f);

                float duration = 1f;
                _ui.AddCreateTimer(() =>
                {
                    // Runs a one-second Catmull-Rom path through the three points, ignoring time
                    // scale and easing in.
                    Tween tween = fxTrans.DOPath(path, duration, PathType.CatmullRom, PathMode.Full3D, 10).SetUpdate(true).SetEase(Ease.InQuad)
                    .OnComplete(() =>
                    {
                        // On arrival the particle is destroyed, an end effect spawns on the
                        // handbook button, the red dot refreshes, and the end effect is removed
                        // 1000 ms later.
                        CommonCode.Ex_GameObject.safeDestory(flyFx);

                        GameObject flyEnd = GameObject.Instantiate(_ui._refFxFlyEnd.loaded, _ui.transform);
                        flyEnd.transform.position = _ui._btnHandBook.transform.position;

                        if (_ui)
                        {
                            _ui.RefreshHandBookRedDot();
                        }

                        _ui.AddCreateTimer(() =>
                        {
                            CommonCode.Ex_GameObject.safeDestory(flyEnd);
                        }, 1000);
                    });

                    // The tween is registered with the panel. The start delay grows with i, so the
                    // first launches at once and the third after 100 to 300 ms.
                    _ui.AddTween(tween);
                }, Random.Range(0.05f, 0.15f) * 1000 * i);
            }
        }
    }
}
