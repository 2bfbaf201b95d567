/*
 * Runs the backpack screen. It shows the item slots held by a group manager, switches item groups
 * and pages, and handles clicking, dragging and dropping slots. On enable it saves the current
 * camera and light state tags and switches both to "ui". On disable it restores them, so each
 * enable must be matched by a disable. A breakup mode, active while its inner panel is shown,
 * builds a list of selected item strings and previews the coin gain. On confirm it removes those
 * items, adds coins, records reward progress, plays flying effects and grants stone rewards. Guide
 * helpers scroll the content so a matching slot sits inside a margin, then return that slot's
 * position.
 */
using System.Linq;
using CommonCode;
using DG.Tweening;

namespace JalmeDex
{
    /// <summary>
    /// 背包ui
    /// </summary>
    public class Ui_Backpack : Ui_Generic, UnityEngine.EventSystems.IDropHandler
    {
        /// <summary>
        /// Inst and hasInst forward to the shared Glb&lt;Ui_Backpack&gt; holder. OnEnable writes
        /// this instance into it, but only after Start has run.
        /// </summary>
        public static Ui_Backpack Inst { get { return Glb<Ui_Backpack>.Inst; } }
        public static bool hasInst { get { return Glb<Ui_Backpack>.hasInst; } }
        /// <summary>
        /// Deselection in OnPointerClick and cancelSelect puts this material back as the icon's
        /// sharedMaterial, removing the glow material added on selection.
        /// </summary>
        public UnityEngine.Material defaultIconMat;
        /// <summary>
        /// 最大高位
        /// </summary>
        [UnityEngine.HideInInspector]
        public int maxY = 130;
        /// <summary>
        /// OnGroupChange replaces this with the manager's current scroll rect on every group
        /// switch. Pointer drags that are not item drags are forwarded to whatever rect is held
        /// here.
        /// </summary>
        [UnityEngine.SerializeField]
        UnityEngine.UI.ScrollRect _scrollRect;
        /// <summary>
        /// Used only as a template: OnEnable reads its icon scale, icon position and shadow scale
        /// as the "normal" look that deselection restores.
        /// </summary>
        [UnityEngine.SerializeField]
        Ui_Backpack_Slot _slotProto;
        /// <summary>
        /// The floating icon that follows the pointer during an item drag. It is hidden on enable
        /// and at every refresh, shown in OnBeginDrag, moved in OnDrag and hidden again in
        /// OnEndDrag.
        /// </summary>
        [UnityEngine.SerializeField]
        public UnityEngine.RectTransform _dragTrans;
        /// <summary>
        /// The three drag images copy their sprites from the dragged slot in OnBeginDrag and keep
        /// their aspect ratio, which OnEnable sets.
        /// </summary>
        [UnityEngine.SerializeField]
        UnityEngine.UI.Image _dragImg;
        [UnityEngine.SerializeField]
        UnityEngine.UI.Image _dragImgShadow;
        [UnityEngine.SerializeField]
        UnityEngine.UI.Image _dragImgCover;

        /// <summary>
        /// These three vectors are applied to the clicked slot's icon scale, icon position and
        /// shadow scale. The matching "Normal" fields captured in OnEnable undo them.
        /// </summary>
        [UnityEngine.SerializeField]
        UnityEngine.Vector3 _slotScaleOnSel;
        [UnityEngine.SerializeField]
        UnityEngine.Vector3 _slotOffsetOnSel;
        [UnityEngine.SerializeField]
        UnityEngine.Vector3 _shadowScaleOnSel;
        /// <summary>
        /// 是否是包裹模式
        /// </summary>
        [UnityEngine.HideInInspector]
        public bool _packMode = true;
        /// <summary>
        /// Holds the forceShow flag from the last showPage or refresh call. OnGroupChange sets it
        /// back to true.
        /// </summary>
        public bool _forceShow = true;
        /// <summary>
        /// Refresh shows this button only in the equip view, and only when at least one temp item
        /// exists.
        /// </summary>
        [UnityEngine.SerializeField]
        UnityEngine.GameObject _btnTempPack;
        /// <summary>
        /// In the equip view refresh shows exactly one of the breakup button and the locked breakup
        /// button, chosen by Check.isBreakupUnlocked. Outside the equip view neither is shown.
        /// </summary>
        [UnityEngine.SerializeField]
        UnityEngine.GameObject _btnBreakup;
        [UnityEngine.SerializeField]
        UnityEngine.GameObject _btnLockBreakup;
        [UnityEngine.SerializeField]
        UnityEngine.GameObject _btnStatus;
        [UnityEngine.SerializeField]
        UnityEngine.UI.Text _tempItemNum;
        /// <summary>
        /// The global instance of this temp pack UI is created by ui_btnTempPack and sent "refresh"
        /// on every refresh. It is destroyed whenever the stay UI is not "equip", and again in
        /// OnDisable.
        /// </summary>
        [UnityEngine.SerializeField]
        CommonCode.RefGameObject _uiTempPack;
        [UnityEngine.SerializeField]
        CommonCode.RefGameObject _uiBreakup;
        /// <summary>
        /// isInBreakUp reads this object's activeInHierarchy. Turning it on or off is therefore
        /// what enters or leaves breakup mode for every other method.
        /// </summary>
        [UnityEngine.SerializeField]
        UnityEngine.GameObject _uiBreakupInner;
        /// <summary>
        /// Hidden in Start and shown only while the breakup panel is open, by ui_btnBreakup and its
        /// close callback.
        /// </summary>
        [UnityEngine.SerializeField]
        UnityEngine.GameObject _btnTempItems;

        /// <summary>
        /// The camera and light state tags in effect before OnEnable switched to "ui". OnDisable
        /// hands them back so the previous scene state returns.
        /// </summary>
        string _preCamStateTag;
        string _preLightStateTag;

        /// <summary>
        /// Captured from _slotProto in OnEnable. These are the values a slot's icon and shadow are
        /// reset to when it stops being the selected slot.
        /// </summary>
        UnityEngine.Vector3 _slotScaleNormal;
        UnityEngine.Vector3 _slotOffsetNormal;
        UnityEngine.Vector3 _shadowScaleNormal;
        public readonly UnityEngine.Color _colorLv = new UnityEngine.Color(0, 0, 0, .8f);
        public readonly UnityEngine.Vector2 _posReform = new UnityEngine.Vector2(2, 6);
        public readonly UnityEngine.Vector2 _posUpg = new UnityEngine.Vector2(0, 12);
        public readonly UnityEngine.Vector2 _posOther = new UnityEngine.Vector2(2, 10);
        [UnityEngine.HideInInspector]
        readonly public UnityEngine.Color _colorOne = new UnityEngine.Color(1, 1, 1, 1);
        [UnityEngine.HideInInspector]
        readonly public UnityEngine.Color _colorHalf = new UnityEngine.Color(1, 1, 1, 0.5f);

        [UnityEngine.SerializeField]
        public UnityEngine.Sprite[] _itemSprites;
        [UnityEngine.SerializeField]
        public UnityEngine.Sprite[] _enchantSprites;
        [UnityEngine.SerializeField]
        public UnityEngine.Sprite[] _equipPartSprites;
        /// <summary>
        /// 物品组管理脚本
        /// </summary>
        [UnityEngine.SerializeField]
        UI_Backpack_GroupManager _itemGroupMg;
        /// <summary>
        /// Reads the group of the manager's current group UI. onGroupChange receives this value,
        /// and the breakup counts use the same group.
        /// </summary>
        public ItemGroup rCurGroup
        {
            get
            {
                return _itemGroupMg._rCurGroupUI.rGroup;
            }
        }
        /// <summary>
        /// Invoked with the new group as the last step of OnGroupChange, after the grid has been
        /// refreshed.
        /// </summary>
        public System.Action<ItemGroup> onGroupChange;
        /// <summary>
        /// Stays false until Start. OnEnable returns right after setting minY while this is false,
        /// so the group manager is initialised before any camera, light or guide work runs.
        /// </summary>
        bool _isStart = false;
        void Start()
        {
            _isStart = true;
            // init must run before OnEnable and refresh use the manager. It registers
            // OnGroupChange as the group-switch callback and OnSlotUnlock as the unlock callback.
            _itemGroupMg.init(OnGroupChange, OnSlotUnlock);
            // On first activation Unity calls OnEnable before Start, and that call stopped early
            // because _isStart was false. Calling it here runs the skipped setup once.
            OnEnable();
            //暂时关闭 翻页
            if (Vals_Version.Inst._versionType._curVersion == versionType.HYWY)
            {
                // Clamped movement stops the content from scrolling past its bounds. It applies to
                // the scroll rect held at this moment; OnGroupChange later assigns the manager's
                // current one.
                _scrollRect.movementType = UnityEngine.UI.ScrollRect.MovementType.Clamped;
            }
            _btnTempItems.SetActive(false);
        }

        /// <summary>
        /// Group-switch callback from the manager. It adopts the new scroll rect and content and
        /// drops the breakup quality choice, then redraws. It closes descriptions when the stay UI
        /// is "forge", clears placement hints and finally notifies listeners.
        /// </summary>
        void OnGroupChange()
        {
            _scrollRect = _itemGroupMg._rCurScrollRect;
            _content = _itemGroupMg._rContent;
            _forceShow = true;
            _curSelBtn = null;
            _curSelQua = -1;
            refresh();
            if (Game_ExFunc.rwStayUi == "forge")
            {
                Game_ExFunc.closeAllDesc();
            }
            notifyHint(null);
            onGroupChange?.Invoke(rCurGroup);
        }

        /// <summary>
        /// Passes the group to Game_ExFunc.unLockPack. The sound and the grid refresh run inside
        /// the completion callback, so they happen only once that callback is invoked.
        /// </summary>
        void OnSlotUnlock(ItemGroup group)
        {
            Game_ExFunc.unLockPack(() =>
            {
                Ex.fmod_play("", Vals_Audio.Inst["onPackAdd"]);
                refresh();
            }, group);
        }

        /// <summary>
        /// Content rect of the slot grid. OnGroupChange swaps it with the manager's current one.
        /// rwContentPos and the guide helpers move it.
        /// </summary>
        [UnityEngine.SerializeField]
        public UnityEngine.RectTransform _content;

        /// <summary>
        /// Lower scroll reference, recomputed in OnEnable. The guide helpers keep a found slot at
        /// least 280 units above it.
        /// </summary>
        [UnityEngine.HideInInspector]
        public float minY;
        /// <summary>
        /// Starts at 1 and adds the float returned by each subscriber. With no subscribers the
        /// result is 1. With handlers returning 0.2 and 0.5 it is 1.7, so a selection worth 100
        /// coins pays 170.
        /// </summary>
        static float CalBreakScoreMul()
        {
            float mul = 1;
            if (onCalBreakScoreMulAddEvent != null)
                foreach (var del in onCalBreakScoreMulAddEvent.GetInvocationList())
                {
                    mul += (float)del.DynamicInvoke();
                }
            return mul;
        }

