/*
 * Shows recommended builds in two views: a scrolling list of builds and a detail page for one
 * build. RefreshList fills the list. With no item id it groups every configured build by tag into
 * _bdDataDic and opens the newbie tab through BtnChangeTag. With an item id it lists only that
 * item's builds. Whichever list is chosen goes into _curBdDataList, which the list view's
 * UpdateItem callback reads by index. Show(bdId) fills the detail page and stores _bdId, which
 * ClickUse, ClickDemo and BtnShowBuyUi then act on, so Show must run before them. ClickDemo builds
 * demo gear and perks and loads the trial level.
 */
using CommonCode;
using Shimmer;
using SuperScrollView;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static CommonCode.Ex;
using static Vals_Task;

namespace JalmeDex
{
    public class Ui_BDRecommendation : Ui_Generic_ex
    {
        [SerializeField] private Text _textName;
        [SerializeField] private Text _textDesc;
        [SerializeField] private Ui_BDRecommendation_Item _item;
        private List<Ui_BDRecommendation_Item> _itemList = new();
        [SerializeField] private GameObject _listView;
        [SerializeField] private GameObject _detailView;
        [SerializeField] private Transform _btnDemo;
        [SerializeField] private CustomUiState _btnUse;
        [SerializeField] private LoopListView2 _loopListView;
        [SerializeField] private CustomUiState _btnNewState;
        [SerializeField] private CustomUiState _btnVeteranState;
        [SerializeField] private Text _btnNewText;
        [SerializeField] private Text _btnVeteranText;
        public Action _onClose;
        /// <summary>
        /// True when the shown build is not the saved current one, so the button applies it.
        /// ClickUse flips this after each click.
        /// </summary>
        private bool _isUseBtn = true;
        /// <summary>
        /// Id of the build on the detail page, set by Show.
        /// </summary>
        [HideInInspector] public string _bdId;
        /// <summary>
        /// Empty or null means tag mode; otherwise the list is limited to this item's builds, and
        /// BtnChangeTag does nothing.
        /// </summary>
        [HideInInspector] public string _itemId;
        /// <summary>
        /// Backing list for the list view. It must be assigned before SetListItemCount, because
        /// UpdateItem indexes it directly.
        /// </summary>
        private List<Vals_BDRecommendation.BDRecommendationData> _curBdDataList;
        protected override void onInit()
        {
            base.onInit();
            // Registers this panel as the global instance that other panels look up through Glb;
            // ui_destroy clears it.
            Glb<Ui_BDRecommendation>.Inst = this;
            // Starts with zero rows. Rows are created on demand through UpdateItem once a count is
            // set.
            _loopListView.InitListView(0, UpdateItem);
            // The detail item is only a template for Show to clone, so it stays hidden.
            _item.gameObject.SetActive(false);
        }
        
