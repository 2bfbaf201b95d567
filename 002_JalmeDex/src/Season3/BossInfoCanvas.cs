/*
 * Side canvas for a Season 3 boss: it shows the boss's name, tier tag, ticket needs and
 * description, switches between the boss view and the shop or legendary-property panels, and
 * handles the challenge button. Show(bossName) stores the name that ShowBossLegendProp and
 * ChallengeBttClick read later, so it must be called before them. A successful challenge spends
 * the matching tickets and tears down the selection UI (ABossLayerBox, this canvas,
 * Season3Canvas). It then resets time, tween and audio state in OnEnterBattle and asks
 * S3SpaceManager to enter the boss space. Hiding the canvas destroys its GameObject.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CommonCode;
using DG.Tweening;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = JalmeDex.Ex;

namespace Season3
{
    [Path("Canvas_S3/BossInfoCanvas", true, true)]
    public class BossInfoCanvas : ARightFloatCanvas<BossInfoCanvas>
    {
        public BossDesPanel desPanel;
        public TicketNeedsRoot needRoot;
        public Text bossTagTxt;
        public Text bossNameTxt;
        
        public GameObject _bossPanel;
        public LegendPropPanel _legendPropPanel;
        public ShopPanel _shopPanel;
        public GameObject _btnLegendProp;
        public GameObject _btnShop;
        /// <summary>
        /// Default state: canvas visible, boss and legend panels closed, shop closed, and the
        /// legend and shop buttons available.
        /// </summary>
        public void Init()
        {
            Show();
            gameObject.SetActive(true);
            _bossPanel.gameObject.SetActive(false);
            _legendPropPanel.gameObject.SetActive(false);
            _btnLegendProp.gameObject.SetActive(true);
            _btnShop.gameObject.SetActive(true);
            _shopPanel.gameObject.SetActive(false);
        }

        /// <summary>
        /// The overrides stay empty and do not call base, so the base class's enable/disable logic
        /// never runs for this canvas.
        /// </summary>
        protected override void OnEnable()
        {

        }

        protected override void OnDisable()
        {

        }

        /// <summary>
        /// Boss currently shown; set only by Show.
        /// </summary>
        string _bossName;
        public void Show(string bossName)
        {
            _bossName = bossName;
            _bossPanel.gameObject.SetActive(true);
            // The legend and shop buttons are hidden while boss details are open;
            // ui_btnCloseBossPanel restores them.
            _btnLegendProp.SetActive(false);
            _btnShop.gameObject.SetActive(false);
            this.gameObject.SetActive(true);
            bossNameTxt.text = Ex.local(bossName);
            needRoot.Init(bossName);
            desPanel.Show(bossName);
            var data = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(bossName);

            // Layer 0 maps to the low tag, 1 to mid and 2 to high; any other value, including 3 or
            // a negative, gets the last-boss tag.
            if (data._layer == 0)
            {
                bossTagTxt.text = Ex.local("s3_lowBoss");    
            }else if (data._layer == 1)
            {
                bossTagTxt.text = Ex.local("s3_midBoss");    
            }else if (data._layer == 2)
            {
                bossTagTxt.text = Ex.local("s3_highBoss");    
            }
            else
            {
                bossTagTxt.text = Ex.local("s3_lastBoss");
            }
        }

        /// <summary>
        /// Lists legendary properties across all bosses, while ShowBossLegendProp limits them to
        /// what the current boss can drop.
        /// </summary>
        public void ShowLegendProp()
        {
            _legendPropPanel.gameObject.SetActive(true);
            _legendPropPanel.ShowAll();
        }

        public void ShowBossLegendProp()
        {
            _legendPropPanel.gameObject.SetActive(true);
            _legendPropPanel.Show(_bossName);
        }

        protected override void OnShowCanvas()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Hiding destroys the canvas object instead of deactivating it, then clears the selected
        /// layer box. The this != null check relies on Unity's overloaded null for destroyed
        /// objects.
        /// </summary>
        protected override void OnHideCanvas()
        {
            if (gameObject != null && this != null)
            {
                Ex_GameObject.safeDestory(gameObject);
            }
            ABossLayerBox.CancelNowSelectBox();
        }

        public void ui_btnCloseBossPanel()
        {
            _bossPanel.gameObject.SetActive(false);
            _legendPropPanel.gameObject.SetActive(false);
            _btnLegendProp.gameObject.SetActive(true);
            _btnShop.gameObject.SetActive(true);
        }

        /// <summary>
        /// There are three cost paths. Layer 0 bosses spend general tickets. Hidden bosses below
        /// layer 3 spend that boss's hidden-boss tickets. Any other boss needs each boss whose
        /// _linkBosses contains it to hold at least _cost of its own tickets, and _cost is then
        /// taken from each of them. For example, with a cost of 2 and linked bosses holding 3 and
        /// 1, the check fails and nothing is spent.
        /// </summary>
        public void ChallengeBttClick()
        {
            var bossData = SingletonConfig<Season3BattleConfig>.instance.GetBossDataLevel(_bossName);

            if (bossData._layer == 0)
            {
                //不需要归属boss
                if (bossData._cost <= Season3Data.Data.ticket)
                {
                    Season3Dao.AddTicket(-bossData._cost);
                    ABossLayerBox.ClearBeforeDestroy();
                    Hide();
                    Season3Canvas.instance.DestroyBeforeBattle();
                
                    OnEnterBattle();
                    ASingleton<S3SpaceManager>.instance.EnterBossSpace(_bossName);
                }
                else
                {
                    Ex.showTip(Ex.local("s3_no_enough_ticket"));
                }
                
                return;
            }
            
            if (bossData._isHideBoss && bossData._layer < 3)
            {
                //可挑战隐藏boss
                if (Season3Dao.GetHideBossBattleTicketCount(bossData._bossName) >= bossData._cost)
                {
                    Season3Dao.AddHideBossBattleTicket(bossData._bossName, -bossData._cost);
                    ABossLayerBox.ClearBeforeDestroy();
                    Hide();
                    Season3Canvas.instance.DestroyBeforeBattle();
                
                    OnEnterBattle();
                    ASingleton<S3SpaceManager>.instance.EnterBossSpace(_bossName);
                }
                else
                {
                    Ex.showTip(Ex.local("s3_no_enough_ticket"));
                }
                
                return;
            }

            // Linked bosses are only collected here; tickets are deducted after every check
            // passes, so a failed check spends nothing. If no boss links to this one, canBattle
            // stays true and no tickets are taken.
            List<string>needsBoss = new List<string>();
            bool canBattle = true;
            foreach (var lBoss in SingletonConfig<Season3BattleConfig>.instance.bosses)
            {
                if(!lBoss._linkBosses.Contains(_bossName))
                    continue;
                
                if (Season3Dao.GetBossTicketCount(lBoss._bossName) < bossData._cost)
                {
                    canBattle = false;
                    break;
                }
                else
                {
                    needsBoss.Add(lBoss._bossName);    
                }
            }

            if (canBattle)
            {
                foreach (string boss in needsBoss)
                {
                    Season3Dao.AddBossTicketCount(boss, -bossData._cost);
                }
                
                ABossLayerBox.ClearBeforeDestroy();
                Hide();
                Season3Canvas.instance.DestroyBeforeBattle();
                
                OnEnterBattle();
                ASingleton<S3SpaceManager>.instance.EnterBossSpace(_bossName);
            }
            else
            {
                Ex.showTip(Ex.local("s3_no_enough_ticket"));
            }
        }

        /// <summary>
        /// Resets global state before the boss space loads: normal Unity and DOTween time scale,
        /// full bgm volume, the loot time-cost stop flag cleared, and the game mode UI destroyed.
        /// </summary>
        void OnEnterBattle()
        {
            Time.timeScale = 1;
            DG.Tweening.DOTween.timeScale = 1;
            Ex.fmod_volume("bgm", 1f);
            Game_GlbRtData._gStopLootTimeCost = false;
            Ui_GameMode.onDestroy();
        }
        public void BtnShowShop()
        {
            _shopPanel.Show();
        }
    }
}