        /// <summary>
        /// Each handler returns a bonus that CalBreakScoreMul adds to the breakup coin multiplier.
        /// Both the preview in refreshCoinAdd and the payout in accessBreakup use it.
        /// </summary>
        static public event System.Func<float> onCalBreakScoreMulAddEvent;
        /// <summary>
        /// minY is set before the _isStart check, so it is updated on every enable, the first one
        /// included. Everything after the check needs Start to have run.
        /// </summary>
        void OnEnable()
        {
            // Scales with the screen's height-to-width ratio. A 1080-wide by 1920-tall screen
            // gives about -3659.3, and a square screen gives about -2058.3.
            minY = -2058.33333333f * UnityEngine.Screen.height / UnityEngine.Screen.width;
            if (!_isStart) return;
            // Claims the shared Ui_Backpack slot and hides the boss status object. OnDisable shows
            // the boss status again.
            CommonCode.Glb<Ui_Backpack>.Inst = this;
            if (CommonCode.Glb<Ui_BossStatus>.hasInst)
                CommonCode.Glb<Ui_BossStatus>.Inst.gameObject.to(false);

            // The normal look is read from the prototype, not from a live slot, so it stays
            // correct even while a live slot is enlarged as the selection.
            _slotScaleNormal = _slotProto._icon.transform.localScale;
            _slotOffsetNormal = _slotProto._icon.transform.localPosition;
            _shadowScaleNormal = _slotProto._iconShadow.transform.localScale;

            _dragTrans.gameObject.to(false);

            _dragImg.preserveAspect = true;
            _dragImgShadow.preserveAspect = true;
            _dragImgCover.preserveAspect = true;

            _uiBreakupInner.to(false);
            var camMgr = CommonCode.Glb<Game_CamMgr>.Inst;
            // The tag must be saved before changeCamState("ui"), or OnDisable would restore "ui"
            // instead of the earlier state.
            _preCamStateTag = camMgr.rCurStateTag;

            camMgr.changeCamState("ui");
            // Sets wDisableBtCam and calls battleCamEnd. OnDisable clears the flag again, but it
            // does not call anything to restart the battle camera.
            camMgr.wDisableBtCam = true;
            camMgr.battleCamEnd();

            var lightMgr = CommonCode.Glb<Game_LightMgr>.Inst;
            _preLightStateTag = lightMgr.rCurStateTag;
            // Switches the light to "ui" with a duration argument of .1. OnDisable switches back
            // with .5.
            lightMgr.changeLightState("ui", true, .1f);

            // May start one of the two guide coroutines; see checkGuide.
            checkGuide();
        }

        /// <summary>
        /// GC.Collect runs before the quitting check, so it happens even during shutdown. Nothing
        /// after that check runs while quitting. Camera and light are restored only if their
        /// singletons still exist.
        /// </summary>
        void OnDisable()
        {
            System.GC.Collect();
            if (CommonCode.Glb._isQuiting) return;
            if (_itemBreakupManager != null)
            {
                _itemBreakupManager.ui_destroy();
            }
            if (CommonCode.Glb<Game_CamMgr>.hasInst)
            {
                var camMgr = CommonCode.Glb<Game_CamMgr>.Inst;
                camMgr.changeCamState(_preCamStateTag);
                camMgr.wDisableBtCam = false;
            }
            if (CommonCode.Glb<Game_LightMgr>.hasInst)
                CommonCode.Glb<Game_LightMgr>.Inst.changeLightState(_preLightStateTag, true, .5f);


            // Destroys the temp pack instance if one exists. The remaining calls refresh equip
            // needs, clear item hints, show the boss status again and clear the item buffer.
            CommonCode.Ex_GameObject.safeDestory(CommonCode.Glb.getGlbInst(_uiTempPack.loaded));
            Game_ExFunc.refreshEquipNeedExp();
            Game_SaveLoad.clearItemHint();
            if (CommonCode.Glb<Ui_BossStatus>.hasInst)
                CommonCode.Glb<Ui_BossStatus>.Inst.gameObject.to(true);
            Game_Item.clearItemBuffer();
        }

        /// <summary>
        /// Wraps the content's anchoredPosition. Assigning a Vector3 keeps x and y; z is lost in
        /// Unity's implicit conversion to Vector2.
        /// </summary>
        public UnityEngine.Vector3 rwContentPos
        {
            get
            {
                return _content.anchoredPosition;
            }
            set
            {
                _content.anchoredPosition = value;
            }
        }

        /// <summary>
        /// The page last asked for, passed to the manager's showAll in every refresh. clearPop asks
        /// for int.MaxValue.
        /// </summary>
        int _page;
        [UnityEngine.HideInInspector]
        public bool _pageWithEquips;
        /// <summary>
        /// 刷新ui，重置ui
        /// </summary>
        /// <param name="page">页码,base 1</param>
        /// <param name="withEquips">是否是装备tab</param>
        public void showPage(int page, bool withEquips, bool packMode, System.Func<string, bool> filterFunc = null, System.Func<string, bool> isInSmeltFunc = null, System.Func<string, bool> listFilterFunc = null, System.Func<string[], string[]> sortFilterFunc = null, bool forceShow = true, ItemGroup toGroup = ItemGroup.Equip)
        {
            // The filter delegates are stored before any redraw decision. They therefore take
            // effect on the next draw even when this call itself does not redraw.
            CommonCode.Ex.log(string.Format("背包：{0}，{1}，{2}，{3}", page, withEquips, packMode, forceShow));
            _forceShow = forceShow;

            var preW = _pageWithEquips;
            _pageWithEquips = withEquips;
            _packMode = packMode;


            _filterFunc = filterFunc;
            _isInSmeltFunc = isInSmeltFunc;
            _listFilterFunc = listFilterFunc;
            _sortFilterFunc = sortFilterFunc;

            // A forge status of "rune" outside breakup forces the Rune group. ItemGroup.None keeps
            // the current group. Because the parameter defaults to Equip, callers that leave out
            // toGroup switch to the equip group.
            if (Game_ExFunc.rwForgeStatue == "rune" && !isInBreakUp)
                toGroup = ItemGroup.Rune;
            else if (toGroup == ItemGroup.None)
                toGroup = _itemGroupMg._rCurGroupUI.rGroup;

            // When the group changes, only the page is stored and a switch is requested; refresh
            // is not called here. OnGroupChange, registered in Start, is the handler that redraws
            // after a switch.
            if (toGroup != _itemGroupMg._rCurGroupUI.rGroup)
            {
                _page = page;
                TryChangeGroup(toGroup);
                return;
            }

            // Redraws only when the page or the equips flag changed, or when forceShow is true.
            // Calling showPage(2, false, true, forceShow: false) twice redraws on the first call
            // and only stores the page on the second.
            if (_page != page || preW != withEquips || forceShow)
            {
                _page = page;
                refresh(forceShow);
            }
            else
                _page = page;
        }

