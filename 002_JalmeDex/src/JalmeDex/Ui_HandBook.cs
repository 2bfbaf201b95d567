/*
 * Runs a horizontally scrolling handbook screen. showHandnook picks a handbook type and builds one
 * Ui_HandBook_Levels card per configured group, reusing pooled cards through getLevel. It sets
 * each card's lock and new flags and writes the next unlock threshold to the save. Update turns
 * the content's scroll position into a fractional group index and snaps it to a standing group;
 * when that group changes, the dropdown is rebuilt (refreshDropDownInfo) and so is the drop-item
 * grid (refreshLevelInfo, delayShowSlots). Slot lists are cached per type/group/item key, and
 * curKey lets stale coroutines and delayed calls stop. Coin values are captured in OnEnable and
 * saved on disable, or every 20 s of unscaled time, when they have changed.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_HandBook : Ui_Generic_ex
    {
        /// <summary>
        /// Reads the Glb registry, which OnEnable fills with this instance and OnDisable clears.
        /// </summary>
        public static Ui_HandBook Inst { get { return Glb<Ui_HandBook>.Inst; } }
        [Header("———顶部UI———")] [SerializeField]
        private GameObject[] _btns;

        [SerializeField] private GameObject[] _tags;
        /// <summary>
        /// Indexed by the handbook type's integer value in showHandnook to give the first card's X,
        /// so the serialized array needs an entry for each type that is opened.
        /// </summary>
        [SerializeField] private int[] _offsetPosX = { 230, 515, 765 };
        private int _offsetX;
        [SerializeField] private GameObject _levelProto;
        private List<Ui_HandBook_Levels> _levels = new List<Ui_HandBook_Levels>();

        private HandbookType _curType;
        /// <summary>
        /// Fractional group position: Update sets it from the scroll offset, and showHandnook uses
        /// it to hold the group to scroll to.
        /// </summary>
        private float _curGroupId;
        /// <summary>
        /// Rounded and clamped group index that the dropdown and the slot grid currently reflect.
        /// </summary>
        private int _standGroupId;
        private int _curItemId;
        private List<Ui_HandBook_Levels> _activeLevels = new List<Ui_HandBook_Levels>();

        [SerializeField] private RectTransform _contents;
        [SerializeField] private ScrollRect _scrollRect;
        /// <summary>
        /// Pixel spacing between cards, also used to convert the scroll offset back to a group
        /// index.
        /// </summary>
        [SerializeField] private float _distance = 170f;
        [SerializeField] private AnimationCurve _stopCurve;
        
        [Header("————下拉菜单————")]
        [SerializeField] private Dropdown _dropDown;
        [SerializeField] private DropdownStates _dropdownStates;
        
        [Header("————掉落装备————")]
        [SerializeField] private Ui_DropEquip_Slot _slotProto;
        [SerializeField] private RectTransform _dropContent;
        [SerializeField] private RectTransform _dropScrollRect;
        private List<Ui_DropEquip_Slot> _slots = new List<Ui_DropEquip_Slot>();
        private CfgHandbook _curCfgs = new CfgHandbook();

        [SerializeField] private GameObject _tipNoOpen;
        [SerializeField] private GameObject _levelPart;

        [SerializeField] private Text _textBuyEqNum;
        [SerializeField] private CustomUiState _textBuyEqNumState;

        /// <summary>
        /// Index of the last Main group flagged as new during showHandnook, or -1 when none was.
        /// </summary>
        private int _curNewLevelIndex = -1;


        private System.Action _onClose = null;

        /// <summary>
        /// Seconds of unscaled time between coin-change save checks in Update.
        /// </summary>
        private float _checkSaveTime = 20;
        private float _curTime;

        [SerializeField] private Text _coinCount;
        [SerializeField] private Text _seasonCoin;
        /// <summary>
        /// Coin baselines that checkSaveToServer compares against to detect a change worth saving.
        /// </summary>
        private int _origCoin = 0;
        private int _origSeasonCoin = 0;

        /// <summary>
        /// Cache keyed "type_group_item"; each key owns its own slot instances, so switching back
        /// to a key shows the cached slots without rebuilding them.
        /// </summary>
        private Dictionary<string, List<Ui_DropEquip_Slot>> _handbookSlots = new Dictionary<string, List<Ui_DropEquip_Slot>>();
        /// <summary>
        /// Key of the grid now on screen; delayed callbacks and delayShowSlots compare against it
        /// and drop work for a grid that is no longer shown.
        /// </summary>
        private string curKey = "";

        protected override void onInit()
        {
            base.onInit();

            AdjustDropdown();
        }

        private void OnEnable()
        {
            Glb<Ui_HandBook>.Inst = this;

            _coinCount.textSet(Game_SaveLoad.rwCoin.toKMBStr());
            _seasonCoin.textSet(Game_SaveLoad.rwSeasonCoin.toKMBStr());
            // Baselines taken on open, so only coin changes made while this screen is open trigger
            // a save.
            _origCoin = Game_SaveLoad.rwCoin;
            _origSeasonCoin = Game_SaveLoad.rwSeasonCoin;

            GuideBreakUp();
        }

        private void OnDisable()
        {
            Glb<Ui_HandBook>.Inst = null;

            // Closes the description popups, runs the close callback once and clears it, then
            // saves if the coins changed.
            clearPop();

            _onClose?.Invoke();
            _onClose = null;

            Game_ExFunc.closeAllDesc();
            
            checkSaveToServer();
        }

        private void GuideBreakUp()
        {
            // Starts the guide only when breakup is unlocked and its guide key is not yet
            // completed.
            if (Check.isBreakupUnlocked() && !Game_SaveLoad.isGuideComplete("_guide_breakup"))
            {
                StartCoroutine(coGuideBreakUp());
            }
        }

        private IEnumerator coGuideBreakUp()
        {
            yield return null;
            // The guide key is set complete only inside onOpSucc, so the guide starts again on a
            // later enable until that callback runs.
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_breakup_6")
            {
                opType = GuideOpType.NoOp,
                posType = GuidePos.RightDown,
                onOpSucc = (data) =>
                {
                    Game_SaveLoad.setGuideComplete("_guide_breakup");
                }
            }, EInputAction.None);
        }

        /// <summary>
        /// Projects the dropdown template's bottom edge to the screen. If it falls below screen y =
        /// 1, the template is shrunk so it ends at that point, and restored if the result would be
        /// under 200 units tall. Any exception is swallowed.
        /// </summary>
        private void AdjustDropdown()
        {
            try
            {
                var templete = _dropDown.template;
                var world = RectTransformUtility.WorldToScreenPoint(Camera.main, templete.TransformPoint(new Vector3(0, templete.rect.yMin, 0)));
                if (world.y < 1f)
                {
                    world.y = 1f;
                    if (RectTransformUtility.ScreenPointToLocalPointInRectangle(templete, world, Camera.main, out var result))
                    {
                        var origSize = templete.sizeDelta;

                        var size = templete.sizeDelta;
                        // The magnitude of the clamped point's local y becomes the new height;
                        // this ends the template at the screen edge when its pivot sits at its
                        // top.
                        size.y = Mathf.Abs(result.y);
                        templete.sizeDelta = size;
                        // minimum size
                        if (templete.rect.size.y < 200f)
                            templete.sizeDelta = origSize;
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void checkSaveToServer()
        {
            // Saves only when a coin value differs from its baseline and auto-save is allowed.
            // Baselines move only after a save, so a skipped save is retried at the next check.
            if (_origCoin != Game_SaveLoad.rwCoin ||
                _origSeasonCoin != Game_SaveLoad.rwSeasonCoin)
            {
                if(CommonCode.SaveLoad._allowAutoSave)
                {
                    Game_SaveLoad.save();

                    _origCoin = Game_SaveLoad.rwCoin;
                    _origSeasonCoin = Game_SaveLoad.rwSeasonCoin;
                }
            }
        }

        /// <summary>
        /// Integer overload for UI events; the value is cast straight to HandbookType.
        /// </summary>
        public void showHandnook(int type)
        {
            showHandnook((HandbookType)type);
        }

        /// <summary>
        /// Passing a null onClose keeps any callback set by an earlier call.
        /// </summary>
        public void showHandnook(HandbookType type = HandbookType.Main, int groupID = -1, int itemID = -1, System.Action onClose = null)
        {
            if (onClose != null)
            {
                _onClose = onClose;
            }

            Game_SaveLoad.CheckWeekReset();
            _curNewLevelIndex = -1;
            _curType = type;
            int typeID = (int) _curType;
            _offsetX = _offsetPosX[typeID];
            _levelPart.to(true);
            // The loop bound comes from _tags but also indexes _btns, so _btns needs at least as
            // many entries. The current type shows its tag and hides its button.
            for (int i = 0; i < _tags.Length; i++)
            {
                if (_tags[i] != null)
                {
                    _tags[i].to(i == typeID);
                }

                if (_btns[i] != null)
                {
                    _btns[i].to(i != typeID);
                }
            }

            // Stored unlock threshold (a key level) for this type, or -1 when none is stored.
            int unlockLevelMax = Game_SaveLoad.getHandBookVal(_curType.ToString(), -1);

            // Hides every pooled card; only cards re-initialised below join _activeLevels, and
            // Update's refresh shows them again.
            foreach (Ui_HandBook_Levels level in _levels)
            {
                level.gameObject.to(false);
            }

            _activeLevels.Clear();
            _curCfgs = Vals.Inst.getHandbookCfg(_curType);
            switch (_curType)
            {
                case HandbookType.Main:
                    for (int i = 0; i < _curCfgs._handbookGroups.Length; i++)
                    {
                        HandbookGroup group = _curCfgs.getHandbookGroup(i);
                        // 如果玩家任务小于条目所需，则锁定
                        bool _tmpLock = Game_SaveLoad.rwEndlessRecordLevel + 1 < group._keyLevelId;
                        if (!_tmpLock)
                        {
                            // After the loop this holds the last unlocked index, which becomes the
                            // initial scroll target.
                            _curGroupId = i;
                        }
                        bool _tmpNew = false;
                        if (!_tmpLock)
                        {
                            // 判断是否有解锁新章节
                            if (unlockLevelMax != -1 && group._keyLevelId >= unlockLevelMax)
                            {
                                _tmpNew = true;
                                _curNewLevelIndex = i;
                            }
                        }

                        getLevel(i).initLevel(i, _tmpLock, _tmpNew, group._id, _curType, _offsetX);
                        _activeLevels.Add(getLevel(i));
                    }

                    break;
                case HandbookType.Dungeon:
                    _curGroupId = 0;
                    for (int i = 0; i < _curCfgs._handbookGroups.Length; i++)
                    {
                        HandbookGroup group = _curCfgs.getHandbookGroup(i);
                        // Dungeon groups lock by dungeon unlock state and never get a new flag.
                        bool _tmpLock = !Vals.Inst.isDungeonUnlocked(group._keyLevelId);
                        if (!_tmpLock)
                        {
                            _curGroupId = i;
                        }

                        getLevel(i).initLevel(i, _tmpLock, false, group._id, _curType, _offsetX);
                        _activeLevels.Add(getLevel(i));
                    }

                    break;
                case HandbookType.Season:
                    _curGroupId = 0;
                    for (int i = 0; i < _curCfgs._handbookGroups.Length; i++)
                    {
                        HandbookGroup group = _curCfgs.getHandbookGroup(i);
                        // 赛季卡册始终开放
                        bool _tmpLock = false;

                        getLevel(i).initLevel(i, _tmpLock, false, group._id, _curType, _offsetX);
                        _activeLevels.Add(getLevel(i));
                        // Season groups are all open, so the scroll target ends at the last group.
                        _curGroupId = i;
                    }

                    break;
                case HandbookType.RandShop:
                    for (int i = 0; i < _curCfgs._handbookGroups.Length; i++)
                    {
                        HandbookGroup group = _curCfgs.getHandbookGroup(i);
                        // 如果玩家任务小于条目所需，则锁定
                        bool _tmpLock = Game_SaveLoad.rwEndlessRecordLevel + 1 < group._keyLevelId;
                        if (!_tmpLock)
                        {
                            _curGroupId = i;
                        }

                        getLevel(i).initLevel(i, _tmpLock, false, group._id, _curType, _offsetX);
                        _activeLevels.Add(getLevel(i));
                    }

                    break;
            }

            // 打开反应一次
            Game_SaveLoad.setPackHintEnable("_pack_DropUnlock_hint", false);

            BattleUiEventManager.Inst.RemoveGift("dropUnlock");

            Game_SaveLoad.save(false);
            // With no stored threshold, the key level of the group after the current one is stored
            // so a later opening can flag it new. Example: last unlocked index 2 stores
            // groups[3]._keyLevelId.
            if (unlockLevelMax == -1)
            {
                // 将当前显示章节后一章作为可解锁条目
                if (_curCfgs._handbookGroups.Length > (int) _curGroupId + 1)
                {
                    Game_SaveLoad.SetHandBookCardVal(_curType.ToString(),
                        _curCfgs._handbookGroups[(int) _curGroupId + 1]._keyLevelId);
                    Game_SaveLoad.save(false);
                }
            }
            else
            {
                // 如果有新解锁的章节，则向后推
                if (_curNewLevelIndex > 0)
                {
                    if (_curCfgs._handbookGroups.Length > _curNewLevelIndex + 1)
                    {
                        Game_SaveLoad.SetHandBookCardVal(_curType.ToString(),
                            _curCfgs.getHandbookGroup(_curNewLevelIndex + 1)._keyLevelId);
                    }
                    else
                    {
                        Game_SaveLoad.SetHandBookCardVal(_curType.ToString(), -1);
                    }

                    Game_SaveLoad.save(false);
                }
            }

            // An explicit group id overrides the computed scroll target.
            if (groupID >= 0)
            {
                _curGroupId = groupID;
            }

            // Width fits every card plus the 860-unit view that the card offsets also assume.
            // Example: 5 groups give 4 × 170 + 860 = 1540.
            _contents.sizeDelta = new Vector2((_curCfgs._handbookGroups.Length - 1) * _distance + 860, 100);
            // Scrolls so the target group sits at the start position; the standing index is the
            // target truncated to an int.
            _contents.anchoredPosition = Vector2.left * (_curGroupId * _distance);
            _standGroupId = (int) _curGroupId;

            _levelProto.to(false);
            _slotProto.gameObject.to(false);
            if (_curCfgs._handbookGroups.Length < 1)
            {
                _tipNoOpen.to(true);
                foreach (Ui_DropEquip_Slot slot in _slots)
                {
                    slot.gameObject.to(false);
                }

                _dropDown.gameObject.to(false);
            }
            else
            {
                _tipNoOpen.to(false);
                // 无解锁表现
                _dropDown.gameObject.to(_curType != HandbookType.RandShop && _curType != HandbookType.Season);

                if (itemID >= 0)
                {
                    _curItemId = itemID;
                }
                else
                {
                    _curItemId = _curCfgs.getDefaultItemId(_standGroupId);
                }

                refreshDropDownInfo();
            }

            RefreshBuyEqNum();
        }

        public void RefreshBuyEqNum()
        {
            // Shows remaining purchases as (max − used, floored at 0)/max, red once used reaches
            // max. Example: max 5, used 3 gives "2/5" in green.
            if (_curType == HandbookType.Main || _curType == HandbookType.Season)
            {
                _textBuyEqNum.gameObject.SetActive(true);

                _textBuyEqNum.textSet($"{CommonCode.Ex.max(Vals.Inst._exVals._handBookBuyEqNumMax - Game_SaveLoad.GetHandBookBuyEqNum(), 0)}/{Vals.Inst._exVals._handBookBuyEqNumMax}");

                if(Game_SaveLoad.GetHandBookBuyEqNum() >= Vals.Inst._exVals._handBookBuyEqNumMax) 
                {
                    _textBuyEqNumState.Change("red");
                }
                else 
                {
                    _textBuyEqNumState.Change("green");
                }

            }
            else
            {
                _textBuyEqNum.gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (_curCfgs._handbookGroups.Length < 1)
            {
                return;
            }
            // Example: x = −400 gives 400 / 170 ≈ 2.35, which rounds to standing group 2 and is
            // then clamped to 0..count−1.
            _curGroupId = -_contents.anchoredPosition.x / _distance;
            // When the standing group changes, the item resets to that group's default, the
            // dropdown and grid are rebuilt, and a sound plays.
            if (_standGroupId != CommonCode.Ex.max(CommonCode.Ex.min(Mathf.RoundToInt(_curGroupId), _activeLevels.Count - 1), 0))
            {
                _standGroupId = CommonCode.Ex.max(CommonCode.Ex.min(Mathf.RoundToInt(_curGroupId), _activeLevels.Count - 1), 0);
                _curItemId = _curCfgs.getDefaultItemId(_standGroupId);
                refreshDropDownInfo();
                Ex.fmod_play("", Vals_Audio.Inst["onUiDungeonGear"]);
            }

            for (int i = 0; i < _activeLevels.Count; i++)
            {
                // Each card receives the fractional position so its scale, colour and tilt follow
                // the scroll smoothly.
                _activeLevels[i].refresh(_curGroupId);
            }

            // Unscaled time keeps the save check running when the time scale is zero.
            _curTime += Time.unscaledDeltaTime;
            if (_curTime > _checkSaveTime)
            {
                _curTime = 0;
                checkSaveToServer();
            }
        }

        /// <summary>
        /// Rebuilds the options for the standing group and marks each option name with 1 if locked
        /// or 0 if not. It then selects _curItemId and rebuilds the slot grid.
        /// </summary>
        private void refreshDropDownInfo()
        {
            _dropDown.options.Clear();
            _dropdownStates.clearStateList();

            HandbookGroup group = _curCfgs.getHandbookGroup(_standGroupId);

            for (int i = 0; i < group._handbookCfgs.Length; i++)
            {
                var items = group._handbookCfgs[i];
                Dropdown.OptionData _tmpData = new Dropdown.OptionData();
                var itemName = items.getItemName(_curType);
                _tmpData.text = itemName;
                _dropdownStates.setId(itemName, _curCfgs.getIsItemLock(_standGroupId, i) ? 1 : 0);
                _dropDown.options.Add(_tmpData);
            }

            _dropDown.value = _curItemId;
            _dropDown.RefreshShownValue();

            refreshLevelInfo();
        }

        private void refreshLevelInfo()
        {
            // Scrolls the grid to its origin and hides the shown slots before switching to the new
            // key.
            _dropContent.anchoredPosition = Vector2.zero;
            foreach (Ui_DropEquip_Slot slot in _slots)
            {
                slot.gameObject.to(false);
            }

            _slots = new List<Ui_DropEquip_Slot>();
            string key = $"{_curType}_{_standGroupId}_{_curItemId}";
            curKey = key;
            if (_handbookSlots.ContainsKey(key))
            {
                _slots = _handbookSlots[key];
                int num = 0;
                foreach (Ui_DropEquip_Slot slot in _slots)
                {
                    Ui_HandBook ui = this;
                    // Reveals cached slots 0.03 s apart; each delayed call shows its slot only if
                    // this key is still current.
                    CommonCode.Ex.delayCallAbsLite(0.03f * num++, () =>
                    {
                        if (slot != null)
                        {
                            slot.gameObject.to(ui.curKey == key);
                        }
                    });
                }

                // Four slots per row, 250 units per row plus 30. Example: 9 slots give (8 / 4 + 1)
                // = 3 rows, 780 high.
                float _h = 250 * ((_slots.Count - 1) / 4 + 1) + 30;
                _dropContent.sizeDelta = new Vector2(840, _h);
            }
            else
            {
                var items = _curCfgs.getHandbookItem(_standGroupId, _curItemId);
                foreach (Ui_DropEquip_Slot slot in _slots)
                {
                    slot.gameObject.to(false);
                }

                string equipLoots = items._loot;
                // RandShop copies the item's own list; other types resolve the loot string through
                // Vals.
                var lootList  = _curType == HandbookType.RandShop ? new List<RefGameObject>(items._itemList) : Vals.Inst.getEquipLoots(equipLoots);
                var itemCfg   = items._itemCfg;
                var n         = lootList.Count;
                // _slots is a fresh empty list here, so delayShowSlots instantiates every slot for
                // this key.
                StartCoroutine(delayShowSlots(lootList, itemCfg, n, key));

                float h = 250 * ((n - 1) / 4 + 1) + 30;
                _dropContent.sizeDelta = new Vector2(840, h);
            }

            // Resets the dropdown to its closed look, then closes the remembered slot popup and
            // the description popups.
            refreshDropdown(false);
            lastPopClose();
            clearPop();
        }

        /// <summary>
        /// Builds one slot per frame and stops as soon as curKey changes. Slot i goes to x = 200 ×
        /// (i % 4) + 120, y = −250 × (i / 4); for example, i = 5 lands at (320, −250). The list is
        /// cached for the key only when the loop finishes.
        /// </summary>
        private IEnumerator delayShowSlots(List<RefGameObject> dropEquipLoots, Data_Level_DropItemCfg itemCfg, int n, string key)
        {
            bool isLock = _curCfgs.getIsItemLock(_standGroupId, _curItemId);
            for (int i = 0; i < n; i++)
            {
                yield return null;
                if (curKey != key)
                {
                    yield break;
                }

                Game_Item _item;
                Ui_DropEquip_Slot _cur_slot;
                // Null or unloaded loot entries are skipped, but their index still advances.
                if (dropEquipLoots.Count > i && dropEquipLoots[i] != null && dropEquipLoots[i].loaded != null)
                {
                    _item = dropEquipLoots[i].loaded.GetComponent<Game_Item>();
                    _cur_slot = null;
                    if (i < _slots.Count)
                    {
                        var slot = _slots[i];
                        slot.gameObject.to(true);
                        // The first callback closes the previously opened slot's popup and
                        // remembers this slot, so lastPopClose can close it later.
                        slot.InitSlot(_item, itemCfg._dropItemQuality, itemCfg._dropItemLv, _curType, () =>
                            {
                                lastPopClose();
                                _lastSlot = slot;
                            }
                            , () =>
                            {
                            }, isLock);
                        _cur_slot = slot;
                        // 展示表现后再开启
                        _cur_slot.gameObject.to(false);
                    }
                    else
                    {
                        var newSlot = Instantiate(_slotProto, _dropContent)
                            .GetComponent<Ui_DropEquip_Slot>();
                        newSlot.transform.GetComponent<RectTransform>().anchoredPosition =
                            new Vector2(200 * (i % 4) + 120, -250 * (i / 4));
                        _slots.Add(newSlot);
                        newSlot.InitSlot(_item, itemCfg._dropItemQuality, itemCfg._dropItemLv, _curType, () =>
                            {
                                lastPopClose();
                                _lastSlot = newSlot;
                            }
                            , () =>
                            {
                            }, isLock);
                        _cur_slot = newSlot;
                    }
                    // 展示表现后再开启
                    _cur_slot.gameObject.to(true);
                }
            }
            // Aborted runs exit earlier and store nothing, so an unfinished key is rebuilt next
            // time.
            if (!_handbookSlots.ContainsKey(key))
            {
                _handbookSlots.Add(key, _slots);
            }
            else
            {
                _handbookSlots[key] = _slots;
            }
        }

        private Ui_DropEquip_Slot _lastSlot;

        private void lastPopClose()
        {
            if (_lastSlot != null)
            {
                _lastSlot.onClosePos();
                _lastSlot = null;
            }
        }

        /// <summary>
        /// Destroys whichever rune, equipment or book description popups currently exist.
        /// </summary>
        private void clearPop()
        {
            if (Glb<Ui_Desc_ItemRune>.hasInst)
            {
                Glb<Ui_Desc_ItemRune>.Inst.ui_destroy();
            }

            if (Glb<Ui_Desc_ItemEquip>.hasInst)
            {
                Glb<Ui_Desc_ItemEquip>.Inst.ui_destroy();
            }

            if (Glb<Ui_Desc_ItemBook>.hasInst)
            {
                Glb<Ui_Desc_ItemBook>.Inst.ui_destroy();
            }
        }

        /// <summary>
        /// Grows the card pool by instantiating _levelProto under _contents until the index exists;
        /// new cards start hidden.
        /// </summary>
        private Ui_HandBook_Levels getLevel(int index)
        {
            while (index > _levels.Count - 1)
            {
                var newLevel = Instantiate(_levelProto, _contents).GetComponent<Ui_HandBook_Levels>();
                newLevel.gameObject.to(false);
                _levels.Add(newLevel);
            }

            return _levels[index];
        }

        private bool isDropdownShow = false;
        public void onDropdownShow(bool isShow)
        {
            // Ignores repeated notifications for the same open or closed state.
            if (isDropdownShow == isShow)
                return;
            refreshDropdown(isShow);
        }

        void refreshDropdown(bool isShow)
        {
            isDropdownShow = isShow;
            // Passes the current item's lock state along with visibility so the dropdown's look
            // matches it.
            _dropdownStates.ShowDropDown(isShow, _curCfgs.getIsItemLock(_standGroupId, _curItemId));
        }

        /// <summary>
        /// Ignores the argument and reads _dropDown.value, doing nothing when the item is
        /// unchanged.
        /// </summary>
        public void onDropdownClick(int id)
        {
            if (_curItemId == _dropDown.value)
                return;
            _curItemId = _dropDown.value;
            refreshLevelInfo();
        }

        public void onDragStart()
        {
            // Stops any DOTween tweens targeting _contents so dragging takes over.
            _contents.DOKill();
        }

        public void onDragEnd()
        {
            _scrollRect.StopMovement();
            // Snaps to the nearest clamped group, tweening x to −id × distance over 0.2 s along
            // _stopCurve. Example: 2.4 snaps to 2, so x goes to −340.
            int _tmpStandId = CommonCode.Ex.max(CommonCode.Ex.min(Mathf.RoundToInt(_curGroupId), _activeLevels.Count - 1), 0);
            _contents.anchoredPosition.x.fromTo(-_tmpStandId * _distance, (val) =>
            {
                // Guards against the scroll view being destroyed while the tween is still running.
                if (_scrollRect == null || _scrollRect.content == null)
                {
                    return;
                }

                _scrollRect.content.anchoredPosition = new Vector2(val, 0);
            }, 0.2f, _stopCurve);
        }

        public void refreshCostColor()
        {
            _coinCount.textSet(Game_SaveLoad.rwCoin.toKMBStr());
            _seasonCoin.textSet(Game_SaveLoad.rwSeasonCoin.toKMBStr());

            // Updates the season achievement coin display too, but only if one exists.
            if (Glb<Ui_SeasonAchv>.hasInst)
            {
                Glb<Ui_SeasonAchv>.Inst.RefreshCoin();
            }
        }

        public breakItemType getBreakType()
        {
            switch (_curType)
            {
                case HandbookType.Main:
                    return breakItemType.normal;
                case HandbookType.Dungeon:
                    return breakItemType.dungeon;
                case HandbookType.Season:
                    return breakItemType.season;
            }

            // RandShop and any other type map to none.
            return breakItemType.none;
        }
    }
}
