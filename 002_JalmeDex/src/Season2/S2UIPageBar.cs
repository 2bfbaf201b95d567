/*
 * Drives the season-two page bar, which shows the pages, switches between them and sells new ones.
 * Selecting or buying a page goes through Season2Dao and then OnSwitchPage. OnSwitchPage rebuilds
 * the money and dispute listener and the department tree for the new page. New pages cost gold for
 * as many purchases as goldCosts has entries, then gems for as many as gemCosts has.
 */
using CommonCode;
using DG.Tweening;
using System;
using DataNet;
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;
using FENNERA;

namespace Season2
{
    public class S2UIPageBar : MonoBehaviour
    {
        /// <summary>
        /// Set in Start; only the static enableClick switch reads it.
        /// </summary>
        static S2UIPageBar _instance;
        /// <summary>
        /// Turns click handling on the bar on or off through its GraphicRaycaster. Reads false, and
        /// ignores writes, while no bar has started.
        /// </summary>
        public static bool enableClick
        {
            get
            {
                return _instance != null && _instance.graycaster.enabled;
            }
            set
            {
                if (_instance != null)
                {
                    _instance.graycaster.enabled = value;
                }
            }
        }

        void Start()
        {
            _instance = this;
        }
        public GraphicRaycaster graycaster;
        public Ui_PageGroup pageGroup;

        /// <summary>
        /// 刷新页码栏
        /// </summary>
        void OnEnable()
        {
            // On the first enable OnEnable runs before Start, so this uses graycaster directly
            // rather than _instance. Every enable turns clicks back on.
            RefreshBar();
            graycaster.enabled = true;
        }

        void RefreshBar()
        {
            var pageSetDomain = SingletonConfig<Season2Config>.instance.data.pageSet;
            pageGroup.Init(OnSelect, OnAdd, Season2Data.Data.nowPageIndex, Season2Data.Data.GetNowPageCount(), pageSetDomain.maxPage);
        }

        /// <summary>
        /// Reselecting the current page does nothing. Any drag is ended before the switch, so it
        /// does not finish against another page's data.
        /// </summary>
        void OnSelect(int pageIndex)
        {
            if (pageIndex == Season2Data.Data.nowPageIndex)
                return;
            UITreeDragTool.instance.EndDrag();//如果存在拖拽先结束掉
            Season2Dao.SwitchPage(pageIndex);
            OnSwitchPage();
        }
        void OnSwitchPage()
        {
            // A new listener is created so that its OnEnable recalculates the rates and settles
            // the new page's data.
            MoneyAndDisputeListener.OnSwitchPage();
            Season2UIDeptTree.instance.Init();
            RightFloatCanasManager.HideNowCanvas();
            Game_SaveLoad.CheckPerksState();
        }

        /// <summary>
        /// The new page is the last one, so its zero-based index is the new count minus one; for
        /// example, three pages after buying gives index 2. Both save systems are written before
        /// switching.
        /// </summary>
        void OnAddSuccess()
        {
            Season2Dao.AddOnePage();
            Season2Dao.SwitchPage(Season2Data.Data.GetNowPageCount() - 1);
            RefreshBar();
            Season2Dao.Save(false);
            JalmeDex.Game_SaveLoad.save(false);
            OnSwitchPage();
        }

        /// <summary>
        /// The price depends on the current page count, with gold entries first and gem entries
        /// after. Example with goldCosts [100, 200] and gemCosts [50]: at one page the next costs
        /// 100 gold, at two pages 200 gold, and at three pages 50 gems (index 3 - 1 - 2 = 0). With
        /// four or more pages nothing is offered.
        /// </summary>
        void OnAdd()
        {
            var pageSetDomain = SingletonConfig<Season2Config>.instance.data.pageSet;
            int nowCount = Season2Data.Data.GetNowPageCount();

            if (nowCount < pageSetDomain.goldCosts.Count + 1)
            {
                var cost = pageSetDomain.goldCosts[nowCount - 1];
                string message = string.Format(CommonCode.Ex.local("ui_msgBox_msg_ghostPackConfirm"),cost);
                Action onConfirm = () =>
                {
                    // A diff of 0 takes the gold path. Any other value is shown in the message,
                    // and if the player has at least diff gems, gold is set to zero and diff gems
                    // are charged instead.
                    int diff = Game_ExFunc.isGoldEnough(cost);
                    if (diff == 0)
                    {
                        //金币充足
                        Game_SaveLoad.rwGold -= (int)cost;
                        OnAddSuccess();
                    }
                    else
                    {
                        //金币不足
                        string msg = string.Format(CommonCode.Ex.local("ui_msgBox_msg_lackGold"), diff);

                        Game_ExFunc.popMsgBox("ui_msgBox_title_ghostPackEx", msg, "ok", false, () =>
                        {
                        //金币不足判断宝石
                        int gem = Game_SaveLoad.rwGem;
                            if (diff > gem)
                            {
                                // With too few gems, confirming this dialog runs the interrupt
                                // callback if one is set and then opens the shop.
                                Game_ExFunc.popMsgBox("ui_msgBox_title_ghostPackEx", "ui_msgBox_msg_lackGem"
                                    , "ok", false, () =>
                                    {
                                        //充值
                                        if (Ui_Generic._opOnInterrupt != null)
                                        {
                                            Ui_Generic._opOnInterrupt();
                                        }
                            Glb<Ui_Battle>.Inst.ui_btnShop(1);
                                    });
                            }
                            else
                            {
                                Game_SaveLoad.rwGold = 0;
                                Game_SaveLoad.rwGem -= diff;
                                OnAddSuccess();
                                Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Sink, diff, GA_itemType.unknown, "unlockGhostPack_gold");
                            }
                        }, null);
                    }
                };
                Game_ExFunc.popMsgBox("ui_msgBox_title_ghostPackEx", message, "ok", false, onConfirm, null);
            }
            else if ((nowCount - pageSetDomain.goldCosts.Count) < pageSetDomain.gemCosts.Count + 1)
            {
                var cost = pageSetDomain.gemCosts[nowCount - 1 - pageSetDomain.goldCosts.Count];

                string message = string.Format(CommonCode.Ex.local("ui_msgBox_msg_ghostPackConfirmGem"), cost);
                Action onConfirm = () =>
                {
                    int gem = Game_SaveLoad.rwGem;
                    // Gem-priced pages check only gems. With too few, the same shop prompt
                    // appears; otherwise the gems are deducted, the page is added and the spend is
                    // reported.
                    if ((int)cost > gem)
                    {
                        Game_ExFunc.popMsgBox("ui_msgBox_title_ghostPackEx", "ui_msgBox_msg_lackGem"
                                                    , "ok", false, () =>
                                                    {
                                                        //充值
                                                        if (Ui_Generic._opOnInterrupt != null)
                                                        {
                                                            Ui_Generic._opOnInterrupt();
                                                        }
                                        Glb<Ui_Battle>.Inst.ui_btnShop(1);
                                    });
                    }
                    else
                    {
                        Game_SaveLoad.rwGem -= (int)cost;
                        OnAddSuccess();
                        Game_ExFunc.sendGaSourceEvt(GA_source.gems, GAResourceFlowType.Sink, (int)cost, GA_itemType.unknown, "unlockGhostPack_gem");
                    }
                };

                Game_ExFunc.popMsgBox("ui_msgBox_title_ghostPackEx", message, "ok", false, onConfirm, null);
            }
        }
    }
}
