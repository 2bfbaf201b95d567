/*
 * Runs the endless mode shop and the coin flight that comes before it. ShowFlyMoney shows the
 * money total from before a reward and flies ten coin effects from the boss position to the money
 * icon, and each arrival rewrites the total. Show builds one SCEShopItem per stock entry of the
 * current difficulty, fades the panels in after delayShowTime and places a victory title effect.
 * Clicking an item selects it and either buys at once or opens desPanel. Buying spends endless
 * money, or gems when money falls short, then saves. Hide destroys the canvas and the victory
 * effect and calls onHide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;
using Ex = JalmeDex.Ex;

namespace SCompet
{
    /// <summary>
    /// 赛季无尽 - 商店canvas
    /// </summary>
    [Path("Canvas_SCompet/SCEShopCanvas", true, isGlb: true)]
    public class SCEShopCanvas : AComCanvas<SCEShopCanvas>
    {
        /// <summary>
        /// World-space prefab. Its copies are made at scene root, not under this canvas, which is
        /// why Hide and OnDestroy remove them explicitly.
        /// </summary>
        [SerializeField] private GameObject _fxTitleVictory;
        public CanvasGroup[] canvasGroups;
        public RectTransform canvasRoot;
        public Animator contentAni;
        public Text moneyTxt;
        public Text addMoneyTxt;
        public RectTransform moneyIcon;
        public SCEShopItem itemPre;
        public SCEShopItemDesPanel desPanel;
        public Text affixCountTxt;
        public SCGuideShop guideShop;
        
        /// <summary>
        /// Item copies from the last Refresh. They are destroyed and rebuilt on each call.
        /// </summary>
        private List<SCEShopItem> _nowItems = new List<SCEShopItem>();
        /// <summary>
        /// Seconds DoShow waits before it plays the content animation and fades the panels in.
        /// </summary>
        public float delayShowTime = 1f;
        private Action _onHide;
        /// <summary>
        /// The selected item, or null when nothing is chosen. OnBuyBttClick and SureBuyItem act on
        /// it.
        /// </summary>
        private SCEShopItem _nowSelItem;
        /// <summary>
        /// The live victory title effect. DoFlyMoney destroys it before spawning a new one, and
        /// Show only spawns one when none is set.
        /// </summary>
        private GameObject _titleVictoryObj;

        public static void HideIfNotNull()
        {
            // Closes the existing instance only when _instance is set, and that close runs its
            // onHide callback.
            if (_instance != null)
            {
                _instance.Hide();
            }
        }
        
        public override void onAwake_Ex()
        {
            base.onAwake_Ex();
            // This object's Canvas and every active child Canvas render against the main camera.
            var canvass = GetComponentsInChildren<Canvas>();
            foreach (var canvas in canvass)
            {
                canvas.worldCamera = Camera.main;
            }
        }

        private void TestFly()
        {
            // Replays the coin flight from the boss position last stored by ShowFlyMoney.
            StartCoroutine(DoFlyMoney(_bossPos));
        }

        private void Start()
        {
            itemPre.gameObject.SetActive(false);
        }

        private void RefreshAffixShows()
        {
            // Counts affixes on floors below nowFloor. An entry counts when it exists and is zero
            // or more. For example, nowFloor 3 with floorAffixes [2, -1, 0, 5] counts indexes 0
            // and 2 and shows x2.
            var nowFloor = SCEndlessBHandler.nowFloor;
            var difMode = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            
            int nowAffixCount = 0;
            for (int i = 0; i < nowFloor; i++)
            {
                if (i < difMode.floorAffixes.Count && difMode.floorAffixes[i] >= 0)
                {
                    nowAffixCount++;
                }
            }

            affixCountTxt.text = "x" + nowAffixCount;
        }

        public Vector3 _bossPos;
        public void ShowFlyMoney(Vector3 bossPos, int addMoney)
        {
            // A reward of zero or less opens no canvas and starts no flight.
            if (addMoney <= 0) return;
            _bossPos = bossPos;
            gameObject.SetActive(true);
            desPanel.gameObject.SetActive(false);
            contentAni.gameObject.SetActive(false);
            
            // The reward is already in the stored money, so subtracting it shows the old total.
            // For example, 500 stored with 120 added displays 380 and +120, and PlayCollectEffect
            // later writes 500.
            var lastMoney = (int)SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode).money - addMoney;
            moneyTxt.text = lastMoney.toKMBStr();
            addMoneyTxt.text = "+"+addMoney.toKMBStr();
            StartCoroutine(DoFlyMoney(bossPos));
            
            // The panels stay hidden during the flight. DoShow later reactivates them starting
            // from alpha 0.
            foreach (var canvasGroup in canvasGroups)
            {
                canvasGroup.alpha = 0;
                canvasGroup.gameObject.SetActive(false);
            }
        }
        
        public void Show(Vector3 bossDiePos, Action onHide)
        {
            _onHide = onHide;
            gameObject.SetActive(true);

            desPanel.gameObject.SetActive(false);
            // Items and the money text are rebuilt before the delayed fade, so stale content never
            // shows.
            Refresh();
            
            // A new effect is spawned only when DoFlyMoney did not already leave one in place.
            if (_titleVictoryObj == null)
            {
                _titleVictoryObj = Instantiate(_fxTitleVictory, bossDiePos, Quaternion.identity);
            }
            
            StartCoroutine(DoShow());
            guideShop.GuidEnter();
            RefreshAffixShows();
        }

        private IEnumerator DoShow()
        {
            // The panels start invisible, and the content animation is held back until the delay
            // ends.
            foreach (var canvasGroup in canvasGroups)
            {
                canvasGroup.gameObject.SetActive(true);
                canvasGroup.alpha = 0;
            }
            contentAni.gameObject.SetActive(false);

            yield return new WaitForSeconds(delayShowTime);
            contentAni.gameObject.SetActive(true);
            contentAni.Play("show");
            
            foreach (var canvasGroup in canvasGroups)
            {
                canvasGroup.DOFade(1, 0.3f).UseCustomTimeScale();
            }
        }

        private IEnumerator DoFlyMoney(Vector3 bossPos)
        {
            // The hero position is read before any wait, so the victory effect spawns where the
            // hero stands when the flight starts.
            var heroPos = Game_Level.rwInst.rPlayer.rTrans.position;
            
            if (_titleVictoryObj != null)
            {
                Destroy(_titleVictoryObj.gameObject);
            }
            
            // A victory title appears only when no living, non-friendly role is left in rTeam_1.
            bool hasMonster = false;
            foreach (var role in GameRolesManager.rTeam_1)
            {
                if (role != null && role.rIsAlive && !role.rIsFriendly)
                {
                    hasMonster = true;
                    break;
                }
            }

            if (!hasMonster)
            {
                _titleVictoryObj = Instantiate(
                    _fxTitleVictory, 
                    heroPos, 
                    Quaternion.identity
                );
            }

            yield return null;
            yield return null;
            
            // Two frames pass before the first coin. After that, one coin spawns per frame, ten in
            // total.
            int flyCount = 10;
            var uiRoot = canvasRoot;
            for (int i = 0; i < flyCount; i++)
            {
                var effect = AMonoPool<SCMoneyFlyEffectPool, SCMoneyFlyEffect>.instance.CreateEffect();
                // Each coin that arrives calls PlayCollectEffect, so the money text is rewritten
                // once per coin, always with the stored total.
                effect.Fly(bossPos, uiRoot, moneyIcon, PlayCollectEffect);
                yield return null;
            }
        }

        private void PlayCollectEffect()
        {
            var money = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode).money;
            moneyTxt.text = ((int)money).toKMBStr();
            
            // The callback can arrive after Hide destroyed the canvas, or while it is inactive. In
            // that case no collect effect is spawned.
            if (this == null || !gameObject.activeInHierarchy)
            {
                return;
            }
            
            SCMoneyCollectEffectPool.PlayEffectAtPos(
                moneyIcon.transform.position, 
                canvasRoot
            );
        }

        private void Refresh()
        {
            foreach (var nowItem in _nowItems)
            {
                if (nowItem != null)
                {
                    Destroy(nowItem.gameObject);
                }
            }
            _nowItems.Clear();

            // Stock comes from the current difficulty's save data, so each difficulty keeps its
            // own shop list. Only each entry's index is passed to the item.
            var lsShopItems = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode).shop;
            for (int i = 0; i < lsShopItems.Count; i++)
            {
                var itemEntity = lsShopItems[i];
                var itemObj = Instantiate(itemPre, itemPre.transform.parent);
                itemObj.gameObject.SetActive(true);
                itemObj.Show(itemEntity.index);
                _nowItems.Add(itemObj);
                // Every item starts unselected and sends its clicks to OnItemClick.
                itemObj.Select(false);
                itemObj.onClickEvent = OnItemClick;
            }

            _nowSelItem = null;
            desPanel.gameObject.SetActive(false);
            RefreshMoneyShow();
        }

        private void OnItemClick(SCEShopItem item, bool directBuy)
        {
            // Any previous choice is cleared first. A sold-out item leaves nothing selected and
            // opens no panel.
            if (_nowSelItem != null)
            {
                _nowSelItem.Select(false);
            }

            _nowSelItem = null;
            if (item.leftCount <= 0)
            {
                return;
            }

            _nowSelItem = item;
            _nowSelItem.Select(true);
            
            // directBuy is true for the price button. The icon opens desPanel, which calls
            // OnDespanelHide on close and OnBuyBttClick on buy.
            if (directBuy)
            {
                OnBuyBttClick();
            }
            else
            {
                desPanel.Show(item.itemIndex, OnDespanelHide, OnBuyBttClick);
            }
        }

        private void OnDespanelHide()
        {
            if (_nowSelItem != null)
            {
                _nowSelItem.Select(false);
            }   

            _nowSelItem = null;
            RefreshMoneyShow();
        }

        private void RefreshMoneyShow()
        {
            var money =
                SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode).money;
            moneyTxt.text = ((int)money).toKMBStr();
        }

        private void OnDestroy()
        {
            if (_titleVictoryObj != null)
            {
                Destroy(_titleVictoryObj);
                _titleVictoryObj = null;
            }
        }

        public void Hide()
        {
            if (_titleVictoryObj != null)
            {
                Destroy(_titleVictoryObj);
                _titleVictoryObj = null;
            }
            
            Destroy(gameObject);
            _onHide?.Invoke();
        }

        private void OnBuyBttClick()
        {
            if (_nowSelItem == null)
            {
                return;
            }

            var item = SingletonConfig<SCEndlessConfig>.instance.shopSet.GetItem(_nowSelItem.itemIndex);
            var difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            // The analytics event is sent on every press, before the money check, so unaffordable
            // attempts are recorded too.
            JalmeDex.Game_ExFunc.sendGa("game", "seasonEndless", "buyShopItem", item.item.rResName);
            if ((int)difData.money >= (int)item.rCurrentCost)
            {
                SCEndlessDao.AddMoney(SCBattleManager.difficultyMode, -(int)item.rCurrentCost);
                SureBuyItem();
                return;
            }

            // The shortfall is converted to gems at costPerGem per moneyNumPerBuy money and
            // rounded up, and the + 0f forces float division. For example, a cost of 150 with 100
            // money lacks 50; at 10 gems per 100 money that needs ceil(0.1 × 50) = 5 gems.
            var lackMoney = item.rCurrentCost - (int)difData.money;

            var todayBuyMoneyCount =
                SCData.Data.endlessData.GetTodayBuyMoneyCount();

            var costPerGem = SingletonConfig<SCEndlessConfig>.instance.data.GetBuyMoneyCost(todayBuyMoneyCount);
            var moneyNumPerBuy = (int)SingletonConfig<SCEndlessConfig>.instance.data._moneyNumPerBuy;
            int needGem = Mathf.CeilToInt(((costPerGem + 0f) / moneyNumPerBuy) * lackMoney);

            var des = "sc_shopBuyNeedGemDes".local();
            des = string.Format(des, needGem);
            // The purchase continues only from the message box callback.
            JalmeDex.Game_ExFunc.popMsgBox("hint", des, "ok", false, (Action)(() =>
            {
                OnSureUseGem(needGem);
            }));
        }

        private void SureBuyItem()
        {
            // Needs _nowSelItem to be set. Both buy paths arrive here from OnBuyBttClick, which
            // returns early when it is null.
            var item = SingletonConfig<SCEndlessConfig>.instance.shopSet.GetItem(_nowSelItem.itemIndex);
            var difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
            // One unit moves from shop stock into the bag for the current difficulty.
            SCEndlessDao.AddBagItem(SCBattleManager.difficultyMode, _nowSelItem.itemIndex, 1);
            difData.AddShopItem(_nowSelItem.itemIndex, -1);

            var tipDes = "sc_endless_shopBuySuccess".local();
            var shopItemIns = item.item.loaded.GetComponent<ASCShopItem>();
            JalmeDex.Ex.showTip((string.Format(tipDes, shopItemIns.rGameName.local())));
            _nowSelItem.Refresh();
            _nowSelItem.Select(false);
            // _nowSelItem is cleared before desPanel.Hide, so the OnDespanelHide callback it
            // triggers finds nothing to deselect and only refreshes the money.
            _nowSelItem = null;
            desPanel.Hide();
            RefreshMoneyShow();
            SCEBuyItemFly.CreateFly().Show(shopItemIns.icon);
            // The save comes last, after money, bag and stock have all changed.
            Game_SaveLoad.save(false);
        }

        private void OnSureUseGem(int needGem)
        {
            // Gems cover only the shortfall, so all remaining endless money is spent. That is why
            // money is set to zero instead of being reduced by the cost.
            if (needGem <= Game_SaveLoad.rwGem)
            {
                Game_SaveLoad.rwGem -= needGem;
                var difData = SCData.Data.endlessData.GetDifModeData(SCBattleManager.difficultyMode);
                difData.money = 0;

                SCData.Data.UpdateMoney();
                SureBuyItem();
            }
            else
            {
                // With too few gems, this canvas is deactivated, not destroyed, while the global
                // shop opens on tab 1 with the battle UI hidden. Closing that shop reactivates
                // this canvas and keeps the battle UI hidden.
                gameObject.SetActive(false);
                var loadShopIns = Vals.Inst._ui_refs._uiShop.loaded.glbInst().GetComponent<Ui_Shop>();
                Glb<Ui_Shop>.Inst = loadShopIns;
                loadShopIns.gameObject.SendMessage("changeTab", 1, SendMessageOptions.DontRequireReceiver);
                if (CommonCode.Glb<Ui_Battle>.hasInst)
                {
                    Ui_Battle.Inst.gameObject.SetActive(false);
                }
                loadShopIns.onCloseEvent = () =>
                {
                    gameObject.SetActive(true);
                    Ui_Battle.Inst.gameObject.SetActive(false);
                };
            }
        }

        public void UI_AffixBttClick()
        {
            AComCanvas<SCEFloorAffixCanvas>.instance.Show(true, true, true);
        }
    }
}