        public void RefreshList(string itemId)
        {
            //新手流派和老鸟流派特殊判断
            if (CommonCode.Ex.isNull(itemId))
            {
                _btnNewState.gameObject.SetActive(true);
                _btnVeteranState.gameObject.SetActive(true);
                CommonCode.Ex.textSetLocal(_btnNewText, "ui_newbie");
                _btnNewText.MyBestFit();
                CommonCode.Ex.textSetLocal(_btnVeteranText, "ui_veteran");
                _btnVeteranText.MyBestFit();
                // Each build is added under every tag in its _tagLang. The Contains check keeps a
                // second RefreshList call from adding the same build twice.
                foreach (var i in Vals_BDRecommendation.Inst.rCfgData)
                {
                    foreach (var j in i._tagLang)
                    {
                        if(!_bdDataDic.ContainsKey(j))
                            _bdDataDic.Add(j, new List<Vals_BDRecommendation.BDRecommendationData>());
                        if (!_bdDataDic[j].Contains(i))
                        {
                            var add = _bdDataDic[j];
                            // Insertion keeps each tag list sorted by _order. For example, with
                            // orders [1,3,5], a new build of order 3 stops at index 2 (first order
                            // > 3), giving [1,3,3,5], so equal orders keep config order. A new
                            // build of order 7 finds no index and is appended.
                            int index = -1;
                            for(int k = 0; k < add.Count; k++)
                            {
                                if (add[k]._order > i._order)
                                {
                                    index = k;
                                    break;
                                }
                            }

                            if(index == -1)
                                add.Add(i);
                            else
                                add.Insert(index, i);
                        }
                    }
                }

                // Tag mode always opens on the newbie tab.
                BtnChangeTag("ui_newbie");
                return;
            }
            // In item mode the veteran tab is hidden, and the newbie button is reused as a header
            // carrying the item's name.
            _btnNewState.gameObject.SetActive(true);
            _btnNewState.transform.SetAsLastSibling();
            _btnVeteranState.gameObject.SetActive(false);
                
            var itemData = Game_Item.getPfb(itemId);
            if (itemData != null)
            {
                CommonCode.Ex.textSetLocal(_btnNewText, itemData.rGameName);
                _btnNewText.MyBestFit();
            }
            _curBdDataList = Vals_BDRecommendation.Inst.GetDataList(itemId);
            _loopListView.SetListItemCount(_curBdDataList.Count);
            _loopListView.RefreshAllShownItem();
        }
        
        /// <summary>
        /// List view callback that builds the row at idx from _curBdDataList, using the row prefab
        /// named "item".
        /// </summary>
        private LoopListViewItem2 UpdateItem(LoopListView2 listView2, int idx)
        {
            LoopListViewItem2 item = listView2.NewListViewItem("item");
            Ui_BDRecommendation_ListViewItem com = item.GetComponent<Ui_BDRecommendation_ListViewItem>();
            Vals_BDRecommendation.BDRecommendationData bdData = _curBdDataList[idx];
            com.Init(bdData);
            return item;
        }
        /// <summary>
        /// Stores the filter id, then shows the list. An empty or null id gives the full tag view.
        /// </summary>
        public void ShowList(string itemId)
        {
            _itemId = itemId;
            ShowListView();
        }
        public void ShowListView()
        {
            RefreshList(_itemId);
            _detailView.SetActive(false);
            _listView.SetActive(true);
            // Closes any open description popups when returning to the list.
            Game_ExFunc.closeAllDesc();
        }

        public void Show(string bdId)
        {
            _bdId = bdId;
            // Compares with the saved current build. A match shows the cancel state on the button
            // instead of use.
            _isUseBtn = Game_SaveLoad.rwCurBDRecommendation != bdId;
            _btnUse.Change(_isUseBtn ? "use" : "cancelApplication");
            var bdData = Vals_BDRecommendation.Inst.GetData(bdId);
            if (CommonCode.Ex.isNotNull(bdData._nameLangId))
            {
                CommonCode.Ex.textSetLocal(_textName, bdData._nameLangId);
            }

            if (CommonCode.Ex.isNotNull(bdData._descLangId))
            {
                CommonCode.Ex.textSetLocal(_textDesc, bdData._descLangId);
                _textDesc.MyBestFit();
            }

            // Rows are pooled: all rows are hidden, then the first N are reused. For example, with
            // 4 pooled rows and 3 equips, one row stays hidden; with 5 equips, one clone of the
            // template is added under the same parent.
            foreach (var i in _itemList)
            {
                i.gameObject.SetActive(false);
            }
            
            for (int i = 0; i < bdData._equipData.Length; i++)
            {
                if (_itemList.Count <= i)
                {
                    var item = Instantiate(_item, _item.transform.parent);
                    _itemList.Add(item);
                }
                _itemList[i].gameObject.SetActive(true);
                _itemList[i].Init(bdData._equipData[i]._equipId);
            }
            
            _detailView.SetActive(true);
            _listView.SetActive(false);
            
            Game_ExFunc.sendGa("BDRecomm", "OpenRecomm", bdId);
            // The first-open event fires once per save, guarded by a saved flag.
            if (!Game_SaveLoad.rwBDRecommendationFirstOpen)
            {
                Game_ExFunc.sendGa("BDRecomm", "firstOpen", bdId);
                Game_SaveLoad.rwBDRecommendationFirstOpen = true;
            }
        }

