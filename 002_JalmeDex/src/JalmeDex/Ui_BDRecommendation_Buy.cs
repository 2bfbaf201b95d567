/*
 * Shows what buying a build gives and charges gems for it. Show loads the build, fills one group
 * per equipment entry and displays the gem price. BtnBuy checks the gem balance. When it is short,
 * it offers the shop; otherwise, after a login check, it deducts gems, adds the items through
 * BuySucceed, saves, then refreshes the recommendation detail and backpack and closes.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_BDRecommendation_Buy : Ui_Generic_ex
    {
        [SerializeField] private Text _gemCost;
        [SerializeField] private Ui_BDRecommendation_Buy_Group _group;
        private List<Ui_BDRecommendation_Buy_Group> _groupList = new();
        private Vals_BDRecommendation.BDRecommendationData _bdData;

        /// <summary>
        /// The group template is hidden; Show only uses it as a source for clones.
        /// </summary>
        private void Start()
        {
            _group.gameObject.SetActive(false);
        }

        public override void ui_destroy()
        {
            base.ui_destroy();
            if (Game_SaveLoad.IsLastUI(gameObject))
            {
                Game_ExFunc.timeScaleSet(1f);
            }
        }

        public void Show(string bdId)
        {
            _bdData = Vals_BDRecommendation.Inst.GetData(bdId);
            // Groups are pooled. Leftover groups stay hidden, and reused ones become visible again
            // inside Group.Init.
            foreach (var i in _groupList)
            {
                i.gameObject.SetActive(false);
            }

            for (int i = 0; i < _bdData._equipData.Length; i++)
            {
                if (_groupList.Count <= i)
                {
                    var group = Instantiate(_group, _group.transform.parent);
                    _groupList.Add(group);
                }
                _groupList[i].Init(_bdData._equipData[i]);
            }
            
            CommonCode.Ex.textSet(_gemCost, Vals_BDRecommendation.Inst.rPurchaseData._gem.ToString());
        }

        /// <summary>
        /// The check uses a strict greater-than, so an exact balance is enough. For example, a
        /// price of 100 with 100 gems proceeds and leaves 0.
        /// </summary>
        public void BtnBuy()
        {
            if (Vals_BDRecommendation.Inst.rPurchaseData._gem > Game_SaveLoad.rwGem)
            {
                // Confirming closes this panel and the recommendation panel, runs the interrupt
                // callback and opens shop tab 1.
                Game_ExFunc.popMsgBox("ui_msgBox_title_gemPurchase", "ui_msgBox_msg_lackGem", "ok", false, () =>
                {
                    ui_destroy();
                    if (Glb<Ui_BDRecommendation>.hasInst)
                        Glb<Ui_BDRecommendation>.Inst.ui_destroy();
                    
                    _opOnInterrupt?.Invoke();
                    Glb<Ui_Battle>.Inst.ui_btnShop(1);
                });
                return;
            }
            Ex_DataNetOp.checkIsLogin(() =>
            {
                // Gems are deducted only inside the login callback, so nothing is charged unless
                // the check passes.
                Game_SaveLoad.rwGem -= Vals_BDRecommendation.Inst.rPurchaseData._gem;
                BuySucceed();
                
                Game_SaveLoad.save(true);
                Game_ExFunc.sendGaSourceEvt(GA_source.gems, FENNERA.GAResourceFlowType.Sink,
                    Vals_BDRecommendation.Inst.rPurchaseData._gem, GA_itemType.gamePlay, "BDRecommendation");
                Ex.showTip(CommonCode.Ex.local("ui_IssueToBackpack"), Color.green, true);

                // The detail page is re-shown for the bought build so its view updates.
                if (Glb<Ui_BDRecommendation>.hasInst)
                    Glb<Ui_BDRecommendation>.Inst.Show(_bdData._id);
            
                if (Glb<Ui_Backpack>.hasInst)
                    Glb<Ui_Backpack>.Inst.refresh(true);
                
                ui_destroy();
            });
        }
        
        /// <summary>
        /// Adds every equip at the purchase level and quality from config, plus every rune listed
        /// for it at the purchase rune level. A rune id listed twice adds two runes.
        /// </summary>
        public void BuySucceed()
        {
            foreach (var i in _bdData._equipData)
            {
                int lv = Vals_BDRecommendation.Inst.rPurchaseData._equipLv;
                int quality = Vals_BDRecommendation.Inst.rPurchaseData._equipQuality;
                Game_SaveLoad.addItem(Game_ItemEquip.genNewEquip(i._equipId, lv, (eItemQuality)quality, "", null, null, false, 0f, false, true, GenEquipType.Normal)
                );
                foreach (var j in i._runeId)
                {
                    lv = Vals_BDRecommendation.Inst.rPurchaseData._runeLv;
                    Game_SaveLoad.addItem(Game_ItemRune.genNewRune(j, lv)
                    );
                }
            }
        }

    }
}