        /// <summary>
        /// Returns true only when the requested group differs from the current one and a switch was
        /// asked of the manager. Otherwise it returns false and does nothing.
        /// </summary>
        public bool TryChangeGroup(ItemGroup group)
        {
            if (group != _itemGroupMg._rCurGroupUI.rGroup)
            {
                _itemGroupMg.ChangeToGroup(group);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores forceShow even when the object is inactive, then returns early in that case. When
        /// active, it hides the drag icon, refreshes the manager, sets the equip-view buttons and
        /// the temp pack, and rebuilds breakup data. showAll(_page) runs last.
        /// </summary>
        public void refresh(bool forceShow = true)
        {
            CommonCode.Ex.log(string.Format("背包刷新：{0}，{1}，{2}，{3}", _page, _pageWithEquips, _packMode, forceShow));
            _forceShow = forceShow;
            if (!gameObject.activeSelf)
            {
                return;
            }
            _dragTrans.gameObject.to(false);

            _itemGroupMg.refresh();

            // Only the "equip" stay UI counts as the equip view. Outside it the temp pack is
            // destroyed and all four equip-view buttons are hidden.
            bool isEquipView = Game_ExFunc.rwStayUi == "equip";
            if (!isEquipView)
            {
                CommonCode.Ex_GameObject.safeDestory(CommonCode.Glb.getGlbInst(_uiTempPack.loaded));
            }
            // The temp item count is written to the label even when the button is hidden. For
            // example, 3 temp items outside the equip view show "3" on a hidden button.
            int tempItems = Game_SaveLoad.getAllTempItemCount();
            CommonCode.Ex.textSet(_tempItemNum, tempItems.ToString());
            _btnTempPack.to(tempItems > 0 && isEquipView);
            _btnBreakup.SetActive(Check.isBreakupUnlocked() && isEquipView);
            _btnLockBreakup.SetActive(!Check.isBreakupUnlocked() && isEquipView);
            _btnStatus.SetActive(isEquipView);

            // Calls "refresh" on the temp pack instance through SendMessage, and
            // DontRequireReceiver means no error if it has no such method. The instance is
            // destroyed above when not in the equip view, so this only finds one in the equip
            // view.
            var tempPack = CommonCode.Glb.getGlbInst(_uiTempPack.loaded);
            if (tempPack != null)
                tempPack.SendMessage("refresh", UnityEngine.SendMessageOptions.DontRequireReceiver);

            // In breakup mode LoadSelBtns rebuilds the per-quality lists and buttons.
            // refreshCoinAdd then drops selected items that are gone or locked and updates the
            // coin preview.
            if (isInBreakUp)
            {
                LoadSelBtns();
                refreshCoinAdd();
            }

            _itemGroupMg.showAll(_page);
        }

        /// <summary>
        /// The breakup guide wins whenever breakup is unlocked and its guide is unfinished. The
        /// backpack-full guide needs an unfinished guide, no first-pop window, and at least one
        /// temp item.
        /// </summary>
        void checkGuide()
        {
            if (Check.isBreakupUnlocked() && !Game_SaveLoad.isGuideComplete("_guide_breakup", false))
            {
                StartCoroutine(coGuideBreakUp());
                return;
            }
            if (!Game_SaveLoad.isGuideComplete("_guide_bakcpackFull", false) && !Game_SaveLoad._rtIsFirstPopWindows)
            {
                if (Game_SaveLoad.getAllTempItemCount() > 0)
                    StartCoroutine(coGuideBakcpackFull());
            }
        }

        /// <summary>
        /// Waits one frame before reading the breakup button's position. The guide area centres
        /// 0.005 above it, with a size of 100 by 70. A successful tap plays the click sound and
        /// opens breakup; this coroutine does not mark the guide complete.
        /// </summary>
        System.Collections.IEnumerator coGuideBreakUp()
        {
            yield return null;

            UnityEngine.Vector3 opCenterUi = UnityEngine.Vector3.up * .005f;
            opCenterUi += _btnBreakup.transform.position;
            UnityEngine.Vector3 opAreaUi = new UnityEngine.Vector3(100, 70);
            GuideInfos nextInfo;

            nextInfo = new GuideInfos("ui_guide_msg_breakup_3");
            nextInfo.posType = GuidePos.RightUp;
            nextInfo.opArea = new UnityEngine.Vector3[]
            {
                opCenterUi,opAreaUi
            };
            nextInfo.hintPos = new UnityEngine.Vector3[]
            {
                opCenterUi
            };
            nextInfo.onOpSucc = (eventData) =>
            {
                Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
                ui_btnBreakup();
            };
            Ui_Guide.showGuide(nextInfo);
        }
        /// <summary>
        /// Two-step guide. The first step's success callback opens the temp pack and sets isOk,
        /// which the loop polls once per frame. The second step has no operation, and its success
        /// callback marks "_guide_bakcpackFull" complete. If the first step never succeeds, the
        /// coroutine keeps waiting until Unity stops it.
        /// </summary>
        System.Collections.IEnumerator coGuideBakcpackFull()
        {
            yield return null;
            bool isOk = false;
            UnityEngine.Vector3 opCenterUi = UnityEngine.Vector3.up * .005f;
            opCenterUi += _btnTempPack.transform.position;
            UnityEngine.Vector3 opAreaUi = new UnityEngine.Vector3(100, 70);
            GuideInfos nextInfo;

            nextInfo = new GuideInfos("ui_guide_msg_bakcpackFull_3");
            nextInfo.posType = GuidePos.RightUp;
            nextInfo.opArea = new UnityEngine.Vector3[]
            {
                opCenterUi,opAreaUi
            };
            nextInfo.hintPos = new UnityEngine.Vector3[]
            {
                opCenterUi
            };
            nextInfo.onOpSucc = (eventData) =>
            {
                Ex.fmod_play("", Vals_Audio.Inst["onUiBtnClick"]);
                ui_btnTempPack();
                isOk = true;
            };
            Ui_Guide.showGuide(nextInfo);


            while (!isOk)
            {
                yield return null;
            }
            Ui_Guide.showGuide(new GuideInfos("ui_guide_msg_bakcpackFull_4")
            {
                posType = GuidePos.RightDown,
                opType = GuideOpType.NoOp,
                onOpSucc = (eventData) =>
                {
                    Game_SaveLoad.setGuideComplete("_guide_bakcpackFull");
                },
            });
        }
        /// <summary>
        /// Content position stored by getMaxLvItemPos after it scrolls. resetGuidePos restores it
        /// only when it is no longer zero.
        /// </summary>
        UnityEngine.Vector2 guidePos = UnityEngine.Vector2.zero;
        /// <summary>
        /// Returns the world position, boxed, of the first equip slot whose level reaches the
        /// maximum for its quality, or null if none does. Before returning it scrolls the content
        /// so that slot lies inside the margin band, and stores the result in guidePos.
        /// </summary>
        public object getMaxLvItemPos()
        {
            foreach (var slot in _itemGroupMg.rSlots)
            {
                if (slot._userData != null)
                {
                    var itemData = (slot._userData as string).toItemData();
                    if (Game_Item.getPfb(itemData[0]).rType == eItemType.equip)
                    {
                        var equipData = Game_ItemEquip_Save.loadStr(itemData[1]);
                        int maxLv = Vals.getItemLvMax(equipData._quality);
                        if (equipData._lv >= maxLv)
                        {
                            var conPos = _content.anchoredPosition;
                            var nPos = slot.rRectTrans.anchoredPosition.y + conPos.y;
                            // The slot's on-screen offset is its own y plus the content's y. With
                            // maxY 130 the top limit is -150. A slot at y -100 with the content at
                            // 0 gives -100, which is above the limit, so the content moves to -50
                            // and the slot lands exactly at -150.
                            if (nPos > maxY - 280)
                            {
                                conPos.y = maxY - 280 - slot.rRectTrans.anchoredPosition.y;
                                _content.anchoredPosition = conPos;
                            }
                            else if (nPos < minY + 280)
                            {
                                conPos.y = minY + 280 - slot.rRectTrans.anchoredPosition.y;
                                _content.anchoredPosition = conPos;
                            }
                            guidePos = _content.anchoredPosition;
                            return slot.rRectTrans.position;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first slot that is empty, or that holds an equip not equipped in any group
        /// (isGroupEquiped returns -1). It applies the same margin scroll. Vector3.zero means no
        /// match, both inside the loop and as the final result.
        /// </summary>
        public UnityEngine.Vector3 getFirstFreeEquipPos()
        {
            foreach (var slot in _itemGroupMg.rSlots)
            {
                UnityEngine.Vector3 ret = UnityEngine.Vector3.zero;
                if (slot._userData == null)
                {
                    ret = slot.transform.position;
                }
                else
                {
                    var info = (slot._userData as string);
                    var itemData = info.toItemData();
                    if (Game_Item.getPfb(itemData[0]).rType == eItemType.equip)
                    {
                        var equipData = Game_ItemEquip_Save.loadStr(itemData[1]);

                        if (Game_SaveLoad.isGroupEquiped(info) == -1)
                        {
                            ret = slot.transform.position;
                        }
                    }
                }
                if (ret != UnityEngine.Vector3.zero)
                {
                    var conPos = _content.anchoredPosition;
                    var nPos = slot.rRectTrans.anchoredPosition.y + conPos.y;
                    if (nPos > maxY - 280)
                    {
                        conPos.y = maxY - 280 - slot.rRectTrans.anchoredPosition.y;
                        _content.anchoredPosition = conPos;
                    }
                    else if (nPos < minY + 280)
                    {
                        conPos.y = minY + 280 - slot.rRectTrans.anchoredPosition.y;
                        _content.anchoredPosition = conPos;
                    }
                    return slot.transform.position;
                }
            }
            return UnityEngine.Vector3.zero;
        }
        /// <summary>
        /// Undoes guide-driven scrolling by returning the content to the position saved in
        /// getMaxLvItemPos. It does nothing while guidePos is still zero.
        /// </summary>
        public void resetGuidePos()
        {
            if (guidePos != UnityEngine.Vector2.zero)
                _content.anchoredPosition = guidePos;
        }
        /// <summary>
        /// Returns the boxed world position of the first slot holding a smelt item, after the same
        /// margin scroll, or null when there is none.
        /// </summary>
        public object getSmeltPos()
        {
            foreach (var slot in _itemGroupMg.rSlots)
            {
                if (slot._userData != null)
                {
                    var itemData = (slot._userData as string).toItemData();
                    if (Game_Item.getPfb(itemData[0]).rType == eItemType.smelt)
                    {
                        var conPos = _content.anchoredPosition;
                        var nPos = slot.rRectTrans.anchoredPosition.y + conPos.y;
                        if (nPos > maxY - 280)
                        {
                            conPos.y = maxY - 280 - slot.rRectTrans.anchoredPosition.y;
                            _content.anchoredPosition = conPos;
                        }
                        else if (nPos < minY + 280)
                        {
                            conPos.y = minY + 280 - slot.rRectTrans.anchoredPosition.y;
                            _content.anchoredPosition = conPos;
                        }
                        return slot.rRectTrans.position;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the boxed world position of the first slot holding a rune, after the same margin
        /// scroll, or null when there is none.
        /// </summary>
        public object getRunePos()
        {
            foreach (var slot in _itemGroupMg.rSlots)
            {
                if (slot._userData != null)
                {
                    var itemData = (slot._userData as string).toItemData();
                    if (Game_Item.getPfb(itemData[0]).rType == eItemType.rune)
                    {
                        var conPos = _content.anchoredPosition;
                        var nPos = slot.rRectTrans.anchoredPosition.y + conPos.y;
                        if (nPos > maxY - 280)
                        {
                            conPos.y = maxY - 280 - slot.rRectTrans.anchoredPosition.y;
                            _content.anchoredPosition = conPos;
                        }
                        else if (nPos < minY + 280)
                        {
                            conPos.y = minY + 280 - slot.rRectTrans.anchoredPosition.y;
                            _content.anchoredPosition = conPos;
                        }
                        return slot.rRectTrans.position;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the boxed world position of the first equip slot whose save data has a suit,
        /// after the same margin scroll, or null when there is none.
        /// </summary>
        public object getSuitEquipPos()
        {
            foreach (var slot in _itemGroupMg.rSlots)
            {
                if (slot._userData != null)
                {
                    var itemData = (slot._userData as string).toItemData();
                    if (Game_Item.getPfb(itemData[0]).rType == eItemType.equip)
                    {
                        var equipData = Game_ItemEquip_Save.loadStr(itemData[1]);
                        if (equipData.rHasSuit)
                        {
                            var conPos = _content.anchoredPosition;
                            var nPos = slot.rRectTrans.anchoredPosition.y + conPos.y;
                            if (nPos > maxY - 280)
                            {
                                conPos.y = maxY - 280 - slot.rRectTrans.anchoredPosition.y;
                                _content.anchoredPosition = conPos;
                            }
                            else if (nPos < minY + 280)
                            {
                                conPos.y = minY + 280 - slot.rRectTrans.anchoredPosition.y;
                                _content.anchoredPosition = conPos;
                            }
                            return slot.rRectTrans.position;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Reused result list of isMatOk. It is cleared at the start of each call, so a list kept
        /// from an earlier call changes under the caller.
        /// </summary>
        System.Collections.Generic.List<int> allItemData = new System.Collections.Generic.List<int>();
        /// <summary>
        /// Set by showPage. After an item drag, _filterFunc decides the slot's alpha: a false
        /// result gives half alpha, and a null delegate counts as true.
        /// </summary>
        public System.Func<string, bool> _filterFunc;
        public System.Func<string, bool> _isInSmeltFunc;
        public System.Func<string, bool> _listFilterFunc;
        public System.Func<string[], string[]> _sortFilterFunc;

        /// <summary>
        /// Returns positions in the sorted array from getAllGroupItems, not item strings. A
        /// substring test against pfbId and the skip list filters first, then the prefab id must
        /// match exactly. Equips are checked on quality and level, runes on level; other item types
        /// never qualify.
        /// </summary>
        public System.Collections.Generic.List<int> isMatOk(string pfbId, int needLv, eItemQuality needQua, System.Collections.Generic.List<string> skipItemIdList)
        {
            var itemIds = Game_SaveLoad.getAllGroupItems(Game_Item.sortCmp);

            allItemData.Clear();
            for (int i = 0; i < itemIds.Length; i++)
            {
                var id = itemIds[i];
                if (id.Contains(pfbId))
                {
                    bool skip = false;
                    foreach (var skId in skipItemIdList)
                    {
                        if (id.Contains(skId))
                        {
                            skip = true;
                            break;
                        }
                    }
                    if (skip)
                        continue;
                    var itemData = id.toItemData();
                    var itemPfb = Game_Item.getPfb(itemData[0]);
                    if (itemData[0] == pfbId)
                    {
                        if (itemPfb.rType == eItemType.equip)
                        {
                            var equipData = Game_ItemEquip_Save.loadStr(itemData[1]);
                            // A higher quality than needQua qualifies at any level, the same
                            // quality needs _lv >= needLv, and a lower quality never qualifies.
                            // With needLv 5: one quality step above at level 1 passes; the same
                            // quality at level 4 fails and at level 5 passes.
                            if (equipData._quality >= needQua && (equipData._quality != needQua || equipData._lv >= needLv))
                            {
                                allItemData.Add(i);
                            }
                        }
                        else if (itemPfb.rType == eItemType.rune)
                        {
                            var runeData = id.Split('+');
                            // The rune level is field 2 of the '+'-separated string, with 1 as the
                            // fallback value given to getVal.
                            if (CommonCode.Ex.getVal<int>(runeData, 2, 1) >= needLv)
                            {
                                allItemData.Add(i);
                            }
                        }
                    }
                }
            }
            return allItemData;
        }

        #region 临时包裹
        /// <summary>
        /// Creates or gets the global temp pack instance. Refresh and OnDisable destroy it.
        /// </summary>
        public void ui_btnTempPack()
        {
            CommonCode.Glb.glbInst(_uiTempPack.loaded);
        }

        public void ui_openUiPlayerProps()
        {
            CommonCode.Glb.glbInst(Vals.Inst._ui_refs._uiPlayerProps.loaded);
        }
        #endregion

        #region 装备分解
        /// <summary>
        /// 是否在分解界面
        /// </summary>
        public bool isInBreakUp { get { return _uiBreakupInner.activeInHierarchy; } }
        /// <summary>
        /// Sums the owned count in the current group for every selected item string and returns the
        /// total as text. Two single equips plus a stack of 5 give "7".
        /// </summary>
        string _selItemCount
        {
            get
            {
                int count = 0;
                foreach (string itemStr in _selItems)
                {
                    count += Game_SaveLoad.getItemNum(itemStr, _itemGroupMg._rCurGroupUI.rGroup);
                }
                return count.ToString();
            }
        }
        [UnityEngine.SerializeField]
        public UnityEngine.Color _hintColor;

        /// <summary>
        /// Exposes the temp items button that breakup mode shows and hides.
        /// </summary>
        public UnityEngine.GameObject rBtnTempItems
        {
            get { return _btnTempItems; }
        }

        /// <summary>
        /// Opens breakup mode. If the panel is already open it is closed first, then the popups and
        /// selections are cleared and the breakup UI is fetched. The panel is activated before
        /// refresh, so isInBreakUp is already true and refresh rebuilds the quality buttons.
        /// </summary>
        public void ui_btnBreakup()
        {
            if (_uiBreakupInner.activeInHierarchy)
            {
                _uiBreakupInner.SetActive(false);
                _btnTempItems.SetActive(false);
            }
            clearPop();
            _selItems.Clear();
            _hintRuneItems.Clear();
            _itemBreakupManager = CommonCode.Glb.glbInst(_uiBreakup.loaded).GetComponent<Ui_ItemBreakup>();
            _uiBreakupInner.SetActive(true);
            _btnTempItems.SetActive(true);
            refresh();
            // Sets the arrow to 180 degrees and hides the button background to match the closed
            // top panel that LoadSelBtns leaves behind.
            _selTopBtn.transform.localEulerAngles = new UnityEngine.Vector3(0f, 0f, 180f);
            _btnsBg.enabled = false;
            CommonCode.Ex.textSet(_textAdd, "0");
            // The callback given to initUI is the exit path. It closes the panel, clears every
            // selection list, destroys all quality buttons, resets the quality choice and the
            // button position, and redraws as a normal backpack.
            _itemBreakupManager.initUI(() =>
            {
                _isOpenBreakupTop = false;
                _uiBreakupInner.SetActive(false);
                _btnTempItems.SetActive(false);
                _selItems.Clear();
                refreshCoinAdd();
                _hintRuneItems.Clear();
                _allhintRuneItems.Clear();
                _selBtnItem.gameObject.SetActive(false);
                _equipItems.Clear();
                _tempItems.Clear();

                // Destroys and removes the front button until the list is empty, so a later
                // LoadSelBtns starts from zero buttons.
                while (_selBtnList.Count > 0)
                {
                    CommonCode.Ex_GameObject.safeDestory(_selBtnList[0].gameObject);
                    _selBtnList.Remove(_selBtnList[0]);
                }
                _curSelBtn = null;
                _curSelQua = -1;
                _btnsParent.anchoredPosition = UnityEngine.Vector2.zero;
                _selTopBtn.transform.localEulerAngles = new UnityEngine.Vector3(0f, 0f, 180f);
                refresh();
            });
        }

        /// <summary>
        /// Shows a red tip formatted with _unlockBreakupOnClear, the value that gates unlocking
        /// breakup.
        /// </summary>
        public void ui_btnLockBreakup()
        {
            Ex.showTip(string.Format(CommonCode.Ex.local("tip_back_lockBreakUp"), Vals.Inst._exVals._unlockBreakupOnClear), UnityEngine.Color.red);
        }

        /// <summary>
        /// Closes the top panel, then sorts the pure items of the current group. Unlocked equips go
        /// to _equipItems keyed by quality, and equips holding runes are also listed in
        /// _allhintRuneItems. Unlocked non-equips go to _tempItems. The button list is then resized
        /// to one button per non-empty quality.
        /// </summary>
        void LoadSelBtns()
        {
            refreshBreakupTop(false);
            _selBtnItem.gameObject.SetActive(false);
            _equipItems.Clear();
            _tempItems.Clear();
            _allhintRuneItems.Clear();
            // The keys are copied into a list before the loop, so the loop does not enumerate the
            // dictionary itself.
            var purItems = Game_SaveLoad.GetPureItems(_itemGroupMg._rCurGroupUI.rGroupKey);

            System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();
            foreach (string item in purItems.Keys)
            {
                items.Add(item);
            }
            foreach (string item in items)
            {
                var itemData = item.toItemData();
                Game_Item tItem = Game_Item.getPfb(itemData[0]);
                if (tItem != null)
                {
                    switch (tItem.rType)
                    {
                        case eItemType.equip:
                            {
                                Game_ItemEquip_Save tItemEquip = Game_ItemEquip_Save.loadStr(itemData[1]);
                                // Locked equips are skipped entirely, so neither quality buttons
                                // nor select-all can pick them.
                                if (tItemEquip == null || tItemEquip._isLocked)
                                    continue;
                                if (tItemEquip.hasRune())
                                    _allhintRuneItems.Add(item);
                                // The key is the quality enum's int value. The later sort
                                // therefore orders the buttons by that value.
                                int key = (int)tItemEquip._quality;
                                if (_equipItems.ContainsKey(key))
                                {
                                    _equipItems[key].Add(item);
                                }
                                else
                                {
                                    var list = new System.Collections.Generic.List<string>();
                                    list.Add(item);
                                    _equipItems.Add(key, list);
                                }
                                // The continue makes sure equips never reach _tempItems. Only
                                // runes and other items fall through to the add below.
                                continue;
                            }
                        case eItemType.rune:
                            {
                                //加锁不加入
                                var runeItem = new Game_ItemRune_Save(item);
                                if (runeItem == null)
                                    continue;
                                if (runeItem._isLocked)
                                    continue;
                            }
                            break;
                        default:
                            // Items whose prefab is not found use the same IsItemLocked check as
                            // the default case before being added to _tempItems.
                            if (Game_SaveLoad.IsItemLocked(item))
                                continue;
                            break;
                    }
                }
                else
                {
                    if (Game_SaveLoad.IsItemLocked(item))
                        continue;
                }
                _tempItems.Add(item);
            }
            int count = 0;
            // Rebuilds the dictionary in ascending key order, because the buttons are assigned in
            // the order this dictionary is enumerated.
            _equipItems = _equipItems.OrderBy(o => o.Key).ToDictionary(p => p.Key, q => q.Value);
            foreach (var equips in _equipItems)
            {
                if (equips.Value.Count > 0)
                {
                    count++;
                    // Existing buttons are reused and only missing ones are created. For qualities
                    // {1, 3, 4} with 2 buttons, a third is created. With 5 buttons, the last two
                    // are destroyed below.
                    while (count > _selBtnList.Count)
                    {
                        var item = Instantiate(_selBtnItem, _btnsParent);
                        _selBtnList.Add(item);
                    }
                    // The third argument marks the button as selected when its quality equals the
                    // current choice, so a rebuild keeps the highlight.
                    _selBtnList[count - 1].Init(eItemType.equip, equips.Key, _curSelQua == equips.Key);
                }
            }
            while (_selBtnList.Count > count)
            {
                Destroy(_selBtnList[count].gameObject);
                _selBtnList.RemoveAt(count);
            }
            // The background is shown only while at least one quality button exists.
            _btnsBg.gameObject.SetActive(_selBtnList.Count > 0);

        }
        /// <summary>
        /// The highlighted quality button, or null when select-all or nothing is chosen.
        /// </summary>
        Ui_Backpack_BtnSelItem _curSelBtn;

        /// <summary>
        /// Clicking the button that is already current does nothing. Otherwise the highlight moves
        /// to the new button, the quality is stored, and the selection is replaced with that
        /// quality's equips.
        /// </summary>
        public void ui_btnBreakupSelAll(Ui_Backpack_BtnSelItem btn, eItemType type, int quality)
        {
            if (_curSelBtn == btn)
            {
                return;
            }
            if (_curSelBtn)
            {
                _curSelBtn.Refresh(false);
            }
            btn.Refresh(true);
            _curSelBtn = btn;
            _curSelQua = quality;
            _selItems.Clear();
            SelectCurBreakup();
            checkSelItemShow();
        }

        /// <summary>
        /// Toggles the slide-up panel of quality buttons.
        /// </summary>
        public void ui_btnBreakupTop()
        {
            refreshBreakupTop(!_isOpenBreakupTop);
        }

        /// <summary>
        /// Current open state of the quality-button panel. refreshBreakupTop returns at once when
        /// asked for the state it is already in.
        /// </summary>
        bool _isOpenBreakupTop = false;

        /// <summary>
        /// Opening shows every button, slides the parent up by their summed heights and turns the
        /// arrow to 0 degrees. Closing turns the arrow to 180 and slides back to 0, and hides the
        /// buttons only when that tween completes. SetUpdate(true) makes these tweens ignore
        /// Unity's time scale.
        /// </summary>
        void refreshBreakupTop(bool isOpen)
        {
            if (_isOpenBreakupTop == isOpen)
            {
                return;
            }
            _isOpenBreakupTop = isOpen;
            if (_isOpenBreakupTop)
            {
                // Three buttons 60 units tall make ysum 180, so the parent slides up by 180.
                float ysum = 0;
                foreach (var item in _selBtnList)
                {
                    item.gameObject.SetActive(true);
                    ysum += item.GetComponent<UnityEngine.RectTransform>().sizeDelta.y;
                }
                _btnsBg.enabled = true;

                // DOKill stops a closing slide that is still running. Its OnComplete then never
                // fires, so it cannot hide the buttons just shown.
                _btnsParent.DOKill();
                _btnsParent.DOAnchorPosY(ysum, .5f).SetUpdate(true);


                _selTopBtn.transform.DOKill();
                _selTopBtn.transform.DOLocalRotate(new UnityEngine.Vector3(0, 0, 0f), 0.5f).SetUpdate(true);
            }
            else
            {
                _btnsParent.DOKill();

                _selTopBtn.transform.DOLocalRotate(new UnityEngine.Vector3(0, 0, 180f), 0.5f).SetUpdate(true);
                _btnsParent.DOAnchorPosY(0, .5f).SetUpdate(true).OnComplete(() =>
                {
                    _btnsBg.enabled = false;
                    foreach (var item in _selBtnList)
                    {
                        item.gameObject.SetActive(false);
                    }
                });
            }
        }

        /// <summary>
        /// Acts as a toggle. A non-empty selection is cleared, the highlight dropped and the grid
        /// redrawn. An empty selection selects every equip of every quality plus every temp item.
        /// </summary>
        public void ui_btnBreakupSel()
        {
            if (_selItems.Count > 0)
            {
                refreshBreakupTop(false);
                _selItems.Clear();
                if (_curSelBtn != null)
                {
                    _curSelBtn.Refresh(false);
                    _curSelBtn = null;
                }

                _curSelQua = -1;
                refresh();
            }
            else
            {
                _curSelBtn = null;
                _curSelQua = -1;
                SelectCurBreakup();
                checkSelItemShow();
            }
        }

        /// <summary>
        /// Adds items to _selItems without clearing it first, so callers clear it before calling. A
        /// quality of 0 or more adds only that quality's equips. -1 adds all equips, then all temp
        /// items. Items holding runes are also put in _hintRuneItems, and the grid is redrawn.
        /// </summary>
        void SelectCurBreakup()
        {
            refreshBreakupTop(false);
            if (_equipItems.Count <= 0 && _tempItems.Count < 0)
            {
                return;
            }
            if (_curSelQua >= 0)
            {
                // _curSelQua is only set from button qualities built from this dictionary's keys,
                // so the index lookup finds a list.
                foreach (var item in _equipItems[_curSelQua])
                {
                    if (_allhintRuneItems.Contains(item))
                    {
                        _hintRuneItems.Add(item);
                    }
                    _selItems.Add(item);
                }
            }
            else
            {
                foreach (var items in _equipItems)
                {
                    foreach (var item in items.Value)
                    {
                        if (_allhintRuneItems.Contains(item))
                        {
                            _hintRuneItems.Add(item);
                        }
                        _selItems.Add(item);
                    }
                }

                foreach (var item in _tempItems)
                {
                    if (_allhintRuneItems.Contains(item))
                    {
                        _hintRuneItems.Add(item);
                    }
                    _selItems.Add(item);
                }
            }
            refresh();
        }

        /// <summary>
        /// Destroys the rune, equip and book description popups. It then calls showPage with page
        /// int.MaxValue and ItemGroup.None, which keeps the current group and forces a redraw.
        /// </summary>
        void clearPop()
        {
            if (CommonCode.Glb<Ui_Desc_ItemRune>.hasInst)
                CommonCode.Ex_GameObject.safeDestory(CommonCode.Glb<Ui_Desc_ItemRune>.Inst.gameObject);
            if (CommonCode.Glb<Ui_Desc_ItemEquip>.hasInst)
                CommonCode.Ex_GameObject.safeDestory(CommonCode.Glb<Ui_Desc_ItemEquip>.Inst.gameObject);
            if (CommonCode.Glb<Ui_Desc_ItemBook>.hasInst)
                CommonCode.Ex_GameObject.safeDestory(CommonCode.Glb<Ui_Desc_ItemBook>.Inst.gameObject);
            showPage(int.MaxValue, false, true, toGroup: ItemGroup.None);
        }

        /// <summary>
        /// Ignored while the "btn" lock is held. An empty selection shows a tip and stops.
        /// Otherwise the legend progress of the selection is handed to the breakup UI before
        /// breaking up.
        /// </summary>
        public void ui_btnDoBreakup()
        {
            if (CommonCode.Ex.isLocked("btn"))
            {
                return;
            }
            clearPop();
            if (_selItems.Count < 1)
            {
                Ex.showTip(CommonCode.Ex.local("ui_breakup_notarget"), UnityEngine.Color.yellow);
                return;
            }
            if (CommonCode.Glb<Ui_ItemBreakup>.hasInst)
            {
                CommonCode.Glb<Ui_ItemBreakup>.Inst._addLegendProgress = GetLegendEssence();
            }
            accessBreakup();
        }
        /// <summary>
        /// 选择的分解道具索引
        /// </summary>
        public System.Collections.Generic.List<string> _selItems = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Scratch list for refreshCoinAdd. Items cannot be removed from _selItems while it is
        /// being enumerated, so they are collected here first.
        /// </summary>
        System.Collections.Generic.List<string> _removeItems = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Selected items that hold runes. When it is not empty, accessBreakup asks for
        /// confirmation first.
        /// </summary>
        System.Collections.Generic.List<string> _hintRuneItems = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Every unlocked equip with a rune in the current group, filled by LoadSelBtns. Bulk
        /// selection checks against it.
        /// </summary>
        System.Collections.Generic.List<string> _allhintRuneItems = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Unlocked equips of the current group, grouped by quality value.
        /// </summary>
        System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<string>> _equipItems = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<string>>();
        /// <summary>
        /// Unlocked non-equip items of the current group. Only the select-all path adds them.
        /// </summary>
        System.Collections.Generic.List<string> _tempItems = new System.Collections.Generic.List<string>();
        [UnityEngine.HeaderAttribute("——装备分解——")]

        [UnityEngine.SerializeField]
        UnityEngine.UI.Text _textCount;
        [UnityEngine.SerializeField]
        UnityEngine.UI.Text _textAdd;
        [UnityEngine.SerializeField]
        CommonCode.RefGameObject _fxOnSlot;
        [UnityEngine.SerializeField]
        CommonCode.RefGameObject _fxToStone;
        [UnityEngine.SerializeField]
        CommonCode.RefGameObject _fxToCoin;
        [UnityEngine.SerializeField]
        UnityEngine.UI.Text _textSelect;
        [UnityEngine.SerializeField]
        Ui_Backpack_BtnSelItem _selBtnItem;
        [UnityEngine.SerializeField]
        UnityEngine.UI.Image _selTopBtn;
        [UnityEngine.SerializeField]
        UnityEngine.UI.Image _btnsBg;
        [UnityEngine.SerializeField]
        UnityEngine.RectTransform _btnsParent;

        /// <summary>
        /// One button per non-empty quality, in ascending quality order.
        /// </summary>
        System.Collections.Generic.List<Ui_Backpack_BtnSelItem> _selBtnList = new System.Collections.Generic.List<Ui_Backpack_BtnSelItem>();

        /// <summary>
        /// Chosen quality for bulk selection; -1 means none or all.
        /// </summary>
        int _curSelQua = -1;

        Ui_ItemBreakup _itemBreakupManager;
        /// <summary>
        /// Builds the breakup action. When any selected item holds a rune, a message box runs it on
        /// "ok"; otherwise it runs at once. The action takes away every owned copy of each selected
        /// item in the current group and pays coins.
        /// </summary>
        void accessBreakup()
        {
            var doBreakUp = new System.Action(() => {
                refreshBreakupTop(false);
                float mul = CalBreakScoreMul();
                int coin = 0;
                System.Collections.Generic.Dictionary<breakKey, System.Collections.Generic.List<string>> addedCodes = new System.Collections.Generic.Dictionary<breakKey, System.Collections.Generic.List<string>>();
                foreach (var itemStr in _selItems)
                {
                    // The whole owned stack is removed, not just one copy. For a stack of 4 the
                    // call adds -4.
                    var iNum = Game_SaveLoad.getItemNum(itemStr, _itemGroupMg._rCurGroupUI.rGroup);
                    Game_SaveLoad.addItem(itemStr, -iNum, group: _itemGroupMg._rCurGroupUI.rGroup);
                    var itemData = itemStr.toItemData();
                    var itemPfb = Game_Item.getPfb(itemData[0]);
                    if (itemPfb)
                    {
                        if (itemPfb.rType == eItemType.equip)
                        {
                            var equipData = Game_ItemEquip_Save.loadStr(itemData[1]);
                            // An equip is valued by its quality and level, without multiplying by
                            // the owned count; other items below are multiplied by it.
                            coin += (int)Vals_Breakup.Inst.getEquipBreakCoin(equipData._quality, equipData._lv);
                            var eItem = itemPfb as Game_ItemEquip;
                            //分解奖励检测
                            if (equipData.rHasSuit)
                            {
                                // Each condition met adds one count for its key and the equip's
                                // type. The item string is also stored under that key in
                                // addedCodes, so the effects later fly only from items that fed
                                // the focused key.
                                Game_SaveLoad.AddBreakRewardNum(breakKey.suit, eItem.rEquipType);
                                if (!addedCodes.ContainsKey(breakKey.suit))
                                    addedCodes.Add(breakKey.suit, new System.Collections.Generic.List<string>(1));
                                addedCodes[breakKey.suit].Add(itemStr);
                            }
                            if (!equipData.rCanRebuild)
                            {
                                Game_SaveLoad.AddBreakRewardNum(breakKey.rebuild, eItem.rEquipType);
                                if (!addedCodes.ContainsKey(breakKey.rebuild))
                                    addedCodes.Add(breakKey.rebuild, new System.Collections.Generic.List<string>(1));
                                addedCodes[breakKey.rebuild].Add(itemStr);
                            }
                            if (CommonCode.Ex.isNotNull(equipData.rRandPropLegend))
                            {
                                Game_SaveLoad.AddBreakRewardProgress(breakKey.legendEssence, Vals_LegendProp.Inst.getBreakUpProgress(equipData.rRandPropLegend));
                                if (!addedCodes.ContainsKey(breakKey.legendEssence))
                                    addedCodes.Add(breakKey.legendEssence, new System.Collections.Generic.List<string>(1));
                                addedCodes[breakKey.legendEssence].Add(itemStr);
                            }
                            // Three or more random properties count once for randAdd. Each
                            // property is then checked for level 1 or 2 and for a maximum roll.
                            var props = equipData.getRandProps();
                            if (props.Count >= 3)
                            {
                                Game_SaveLoad.AddBreakRewardNum(breakKey.randAdd, eItem.rEquipType);
                                if (!addedCodes.ContainsKey(breakKey.randAdd))
                                    addedCodes.Add(breakKey.randAdd, new System.Collections.Generic.List<string>(1));
                                addedCodes[breakKey.randAdd].Add(itemStr);
                            }
                            foreach (var prop in props)
                            {
                                // The property level is the second-to-last field of the property
                                // array, with 0 as the fallback. Only levels 1 and 2 add a count.
                                int lv = CommonCode.Ex.getVal<int>(prop, prop.Length - 2, 0);
                                if (lv == 1)
                                {
                                    Game_SaveLoad.AddBreakRewardNum(breakKey.randLv1, eItem.rEquipType);
                                    if (!addedCodes.ContainsKey(breakKey.randLv1))
                                        addedCodes.Add(breakKey.randLv1, new System.Collections.Generic.List<string>(1));
                                    addedCodes[breakKey.randLv1].Add(itemStr);
                                }
                                else if (lv == 2)
                                {
                                    Game_SaveLoad.AddBreakRewardNum(breakKey.randLv2, eItem.rEquipType);
                                    if (!addedCodes.ContainsKey(breakKey.randLv2))
                                        addedCodes.Add(breakKey.randLv2, new System.Collections.Generic.List<string>(1));
                                    addedCodes[breakKey.randLv2].Add(itemStr);
                                }
                                // Field 1 decides the branch: when it is not a role skill id, the
                                // value is a plain rate. In both branches a property counts as
                                // maximal when its formatted text equals the text produced with
                                // rate 1. Values that differ but display the same therefore count
                                // as maximal.
                                if (Game_RoleSkill.getPfb(CommonCode.Ex.getVal<string>(prop, 1, "")) == null)
                                {
                                    string randId = CommonCode.Ex.getVal<string>(prop, 0, "");
                                    Data_ItemRandProp randPropInfo = Vals.Inst.getItemRandProp(randId);
                                    if (randPropInfo != null)
                                    {
                                        float val2 = CommonCode.Ex.getVal<float>(prop, 5, 0f);
                                        // A rate above 1 is reported through sendGaCheat with the
                                        // role id and the value. The item is still processed
                                        // normally afterwards.
                                        if (val2 > 1)
                                        {
                                            Game_ExFunc.sendGaCheat(Game_SaveLoad.rwRoleId + "_" + val2, "randProps");
                                        }
                                        var val = randPropInfo.getRateVal(val2, CommonCode.Ex.getVal<int>(prop, 4, 0));
                                        var max = randPropInfo.getRateVal(1, CommonCode.Ex.getVal<int>(prop, 4, 0));
                                        var valRange = Vals.Inst.getItemRandProp(randId);
                                        var range = valRange._valRange[lv]._max;
                                        var valStr = string.Format(CommonCode.Ex.local(valRange._desc).Replace("{", "<color=#b64610ff>{").Replace("}", "}</color>"), val);
                                        var maxStr = string.Format(CommonCode.Ex.local(valRange._desc).Replace("{", "<color=#b64610ff>{").Replace("}", "}</color>"), max);
                                        if (valStr == maxStr)
                                        {
                                            Game_SaveLoad.AddBreakRewardNum(breakKey.randMax, eItem.rEquipType);
                                            if (!addedCodes.ContainsKey(breakKey.randMax))
                                                addedCodes.Add(breakKey.randMax, new System.Collections.Generic.List<string>(1));
                                            addedCodes[breakKey.randMax].Add(itemStr);
                                        }
                                    }
                                }
                                else
                                {
                                    string randId = CommonCode.Ex.getVal<string>(prop, 0, "");
                                    var spVal = CommonCode.Ex.getVal<float>(prop, 4, 0f);
                                    Data_ItemRandProp randPropInfo = Vals.Inst.getItemRandProp(randId);
                                    if (randPropInfo != null)
                                    {
                                        var val = randPropInfo.getRateValI(spVal, lv);
                                        var max = randPropInfo.getRateValI(1, lv);
                                        var range = randPropInfo._valRange[lv]._max;
                                        // The localized text loses its ")" and is split on "(".
                                        // The first part is the format string, and each later part
                                        // is a "base scale" pair. "x {0} {1}(1 2)(3 4)" gives the
                                        // parts "x {0} {1}", "1 2" and "3 4", so two values are
                                        // formatted.
                                        var valStrs = CommonCode.Ex.local(randPropInfo._desc).Replace(")", "").Split('(');
                                        string valS = valStrs[0];
                                        float[] valStr = new float[valStrs.Length - 1];
                                        float[] maxStr = new float[valStrs.Length - 1];
                                        for (int i = 1; i < valStrs.Length; i++)
                                        {
                                            var tStg = valStrs[i].Split(' ');
                                            float baseVal, scale;
                                            baseVal = CommonCode.Ex.getVal<float>(tStg, 0, 0f);
                                            scale = CommonCode.Ex.getVal<float>(tStg, 1, 0f);
                                            // Each "(baseVal scale)" pair yields baseVal + scale * rate.
                                            // For example, "(5 10)" with a rate of 0.5 gives 10.
                                            valStr[i - 1] = baseVal + scale * val;
                                            maxStr[i - 1] = baseVal + scale * max;
                                        }
                                        var valSR = CommonCode.Ex.formatWithArray(CommonCode.Ex.local(valS).Replace("{", "<color=#b64610ff>{").Replace("}", "}</color>"), valStr);
                                        var maxSR = CommonCode.Ex.formatWithArray(CommonCode.Ex.local(valS).Replace("{", "<color=#b64610ff>{").Replace("}", "}</color>"), maxStr);
                                        if (valSR == maxSR)
                                        {
                                            Game_SaveLoad.AddBreakRewardNum(breakKey.randMax, eItem.rEquipType);
                                            if (!addedCodes.ContainsKey(breakKey.randMax))
                                                addedCodes.Add(breakKey.randMax, new System.Collections.Generic.List<string>(1));
                                            addedCodes[breakKey.randMax].Add(itemStr);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A stack of 3 items worth 10 each adds 30 coins.
                            coin += (int)Vals_Breakup.Inst.getItemBreakCoin(itemPfb.rType, itemData[0]) * iNum;
                        }
                    }
                }
                // The multiplier is applied once to the total and the result truncated: 333 coins
                // at 1.5 gives 499.
                coin = (int)(coin * mul);
                Game_SaveLoad.rwCoin += coin;
                Ex_CheatCheck.Inst.legalAddCoin(coin);
                Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.decomposition, 0, -1, coin);
                // Chooses the key to focus. If reward keys are ready, keep the current key when it
                // is among them, else take the first. Otherwise, if this breakup fed any key, keep
                // the current key when fed, else take the first one fed. When neither holds,
                // nothing is focused.
                var allKeys = Game_SaveLoad.GetBreakRewardKeys();
                var curKey = _itemBreakupManager.rCurKey;
                var optKey = curKey;
                bool needFocus = true;
                if (allKeys.Count > 0)
                {
                    if (!allKeys.Contains(curKey))
                        optKey = allKeys[0];
                }
                else if (addedCodes.Count > 0)
                {
                    if (!addedCodes.ContainsKey(curKey))
                    {
                        foreach (var item in addedCodes.Keys)
                        {
                            optKey = item;
                            break;
                        }
                    }
                }
                else
                    needFocus = false;
                if (optKey != curKey)
                    _itemBreakupManager.changeKey(optKey);
                // One flight time per equip type slot (type mod 6). When several items share a
                // slot, the last one is kept, and the array goes to breakupRefresh.
                float[] speeds = new float[6]; ;
                if (_itemBreakupManager != null)
                {
                    string idStr = "";
                    UnityEngine.Vector3[] path_list = new UnityEngine.Vector3[3];
                    var ans = .5f;
                    System.Collections.Generic.List<string> addedCode = null;
                    if (needFocus)
                        addedCode = addedCodes[optKey];
                    // The global tween time scale is reset to 1 before the effects are launched.
                    DG.Tweening.DOTween.timeScale = 1;
                    foreach (Ui_Backpack_Slot slot in _itemGroupMg.rSlots)
                    {
                        if (slot._userData != null)
                        {
                            idStr = (slot._userData as string);
                            if (_selItems.Contains(idStr))
                            {
                                // Every selected slot spawns a burst. It also spawns a coin effect
                                // flying along a three-point CatmullRom path to the coin position.
                                if (_fxOnSlot.loaded != null)
                                {
                                    var fx = UnityEngine.GameObject.Instantiate(_fxOnSlot.loaded, slot.transform.position, UnityEngine.Quaternion.identity);
                                }
                                if (_fxToCoin.loaded != null)
                                {
                                    UnityEngine.Transform fx = UnityEngine.GameObject.Instantiate(_fxToCoin.loaded, slot.transform.position, UnityEngine.Quaternion.identity).transform;
                                    path_list[0] = slot.transform.position;
                                    path_list[2] = _itemBreakupManager.getCoinPos();
                                    ans = UnityEngine.Random.Range(0.5f, 0.8f);
                                    // The middle point lies between start and end. With ans 0.6 it
                                    // sits 40 percent of the way from start to end. The integer
                                    // Range(0, 2) gives 0 or 1, so the vertical factor is -0.55 or
                                    // 0.45, bending the path down or up.
                                    path_list[1] = path_list[0] * ans + path_list[2] * (1 - ans) + UnityEngine.Vector3.up * UnityEngine.Random.Range(0.1f, .3f) * (UnityEngine.Random.Range(0, 2) - 0.55f);
                                    var speed = CommonCode.Ex.rand(0.6f, .9f);
                                    fx.DOPath(path_list, speed, DG.Tweening.PathType.CatmullRom).SetUpdate(true).SetEase(DG.Tweening.Ease.InQuad);
                                }
                                // Stone effects fly only from equips listed under the focused key,
                                // toward that equip type's stone position. Each plays a light-up
                                // sound when it lands.
                                if (needFocus && _fxToStone.loaded != null && addedCode != null && addedCode.Contains(idStr))
                                {
                                    var itemData = idStr.toItemData();
                                    var itemPfb = Game_Item.getPfb(itemData[0]);
                                    if (itemPfb != null)
                                    {
                                        if (itemPfb.rType == eItemType.equip)
                                        {
                                            var eItem = itemPfb as Game_ItemEquip;
                                            UnityEngine.Transform fx = UnityEngine.GameObject.Instantiate(_fxToStone.loaded, slot.transform.position, UnityEngine.Quaternion.identity).transform;
                                            path_list[0] = slot.transform.position;
                                            path_list[2] = _itemBreakupManager.getStonePos(eItem.rEquipType);
                                            ans = UnityEngine.Random.Range(0.5f, 0.8f);
                                            path_list[1] = path_list[0] * ans + path_list[2] * (1 - ans) + UnityEngine.Vector3.up * UnityEngine.Random.Range(.05f, .2f) * (UnityEngine.Random.Range(0, 2) - 0.65f);
                                            var speed = CommonCode.Ex.rand(0.8f, 1.2f);
                                            fx.DOPath(path_list, speed, DG.Tweening.PathType.CatmullRom).SetUpdate(true).SetEase(DG.Tweening.Ease.InQuad).OnComplete(
                                                    () =>
                                                    {
                                                        Ex.fmod_play("", Vals_Audio.Inst["onBreakUpLightUp"]);
                                                    });
                                            speeds[(int)eItem.rEquipType % 6] = speed;
                                        }
                                    }


                                }

                            }
                        }
                    }
                    Ex.fmod_play("", Vals_Audio.Inst["onBreakUpFly"]);
                }
                // The selection is cleared only after the effect loop above has used it to pick
                // slots.
                _selItems.Clear();
                _hintRuneItems.Clear();
                _curSelBtn = null;
                _curSelQua = -1;
                // For each reward key ready to pay, every reward entry is granted _count times.
                // Equips and runes are generated with the argument 1, and smelt items also raise a
                // task event. The key is then marked paid and an analytics event is sent.
                foreach (var rewardKey in allKeys)
                {
                    var rewards = Vals_Breakup.Inst.getStoneRewards(rewardKey);
                    foreach (var reward in rewards)
                    {
                        var item = Game_Item.getPfb(reward._rewardID);
                        if (item != null)
                        {
                            int restCount = reward._count;
                            while (restCount > 0)
                            {
                                restCount--;
                                if (item.rType == eItemType.equip)
                                {
                                    Game_SaveLoad.addItem(Game_ItemEquip.genNewEquip(item.name, 1));
                                }
                                else if (item.rType == eItemType.rune)
                                {
                                    Game_SaveLoad.addItem(Game_ItemRune.genNewRune(item.name, 1));
                                }
                                else
                                {
                                    Game_SaveLoad.addItem(item.name);
                                    if (eItemType.smelt == item.rType)
                                        Vals_Task.Inst.TaskEvent(Vals_Task.eTaskType.decompositionSmelt, 0, -1, 1);
                                }
                            }
                        }
                    }
                    Game_SaveLoad.SetBreakRewardCode(rewardKey);
                    Game_ExFunc.sendGa("ExResource",
                        "breakReward",
                        rewardKey.ToString(),
                        string.Format("{0}_lv{1}_{2}", Game_SaveLoad.rwRoleId, Game_SaveLoad.rwRoleLv, Ex_DataNetOp.getServerName()));
                }
                if (CommonCode.Glb<Ui_TopNavBar>.hasInst)
                {
                    Ui_TopNavBar.Inst.showGemGold();
                }
                // Saves with a flag that is true when any reward key paid. The breakup UI is then
                // updated and the grid redrawn, which rebuilds the quality lists from the reduced
                // inventory.
                Game_SaveLoad.save(allKeys.Count > 0);
                _itemBreakupManager.breakupRefresh(allKeys, speeds);
                CommonCode.Ex.textSet(_textAdd, "0");
                refresh();
            });
            if (_hintRuneItems.Count > 0)
            {
                Game_ExFunc.popMsgBox("hint", "ui_msgBox_breakup_hasRune", "ok", false,
                    () =>
                    {
                        doBreakUp();
                    });
            }
            else
                doBreakUp();
        }
        /// <summary>
        /// Shows a tip and stops when there are no temp items or every backpack is full. Otherwise
        /// it collects them and redraws.
        /// </summary>
        public void ui_btnCollectTempItems()
        {
            if (Game_SaveLoad.getAllTempItemCount() < 1)
            {
                Ex.showTip(CommonCode.Ex.local("ui_breakup_noTempItem"), UnityEngine.Color.yellow);
                return;
            }
            if (Bp_dataHelper.rIsAllBackpackFull)
            {
                Ex.showTip(CommonCode.Ex.local("packFull"), UnityEngine.Color.yellow);
                return;
            }
            Game_ExFunc.collectTempItems();
            refresh();
        }
        /// <summary>
        /// Sums legend progress over the selected equips that are still owned and not locked by
        /// prefab id. It uses the same getBreakUpProgress as accessBreakup, so the breakup UI can
        /// show the gain before confirming.
        /// </summary>
        public float GetLegendEssence()
        {
            float legendEssence = 0;
            if (_selItems.Count > 0)
                foreach (var itemStr in _selItems)
                {
                    var ownedCount = Game_SaveLoad.getItemNum(itemStr, _itemGroupMg._rCurGroupUI.rGroup);
                    if (ownedCount != 0)
                    {
                        var itemData = itemStr.toItemData();
                        if (!Game_SaveLoad.IsItemLocked(itemData[0]))
                        {
                            var itemPfb = Game_Item.getPfb(itemData[0]);
                            if (itemPfb != null)
                            {
                                if (itemPfb.rType == eItemType.equip)
                                {
                                    var equipData = Game_ItemEquip_Save.loadStr(itemData[1]);
                                    if (CommonCode.Ex.isNotNull(equipData.rRandPropLegend))
                                        legendEssence += Vals_LegendProp.Inst.getBreakUpProgress(equipData.rRandPropLegend);
                                }
                            }
                        }
                    }
                }
            return legendEssence;
        }

        /// <summary>
        /// 刷新增加硬币
        /// </summary>
        public void refreshCoinAdd()
        {
            // Drops selected items that are no longer owned or whose prefab id is locked. It then
            // sums coins the same way as accessBreakup, applies the multiplier and shows the
            // result, never below 0.
            if (_selItems.Count > 0)
            {
                int coin = 0;
                _removeItems.Clear();
                foreach (var itemStr in _selItems)
                {
                    var ownedCount = Game_SaveLoad.getItemNum(itemStr, _itemGroupMg._rCurGroupUI.rGroup);
                    if (ownedCount == 0)
                    {
                        _removeItems.Add(itemStr);
                        continue;
                    }
                    var itemData = itemStr.toItemData();
                    if (Game_SaveLoad.IsItemLocked(itemData[0]))
                    {
                        _removeItems.Add(itemStr);
                        continue;
                    }
                    var itemPfb = Game_Item.getPfb(itemData[0]);
                    if (itemPfb != null)
                    {
                        if (itemPfb.rType == eItemType.equip)
                        {
                            var equipData = Game_ItemEquip_Save.loadStr(itemData[1]);
                            coin += (int)Vals_Breakup.Inst.getEquipBreakCoin(equipData._quality, equipData._lv);
                        }
                        else
                        {
                            coin += (int)Vals_Breakup.Inst.getItemBreakCoin(itemPfb.rType, itemData[0]) * ownedCount;
                        }
                    }
                }
                foreach (var item in _removeItems)
                {
                    _selItems.Remove(item);
                }
                float mul = CalBreakScoreMul();
                coin = (int)(coin * mul);
                CommonCode.Ex.textSet(_textAdd, string.Format("{0}", CommonCode.Ex.max(coin, 0)));
            }
            // With nothing selected the label shows the select-all text for the current group,
            // using the generic key for Equip and unlisted groups, and the coin preview is reset
            // to "0". Otherwise the label shows cancel.
            if (_selItems.Count < 1)
            {
                var key = "ui_breakup_selAll";
                switch (_itemGroupMg._rCurGroupUI.rGroup)
                {
                    case ItemGroup.Rune:
                        key = "Ui_backpack_selectAllRuneBtn";
                        break;
                    case ItemGroup.Smelt:
                        key = "Ui_backpack_selectAllSmeltBtn";
                        break;
                    case ItemGroup.Other:
                        key = "Ui_backpack_selectAllOtherBtn";
                        break;
                }
                CommonCode.Ex.textSetLocal(_textSelect, key, CommonCode.LangPack.rFontL);
                CommonCode.Ex.textSet(_textAdd, "0");
            }
            else
            {
                CommonCode.Ex.textSetLocal(_textSelect, "ui_breakup_cancel");
            }
            // The count label always shows the summed owned count of the selection, and the
            // breakup UI's legend panel is refreshed.
            CommonCode.Ex.textSetLocal(_textCount, _selItemCount, CommonCode.LangPack.rFontS);
            if (CommonCode.Glb<Ui_ItemBreakup>.hasInst)
                CommonCode.Glb<Ui_ItemBreakup>.Inst.RefreshLegendPanle(false);
        }

        void checkSelItemShow()
        {
            _itemGroupMg.checkSelItemShow();
        }
        #endregion
        #region 点击-长按-拖动-投掷
        /// <summary>
        /// The slot currently shown enlarged with a glow. OnPointerClick and cancelSelect reset its
        /// icon.
        /// </summary>
        Ui_Backpack_Slot _lastSelection;
        /// <summary>
        /// Decided in OnBeginDrag from the first drag delta. It routes OnDrag and OnEndDrag either
        /// to the item icon or to the scroll rect.
        /// </summary>
        bool _isDragItem = false;
        bool _isDrag = false;

        //拖拽的点击
        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData, Ui_Backpack_Slot sender)
        {
            // Ignored during a guide or on an empty slot. The warehouse's quick access takes
            // precedence and moves the item there. Next comes the forge's quick access, which
            // toggles the item as a material. Otherwise the slot is selected and, in breakup mode,
            // toggled in the selection.
            if (Ui_Guide.isInGuide()) return;
            if (sender == null || sender._icon.sprite == null) return;
            if (CommonCode.Glb<Ui_WareHouse>.hasInst && CommonCode.Glb<Ui_WareHouse>.Inst.rQuickAccess)
            {
                CommonCode.Glb<Ui_WareHouse>.Inst.BackpackToWareHouseSlot(sender._userData as string);
                cancelSelect();
            }
            else if (CommonCode.Glb<Ui_Forge>.hasInst && CommonCode.Glb<Ui_Forge>.Inst.rQuickAccess)
            {
                var id = sender._userData as string;
                var itemData = Game_Item.getPfb(id.toItemData()[0]);
                // An item already used as a material is removed, unless it is a smelt item. Smelt
                // items are always added, so repeated clicks keep adding them.
                if ((CommonCode.Glb<Ui_Forge>.Inst.getMatIndex(id) != -1) && itemData.rType != eItemType.smelt)
                    CommonCode.Glb<Ui_Forge>.Inst.RemoveSmelt(id);
                else
                    CommonCode.Glb<Ui_Forge>.Inst.AddSmelt(id);


            }
            else
            {
                // The previous selection returns to the normal scale, position and shadow, and its
                // material goes back to defaultIconMat.
                if (_lastSelection != null)
                {
                    _lastSelection._icon.transform.localScale = _slotScaleNormal;
                    _lastSelection._icon.transform.localPosition = _slotOffsetNormal;
                    _lastSelection._iconShadow.transform.localScale = _shadowScaleNormal;
                    _lastSelection._icon.sharedMaterial = defaultIconMat;
                }
                _lastSelection = sender;
                UiEvt.onClick(sender.gameObject);
                sender._icon.transform.localScale = _slotScaleOnSel;
                sender._icon.transform.localPosition = _slotOffsetOnSel;
                sender._iconShadow.transform.localScale = _shadowScaleOnSel;
                if (CommonCode.Glb<Ui_WareHouse>.hasInst)
                    CommonCode.Glb<Ui_WareHouse>.Inst.cancelSelect();

                if (_lastSelection != null)
                {
                    // The glow material is assigned and tinted with the slot's quality colour only
                    // when material and sharedMaterial are the same.
                    var mat = CommonCode.ResLoader.Load<UnityEngine.Material>("uiItemGlow");
                    if (_lastSelection._icon.material == _lastSelection._icon.sharedMaterial)
                    {
                        _lastSelection._icon.material = mat;
                        _lastSelection._icon.material.SetColor("_TintColor", _lastSelection._qualityColor);
                    }
                }


                // In breakup mode a click toggles membership in _selItems and updates the coin
                // preview and the slot's chosen marker. A rune item leaves or joins _hintRuneItems
                // with it.
                if (isInBreakUp)
                {
                    var id = sender._userData as string;
                    if (_selItems.Contains(id))
                    {
                        _selItems.Remove(id);
                        refreshCoinAdd();
                        sender._hintChoosed.gameObject.SetActive(false);
                        if (_hintRuneItems.Contains(id))
                        {
                            _hintRuneItems.Remove(id);
                        }
                    }
                    else
                    {
                        var itemData = id.toItemData();
                        System.Action hintLockedItem = () =>
                        {
                            Ex.showTip(CommonCode.Ex.local("ui_hint_lockItemCantBreakUp"), UnityEngine.Color.yellow);
                        };

                        // Item strings with more than one part are checked through their equip or
                        // rune save data. Single-part strings use IsItemLocked. A locked item
                        // shows a tip and is not added.
                        if (itemData.Length > 1)
                        {
                            switch (Game_Item.getPfb(itemData[0]).rType)
                            {
                                case eItemType.equip:
                                    {
                                        var itemInfoData = Game_ItemEquip_Save.loadStr(itemData[1]);
                                        if (itemInfoData._isLocked)
                                        {
                                            hintLockedItem();
                                            return;
                                        }
                                        //有符文的装备有提示框
                                        if (itemInfoData != null && itemInfoData.hasRune())
                                            _hintRuneItems.Add(id);
                                        break;
                                    }
                                case eItemType.rune:
                                    {
                                        //加锁不加入
                                        var runeItem = new Game_ItemRune_Save(id);
                                        if (runeItem._isLocked)
                                        {
                                            hintLockedItem();
                                            return;
                                        }

                                        break;
                                    }
                            }
                        }
                        else
                        {
                            //加锁不加入
                            if (Game_SaveLoad.IsItemLocked(id))
                            {
                                hintLockedItem();
                                return;
                            }
                        }
                        _selItems.Add(id);
                        refreshCoinAdd();
                        sender._hintChoosed.gameObject.SetActive(true);
                        sender._hintChoosed.color = _hintColor;
                    }
                }
            }
        }

        /// <summary>
        /// Restores the last selected slot to its normal look and forgets it. Unlike a click, it
        /// does not select anything new.
        /// </summary>
        public void cancelSelect()
        {
            if (_lastSelection != null)
            {
                _lastSelection._icon.transform.localScale = _slotScaleNormal;
                _lastSelection._icon.transform.localPosition = _slotOffsetNormal;
                _lastSelection._iconShadow.transform.localScale = _shadowScaleNormal;
                _lastSelection._icon.sharedMaterial = defaultIconMat;
            }
            _lastSelection = null;
        }

        /// <summary>
        /// Ignored while Check.isLockEquip is true. Otherwise it passes the dragged object and this
        /// slot to UiEvt.onDrop.
        /// </summary>
        public void OnDrop(UnityEngine.EventSystems.PointerEventData eventData, Ui_Backpack_Slot sender)
        {
            if (Check.isLockEquip())
                return;
            UiEvt.onDrop(eventData.pointerDrag, sender.gameObject);
        }

        /// <summary>
        /// During an item drag the icon follows the pointer, converted to this panel's UI space
        /// with the current camera. Any other drag scrolls the grid.
        /// </summary>
        public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData, Ui_Backpack_Slot sender)
        {
            if (_isDragItem)
            {
                if (sender._icon.sprite == null) return;
                var cam = CommonCode.Glb<Game_CamMgr>.Inst.rCam;
                _dragTrans.anchoredPosition = eventData.position.screenToUi(cam, this.rRectTrans);
            }
            else
                _scrollRect.OnDrag(eventData);
        }

        public bool rIsDragItem
        {
            get { return _isDragItem; }
        }

        public bool rIsDrag
        {
            get { return _isDrag; }
        }

        /// <summary>
        /// Folds the vector's angle into 0 to 90 degrees from the x axis. (1, 1) gives 45, (-1, 1)
        /// gives 180 - 135 = 45, (0, 1) gives 90 and (-1, 0) gives 0.
        /// </summary>
        public static float GetAngleWithXAxis(UnityEngine.Vector2 vector)
        {
            float delta = UnityEngine.Mathf.Atan2(vector.y, vector.x) *
                          UnityEngine.Mathf.Rad2Deg;
            delta = UnityEngine.Mathf.Abs(delta);
            if (delta > 90)
            {
                delta = 180 - delta;
            }
            return delta;
        }

        /// <summary>
        /// The first drag delta decides the mode: under 70 degrees from horizontal drags the item,
        /// steeper scrolls. A delta of (10, 3) is about 16.7 degrees and drags the item; (3, 10) is
        /// about 73.3 degrees and scrolls. _isDrag is set in both cases.
        /// </summary>
        public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData, Ui_Backpack_Slot sender)
        {
            UnityEngine.Vector2 vector = eventData.delta;
            _isDragItem = System.Math.Abs(vector.x) * 1 > UnityEngine.Mathf.Abs(vector.y);

            double angle = GetAngleWithXAxis(new UnityEngine.Vector2(vector.x, vector.y));
            double maxAngle = 70;
            _isDragItem = angle < maxAngle;
            _isDrag = true;
            if (_isDragItem)
            {
                if (sender._icon.sprite == null) return;
                _dragTrans.gameObject.SetActive(true);
                _dragImg.sprite = sender._icon.sprite;
                _dragImg.SetNativeSize();
                _dragImgShadow.sprite = sender._icon.sprite;
                _dragImgShadow.SetNativeSize();
                _dragImgCover.sprite = sender._iconCover.sprite;
                if (_dragImgCover.sprite != null)
                {
                    _dragImgCover.gameObject.SetActive(true);
                    _dragImgCover.SetNativeSize();
                }
                else
                {
                    _dragImgCover.gameObject.SetActive(false);
                }
                // The source slot is dimmed to 0.3 alpha and its shadow hidden. Placement hints
                // are sent for the dragged item, and dragging an equip or smelt item closes open
                // descriptions.
                sender._icon.color = new UnityEngine.Color(1f, 1f, 1f, .3f);
                sender._iconCover.color = new UnityEngine.Color(1f, 1f, 1f, .3f);
                sender._iconShadow.gameObject.SetActive(false);
                notifyHint(sender._userData as string);
                var itemPfb = Game_Item.getPfb((sender._userData as string).toItemData()[0]);
                if (itemPfb.rType == eItemType.equip || itemPfb.rType == eItemType.smelt)
                    Game_ExFunc.closeAllDesc();
            }
            else
            {
                _scrollRect.OnBeginDrag(eventData);
            }
        }

        /// <summary>
        /// Sends "showPlaceHint" with the item string to the forge, equip change, equip description
        /// and book description UIs, for each one that currently exists. Passing null clears the
        /// hints.
        /// </summary>
        public void notifyHint(string itemStr)
        {
            var forgeUi = Game_ExFunc.getUi("Ui_Forge");
            if (forgeUi != null)
                forgeUi.onMsg(new object[] { "showPlaceHint", itemStr });
            forgeUi = Game_ExFunc.getUi("Ui_EquipChange");
            if (forgeUi != null)
                forgeUi.onMsg(new object[] { "showPlaceHint", itemStr });
            forgeUi = Game_ExFunc.getUi("Ui_Desc_ItemEquip");
            if (forgeUi != null)
                forgeUi.onMsg(new object[] { "showPlaceHint", itemStr });
            forgeUi = Game_ExFunc.getUi("Ui_Desc_ItemBook");
            if (forgeUi != null)
                forgeUi.onMsg(new object[] { "showPlaceHint", itemStr });
        }

        /// <summary>
        /// Clears the hints first. An item drag hides the icon and restores the slot's shadow and
        /// colour, using the filter result for alpha. A scroll drag ends the scroll rect's drag.
        /// </summary>
        public void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData, Ui_Backpack_Slot sender)
        {
            notifyHint(null);
            _isDrag = false;
            if (_isDragItem)
            {
                if (sender._icon.sprite == null) return;
                _dragTrans.gameObject.SetActive(false);
                var filter = _filterFunc?.Invoke(sender._userData as string) ?? true;
                sender._icon.color = filter ? UnityEngine.Color.white : new UnityEngine.Color(1f, 1f, 1f, 0.5f);
                sender._iconCover.color = filter ? UnityEngine.Color.white : new UnityEngine.Color(1f, 1f, 1f, 0.5f);
                sender._iconShadow.gameObject.SetActive(true);
            }
            else
            {
                _scrollRect.OnEndDrag(eventData);
                _dragTrans.gameObject.SetActive(false);
            }
        }

        #endregion

        /// <summary>
        /// Handles drops on the backpack panel itself. Like the per-slot version it is blocked
        /// while Check.isLockEquip is true, but the panel is passed as the drop target.
        /// </summary>
        public void OnDrop(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (Check.isLockEquip())
                return;
            UiEvt.onDrop(eventData.pointerDrag, base.gameObject);
        }
    }
}