        public override void ui_destroy()
        {
            base.ui_destroy();
            _onClose?.Invoke();
            Glb<Ui_BDRecommendation>.Inst = null;
            // If nothing else is open, the battle UI is shown again and time scale is restored to
            // 1.
            if (Game_SaveLoad.IsLastUI(gameObject))
            {
                Glb<Ui_Battle>.Inst.gameObject.SetActive(true);
                Game_ExFunc.timeScaleSet(1f);
            }
        }

        /// <summary>
        /// Applies or clears this build as the saved current one, then refreshes the backpack and
        /// equipment panels if they exist. _isUseBtn flips last, so the branch taken reflects the
        /// state before the click.
        /// </summary>
        public void ClickUse()
        {
            //使用和取消
            if (_isUseBtn)
            {
                Game_SaveLoad.rwCurBDRecommendation = _bdId;
                _btnUse.Change("cancelApplication");
                Ex.showTip(CommonCode.Ex.local("hint_bdRecommendUse"), Color.green, true);
                //ga
                Game_ExFunc.sendGa("BDRecomm", "UseRecomm", _bdId);
                if (!Game_SaveLoad.rwBDRecommendationFirstUse)
                {
                    Game_ExFunc.sendGa("BDRecomm", "firstUse", _bdId);
                    Game_SaveLoad.rwBDRecommendationFirstUse = true;
                }

                // Reports the use to the task system so tasks counting build usage can progress.
                Vals_Task.Inst.TaskEvent(eTaskType.useBDRecommendation, 0);
            }
            else
            {
                // An empty saved id means no build is applied, so Show marks every build as
                // usable.
                Game_SaveLoad.rwCurBDRecommendation = "";
                _btnUse.Change("use");
                Ex.showTip(CommonCode.Ex.local("hint_bdRecommendCancellationUse"), Color.green, true);
            }

            //刷新背包
            if(Glb<Ui_Backpack>.hasInst)
                Glb<Ui_Backpack>.Inst.refresh(true);
            
            //刷新装备面板
            if(Glb<Ui_EquipChange>.hasInst)
                Glb<Ui_EquipChange>.Inst.RefreshBdRecommendText();
            
            _isUseBtn = !_isUseBtn;
        }
        
        
        /// <summary>
        /// Starts a trial run of the shown build. It stops early while a level is loading, where
        /// other gameplay is blocked, or while the player is in fake-kill.
        /// </summary>
        public void ClickDemo()
        {
            if (Game_Level.isInLoading())
            {
                return;
            }

            if (!Check.isCanEnterOtherGameplay())
            {
                Ex.showTip(CommonCode.Ex.local("hint_InSpecialNotEnter"), Color.red, true);
                return;
            }

            if (GameRolesManager.rwPlayer && GameRolesManager.rwPlayer.rwFakeKill)
            {
                Ex.showTip(CommonCode.Ex.local("hint_InFakeKillNotEnter"), Color.red, true);
                return;
            }
            var bdData = Vals_BDRecommendation.Inst.GetData(_bdId);
            // One slot per equipment type, indexed by casting eItemEquipType to int.
            var equips = new object[6];
            for (int i = 0; i < bdData._equipData.Length; i++)
            {
                //读取装备
                var itemData = Game_Item.getPfb(bdData._equipData[i]._equipId);
                // Ids that are not equipment are skipped, leaving their slot null.
                if (!(itemData is Game_ItemEquip equip))
                {
                    continue;
                }
                
                // Demo gear uses the demo level and quality from config, not the purchase values.
                var newEquip = Game_ItemEquip.genNewEquip(bdData._equipData[i]._equipId, 
                    Vals_BDRecommendation.Inst.rDemoData._equipLv, (eItemQuality)Vals_BDRecommendation.Inst.rDemoData._equipQuality);
                // The new equip is converted to item data and element [1] is loaded back as save
                // data, so its rune slots can be written.
                var newEquipData = Game_ItemEquip_Save.loadStr(Ex.toItemData(newEquip)[1]);

                // idx advances only for runes that exist, so valid runes are packed together. For
                // example, runes [a, missing, b] fill slots 0 and 1.
                int idx = 0;
                for (int j = 0; j < bdData._equipData[i]._runeId.Length; j++)
                {
                    //读取符文
                    if (Game_Item.getPfb(bdData._equipData[i]._runeId[j]) == null)
                    {
                        continue;
                    }

                    newEquipData._rune[idx++] = Game_ItemRune.genNewRune(bdData._equipData[i]._runeId[j],
                        Vals_BDRecommendation.Inst.rDemoData._runeLv);
                }

                // Writes the edited rune data back into the equip object put in the slot.
                newEquip = Game_ItemEquip.updateSaveData(newEquip, newEquipData);
                // A two-handed weapon fills both slots 0 and 1 with the same object.
                if (equip.rEquipType == eItemEquipType.hand_two)
                {
                    equips[0] = newEquip;
                    equips[1] = newEquip;
                }
                else
                {
                    equips[(int)equip.rEquipType] = newEquip;
                }
            }
            //读取天赋
            var perks = new Hashtable();
            // Each perk is granted at level 1. Hashtable.Add throws on a repeated key, so each
            // perk id must appear once in _perks.
            foreach (string i in bdData._perks)
            {
                perks.Add(i, 1);
            }
            
            //试玩
            gameObject.SetActive(false);

            // The forge and equipment panels are closed and the battle UI is hidden before the
            // level change.
            if (Glb<Ui_Forge>.hasInst)
                Glb<Ui_Forge>.Inst.ui_destroy();
            
            if (Glb<Ui_EquipChange>.hasInst)
                Glb<Ui_EquipChange>.Inst.ui_destroy();

            if (Glb<Ui_Battle>.hasInst)
                Glb<Ui_Battle>.Inst.gameObject.SetActive(false);
            var player = Game_Level.rwInst.rPlayer;
            if (player == null)
                return;
            // Prepares the current player for the switch: revival is allowed, monsters are
            // cleared, the current action is stopped and the AI is turned off.
            player.isCanRevive = true;
            Game_Role.killAllMon();
            player.actionStop();
            if (player.rAi != null)
                player.rAi.to(false);
            
            // Both the game time scale and DOTween's scale are reset so the trial runs at normal
            // speed.
            Game_ExFunc.timeScaleSet(1f);
            DG.Tweening.DOTween.timeScale = 1;

            // Runs during the load's black screen and rebuilds the player with the demo equips and
            // perks.
            Action a = () =>
            {
                Game_Level.rwInst.rwPauseAutoAgentia = true;
                GameRolesManager.reCreatePlayer(equips, perks);
            };
            // The handler is subscribed just before the level change and removed in its completion
            // callback, so it applies only to this load.
            Game_Level.onLoadLevelBlackEvent += a;
            Game_Level.changeToLevel(Game_Level_TrialGroundConfig.Inst.data, true, eGame_Level_Change.teleport,"Game_Level_TrialGround", null, () =>
            {
                // After the load, the player is flagged as trying equipment, AI and battle UI are
                // restored, automatic agentia resumes, and the skills button is hidden.
                Helper.IsTryPlayEquip = true;
                Game_Level.onLoadLevelBlackEvent -= a;
                if (player.rAi != null)
                    player.rAi.to();
                Glb<Ui_Battle>.Inst.gameObject.SetActive(true);
                Game_Level.rwInst.rwPauseAutoAgentia = false;
                Glb<Ui_Battle_Skills>.Inst._btn.gameObject.to(false);
            });
        }

        public void BtnShowBuyUi()
        {
            Vals_BDRecommendation.Inst.ShowBuyUi(_bdId);
        }

        /// <summary>
        /// Runs the guide only until its completion key is saved.
        /// </summary>
        public void CheckGuide()
        {
            if (Game_SaveLoad.isGuideComplete("_key_BDRecommendation_guide"))
                return;
            StartCoroutine(coBDGuide());
        }
        
        IEnumerator coBDGuide()
        {
            // Waits one frame so the list view has created the row at index 0.
            yield return null;
            bool isOk = false;
            var size = new Vector3(100, 75);
            // Step one highlights the show button of the first row. Tapping it opens that build's
            // detail through BtnShow.
            var item = _loopListView.GetShownItemByIndex(0);
            var com = item.GetComponent<Ui_BDRecommendation_ListViewItem>();
            var pos = com._btnShow.position;
            var info = new GuideInfos("ui_guide_msg_bdRecommend4");
            info.posType = GuidePos.LeftDown;
            info.opArea = new[] { pos, size };
            // Each step spins on isOk until the guide reports a tap inside opArea, given as a
            // position and a size.
            info.onOpSucc = (eventData) =>
            {
                isOk = true;
                com.BtnShow();

            };
            Ui_Guide.showGuide(info);
            
            while (!isOk)
            {
                yield return null;
            }
            // Step two highlights the use button, and step three highlights the demo button.
            isOk = false;
            
            size = new Vector3(150, 60);
            pos = _btnUse.transform.position;
            info = new GuideInfos("ui_guide_msg_bdRecommend5");
            info.posType = GuidePos.LeftUp;
            info.opArea = new[] { pos, size };
            info.onOpSucc = (eventData) =>
            {
                isOk = true;
            };
            Ui_Guide.showGuide(info);
            
            while (!isOk)
            {
                yield return null;
            }
            isOk = false;
            
            size = new Vector3(140, 50);
            pos = _btnDemo.transform.position;
            info = new GuideInfos("ui_guide_msg_bdRecommend6");
            info.posType = GuidePos.LeftUp;
            info.opArea = new[] { pos, size };
            // Completion is saved only on the last step, so leaving earlier replays the whole
            // guide next time.
            info.onOpSucc = (eventData) =>
            {
                isOk = true;
                Game_SaveLoad.setGuideComplete("_key_BDRecommendation_guide");
                Game_SaveLoad.save();
            };
            Ui_Guide.showGuide(info);
        }

        #region 优化UI

        /// <summary>
        /// Tag key to builds sorted by _order. RefreshList fills it in tag mode.
        /// </summary>
        private Dictionary<string, List<Vals_BDRecommendation.BDRecommendationData>> _bdDataDic = new Dictionary<string, List<Vals_BDRecommendation.BDRecommendationData>>();
        /// <summary>
        /// The tab button currently shown as selected; it is null until the first tab change.
        /// </summary>
        private CustomUiState _curSelectTagBtn;
        private string _curTag;
        /// <summary>
        /// Switches the list to another tag's builds. It is ignored in item mode, for the same tag,
        /// and for tags missing from _bdDataDic.
        /// </summary>
        public void BtnChangeTag(string tag)
        {
            if (CommonCode.Ex.isNotNull(_itemId))
                return;
            if(_curTag == tag)
                return;
            if (!_bdDataDic.ContainsKey(tag))
            {
                Debug.LogError($"流派推荐按钮Tag异常，请检查按钮设置！");
                return;
            }

            // The old tab is deselected and sent to the back. The new one is moved last so it
            // draws on top.
            if (_curSelectTagBtn != null)
            {
                _curSelectTagBtn.Change("notSelect");
                _curSelectTagBtn.transform.SetAsFirstSibling();
            }

            if (tag == "ui_newbie")
                _curSelectTagBtn = _btnNewState;
            if (tag == "ui_veteran")
                _curSelectTagBtn = _btnVeteranState;
            
            _curSelectTagBtn.Change("select");
            _curSelectTagBtn.transform.SetAsLastSibling();
            
            // The list view reuses the shared dictionary list itself, not a copy.
            _curBdDataList = _bdDataDic[tag];
            _loopListView.SetListItemCount(_curBdDataList.Count);
            _loopListView.RefreshAllShownItem();
        }

        #endregion
        
    }
}
